/*
 * Exposes the web application's settings as static properties. They are read lazily from
 * appSettings through ConfigurationManager, or from the server configuration file that ServerCfg
 * loads. Most properties cache the value in a static field on first read and use a sentinel to
 * mean "not read yet": 0, -1, an empty string or a separate flag. A configured value equal to that
 * sentinel is therefore read again on every access. A few properties read appSettings on every
 * call instead. Cached values last for the life of the application domain.
 */
using System;
using System.Web;
using System.IO;
using System.Configuration;

using RendaDex.Media.Serialization;

namespace RendaDex.Media.Web.BehindCode.Utility
{
    public class WebConfiguration
    {
        private static string _address = string.Empty;
        private static string _queueEine = string.Empty;//队列引擎WCF Uri
        private static int _port = 0;
        private static int _Webport = 0;
        private static int _timeout = -1;
        private static bool _convert2Mp4 = false;
        private static bool _flagMp4 = false;
        private static bool _compressPictureSize = true;
        private static bool _flagPic = false;
        private static string _version = string.Empty;
        private static int _UploadlogFileMaxCount = -1;

        private static string _cacheServer = string.Empty;
        private static string _logEine = string.Empty;
        private static string _playerLogPath = string.Empty;

        private static int _expireInterval = 48;

        private static bool _needToSaveFacePicture = false;

        /// <summary>
        /// Loaded once by ServerCfg; Adress, Port and WebPort copy their values from it.
        /// </summary>
        private static ServerConfiguration _serverCfg;

        private static string _ledEngineAddress;
        private static string _FtpUserID = string.Empty;
        private static string _FtpPassword = string.Empty;
        private static string _FtpHostIP = string.Empty;
        private static string _TargetDir = string.Empty;
        private static string _NtpServerIP = string.Empty;
        private static string _RecordDir = string.Empty;

        public static ServerConfiguration ServerCfg
        {
            get
            {
                // The file is looked for in the parent of the web root. For a web root of X\web,
                // the path is X\App_data\serverconfiguration.xml.
                if (_serverCfg == null)
                {
                    //修复Remoting挂了之后，ftp的地址会被重置为localhost，导致播放器无法找到的BUG
                    //旧版就算Remoting挂了，TESTWEB实际上无法开打配置的页面
                    //返回的配置文件信息肯定是正常的
                    DirectoryInfo parentDirecOfWeb;
                    // HttpRuntime.AppDomainAppPath is used when there is no current request, so
                    // the same file is found outside request handling.
                    if (HttpContext.Current != null)
                    {
                        parentDirecOfWeb = new DirectoryInfo(HttpContext.Current.Server.MapPath("/"));
                    }
                    else
                    {
                        //gzip 压缩时候 会有请求的上下文 HttpContext.Current是空的
                        parentDirecOfWeb = new DirectoryInfo(HttpRuntime.AppDomainAppPath);
                    }
                    string cfgFilePath = Path.Combine(parentDirecOfWeb.Parent.FullName, "App_data\\serverconfiguration.xml");
                    // Whatever LoadByXMLPath returns is cached; a null result is loaded again on
                    // the next access.
                    _serverCfg = ConfigurationHelper<ServerConfiguration>.LoadByXMLPath(cfgFilePath);
                }
                return _serverCfg;
            }
        }
        public static string LEDEngineAddress
        {
            get
            {
                // Built once; unlike the other string fields, only null counts as not built.
                if (_ledEngineAddress == null)
                {
                    _ledEngineAddress = string.Format("net.tcp://{0}:30091/LEDEngine", ServerCfg.IP);
                    _ledEngineAddress = string.Format("net.tcp://{0}:30091/LEDEngine", "127.0.0.1");
                }
                return _ledEngineAddress;
            }
        }
        public static string Adress
        {
            get
            {
                // The IP is copied on first use. An empty IP in the configuration is fetched again
                // from the already loaded ServerCfg on each access.
                if (string.IsNullOrEmpty(_address))
                {
                    _address = ServerCfg.IP;
                }
                return _address;
            }
        }
        public static int Port
        {
            get
            {
                // 0 means not read, so a configured ListenPort of 0 is fetched from ServerCfg on
                // every call; WebPort works the same way.
                if (_port == 0)
                {
                    _port = ServerCfg.ListenPort;
                }
                return _port;
            }
        }
        /// <summary>
        /// The web server's port (ServerConfiguration's WebPort): terminals fetch files from it.
        /// </summary>
        public static int WebPort
        {
            get
            {
                if (_Webport == 0)
                {
                    _Webport = ServerCfg.WebPort;
                }
                return _Webport;
            }
        }
        public static int Timeout
        {
            get
            {
                // The default is 20. int.TryParse writes its out value even on failure, so
                // ServerTimeout="abc" leaves _timeout at 0, and that 0 is cached. A configured -1
                // is re-read each time.
                if (_timeout == -1)
                {
                    _timeout = 20;
                    string t = ConfigurationManager.AppSettings["ServerTimeout"];
                    if (!string.IsNullOrEmpty(t))
                    {
                        int.TryParse(t, out _timeout);
                    }
                }
                return _timeout;
            }
        }

