/*
 * Record of a named action with its url, type and a 64-bit count.
 */
namespace RendaDex.Media.Model.Web
{
    public class ActionStatisticModel
    {
        public string name { get; set; }
        public string url { get; set; }
        public string type { get; set; }
        public long times { get; set; }
    }
}
