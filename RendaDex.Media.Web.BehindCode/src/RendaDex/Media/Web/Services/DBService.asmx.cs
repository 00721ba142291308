/*
 * Exposes SOAP web methods that mostly look up a business service with ServiceManager.GetByType,
 * forward the arguments, log and swallow exceptions, and return a default such as false, null, an
 * empty list or an error string. Methods bound to the SecurityHeader call ValidateUser first.
 * Terminal queries go through DoSocket, which opens a TCP connection to the configured media
 * server, sends one packed transit request, reads framed replies and fills a ResponseModel that
 * callers serialize to JSON. Weather lists are cached for five minutes in static fields shared by
 * all requests. Database maintenance methods report through ResponseModel's First, Second, Third
 * and Fourth.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.Services;
using RendaDex.Media.Constant;
using  RendaDex.Media.Model.NetWork;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.DB.WM;
using RendaDex.Media.Serialization;
using NLog;
using Newtonsoft.Json;
using Timer = System.Threading.Timer;
using System.Configuration;
using RendaDex.Media.NetWork;
using RendaDex.Media.CommonLibrary;
using System.Net.Sockets;
using RendaDex.Media.Model;
using RendaDex.Media.Model.Web;
using System.Data;
using RendaDex.Media.Model.SecondaryDB;
using RendaDex.Media.Model.BLL;
using RendaDex.Media.Model.Other;
using System.Diagnostics;
using RendaDex.Media.Web.BehindCode.Responders;
using RendaDex.Media.Web.BehindCode.Utility;
using System.Net;
using RendaDex.Media.Service;

namespace RendaDex.Media.Web.Services
{
    /// <summary>
    /// DBService 的摘要说明
    /// </summary>
    [WebService(Namespace = "http://www.mediaservice.example")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class DBService : System.Web.Services.WebService
    {
        private static Logger nlog = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Text placed in ResponseModel.Third by the JSON-returning methods when ValidateUser
        /// fails, so the caller gets a readable refusal instead of a SOAP fault.
        /// </summary>
        private const string MSG_FORBID = "无权访问Web服务，请提供SoapHeader验证！";
        /// <summary>
        /// Appended after a dot to the password before hashing in HashPassword, so "abc" is hashed
        /// as the text "abc.prism".
        /// </summary>
        private const string SALT = "prism";

        /// <summary>
        /// Filled by the ASMX runtime from the incoming SOAP header only for methods marked with
        /// SoapHeader("Header"). For other methods, and for requests sent without the header, it
        /// stays null, which ValidateUser treats as a failed login unless the caller is local.
        /// </summary>
        public SecurityHeader Header;

        /// <summary>
        /// Returns the Base64 text of the SHA-256 digest of the UTF-8 bytes of pwd + "." + SALT.
        /// The 32-byte digest always gives a 44-character string. Null or empty input is returned
        /// unchanged, without hashing.
        /// </summary>
        private static string HashPassword(string pwd)
        {
            nlog.Debug("WebService.HashPassword");
            if (string.IsNullOrEmpty(pwd)) return pwd;

            SHA256 sha = SHA256.Create();
            var btOld = Encoding.UTF8.GetBytes(string.Format("{0}.{1}", pwd, SALT));

            var btNew = sha.ComputeHash(btOld);

            return Convert.ToBase64String(btNew);
        }

        private bool ValidateUser()
        {
            nlog.Debug("WebService.ValidateUser");
            string wsuser = ConfigurationManager.AppSettings["wsuser"];
            string wspwd = ConfigurationManager.AppSettings["wspwd"];

            try
            {
                var urlMsg = HttpContext.Current.Request.UserHostAddress;
                if (urlMsg.IndexOf("127.0.0.1", StringComparison.CurrentCultureIgnoreCase) >= 0
                    || urlMsg.IndexOf("localhost", StringComparison.CurrentCultureIgnoreCase) >= 0
                    || string.Equals(urlMsg, "::1", StringComparison.CurrentCultureIgnoreCase))
                    return true;

                if (Header != null)
                {
                    if (Header.UserID == wsuser && Header.Password == wspwd)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }
            return false;
        }

 

        #region 客户特定需求

        #region MediaCenter

        /// <summary>
        /// Returns whatever CacheServerService.FindAll produces for three empty string arguments.
        /// There is no try/catch, so a service failure reaches the caller as a SOAP fault.
        /// </summary>
        [WebMethod]
        public List<CacheServerModel> FindAllCacheServer()
        {
            nlog.Debug("WebService.FindAllCacheServer");
            List<CacheServerModel> list = new List<CacheServerModel>();
            CacheServerService ser = ServiceManager.GetByType(typeof(CacheServerService)) as CacheServerService;
            return ser.FindAll("", "", "");
        }

        /// <summary>
        /// 保存素材到MediaCenter
        /// </summary>
        /// <param name="res"></param>
        [WebMethod]
        public void SaveResource(ResourceModel res)
        {
            nlog.Debug("WebService.SaveResource");
            // The model is saved as received. Exceptions are not caught here and surface to the
            // client as a SOAP fault.
            ResourceService ser = ServiceManager.GetByType(typeof(ResourceService)) as ResourceService;
            ser.Save(res);
        }

        /// <summary>
        /// 删除素材
        /// </summary>
        /// <param name="id"></param>
        [WebMethod]
        [System.Web.Services.Protocols.SoapHeader("Header")]
        public void DeleteResource(long id)
        {
            nlog.Debug("WebService.DeleteResource");
            // A failed check returns silently, so the caller cannot tell a refused call from a
            // completed delete.
            if (!ValidateUser()) return;
            cacheserver_resourceService cache_ser = ServiceManager.GetByType(typeof(cacheserver_resourceService)) as cacheserver_resourceService;
            ResourceService ser = ServiceManager.GetByType(typeof(ResourceService)) as ResourceService;
            // The cache-server link rows for this resource are removed before the resource row. If
            // the first call throws, the resource row stays in place.
            cache_ser.Delete_rsID(id);
            ser.Delete(id);
        }

        /// <summary>
        /// 获取素材ID
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        [WebMethod]
        public Int64 GetResouceID(string path)
        {
            nlog.Debug("WebService.GetResouceID");

            // Two lookups are tried: GetResouce, which tries the raw path and then the virtual
            // path, and then a direct Find on the virtual path. 0 is returned when both give null,
            // so 0 doubles as "not found".
            var model = this.GetResouce(path);
            if (model != null)
            {
                return model.Id;
            }
            else
            {
                // ToVisualPath throws when path is shorter than the site root path, and that
                // exception is not caught here.
                string newpath = ToVisualPath(path);
                model = (ServiceManager.GetByType(typeof(ResourceService)) as ResourceService).Find(newpath);
                if (model != null)
                {
                    return model.Id;
                }
            }
            return 0;
        }

        /// <summary>
        /// 获取素材
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        [WebMethod]
        public ResourceModel GetResouce(string path)
        {
            nlog.Debug("WebService.GetResouce");

            ResourceService ser = ServiceManager.GetByType(typeof(ResourceService)) as ResourceService;
            // Looks the record up by the path exactly as given first. Only on a miss is the path
            // converted with ToVisualPath and tried again. Null means neither form matched.
            var model = ser.Find(path);
            if (model != null)
            {
                return model;
            }
            else
            {
                string newpath = ToVisualPath(path);
                model = ser.Find(newpath);
                if (model != null)
                {
                    return model;
                }
            }
            return null;
        }

        /// <summary>
        /// 同步素材到cacheserver
        /// </summary>
        /// <param name="rsID"></param>
        /// <param name="csID"></param>
        [WebMethod]
        public void SycResouceToCacheServer(long rsID, long csID)
        {
            nlog.Debug("WebService.SycResouceToCacheServer");
            cacheserver_resourceService ser = ServiceManager.GetByType(typeof(cacheserver_resourceService)) as cacheserver_resourceService;
            cacheserver_resource model = new cacheserver_resource();
            model.rsID = rsID;
            model.csID = csID;
            // New links are saved with Status 1, which GetSycStatus reports back until the row is
            // changed elsewhere.
            model.Status = 1;
            ser.Save(model);
        }

        /// <summary>
        /// 获取素材同步状态
        /// </summary>
        /// <param name="rsID"></param>
        /// <param name="csID"></param>
        /// <returns></returns>
        [WebMethod]
        public int GetSycStatus(long rsID, long csID)
        {
            nlog.Debug("WebService.GetSycStatus");
            cacheserver_resourceService ser = ServiceManager.GetByType(typeof(cacheserver_resourceService)) as cacheserver_resourceService;
            // The arguments are passed in the order rsID, csID. A missing link reports 0, which
            // callers cannot tell apart from a stored Status of 0.
            var model = ser.Find_csID_rsID(rsID, csID);
            if (model == null)
            {
                return 0;
            }
            else
            {
                return model.Status;
            }
        }

        /// <summary>
        /// 将物理路径转换为虚拟实际
        /// </summary>
        /// <param name="PhysicalPath"></param>
        /// <returns></returns>
        private string ToVisualPath(string PhysicalPath)
        {
            nlog.Debug("WebService.ToVisualPath");
            string basedir = HttpContext.Current.Server.MapPath("/");
            string VisualPath = "/" + PhysicalPath.Substring(basedir.Length).Replace("\\", "/");
            return VisualPath;
        }
        #endregion

        #region DBService
        [WebMethod]
        public PlayerModel FindPlayerByDeviceId(string deviceId)
        {
            nlog.Debug("WebService.FindPlayerByDeviceId");
            // Null is returned both when no player matches and when the lookup throws; the
            // exception is only logged.
            PlayerModel player = null;
            try
            {
                PlayerService ser = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;
                player = ser.FindByDeviceId(deviceId);
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }

            return player;
        }

        [WebMethod]
        public List<PlayerModel> GetAllPlayers()
        {
            nlog.Debug("WebService.GetAllPlayers");
            // This empty list is replaced by the service result and only survives when the service
            // call throws, so an empty result may also mean an error.
            List<PlayerModel> players = new List<PlayerModel>();
            try
            {
                PlayerService ser = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;
                players = ser.GetAllPlayers();
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }

            return players;
        }

        /// <summary>
        /// WebService - 获取所有的播放器
        /// </summary>
        /// <returns></returns>
        [WebMethod]
        public List<string> GetAllPlayerMacs()
        {
            nlog.Debug("WebService.GetAllPlayerMacs");
            // As in GetAllPlayers, a logged failure comes back as an empty list rather than a
            // fault.
            List<string> macs = new List<string>();
            try
            {
                PlayerService ser = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;
                macs = ser.FindAllDeviceIds();
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }

            return macs;
        }

        [WebMethod]
        public List<string> GetAllDidNames()
        {
            nlog.Debug("WebService.GetAllDidNames");
            var didNames = new List<string>();
            try
            {
                PlayerService ser = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;
                didNames = ser.FindAllDidNames();
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }

            return didNames;
        }

        [WebMethod]
        public bool UpdateInfo(PlayerModel player)
        {
            nlog.Debug("WebService.UpdateInfo");
            // False covers both a refusal from the service and a logged exception.
            bool ret = false;
            try
            {
                PlayerService ser = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;

                ret = ser.UpdateInfo(player);
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }
            return ret;
        }

        [WebMethod]
        public bool UpdateSelfIP(string deviceId)
        {
            nlog.Debug("WebService.UpdateSelfIP");
            bool ret = false;
            try
            {
                PlayerService ser = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;
                // Uses the one-argument UpdateIp overload, while UpdateIP below passes an explicit
                // address.
                ret = ser.UpdateIp(deviceId);
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }
            return ret;
        }

        [WebMethod]
        public bool UpdateIP(string deviceId, string ip)
        {
            nlog.Debug("WebService.UpdateIP");
            bool ret = false;
            try
            {
                PlayerService ser = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;
                ret = ser.UpdateIp(deviceId, ip);
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }
            return ret;
        }

        [WebMethod]
        public bool UpdateLastOnlineTime(string[] deviceIDs, DateTime[] dts)
        {
            nlog.Debug("WebService.UpdateLastOnlineTime");
            bool ret = false;
            try
            {
                // CombineArray pairs deviceIDs[i] with dts[i]. Mismatched lengths or empty arrays
                // give null, and the method returns false without calling the service. Null arrays
                // throw, are logged and also give false.
                var pairs = CombineArray(deviceIDs, dts);
                if (pairs == null)
                    return false;
                PlayerService ser = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;
                ret = ser.UpdateLastOnlineTime(pairs);
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }
            return ret;
        }

        [WebMethod]
        public bool UpdateName(string deviceId, string name)
        {
            nlog.Debug("WebService.UpdateName");
            bool ret = false;
            try
            {
                PlayerService ser = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;
                ret = ser.UpdateName(deviceId, name);
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }
            return ret;
        }

        [WebMethod]
        public bool UpdateSchedulingName(List<string> deviceIds, string schedlingName, List<SchedulingContentModel> contents)
        {
            nlog.Debug("WebService.UpdateSchedulingName");
            bool ret = false;
            try
            {
                PlayerService ser = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;
                ret = ser.UpdateSchedulingName(deviceIds, schedlingName, contents);
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }
            return ret;
        }

        /// <summary>
        /// 更新媒体服务器上的资源信息
        /// </summary>
        /// <param name="RescourceId">资源ID,不能为null,修改资源状态依赖此字段</param>
        /// <param name="name">资源名称</param>
        /// <param name="path">资源路径</param>
        /// <param name="length">资源大小</param>
        /// <param name="extension">扩展名</param>
        /// <param name="category">资源类型1=视频 2=文字</param>
        /// <param name="duration">视频时长</param>
        /// <returns>是否更新成功</returns>
        [WebMethod]
        public bool UpdateWmResourceInfo(String RescourceId, String name, string path, Int64 length, string extension, int category, decimal duration)
        {
            nlog.Debug("WebService.AddVideoInfo");
            bool result = false;
            try
            {
                WmResourceModel Resource = new WmResourceModel();
                Resource.RescourceId = RescourceId;
                Resource.Name = name;
                Resource.Path = path;
                Resource.Size = length;
                Resource.Extension = extension;
                Resource.Category = category;
                Resource.Duration = duration;
                // Every call stores the not-uploaded transfer state with StateDesc "1", whatever
                // state the resource had before.
                Resource.State = (int)TransferStateEnum.File_NotUploaded;
                Resource.StateDesc = "1";
                // The direct cast throws if the registry returns another type. That error, and any
                // service error, is logged and gives false.
                var service = (OnDemandService)ServiceManager.GetByType(typeof(OnDemandService));
                result = service.UpdateWmResourceInfo(Resource);

            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }

            return result;

        }
        /// <summary>
        /// 通过状态码和状态描述来修改资源表的状态码和状态描述
        /// </summary>
        /// <param name="state">状态码</param>
        /// <param name="stateCode">状态描述</param>
        /// <param name="FilmRescourceid">资源ID，修改资源依赖此字段</param>
        [WebMethod]
        public bool UpdateWmResourceByStateAndStateCode(String state, String stateCode, String FilmRescourceid)
        {
            nlog.Debug("WebService.UpdateWmResourceByStateAndStateCode");
            bool result = false;
            try
            {
                var service = (OnDemandService)ServiceManager.GetByType(typeof(OnDemandService));
                result = service.UpdateWmResourceByStateAndStateCode(state, stateCode, FilmRescourceid);

            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }

            return result;
          
        }
        /// <summary>
        /// 获取FTP服务器的模型Model
        /// </summary>
        /// <returns>FtpServerModel</returns>
        [WebMethod]
        public FtpServerModel GetFtpServerInfo()
        {
            nlog.Debug("WebService.GetFtpServerInfo");
            FtpServerModel ftpServer = null;
            try
            {
                var service = (OnDemandService)ServiceManager.GetByType(typeof(OnDemandService));
                // Credentials come from WebConfiguration, and the remote directory is the fixed
                // "/wardmedia/video". Null is returned when the service throws.
                ftpServer = service.GetFtpSeverInfo(WebConfiguration.FtpHostIP, WebConfiguration.FtpUserID, WebConfiguration.FtpPassword, "/wardmedia/video");
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }
            return ftpServer;

        }

        [WebMethod]
        public bool UpdateSwitchTime(string deviceId, List<string> times)
        {
            nlog.Debug("WebService.UpdateSwitchTime");
            bool ret = false;
            try
            {
                PlayerService ser = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;
                ret = ser.UpdateSwitchTime(deviceId, times);
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }
            return ret;
        }

        [WebMethod]
        public bool UpdateAttribute(string deviceId, List<PlayerAttributeModel> attrs)
        {
            nlog.Debug("WebService.UpdateAttribute");
            bool ret = false;
            try
            {
                PlayerService ser = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;
                ret = ser.UpdateAttribute(deviceId, attrs);
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }
            return ret;
        }

        [WebMethod]
        public bool UpdateAttributes(string deviceId, string[] keys, string[] values)
        {
            nlog.Debug("WebService.UpdateAttributes");
            bool ret = false;
            try
            {
                PlayerService ser = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;
                // keys and values are forwarded as parallel arrays; their lengths are not compared
                // here.
                ret = ser.UpdateAttributes(deviceId, keys, values);
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }
            return ret;
        }

        [WebMethod]
        public bool Register(PlayerModel player)
        {
            nlog.Debug("WebService.Register");
            bool ret = false;
            try
            {
                PlayerService ser = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;
                ret = ser.Register(player);
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }

            return ret;
        }

        [WebMethod]
        public bool SetState(List<string> keyvalues)
        {
            nlog.Debug("WebService.SetState");
            bool ret = false;
            try
            {
                PlayerService ser = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;

                // keyvalues is turned into tuples by the ToTupleList extension before it reaches
                // the service. A null list throws and becomes a fault.
                ret = ser.SetState(keyvalues.ToTupleList());

            }
            catch (Exception ex)
            {
                // Unlike most methods here, failures are rethrown as a SoapException with the
                // Server fault code. The client therefore sees a fault carrying only the original
                // message, rather than false.
                throw new System.Web.Services.Protocols.SoapException(ex.Message, System.Web.Services.Protocols.SoapException.ServerFaultCode);
            }

            return ret;
        }

        /// <summary>
        /// json 格式的val
        /// </summary>
        /// <param name="values"></param>
        /// <returns></returns>
        [WebMethod]
        public bool SetPlayerState(string values)
        {
            nlog.Debug("WebService.SetPlayerState");
            bool ret = false;
            try
            {
                PlayerService ser = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;
                ret = ser.SetState(values);
            }
            catch (Exception ex)
            {
                // Same fault behaviour as SetState; the raw string goes to the string overload of
                // PlayerService.SetState.
                throw new System.Web.Services.Protocols.SoapException(ex.Message, System.Web.Services.Protocols.SoapException.ServerFaultCode);
            }

            return ret;
        }

        /// <summary>
        /// 将所有播放器状态重置为离线
        /// </summary>
        [WebMethod]
        public void ResetPlayerStatus()
        {
            nlog.Debug("WebService.ResetPlayerStatus");
            PlayerService ser = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;
            ser.ResetPlayerStatus();
        }

        [WebMethod]
        public string ExportState()
        {
            nlog.Debug("WebService.ExportState");
            string ret = string.Empty;
            try
            {
                PlayerService ser = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;
                ret = ser.ExportState().ToString();
            }
            catch (Exception ex)
            {
                throw new System.Web.Services.Protocols.SoapException(ex.Message, System.Web.Services.Protocols.SoapException.ServerFaultCode);
            }

            return ret;
        }

        [WebMethod]
        [System.Web.Services.Protocols.SoapHeader("Header")]
        public string GetDownloadInfoByDeviceId(string deviceId)
        {
            nlog.Debug("WebService.GetDownloadInfoByDeviceId");
            // Returns a JSON ResponseModel. On success First is true and Second holds the device's
            // reply. Otherwise First is false and Third carries the refusal, not-found or
            // exception message.
            ResponseModel model = new ResponseModel();
            model.First = false;
            model.Second = string.Empty;
            model.Third = string.Empty;

            string result = string.Empty;

            //异常访问
            if (!ValidateUser())
            {
                model.Third = MSG_FORBID;
                return JsonHelper.SerializeObject(model);
            }

            try
            {
                // Asks the terminal through the media server with transit type 212. DoSocket
                // copies that type's reply Content into Second.
                var response = DoSocket(deviceId, 212);
                // First holds a boxed bool, so ToString gives "True" or "False" and the
                // case-insensitive compare accepts "True". When DoSocket reports failure (no
                // device id, no reply, socket error), its own Third or Fourth text is dropped and
                // replaced by the not-found message.
                if (response.First != null
                    && string.Compare(response.First.ToString(), "true", true) == 0
                    && response.Second != null)
                {
                    model.First = true;
                    model.Second = response.Second.ToString();
                }
                else
                {
                    model.Third = string.Format("找不到DeviceID={0}的终端的下载状态！", deviceId);
                }
            }
            catch (Exception ex)
            {
                model.Third = ex.Message;
            }

            return JsonHelper.SerializeObject(model);
        }

        [WebMethod]
        public string GetScreenStateByDeviceId(string deviceId)
        {
            nlog.Debug("WebService.GetScreenStateByDeviceId");
            ResponseModel model = new ResponseModel();
            model.First = false;
            model.Second = string.Empty;
            model.Third = string.Empty;

            string result = string.Empty;
            try
            {
                // Same pattern with transit type 111 but without a header check. Second takes the
                // object DoSocket set rather than a converted string.
                var response = DoSocket(deviceId, 111);
                if (response.First != null
                    && string.Compare(response.First.ToString(), "true", true) == 0
                    && response.Second != null)
                {
                    model.First = true;
                    model.Second = response.Second;
                }
                else
                {
                    model.Third = string.Format("找不到DeviceID={0}的终端的屏幕状态！", deviceId);
                }
            }
            catch (Exception ex)
            {
                model.Third = ex.Message;
            }

            return JsonHelper.SerializeObject(model);
        }

        [WebMethod]
        public string GetDeviceTimeByDeviceId(string deviceId)
        {
            nlog.Debug("WebService.GetDeviceTimeByDeviceId");
            ResponseModel model = new ResponseModel();
            model.First = false;
            model.Second = string.Empty;
            model.Third = string.Empty;

            string result = string.Empty;
            try
            {
                // Same flow as GetScreenStateByDeviceId, using transit type 112.
                var response = DoSocket(deviceId, 112);
                if (response.First != null
                    && string.Compare(response.First.ToString(), "true", true) == 0
                    && response.Second != null)
                {
                    model.First = true;
                    model.Second = response.Second;
                }
                else
                {
                    model.Third = string.Format("找不到DeviceID={0}的终端的屏幕状态！", deviceId);
                }
            }
            catch (Exception ex)
            {
                model.Third = ex.Message;
            }

            return JsonHelper.SerializeObject(model);
        }

        /// <summary>
        /// 获取终端的日志信息
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        [WebMethod]
        public string GetLogListByDeviceId(string deviceId, int type)
        {
            nlog.Debug("WebService.GetLogListByDeviceId");
            string logFileNames =string.Empty;
            // The filter object is serialized to JSON and sent as the transit content with type
            // 114. The reply Content is returned as raw text.
            UploadFilterModel uploadfile = new UploadFilterModel(type);
            var content = JsonHelper.SerializeObject(uploadfile,false);

            try
            {
                var response = DoSocket(deviceId, 114,  content);
                if (response.First != null
                    && string.Compare(response.First.ToString(), "true", true) == 0
                    && response.Second != null)
                {
                    logFileNames = response.Second.ToString();
                }
            }
            catch (Exception ex)
            {
                // An empty string is returned when the device does not answer with First true.
                // Exceptions become SOAP faults with the Server code.
                throw new System.Web.Services.Protocols.SoapException(
                    ex.Message, System.Web.Services.Protocols.SoapException.ServerFaultCode);
            }

            return logFileNames;
        }

        [WebMethod]
        public List<string> GetDebugsByDeviceId(string deviceId, string[] filenames, DateTime start)
        {
            nlog.Debug("WebService.GetDebugsByDeviceId");
            LogsService ser = ServiceManager.GetByType(typeof(LogsService)) as LogsService;
            // No try/catch here, so service errors reach the client as SOAP faults.
            return ser.FindRecentDebugs(deviceId, filenames, start);
        }

        [WebMethod]
        [System.Web.Services.Protocols.SoapHeader("Header")]
        public void ClearDebugAndErrorLogs(string deviceId)
        {
            nlog.Debug("WebService.ClearDebugAndErrorLogs");
            // A refused call returns without any signal, and the logs are left untouched.
            if (!ValidateUser()) return;
            LogsService ser = ServiceManager.GetByType(typeof(LogsService)) as LogsService;
            ser.ClearDebugAndErrorLogs(deviceId);
        }

        [WebMethod]
        [System.Web.Services.Protocols.SoapHeader("Header")]
        public string DebugByDeviceId(string deviceId,string ip, int port, bool enable)
        {
            nlog.Debug("WebService.DebugByDeviceId");
            ResponseModel model = new ResponseModel();
            model.First = false;
            model.Second = string.Empty;
            model.Third = string.Empty;
            if (!ValidateUser())
            {
                model.Third = MSG_FORBID;
                return JsonHelper.SerializeObject(model);
            }

            string result = string.Empty;
            try
            {
                // Packs the target as "ip|port|enable". For host "dbg", port 9000 and enable true,
                // the content is "dbg|9000|True", since bool.ToString capitalizes.
                result = string.Format("{0}|{1}|{2}", ip, port, enable);
                var response = DoSocket(deviceId, 113,result);
                // Unlike the query methods, Second is not required here. For type 113 DoSocket
                // sets both First and Second to the device's Flag == 1, so success means the
                // terminal confirmed.
                if (response.First != null
                    && string.Compare(response.First.ToString(), "true", true) == 0 )
                {
                    model.First = true;
                    model.Second = response.Second;
                }
                else
                {
                    model.Third = string.Format("无法调试DeviceID={0}的终端！", deviceId);
                }
            }
            catch (Exception ex)
            {
                model.Third = ex.Message;
            }

            return JsonHelper.SerializeObject(model);
        }

        [WebMethod]
        [System.Web.Services.Protocols.SoapHeader("Header")]
        public bool UpdatePasswordByDeviceId(string deviceId)
        {
            nlog.Debug("WebService.UpdatePasswordByDeviceId");
            bool ret = false;
            if (!ValidateUser()) return ret;
            try
            {
                var ser = ServiceManager.GetByType(typeof(PlayerPasswordService)) as PlayerPasswordService;
                // A new password is generated first and marked enabled only after the terminal
                // acknowledges it under transit type 30011. If the terminal does not confirm,
                // EnablePassword is not called and false is returned.
                var result=ser.CreatePassword(deviceId);
                // An empty result from CreatePassword skips the device call entirely.
                if (!string.IsNullOrEmpty(result))
                {
                    var response = DoSocket(deviceId, 30011, result);
                    if (response.First != null
                        && string.Compare(response.First.ToString(), "true", true) == 0)
                    {
                        ser.EnablePassword(deviceId);
                        ret = true;
                    }
                }
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }

            return ret;
        }

        [WebMethod]
        public bool SetScreenStateByDeviceId(string deviceId, string content)
        {
            nlog.Debug("WebService.SetScreenStateByDeviceId");
            bool ret = false;
            try
            {
                // content must be a JSON PlayerModel. Null from deserialization returns false, and
                // the deviceId argument overrides any DeviceId inside the JSON.
                var res = JsonHelper.DeserializeObject<PlayerModel>(content);
                if (res == null) return false;
                res.DeviceId = deviceId;
                PlayerService ser = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;
                ret = ser.SetScreenState(res);
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }

            return ret;
        }

        //处理网络通讯
        private ResponseModel DoSocket(
            string deviceId,
            int transitType,
            string content = "")
        {
            // Runs one request/reply exchange with the media server. The model starts as a success
            // with an empty Second. It is switched to failure for a missing device id, a missing
            // reply or an exception. Third carries error text and Fourth the no-reply message.
            ResponseModel model = new ResponseModel();
            model.First = true;
            model.Second = string.Empty;

            // A null or empty id returns at once, before any socket is opened.
            if (string.IsNullOrEmpty(deviceId))
            {
                model.First = false;
                model.Third = "没有指定设备ID！";
                return model;
            }

            // The socket is created outside the try so that the finally block can always close it.
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                //对MediaServer做Socket操作
                TransitRequestModel transit = new TransitRequestModel();
                transit.To = deviceId;
                transit.TransitType = transitType;
                // ExpiredSeconds is fixed at 90 for every request. Flag 0 and the caller's content
                // complete the request.
                transit.ExpiredSeconds = 90;
                transit.Flag = 0;
                transit.Content = content;

                // Frames the request with message type 301 via MessageHelper.Pack. Replies are
                // read below with a head-plus-length framing.
                byte[] data = MessageHelper.Pack(301, transit);

                // WebConfiguration.Timeout is multiplied into milliseconds, so a value of 30 gives
                // 30000 ms for both sending and receiving.
                socket.SendTimeout = socket.ReceiveTimeout = WebConfiguration.Timeout * 1000;
                // IPAddress.Parse needs a literal address in WebConfiguration.Adress. A host name
                // throws FormatException, which the catch handles like any other error.
                IPEndPoint iep = new IPEndPoint(IPAddress.Parse(WebConfiguration.Adress), WebConfiguration.Port);
                socket.Connect(iep);

                TCPSafeOperator.Send(socket, data);

                // Each pass reads one frame: a 4-byte head, a 4-byte length, then length bytes of
                // body if the length is positive. Heads 5 and 303 set need and read another frame.
                // Every other head, including 302 and unlisted values, ends the loop after that
                // frame.
                bool need = true;
                TransitResponseModel tresponse = null;
                while (need)
                {
                    need = false;
                    data = TCPSafeOperator.Receive(socket, 4);
                    // Both header fields are big-endian on the wire and converted with
                    // NetworkToHostOrder. Bytes 00 00 01 2E give head 302, and 00 00 00 10 give a
                    // 16-byte body.
                    int head = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(data, 0));
                    data = TCPSafeOperator.Receive(socket, 4);
                    int len = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(data, 0));
                    // data is cleared so that a zero-length frame leaves it null, which the 302
                    // case checks before unpacking.
                    data = null;
                    if (0 < len)
                    {
                        data = TCPSafeOperator.Receive(socket, len);
                    }

                    switch (head)
                    {
                        case 0:
                        case 2:
                        case 3:
                        case 4:
                            break;
                        case 5:
                        case 303:
                            need = true;
                            break;
                        case 302:
                            if (data != null)
                            {
                                // Only a 302 frame with a body produces tresponse. If the loop
                                // ends on any other head, tresponse stays null and the no-reply
                                // branch below runs.
                                tresponse = MessageHelper.Unpack<TransitResponseModel>(data);
                            }
                            break;
                        case 1:
                            break;
                    }
                }
                // After the loop, a packed message of type 1 is sent back before the reply is
                // interpreted.
                socket.Send(MessageHelper.Pack(1));

                //如果业务Socket返回，这里将数据赋给model
                if (tresponse != null)
                {
                    // How the reply fills the model depends on the transit type that was
                    // requested. Type 101 saves an image, the content types copy Content into
                    // Second, and the acknowledgement types set First and Second from Flag. Any
                    // other type leaves Second empty with First still true.
                    switch (transit.TransitType)
                    {
                        case 101:
                            //从byte[]转成image存在网站目录中
                            using (var ms=new MemoryStream(tresponse.Data))
                            {
                                Image returnImage = Image.FromStream(ms);
                                string screenName = Guid.NewGuid().ToString();

                                using (Graphics g = Graphics.FromImage(returnImage))
                                {

                                    Font font = new Font("宋体", 18, FontStyle.Bold, GraphicsUnit.Pixel);

                                    // Stamps the capture in red at 10,10 with the server's current
                                    // local time, formatted by the default culture.
                                    g.DrawString(DateTime.Now.ToString(), font, Brushes.Red, 10f, 10f);
                                }

                                //截图都放在 web/screen 目录下
                                string strScreenFoldPath = HttpContext.Current.Request.MapPath("/");
                                strScreenFoldPath = Path.Combine(strScreenFoldPath, "screen");

                                if (!Directory.Exists(strScreenFoldPath))
                                {
                                    Directory.CreateDirectory(strScreenFoldPath);
                                }

                                string strScreenFullPath = Path.Combine(strScreenFoldPath, screenName+".png");
                                if(File.Exists(strScreenFullPath))
                                {
                                    FileHelper.DeleteFile(strScreenFullPath);
                                }

                                returnImage.Save(strScreenFullPath, returnImage.RawFormat);

                                model.Second = screenName;

                                returnImage.Dispose();
                            }

                            break;
                        case 111:
                        case 112:
                        case 114:
                        case 212:
                        case 214:
                        case 501:
                        case 502:
                            model.Second =tresponse.Content;
                            break;
                        case 113:
                        case 204:
                        case 205:
                        case 303:
                        case 304:
                        case 305:
                        case 406:
                        case 407:
                        case 30011:
                            // Chained assignment: for Flag 1 both First and Second become true.
                            // For any other Flag both become false, so a refusal is reported as a
                            // failed call.
                            model.First = model.Second = tresponse.Flag==1;
                            break;
                    }
                }
                else
                {
                    // With no 302 reply, the model reports failure with the no-reply text in
                    // Fourth, leaving Third empty.
                    model.First = false;
                    model.Fourth = "终端响应超时！";
                }
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                model.First = false;
                model.Third = ex.Message;
            }
            finally
            {
                // Shutdown is only called on a connected socket, because it throws otherwise, for
                // example when Connect failed. Close runs in either case.
                if (socket != null)
                {
                    if (socket.Connected)
                    {
                        socket.Shutdown(SocketShutdown.Both);
                    }
                    socket.Close();
                    socket.Dispose();
                }
            }

            return model;
        }

        #endregion
        #endregion

        #region ledapi客户降级需求

        [WebMethod]
        public void UpdateOnlinePlayersState(List<string> onlinePlayers)
        {
            nlog.Debug("WebService.UpdateOnlinePlayersState");
            try
            {
                PlayerService ser = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;
                // The whole list is forwarded in one call. Errors are logged, and the caller gets
                // no indication of them.
                ser.UpdateOnlinePlayersState(onlinePlayers);
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }
        }


        /// <summary>
        /// 发送一条数据,并通知终端
        /// </summary>
        /// <param name="deivceId"></param>
        /// <param name="id"></param>
        /// <param name="number"></param>
        /// <param name="window"></param>
        /// <param name="business"></param>
        /// <param name="createTime"></param>
        /// <param name="businessCount"></param>
        /// <param name="allCount"></param>
        /// <param name="isSend"></param>
        /// <returns></returns>
        [WebMethod(Description = "发送一条数据,并通知终端")]
        public string queue_Send(string deivceId, 
            string id, string number, string window, string business,
            DateTime createTime, int businessCount, int allCount, bool isSend)
        {
            nlog.Debug("WebService.queue_Send");
            try
            {
                QueueService ser = ServiceManager.GetByType(typeof(QueueService)) as QueueService;
                QueueModel model = new QueueModel();

                model.Id = id;
                model.Number = number;
                model.Window = window;
                model.Business = business;
                model.CreateTime = createTime;
                model.BusinessCount= businessCount;
                model.AllCount = allCount;
                model.IsSend = isSend;

                // The single device id is wrapped in a list because both QueueService.Send and
                // MediaServerTool.TransitAsyn take a list of ids.
                List<string> deviceids = new List<string>() { deivceId };

                // The record is stored before the media server is sent the 10001 notice. If
                // storing throws, no notice is sent.
                ser.Send(model, deviceids);

                //告知mediaserver发送消息
                MediaServerTool.TransitAsyn(10001, deviceids);
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                // Returns "Done" on success or the exception message on failure, so callers must
                // compare the text to tell the cases apart.
                return ex.Message;
            }
            return "Done";
        }

        /// <summary>
        /// 发送一条数据,不通知终端
        /// </summary>
        /// <param name="deivceId"></param>
        /// <param name="id"></param>
        /// <param name="number"></param>
        /// <param name="window"></param>
        /// <param name="business"></param>
        /// <param name="createTime"></param>
        /// <param name="businessCount"></param>
        /// <param name="allCount"></param>
        /// <param name="isSend"></param>
        /// <returns></returns>
        [WebMethod(Description = "发送一条数据,不通知终端")]
        public string queue_Send2(string deivceId,
            string id, string number, string window, string business,
            DateTime createTime, int businessCount, int allCount, bool isSend)
        {
            nlog.Debug("WebService.queue_Send2");
            try
            {
                QueueService ser = ServiceManager.GetByType(typeof(QueueService)) as QueueService;
                QueueModel model = new QueueModel();
                model.Id = id;
                model.Number = number;
                model.Window = window;
                model.Business = business;
                model.CreateTime = createTime;
                model.BusinessCount = businessCount;
                model.AllCount = allCount;
                model.IsSend = isSend;

                List<string> deviceids = new List<string>() { deivceId };
                // Identical to queue_Send, except that no TransitAsyn notice follows the store.
                ser.Send(model, deviceids);
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                return ex.Message;
            }
            return "Done";

        }

        /// <summary>
        /// 只是让终端刷新数据，不删除
        /// </summary>
        /// <param name="deivceId"></param>
        /// <returns></returns>
        [WebMethod(Description = "不发送数据,只通知终端")]
        public string queue_SendMessage(string deivceId)
        {
            nlog.Debug("WebService.queue_SendMessage");
            try
            {
                List<string> deviceids = new List<string>() { deivceId };
                // Only sends the transit 10001 notice; no queue row is touched.
                MediaServerTool.TransitAsyn(10001, deviceids);
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                return ex.Message;
            }
            return "Done";
        }

        /// <summary>
        /// 删除一条数据,不通知终端
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [WebMethod(Description = "删除一条数据，不通知终端")]
        public string queue_DeleteNoMessage(string id)
        {
            nlog.Debug("WebService.queue_DeleteNoMessage");
            try
            {
                QueueService ser = ServiceManager.GetByType(typeof(QueueService)) as QueueService;
                // Deletes by record id alone. No device is named, and none is notified.
                ser.DeleteByID(id);
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                return ex.Message;
            }
            return "Done";
        }


        /// <summary>
        /// 删除一条数据,通知终端
        /// </summary>
        /// <param name="deivceId"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        [WebMethod(Description = "删除一条数据,并通知终端")]
        public string queue_DeleteNoMessage2(string deivceId, string id)
        {
            nlog.Debug("WebService.queue_DeleteNoMessage2");
            try
            {
                List<string> deviceids = new List<string>() { deivceId };

                QueueService ser = ServiceManager.GetByType(typeof(QueueService)) as QueueService;
                // Deletes first and then sends the 10001 notice to the given device. A failed
                // delete skips the notice and returns the error text.
                ser.DeleteByID(id);
                //告知mediaserver发送消息
                MediaServerTool.TransitAsyn(10001, deviceids);
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                return ex.Message;
            }
            return "Done";
        }


        #endregion

        #region EcPlayer客户需求

        /// <summary>
        /// 获取终端发送任务
        /// </summary>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        [WebMethod]
        public List<ProgramSendModel> FindSendsByDeviceId(string deviceId)
        {
            nlog.Debug("WebService.FindSendsByDeviceId");
            List<ProgramSendModel> model = new List<ProgramSendModel>();
            try
            {
                ProgramSendService ser = ServiceManager.GetByType(typeof(ProgramSendService)) as ProgramSendService;
                model = ser.FindByDeviceId(deviceId);
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }
            return model;
        }

        /// <summary>
        /// 更新发送状态
        /// </summary>
        /// <param name="id"></param>
        /// <param name="sendState"></param>
        /// <returns></returns>
        [WebMethod]
        public bool UpdateSendState(string id, string sendState)
        {
            nlog.Debug("WebService.UpdateSendState");
            bool ret = false;
            try
            {
                ProgramSendService ser = ServiceManager.GetByType(typeof(ProgramSendService)) as ProgramSendService;
                ret = ser.UpdateSendState(id, sendState);
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }
            return ret;
        }

        /// <summary>
        /// 保存发送数据
        /// </summary>
        /// <param name="programId"></param>
        /// <param name="deviceId"></param>
        /// <param name="name"></param>
        /// <param name="type"></param>
        /// <param name="checkState"></param>
        /// <param name="beginTime"></param>
        /// <param name="sendtime"></param>
        /// <param name="sendState"></param>
        /// <returns></returns>
        [WebMethod(Description = "LED发送后保存数据库时使用")]
        public bool LEDSend(string programId, string deviceId, string name, string type,
            string checkState, DateTime beginTime, 
            DateTime sendtime, string sendState)
        {
            nlog.Debug("WebService.LEDSend");
            bool ret = false;
            try
            {
                LEDSendModel model = new LEDSendModel()
                {
                    ProgramId = programId,
                    DeviceId = deviceId,
                    Name = name,
                    Type = type,
                    CheckState = "checked",
                    BeginTime = beginTime,
                    SendTime = sendtime,
                    SendState = sendState,
                };
                LEDSendService ser = ServiceManager.GetByType(typeof(LEDSendService)) as LEDSendService;

                // The boolean from Add is returned; exceptions are logged and give false.
                ret = ser.Add(model);
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }

            return ret;
        }


        /// <summary>
        /// 数组转换为字典
        /// </summary>
        /// <param name="keys"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        private Dictionary<string, DateTime> CombineArray(string[] keys, DateTime[] values)
        {
            // Builds the id-to-time map used by UpdateLastOnlineTime. Unequal lengths or empty
            // arrays return null. A repeated id keeps its first time, so keys {"a","b","a"} with
            // times {t1,t2,t3} give {a:t1, b:t2}. A null key throws ArgumentNullException.
            if (keys.Length != values.Length || keys.Length == 0)
                return null;
            Dictionary<string, DateTime> result = new Dictionary<string, DateTime>();
            for (int i = 0; i < keys.Length; i++)
            {
                if (!result.ContainsKey(keys[i]))
                    result.Add(keys[i], values[i]);
            }
            return result;
        }

        [WebMethod]
        public bool GetPlayersOnlineInfo(string emailServerHost, int emailServerPort, string mailFrom, string mailFromPassword, string[] toEmails)
        {
            nlog.Debug("WebService.GetPlayersOnlineInfo");
            bool ret = false;
            try
            {
                PlayerService ser = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;
                // ret becomes true once GetPlayersOnline returns without throwing; no outcome of
                // that call is inspected.
                ser.GetPlayersOnline(emailServerHost,emailServerPort,mailFrom,mailFromPassword, toEmails);
                ret = true;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }

            return ret;
        }
        #endregion

        #region 银行数据需求
        /// <summary>
        /// 保存银行数据，
        /// filename取值：
        /// RMBSaverate.thd（人民币存款利率）
        /// RMBLoanrate.thd（人民币贷款利率）
        /// FESaverate.thd（外汇存款利率）
        /// FESalerate.thd（中国农业银行结售汇牌价）
        /// </summary>
        /// <param name="content"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        [WebMethod(Description="保存银行数据，\r\n                filename取值：\r\n                RMBSaverate.thd（人民币存款利率）\r\n                RMBLoanrate.thd（人民币贷款利率）\r\n                FESaverate.thd（外汇存款利率）\r\n                FESalerate.thd（中国农业银行结售汇牌价）\r\n                    ")]
        public bool SaveBankCollect(string content, string fileName)
        {
            nlog.Debug("WebService.SaveBankCollect");
            try
            {
                ThirdDataService ser = ServiceManager.GetByType(typeof(ThirdDataService)) as ThirdDataService;

                // Success is reported whenever SaveFile returns a non-empty string; null or empty
                // counts as failure.
                var result = ser.SaveFile(content, fileName);
                return !string.IsNullOrEmpty(result);
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                return false;
            }
        }

        [WebMethod]
        public bool SaveBankCollect_Mode(SWDataTableModel mode, string fileName)
        {
            nlog.Debug("WebService.SaveBankCollect_Mode");
            try
            {
                ThirdDataService ser = ServiceManager.GetByType(typeof(ThirdDataService)) as ThirdDataService;
                // The table model is serialized to JSON and then stored through the same SaveFile
                // call that SaveBankCollect uses.
                var content = JsonHelper.SerializeObject(mode, false);
                var result = ser.SaveFile(content, fileName);
                return !string.IsNullOrEmpty(result);
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                return false;
            }
        }

        [WebMethod]
        public SWDataTableModel GetBankCollect(string fileName)
        {
            nlog.Debug("WebService.GetBankCollect");
            try
            {
                ThirdDataService ser = ServiceManager.GetByType(typeof(ThirdDataService)) as ThirdDataService;

                // Null is returned when the service throws.
                var result = ser.GetSWDataTable(fileName);
                return result;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                return null;
            }
        }

        #endregion


        #region 天气与RSS需求

        [WebMethod]
        public List<RssModel> LoadAll()
        {
            nlog.Debug("WebService.LoadAll");
            List<RssModel> list = new List<RssModel>();
            try
            {
                RssService ser = ServiceManager.GetByType(typeof(RssService)) as RssService;
                list = ser.LoadAll();
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }
            return list;

        }

        [WebMethod]
        public bool UpdateRssValue(RssModel rssEntity)
        {
            nlog.Debug("WebService.UpdateRssValue");
            bool result = false;
            try
            {
                RssService ser = ServiceManager.GetByType(typeof(RssService)) as RssService;
                result = ser.UpdateRssValue(rssEntity);
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }
            return result;
        }

        [WebMethod]
        public bool UpdateRssValueList(List<RssModel> modelList)
        {
            nlog.Debug("WebService.UpdateRssValueList");
            bool result = false;
            try
            {
                RssService ser = ServiceManager.GetByType(typeof(RssService)) as RssService;
                result = ser.UpdateRssValueList(modelList);
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }
            return result;
        }

        [WebMethod]
        public List<AreaModel> FindAreaList()
        {
            nlog.Debug("WebService.FindAreaList");
            AreaService ser = ServiceManager.GetByType(typeof(AreaService)) as AreaService;
            List<AreaModel> list = ser.FindByShouldCollect(true);
            return list;
        }

        [WebMethod]
        public bool SaveWeather(List<CurrentWeatherModel> CurrentWeatherList)
        {
            nlog.Debug("WebService.SaveWeather");
            CurrentWeatherService ser = ServiceManager.GetByType(typeof(CurrentWeatherService)) as CurrentWeatherService;
            bool result = ser.AddRange(CurrentWeatherList);
            return result;
        }

        /// <summary>
        /// Process-wide cache, shared by every request and every DBService instance because the
        /// fields are static. An empty list counts as not loaded, so an empty table causes a reload
        /// on every call.
        /// </summary>
        private static List<CurrentWeatherModel> m_currentWeatherList = new List<CurrentWeatherModel>();
        /// <summary>
        /// Time at which the cached list expires; each load sets it to five minutes later.
        /// </summary>
        private static DateTime m_currentWeatherList_expiretime = DateTime.Now;
        [WebMethod]
        public List<CurrentWeatherModel> GetCurrentWeatherList()
        {
            nlog.Debug("WebService.GetCurrentWeatherList1");
            // Reloads when the list is empty or the expiry has passed. A list loaded at 10:00 is
            // served unchanged until a call after 10:05 reloads it. The caller receives the cached
            // list instance itself.
            if (m_currentWeatherList.Count == 0 || m_currentWeatherList_expiretime < DateTime.Now)
            {
                nlog.Debug("WebService.GetCurrentWeatherList2");
                CurrentWeatherService ser = ServiceManager.GetByType(typeof(CurrentWeatherService)) as CurrentWeatherService;
                m_currentWeatherList = ser.LoadAll();
                m_currentWeatherList_expiretime = DateTime.Now.AddMinutes(5);
            }
            return m_currentWeatherList;
        }

        [WebMethod]
        public List<CurrentWeatherModel> GetCurrentWeatherListByCityIds(string cityIds)
        {
            nlog.Debug("WebService.GetCurrentWeatherListByCityIds");
            string[] list = cityIds.Split(',');
            // Filters the list from GetCurrentWeatherList, so results can be up to five minutes
            // old. A null cityIds throws at Split.
            return GetCurrentWeatherList().Where((CurrentWeatherModel t) => cityIds.Contains(t.CityId)).ToList();
        }

        [WebMethod]
        public CurrentWeatherModel FindCurrentWeatherByCityId(string cityId)
        {
            nlog.Debug("WebService.FindCurrentWeatherByCityId");
            CurrentWeatherService ser = ServiceManager.GetByType(typeof(CurrentWeatherService)) as CurrentWeatherService;
            // Reads through the service directly, bypassing the five-minute cache.
            return ser.FindByCityId(cityId);
        }

        [WebMethod]
        public string FindIssueTimeByCityId(string CityID)
        {
            nlog.Debug("WebService.FindIssueTimeByCityId");
            try
            {
                CurrentWeatherService ser = ServiceManager.GetByType(typeof(CurrentWeatherService)) as CurrentWeatherService;
                var result = ser.FindIssueTimeByCityId(CityID);
                // result.ToString() uses the server's current culture. On error, DateTime.MinValue
                // formatted the same way is returned, so callers must treat that value as a
                // failure marker.
                return result.ToString(); ;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                return DateTime.MinValue.ToString();
            }
        }


        [WebMethod]
        public string FindIssueTimeListByCityId(string cityId)
        {
            nlog.Debug("WebService.FindIssueTimeListByCityId");
            try
            {
                WeatherService ser = ServiceManager.GetByType(typeof(WeatherService)) as WeatherService;
                var result = ser.FindIssueTimeByCityId(cityId);
                // Returns only the date part in short-date form. The error path returns MinValue
                // with full date-time formatting, so the two outputs differ in shape.
                return result.ToShortDateString();
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                return DateTime.MinValue.ToString();
            }
        }


        [WebMethod]
        public bool SaveWeatherList(List<WeatherModel> WeatherList)
        {
            nlog.Debug("WebService.SaveWeatherList");
            bool ret = false;
            // The incoming list is wrapped as the single element of a list of lists, the type
            // WeatherService.Add takes.
            var weatherList = new List<List<WeatherModel>>();
            try
            {
                weatherList.Add(WeatherList);

                WeatherService ser = ServiceManager.GetByType(typeof(WeatherService)) as WeatherService;

                ret = ser.Add(weatherList);
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }

            return ret;
        }

        /// <summary>
        /// Same static five-minute cache scheme as the current-weather fields, kept separately for
        /// WeatherModel rows.
        /// </summary>
        private static List<WeatherModel> m_weatherList = new List<WeatherModel>();
        private static DateTime m_weatherList_expiretime = DateTime.Now;
        [WebMethod]
        public List<WeatherModel> GetWeatherList()
        {
            nlog.Debug("WebService.GetWeatherList1");
            if (m_weatherList.Count == 0 || m_weatherList_expiretime < DateTime.Now)
            {
                nlog.Debug("WebService.GetWeatherList2");
                WeatherService ser = ServiceManager.GetByType(typeof(WeatherService)) as WeatherService;
                m_weatherList = ser.LoadAll();
                m_weatherList_expiretime = DateTime.Now.AddMinutes(5);
            }
            return m_weatherList;
        }

        [WebMethod]
        public List<WeatherModel> GetWeatherListByCityIds(string cityIds)
        {
            nlog.Debug("WebService.GetWeatherListByCityIds");
            string[] list = cityIds.Split(',');
            // Served from the GetWeatherList cache, so it shares that cache's five-minute
            // staleness.
            return GetWeatherList().Where((WeatherModel t) => cityIds.Contains(t.CityId)).ToList();
        }

        [WebMethod]
        public List<WeatherModel> FindWeatherByCityId(string cityId)
        {
            nlog.Debug("WebService.FindWeatherByCityId");
            WeatherService ser = ServiceManager.GetByType(typeof(WeatherService)) as WeatherService;
            return ser.FindByCityId(cityId);
        }

        #endregion

        #region MessageCenter
        /// <summary>
        /// Resolves MessageService from ServiceManager on every access rather than holding a
        /// reference.
        /// </summary>
        MessageService MessageHandler
        {
            get
            {
                MessageService ser = ServiceManager.GetByType(typeof(MessageService)) as MessageService;
                return ser;
            }
        }
        [WebMethod]
        public void StoreMessage(MessageModel message)
        {
            nlog.Debug("WebService.StoreMessage");
            try
            {
                MessageHandler.StoreMessage(message);
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }
        }
        [WebMethod]
        public void StoreMessageWithCTCheck(MessageModel message, bool isSingleton)
        {
            nlog.Debug("WebService.StoreMessageWithCTCheck");
            try
            {
                MessageHandler.StoreMessage(message, isSingleton);
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }
        }
        [WebMethod]
        public void StoreMessageWithCCheck(MessageModel message, bool isSingleton)
        {
            nlog.Debug("WebService.StoreMessageWithCCheck");
            try
            {
                // Passes true as a third argument, which is the only difference from
                // StoreMessageWithCTCheck.
                MessageHandler.StoreMessage(message, isSingleton, true);
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }
        }

        /// <summary>
        /// Public but without WebMethod, so ASMX does not expose it as a SOAP operation; only .NET
        /// code holding a DBService can call it.
        /// </summary>
        public bool ExistMessage(string targetId, int category, int type)
        {
            nlog.Debug("WebService.ExistMessage");

            return MessageHandler.Exist(targetId, category, type);
        }
        [WebMethod]
        public List<MessageModel> PopMessages(int count)
        {
            nlog.Debug("WebService.PopMessages");
            List<MessageModel> result = new List<MessageModel>();
            try
            {
                // If PopMessages throws, the empty list created above is returned and the error is
                // only logged.
                result = MessageHandler.PopMessages(count);
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }
            return result;
        }


        [WebMethod]
        public List<MessageModel> PopCategoryMessages(int count, int category)
        {
            nlog.Debug("WebService.PopCategoryMessages");
            List<MessageModel> result = new List<MessageModel>();
            try
            {
                result = MessageHandler.PopMessages(count, category);
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }
            return result;
        }

        [WebMethod]
        public void DeleteMessage(string messageId)
        {
            nlog.Debug("WebService.DeleteMessage");
            try
            {
                MessageHandler.Delete(messageId);
            }
            catch (Exception ex)
            {
                nlog.Error(ex);

            }
        }
        [WebMethod]
        public void DelayMessage(string messageId, int seconds)
        {
            nlog.Debug("WebService.DelayMessage");
            try
            {
                // seconds is forwarded unchecked, so zero or negative values reach the service as
                // they are.
                MessageHandler.DelayMessage(messageId, seconds);
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }
        }
        [WebMethod]
        public void DeleteMessages(List<string> messageIdSet)
        {
            nlog.Debug("WebService.DeleteMessages");
            try
            {
                MessageHandler.Delete(messageIdSet);
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }
        }

        [WebMethod]
        public void SetMessageState(string messageId, int state)
        {
            nlog.Debug("WebService.SetMessageState");
            try
            {
                MessageHandler.SetState(messageId, state);
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }
        }

        [WebMethod]
        public void SetMessageStateBat(List<string> messageIdSet, int state)
        {
            nlog.Debug("WebService.SetMessageStateBat");
            try
            {
                MessageHandler.SetState(messageIdSet, state);
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }
        }

        [WebMethod]
        public void ClearExpiredMessages()
        {
            nlog.Debug("WebService.ClearExpiredMessages");
            try
            {
                MessageHandler.ClearExpiredMessages();
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }
        }
        #endregion


        #region 数据交换
        [WebMethod(Description = "清理超时的实时交换数据。")]
        public void ClearExchangeTimeout(int secondsTimeout)
        {
            nlog.Debug("WebService.ClearExchangeTimeout");
            try
            {
                DataExchangeService ser = ServiceManager.GetByType(typeof(DataExchangeService)) as DataExchangeService;
                ser.ClearTimeout(secondsTimeout);
            }
            catch (Exception ex)
            {
                // Wraps the error in a SoapException with an empty fault code, unlike the Server
                // fault code used by SetState.
                throw new System.Web.Services.Protocols.SoapException(ex.Message, System.Xml.XmlQualifiedName.Empty);
            }
        }
        #endregion





        #region  统计需求

        /// <summary>
        /// 统计播放器的数量
        /// </summary>
        /// <returns></returns>
        [WebMethod]
        public int ny_UploadLoadTerminalCount()
        {
            nlog.Debug("WebService.ny_UploadLoadTerminalCount");
            PlayerService ser = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;
            return ser.GetCount();
        }

        /// <summary>
        /// 统计x86平台播放器数量
        /// </summary>
        /// <returns></returns>
        [WebMethod]
        public int ny_UploadLoadX86Count()
        {
            nlog.Debug("WebService.ny_UploadLoadX86Count");

            PlayerService ser = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;
            // Counts players whose "platform" attribute equals "x86"; the Android counterpart
            // below uses "android".
            return ser.GetPlayerCountByAttribute("platform", "x86");
        }

        /// <summary>
        /// 统计安卓播放器数量
        /// </summary>
        /// <returns></returns>
        [WebMethod]
        public int ny_UploadLoadAndroidCount()
        {
            nlog.Debug("WebService.ny_UploadLoadAndroidCount");
            PlayerService ser = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;
            return ser.GetPlayerCountByAttribute("platform", "android");
        }

        /// <summary>
        /// 统计在线的x86播放器数量
        /// </summary>
        /// <returns></returns>
        [WebMethod]
        public int ny_UploadLoadOnlineX86Count()
        {
            nlog.Debug("WebService.ny_UploadLoadOnlineX86Count");
            
            PlayerService ser = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;
            // Combines the Online state value with the platform attribute, so offline x86 players
            // are not counted.
            return ser.GetPlayerCountByStateAndPlatform((int)PlayerState.Online, "x86");
        }

        /// <summary>
        /// 统计在线的安卓播放器数量
        /// </summary>
        /// <returns></returns>
        [WebMethod]
        public int ny_UploadLoadOnlineAndroidCount()
        {
            nlog.Debug("WebService.ny_UploadLoadOnlineAndroidCount");
            PlayerService ser = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;
            return ser.GetPlayerCountByStateAndPlatform((int)PlayerState.Online, "android");
        }


        /// <summary>
        /// 统计分组的数量
        /// </summary>
        /// <returns></returns>
        [WebMethod]
        public int ny_UploadLoadGroupCount()
        {
            nlog.Debug("WebService.ny_UploadLoadGroupCount");
            GroupService ser = ServiceManager.GetByType(typeof(GroupService)) as GroupService;
            return ser.GetCount();
        }

        /// <summary>
        /// 统计指定设备所处的分组结构。
        /// 结构描述为："分组1/分组2/分组3"
        /// </summary>
        /// <returns></returns>
        [WebMethod]
        public string ny_UploadLoadGroupStruct(string deviceId)
        {
            nlog.Debug("WebService.ny_UploadLoadGroupStruct");
            GroupService ser = ServiceManager.GetByType(typeof(GroupService)) as GroupService;
            // A device with no group gives an empty string. Otherwise all groups are loaded once,
            // and FindGroupStruct walks up the parent chain in memory.
            GroupModel group = ser.FindGroupByDeviceId(deviceId);
            if (group == null)
            {
                return "";
            }
            List<GroupModel> groupList = ser.FindAll();
            //递归从指定分组一直找到顶
            string structStr = "";
            FindGroupStruct(groupList, group, ref structStr);
            return structStr;
        }

        /// <summary>
        /// 根据所有的组合设备构建组的路径
        /// </summary>
        /// <param name="groupList">设备所有的组</param>
        /// <param name="group">当前组</param>
        /// <param name="structStr">组路径栈,带前缀'/'</param>
        private void FindGroupStruct(List<GroupModel> groupList, GroupModel group, ref string structStr)
        {
            // Each level prepends "/" + its name, so for group C under B under A the walk produces
            // "/C", then "/B/C", then "/A/B/C". Recursion stops at a group whose ParentId is empty
            // or matches no loaded group. Every group carrying the parent's id is followed, so
            // duplicate ids add extra segments.
            nlog.Debug("WebService.FindGroupStruct");
            structStr = "/" + group.Name + structStr;
            foreach (GroupModel item in groupList)
            {
                if (!String.IsNullOrEmpty(group.ParentId) && item.Id == group.ParentId)
                {
                    FindGroupStruct(groupList, item, ref structStr);
                }
            }
        }

        /// <summary>
        /// 统计分组列表
        /// </summary>
        /// <returns></returns>
        [WebMethod]
        public List<GroupModel> ny_UploadLoadGroupList()
        {
            nlog.Debug("WebService.ny_UploadLoadGroupList");
            GroupService ser = ServiceManager.GetByType(typeof(GroupService)) as GroupService;
            return ser.FindAll();
        }

        /// <summary>
        /// 统计节目的数量
        /// </summary>
        /// <returns></returns>
        [WebMethod]
        public int ny_UploadLoadProgramCount()
        {
            nlog.Debug("WebService.ny_UploadLoadProgramCount");
            ProgramService ser = ServiceManager.GetByType(typeof(ProgramService)) as ProgramService;
            return ser.GetCount();
        }

        /// <summary>
        /// 统计素材数量
        /// </summary>
        /// <returns></returns>
        [WebMethod]
        public int ny_UploadLoadResourceCount()
        {
            nlog.Debug("WebService.ny_UploadLoadResourceCount");
            ResourceService ser = ServiceManager.GetByType(typeof(ResourceService)) as ResourceService;
            // Passes the fixed path "/opt/resources" to GetCount.
            return ser.GetCount("/opt/resources");
        }

        /// <summary>
        /// 统计用户数量
        /// </summary>
        /// <returns></returns>
        [WebMethod]
        public int ny_UploadLoadUserCount()
        {
            nlog.Debug("WebService.ny_UploadLoadUserCount");
            UserService ser = ServiceManager.GetByType(typeof(UserService)) as UserService;
            return ser.GetCount();
        }

        /// <summary>
        /// 统计角色个数
        /// </summary>
        /// <returns></returns>
        [WebMethod]
        public int ny_UploadLoadRoleCount()
        {
            nlog.Debug("WebService.ny_UploadLoadRoleCount");
            RoleService ser = ServiceManager.GetByType(typeof(RoleService)) as RoleService;
            return ser.FindCount();
        }

        /// <summary>
        /// 统计日志总数。
        /// </summary>
        /// <returns></returns>
        [WebMethod]
        public int ny_UploadLoadLogCount()
        {
            nlog.Debug("WebService.ny_UploadLoadLogCount");
            LogsService ser = ServiceManager.GetByType(typeof(LogsService)) as LogsService;
            return ser.GetAllRecordCount();
        }

        /// <summary>
        /// 统计人脸识别日志总数。
        /// </summary>
        /// <returns></returns>
        [WebMethod]
        public int ny_UploadLoadFacelogCount()
        {
            nlog.Debug("WebService.ny_UploadLoadFacelogCount");
            FaceLogService ser = ServiceManager.GetByType(typeof(FaceLogService)) as FaceLogService;
            return ser.GetAllRecordCount();
        }


        [WebMethod]
        public bool ny_SaveClientInfo(SysConfigModel model)
        {
            nlog.Debug("WebService.ny_SaveClientInfo");
            SysConfigService ser = ServiceManager.GetByType(typeof(SysConfigService)) as SysConfigService;
            return ser.SaveClientInfo(model);
        }

        [WebMethod]
        public bool ny_DeleteClientInfoByStartLikeTagkey(string tagkey)
        {
            nlog.Debug("WebService.ny_DeleteClientInfoByStartLikeTagkey");
            SysConfigService ser = ServiceManager.GetByType(typeof(SysConfigService)) as SysConfigService;
            return ser.DeleteByStartLikeTagkey(tagkey);
        }




        #endregion

        #region 数据库管理相关

        #region 备份
        /// <summary>
        /// 备份主数据库
        /// </summary>
        /// <returns></returns>
        [WebMethod]
        public ResponseModel BackupDB()
        {
            nlog.Debug("WebService.BackupDB");
            ResponseModel response = new ResponseModel();
            try
            {
                // GetBaseDir returns the database install directory. Through its out parameter it
                // also returns the connection string, which ParseConnectionString splits into Ip,
                // Port and Database.
                DatabaseService databaseService = new DatabaseService();
                //返回数据库安装目录  
                string databaseBaseDir = databaseService.GetBaseDir(out string ConnectionString);

                // The dump file sits under the application base directory, inside the configured
                // BackupPath. It is named from the database name and a 14-digit yyyyMMddHHmmss
                // stamp, e.g. "media_<stamp>.sql" for database "media", so repeated backups do not
                // overwrite each other.
                ConnectionStringModel CSModel = CommonMethod.ParseConnectionString(ConnectionString);



                //路径加上时间，以防下次导出覆盖原备份文件  
                string outputPath = WebConfiguration.BackupPath + CSModel.Database + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".sql";
                //指向应用程序域的基目录 
                outputPath = AppDomain.CurrentDomain.BaseDirectory + outputPath;

                // Builds one cmd line. It switches to the drive letter taken from before the first
                // ':' of the install directory, changes into its bin folder and runs mysqldump for
                // the parsed host, port and database, redirecting output to the dump file. For
                // install dir "C:/mysql" the command starts "C: && cd C:/mysql/bin".
                string cmdText = string.Format("{0}: && cd {1} && mysqldump -h{2} -P{3} -uroot -pDB_PASSWORD_PLACEHOLDER {4} > {5}", databaseBaseDir.Split(':')[0], databaseBaseDir + "/bin", CSModel.Ip, CSModel.Port, CSModel.Database, outputPath);

                //如果目录不存在则创建目录  
                if (!Directory.Exists(Path.GetDirectoryName(outputPath)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(outputPath));
                }
                BusinessResultModel backupResult = CommonMethod.ExecuteCommand(cmdText);
                // The helper's Result and Message are copied into First and Fourth. An exception
                // also lands here as First false with its message in Fourth.
                response.First = backupResult.Result;
                response.Fourth = backupResult.Message;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                response.First = false;
                response.Fourth = ex.Message;
            }

            return response;
        }
        #endregion

        #region 检查
        /// <summary>
        /// 检查所有数据表
        /// </summary>
        /// <param name="pattern">检查模式</param>
        /// <returns></returns>
        [WebMethod]
        public ResponseModel CheckAllTable(string pattern)
        {
            nlog.Debug("WebService.CheckAllTable");
            ResponseModel response = new ResponseModel();
            try
            {
                // The pattern is lowercased and split on single spaces, and every word must appear
                // in Variable.patternArr; one word outside it rejects the call. An empty pattern
                // skips the check entirely. A null pattern throws and is reported through the
                // catch.
                var patterns = pattern.ToLower().Split(' ');
                if (pattern != "" && patterns.Except(Variable.patternArr).Any())
                {
                    // A rejection is reported as First true (no exception), Second false and the
                    // reason in Fourth; the maintenance methods below use the same convention.
                    response.First = true;
                    response.Second = false;
                    response.Fourth = "模式不正确，请改为（quick fast medium extended changed）其中一种";
                    return response;
                }
                DatabaseService databaseService = new DatabaseService();
                //返回数据库中所有的可疑表名
                List<string> unNormalTableNameList = databaseService.CheckAllTable(pattern);
                // On success Second carries the table names the check flagged, which may be an
                // empty list.
                response.First = true;
                response.Second = unNormalTableNameList;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                response.First = false;
                response.Fourth = ex.Message;
            }

            return response;
        }
        #endregion

        #region 修复
        /// <summary>
        /// 修复指定的表
        /// </summary>
        /// <param name="pattern">修复模式</param>
        /// <param name="tableNameStr">需要修复的表名，多个表名用，分割</param>
        /// <returns></returns>
        [WebMethod]
        public ResponseModel RepairTable(string pattern, string tableNameStr)
        {
            nlog.Debug("WebService.RepairTable");
            ResponseModel response = new ResponseModel();
            try
            {
                var patterns = pattern.ToLower().Split(' ');
                if (pattern != "" && patterns.Except(Variable.repairPatternArr).Any())
                {
                    response.First = true;
                    response.Second = false;
                    response.Fourth = "模式不正确，请改为（quick extended）其中一种";
                    return response;
                }
                string tableNameStr2 = "";
                // Each comma-separated name is trimmed, has any backtick doubled and is wrapped in
                // backticks. " a , b`c" becomes "`a`,`b``c`" once the trailing comma is trimmed.
                string[] tableNameArr = tableNameStr.Split(',');
                foreach (string tableName in tableNameArr)
                {
                    tableNameStr2 += "`" + tableName.Trim().Replace("`", "``") + "`,";
                }

                DatabaseService databaseService = new DatabaseService();
                //返回数据库中修复后的信息列表
                List<TableStatusModel> resultList = databaseService.RepairTable(tableNameStr2.TrimEnd(','), pattern);
                // Any table whose OperationResult is false makes the call report Second false,
                // with the failing entries in Third and their names joined in Fourth.
                var failList = resultList.Where(o => !o.OperationResult).ToList();
                string failStr = "";
                foreach (var item in failList)
                {
                    failStr += item.TableName + ",";
                }
                if (failStr != "")
                {
                    response.First = true;
                    response.Second = false;
                    response.Third = failList;
                    response.Fourth = failStr.TrimEnd(',') + "，这些表修复失败了！";
                    return response;
                }
                //修复完成
                response.First = true;
                response.Second = true;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                response.First = false;
                response.Fourth = ex.Message;
            }

            return response;
        }

        /// <summary>
        /// 修复所有的非正常的表
        /// </summary>
        /// <param name="checkPattern">检查模式</param>
        /// <param name="repairPattern">修复模式</param>
        /// <returns></returns>
        [WebMethod]
        public ResponseModel RepairAllTable(string checkPattern, string repairPattern)

        {
            nlog.Debug("WebService.RepairAllTable");
            ResponseModel response = new ResponseModel();
            try
            {
                // Both patterns are validated as in CheckAllTable and RepairTable before any
                // database work starts.
                var checkPatterns = checkPattern.ToLower().Split(' ');
                if (checkPattern != "" && checkPatterns.Except(Variable.patternArr).Any())
                {
                    response.First = true;
                    response.Second = false;
                    response.Fourth = "checkPattern参数不正确，请改为（quick fast medium extended changed）其中一种";
                    return response;
                }

                var repairPatterns = repairPattern.ToLower().Split(' ');
                if (repairPattern != "" && repairPatterns.Except(Variable.repairPatternArr).Any())
                {
                    response.First = true;
                    response.Second = false;
                    response.Fourth = "repairPattern参数不正确，请改为（quick extended）其中一种";
                    return response;
                }

                DatabaseService databaseService = new DatabaseService();
                //返回数据库中所有的可疑表名
                List<string> unNormalTableNameList = databaseService.CheckAllTable(checkPattern);
                // A null or empty check result stops early with Second false and a
                // nothing-to-repair message, so Second false here does not always mean a failure.
                if (unNormalTableNameList == null || unNormalTableNameList.Count == 0)
                {
                    response.First = true;
                    response.Second = false;
                    response.Fourth = "没有表需要修复";
                    return response;
                }

                string unNormalTableNameStr = "";
                //拼接字符串
                foreach (string tableName in unNormalTableNameList)
                {
                    // Names come from the CheckAllTable result and are wrapped in backticks to
                    // form the comma-joined list passed to RepairTable.
                    unNormalTableNameStr += "`" + tableName + "`,";
                }

                List<TableStatusModel> resultList = databaseService.RepairTable(unNormalTableNameStr.TrimEnd(','), repairPattern);
                var failList = resultList.Where(o => !o.OperationResult).ToList();
                string failStr = "";
                foreach (var item in failList)
                {
                    failStr += item.TableName + ",";
                }
                if (failStr != "")
                {
                    response.First = true;
                    response.Second = false;
                    // Unlike RepairTable, the failing entries are not put in Third; only their
                    // names appear in Fourth.
                    response.Fourth = failStr.TrimEnd(',') + "，这些表修复失败了！";
                    return response;
                }
                //修复完成
                response.First = true;
                response.Second = true;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                response.First = false;
                response.Fourth = ex.Message;
            }
            return response;
        }
        #endregion

        #region 优化
        /// <summary>
        /// 优化数据表
        /// </summary>
        /// <param name="type">优化类型（指定的/所有的）</param>
        /// <param name="tableNameStr">要优化的表名，多个表名用逗号分隔</param>
        /// <returns></returns>
        [WebMethod]
        public ResponseModel OptimizeTable(string type, string tableNameStr)
        {
            nlog.Debug("WebService.OptimizeTable");
            ResponseModel response = new ResponseModel();
            try
            {
                // Rejected when both arguments are blank. A blank table list is accepted only when
                // type equals "all" in any letter case: ("ALL", "") proceeds and ("some", "") is
                // rejected. When table names are given, type is not checked here and both are
                // passed on to OptimizeTable.
                if (string.IsNullOrWhiteSpace(type) && string.IsNullOrWhiteSpace(tableNameStr))
                {
                    response.First = true;
                    response.Second = false;
                    response.Fourth = "优化类型、表名不能都为空";
                    return response;
                }

                if (string.IsNullOrWhiteSpace(tableNameStr) && type.ToLower() != "all")
                {
                    response.First = true;
                    response.Second = false;
                    response.Fourth = "参数优化类型错误";
                    return response;
                }

                DatabaseService databaseService = new DatabaseService();
                //返回数据库中优化后的信息列表
                List<TableStatusModel> resultList = databaseService.OptimizeTable(type, tableNameStr);
                // Failures are reported as in RepairTable: Second false, failing entries in Third
                // and their names in Fourth.
                var failList = resultList.Where(o => !o.OperationResult).ToList();
                string failStr = "";
                foreach (var item in failList)
                {
                    failStr += item.TableName + ",";
                }
                if (failStr != "")
                {
                    response.First = true;
                    response.Second = false;
                    response.Third = failList;
                    response.Fourth = failStr.TrimEnd(',') + "，这些表优化失败了！";
                    return response;
                }
                //优化完成
                response.First = true;
                response.Second = true;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                response.First = false;
                response.Fourth = ex.Message;
            }

            return response;
        }
        #endregion

        #endregion
    }
}
