/*
 * Exposes application settings as static properties. Each property is read on first access and
 * then kept in a static field for the life of the application domain. Server address and ports
 * come from a ServerConfiguration loaded from App_data\serverconfiguration.xml in the parent of
 * the web root. The other settings come from appSettings, some with built-in defaults. String
 * settings use empty as the "not loaded" marker, so a missing or empty key is looked up again on
 * every access instead of being cached.
 */
using System;
using System.Configuration;
using System.IO;
using System.Web;
using RendaDex.Media.Serialization;

namespace RendaDex.Media.Web.BehindCode.Utility
{
    /// <summary>
    /// Web配置类  注：由于WEB属于服务端，不能取到最大的权限，所以有些操作将通过服务端的接口来处理
    /// </summary>
    public class WebConfiguration
    {
        private static string _address = string.Empty;
        /// <summary>
        /// 0 marks "not loaded", so a configured port of 0 is re-read from ServerCfg on every
        /// access; the same holds for _Webport.
        /// </summary>
        private static int _port = 0;
        private static int _Webport = 0;
        /// <summary>
        /// -1 marks "not loaded"; Timeout replaces it with 20 or the configured value.
        /// </summary>
        private static int _timeout = -1;
        private static ServerConfiguration _serverCfg;

        private static bool _convert2Mp4 = false;
        /// <summary>
        /// These flags record that the matching setting was read, since a bool field has no spare
        /// value to mark "not loaded".
        /// </summary>
        private static bool _flagMp4 = false;
        /// <summary>
        /// Defaults to true: pictures are compressed unless CompressPictureSize is present and
        /// parses to false.
        /// </summary>
        private static bool _compressPictureSize = true;
        private static bool _flagPic = false;
        private static string _version = string.Empty;

        /// <summary>
        /// -1 marks "not loaded"; UploadlogFileMaxCount replaces it with 300 or the configured
        /// value.
        /// </summary>
        private static int _UploadlogFileMaxCount = -1;

        private static string _cacheServer = string.Empty;//缓存服务器的IP+端口
        private static string _logEine = string.Empty;//日志引擎WCF Uri
        private static string _queueEine = string.Empty;//队列引擎WCF Uri

        //系统安装和药房激活程序Ftp上传图片时所用到的账号配置
        private static string _FtpUserID = string.Empty;
        private static string _FtpPassword = string.Empty;
        private static string _FtpHostIP = string.Empty;
        private static string _TargetDir = string.Empty;
        private static string _LocalDir = string.Empty;
        private static string _TemplatePath = string.Empty;
        private static string _PictureFilePath = string.Empty;
        private static string _DrugIsAorBorE = string.Empty;
        private static string _NtpServerIP = string.Empty;
        private static string _RecordDir = string.Empty;


        /// <summary>
        /// 服务端配置
        /// </summary>
        public static ServerConfiguration ServerCfg
        {
            get
            {
                // Loaded once and kept. Without a request, HttpRuntime.AppDomainAppPath supplies
                // the web root, so first access may also come from a non-request thread.
                if (_serverCfg == null)
                {
                    DirectoryInfo webAppDir;
                    if (HttpContext.Current != null)
                    {
                        webAppDir = new DirectoryInfo(HttpContext.Current.Server.MapPath("/"));
                    }
                    else
                    {
                        webAppDir = new DirectoryInfo(HttpRuntime.AppDomainAppPath);
                    }
                    // The file sits one level above the web root: for a root of C:\app\web, the
                    // path is C:\app\App_data\serverconfiguration.xml. The web root must not be a
                    // drive root, because Parent is then null.
                    string fullName = Path.Combine(webAppDir.Parent.FullName, "App_data\\serverconfiguration.xml");
                    _serverCfg = ConfigurationHelper<ServerConfiguration>.LoadByXMLPath(fullName);
                }
                return _serverCfg;
            }
        }

        #region LED引擎地址
        private static string pLEDEngineAddress;

        public static string LEDEngineAddress
        {
            get
            {
                if (pLEDEngineAddress == null)
                {
                    try
                    {
                        // Always the loopback address on port 30091, built on first access and
                        // reused.
                        pLEDEngineAddress = string.Format("net.tcp://{0}:30091/LEDEngine", "127.0.0.1");
                    }
                    catch (Exception)
                    {

                        pLEDEngineAddress = string.Format("net.tcp://{0}:30091/LEDEngine", "localhost");
                    }

                }
                return pLEDEngineAddress; ;
            }
        }
        #endregion

        #region 服务端连接地址(地址：以后经过讨论可能会按当前请求的服务器动态获取)


        /// <summary>
        /// 服务端连接地址
        /// </summary>
        public static string Adress
        {
            get
            {
                // Re-read from ServerCfg while the cached IP is null or empty, so an empty
                // configured IP is looked up on every access.
                if (String.IsNullOrEmpty(_address))
                {
                    _address = ServerCfg.IP;
                }
                return _address;
            }
        }
        #endregion

        #region 服务端连接端口

        /// <summary>
        /// 服务端连接端口
        /// </summary>
        public static int Port
        {
            get
            {
                if (_port == 0)
                {
                    _port = ServerCfg.ListenPort;
                }
                return _port;
            }
        }
        #endregion

        #region 编程端编程任务下载端口

        /// <summary>
        /// 编程端编程任务下载端口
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
        #endregion

        #region 服务端连接超时

