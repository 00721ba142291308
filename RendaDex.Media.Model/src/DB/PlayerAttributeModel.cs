/*
 * Represents one name/value setting of a player device, linked by PlayerId, and supplies string
 * constants for the setting names and for the known values of the download, update and network
 * settings. Value is a string, so counters, ports, thresholds and times must be parsed by the
 * reader. Clone builds a new instance with the same five field values.
 */
using System;

namespace RendaDex.Media.Model.DB
{
    //播放单属性实体类
    [Serializable]
    public class PlayerAttributeModel
    {
        #region 属性定义

        /// <summary>
        /// These constants are the Name keys; most are lowercase but some, such as ExeMachineTime
        /// and PlayerSystemRunTime, are mixed case, so whether a lookup matches depends on how the
        /// consuming code compares names.
        /// </summary>
        public const String CODE = "code";
        public const String VERSION = "version";
        public const String IP = "ip";
        public const String MACHINE_CODE = "machinecode";
        public const String REGISTER_CODE = "registercode";
        public const String REGISTERED = "registered";
        public const String CACHE_SERVER = "cacheserver";
        public const String REMARK = "remark";
        public const String ExeMachineTime = "ExeMachineTime";
        public const String SysMemory = "SysMemory";
        public const String SysCPU = "SysCPU";
        public const String SysSD = "SysSD";
        public const String SWITCH = "switch";
        public const String UPTIME = "uptime";
        public const String DOWNLOAD_THRESHOLD = "downloadthreshold";
        public const String ENABLE_LOG = "enablelog";
        public const String ENABLE_STATISTIC = "enablestatistic";
        public const String OPERATING_SYSTEM = "operatingsystem";
        public const String SCHEDULING = "scheduling";
        public const String LASTONLINETIME = "lastonlinetime";
        public const String PLATFORM = "platform";

        //服务服务器端IP
        public const String SERVERIP = "server_ip";

        //服务服务器端端口
        public const String SERVERPort = "server_port";

        //附属服务器IP
        public const String SERVERIP2 = "second_server_ip";

        //附属服务器端口
        public const String SERVERPort2 = "second_server_port";
        public const string PlayerSystemRunTime = "PlayerSystemRunTime";
        public const string PlayerScreenInfo = "PlayerScreenInfo";
        /// <summary>
        /// The key stored for PlayerDownloadState is the text PlayerDownloadInfo, so code must use
        /// the constant rather than the identifier's spelling when matching rows.
        /// </summary>
        public const string PlayerDownloadState = "PlayerDownloadInfo";
        public const string PlayerProgramInfo = "PlayerProgramInfo";
        public const string PlayerUpdateState = "PlayerUpdateState";

        //网络状态
        public const String NETWORK_STATU = "network_statu";

        //播放单局域服务器ip
        public const string PlayerLocalIP = "player_local_ip";

        //播放单外网ip
        public const string PlayerNetworkIP = "player_network_ip";

        public const String DOWNLOADTIME = "downloadtime";
        public const String LOGINUSERNAME = "login_username";
        public const String LOGINPASSWORD = "login_password";
        public const String CPUTHRESHOLD = "cputhreshold";
        public const String DISCTHRESHOLD = "discthreshold";
        public const String MEMORYTHRESHOLD = "memorythreshold";
        public const string RECEIVER_Version = "receiver_version";

        #endregion 属性定义

        #region 属性值定义

        /// <summary>
        /// Matching against these values is by exact text, so compare with the constants rather
        /// than retyping the strings.
        /// </summary>
        public const String PLAYERDOWNLOADTYPE_NODOWNLOADS = "nodownloads";
        public const String PLAYERDOWNLOADTYPE_DOWNLOADING = "downloading";
        public const String PLAYERDOWNLOADTYPE_DOWNLOADFAILD = "downloadfaild";
        public const String PLAYERUPDATETYPE_NOUPDATES = "noupdates";
        public const String PLAYERUPDATETYPE_UPDATING = "updating";
        public const String PLAYERUPDATETYPE_UPDATEFAILD = "updatefaild";
        /// <summary>
        /// The NETWORK_STATU_* values go with the NETWORK_STATU key.
        /// </summary>
        public const String NETWORK_STATU_UNKNOWN = "unknown";
        public const String NETWORK_STATU_ETHERNET = "ethernet";
        public const String NETWORK_STATU_WIFI = "wifi";
        public const String NETWORK_STATU_MOBILE = "mobile";
        public const String NETWORK_STATU_BLUETOOTH = "bluetooth";

        #endregion 属性值定义

        private String id;
        private String playerId;
        private String name;
        private String value;
        private String remark;

        public String Id
        {
            get { return id; }
            set { id = value; }
        }

        public String PlayerId
        {
            get { return playerId; }
            set { playerId = value; }
        }

        public String Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// The backing field is named value, so both accessors use this.value to reach it instead
        /// of the setter's implicit parameter.
        /// </summary>
        public String Value
        {
            set { this.value = value; }
            get { return this.value; }
        }

        public String Remark
        {
            get { return remark; }
            set { remark = value; }
        }

        /// <summary>
        /// Returns a new object with Id, Name, PlayerId, Value and Remark copied; strings are
        /// immutable, so changing the clone's properties never affects the source.
        /// </summary>
        public PlayerAttributeModel Clone()
        {
            return new PlayerAttributeModel
            {
                Id = this.id,
                Name = this.name,
                PlayerId = this.playerId,
                Value = this.value,
                Remark = this.remark
            };
        }
    }
}
