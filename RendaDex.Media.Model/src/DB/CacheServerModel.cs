using System;

namespace RendaDex.Media.Model.DB
{
    /// <summary>
    /// A cache server players may download from (table cacheserver, keyed by dbID). Id is the
    /// page's form of the key: "CS" and the number, "0" for a new server.
    /// </summary>
    [Serializable]
    public class CacheServerModel
    {
        public string Id { get; set; }

        public long dbID
        {
            get { return string.IsNullOrEmpty(Id) || Id.Length < 3 ? 0 : Convert.ToInt64(Id.Substring(2)); }
            set { Id = "CS" + value; }
        }

        public string Name { get; set; }
        public string Ip { get; set; }
        public int Port { get; set; }
        public string LastModifiedUser { get; set; }
        public DateTime LastModifiedTime { get; set; }
    }
}
