/*
 * Holds the scheduler's settings under an XML root named Configuration: a list of job times of day
 * and a scan interval.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace RendaDex.Media.Serialization
{
    /// <summary>
    /// 配置信息。
    /// </summary>
    [XmlRoot(ElementName = "Configuration", IsNullable = false)]
    public class SchedulerConfiguration : ConfigurationHelper<SchedulerConfiguration>
    {
        /// <summary>
        /// Default jobs run at 07:00, 09:00, 11:00, 13:00 and 16:00, stored as TimeSpan strings
        /// such as "07:00:00".
        /// </summary>
        public SchedulerConfiguration()
        {
            Jobs = new List<string>();
            Jobs.Add(new TimeSpan(7, 0, 0).ToString());
            Jobs.Add(new TimeSpan(9, 0, 0).ToString());
            Jobs.Add(new TimeSpan(11, 0, 0).ToString());
            Jobs.Add(new TimeSpan(13, 0, 0).ToString());
            Jobs.Add(new TimeSpan(16, 0, 0).ToString());
            ScanInterval = 60;
        }

        public List<string> Jobs { get; set; }

        public int ScanInterval { get; set; }


    }
}
