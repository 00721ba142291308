/*
 * Handles the "rda" requests: binding TVs to players and unbinding them, editing and deleting RDA
 * records, listing them, and sending open, close or change commands to devices. Process lowercases
 * the action parameter and calls one handler. Each handler parses its JSON parameters, calls
 * RDAService and reports through a ResponseModel: First for success, Second for the payload and
 * Fourth for the error text. Failures are logged with nlog. DoSocket works differently: it uses
 * MediaServerTool, forwards the command only to requested devices that are currently online, and
 * puts errors into Second.
 */
using System;
using System.Collections.Generic;
using System.Web;

using RendaDex.Media.Model.Web;
using RendaDex.Media.Model.Other;
using RendaDex.Media.Serialization;
using RendaDex.Media.Service;
using RendaDex.Media.Constant;
using RendaDex.Media.Web.BehindCode.Utility;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    public class RDAResponder : BaseResponder, IResponder
    {
        public string ID
        {
            get { return "rda"; }
        }

        /// <summary>
        /// Resolved through ServiceManager on every access rather than cached. The as cast yields
        /// null if the registered object is not an RDAService.
        /// </summary>
        RDAService RDAService
        {
            get
            {
                return ServiceManager.GetByType(typeof(RDAService)) as RDAService;
            }
        }
        PlayerService PlayerService
        {
            get
            {
                return ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;
            }
        }

        public void Process()
        {
            HttpRequest Request = HttpContext.Current.Request;
            HttpResponse Response = HttpContext.Current.Response;

            // Params.Get searches the query string, form, cookies and server variables. The
            // lowercased value selects the handler, and an unmatched action writes nothing.
            string method = Request.Params.Get("action").ToLower();
            switch (method)
            {
                case "binding":
                    this.Binding(Request, Response); break;
                case "unbinding":
                    this.Unbinding(Request, Response); break;
                case "upload":
                    this.Upload(Request, Response); break;
                case "del":
                    this.Del(Request, Response); break;
                case "listrdabyplayerid":
                    this.ListRDAByPlayerID(Request, Response); break;
                case "listrda":
                    this.ListRDA(Request, Response); break;
                case "getrdaplayerbyplayerid":
                    this.GetRDAPlayerByPlayerID(Request, Response); break;
                // The three TV actions share DoSocket and differ only in the numeric transit type
                // they pass through unchanged.
                case "opentv":
                    this.DoSocket(9001, Request, Response); break;
                case "closetv":
                    this.DoSocket(9002, Request, Response); break;
                case "changetv":
                    this.DoSocket(9003, Request, Response); break;
            }
        }


        /// <summary>
        /// Expands one template binding into one binding per device id and sends them all to
        /// RDAService in a single call. Example: deviceIds ["a","b"] with one rdaplayer gives two
        /// RDAPlayerModel copies that differ only in DeviceID.
        /// </summary>
        public void Binding(HttpRequest request, HttpResponse response)
        {
            var resultData = new ResponseModel();
            try
            {
                string deviceIds = request.Params.Get("deviceIds");
                List<string> deviceIdList = JsonHelper.DeserializeObject<List<string>>(deviceIds);
                string strRDAPlayer = request.Params.Get("rdaplayer");
                RDAPlayerModel rdaPlayer = JsonHelper.DeserializeObject<RDAPlayerModel>(strRDAPlayer);
                // A missing or unparseable rdaplayer is rejected with ExSys. The catch turns this
                // into a failure response carrying the message.
                if (rdaPlayer == null)
                {
                    throw new ExSys("The \"rdaplayer\" args is error!");
                }
                List<RDAPlayerModel> rdaPlayerList = new List<RDAPlayerModel>();
                foreach (var deviceId in deviceIdList)
                {
                    // The copy constructor leaves the template untouched, so each device gets its
                    // own object with its own DeviceID.
                    RDAPlayerModel item = new RDAPlayerModel(rdaPlayer);
                    item.DeviceID = deviceId;
                    rdaPlayerList.Add(item);
                }
                RDAService.Binding(rdaPlayerList);
                resultData.First = true;
            }
            catch (Exception e)
            {
                nlog.Error(e);
                resultData.First = false;
                resultData.Fourth = e.Message;
            }
            ResponseWrite(resultData, false);
        }
        public void Unbinding(HttpRequest request, HttpResponse response)
        {
            var resultData = new ResponseModel();
            try
            {
                string deviceIds = request.Params.Get("deviceIds");
                List<string> deviceIdList = JsonHelper.DeserializeObject<List<string>>(deviceIds);
                // An empty list is refused before it reaches the service. The ExSys text is
                // returned in Fourth.
                if (deviceIdList.Count == 0)
                {
                    throw new ExSys("deviceIds.Count == 0");
                }
                RDAService.UnBinding(deviceIdList);
                resultData.First = true;
            }
            catch (Exception e)
            {
                nlog.Error(e);
                resultData.First = false;
                resultData.Fourth = e.Message;
            }
            ResponseWrite(resultData, false);
        }
        public void Upload(HttpRequest request, HttpResponse response)
        {
            var resultData = new ResponseModel();
            string strRDA = request.Params.Get("data");
            try
            {
                // The Name check runs before the timestamp and modifier are set, so a nameless
                // record is never stamped or uploaded.
                RDAModel rda = JsonHelper.DeserializeObject1<RDAModel>(strRDA, true);
                if (string.IsNullOrEmpty(rda.Name))
                {
                    throw new ExSys("名称不能为空！");
                }
                // Uses local time at minute precision; a 2:05 pm edit, for example, ends in
                // "14:05". ModifyBy records the client host name that ASP.NET reports for this
                // request.
                rda.ModifyTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
                rda.ModifyBy = request.UserHostName;
                RDAService.Upload(rda);
                resultData.First = true;
            }
            catch (Exception e)
            {
                nlog.Error(e);
                resultData.First = false;
                resultData.Fourth = e.Message;
            }
            ResponseWrite(resultData, false);
        }
        public void Del(HttpRequest request, HttpResponse response)
        {
            var resultData = new ResponseModel();
            string strIDS = request.Params.Get("rdaids");
            try
            {
                // The whole id list goes to DeleteByRDAID in one call, with no check for an empty
                // list here.
                List<string> rdaids = JsonHelper.DeserializeObject<List<string>>(strIDS);
                RDAService.DeleteByRDAID(rdaids);
                resultData.First = true;
            }
            catch (Exception e)
            {
                nlog.Error(e);
                resultData.First = false;
                resultData.Fourth = e.Message;
            }
            ResponseWrite(resultData, false);
        }
        public void ListRDAByPlayerID(HttpRequest request, HttpResponse response)
        {
            var resultData = new ResponseModel();
            // playerid is read outside the try and passed to the service as is.
            var playerId = request.Params.Get("playerid");
            try
            {
                resultData.Second = RDAService.ListRDAByPlayerID(playerId);
                resultData.First = true;
            }
            catch (Exception e)
            {
                nlog.Error(e);
                resultData.First = false;
                resultData.Fourth = e.Message;
            }
            ResponseWrite(resultData, false);
        }
        public void ListRDA(HttpRequest request, HttpResponse response)
        {
            var resultData = new ResponseModel();
            try
            {
                // Takes no parameters and returns every RDA record as Second.
                resultData.Second = RDAService.ListRDA();
                resultData.First = true;
            }
            catch (Exception e)
            {
                nlog.Error(e);
                resultData.First = false;
                resultData.Fourth = e.Message;
            }
            if(resultData == null)
            {
                response.Write("{}");
            }
            else
            {
                ResponseWrite(resultData, false);
            }
        }
        /// <summary>
        /// Private, unlike the other handlers, so within this class it is reached only through
        /// Process.
        /// </summary>
        private void GetRDAPlayerByPlayerID(HttpRequest request, HttpResponse response)
        {
            var resultData = new ResponseModel();
            var playerId = request.Params.Get("playerid");
            try
            {
                resultData.Second = RDAService.GetRDAPlayerByPlayerID(playerId);
                resultData.First = true;
            }
            catch (Exception e)
            {
                nlog.Error(e);
                resultData.First = false;
                resultData.Fourth = e.Message;
            }
            ResponseWrite(resultData, false);
        }
        /// <summary>
        /// 执行打开或关闭
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        public void DoSocket(int transitType, HttpRequest request, HttpResponse response)
        {

            // Success is set up front and only the catch clears it. Requested devices that are
            // offline are skipped without affecting the result.
            ResponseModel resultData = new ResponseModel();
            resultData.First = true;
            resultData.Second = string.Empty;
            string deviceIds = request.Params.Get("deviceIds");
            // Parsing and the online-player lookup run before the try, so exceptions from them
            // leave the method instead of producing a response.
            List<string> tvDevices = JsonHelper.DeserializeObject<List<string>>(deviceIds);
            List<string> onlinePlayers = MediaServerTool.GetOnlinePlayers();
            try
            {
                // 从待执行操作的设备列表中筛选出在线的设备
                for (int i = onlinePlayers.Count - 1; i >= 0; i--)
                {
                    // Each online player is compared, ignoring case, with every requested id. The
                    // break stops at the first match, so a device listed twice gets the command
                    // once. Example: request ["TV1","tv1","TV9"] with online ["tv1","tv2"] sends
                    // one Transit, to tv1, and nothing else.
                    foreach (var tvdId in tvDevices)
                    {
                        if (tvdId.ToLower() == onlinePlayers[i].ToLower())
                        {
                            // The id sent uses the online list's spelling, not the requested one.
                            MediaServerTool.Transit(transitType, onlinePlayers[i], null);
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                nlog.Error(e);
                resultData.First = false;
                // Here the error message goes into Second rather than Fourth as in the other
                // handlers.
                resultData.Second = e.Message;
            }

            ResponseWrite(resultData, false);
        }
        /// <summary>
        /// Maps each of the three transit codes to an operation name. Any other code leaves the
        /// name empty.
        /// </summary>
        private void DoSocketLog(int transitType, string deviceId, HttpRequest request)
        {
            string operateType = string.Empty;
            switch (transitType)
            {
                case 9001:
                    operateType = "OpenTV";
                    break;
                case 9002:
                    operateType = "CloseTV";
                    break;
                case 9003:
                    operateType = "ChangeTV";
                    break;
            }
        }
    }
}