        /// <summary>
        /// 服务端连接超时
        /// </summary>
        public static int Timeout
        {
            get
            {
                if (_timeout == -1)
                {
                    // The default of 20 is set first. A non-empty but non-numeric ServerTimeout
                    // makes TryParse write 0, so the result is 0 rather than 20, and because 0 is
                    // not -1 it stays cached.
                    _timeout = 20;
                    var serverTimeout = ConfigurationManager.AppSettings["ServerTimeout"];
                    if (!String.IsNullOrEmpty(serverTimeout))
                    {
                        int.TryParse(serverTimeout, out _timeout);
                    }
                }
                return _timeout;
            }
        }

        #endregion

        /// <summary>
        /// 非MP4视频是否转码为MP4
        /// </summary>
        public static bool ConvertVideoToMp4
        {
            get
            {
                if (!_flagMp4)
                {
                    var convert2Mp4 = ConfigurationManager.AppSettings["ConvertVideoToMp4"];
                    if (!String.IsNullOrEmpty(convert2Mp4))
                    {
                        // Unparsable text makes TryParse store false, and a missing key keeps the
                        // default false; the flag is set either way, so the setting is read only
                        // once.
                        bool.TryParse(convert2Mp4, out _convert2Mp4);
                    }
                    _flagMp4 = true;
                }

                return _convert2Mp4;
            }
        }

        /// <summary>
        /// 是否压缩图片尺寸
        /// </summary>
        public static bool CompressPictureSize
        {
            get
            {
                if (!_flagPic)
                {
                    var compressPictureSize = ConfigurationManager.AppSettings["CompressPictureSize"];
                    if (!String.IsNullOrEmpty(compressPictureSize))
                    {
                        // Unparsable text makes TryParse store false, overriding the default true;
                        // a missing or empty key keeps true.
                        bool.TryParse(compressPictureSize, out _compressPictureSize);
                    }
                    _flagPic = true;
                }

                return _compressPictureSize;
            }
        }

        /// <summary>
        /// 系统版本号
        /// </summary>
        public static string Version
        {
            get
            {
                if (String.IsNullOrEmpty(_version))
                {
                    _version = Constant.Common.Version;
                }
                return _version;
            }
        }

        /// <summary>
        /// Uploadlog下载文件数量
        /// </summary>
        public static int UploadlogFileMaxCount
        {
            get
            {
                if (_UploadlogFileMaxCount == -1)
                {
                    // Works like Timeout: 300 by default, but 0 when the configured text is not a
                    // number.
                    _UploadlogFileMaxCount = 300;//设置Uploadlog文件夹中的文件数量不得大于300个
                    var UploadlogFileMaxCount = ConfigurationManager.AppSettings["UploadlogFileMaxCount"];
                    if (!String.IsNullOrEmpty(UploadlogFileMaxCount))
                    {
                        int.TryParse(UploadlogFileMaxCount, out _UploadlogFileMaxCount);
                    }
                }
                return _UploadlogFileMaxCount;
            }
        }


        /// <summary>
        /// 缓存服务器IP+端口
        /// </summary>
        public static string CacheServer
        {
            get
            {
                if (String.IsNullOrEmpty(_cacheServer))
                {
                    // When the key is missing, this stays null and is looked up again on each
                    // access; the other appSettings-backed strings below behave the same way.
                    _cacheServer = ConfigurationManager.AppSettings["CacheServer"];
                }
                return _cacheServer;
            }
        }

        /// <summary>
        /// 日志引擎WCF Url
        /// </summary>
        public static string LogEngineUrl
        {
            get
            {
                if (String.IsNullOrEmpty(_logEine))
                {
                    _logEine = ConfigurationManager.AppSettings["LogEngine"];
                }
                return _logEine;
            }
        }

        /// <summary>
        /// 日志引擎是否可用
        /// </summary>
        public static bool LogEngineCanUse
        {
            get
            {
                try
                {
                    // Only checks that a LogEngine URL is configured; no connection is attempted.
                    if (!String.IsNullOrEmpty(LogEngineUrl))
                    {
                        return true;
                    }
                    return false;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// 日志引擎
        /// </summary>
        public static LogEngineAPI.LogEngineWCF LogEngine
        {
            get
            {
                if (LogEngineCanUse)
                {
                    // Each access creates a new LogEngineWCF for the configured URL. When none is
                    // configured, an exception is thrown instead of returning null.
                    return new LogEngineAPI.LogEngineWCF(LogEngineUrl);
                }
                else
                    throw new Exception("日志引擎不能使用。");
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
        /// <summary>
        /// 系统安装和药房激活程序FTP  指定FTP 客户端
        /// </summary>
        public static string LocalDir
        {
            get
            {
                if (String.IsNullOrEmpty(_LocalDir))
                {
                    _LocalDir = ConfigurationManager.AppSettings["LocalDir"];
                }
                return _LocalDir;
            }
        }

        public static string WmRecordDir
        {
            get
            {
                if (String.IsNullOrEmpty(_RecordDir))
                {
                    // Backed by the RecordDir key, whose name differs from the property's.
                    _RecordDir = ConfigurationManager.AppSettings["RecordDir"];
                }
                return _RecordDir;
            }
        }

        public static string DrugIsAorBorE
        {
            get
            {
                if (String.IsNullOrEmpty(_DrugIsAorBorE))
                {
                    // Returned as stored in appSettings, with no parsing or validation.
                    _DrugIsAorBorE = ConfigurationManager.AppSettings["DrugIsAorBorE"];
                }
                return _DrugIsAorBorE;
            }
        }
    }
}
