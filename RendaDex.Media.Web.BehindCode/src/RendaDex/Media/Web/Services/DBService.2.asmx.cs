/*
 * Exposes an ASMX SOAP service whose web methods mostly look up a service object from
 * ServiceManager by its type and pass their arguments straight to it. The methods cover resources
 * and their cache-server links, terminals (players), on-demand resources, queue data, stored
 * messages, weather, RSS, bank data, client info and statistics counts. Methods that must reach a
 * terminal go through DoSocket, which opens a TCP connection to the address and port in
 * WebConfiguration, sends one packed transit request, reads framed replies until a final frame
 * arrives, and shapes the reply into a ResponseModel. Methods tagged with SoapHeader("Header")
 * call ValidateUser before doing any work. Many methods log exceptions and return a default value,
 * while others let them propagate or rethrow them as SoapException so the caller receives a SOAP
 * fault.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Drawing;
using System.Web;
using System.Web.Services;
using RendaDex.Media.Constant;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Service;
using System.Configuration;
using RendaDex.Media.Model.DB.WM;
using RendaDex.Media.Web.BehindCode.Responders;
using RendaDex.Media.Web.BehindCode.Utility;
using RendaDex.Media.Serialization;
using RendaDex.Media.Model.NetWork;
using RendaDex.Media.Model.Web;
using System.Web.Services.Protocols;
using RendaDex.Media.Model.SecondaryDB;
using RendaDex.Media.Model.Other;
using RendaDex.Media.NetWork;
using System.Xml;
using NLog;


namespace RendaDex.Media.Web.Services
{
    /// <summary>
    /// 媒体服务的操作接口
    /// </summary>
    [WebService(Namespace = "http://www.mediaservice.example")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [ToolboxItem(false)]
    [SoapDocumentService(RoutingStyle = SoapServiceRoutingStyle.RequestElement)]
    public class DBService : WebService
    {
        /// <summary>
        /// One logger shared by all requests. Data-access methods log entry at Trace level and most
        /// terminal-facing methods log at Debug level.
        /// </summary>
        private static Logger nlog = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Only GetDownloadInfoByDeviceId and DebugByDeviceId use this text, placing it in the
        /// Third field of their JSON reply when ValidateUser refuses the call.
        /// </summary>
        private const string MSG_FORBID = "无权访问Web服务，请提供SoapHeader验证！";

        /// <summary>
        /// User的验证
        /// </summary>
        public SecurityHeader Header;

        /// <summary>
        /// 验证Web服务是否有权限访问
        /// </summary>
        /// <returns></returns>
        private bool ValidateUser()
        {
            nlog.Trace("WebService.ValidateUser");
            // The expected credentials are read from the wsuser and wspwd app settings on every
            // call, so a settings change applies without a restart. A key that is absent reads as
            // null.
            var u = ConfigurationManager.AppSettings["wsuser"];
            var p = ConfigurationManager.AppSettings["wspwd"];

            try
            {
                /* 首先验证本地访问的Web服务器权限 */

                var ip = HttpContext.Current.Request.UserHostAddress;

                // Loopback callers pass without any header. The IPv4 and "localhost" checks are
                // substring matches on the client address, and the IPv6 check is an exact match on
                // "::1".
                if (ip.IndexOf("127.0.0.1", StringComparison.CurrentCultureIgnoreCase) >= 0 ||
                    ip.IndexOf("localhost", StringComparison.CurrentCultureIgnoreCase) >= 0 ||
                    string.Equals(ip, "::1", StringComparison.OrdinalIgnoreCase))
                    return true;

                /* 再验证请求的Web服务器权限 */
                if (Header != null)
                {
                    // String == is an ordinal, case-sensitive comparison, so the header values
                    // must match the settings exactly.
                    if (Header.UserID == u && Header.Password == p)
                    {
                        return true;
                    }
                }
            }
            catch(Exception ex)
            {
                // Any exception, for example HttpContext.Current being null outside a request, is
                // logged and then falls through to a refusal.
                nlog.Error(ex);
            }
          
            return false;
        }

        /// <summary>
        /// No try block here, so a failure in the service reaches the ASMX runtime, which returns
        /// it to the caller as a SOAP fault.
        /// </summary>
        [WebMethod]
        public List<CacheServerModel> FindAllCacheServer()
        {
            nlog.Trace("WebService.FindAllCacheServer");

            var service = ServiceManager.GetByType(typeof(CacheServerService)) as CacheServerService;
            return service.FindAll();
        }

        [WebMethod]
        public void SaveResource(ResourceModel res)
        {
            nlog.Trace("WebService.SaveResource");
            var service = ServiceManager.GetByType(typeof(ResourceService)) as ResourceService;
            // The model is passed as received. Whether it inserts or updates is decided inside
            // ResourceService.Save.
            service.Save(res);
        }
        [WebMethod]
        [SoapHeader("Header")]
        public void DeleteResource(long id)
        {
            nlog.Trace("WebService.DeleteResource");
            // An unauthorized call returns without deleting anything and without raising a fault.
            // Because the method returns void, the caller sees the same empty reply whether or not
            // the delete happened.
            if (!ValidateUser()) return;
            var service_synVid = ServiceManager.GetByType(typeof(cacheserver_resourceService)) as cacheserver_resourceService;
            var service_resource = ServiceManager.GetByType(typeof(ResourceService)) as ResourceService;

            // The resource's cache-server link rows are removed first, and only then the resource
            // row itself.
            service_synVid.Delete_rsID(id);
            service_resource.Delete(id);
        }


        [WebMethod]
        public long GetResouceID(string path)
        {          
            nlog.Trace("WebService.GetResouceID");
            // GetResouce already tries the raw path and then its site-relative form. The second
            // lookup below repeats that on the converted path.
            var service = this.GetResouce(path);

            if (service != null)
            {
                return service.Id;
            }

            // The physical path is converted to a site-relative form, for example a file under the
            // site root becomes "/media/a.mp4".
            var name = ToVisualPath(path);

            service = this.GetResouce(name);

            if (service != null)
            {
                return service.Id;
            }

            // Zero is the "not found" answer, so callers must treat 0 as no resource rather than
            // as an id.
            return 0;
        }

        [WebMethod]
        public ResourceModel GetResouce(string path)
        {
            nlog.Trace("WebService.GetResouce");
            var service = ServiceManager.GetByType(typeof(ResourceService)) as ResourceService;

            // The first attempt uses the path exactly as the caller sent it.
            var result = service.Find(path);
            if (result != null)
            {
                return result;
            }

            // The fallback attempt uses the site-relative path produced by ToVisualPath, so both
            // physical and virtual forms of a stored path can match.
            var name = ToVisualPath(path);
            result = service.Find(name);
            if (result != null)
            {
                return result;
            }

            // Null is returned only after both lookups miss.
            return null;
        }

        [WebMethod]
        public void SycResouceToCacheServer(long rsID, long csID)
        {
            nlog.Trace("WebService.SycResouceToCacheServer");
            var service = ServiceManager.GetByType(typeof(cacheserver_resourceService)) as cacheserver_resourceService;

            // A new link row is created between resource rsID and cache server csID. The rows'
            // meaning is decided by cacheserver_resourceService.
            cacheserver_resource model = new cacheserver_resource();
            model.rsID = rsID;
            model.csID = csID;
            // Status starts at 1 when the sync is requested. GetSycStatus later returns whatever
            // value the row holds then.
            model.Status = 1;
            service.Save(model);
        }

        [WebMethod]
        public int GetSycStatus(long rsID, long csID)
        {
            nlog.Trace("WebService.GetSycStatus");

            var service = ServiceManager.GetByType(typeof(cacheserver_resourceService)) as cacheserver_resourceService;

            cacheserver_resource model = service.Find_csID_rsID(rsID, csID);

            if (model == null)
            {
                // Zero stands for "no link row exists", distinct from any stored Status value.
                return 0;
            }
            else
            {
                return model.Status;
            }
    
        }

        private string ToVisualPath(string PhysicalPath)
        {
            nlog.Trace("WebService.ToVisualPath");
            // MapPath("/") gives the physical site root, for example C:\site\ with a trailing
            // backslash.
            var serverroot = HttpContext.Current.Server.MapPath("/");
            // Paths shorter than the root come back unchanged. Longer paths lose as many leading
            // characters as the root has: C:\site\media\a.mp4 becomes "/" + "media/a.mp4" after
            // backslashes turn into slashes.
            if (PhysicalPath.Length < serverroot.Length) return PhysicalPath;
            var path = "/" + PhysicalPath.Substring(serverroot.Length).Replace("\\", "/");

            return path;
        }


        #region WebMethods - 终端API（对外公开的方法）

        /// <summary>
        /// 读取终端的信息
        /// </summary>
        /// <param name="deviceId">终端ID</param>
        /// <returns>PlayerModel</returns>
        [WebMethod]
        public PlayerModel FindPlayerByDeviceId(string deviceId)
        {
            nlog.Trace("WebService.FindPlayerByDeviceId");
            // Stays null both when no player matches and when the lookup throws, so callers cannot
            // tell the two apart.
            PlayerModel result = null;

            try
            {
                var service = (PlayerService)ServiceManager.GetByType(typeof(PlayerService));
                result = service.FindByDeviceId(deviceId);
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }

            return result;
        }

        /// <summary>
        /// 获得终端列表
        /// </summary>
        /// <returns></returns>
        [WebMethod]
        public List<PlayerModel> GetAllPlayers()
        {
            nlog.Trace("WebService.GetAllPlayers");
            // Starts as an empty list so a failed lookup still returns an empty, non-null list to
            // the SOAP client.
            var players = new List<PlayerModel>();

            try
            {
                var service = (PlayerService)ServiceManager.GetByType(typeof(PlayerService));
                players = service.GetAllPlayers();
            }
            catch(Exception ex)
            {
                nlog.Error(ex);
            }

            return players;
        }

        /// <summary>
        /// 读取所有终端的MAC地址
        /// </summary>
        /// <returns>MAC地址的列表</returns>
        [WebMethod]
        public List<string> GetAllPlayerMacs()
        {
            nlog.Debug("WebService.GetAllPlayerMacs");
            var macs = new List<string>();

            try
            {
                var service = (PlayerService)ServiceManager.GetByType(typeof(PlayerService));
                // The list comes from the player service's device-id query. On an exception the
                // empty list created above is returned.
                macs = service.FindAllDeviceIds();
            }
            catch(Exception ex)
            {
                nlog.Error(ex);
            }

            return macs;
        }

        /// <summary>
        /// 读取所有终端的名称
        /// </summary>
        /// <returns>名称的列表</returns>
        [WebMethod]
        public List<string> GetAllDidNames()
        {
            nlog.Debug("WebService.GetAllDidNames");
            // An empty list is the fallback when the name query throws.
            var names = new List<string>();

            try
            {
                var service = (PlayerService)ServiceManager.GetByType(typeof(PlayerService));
                names = service.FindAllDidNames();
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }

            return names;
        }

        /// <summary>
        /// 更新终端的信息
        /// </summary>
        /// <param name="player">终端信息的实体类</param>
        /// <returns>是否更新成功</returns>
        [WebMethod]
        public bool UpdateInfo(PlayerModel player)
        {
            nlog.Debug("WebService.UpdateInfo");
            bool result = false;

            try
            {
                var service = (PlayerService)ServiceManager.GetByType(typeof(PlayerService));
                // False covers both a service-reported failure and a logged exception.
                result = service.UpdateInfo(player);
            }
            catch(Exception ex)
            {
                nlog.Error(ex);
            }

            return result;
        }

        /// <summary>
        /// 以自己的IP更新终端的IP
        /// </summary>
        /// <param name="deviceId">终端ID</param>
        /// <returns>成功：true, 失败：false</returns>
        [WebMethod]
        public bool UpdateSelfIP(string deviceId)
        {
            nlog.Debug("WebService.UpdateSelfIP");
            bool result = false;

            try
            {
                var service = (PlayerService)ServiceManager.GetByType(typeof(PlayerService));
                // The single-argument overload is used. It is given no address, so how the IP is
                // obtained is decided inside PlayerService.
                result = service.UpdateIp(deviceId);
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }

            return result;
        }

        /// <summary>
        /// 使用指定的IP更新终端的IP
        /// </summary>
        /// <param name="deviceId">终端ID</param>
        /// <param name="ip">IP</param>
        /// <returns>成功：true, 失败：false</returns>
        [WebMethod]
        public bool UpdateIP(string deviceId, string ip)
        {
            nlog.Debug("WebService.UpdateIP");
            bool result = false;

            try
            {
                var service = (PlayerService)ServiceManager.GetByType(typeof(PlayerService));
                // The IP string is passed unparsed, and any validation is left to PlayerService.
                result = service.UpdateIp(deviceId, ip);
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }

            return result;
        }

        /// <summary>
        /// 更新最近在线时间
        /// </summary>
        /// <param name="deviceIDs">终端ID集</param>
        /// <param name="dts">终端时间集</param>
        /// <returns>成功：true, 失败：false</returns>
        [WebMethod]
        public bool UpdateLastOnlineTime(string[] deviceIDs, DateTime[] dts)
        {
            nlog.Debug("WebService.UpdateLastOnlineTime");
            bool result = false;

            try
            {
                /* 第一步：组合成字典 */
                Dictionary<string, DateTime> dic = CombineArray(deviceIDs, dts);
                if (dic == null) return false;

                /* 第二步：批量更新 */
                var service = (PlayerService)ServiceManager.GetByType(typeof(PlayerService));
                // The whole id-to-time map is handed over in one call for a batch update.
                result = service.UpdateLastOnlineTime(dic);
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }

            return result;
        }

        /// <summary>
        /// 以ID为条件更新终端的名称
        /// </summary>
        /// <param name="deviceId">终端物理ID</param>
        /// <param name="name">终端名称</param>
        /// <returns>成功：true, 失败：false</returns>
        [WebMethod]
        public bool UpdateName(string deviceId, string name)
        {
            nlog.Debug("WebService.UpdateName");
            bool result = false;

            try
            {
                var service = (PlayerService)ServiceManager.GetByType(typeof(PlayerService));
                result = service.UpdateName(deviceId, name);
            }
            catch(Exception ex)
            {
                nlog.Error(ex);
            }

            return result;
        }
        /// <summary>
        /// 更新终端的排程名称
        /// </summary>
        /// <param name="deviceIds">终端ID集</param>
        /// <param name="schedlingName">排程名称</param>
        /// <param name="contents">排程内容</param>
        /// <returns>成功：true, 失败：false</returns>
        [WebMethod]
        public bool UpdateSchedulingName(List<string> deviceIds, string schedlingName, List<SchedulingContentModel> contents)
        {
            nlog.Debug("WebService.UpdateSchedulingName");
            bool result = false;

            try
            {
                var service = (PlayerService)ServiceManager.GetByType(typeof(PlayerService));
                // The device list, name and content list go to the service together so all listed
                // terminals get the same scheduling data.
                result = service.UpdateSchedulingName(deviceIds, schedlingName,contents);
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }

            return result;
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
                // The WM resource model is built from loose SOAP parameters because the method
                // takes no model object.
                WmResourceModel Resource = new WmResourceModel();
                Resource.RescourceId = RescourceId;
                Resource.Name = name;
                Resource.Path = path;
                Resource.Size = length;
                Resource.Extension = extension;
                Resource.Category = category;
                Resource.Duration = duration;
                // The state and its description are always reset here regardless of input, so each
                // call marks the resource as not yet uploaded.
                Resource.State = (int)TransferStateEnum.File_NotUploaded;
                Resource.StateDesc = "1";
                var service = (OnDemandService)ServiceManager.GetByType(typeof(OnDemandService));
                // The returned flag comes from OnDemandService. Exceptions are logged and reported
                // as false.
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
                // All three values are passed as strings without parsing, and their format is
                // checked, if at all, by OnDemandService.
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
                // The FTP host and credentials come from WebConfiguration. The remote directory is
                // fixed to "/wardmedia/video" for every call.
                ftpServer = service.GetFtpSeverInfo(WebConfiguration.FtpHostIP, WebConfiguration.FtpUserID, WebConfiguration.FtpPassword, "/wardmedia/video");
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }
            // Null when the service call throws.
            return ftpServer;

        }
        /// <summary>
        /// 通过设备ID更新终端的切换时间
        /// </summary>
        /// <param name="deviceId">终端ID</param>
        /// <param name="times">切换时间数组</param>
        /// <returns>更新是否成功</returns>
        [WebMethod]
        public bool UpdateSwitchTime(string deviceId, List<string> times)
        {
            nlog.Debug("WebService.UpdateSwitchTime");
            bool result = false;

            try
            {
                var service = (PlayerService)ServiceManager.GetByType(typeof(PlayerService));
                // The time strings are passed unparsed. Their expected format is decided by
                // PlayerService.UpdateSwitchTime.
                result = service.UpdateSwitchTime(deviceId, times);
            }
            catch(Exception ex)
            {
                nlog.Error(ex);
            }

            return result;
        }

        /// <summary>
        /// 更新终端属性
        /// </summary>
        /// <param name="deviceId">终端ID</param>
        /// <param name="attrs">属性列表</param>
        /// <returns>成功：true, 失败：false</returns>
        [WebMethod]
        public bool UpdateAttribute(string deviceId, List<PlayerAttributeModel> attrs)
        {
            nlog.Debug("WebService.UpdateAttribute");
            bool result = false;

            try
            {
                var service = (PlayerService)ServiceManager.GetByType(typeof(PlayerService));
                // Attribute models for one device go to the service in a single call.
                result = service.UpdateAttribute(deviceId, attrs);
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }

            return result;
        }

        /// <summary>
        /// 更新终端属性
        /// </summary>
        /// <param name="deviceId">终端ID</param>
        /// <param name="keys">属性键集</param>
        /// <param name="values">属性值集</param>
        /// <returns>成功：true, 失败：false</returns>
        [WebMethod]
        public bool UpdateAttributes(string deviceId, string[] keys, string[] values)
        {
            nlog.Debug("WebService.UpdateAttributes");
            bool result = false;

            try
            {
                var service = (PlayerService)ServiceManager.GetByType(typeof(PlayerService));
                // keys[i] and values[i] are paired by the service. No length check happens here.
                result = service.UpdateAttributes(deviceId, keys, values);
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }

            return result;
        }

        /// <summary>
        /// 注册终端
        /// </summary>
        /// <param name="player">终端实体信息</param>
        /// <returns>成功：true, 失败：false</returns>
        [WebMethod]
        public bool Register(PlayerModel player)
        {
            nlog.Debug("WebService.Register");
            bool result = false;

            try
            {
                var service = (PlayerService)ServiceManager.GetByType(typeof(PlayerService));
                // Registration success is whatever PlayerService.Register reports, with false for
                // a logged exception.
                result = service.Register(player);
            }
            catch(Exception ex)
            {
                nlog.Error(ex);
            }

            return result;
        }

        /// <summary>
        /// 设置终端的状态
        /// 数据格式：标识|设备ID,状态|主时间,最后节目|主时间,
        /// 同时：设置更新时间
        /// </summary>
        /// <param name="values"></param>
        /// <returns></returns>
        [WebMethod]
        public bool SetPlayerState(string values)
        {
            nlog.Debug("WebService.SetPlayerState");
            var result = false;

            try
            {
                var service = (PlayerService)ServiceManager.GetByType(typeof(PlayerService));
                // The raw pipe-and-comma string is parsed entirely by PlayerService.SetState.
                result = service.SetState(values);
            }
            catch (Exception ex)
            {

                // Unlike most methods here, a failure is rethrown as a SoapException with the
                // server fault code, so the client gets a fault carrying the exception message
                // instead of false.
                throw new SoapException(ex.Message, SoapException.ServerFaultCode);
            }

            return result;
        }

        /// <summary>
        /// 设置终端的状态
        /// </summary>
        /// <param name="keyvalues">属性名和属性值</param>
        /// <returns>是否设置成功</returns>
        [WebMethod]
        public bool SetState(List<string> keyvalues)
        {
            nlog.Debug("WebService.SetState");
            var result = false;

            try
            {
                var service = (PlayerService)ServiceManager.GetByType(typeof(PlayerService));
                // The string list is turned into tuples by the ToTupleList extension before it
                // reaches the service. Errors become SOAP faults, as in SetPlayerState.
                result = service.SetState(keyvalues.ToTupleList());
            }
            catch(Exception ex)
            {
                throw new SoapException(ex.Message, SoapException.ServerFaultCode);
            }

            return result;
        }

        /// <summary>
        /// 重置终端的状态
        /// </summary>
        [WebMethod]
        public void ResetPlayerStatus()
        {
            nlog.Debug("WebService.ResetPlayerStatus");
            var service = (PlayerService)ServiceManager.GetByType(typeof(PlayerService));
            // No try block, so any exception from the reset reaches the caller as a SOAP fault.
            service.ResetPlayerStatus();
        }

        /// <summary>
        /// 导出所有的终端和媒体服务器之间的状态
        /// </summary>
        /// <returns></returns>
        [WebMethod]
        public string ExportState()
        {
            nlog.Debug("WebService.ExportState");
            string result = String.Empty;

            try
            {
                var service = (PlayerService)ServiceManager.GetByType(typeof(PlayerService));
                // Whatever ExportState returns is flattened with ToString before being sent.
                // Failures surface as a SOAP fault.
                result = service.ExportState().ToString();
            }
            catch (Exception ex)
            {
                throw new SoapException(ex.Message, SoapException.ServerFaultCode);
            }

            return result;
        }

        /// <summary>
        /// 获得终端的下载状态
        /// </summary>
        /// <param name="deviceId">终端ID</param>
        /// <returns>终端的下载状态的JSON</returns>
        [WebMethod]
        [SoapHeader("Header")]
        public string GetDownloadInfoByDeviceId(string deviceId)
        {
            nlog.Debug("WebService.GetDownloadInfoByDeviceId");
            // The reply starts as a failure (First=false, empty Second and Third), and fields are
            // filled in only on the success or error paths.
            var result = new ResponseModel();
            result.First = false;
            result.Second = string.Empty;
            result.Third = string.Empty;

            if (!ValidateUser())
            {
                result.Third = MSG_FORBID;
            }
            else
            {
                try
                {
                    // Transit type 212 is one of the types for which DoSocket puts the terminal's
                    // Content into Second.
                    var response = DoSocket(deviceId, 212);
                    // Success requires First to print as "true" ignoring case. A bool true prints
                    // "True", so it matches. Second must also be non-null.
                    if (response.First != null && string.Compare(response.First.ToString(), "true", true) == 0 && response.Second != null)
                    {
                        result.First = true;
                        result.Second = response.Second.ToString();
                    }
                    else
                    {
                        // The Third and Fourth messages set by DoSocket are discarded, and the
                        // caller only sees this generic "not found" text.
                        result.Third = string.Format("找不到DeviceID={0}的终端的下载状态！", deviceId);
                    }
                }
                catch (Exception ex)
                {
                    // This path is reached only by exceptions raised outside DoSocket, because
                    // DoSocket catches its own.
                    result.Third = ex.Message;
                }
            }

            // The service returns JSON text rather than a typed SOAP object, so clients must
            // deserialize First, Second and Third themselves.
            return JsonHelper.SerializeObject(result);
        }

        /// <summary>
        /// 获得终端的屏幕状态
        /// </summary>
        /// <param name="deviceId">终端ID</param>
        /// <returns>终端的屏幕状态的JSON</returns>
        [WebMethod]
        public string GetScreenStateByDeviceId(string deviceId)
        {
            nlog.Debug("WebService.GetScreenStateByDeviceId");
            var result = new ResponseModel();
            result.First = false;
            result.Second = String.Empty;
            result.Third = String.Empty;

            try
            {
                // Transit type 111 returns content. This method does no header validation.
                var response = DoSocket(deviceId, 111);
                if (response.First != null && string.Compare(response.First.ToString(), "true", true) == 0 && response.Second != null)
                {
                    result.First = true;
                    result.Second = response.Second;
                }
                else
                {
                    result.Third = string.Format("找不到DeviceID={0}的终端的屏幕状态！", deviceId);
                }
            }
            catch (Exception ex)
            {
                result.Third = ex.Message;
            }

            return JsonHelper.SerializeObject(result);
        }

        /// <summary>
        /// 获得终端的时间状态
        /// </summary>
        /// <param name="deviceId">终端ID</param>
        /// <returns>终端的时间状态的JSON</returns>
        [WebMethod]
        public string GetDeviceTimeByDeviceId(string deviceId)
        {
            nlog.Debug("WebService.GetDeviceTimeByDeviceId");
            var result = new ResponseModel();
            result.First = false;
            result.Second = String.Empty;
            result.Third = String.Empty;

            try
            {
                // Transit type 112 also returns content, handled the same way as the screen-state
                // query.
                var response = DoSocket(deviceId, 112);
                if (response.First != null && string.Compare(response.First.ToString(), "true", true) == 0 && response.Second != null)
                {
                    result.First = true;
                    result.Second = response.Second;
                }
                else
                {
                    result.Third = string.Format("找不到DeviceID={0}的终端的屏幕状态！", deviceId);
                }
            }
            catch (Exception ex)
            {
                result.Third = ex.Message;
            }

            return JsonHelper.SerializeObject(result);
        }

        /// <summary>
        /// 通过日志类别，获得终端的日志列表
        /// </summary>
        /// <param name="deviceId">终端ID</param>
        /// <param name="type">日志类别</param>
        /// <returns>日志的JSON</returns>
        [WebMethod]
        public string GetLogListByDeviceId(string deviceId, int type)
        {
            nlog.Debug("WebService.GetLogListByDeviceId");
            var result = string.Empty;
            // The log type is wrapped in an UploadFilterModel and serialized to JSON. That JSON
            // becomes the transit content sent to the terminal.
            var filter = new UploadFilterModel(type);
            var content = JsonHelper.SerializeObject(filter, false);
            try
            {
                var response = DoSocket(deviceId, 114, content);
                if (response.First != null && string.Compare(response.First.ToString(), "true", true) == 0 && response.Second != null)
                {
                    // The terminal's Content is returned as is. The result stays an empty string
                    // whenever the terminal does not confirm.
                    result = response.Second.ToString();
                }
            }
            catch (Exception ex)
            {
                // Exceptions become SOAP faults here rather than an empty result.
                throw new SoapException(ex.Message, SoapException.ServerFaultCode);
            }

            return result;
        }

        /// <summary>
        /// 获得终端的调试日志信息
        /// </summary>
        /// <param name="deviceId">终端ID</param>
        /// <param name="filenames">文件列表</param>
        /// <param name="start">开始时间</param>
        /// <returns>调试日志信息的列表</returns>
        [WebMethod]
        public List<string> GetDebugsByDeviceId(string deviceId, string[] filenames, DateTime start)
        {
            nlog.Debug("WebService.GetDebugsByDeviceId");
            var service = (LogsService)ServiceManager.GetByType(typeof(LogsService));
            // Reads logs already stored on the server through LogsService and does not contact the
            // terminal.
            return service.FindRecentDebugs(deviceId, filenames, start);
        }

        /// <summary>
        /// 清空调试日志和错误日志
        /// </summary>
        /// <param name="deviceId"></param>
        [WebMethod]
        [SoapHeader("Header")]
        public void ClearDebugAndErrorLogs(string deviceId)
        {
            nlog.Debug("WebService.ClearDebugAndErrorLogs");
            // An unauthorized call returns silently, as in DeleteResource.
            if (!ValidateUser()) return;
            var service = (LogsService)ServiceManager.GetByType(typeof(LogsService));
            service.ClearDebugAndErrorLogs(deviceId);
        }

        /// <summary>
        /// 设置终端的调试状态
        /// </summary>
        /// <param name="deviceId">设备ID</param>
        /// <param name="ip">调试端的IP</param>
        /// <param name="port">调试端的端口</param>
        /// <param name="enable">是否启用</param>
        /// <returns>调试状态的JSON</returns>
        [WebMethod]
        [SoapHeader("Header")]
        public string DebugByDeviceId(string deviceId, string ip, int port, bool enable)
        {
            nlog.Debug("WebService.DebugByDeviceId");
            var result = new ResponseModel();
            result.First = false;
            result.Second = String.Empty;
            result.Third = String.Empty;
            if (!ValidateUser())
            {
                result.Third = MSG_FORBID;
                // The refusal is serialized and returned right away, so no socket is opened.
                return JsonHelper.SerializeObject(result);
            }

            var content = string.Empty;

            try
            {
                // The content is pipe-separated: for port 9000 and enable true it ends
                // "|9000|True", since bool.ToString gives "True".
                content = string.Format("{0}|{1}|{2}", ip, port, enable);
                var response = DoSocket(deviceId, 113, content);
                // For type 113 DoSocket sets both First and Second to the bool Flag == 1, so
                // Second needs no null check here.
                if (response.First != null && string.Compare(response.First.ToString(), "true", true) == 0)
                {
                    result.First = true;
                    result.Second = response.Second;
                }
                else
                {
                    result.Third = string.Format("无法调试DeviceID={0}的终端！", deviceId);
                }
            }
            catch (Exception ex)
            {
                result.Third = ex.Message;
            }

            return JsonHelper.SerializeObject(result);
        }


        #region 初始密码设置

        /// <summary>
        /// 为终端生成并设置密码
        /// </summary>
        /// <param name="deviceId">终端ID</param>
        /// <returns>是否设置成功</returns>
        [WebMethod]
        [SoapHeader("Header")]
        public bool UpdatePasswordByDeviceId(string deviceId)
        {
            nlog.Debug("WebService.UpdatePasswordByDeviceId");
            var flag = false;
            // Without valid credentials the method returns false before creating any password.
            if (!ValidateUser()) return flag;
            try
            {
                var service = (PlayerPasswordService)ServiceManager.GetByType(typeof(PlayerPasswordService));
                // The password is generated and stored on the server side first. Its value is then
                // sent to the terminal.
                var password = service.CreatePassword(deviceId);
                // An empty result from CreatePassword skips the socket call, and the method
                // returns false.
                if (!string.IsNullOrEmpty(password))
                {
                    // Transit type 30011 is in DoSocket's flag group, so First is true only when
                    // the terminal replies with Flag 1.
                    var response = DoSocket(deviceId, 30011, password);
                    if (response.First != null &&
                        string.Compare(response.First.ToString(), "true", true) == 0)
                    {
                        // The password is enabled only after the terminal confirms it. Without
                        // confirmation it stays created but not enabled.
                        service.EnablePassword(deviceId);
                        flag = true;
                    }
                }
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }

            return flag;
        }

        #endregion

        /// <summary>
        /// 设置终端的屏幕状态
        /// </summary>
        /// <param name="deviceId">设备ID</param>
        /// <param name="content">屏幕状态的JSON</param>
        /// <returns>是否设置成功</returns>
        [WebMethod]
        public bool SetScreenStateByDeviceId(string deviceId, string content)
        {
            nlog.Debug("WebService.SetScreenStateByDeviceId");
            var flag = false;
            try
            {
                // The JSON must deserialize into a PlayerModel. A null result returns false, and
                // malformed JSON throws into the catch below.
                var scr = JsonHelper.DeserializeObject<PlayerModel>(content);
                if (scr == null) return false;

                // The deviceId parameter replaces any device id carried in the JSON, so the update
                // always applies to the named terminal.
                scr.DeviceId = deviceId;
                var service = (PlayerService)ServiceManager.GetByType(typeof(PlayerService));
                flag = service.SetScreenState(scr);
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }

            return flag;
        }

        /// <summary>
        /// 根据请求的设备，类型和内容向前置机发送Socket请求
        /// </summary>
        /// <param name="deviceId">终端ID</param>
        /// <param name="transitType">转移类别</param>
        /// <param name="content">转移内容</param>
        /// <returns>响应模型</returns>
        private ResponseModel DoSocket(string deviceId, int transitType, string content = "")
        {
            // First starts as true, so a reply whose transit type matches no case below still
            // counts as success, with an empty Second.
            var result = new ResponseModel();
            result.First = true;
            result.Second = string.Empty;

            // An empty or null device id fails before any socket is created, with the reason in
            // Third.
            if (string.IsNullOrEmpty(deviceId))
            {
                result.First = false;
                result.Third = "没有指定设备ID！";
                return result;
            }

            // An IPv4 TCP socket is used. It is shut down and disposed in the finally block on
            // every path past this point.
            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            try
            {
                // The request targets one device, carries the caller's transit type and content,
                // and has a 90-second expiry and Flag 0.
                var request = new TransitRequestModel();
                request.To = deviceId;
                request.TransitType = transitType;
                request.ExpiredSeconds = 90;
                request.Flag = 0;
                request.Content = content;
                // The request is packed under message code 301.
                var data = MessageHelper.Pack(301, request);
                // Both timeouts come from WebConfiguration in seconds, converted to milliseconds:
                // a setting of 30 gives 30000 ms.
                socket.SendTimeout = socket.ReceiveTimeout = WebConfiguration.Timeout * 1000;
                // IPAddress.Parse accepts only an address literal. A host name throws
                // FormatException, which the catch turns into First=false.
                var ipEndPoint = new IPEndPoint(IPAddress.Parse(WebConfiguration.Adress), WebConfiguration.Port);
                socket.Connect(ipEndPoint);
                TCPSafeOperator.Send(socket, data);
                var finish = true;
                TransitResponseModel response = null;
                // Each frame is read whole. The loop continues only when the frame code is 5 or
                // 303, and any other code ends it after one frame.
                while (finish)
                {
                    finish = false;
                    // Each frame header holds a 4-byte code and a 4-byte payload size, both
                    // big-endian.
                    data = TCPSafeOperator.Receive(socket, 4);
                    // NetworkToHostOrder swaps byte order on little-endian hosts: bytes 00 00 01
                    // 2E read as 0x2E010000, then become 0x12E = 302.
                    int code = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(data, 0));
                    data = TCPSafeOperator.Receive(socket, 4);
                    int size = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(data, 0));
                    data = null;
                    // A zero or negative size leaves data null, so a code-302 frame without a
                    // payload leaves response null.
                    if (size > 0)
                    {
                        data = TCPSafeOperator.Receive(socket, size);
                    }

                    switch (code)
                    {
                        // These codes, together with 1 and any unknown code, end the loop without
                        // a response.
                        case 0:
                        case 2:
                        case 3:
                        case 4:
                            break;
                        // Codes 5 and 303 set finish so another frame is read.
                        case 5:
                        case 303:
                            {
                                finish = true;
                                break;
                            }
                        case 302:
                            {
                                if (data != null)
                                {
                                    // A 302 payload is unpacked into the response, and the loop
                                    // then ends because finish stays false.
                                    response = MessageHelper.Unpack<TransitResponseModel>(data);
                                }
                                break;
                            }
                        case 1:
                        default:
                            break;
                    }
                }

                // A packet with code 1 is sent back after the loop on every completed exchange,
                // whether or not a response arrived.
                socket.Send(MessageHelper.Pack(1));
                if (response != null)
                {
                    switch (transitType)
                    {
                        //用结果转换Flag
                        case 113:
                        case 204:
                        case 205:
                        case 303:
                        case 304:
                        case 305:
                        case 406:
                        case 407:
                        case 30011:
                            // Flag-type transits reduce the reply to a bool stored in both First
                            // and Second: Flag 1 gives true, anything else false.
                            result.First = result.Second = (response.Flag == 1);
                            break;
                        //返回Content的内容
                        case 111:
                        case 112:
                        case 114:
                        case 212:
                        case 214:
                        case 501:
                        case 502:

                            // Content-type transits keep First true and return the terminal's
                            // Content string in Second.
                            result.Second = response.Content;
                            break;
                        //返回图片
                        case 101:
                            // Type 101 carries image bytes in response.Data. They are decoded,
                            // stamped and stored as a file, and the reply returns only the file's
                            // name.
                            using (var strem = new MemoryStream(response.Data))
                            {
                                var img = Image.FromStream(strem);
                                var filename = System.Guid.NewGuid().ToString();
                                //在图片上绘制当前的时间
                                using (var g = Graphics.FromImage(img))
                                {
                                    // An 18-pixel bold font is used to draw the current server
                                    // time in red at (10, 10).
                                    var font = new Font("宋体", 18, FontStyle.Bold, GraphicsUnit.Pixel);
                                    g.DrawString(System.DateTime.Now.ToString(), font, Brushes.Red, 10, 10);
                                }

                                // 保存到指定的目录下
                                var path = HttpContext.Current.Request.MapPath("/");
                                // Files go into a "screen" folder under the site root, which is
                                // created on first use.
                                path = Path.Combine(path, "screen");

                                if (!Directory.Exists(path))
                                {
                                    Directory.CreateDirectory(path);
                                }

                                // The name is a new GUID with ".png". An existing file with that
                                // name is deleted first so Save does not fail.
                                var file = Path.Combine(path, filename + ".png");
                                if (File.Exists(file))
                                {
                                    FileHelper.DeleteFile(file);
                                }

                                img.Save(file, img.RawFormat);
                                // Second holds the GUID without its extension, so callers build
                                // the file name by adding ".png" under /screen.
                                result.Second = filename;
                                img.Dispose();
                            }
                            break;
                        // Other transit types leave the default First=true and an empty Second.
                        default:
                            break;
                    }
                }
                else
                {
                    // No code-302 frame with a payload arrived, so the failure reason goes into
                    // Fourth rather than Third.
                    result.First = false;
                    result.Fourth = "终端响应超时！";
                }
            }
            catch (Exception ex)
            {
                // Connection, timeout, unpacking and image errors all land here: they are logged,
                // and their message goes into Third with First=false.
                nlog.Error(ex);
                result.First = false;
                result.Third = ex.Message;
            }
            finally
            {
                // Shutdown is called only on a connected socket, because Shutdown on an
                // unconnected socket throws. Close and Dispose run in every case.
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

            return result;
        }

        #region 待播放数据

        /// <summary>
        /// 发送一条信息给终端
        /// </summary>
        /// <param name="deivceId">设备ID，这是发送的目标</param>
        /// <param name="id">id</param>
        /// <param name="number">呼叫号码</param>
        /// <param name="window">窗口</param>
        /// <param name="business">业务</param>
        /// <param name="createTime">接受时间</param>
        /// <param name="businessCount">业务等待人数</param>
        /// <param name="allCount">所有等待人数</param>
        /// <param name="isSend">是否可以发送</param>
        /// <returns>响应内容</returns>
        [WebMethod(Description ="发送一条数据,并通知终端")]
        public string queue_Send(string deivceId, string id, string number, string window, string business, DateTime createTime, int businessCount, int allCount, bool isSend)
        {
            nlog.Debug("WebService.queue_Send");

            try
            {
                var service = (QueueService)ServiceManager.GetByType(typeof(QueueService));
                // The loose parameters are copied one to one into a QueueModel.
                QueueModel message = new QueueModel();
                message.Id = id;
                message.Number = number;
                message.Window = window;
                message.Business = business;
                message.CreateTime = createTime;
                message.BusinessCount = businessCount;
                message.AllCount = allCount;
                message.IsSend = isSend;
                var ids = new List<string> {deivceId};
                // The row is stored for the single target device before the notification below is
                // queued.
                service.Send(message,ids);

                // Transit type 10001 is sent through MediaServerTool.TransitAsyn to the same
                // device list with no content.
                MediaServerTool.TransitAsyn(10001, ids, null);
            }
            catch (Exception e)
            {
                nlog.Error(e);
                // On failure the caller receives the exception text instead of "Done", so callers
                // distinguish success by comparing with "Done".
                return e.Message;
            }
            
            return "Done";
        }

        /// <summary>
        /// 发送一条信息给终端  功能类似上面那个方法 ,不同之处在于不通知终端
        /// </summary>
        /// <param name="deivceId">设备ID，这是发送的目标</param>
        /// <returns>响应内容</returns>
        [WebMethod(Description = "发送一条数据,不通知终端")]
        public string queue_Send2(string deivceId, string id, string number, string window, string business, DateTime createTime, int businessCount, int allCount,bool isSend)
        {
            nlog.Debug("WebService.queue_Send2");
            try
            {
                var service = (QueueService)ServiceManager.GetByType(typeof(QueueService));
                QueueModel message = new QueueModel();
                message.Id = id;
                message.Number = number;
                message.Window = window;
                message.Business = business;
                message.CreateTime = createTime;
                message.BusinessCount = businessCount;
                message.AllCount = allCount;
                message.IsSend = isSend;
                var ids = new List<string> {deivceId};
                // Same storage as queue_Send, but no TransitAsyn call follows, so the terminal is
                // not told about the new row.
                service.Send(message, ids);
            }
            catch (Exception e)
            {
                nlog.Error(e);
                return e.Message;
            }
            
            return "Done";
        }

        /// <summary>
        /// 程序启动的时候,如果没有发现存在队列则需要以此指令进行获取
        /// 不需要传入请求数据,因为这个是一个新程序
        /// </summary>
        /// <param name="deivceId">设备id</param>
        /// <returns></returns>
        [WebMethod(Description = "不发送数据,只通知终端")]
        public string queue_SendMessage(string deivceId)
        {
            nlog.Debug("WebService.queue_SendMessage");
            try
            {
                var ids = new List<string> { deivceId };
                // Only the 10001 notification is sent, and no queue row is written.
                MediaServerTool.TransitAsyn(10001, ids, null);

            }
            catch (Exception e)
            {
                nlog.Error(e);
                return e.Message;
            }
           
            
            return "Done";

        }

        /// <summary>
        /// 删除一条数据，不通知终端
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [WebMethod(Description = "删除一条数据，不通知终端")]
        public string queue_DeleteNoMessage(string id)
        {
            nlog.Debug("WebService.queue_DeleteNoMessage");
            try
            {
                var service = (QueueService)ServiceManager.GetByType(typeof(QueueService));       
              // The row is deleted by id alone, with no device involved and no notification.
              service.DeleteByID(id);
            }
            catch (Exception e)
            {
                nlog.Error(e);
                return e.Message;
            }
            
            return "Done";
        }


        /// <summary>
        /// 删除一条数据，通知终端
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
                var deviceIds = new List<string> {deivceId};
                var service = (QueueService) ServiceManager.GetByType(typeof (QueueService));
                // The row is deleted first and the device is notified afterwards, with the same
                // 10001 transit type used when sending.
                service.DeleteByID(id);

                MediaServerTool.TransitAsyn(10001, deviceIds, null);
            }
            catch (Exception e)
            {
                nlog.Error(e);
                return e.Message;
            }

            return "Done";
        }


        #endregion

        #endregion

        #region WebMethods - ProgramSend

        /// <summary>
        /// 根据终端ID获得节目发送记录
        /// </summary>
        /// <param name="deviceId">终端ID</param>
        /// <returns>发送记录列表</returns>
        [WebMethod]
        public List<ProgramSendModel> FindSendsByDeviceId(string deviceId)
        {
            nlog.Debug("WebService.FindSendsByDeviceId");
            var sends = new List<ProgramSendModel>();

            try
            {
                var service = (ProgramSendService)ServiceManager.GetByType(typeof(ProgramSendService));
                // An empty list is returned when the lookup throws.
                sends = service.FindByDeviceId(deviceId);
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }

            return sends;
        }

        /// <summary>
        /// 更新节目发送记录的发送状态
        /// </summary>
        /// <param name="id">发送记录ID</param>
        /// <param name="sendState">发送状态</param>
        /// <returns>成功：true, 失败：false</returns>
        [WebMethod]
        public bool UpdateSendState(string id, string sendState)
        {
            nlog.Debug("WebService.UpdateSendState");
            bool result = false;

            try
            {
                var service = (ProgramSendService)ServiceManager.GetByType(typeof(ProgramSendService));
                // The send state is passed as a string. Its allowed values are decided by
                // ProgramSendService.
                result = service.UpdateSendState(id, sendState);
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }

            return result;
        }

        /// <summary>
        /// 把键集和值集组合成字典，重复的键只取第一个
        /// </summary>
        /// <param name="keys">键集</param>
        /// <param name="values">值集</param>
        /// <returns>长度不一致或为空时返回null</returns>
        private Dictionary<string, DateTime> CombineArray(string[] keys, DateTime[] values)
        {
            // Mismatched lengths or empty input return null. A null array throws
            // NullReferenceException here instead.
            if (keys.Length != values.Length || keys.Length == 0) return null;

            var dic = new Dictionary<string, DateTime>();
            for (int i = 0; i < keys.Length; i++)
            {
                // Duplicate keys keep their first value: keys A, B, A with times t1, t2, t3 give
                // {A: t1, B: t2}.
                if (!dic.ContainsKey(keys[i]))
                {
                    dic.Add(keys[i], values[i]);
                }
            }

            return dic;
        }

        /// <summary>
        /// 统计终端的在线情况并通过邮件发送
        /// </summary>
        /// <param name="emailServerHost">邮件服务器地址</param>
        /// <param name="emailServerPort">邮件服务器端口</param>
        /// <param name="mailFrom">发件人</param>
        /// <param name="mailFromPassword">发件人密码</param>
        /// <param name="toEmails">收件人列表</param>
        /// <returns>成功：true, 失败：false</returns>
        [WebMethod]
        public bool GetPlayersOnlineInfo(string emailServerHost, int emailServerPort, string mailFrom, string mailFromPassword, string[] toEmails)
        {
            nlog.Debug("WebService.GetPlayersOnlineInfo");
            bool result = false;

            try
            {
                var service = (PlayerService)ServiceManager.GetByType(typeof(PlayerService));
                // SMTP settings and recipients are passed straight to the player service, which
                // builds and sends the report.
                service.GetPlayersOnline(emailServerHost, emailServerPort, mailFrom, mailFromPassword, toEmails);
                // True means only that the call did not throw.
                result = true;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }

            return result;
        }

        #endregion

        #region WeatherData

        /// <summary>
        /// 把银行数据保存
        /// </summary>
        /// <param name="content">数据内容</param>
        /// <param name="fileName">文件名</param>
        /// <returns></returns>
        [WebMethod(Description = @"保存银行数据，
                filename取值：
                RMBSaverate.thd（人民币存款利率）
                RMBLoanrate.thd（人民币贷款利率）
                FESaverate.thd（外汇存款利率）
                FESalerate.thd（中国农业银行结售汇牌价）
                    ")]
        public bool SaveBankCollect(string content, string fileName)
        {
            nlog.Trace("WebService.SaveBankCollect");
            try
            {
                ThirdDataService service = ServiceManager.GetByType(typeof(ThirdDataService)) as ThirdDataService;
                // Success is judged by a non-empty id returned from SaveFile. An exception gives
                // false.
                string id = service.SaveFile(content, fileName);
                return !string.IsNullOrEmpty(id);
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
            nlog.Trace("WebService.SaveBankCollect_Mode");
            try
            {
                ThirdDataService service = ServiceManager.GetByType(typeof(ThirdDataService)) as ThirdDataService;
                // The table model is serialized to JSON and stored through the same SaveFile path
                // as SaveBankCollect.
                string id = service.SaveFile(JsonHelper.SerializeObject(mode, false), fileName);
                return !string.IsNullOrEmpty(id);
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
            nlog.Trace("WebService.GetBankCollect");
            try
            {
                ThirdDataService service = ServiceManager.GetByType(typeof(ThirdDataService)) as ThirdDataService;
                // Null is returned when reading or parsing the stored file throws.
                return service.GetSWDataTable(fileName);
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                return null;
            }
        }

        #endregion

        #region rss新闻的类及方法

        /// <summary>
        /// 加载本地Rss数据到内存
        /// </summary>
        /// <returns></returns>
        [WebMethod]
        public List<RssModel> LoadAll()
        {
            nlog.Trace("WebService.LoadAll");
            List<RssModel> first = new List<RssModel>();

            try
            {
                var service = ServiceManager.GetByType(typeof(RssService)) as RssService;
                // Falls back to an empty list when loading throws.
                first = service.LoadAll();
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }
            return first;

        }

        /// <summary>
        /// 更新内存中的Rss数据（Title、Link、Issued)
        /// 供中间件端软件进行采集之后提交保存
        /// </summary>
        /// <param name="rssEntity">RssModel类型</param>
        /// <returns>更新成功与否</returns>
        [WebMethod]
        public bool UpdateRssValue(RssModel rssEntity)
        {
            nlog.Trace("WebService.UpdateRssValue");

            bool flag = false;
            try
            {
                var service = ServiceManager.GetByType(typeof(RssService)) as RssService;
                // False covers both a service-reported failure and a logged exception.
                flag = service.UpdateRssValue(rssEntity);
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }

            return flag;
        }

        /// <summary>
        /// 更新内存中的Rss数据，传入类型为集合
        /// 供中间件端软件进行采集之后统一提交保存
        /// </summary>
        /// <param name="modelList">集合类型（一个要更新的列表）</param>
        /// <returns>更新成功与否</returns>
        [WebMethod]
        public bool UpdateRssValueList(List<RssModel> modelList)
        {
            nlog.Trace("WebService.UpdateRssValueList");

            bool flag = false;
            try
            {
                var service = ServiceManager.GetByType(typeof(RssService)) as RssService;
                // The whole list goes to the service in one call. A single false covers the entire
                // batch.
                flag = service.UpdateRssValueList(modelList);
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }

            return flag;
        }

        #endregion


        #region 获得区域列表

        /// <summary>
        /// 获得区域列表
        /// </summary>
        /// <returns></returns>
        [WebMethod]
        public List<AreaModel> FindAreaList()
        {
            nlog.Trace("WebService.FindAreaList");
            var service = ServiceManager.GetByType(typeof(AreaService)) as AreaService;
            // Only areas whose should-collect flag is true are returned.
            var areas = service.FindByShouldCollect(true);
            return areas;
        }

        #endregion

        #region SaveWeather

        /// <summary>
        /// 保存中间件采集完成的实时天气数据
        /// </summary>
        /// <param name="CurrentWeatherList"></param>
        [WebMethod]
        public bool SaveWeather(List<CurrentWeatherModel> CurrentWeatherList)
        {
            nlog.Trace("WebService.SaveWeather");
            var service = ServiceManager.GetByType(typeof(CurrentWeatherService)) as CurrentWeatherService;
            // No try block, so exceptions from AddRange reach the caller as a SOAP fault.
            bool wetherFlag = service.AddRange(CurrentWeatherList);
            return wetherFlag;
        }

        /// <summary>
        /// 加载本地CurrentWeather数据到内存
        /// </summary>
        /// <returns></returns>
        [WebMethod]
        public List<CurrentWeatherModel> GetCurrentWeatherList()
        {
            nlog.Trace("WebService.GetCurrentWeatherList");
            var service = (CurrentWeatherService)ServiceManager.GetByType(typeof(CurrentWeatherService));
            // No try block, so load failures reach the caller as a SOAP fault.
            return service.LoadAll();
        }

        /// <summary>
        /// 通过CityId查找实时天气
        /// </summary>
        /// <param name="cityId"></param>
        /// <returns></returns>
        [WebMethod]
        public CurrentWeatherModel FindCurrentWeatherByCityId(string cityId)
        {
            nlog.Trace("WebService.FindCurrentWeatherByCityId");
            var service = (CurrentWeatherService)ServiceManager.GetByType(typeof(CurrentWeatherService));
            // No try block. A missing city is reported however CurrentWeatherService.FindByCityId
            // reports it.
            return service.FindByCityId(cityId);
        }

        /// <summary>
        /// 根据CityId查询实时天气最后的更新时间
        /// </summary>
        /// <param name="CityID"></param>
        /// <returns></returns>
        [WebMethod]
        public string FindIssueTimeByCityId(string CityID)
        {
            nlog.Trace("WebService.FindIssueTimeByCityId");
            try
            {
                var service = (CurrentWeatherService)ServiceManager.GetByType(typeof(CurrentWeatherService));
                var dateTime = service.FindIssueTimeByCityId(CityID);
                // The time is formatted with the server's current culture, so clients must parse
                // it with matching settings.
                return dateTime.ToString();
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                // On failure the string for DateTime.MinValue is returned instead of a fault.
                return DateTime.MinValue.ToString();
            }

        }


        /// <summary>
        /// 根据CityId查询天气预报最后的更新日期
        /// </summary>
        /// <param name="cityId"></param>
        /// <returns></returns>
        [WebMethod]
        public string FindIssueTimeListByCityId(string cityId)
        {
            nlog.Trace("WebService.FindIssueTimeListByCityId");
            try
            {
                var service = (WeatherService)ServiceManager.GetByType(typeof(WeatherService));
                var dateTime = service.FindIssueTimeByCityId(cityId);
                // Success returns the short date only, but the failure path below returns the full
                // MinValue date-time string, so the two replies differ in format.
                return dateTime.ToShortDateString();
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                return DateTime.MinValue.ToString();
            }

        }

        #endregion

        #region WeatherList
        /// <summary>
        /// 保存中间件采集完成的天气数据
        /// </summary>
        /// <param name="WeatherList">要保存的数据</param>
        [WebMethod]
        public bool SaveWeatherList(List<WeatherModel> WeatherList)
        {
            nlog.Trace("WebService.SaveWeatherList");
            bool bReturn = false;
            // The caller's list is wrapped as the single element of a list of lists, because
            // WeatherService.Add takes a batch of city lists.
            List<List<WeatherModel>> weatherList = new List<List<WeatherModel>>();
            try
            {
                weatherList.Add(WeatherList);
                var service = (WeatherService)ServiceManager.GetByType(typeof(WeatherService));
                // False is returned when Add reports failure or throws.
                bReturn=service.Add(weatherList);
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }
            return bReturn;


        }

        /// <summary>
        /// 加载本地Weather数据到内存
        /// </summary>
        /// <returns></returns>
        [WebMethod]
        public List<WeatherModel> GetWeatherList()
        {
            nlog.Trace("WebService.GetWeatherList");
            var service = (WeatherService)ServiceManager.GetByType(typeof(WeatherService));
            // No try block, so failures surface as SOAP faults.
            return service.LoadAll();
        }

        /// <summary>
        /// 通过CityId查找天气
        /// </summary>
        /// <param name="cityId"></param>
        /// <returns></returns>
        [WebMethod]
        public List<WeatherModel> FindWeatherByCityId(string cityId)
        {
            nlog.Trace("WebService.FindWeatherByCityId");
            var service = (WeatherService)ServiceManager.GetByType(typeof(WeatherService));
            return service.FindByCityId(cityId);
        }

        #endregion

        #region 消息服务

        /// <summary>
        /// Resolves the message service again on each access rather than caching it in a field.
        /// </summary>
        private MessageService MessageHandler { get { return ServiceManager.GetByType(typeof(MessageService)) as MessageService; } }

        /// <summary>
        /// 存储消息
        /// </summary>
        /// <param name="message">消息</param>
        [WebMethod]
        public void StoreMessage(MessageModel message)
        {
            nlog.Trace("WebService.StoreMessage");
            try
            {
                // Exceptions are logged and swallowed. Because the method returns void, the caller
                // cannot tell whether the message was stored.
                MessageHandler.StoreMessage(message);
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }
        }

        /// <summary>
        /// 存储带条件检查的消息
        /// </summary>
        /// <param name="message">消息</param>
        /// <param name="isSingleton">是否单一消息</param>
        [WebMethod]
        public void StoreMessageWithCTCheck(MessageModel message, bool isSingleton)
        {
            nlog.Trace("WebService.StoreMessageWithCTCheck");
            try
            {
                // The two-argument overload is used. The single-message flag is interpreted by
                // MessageService.
                MessageHandler.StoreMessage(message, isSingleton);
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }
        }

        /// <summary>
        /// 存储带条件检查的消息
        /// </summary>
        /// <param name="message">消息</param>
        /// <param name="isSingleton">是否单一消息</param>
        [WebMethod]
        public void StoreMessageWithCCheck(MessageModel message, bool isSingleton)
        {
            nlog.Trace("WebService.StoreMessageWithCCheck");
            try
            {
                // The extra true argument selects a different check inside
                // MessageService.StoreMessage from the one used by StoreMessageWithCTCheck.
                MessageHandler.StoreMessage(message, isSingleton, true);
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }
        }

        /// <summary>
        /// 判断此类消息存在
        /// </summary>
        /// <param name="targetId">针对终端ID</param>
        /// <param name="category">类型</param>
        /// <param name="type">指令</param>
        /// <returns></returns>
        public bool ExistMessage(string targetId, int category, int type)
        {
            // This method has no WebMethod attribute, so the ASMX runtime does not expose it over
            // SOAP, and it is callable only from code.
            nlog.Trace("WebService.ExistMessage");
            return MessageHandler.Exist(targetId, category, type);
        }

        /// <summary>
        /// 弹出期望大小的消息，从缓存和数据库中共同读取
        /// </summary>
        /// <param name="count">期望数量</param>
        /// <returns></returns>
        [WebMethod]
        public List<MessageModel> PopMessages(int count)
        {
            nlog.Trace("WebService.PopMessages");
            var result = new List<MessageModel>();
            try
            {
                // count is passed through unchecked. An exception yields an empty list.
                result = MessageHandler.PopMessages(count);
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }

            return result;
        }

        /// <summary>
        /// 弹出期望大小的消息，从缓存和数据库中共同读取
        /// </summary>
        /// <param name="count">期望数量</param>
        /// <param name="category">报文类型</param>
        /// <returns></returns>
        [WebMethod]
        public List<MessageModel> PopCategoryMessages(int count, int category)
        {
            nlog.Trace("WebService.PopCategoryMessages");
            var result = new List<MessageModel>();
            try
            {
                // Same as PopMessages, but restricted to one category by the service.
                result = MessageHandler.PopMessages(count, category);
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }

            return result;
        }

        /// <summary>
        /// 删除指定的消息
        /// </summary>
        /// <param name="messageId">消息ID</param>
        [WebMethod]
        public void DeleteMessage(string messageId)
        {
            nlog.Trace("WebService.DeleteMessage");
            try
            {
                // Failures are logged only. The caller receives no indication.
                MessageHandler.Delete(messageId);
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }
        }

        /// <summary>
        /// 延时指定的消息
        /// </summary>
        /// <param name="messageId">消息ID</param>
        /// <param name="seconds">延时秒数</param>
        [WebMethod]
        public void DelayMessage(string messageId, int seconds)
        {
            nlog.Trace("WebService.DelayMessage");
            try
            {
                // The delay in seconds is applied by MessageService, and failures are logged only.
                MessageHandler.DelayMessage(messageId, seconds);
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }
        }

        /// <summary>
        /// 删除指定的消息
        /// </summary>
        /// <param name="messageIdSet">消息ID集合</param>
        [WebMethod]
        public void DeleteMessages(List<string> messageIdSet)
        {
            nlog.Trace("WebService.DeleteMessages");
            try
            {
                // The whole id set is deleted in one service call.
                MessageHandler.Delete(messageIdSet);
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }
        }

        /// <summary>
        /// 指定消息的状态
        /// </summary>
        /// <param name="messageId">消息ID</param>
        /// <param name="state">状态</param>
        [WebMethod]
        public void SetMessageState(string messageId, int state)
        {
            nlog.Trace("WebService.SetMessageState");
            try
            {
                // State values are plain ints whose meaning is defined by MessageService.
                MessageHandler.SetState(messageId, state);
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }
        }

        /// <summary>
        /// 指定消息的状态
        /// </summary>
        /// <param name="messageIdSet">消息ID集合</param>
        /// <param name="state">状态</param>
        [WebMethod]
        public void SetMessageStateBat(List<string> messageIdSet, int state)
        {
            nlog.Trace("WebService.SetMessageStateBat");
            try
            {
                // One state is applied to every id in the set.
                MessageHandler.SetState(messageIdSet, state);
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }
        }

        /// <summary>
        /// 清理所有的过期的消息
        /// </summary>
        [WebMethod]
        public void ClearExpiredMessages()
        {
            nlog.Trace("WebService.ClearExpiredMessages");
            try
            {
                // Which messages count as expired is decided by MessageService.
                MessageHandler.ClearExpiredMessages();
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }
        }

        /// <summary>
        /// 清理超时的实时交换数据
        /// </summary>
        /// <param name="secondsTimeout">过期时间(秒)</param>
        [WebMethod(Description = "清理超时的实时交换数据。")]
        public void ClearExchangeTimeout(int secondsTimeout)
        {
            nlog.Trace("WebService.ClearExchangeTimeout");
            try
            {
                var service = ServiceManager.GetByType(typeof(DataExchangeService)) as DataExchangeService;
                service.ClearTimeout(secondsTimeout);
            }
            catch (Exception ex)
            {
                // Errors are rethrown as a SOAP fault with an empty fault code, whereas the other
                // rethrowing methods use the server fault code.
                throw new SoapException(ex.Message, XmlQualifiedName.Empty);
            }
        }

        #endregion

        #region New in 4.2.2.6
        /// <summary>
        /// 统计终端数
        /// </summary>
        /// <returns></returns>
        [WebMethod]
        public int ny_UploadLoadTerminalCount()
        {
            nlog.Trace("WebService.ny_UploadLoadTerminalCount");
            var service = (PlayerService)ServiceManager.GetByType(typeof(PlayerService));
            // Total player count, with no filter.
            return service.GetCount();
        }

        /// <summary>
        /// 统计X86终端数
        /// </summary>
        /// <returns></returns>
        [WebMethod]
        public int ny_UploadLoadX86Count()
        {
            nlog.Trace("WebService.ny_UploadLoadX86Count");
            var service = (PlayerService)ServiceManager.GetByType(typeof(PlayerService));
            // Counts players whose "platform" attribute equals "x86". The Android variant below
            // uses "android".
            return service.GetPlayerCountByAttribute("platform", "x86");
        }
        /// <summary>
        /// 统计ANDROID终端数
        /// </summary>
        /// <returns></returns>
        [WebMethod]
        public int ny_UploadLoadAndroidCount()
        {
            nlog.Trace("WebService.ny_UploadLoadAndroidCount");
            var service = (PlayerService)ServiceManager.GetByType(typeof(PlayerService));
            return service.GetPlayerCountByAttribute("platform", "android");
        }
        /// <summary>
        /// 统计在线x86数
        /// </summary>
        /// <returns></returns>
        [WebMethod]
        public int ny_UploadLoadOnlineX86Count()
        {
            nlog.Trace("WebService.ny_UploadLoadOnlineX86Count");
            var service = (PlayerService)ServiceManager.GetByType(typeof(PlayerService));
            // Combines the ONLINE live state with the platform attribute value.
            return service.GetPlayerCountByStateAndPlatform((int)LiveStateEnum.ONLINE, "x86");
        }
        /// <summary>
        /// 统计在线Android数
        /// </summary>
        /// <returns></returns>
        [WebMethod]
        public int ny_UploadLoadOnlineAndroidCount()
        {
            nlog.Trace("WebService.ny_UploadLoadOnlineAndroidCount");
            var service = (PlayerService)ServiceManager.GetByType(typeof(PlayerService));
            return service.GetPlayerCountByStateAndPlatform((int)LiveStateEnum.ONLINE, "android");
        }
        /// <summary>
        /// 统计分组数
        /// </summary>
        /// <returns></returns>
        [WebMethod]
        public int ny_UploadLoadGroupCount()
        {
            nlog.Trace("WebService.ny_UploadLoadGroupCount");
            var service = (GroupService)ServiceManager.GetByType(typeof(GroupService));
            // Total group count.
            return service.GetCount();
        }
        /// <summary>
        /// 根据终端deviceId查询终端所属分组的结构
        /// </summary>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        [WebMethod]
        public string ny_UploadLoadGroupStruct(string deviceId)
        {
            nlog.Trace("WebService.ny_UploadLoadGroupStruct");
            var service = (GroupService)ServiceManager.GetByType(typeof(GroupService));
            // A terminal with no group gets an empty string rather than a fault.
            var currentGroup = service.FindGroupByDeviceId(deviceId);
            if (currentGroup == null)
            {
                return "";
            }
            // All groups are loaded once so that the recursion can walk parent ids in memory
            // without more queries.
            var allgroup = service.FindAll();
            string groupStr = "";
            // groupStr is built through ref by FindGroupStruct, starting empty.
            this.FindGroupStruct(allgroup, currentGroup, ref groupStr);
            return groupStr;
        }
        /// <summary>
        /// 递归查询终端的分组结果
        /// </summary>
        /// <param name="groupList"></param>
        /// <param name="group"></param>
        /// <param name="structStr"></param>
        private void FindGroupStruct(List<GroupModel> groupList, GroupModel group, ref string structStr)
        {
            nlog.Trace("WebService.FindGroupStruct");
            // Each step prepends the current group's name, so the root ends up first: Floor1,
            // whose parent is BuildingA, yields "/BuildingA/Floor1".
            structStr = "/" + group.Name + structStr;
            foreach (var item in groupList)
            {
                // A group with an empty ParentId stops the recursion. Otherwise the walk continues
                // into each listed group whose Id equals that parent id.
                if (!String.IsNullOrEmpty(group.ParentId) && item.Id == group.ParentId)
                {

                    FindGroupStruct(groupList, item, ref structStr);
                }
            }
        }
        /// <summary>
        /// 用来统计分组结构树
        /// </summary>
        /// <returns></returns>
        [WebMethod]
        public List<GroupModel> ny_UploadLoadGroupList()
        {
            nlog.Trace("WebService.ny_UploadLoadGroupList");
            var service = (GroupService)ServiceManager.GetByType(typeof(GroupService));
            // Returns the flat list of all groups. Clients rebuild the tree from the parent ids.
            return service.FindAll();
        }
        /// <summary>
        /// 统计节目单数
        /// </summary>
        /// <returns></returns>
        [WebMethod]
        public int ny_UploadLoadProgramCount()
        {
            nlog.Trace("WebService.ny_UploadLoadProgramCount");
            var service = (ProgramService)ServiceManager.GetByType(typeof(ProgramService));
            return service.GetCount();
        }
        /// <summary>
        /// 统计资源数
        /// </summary>
        /// <returns></returns>
        [WebMethod]
        public int ny_UploadLoadResourceCount()
        {
            nlog.Trace("WebService.ny_UploadLoadResourceCount");
            var service = (ResourceService)ServiceManager.GetByType(typeof(ResourceService));
            // The count is taken with the fixed argument "/opt/resources", so only resources the
            // service relates to that path are counted.
            return service.GetCount("/opt/resources");
        }
        /// <summary>
        /// 统计用户数
        /// </summary>
        /// <returns></returns>
        [WebMethod]
        public int ny_UploadLoadUserCount()
        {
            nlog.Trace("WebService.ny_UploadLoadUserCount");
            var service = (UserService)ServiceManager.GetByType(typeof(UserService));
            // Total user count.
            return service.GetCount();
        }
        /// <summary>
        /// 统计角色数
        /// </summary>
        /// <returns></returns>
        [WebMethod]
        public int ny_UploadLoadRoleCount()
        {
            nlog.Trace("WebService.ny_UploadLoadRoleCount");
            var service = (RoleService)ServiceManager.GetByType(typeof(RoleService));
            return service.FindCount();
        }
        /// <summary>
        /// 统计日志数
        /// </summary>
        /// <returns></returns>
        [WebMethod]
        public int ny_UploadLoadLogCount()
        {
            nlog.Trace("WebService.ny_UploadLoadLogCount");
            var service = (LogsService)ServiceManager.GetByType(typeof(LogsService));
            // Counts all records held by LogsService.
            return service.GetAllRecordCount();
        }
        /// <summary>
        /// 统计容错数
        /// </summary>
        /// <returns></returns>
        [WebMethod]
        public int ny_UploadLoadFacelogCount()
        {
            nlog.Trace("WebService.ny_UploadLoadFacelogCount");
            var service = (FaceLogService)ServiceManager.GetByType(typeof(FaceLogService));
            // Counts all records held by FaceLogService.
            return service.GetAllRecordCount();
        }
        /// <summary>
        /// 客户端保存客户信息
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [WebMethod]
        public bool ny_SaveClientInfo(SysConfigModel model)
        {
            nlog.Trace("WebService.ny_SaveClientInfo");
            var service = (SysConfigService)ServiceManager.GetByType(typeof(SysConfigService));
            // The model is saved as received, and the result comes straight from SysConfigService.
            return service.SaveClientInfo(model);
        }
        /// <summary>
        /// 客户端删除所有指定tagkey的客户信息
        /// </summary>
        /// <param name="tagkey"></param>
        /// <returns></returns>
        [WebMethod]
        public bool ny_DeleteClientInfoByStartLikeTagkey(string tagkey)
        {
            nlog.Trace("WebService.ny_DeleteClientInfoByStartLikeTagkey");
            var service = (SysConfigService)ServiceManager.GetByType(typeof(SysConfigService));
            // The tag key is matched as a prefix by the service, so one call can remove several
            // entries.
            return service.DeleteByStartLikeTagkey(tagkey);
        }
        #endregion

    }
}
