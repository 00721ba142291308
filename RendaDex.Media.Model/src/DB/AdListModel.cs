using System;

namespace RendaDex.Media.Model.DB
{
    /// <summary>
    /// An ad playlist (table adlist). AdModifyTime is stamped by every write to its ads; players
    /// compare it to know whether the list changed.
    /// </summary>
    [Serializable]
    public class AdListModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string Remark { get; set; }
        public string CreateUserId { get; set; }
        public DateTime CreateTime { get; set; }
        public DateTime AdModifyTime { get; set; }
    }
}
