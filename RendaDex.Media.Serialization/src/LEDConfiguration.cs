/*
 * LED settings stored as LEDConfiguration.xml through ConfigurationHelper, with TimeOut defaulting
 * to 90 and ScanInterval to 300 when the file omits them.
 */
namespace RendaDex.Media.Serialization
{
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "Configuration", IsNullable = false)]
    public class LEDConfiguration : ConfigurationHelper<LEDConfiguration>
    {
        public LEDConfiguration()
        {
            TimeOut = 90;
            ScanInterval = 300;
        }
        public int TimeOut { get; set; }
        public int ScanInterval { get; set; }

    }
}
