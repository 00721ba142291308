using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Net;

using RendaDex.Media.Constant;

namespace RendaDex.Media.Serialization
{
    /// <summary>
    /// Spring Server Configuration Class
    /// </summary>
    [XmlRoot(ElementName = "Configuration", IsNullable = false)]
    public class ServerConfiguration : ConfigurationHelper<ServerConfiguration>
    {
        public string IP
        {
#if !Framework_v4
            get;
            set;
#else
            get; set;
#endif
        }
        public int ListenPort
        {
#if !Framework_v4
            get;
            set;
#else
            get; set;
#endif
        }
        public string IPMask
        {
#if !Framework_v4
            get;
            set;
#else
            get; set;
#endif
        }
        public string WebProtocol
        {
#if !Framework_v4
            get;
            set;
#else
            get; set;
#endif
        }
        public int WebPort
        {
#if !Framework_v4
            get;
            set;
#else
            get; set;
#endif
        }
        public string WebPage
        {
#if !Framework_v4
            get;
            set;
#else
            get; set;
#endif
        }

        public int FtpPort
        {
#if !Framework_v4
            get;
            set;
#else
            get; set;
#endif
        }

        public string FtpUser
        {
#if !Framework_v4
            get;
            set;
#else
            get; set;
#endif
        }

        public string FtpPwd
        {
#if !Framework_v4
            get;
            set;
#else
            get; set;
#endif
        }

        public bool FtpEnable
        {
#if !Framework_v4
            get;
            set;
#else
            get; set;
#endif
        }

        public bool IsUpload
        {
#if !Framework_v4
            get;
            set;
#else
            get; set;
#endif
        }
        

        #region 2014-11-18
        public string MasterIP
        {
#if !Framework_v4
            get;
            set;
#else
            get; set;
#endif
        }

        public int MasterPort
        {
#if !Framework_v4
            get;
            set;
#else
            get; set;
#endif
        }

        /// <summary>
        /// 扫描时间
        /// </summary>
        public int ScanInterval
        {
#if !Framework_v4
            get;
            set;
#else
            get; set;
#endif
        }

        /// <summary>
        /// 是否指定客户端传递的DEBUG标记
        /// </summary>
        public bool IsDebug
        {
#if !Framework_v4
            get;
            set;
#else
            get; set;
#endif
        }

        /// <summary>
        /// 是否支持开机自动运行
        /// </summary>
        public bool AutoRun
        {
#if !Framework_v4
            get;
            set;
#else
            get; set;
#endif
        }

        /// <summary>
        /// 保持同步间隔秒数
        /// </summary>
        public int KeepVariationInterval
        {
#if !Framework_v4
            get;
            set;
#else
            get; set;
#endif
        }

        public string CacheServerIP
        {
#if !Framework_v4
            get;
            set;
#else
            get; set;
#endif
        }

        public int CacheServerPort
        {
#if !Framework_v4
            get;
            set;
#else
            get; set;
#endif
        }
        #endregion

        #region 2014-12-22
        public string InternalIP
        {
#if !Framework_v4
            get;
            set;
#else
            get; set;
#endif
        }
        public int InternalPort
        {
#if !Framework_v4
            get;
            set;
#else
            get; set;
#endif
        }
        /// <summary>
        /// The weather source the collect plug-in (1201) asks, an area's city code appended.
        /// </summary>
        public string WeatherSourceURL { get; set; }
        #endregion

        /// <summary>
        /// The UDP port that the Wake-on-LAN packets (1401) go to.
        /// </summary>
        public int WakeOnLanPort { get; set; }


        [XmlIgnore]
        public string WebIP4Server
        {
            get
            {
                return IPAddress.Loopback.ToString();
            }
        }
        [XmlIgnore]
        public string WebServiceURL
        {
            get
            {

                return string.Format("{0}://{1}:{2}/Services/DBService.asmx", WebProtocol, WebIP4Server, WebPort);
            }
        }
        [XmlIgnore]
        public string WebURL
        {
            get
            {
                return string.Format("{0}://{1}:{2}{3}", WebProtocol, IP, WebPort, WebPage);
            }
        }

        public static void Check(ServerConfiguration tmpObj)
        {
            if (tmpObj == null) throw new ExSys("tmpObj == null");

            if (string.IsNullOrEmpty(tmpObj.IP))
            {
                throw new ExSys("The IP address is empty!");
            }
            if (string.IsNullOrEmpty(tmpObj.IPMask))
            {
                throw new ExSys("The IPMask address is empty!");
            }
            IPAddress tmpIPAddr = IPAddress.Any;
            if (!IPAddress.TryParse(tmpObj.IP, out tmpIPAddr) || IPAddress.IsLoopback(tmpIPAddr))
            {
                throw new ExSys("The IP address invalid or IP cannot be set to localhost (127.0.0.1).");
            }
            if (tmpObj.ListenPort <= 1024)
            {
                throw new ExSys("The Port can not be set less than 1024!");
            }
            if (tmpObj.WebPort <= 1024)
            {
                throw new ExSys("The WebPort can not be set less than 1024!");
            }
        }

        public ServerConfiguration()
        {
            this.IP = "127.0.0.1";
            this.ListenPort = 6100;
            this.IPMask = "255.255.255.0";
            this.WebProtocol = "http";
            this.WebPort = 6101;
            this.MasterIP = String.Empty;
            this.MasterPort = 0;

            this.WebPage = "/sw.aspx";

            this.ScanInterval = 60;
            this.IsDebug = false;
            this.AutoRun = false;

            this.FtpPort = 21;
            this.FtpUser = string.Empty;
            this.FtpPwd = string.Empty;
            this.FtpEnable = false;
            this.IsUpload = false;

            this.KeepVariationInterval = 15;
            this.CacheServerIP = "";
            this.CacheServerPort = 9000;

            #region 2014-12-22
            this.InternalIP = string.Empty;
            this.InternalPort = 0;
            #endregion
            this.WakeOnLanPort = 9;
        }

        /// <summary>
        /// 获取本机IPv4地址列表。
        /// </summary>
        public static List<string> GetIPAddresses()
        {
            List<string> lst = new List<string>();
            try
            {
                using (System.Management.ManagementClass configClass = new System.Management.ManagementClass("Win32_NetworkAdapterConfiguration"))
                using (System.Management.ManagementObjectCollection configObj = configClass.GetInstances())
                    foreach (System.Management.ManagementObject item in configObj)
                    {
                        if (item["IPEnabled"] == null) continue;//没有启用IP设置 
                        try
                        {
                            if ((bool)item["IPEnabled"])//一个网卡启用了IP可能有多个IP，因为网卡可以绑定多个IP 
                            {
                                System.Array ipAddr = (System.Array)item.Properties["IpAddress"].Value;//获取IP地址
                                for (int i = 0; i < ipAddr.Length; i++)
                                {
                                    string strIPAddr = ipAddr.GetValue(i).ToString();
                                    if (!string.IsNullOrEmpty(strIPAddr) && !lst.Contains(strIPAddr))
                                    {
                                        lst.Add(strIPAddr);
                                    }
                                }
                            }

                        }
                        catch
                        { }
                    }
                return lst;
            }
            catch
            {
                return lst;
            }
        }
    }
}
