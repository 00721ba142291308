/*
 * Six string properties, all null by default; createTime is also a string, not a DateTime.
 */
namespace RendaDex.Media.Model.Web
{
    public class HardwareModel
    {
        public string name { get; set; }

        public string cpu { get; set; }

        public string externalMemory { get; set; }

        public string mainboard { get; set; }

        public string memory { get; set; }

        public string createTime { get; set; }
    }
}
