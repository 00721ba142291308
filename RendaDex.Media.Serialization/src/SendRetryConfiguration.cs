using System.Xml.Serialization;

namespace RendaDex.Media.Serialization
{
    [XmlRoot(ElementName = "Configuration", IsNullable = false)]
    public class SendRetryConfiguration : ConfigurationHelper<SendRetryConfiguration>
    {
        public SendRetryConfiguration()
        {
            this.Enable = true;
            this.Interval = 15 * 60;
            this.QueryString = "responderId=programSendEx&action=retrycheck";
        }


        public bool Enable
        {
#if !Framework_v4
            get;
            set;
#else
            get; set;
#endif
        }
        public int Interval
        {
#if !Framework_v4
            get;
            set;
#else
            get; set;
#endif
        }
        public string QueryString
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
