/*
 * Forwards remote gate commands to players. Process routes the one supported action,
 * setremotetogate, to SetRemoteToGate. That handler parses a JSON list of device IDs, maps the
 * SetRemoteToGate parameter to a command code and sends it to each device through
 * PlayerAPI.SendDoSocket.
 */
using System;
using System.Collections.Generic;
using RendaDex.Media.Web.BehindCode.Responders;
using System.Web;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Service;
using RendaDex.Media.Model.DB;
using System.Web.SessionState;
using RendaDex.Media.Serialization;
using RendaDex.Media.Constant.tools;
using RendaDex.Media.Web.BehindCode.Utility;
using RendaDex.Media.Web.BehindCode.API.implement;

namespace RendaDex.Media.Web.BehindCode.Responders.implement.ThirdResponder
{
    public class IOTControlGateResponder : BaseResponder, IResponder
    {
        public string ID
        {
            get { return "IOTControlGateResponder"; }
        }
        /// <summary>
        /// The action is lowercased before matching. Any other value falls through to a plain-text
        /// message instead of a ResponseModel.
        /// </summary>
        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            String action = request.Params.Get("action").ToLower();

            switch (action)
            {
                case "setremotetogate":
                    // 远程开/关闸门
                    SetRemoteToGate(request, response);
                    return;
            }
            response.Write("请求action有误");

        }




        private void SetRemoteToGate(HttpRequest request, HttpResponse response)
        {
            ResponseModel rrm = new ResponseModel();

            try
            {
                PlayerAPI api = new PlayerAPI();
                List<string> deviceIds = JsonHelper.DeserializeObject<List<string>>(request.Params.Get("deviceIdS"));
                // An empty or missing list gets First false with the message in Second, before any
                // command is sent.
                if (deviceIds == null || deviceIds.Count == 0)
                {
                    rrm.First = false;
                    rrm.Second = "未选中设备";
                    ResponseWrite(rrm);
                    return;
                }

                // Close is the default, so any SetRemoteToGate value other than
                // issetplayergateopen sends 50003, including issetplayerdooropen.
                int paramenu = 50003;//关门
                string param = request.Params.Get("SetRemoteToGate").ToLower();
                switch (param)
                {
                    case "issetplayergateopen":
                        paramenu = 50001;//开门
                        break;
                    case "issetplayerdooropen":
                        paramenu = 50003;//关门
                        break;
                }

                bool allSucceeded = true;
                // Every device is tried even after one fails; the flag only records that some send
                // returned false. An exception from a send stops the loop and is reported in
                // Fourth.
                foreach (var deviceId in deviceIds)
                {
                    if (!api.SendDoSocket(deviceId, paramenu, ""))
                    {
                        allSucceeded = false;
                    }
                }
                rrm.First = allSucceeded;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                rrm.First = false;
                rrm.Fourth = ex.Message;
            }
            ResponseWrite(rrm);
        }
    }
}
