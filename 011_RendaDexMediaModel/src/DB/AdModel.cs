using System;
using System.Collections.Generic;

namespace RendaDex.Media.Model.DB
{
    /// <summary>
    /// An ad of an ad playlist (AdListId): a file (Name, Path) played on its players; State is
    /// "unchecked", "checked" or "checkfailed".
    /// </summary>
    [Serializable]
    public class AdModel
    {
        public string Id { get; set; }
        public string AdListId { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public string Type { get; set; }
        public string State { get; set; }
        public List<string> PlayerIds { get; set; }
    }
}
