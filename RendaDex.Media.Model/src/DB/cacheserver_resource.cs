using System;

namespace RendaDex.Media.Model.DB
{
    /// <summary>
    /// A resource (rsID) synchronised to a cache server (csID); Status 1 when it is there.
    /// </summary>
    [Serializable]
    public class cacheserver_resource
    {
        public long csID { get; set; }
        public long rsID { get; set; }
        public int Status { get; set; }
    }
}
