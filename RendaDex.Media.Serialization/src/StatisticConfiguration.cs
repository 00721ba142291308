using System.Xml.Serialization;

namespace RendaDex.Media.Serialization
{
    [XmlRoot(ElementName = "Configuration", IsNullable = false)]
    public class StatisticConfiguration : ConfigurationHelper<StatisticConfiguration>
    {
        public StatisticConfiguration()
        {
            this.Enable = true;
            this.Interval = 60 * 60;
            this.StatisticUrl = "responderId=statistics&action=statisticdb";
        }
        /// <summary>
        /// 统计存储过程参数。
        /// </summary>
        public string StatisticUrl
        {
#if !Framework_v4
            get;
            set;
#else
            get; set;
#endif
        }
        /// <summary>
        /// 统计存储间隔。
        /// </summary>
        public int Interval
        {
#if !Framework_v4
            get;
            set;
#else
            get; set;
#endif
        }
        /// <summary>
        /// 允许统计。
        /// </summary>
        public bool Enable
        {
#if !Framework_v4
            get;
            set;
#else
            get; set;
#endif
        }
    }
}
