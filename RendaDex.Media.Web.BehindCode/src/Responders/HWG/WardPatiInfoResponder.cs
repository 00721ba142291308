/*
 * Serves the "ward" endpoint with two actions: listing the patients shown on a ward display
 * device, and pushing a nurse-call message to every terminal of a ward through the MediaService
 * web service. LoadwardPatiInfo reads rows for a DeviceId, rebuilds them with normalized admission
 * dates and writes a WardPatiInfoViewModel. WardAreaCall builds a WardPati payload from request
 * parameters, serializes it to JSON and sends it to each terminal that MTerminalDAL returns for
 * the ward. It then writes a hand-built JSON result. The service URL and two integer call settings
 * are read from config rows by ParamCode on every call.
 */
using RendaDex.Media.Model;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Web.BehindCode;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Runtime.Serialization.Json;
using System.Web;
using System.Web.Script.Serialization;
using WIT120.HWG.Model;
using WIT120.HWG.Server.BLL;
using WIT120.HWG.Server.DAL;
using WIT120.HWG.Server.CallInterface;
using WIT120.HWG.Server.Common;
using RendaDex.Media.Serialization;




namespace RendaDex.Media.Web.BehindCode.Responders.HWG
{
    public class WardPatiInfoResponder : BaseResponder, IResponder
    {
        public string ID
        {
            get
            {
                return "ward";
            }
        }

        /// <summary>
        /// Numeric codes for queue kinds. The literal 6 that WardAreaCall passes to
        /// SendExchangeQueueType equals Word_Area.
        /// </summary>
        public enum ExchangeQueueType
        {
            /// <summary>
            /// 队列数据
            /// </summary>
            QueueData = 1,
            /// <summary>
            /// 药房队列
            /// </summary>
            Pharmacy = 2,
            /// <summary>
            /// 科室队列
            /// </summary>
            ClinicRoom = 3,
            /// <summary>
            /// 预约信息数据
            /// </summary>
            Schedule = 4,
            /// <summary>
            /// 手术排班
            /// </summary>
            Surgery = 5,
            /// <summary>
            /// 病房
            /// </summary>
            Word_Area = 6,
        }

        private List<MTerminal> MTerminalList = new List<MTerminal>();
        WardPatiInfoDAL OWpDal = new WardPatiInfoDAL();
        ConfigsDal OCfDal = new ConfigsDal();
        MTerminalDAL OMtDal = new MTerminalDAL();

        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            string action = request.Params.Get("action");
            string Type = request.Params.Get("Type");
            string DataFrom = string.IsNullOrEmpty(request.Params.Get("DataFrom")) ? "1" : request.Params.Get("DataFrom");


            // Any other action, including a missing one, writes nothing.
            switch (action)
            {
                case "wardPatiInfo":
                    LoadwardPatiInfo(request, response);
                    break;
                case "PushMedicalCallMsg":
                    WardAreaCall(request, response);
                    break;
            }
        }

        #region 病区信息

