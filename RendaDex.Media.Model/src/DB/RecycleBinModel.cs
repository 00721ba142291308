using System;

namespace RendaDex.Media.Model.DB
{
    /// <summary>
    /// An entry of the recycle bin: a resource (ObjIdNumber, RecycleType its category) or a program
    /// (ObjIdStr, RecycleType "program") put aside until it is restored or deleted for good. Name is
    /// the name of the object it stands for.
    /// </summary>
    [Serializable]
    public class RecycleBinModel
    {
        public string Id { get; set; }
        public string RecycleType { get; set; }
        public string ObjIdStr { get; set; }
        public long? ObjIdNumber { get; set; }
        public string Name { get; set; }
        public DateTime CreateTime { get; set; }
        public string CreateUserId { get; set; }
        public DateTime? ModifyTime { get; set; }
        public string ModifyUserId { get; set; }
    }
}
