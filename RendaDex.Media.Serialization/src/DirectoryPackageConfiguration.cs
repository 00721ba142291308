/*
 * Directory package settings stored through ConfigurationHelper. ClearInterval defaults to 3600
 * (60 * 60) and FileLifeThreshold to 48, and these defaults fill elements missing from the stored
 * XML.
 */
namespace RendaDex.Media.Serialization
{
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "Configuration", IsNullable = false)]
    public class DirectoryPackageConfiguration : ConfigurationHelper<DirectoryPackageConfiguration>
    {
        public DirectoryPackageConfiguration()
        {
            ClearInterval =60*60;
            FileLifeThreshold = 48;
        }

        public int ClearInterval { get; set; }

        public int FileLifeThreshold { get; set; }
    }
}