        /// <summary>
        /// 加载病区信息
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        public void LoadwardPatiInfo(HttpRequest request, HttpResponse response)
        {
            nlog.Debug("病房列表");
            string DeviceId = request.Params.Get("DeviceId");
            nlog.Debug("DeviceId:{0}", DeviceId);
            WIT120.HWG.Server.CallInterface.WebReference.ResponseModel responseModel = new WIT120.HWG.Server.CallInterface.WebReference.ResponseModel();
            WardPatiInfoViewModel wardPatiViewModel = new WardPatiInfoViewModel();

            try
            {
                List<WardPatiInfoModel> wardPatiInfoModelList = new List<WardPatiInfoModel>();
                // Each non-null row is copied into a new WardPatiInfoModel, and null rows are
                // skipped.
                List<WardPatiInfoModel> wardPatiInfoModel = OWpDal.GetWardPatiInfo(DeviceId).ToList();
                if (wardPatiInfoModel != null || wardPatiInfoModel.Count > 0)
                {
                    foreach (var x in wardPatiInfoModel)
                    {
                        if (x == null)
                        {
                            continue;
                        }
                        // The admission date is formatted as yyyy-MM-dd with the time dropped. A
                        // default DateTime (0001-01-01) becomes an empty string, so an unset date
                        // shows as blank.
                        wardPatiInfoModelList.Add
                        (
                            new WardPatiInfoModel
                            (
                                x.PatientName,
                                x.Sex,
                                x.Age,
                                x.InPatientNo,
                                x.AdmissDate.Date.ToString("yyyy-MM-dd").Equals("0001-01-01") ? "" : x.AdmissDate.Date.ToString("yyyy-MM-dd"),
                                x.BedRoomNo,
                                x.BedNo,
                                x.ChargeType,
                                x.TendStatus
                            )
                        );
                    }
                }

                //病区信息
                wardPatiViewModel.setQueueDataList(wardPatiInfoModelList);
                nlog.Debug("病房列表--end");
            }
            catch (Exception ex)
            {
                // The exception is logged and rethrown, so ResponseWrite below runs only when
                // loading succeeds.
                nlog.Debug("错误提示:{0}", ex.Message);
                responseModel.Fourth = ex.Message;
                responseModel.First = false;
                throw ex;
            }

            ResponseWrite(wardPatiViewModel);
        }
        #endregion