        public static bool ConvertVideoToMp4
        {
            get
            {
                // _flagMp4 records that the setting was read or assigned, so a value given through
                // the setter is never overwritten by the configuration afterwards.
                if (!_flagMp4)
                {
                    string t = ConfigurationManager.AppSettings["ConvertVideoToMp4"];
                    if (!string.IsNullOrEmpty(t))
                    {
                        // A value that is not "true" or "false" (any case) makes TryParse set the
                        // field to false.
                        bool.TryParse(t, out _convert2Mp4);
                    }
                    _flagMp4 = true;
                }
                return _convert2Mp4;
            }
            set
            {
                _convert2Mp4 = value;
                _flagMp4 = true;
            }
        }
        /// <summary>
        /// The ffmpeg program (appSetting FfmpegPath); by default Application\ffmpeg.exe in the web root.
        /// </summary>
        public static string FfmpegPath
        {
            get
            {
                // Read from appSettings on every call, not cached.
                string t = ConfigurationManager.AppSettings["FfmpegPath"];
                return string.IsNullOrEmpty(t) ? AppDomain.CurrentDomain.BaseDirectory + @"Application\ffmpeg.exe" : t;
            }
        }
        public static bool CompressPictureSize
        {
            get
            {
                if (!_flagPic)
                {
                    string t = ConfigurationManager.AppSettings["CompressPictureSize"];
                    if (!string.IsNullOrEmpty(t))
                    {
                        // The default is true, but an unparseable value such as "yes" makes
                        // TryParse set it to false, since the out parameter is always written.
                        bool.TryParse(t, out _compressPictureSize);
                    }
                    _flagPic = true;
                }
                return _compressPictureSize;
            }
            set
            {
                _compressPictureSize = value;
                _flagPic = true;
            }
        }

        public static string Version
        {
            get
            {
                // Copied from RendaDex.Media.Constant.Common.Version on first use.
                if (string.IsNullOrEmpty(_version))
                {
                    _version = RendaDex.Media.Constant.Common.Version;
                }
                return _version;
            }
        }
        /// <summary>
        /// 上传日志文件最大数量
        /// </summary>
        public static int UploadlogFileMaxCount
        {
            get
            {
                if (_UploadlogFileMaxCount == -1)
                {
                    // The default is 300; as with Timeout, an unparseable setting caches 0.
                    _UploadlogFileMaxCount = 300;
                    string t = ConfigurationManager.AppSettings["UploadlogFileMaxCount"];
                    if (!string.IsNullOrEmpty(t))
                    {
                        int.TryParse(t, out _UploadlogFileMaxCount);
                    }
                }
                return _UploadlogFileMaxCount;
            }
        }

        public static string CacheServer
        {
            get
            {
                if (string.IsNullOrEmpty(_cacheServer))
                {
                    // A missing key leaves null, so the lookup repeats on each call until a value
                    // is configured. The string properties below follow the same pattern.
                    _cacheServer = ConfigurationManager.AppSettings["CacheServer"];
                }
                return _cacheServer;
            }
        }

        /// <summary>
        /// 日志服务地址 2011年8月18日 17:12:32
        /// </summary>
        public static string LogEngineUrl
        {
            get
            {
                if (string.IsNullOrEmpty(_logEine))
                {
                    _logEine = ConfigurationManager.AppSettings["LogEngine"];
                }
                return _logEine;
            }
        }

