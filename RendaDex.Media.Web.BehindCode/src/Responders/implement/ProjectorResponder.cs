/*
 * Serves the HTTP actions for projectors and their bindings to playback devices. Process reads the
 * action parameter, checks permission and passes the current request and response to one handler.
 * Each handler parses its parameters, calls ProjectorService and writes a ResponseModel through
 * ResponseWrite, with First as the success flag and Second as the payload; exceptions are logged
 * and returned as text instead of being rethrown. Binding, unbinding and deletion save their
 * change first and only then send FILE_REQ_LIST_TV_INFO to each affected device through
 * MediaServerTool. The open, close and change actions go through DoSocket, which sends a command
 * only to requested devices that are currently online.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Web;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Service;
using RendaDex.Media.Web.BehindCode.Utility;
using RendaDex.Media.Serialization;
using RendaDex.Media.NetWork;
using RendaDex.Media.Constant;
using RendaDex.Media.Model.Other;
using RendaDex.Media.Model.SecondaryDB;
using NLog;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    /// <summary>
    /// Handles the "projector" responder id; every action it serves is chosen by the action request
    /// parameter in Process.
    /// </summary>
    public class ProjectorResponder: BaseResponder, IResponder
    {
        #region Constant

        /// <summary>
        /// Routing key that selects this responder; it must stay "projector" for the action URLs to
        /// reach this class.
        /// </summary>
        public string ID
        {
            get { return "projector"; }
        }

        /// <summary>
        /// 投影机服务
        /// </summary>
        private ProjectorService ProjectorService
        {
            get
            {
                // Resolved from ServiceManager on every access rather than cached, so each use
                // looks the service up again; the as cast gives null if the registered object is
                // not a ProjectorService.
                return ServiceManager.GetByType(typeof(ProjectorService)) as ProjectorService;
            }

        }

        /// <summary>
        /// 设备服务
        /// </summary>
        private PlayerService PlayerService
        {
            get
            {
                // Resolved the same way as ProjectorService, on each access and through an as
                // cast.
                return ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;
            }

        }
        #endregion

        #region Method

        /// <summary>
        /// Entry point for one request. It has no default case, so an action name that matches no
        /// case writes nothing from this method.
        /// </summary>
        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            // The action is lowered before the switch, so "Binding" and "BINDING" both match; a
            // request without this parameter throws on ToLower before any case is chosen.
            string action = request.Params.Get("action");
            switch (action.ToLower())
            {
                case "binding":     // 绑定投影机与播放终端
                    // Every action passes through the same CheckPermission call; the handler runs
                    // only when it returns true, and otherwise Process calls nothing else.
                    if (CheckPermission(CommonPermission, true))
                        Binding(request, response);
                    break;
                case "unbinding":   // 解除投影机绑定
                    if (CheckPermission(CommonPermission, true))
                        Unbinding(request, response);
                    break;
                case "add":         // 添加投影机
                    if (CheckPermission(CommonPermission, true))
                        Add(request, response);
                    break;
                case "upload":      // 修改投影机
                    if (CheckPermission(CommonPermission, true))
                        Upload(request, response);
                    break;
                case "del":         // 删除一个（些）投影机
                    if (CheckPermission(CommonPermission, true))
                        Del(request, response);
                    break;
                case "getprojectorbyprojectorid":   //通过ID查询投影机信息
                    if (CheckPermission(CommonPermission, true))
                        GetProjectorByProjectorID(request, response);
                    break;
                case "listprojectorbydeviceid": // 列出终端已绑定的投影机
                    if (CheckPermission(CommonPermission, true))
                        ListProjectorByDeviceID(request, response);
                    break;
                case "listprojector":         // 列出全部投影机
                    if (CheckPermission(CommonPermission, true))
                        ListProjector(request, response);
                    break;
                case "getprojectorplayerbydeviceid": //获取投影机关联的播放终端
                    if (CheckPermission(CommonPermission, true))
                        GetProjectorPlayerByDeviceID(request, response);
                    break;
                case "openprojector":    // 打开投影机
                    // The open, close and change actions pass a null device list, so DoSocket can
                    // only act on devices given in the deviceIds parameter.
                    if (CheckPermission(CommonPermission, true))
                        DoSocket(((int)NETWORK.TCP_FILE_CENTER_REQ.FILE_REQ_OPEN_TV), null, request, response);
                    break;
                case "closeprojector":   // 关闭投影机
                    if (CheckPermission(CommonPermission, true))
                        DoSocket(((int)NETWORK.TCP_FILE_CENTER_REQ.FILE_REQ_CLOSE_TV), null, request, response);
                    break;
                case "changeprojector":  // 切换投影机
                    if (CheckPermission(CommonPermission, true))
                        DoSocket(((int)NETWORK.TCP_FILE_CENTER_REQ.FILE_REQ_CHANGE_TV), null, request, response);
                    break;
            }
        }

        /// <summary>
        /// 投影机绑定
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        public void Binding(HttpRequest request, HttpResponse response)
        {
            ResponseModel ret = new ResponseModel();
            try
            {
                string deviceIds = request.Params.Get("deviceIds");
                // deviceIds is a JSON array of device id strings. The one posted binding is
                // applied to each of these devices.
                List<string> deviceIdList = JsonHelper.DeserializeObject<List<string>>(deviceIds);

                string projectorplayer = request.Params.Get("projectorplayer");
                var projPlayerModel = JsonHelper.DeserializeObject<ProjectorPlayerModel>(projectorplayer);
                // Only the binding model is validated here. An empty device list passes, so
                // nothing is bound and no device is notified, yet First is still set to true.
                if(null == projPlayerModel)
                {
                    throw new ExSys("The \"projectorplayer\" args is error!");
                }

               var playerModelList = new List<ProjectorPlayerModel>();
               foreach (string deviceId in deviceIdList)
               {
                   // A separate copy is made per device so that setting DeviceID changes only that
                   // entry and not the template or the other entries.
                   ProjectorPlayerModel tempModel = new ProjectorPlayerModel(projPlayerModel);
                   tempModel.DeviceID = deviceId;
                   playerModelList.Add(tempModel);
               }
                // All bindings are saved in a single service call before any notification; if
                // saving throws, no device receives the sync request.
                ProjectorService.Binding(playerModelList);
                ret.First = true;
                // First is set before the notifications, so if one Transit throws, the catch turns
                // the reply into a failure even though the bindings are already saved, and the
                // later devices in the list are not notified.
                foreach (string deviceId in deviceIdList)
                {
                    // Tells each device to fetch its projector information again so that it picks
                    // up the new binding.
                    MediaServerTool.Transit(((int)NETWORK.TCP_FILE_CENTER_REQ.FILE_REQ_LIST_TV_INFO), deviceId, null);
                }
            }
            catch(Exception ex)
            {
                nlog.Error(ex);
                ret.First = false;
                ret.Fourth = ex.Message;
            }
            ResponseWrite(ret);
        }

        /// <summary>
        /// 投影机解绑
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        public void Unbinding(HttpRequest request, HttpResponse response)
        {
            ResponseModel ret = new ResponseModel();
            try
            {
                string deviceIds = request.Params.Get("deviceIds");
                // If the parameter is missing and this yields null, the Count check below throws,
                // and that error is reported through the same catch as any other.
                List<string> deviceIdList = JsonHelper.DeserializeObject<List<string>>(deviceIds);
                // An empty list is rejected before UnBinding runs, so the reply is a failure with
                // the text "deviceIds.Count == 0".
                if(deviceIdList.Count == 0)
                {
                    throw new ExSys("deviceIds.Count == 0");
                }

                // Bindings for all listed devices are removed in one call; the same list is then
                // used to send the sync request to each device.
                ProjectorService.UnBinding(deviceIdList);

                ret.First = true;
                foreach (string deviceId in deviceIdList)
                {
                    MediaServerTool.Transit(((int)NETWORK.TCP_FILE_CENTER_REQ.FILE_REQ_LIST_TV_INFO), deviceId, null);
                }
            }
            catch(Exception ex)
            {
                nlog.Error(ex);
                ret.First = false;
                ret.Fourth = ex.Message;
            }
            ResponseWrite(ret);
        }

        /// <summary>
        /// 设备添加
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        public void Add(HttpRequest request, HttpResponse response)
        {
            ResponseModel ret = new ResponseModel();
            string data = request.Params.Get("data");
            try
            {
                // A null result is not checked separately; it throws on the Name check and is
                // reported as an error.
                var model = JsonHelper.DeserializeObject1<ProjectorModel>(data, true);
                if (string.IsNullOrEmpty(model.Name)) throw new ExSys("Name is null or empty");

                // 额外补上一些属性标识
                model.ID = Guid.NewGuid().ToString("D");
                // Local time as text to the minute, such as "2024-03-05 14:07"; two changes within
                // the same minute get the same value.
                model.ModifyTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
                // Records the client's host name from the request as the modifier.
                model.ModifyBy = request.UserHostName;
                ProjectorService.Add(model);
                ret.First = true;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                ret.First = false;
                ret.Fourth = ex.Message;
            }
            ResponseWrite(ret);
        }

        /// <summary>
        /// 设备修改
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        public void Upload(HttpRequest request, HttpResponse response)
        {
            ResponseModel ret = new ResponseModel();
            string data = request.Params.Get("data");
            try
            {
                // Unlike Add, the ID from the posted model is kept as sent, so the client decides
                // which projector is changed.
                var model = JsonHelper.DeserializeObject1<ProjectorModel>(data, true);
                if (string.IsNullOrEmpty(model.Name)) throw new ExSys("Name is null or empty！");
                // Only the modify time and modifier are set by the server; every other field comes
                // from the client.
                model.ModifyTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
                model.ModifyBy = request.UserHostName;
                ProjectorService.Upload(model);
                ret.First = true;

            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                ret.First = false;
                ret.Fourth = ex.Message;
            }
            ResponseWrite(ret);
        }

        /// <summary>
        /// 删除一个或多个设备
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        public void Del(HttpRequest request, HttpResponse response)
        {
            ResponseModel ret = new ResponseModel();
            string projectorIds = request.Params.Get("projectorIds");
            try
            {
                List<string> projectorIdList = JsonHelper.DeserializeObject<List<string>>(projectorIds);
                List<string> deviceIdList;

                // The service returns, through deviceIdList, the devices that were bound to the
                // deleted projectors, so only those devices are told to resync.
                ProjectorService.DeleteByProjectorID(projectorIdList, out deviceIdList);
                ret.First = true;

                // The sync requests are sent after First is set to true, so a failing Transit
                // changes the reply to a failure after the deletion is already done.
                foreach (string deviceId in deviceIdList)
                {
                    MediaServerTool.Transit(((int)NETWORK.TCP_FILE_CENTER_REQ.FILE_REQ_LIST_TV_INFO), deviceId, null);
                }
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                ret.First = false;
                ret.Fourth = ex.Message;
            }

            ResponseWrite(ret);
        }

        /// <summary>
        /// 查询投影机信息
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void GetProjectorByProjectorID(HttpRequest request, HttpResponse response)
        {
            ResponseModel result = new ResponseModel();
            string projectorId = request.Params.Get("projectorId");
            try
            {
                // The projectorId is passed to the service as given, with no null or empty check
                // in this method.
                result.Second = ProjectorService.GetProjectorByProjectorID(projectorId);
                result.First = true;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                result.First = false;
                result.Fourth = ex.Message;
            }
            ResponseWrite(result);
        }

        /// <summary>
        /// 列出某终端已绑定的投影机
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        public void ListProjectorByDeviceID(HttpRequest request, HttpResponse response)
        {
            ResponseModel ret = new ResponseModel();
            string deviceId = request.Params.Get("deviceId");
            try
            {
                // The deviceId is passed as given; what an unknown id returns is decided by the
                // service.
                ret.Second = ProjectorService.ListProjectorByDeviceID(deviceId);
                ret.First = true;
            }
            catch(Exception ex)
            {
                nlog.Error(ex);
                ret.First = false;
                ret.Fourth = ex.Message;
            }
            ResponseWrite(ret);
        }

        /// <summary>
        /// 列出全部投影机
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        public void ListProjector(HttpRequest request, HttpResponse response)
        {
            ResponseModel ret = new ResponseModel();
            try
            {
                // The whole list is returned in Second with no paging or filter.
                ret.Second = ProjectorService.ListProjector();
                ret.First = true;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                ret.First = false;
                ret.Fourth = ex.Message;
            }
            if (null == ret)
            {
                response.Write("{}");
            }
            else
                ResponseWrite(ret);
        }


        /// <summary>
        /// 获取某终端关联的投影机
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void GetProjectorPlayerByDeviceID(HttpRequest request, HttpResponse response)
        {
            ResponseModel result = new ResponseModel();
            string deviceId = request.Params.Get("deviceId");
            try
            {
                result.Second = ProjectorService.GetProjectorPlayerByDeviceID(deviceId);
                result.First = true;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                result.First = false;
                result.Fourth = ex.Message;
            }
            ResponseWrite(result);
        }

        /// <summary>
        /// 执行一次Socket请求
        /// </summary>
        /// <param name="transitType">请求类型（枚举：NETWORK.TCP_FILE_CENTER_REQ）</param>
        /// <param name="deviceList"> 需要处理的设备ID </param>
        /// <param name="request"></param>
        /// <param name="response"></param>
        public void DoSocket(int transitType, List<string> deviceList, HttpRequest request, HttpResponse response)
        {
            // The reply starts as success with an empty Second. Requested devices that are offline
            // or unknown are skipped without turning it into a failure, and on error the message
            // goes into Second, not Fourth as in the other handlers.
            ResponseModel result = new ResponseModel();
            result.First = true;
            result.Second = String.Empty;
            // 先从客户端的request中获取，未获得，则从传入参数（deviceList）中获取
            string deviceIds = request.Params.Get("deviceIds");
            List<string> transits = new List<string>();
            // The deviceIds parameter wins; deviceList is used only when the parameter is absent
            // or empty.
            if (!String.IsNullOrEmpty(deviceIds))
            {
                transits = JsonHelper.DeserializeObject<List<string>>(deviceIds);
            }
            else if (deviceList != null)
            {
                transits = deviceList;
            }

            #region 在线播放器

            // This call is made before the try block, so an exception from it is not caught or
            // written into the reply by this method.
            List<string> onlines = MediaServerTool.GetOnlinePlayers();
            try
            {
                // 播放终端过滤在线与不在线的播放终端
                for (int i = onlines.Count - 1; i >=0; i--)
                {
                    // For each online player, from the last to the first, the requested ids are
                    // scanned; break stops after the first match, so a player listed twice still
                    // receives one command.
                    foreach (var iter in transits)
                    {
                        // Case-insensitive match. For example, a request of ["ABC"] with online
                        // players ["abc", "def"] matches only "abc", and a single command is sent.
                        if (iter.ToLower() == onlines[i].ToLower())
                        {
                            // The command uses the online player's own spelling of the id, not the
                            // spelling from the request.
                            MediaServerTool.Transit(transitType, onlines[i], null);
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                result.First = false;
                result.Second = ex.Message;
            }

            #endregion

            ResponseWrite(result);
        }



        /// <summary>
        /// 记录设备操作
        /// </summary>
        /// <param name="transitType">请求类型（枚举：NETWORK.TCP_FILE_CENTER_REQ）</param>
        /// <param name="deviceId"></param>
        /// <param name="request"></param>
        private void DoSocketLog(int transitType, string deviceId, HttpRequest request)
        {
            // Maps the four request codes used by this responder to operation labels.
            string opFunction = string.Empty;
            switch (transitType)
            {
                case ((int)NETWORK.TCP_FILE_CENTER_REQ.FILE_REQ_OPEN_TV):     // 打开投影机
                    opFunction = "OpenProjector";
                    break;
                case ((int)NETWORK.TCP_FILE_CENTER_REQ.FILE_REQ_CLOSE_TV):     // 关闭投影机
                    opFunction = "CloseProjector";
                    break;
                case ((int)NETWORK.TCP_FILE_CENTER_REQ.FILE_REQ_CHANGE_TV):    // 切换投影机
                    opFunction = "ChangeProjector";
                    break;
                case ((int)NETWORK.TCP_FILE_CENTER_REQ.FILE_REQ_LIST_TV_INFO):  // 同步
                    opFunction = "SyncProjectorCommand";
                    break;
                // Any other request code returns at once, before any label is used.
                default:
                    return;
            }
        }
        #endregion
    }
}
