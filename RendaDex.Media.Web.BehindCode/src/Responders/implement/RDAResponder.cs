/*
 * Serves the "rda" requests. Each action runs only if CheckPermission with CommonPermission
 * passes. It then goes to a handler that binds or unbinds TVs and players, updates or deletes RDA
 * records, lists them, or forwards a TV command to online players. Handlers read JSON from request
 * parameters, call RDAService obtained from ServiceManager, log any exception with nlog, and reply
 * through ResponseWrite with a ResponseModel: success flag in First, data in Second, error message
 * in Fourth. DoSocket instead sends a NETWORK.TCP_FILE_CENTER_REQ code through MediaServerTool to
 * each requested player that MediaServerTool reports as online.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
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
    public class RDAResponder: BaseResponder, IResponder
    {
        #region Constant

        public string ID
        {
            get { return "rda"; }
        }

        /// <summary>
        /// RDAService服务
        /// </summary>
        private RDAService RDAService
        {
            // A fresh lookup on each access. The as cast gives null if ServiceManager returns
            // something other than an RDAService.
            get
            {
                return ServiceManager.GetByType(typeof(RDAService)) as RDAService;
            }

        }

        /// <summary>
        /// 设备服务
        /// </summary>
        private PlayerService PlayerService
        {
            // Resolved the same way as RDAService, through a new ServiceManager lookup on each
            // access.
            get
            {
                return ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;
            }

        }
        #endregion

        #region Method

        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            // action may come from the query string, form, cookies or server variables, and is
            // compared in lower case below. An action not listed matches no case, and nothing is
            // written.
            string action = request.Params.Get("action");
            switch (action.ToLower())
            {
                case "binding":     // 绑定电视与播放终端
                    // Every branch repeats the same gate: the handler runs only when
                    // CheckPermission returns true for CommonPermission, and is skipped otherwise.
                    if (CheckPermission(CommonPermission, false))
                        Binding(request, response);
                    break;
                case "unbinding":   // 解除电视绑定
                    if (CheckPermission(CommonPermission, false))
                        Unbinding(request, response);
                    break;
                case "upload":      // 修改电视
                    if (CheckPermission(CommonPermission, false))
                        Upload(request, response);
                    break;
                case "del":         // 删除一个（些）电视
                    if (CheckPermission(CommonPermission, false))
                        Del(request, response);
                    break;


                case "listrdabyplayerid": // 列出终端已绑定的RDA
                    if (CheckPermission(CommonPermission, false))
                        ListRDAByPlayerID(request, response);
                    break;
                case "listrda":         // 列出全部RDA
                    if (CheckPermission(CommonPermission, false))
                        ListRDA(request, response);
                    break;
                case "getrdaplayerbyplayerid": //获取RDA关联的播放终端
                    if (CheckPermission(CommonPermission, false))
                        GetRDAPlayerByPlayerID(request, response);
                    break;

                case "opentv":    // 打开电视
                    // The enum member is cast to int because DoSocket takes the code as an int and
                    // passes it unchanged to MediaServerTool.Transit.
                    if (CheckPermission(CommonPermission, false))
                        DoSocket(((int)NETWORK.TCP_FILE_CENTER_REQ.FILE_REQ_OPEN_RDA_TV), request, response);
                    break;
                case "closetv":   // 关闭电视
                    if (CheckPermission(CommonPermission, false))
                        DoSocket(((int)NETWORK.TCP_FILE_CENTER_REQ.FILE_REQ_CLOSE_RDA_TV), request, response);
                    break;
                case "changetv":  // 切换电视
                    if (CheckPermission(CommonPermission, false))
                        DoSocket(((int)NETWORK.TCP_FILE_CENTER_REQ.FILE_REQ_CHANGE_RDA_TV), request, response);
                    break;

            }
        }
        /// <summary>
        /// 电视绑定
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        public void Binding(HttpRequest request, HttpResponse response)
        {
            // Builds one RDAPlayerModel per device id from a single template and binds them all in
            // one service call. Example: deviceIds ["d1","d2","d3"] yields three copies that
            // differ only in DeviceID.
            ResponseModel ret = new ResponseModel();
            try
            {
                string deviceIds = request.Params.Get("deviceIds");
                List<string> deviceIdList = JsonHelper.DeserializeObject<List<string>>(deviceIds);

                string rdaplayer = request.Params.Get("rdaplayer");
                var rdaPlayerModel = JsonHelper.DeserializeObject<RDAPlayerModel>(rdaplayer);
                // A missing or unparseable rdaplayer stops the request before anything is bound.
                // The ExSys message reaches the client through Fourth.
                if(null == rdaPlayerModel)
                {
                    throw new ExSys("The \"rdaplayer\" args is error!");
                }

               var playerModelList = new List<RDAPlayerModel>();
               foreach (string deviceId in deviceIdList)
               {
                   // Copying through the constructor keeps each device's model separate, so
                   // setting DeviceID does not touch the template or the other copies.
                   RDAPlayerModel tempModel = new RDAPlayerModel(rdaPlayerModel);
                   tempModel.DeviceID = deviceId;
                   playerModelList.Add(tempModel);
               }
                RDAService.Binding(playerModelList);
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
        /// 电视解绑
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        public void Unbinding(HttpRequest request, HttpResponse response)
        {
            ResponseModel ret = new ResponseModel();
            try
            {
                string deviceIds = request.Params.Get("deviceIds");
                List<string> deviceIdList = JsonHelper.DeserializeObject<List<string>>(deviceIds);
                // An empty id list is refused here instead of being passed to UnBinding.
                if(deviceIdList.Count == 0)
                {
                    throw new ExSys("deviceIds.Count == 0");
                }

                RDAService.UnBinding(deviceIdList);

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
                // The Name check happens before stamping, so a record without a name is neither
                // stamped nor uploaded.
                var model = JsonHelper.DeserializeObject1<RDAModel>(data, true);
                if (string.IsNullOrEmpty(model.Name)) throw new ExSys("Name is null or empty！");
                // Local time at minute precision, for example "... 09:30". The modifier is the
                // client host name ASP.NET reports for the request.
                model.ModifyTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
                model.ModifyBy = request.UserHostName;
                RDAService.Upload(model);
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
            string rdaids = request.Params.Get("rdaids");
            try
            {
                // All ids are deleted through one DeleteByRDAID call. Any parse or service error
                // becomes a failure response.
                List<string> rdaIdList = JsonHelper.DeserializeObject<List<string>>(rdaids);

                RDAService.DeleteByRDAID(rdaIdList);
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
        /// 列出所有RDA已绑定Player
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        public void ListRDAByPlayerID(HttpRequest request, HttpResponse response)
        {
            ResponseModel ret = new ResponseModel();
            // playerid is read before the try and passed to the service as is.
            string playerid = request.Params.Get("playerid");
            try
            {
                ret.Second = RDAService.ListRDAByPlayerID(playerid);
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
        /// 列出全部RDA
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        public void ListRDA(HttpRequest request, HttpResponse response)
        {
            ResponseModel ret = new ResponseModel();
            try
            {
                // Takes no parameters and returns the full RDA list as Second.
                ret.Second = RDAService.ListRDA();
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
        /// 列出某终端已绑定的RDA
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void GetRDAPlayerByPlayerID(HttpRequest request, HttpResponse response)
        {
            // Private, unlike its neighbours, so within this class only Process reaches it.
            ResponseModel result = new ResponseModel();
            string playerid = request.Params.Get("playerid");
            try
            {
                result.Second = RDAService.GetRDAPlayerByPlayerID(playerid);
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
        /// <param name="request"></param>
        /// <param name="response"></param>
        public void DoSocket(int transitType, HttpRequest request, HttpResponse response)
        {
            ResponseModel result = new ResponseModel();
            // Success is set first and only the catch clears it. Requested devices that are
            // offline are skipped silently, and the flag stays true.
            result.First = true;
            result.Second = String.Empty;
            // 从客户端的request中获取
            string deviceIds = request.Params.Get("deviceIds");
            // Parsing and the online-player lookup sit outside the try, so exceptions from them
            // leave the method without a response being written here.
            var transits = JsonHelper.DeserializeObject<List<string>>(deviceIds);

            #region 在线播放器

            List<string> onlines = MediaServerTool.GetOnlinePlayers();
            try
            {
                // 播放终端过滤在线与不在线的播放终端
                for (int i = onlines.Count - 1; i >=0; i--)
                {
                    // Each online player is checked against every requested id, ignoring case. The
                    // break sends at most one command per online player. Example: transits
                    // ["P1","p1","P7"] with onlines ["p1","p2"] gives exactly one Transit call,
                    // for p1.
                    foreach (var iter in transits)
                    {
                        if (iter.ToLower() == onlines[i].ToLower())
                        {
                            // The id passed on is the online list's spelling, not the client's.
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
                // Failure text goes into Second here, whereas the other handlers use Fourth.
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
            string opFunction = string.Empty;
            // Recognises only the three TV request codes, naming them OpenTV, CloseTV and
            // ChangeTV.
            switch (transitType)
            {
                case ((int)NETWORK.TCP_FILE_CENTER_REQ.FILE_REQ_OPEN_RDA_TV):     // 打开电视
                    opFunction = "OpenTV";
                    break;
                case ((int)NETWORK.TCP_FILE_CENTER_REQ.FILE_REQ_CLOSE_RDA_TV):     // 关闭电视
                    opFunction = "CloseTV";
                    break;
                case ((int)NETWORK.TCP_FILE_CENTER_REQ.FILE_REQ_CHANGE_RDA_TV):    // 切换电视
                    opFunction = "ChangeTV";
                    break;

                // Any other request code leaves the method at once with no name assigned.
                default:
                    return;
            }
        }
        #endregion
    }
}