        public static string PlayerLogPath
        {
            get
            {
                if (string.IsNullOrEmpty(_playerLogPath))
                {
                    _playerLogPath = ConfigurationManager.AppSettings["PlayerLogPath"];
                }
                // The fallback under the application root is stored in the field, so later calls
                // skip both lookups.
                if (string.IsNullOrEmpty(_playerLogPath))
                {
                    //默认地址
                    _playerLogPath = HttpRuntime.AppDomainAppPath + "Opt/PlayerLog/";
                }
                return _playerLogPath;
            }
        }

        /// <summary>
        /// 保存 单证 到磁盘
        /// </summary>
        public static bool NeedToSaveFacePicture
        {
            get
            {
                // Read on every call. Only "1" means true, so "true" gives false. When the key is
                // missing, the last value read (initially false) is returned.
                string strNeedToSaveFacePicture = ConfigurationManager.AppSettings["NeedToSaveFacePicture"];
                if (!string.IsNullOrEmpty(strNeedToSaveFacePicture))
                    _needToSaveFacePicture = (strNeedToSaveFacePicture == "1");
                return _needToSaveFacePicture;
            }
        }

        /// <summary>
        /// 过期单证 默认多久时间后清理 48小时
        /// </summary>
        public static int ExpireInterval
        {
            get
            {
                // Read on every call with Convert.ToInt32, so a non-numeric value throws
                // FormatException. Without the key, the last value read (initially 48) is
                // returned.
                string expirInterval = ConfigurationManager.AppSettings["ExpireInterval"];
                if (!string.IsNullOrEmpty(expirInterval))
                    _expireInterval = Convert.ToInt32(expirInterval);
                return _expireInterval;
            }
        }
        /// <summary>
        /// DB备份数据存放路径
        /// </summary>
        public static string BackupPath
        {
            get
            {
                // A fixed path, not taken from configuration.
                return "/opt/database/backup/";
            }
        }

        /// <summary>
        /// 队列引擎地址
        /// </summary>
        public static string QueueEngineURL
        {
            get
            {
                if (String.IsNullOrEmpty(_queueEine))
                {
                    _queueEine = ConfigurationManager.AppSettings["QueueEngineURL"];
                }
                return _queueEine;
            }
        }

        /// <summary>
        /// NTP 服务器地址
        /// </summary>
        public static string NtpServerIP
        {
            get
            {
                if (String.IsNullOrEmpty(_NtpServerIP))
                {
                    _NtpServerIP = ConfigurationManager.AppSettings["NtpServerIP"];
                }
                return _NtpServerIP;
            }
        }

        /// <summary>
        /// 系统安装和药房激活程序FTP  服务器账号
        /// </summary>
        public static string FtpUserID
        {
            get
            {
                // Each FTP property reads the appSettings key that has the same name as the
                // property.
                if (String.IsNullOrEmpty(_FtpUserID))
                {
                    _FtpUserID = ConfigurationManager.AppSettings["FtpUserID"];
                }
                return _FtpUserID;
            }
        }
        /// <summary>
        /// 系统安装和药房激活程序FTP  服务器密码
        /// </summary>
        public static string FtpPassword
        {
            get
            {
                if (String.IsNullOrEmpty(_FtpPassword))
                {
                    _FtpPassword = ConfigurationManager.AppSettings["FtpPassword"];
                }
                return _FtpPassword;
            }
        }
        /// <summary>
        /// 系统安装和药房激活程序FTP  服务器地址
        /// </summary>
        public static string FtpHostIP
        {
            get
            {
                if (String.IsNullOrEmpty(_FtpHostIP))
                {
                    _FtpHostIP = ConfigurationManager.AppSettings["FtpHostIP"];
                }
                return _FtpHostIP;
            }
        }

        /// <summary>
        /// 系统安装和药房激活程序FTP  服务器端文件保存的位置
        /// </summary>
        public static string TargetDir
        {
            get
            {
                if (String.IsNullOrEmpty(_TargetDir))
                {
                    _TargetDir = ConfigurationManager.AppSettings["TargetDir"];
                }
                return _TargetDir;
            }
        }

        public static string WmRecordDir
        {
            get
            {
                // Reads the RecordDir key, whose name differs from the property name.
                if (String.IsNullOrEmpty(_RecordDir))
                {
                    _RecordDir = ConfigurationManager.AppSettings["RecordDir"];
                }
                return _RecordDir;
            }
        }
    }
}