        #region 推送医嘱呼叫信息--病区对讲
        public void WardAreaCall(HttpRequest request, HttpResponse response)
        {
            try
            {
                nlog.Debug("医护对讲");
                string WardNo = request.Params.Get("WardNo");
                nlog.Debug("WardNo:{0}", WardNo);
                string MsgType = request.Params.Get("MsgType");
                nlog.Debug("MsgType:{0}", MsgType);
                string DeviceNo = request.Params.Get("DeviceNo");
                nlog.Debug("DeviceNo:{0}", DeviceNo);
                string DeviceType = request.Params.Get("DeviceType");
                nlog.Debug("DeviceType:{0}", DeviceType);
                string CallTime = request.Params.Get("CallTime");
                nlog.Debug("CallTime:{0}", CallTime);
                string DeviceDes = request.Params.Get("DeviceDes");
                nlog.Debug("DeviceDes:{0}", DeviceDes);
                string NotifymsgType = request.Params.Get("NotifymsgType");
                nlog.Debug("NotifymsgType:{0}", NotifymsgType);
                string NotifymsgTypeDes = request.Params.Get("NotifymsgTypeDes");
                nlog.Debug("NotifymsgTypeDes:{0}", NotifymsgTypeDes);

                WIT120.HWG.Server.CallInterface.WebReference.MediaService OMss = new WIT120.HWG.Server.CallInterface.WebReference.MediaService();
                // The service URL is taken on each request from the ParamValue of the config row
                // with ParamCode 0100001.
                OMss.Url = OCfDal.oGetConfigByParamCode("0100001").ParamValue.ToString();
                // The SOAP security header must be filled in before any SendExchangeQueueType
                // call.
                OMss.SecurityHeaderValue = new WIT120.HWG.Server.CallInterface.WebReference.SecurityHeader();
                OMss.SecurityHeaderValue.UserID = "YOUR_USER_ID";
                OMss.SecurityHeaderValue.Password = "YOUR_PASSWORD";
                WardPati ward = new WardPati();
                ward.msgType = MsgType;
                ward.deviceNo = DeviceNo;
                ward.callTime = CallTime;
                ward.deviceDes = DeviceDes;
                ward.NotifymsgTypeDes = NotifymsgTypeDes;

                var serializer = new JavaScriptSerializer();
                // JavaScriptSerializer turns the WardPati into a JSON string. Every terminal
                // receives this same string.
                string strRoom = serializer.Serialize(ward);


                // Terminals are looked up with an empty first argument and the ward number as the
                // second.
                MTerminalList = OMtDal.GetMTerminalByDepID("", WardNo).ToList();
                nlog.Debug("strRoom:{0}", strRoom);
                nlog.Debug("MTerminalList:{0}", MTerminalList.Count);
                foreach (var item in MTerminalList)
                {
                    //给病区终端机发送信息
                    //OMss.SendExchangeQueueType方法调用webservice   返回ReturnModel消息类型      参数：医护呼叫页面的DeviceId（唯一标识符）、Type（类型：6表示病区）、IsCall（是否呼叫变量数据，1或0）、CallTimes（播放声音及气泡时间如5次）、
                    nlog.Debug("deviceid:{0}", item != null ? item.DeviceId : "NULL");
                    // Queue type 6 is the ward-area kind, and the next argument is fixed at 1.
                    // Both config values are read and parsed with int.Parse on each pass, so a
                    // non-numeric value throws, stops the loop and returns Result 1. Terminals
                    // already sent to are not undone.
                    WIT120.HWG.Server.CallInterface.WebReference.ResponseModel responseModel = OMss.SendExchangeQueueType(item.DeviceId, 6, 1, int.Parse(OCfDal.oGetConfigByParamCode("1500001").ParamValue.ToString()), int.Parse(OCfDal.oGetConfigByParamCode("1500002").ParamValue.ToString()), strRoom);

                    //记录医护对讲呼叫日志
                    nlog.Debug(string.Format("呼叫：DeviceId={0}, ClinicRoom={1}, IsCall={2}, CallTimes={3}, strRoom={4}", item.DeviceId, 6, int.Parse(OCfDal.oGetConfigByParamCode("1500001").ParamValue.ToString()), int.Parse(OCfDal.oGetConfigByParamCode("1500002").ParamValue.ToString()), strRoom));
                }
                //返回调用信息给呼叫页面
                nlog.Debug("{\"Result\": 0}");
                // Result 0 is written once after the loop, even when the ward has no terminals.
                response.Write("{\"Result\": 0}");

            }
            catch (Exception ex)
            {
                nlog.Debug(String.Format("{{\"Result\": 1, \"Message\": {0} }}", ex.Message + "; " + (ex.InnerException != null ? ex.InnerException.Message : "")));
                // Serializing the message turns it into a quoted, escaped JSON string, while the
                // doubled braces produce literal braces. With the message "timeout" and no inner
                // exception, the output is {"Result": 1, "Message": "timeout; " }.
                response.Write(String.Format("{{\"Result\": 1, \"Message\": {0} }}", new JavaScriptSerializer().Serialize(ex.Message + "; " + (ex.InnerException != null ? ex.InnerException.Message : ""))));
            }
        }
        #endregion

        /// <summary>
        /// Strips tags unless keepTag is set, then replaces the literal markers {0} to {5} one
        /// after another; it does not use string.Format, so other braces are left alone. For
        /// example, "请&lt;b&gt;{0}&lt;/b&gt;号到{2}" with printNum "12", roomName "3诊室" and keepTag
        /// false becomes "请12号到3诊室". Because the replacements run in order, a marker such as {2}
        /// inside patiName is replaced again later.
        /// </summary>
        public static string InitCallWord(string word, string RscType, string printNum, string patiName, string roomName, string docName, string action, bool keepTag)
        {

            if (!keepTag)
            {
                // The non-greedy pattern removes each tag separately. Without
                // RegexOptions.Singleline, the dot does not match a newline, so a tag that spans
                // lines stays.
                word = Regex.Replace(word, @"<.*?>", "");
            }

            word = word.Replace("{0}", printNum);
            word = word.Replace("{1}", patiName);
            word = word.Replace("{2}", roomName);
            // {3} becomes the doctor's name followed by "医生处" ("at doctor's").
            word = word.Replace("{3}", docName + "医生处");
            word = word.Replace("{4}", action);
            word = word.Replace("{5}", RscType);
            return word;
        }
    }
}
