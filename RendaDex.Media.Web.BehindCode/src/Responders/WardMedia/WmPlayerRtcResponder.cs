/*
 * Serves video intercom requests from players. After the action is trimmed and lowercased, one
 * handler lists the devices a given device can call and another stores uploaded call logs. Both
 * fetch WmRTCService from ServiceManager and report through a ResponseModel passed to
 * ResponseWrite.
 */
using System;
using System.Collections.Generic;
using System.Web;
using RendaDex.Media.Model.DB.WM;
using RendaDex.Media.Model.DB.WM.Player;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Serialization;
using RendaDex.Media.Service;
namespace RendaDex.Media.Web.BehindCode.Responders.WardMedia
{
    public class WmPlayerRtcResponder : BaseResponder, IResponder
    {
        public string ID
        {
            get { return "WardMediaRtcResponder"; }
        }

        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            string method = request.Params.Get("action");
            // Trim and lowercase let getDevicesToCall or UploadRtcCallLog in any casing match; a
            // null action matches nothing and nothing is written.
            if (method != null) method = method.Trim().ToLower();
            switch (method)
            {
                case "getdevicestocall":
                    GetDevicesToCall(request, response);
                    break;
                case "uploadrtccalllog":
                    UploadRtcCallLog(request, response);
                    break;
            }
        }

        /// <summary>
        /// 查询可视对讲的设备列表
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void GetDevicesToCall(HttpRequest request, HttpResponse response)
        {
            // The wrapper is created before the try but is placed in Second only on success, so on
            // failure Second stays unset and only First and Fourth are filled.
            InterfacePlayerInfos interfaceModel = new InterfacePlayerInfos();
            ResponseModel model = new ResponseModel();
            try
            {
                string deviceId = request.Params["DeviceId"];
                string code = request.Params["code"];
                WmRTCService service = ServiceManager.GetByType(typeof(WmRTCService)) as WmRTCService;
                // DeviceId and code are passed as received, either possibly null, and the returned
                // players become PlayerInfoList.
                List<PlayerInfo> playerInfos = service.GetDevicesToCall(deviceId, code);
                interfaceModel.PlayerInfoList = playerInfos;
                model.First = true;
                model.Success = true;
                model.Second = interfaceModel;
            }
            catch (Exception ex)
            {
                model.First = false;
                model.Fourth = ex.Message;
                nlog.Error(ex);
            }
            ResponseWrite(model);
        }

        /// <summary>
        /// 上传可视对讲的呼叫数据
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void UploadRtcCallLog(HttpRequest request, HttpResponse response)
        {
            ResponseModel model = new ResponseModel();
            // infoModel is placed in Second in all three outcomes (success, a false service
            // result, an exception), so a caller can read Flag in every case.
            ResultModel infoModel = new ResultModel();
            try
            {
                string deviceId = request.Params["DeviceId"];
                string rtcCallLog = request.Params["rtcCallLog"];
                // rtcCallLog must be a JSON array of call log entries; the whole list is stored by
                // one service call whose boolean becomes Flag.
                List<CallServerLog> callServerLogs = JsonHelper.DeserializeObject<List<CallServerLog>>(rtcCallLog);
                WmRTCService service = ServiceManager.GetByType(typeof(WmRTCService)) as WmRTCService;
                infoModel.Flag = service.UploadCallLog(callServerLogs);
                // First, Success and Flag all carry the same value, e.g. a false service result
                // gives false in all three with no message.
                if (infoModel.Flag)
                {
                    model.First = true;
                    model.Success = true;
                    model.Second = infoModel;
                }
                else
                {
                    model.First = false;
                    model.Success = false;
                    model.Second = infoModel;
                }
            }
            catch(Exception ex)
            {
                nlog.Error(ex);
                // On an exception the message is put both in Text of the result and in Fourth of
                // the response.
                infoModel.Flag = false;
                infoModel.Text = ex.Message;
                model.First = false;
                model.Success = false;
                model.Second = infoModel;
                model.Fourth = ex.Message;
            }

            ResponseWrite(model);
        }
    }
}
