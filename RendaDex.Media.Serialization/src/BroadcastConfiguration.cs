/*
 * Broadcast settings stored by ConfigurationHelper as BroadcastConfiguration.xml. AutoStart
 * defaults to off and Interval to 60000 (1000 * 60); XmlSerializer keeps these constructor values
 * for any element the file lacks.
 */
namespace RendaDex.Media.Serialization
{
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "Configuration", IsNullable = false)]
    public class BroadcastConfiguration : ConfigurationHelper<BroadcastConfiguration>
    {
        public BroadcastConfiguration()
        {
            AutoStart = false;
            Interval = 1000 * 60;
        }
        /// <summary>
        /// 获取或设置 自动播报
        /// </summary>
        public bool AutoStart { get; set; }

        /// <summary>
        /// 获取或设置 自动播报 间隔
        /// </summary>
        public int Interval { get; set; }
    }
}
