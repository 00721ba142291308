/*
 * Holds the settings for switching screens on and off on a timer, under an XML root named
 * Configuration: a query interval and a scan interval.
 */
using System.Xml.Serialization;

namespace RendaDex.Media.Serialization
{
    /// <summary>
    /// Spring Server 定时开关屏配置
    /// </summary>
    [XmlRoot(ElementName = "Configuration", IsNullable = false)]
    public class TimeStartupConfiguration : ConfigurationHelper<TimeStartupConfiguration>
    {
        /// <summary>
        /// Defaults are 120 for the query interval and 100 for the scan interval.
        /// </summary>
        public TimeStartupConfiguration()
        {
            QueryInterval = 120;
            ScanInterval = 100;
        }

        /// <summary>
        /// 查询时间间隔
        /// </summary>
        public int QueryInterval { get; set; }

        /// <summary>
        /// 扫描时间间隔
        /// </summary>
        public int ScanInterval { get; set; }
    }
}
