/*
 * Manages device-to-device calls through their lifecycle. Process trims and lowercases the action
 * and routes it to a handler. Each handler reads a call serial number and device ID, or a JSON
 * call model, and works with the call registry in RTCManager and the RTCService found through
 * ServiceManager. It pushes notices to devices through MediaServerTool and writes a ResultModel.
 * Starting, delaying, keeping and transferring a call push the serialized call model to the target
 * devices. Answering, cancelling, refusing and timing out push the call's serial number prefixed
 * with "!" and then remove the call. Every handler logs exceptions and reports them as Flag false
 * instead of rethrowing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Serialization;
using RendaDex.Media.Constant;
using RendaDex.Media.Service;
using RendaDex.Media.Web.BehindCode.Utility;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    public class RTCResponder : BaseResponder, IResponder
    {
        public string ID
        {
            get
            {
                return "RTCResponder";
            }
        }
        #region IResponder 成员

        public void Process()
        {
          
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;

            string action = request.Params.Get("action");
            // Trimming and lowercasing let "StartCall " and "startcall" reach the same handler. A
            // null action matches no case, and an unknown action has no default branch, so nothing
            // is written to the response.
            if (action != null)
            {
                action = action.Trim().ToLower();
            }
            switch (action)
            {
                case "startcall":
                    StartCall(request, response);
                    break;
                case "delayedcall":
                    DelayedCall(request, response);
                    break;
               //叫号器呼叫
                 case "answercall":
                    AnswerCall(request, response);
                    break;
                 case "cancelcall":
                     CancelCall(request, response);
                    break;
                 case "timeoutcall":
                     TimeoutCall(request, response);
                    break;
                 case "refusecall":
                        RefuseCall(request, response);
                    break;
                 case "endcall":
                        EndCall(request, response);
                    break;
                 case "transfercall":
                        TransferCall(request, response);
                        break;
                 case "keepcall":
                        KeepCall(request, response);
                        break;
                 case "receivecall":
                        ReceiveCall(request, response);
                        break;
                 case "islivecall":
                        isLiveCall(request, response);
                        break;
                    //异常通话挂断
                 case "exceptioncall":
                        ExceptionCall(request, response);
                        break;
            }
        }
   
        //超时挂掉
        private void TimeoutCall(HttpRequest request, HttpResponse response)
        {
            ResponseModel result = new ResponseModel() ;
            ResultModel rs = new ResultModel();

            try
            {
                string serialNo = request.Params["serialNo"];
                string deviceId = request.Params["DeviceId"];
                

                // The call is looked up before the service is fetched. A serial number that is no
                // longer registered still returns Flag true, so a timeout for a call that has
                // already ended reports success.
                RtcCallModel rtcCallModel = RTCManager.GetRtcCall(serialNo, true);
                RTCService rtcService = ServiceManager.GetByType(typeof(RTCService)) as RTCService;
                if (rtcCallModel != null)
                {
                    rs.Flag = true;
                    rs.Text = "取消超时通话成功...";
                    // The service chooses which devices get the cancel notice from the action name
                    // "TimeoutCall", the reporting device and the call. A notice is pushed only
                    // when that list is non-empty. The call is removed either way, and the push
                    // result is not checked.
                    List<string> cancelDevices = rtcService.GetCancelDevicesByDealCall("TimeoutCall", deviceId, rtcCallModel);
                     if (cancelDevices != null && cancelDevices.Count > 0)
                         {
                             AsynchronizeRtc(cancelDevices, "!" + rtcCallModel.SerialNo);
                         }
                     rtcService.RemoveCall(rtcCallModel);
                }
                else
                {
                    rs.Flag = true;
                    rs.Text = "取消通话成功4...";
                }
            }
            catch (Exception e)
            {
                nlog.Error(e);
                rs.Text = e.Message;
                rs.Flag = false;
            }

            ResponseWrite(rs);
        }

        //异常挂断
        private void ExceptionCall(HttpRequest request, HttpResponse response)
        {
            ResponseModel result = new ResponseModel();
            ResultModel rs = new ResultModel();

            try
            {
                string serialNo = request.Params["serialNo"];
                string deviceId = request.Params["DeviceId"];


                // Unlike the other hang-up handlers, a call that is not found gives Flag false.
                // For a registered call, the service receives the reporting device and the
                // registry's serial number and does all follow-up work itself.
                RtcCallModel rtcCallModel = RTCManager.GetRtcCall(serialNo, true);
                RTCService rtcService = ServiceManager.GetByType(typeof(RTCService)) as RTCService;
                if (rtcCallModel != null)
                {
                    rs.Flag = true;
                    rs.Text = "";
                    rtcService.ExceptionCall(deviceId, rtcCallModel.SerialNo);
                }
                else
                {
                    rs.Flag = false;
                    rs.Text = "";
                }
            }
            catch (Exception e)
            {
                nlog.Error(e);
                rs.Text = e.Message;
                rs.Flag = false;
            }

            ResponseWrite(rs);
        }


        //未接听挂断
        private void EndCall(HttpRequest request, HttpResponse response)
        {
            ResponseModel result = new ResponseModel();
            ResultModel rs = new ResultModel();

            try
            {
                string serialNo = request.Params["serialNo"];
                string deviceId = request.Params["DeviceId"];


                RtcCallModel rtcCallModel = RTCManager.GetRtcCall(serialNo, true);
                RTCService rtcService = ServiceManager.GetByType(typeof(RTCService)) as RTCService;
                // Both branches return the same success flag and text, so the caller cannot tell
                // whether the call was still registered. Only a registered call is passed to the
                // service's EndCall.
                if (rtcCallModel != null)
                {
                    rs.Flag = true;
                    rs.Text = "结束通话成功...";
                    rtcService.EndCall(deviceId,serialNo);
                }
                else
                {
                    rs.Flag = true;
                    rs.Text = "结束通话成功...";
                }
            }
            catch (Exception e)
            {
                nlog.Error(e);
                rs.Text = e.Message;
                rs.Flag = false;
            }

            ResponseWrite(rs);
        }

        //拒绝挂断
        private void RefuseCall(HttpRequest request, HttpResponse response)
        {
            ResponseModel result = new ResponseModel();
            ResultModel rs = new ResultModel();

            try
            {
                string serialNo = request.Params["serialNo"];
                string deviceId = request.Params["DeviceId"];
                
                RtcCallModel rtcCallModel = RTCManager.GetRtcCall(serialNo, true);
                RTCService rtcService = ServiceManager.GetByType(typeof(RTCService)) as RTCService;
                if (rtcCallModel != null)
                {
                    rs.Flag = true;
                    rs.Text = "取消通话成功1...";
                    // Refusal always notifies the calling device. FromDevice is appended to
                    // whatever list the service returns, and a null list is replaced with an empty
                    // one first. The push therefore always has at least one target, and the call
                    // is then removed.
                    List<string> cancelDevices = rtcService.GetCancelDevicesByDealCall("RefuseCall", deviceId, rtcCallModel);
                    if (cancelDevices == null )
                    {
                        cancelDevices = new List<string>();
                    }
                    		cancelDevices.Add(rtcCallModel.FromDevice);
                    AsynchronizeRtc(cancelDevices, "!" + rtcCallModel.SerialNo);
                    rtcService.RemoveCall(rtcCallModel);   
                
                }
                else
                {
                    rs.Flag = true;
                    rs.Text = "取消通话成功2...";
                }
            }
            catch (Exception e)
            {
                nlog.Error(e);
                rs.Text = e.Message;
                rs.Flag = false;
            }

            ResponseWrite(rs);
        }

        private void ReceiveCall(HttpRequest request, HttpResponse response)
        {
            ResponseModel result = new ResponseModel();
            ResultModel rs = new ResultModel();

            try
            {
                string serialNo = request.Params["serialNo"];
                string deviceId = request.Params["DeviceId"];      
                RTCService rtcService = ServiceManager.GetByType(typeof(RTCService)) as RTCService;
  
                // The service's boolean decides the result: true gives Flag true, false gives Flag
                // false. Nothing is pushed to other devices here.
                bool isLive=rtcService.ReceiveCall(deviceId, serialNo);
                if (isLive)
                {
                    rs.Flag = true;
                    rs.Text = "更新状态成功...";
                }
                else
                {
                    rs.Flag = false;
                    rs.Text = "通话不存在...";
                }
            }
            catch (Exception e)
            {
                nlog.Error(e);
                rs.Text = e.Message;
                rs.Flag = false;
            }

            ResponseWrite(rs);
        }

        private void isLiveCall(HttpRequest request, HttpResponse response)
        {
            ResponseModel result = new ResponseModel();
            ResultModel rs = new ResultModel();

            try
            {
                string serialNo = request.Params["serialNo"];
                string deviceId = request.Params["DeviceId"];      
                RTCService rtcService = ServiceManager.GetByType(typeof(RTCService)) as RTCService;

                // The service's string goes back to the client unchanged in Text. Only the exact
                // value "-1" gives Flag false. Any other value, null included, gives Flag true.
                rs.Text = rtcService.IsLiveCall(deviceId, serialNo);
                if ("-1".Equals(rs.Text))
                {
                    rs.Flag = false;
                }else
                {
                    rs.Flag = true;
                }
            }
            catch (Exception e)
            {
                nlog.Error(e);
                rs.Text = e.Message;
                rs.Flag = false;
            }

            ResponseWrite(rs);
        }
          
                private void StartCall(HttpRequest request, HttpResponse response)
        {
            ResponseModel result = new ResponseModel();
            ResultModel rs = new ResultModel();

            try
            {

                // The call model arrives as JSON in the rtcCallModel parameter, and CallTime is
                // overwritten with the server's clock. The call is registered before any targets
                // are resolved, so it stays registered even when no callee is found and the
                // handler reports failure.
                RtcCallModel rtcCallModel = JsonHelper.DeserializeObject <RtcCallModel>(request.Params["rtcCallModel"]);
                rtcCallModel.CallTime = DateTime.Now;
              
                RTCManager.AddRtcCall(rtcCallModel);

                RTCService rtcService = ServiceManager.GetByType(typeof(RTCService)) as RTCService;

                List<string> deviceIdSet = null;
                // CallType 0 lets the service choose the target devices. CallType 1 with a
                // non-empty ToDevice targets only that device. Any other CallType, or CallType 1
                // with an empty ToDevice, leaves the set null and ends in the no-callee response.
                if (rtcCallModel.CallType == 0)
                {
                    deviceIdSet = rtcService.GetDevicesToCall(rtcCallModel);
                     
                }
                else if (rtcCallModel.CallType == 1 && !string.IsNullOrEmpty(rtcCallModel.ToDevice))
                {

                    deviceIdSet = new List<string>();
                    deviceIdSet.Add(rtcCallModel.ToDevice);
                }
                if (deviceIdSet != null)
                {
                    // The calling device is removed from its own target list. For example, targets
                    // A, B and C with FromDevice B become A and C. If B was the only target, the
                    // set becomes empty and the no-callee branch runs.
                    if (deviceIdSet.Contains(rtcCallModel.FromDevice))
                    {
                        deviceIdSet.Remove(rtcCallModel.FromDevice);
                    }
                }

                if (deviceIdSet != null && deviceIdSet.Count > 0)
                {
                    // The service records the call against the targets before the notice is
                    // pushed. If the push fails, the response carries Flag false but the service
                    // record and the registry entry remain.
                    rtcService.StartCall(deviceIdSet, rtcCallModel);
                      // The full call model is pushed as JSON in the same date format that
                      // AnswerCall and KeepCall use. The two if blocks below are exclusive and
                      // together always set Flag and Text.
                      bool flag= AsynchronizeRtc(deviceIdSet,  JsonHelper.SerializeObjectIosDateTime(rtcCallModel));
                      if (flag)
                      {
                          rs.Flag = true;
                          rs.Text = "正在呼叫中...";
                      }
                      if (!flag)
                      {
                          rs.Flag = false;
                          rs.Text = "呼叫失败...";
                      }

                }
                else
                {
                    rs.Flag = false;
                    rs.Text = "未发现被呼主机...";
                }
            }
            catch (Exception e)
            {
                nlog.Error(e);
                rs.Text = e.Message;
                rs.Flag = false;
            }

            ResponseWrite(rs);
        }

        /// <summary>
        /// Follows the same steps as StartCall: it overwrites CallTime, registers the call, selects
        /// targets by CallType, drops the caller, records the call in the service and pushes the
        /// serialized model. Both actions therefore produce the same responses.
        /// </summary>
        private void DelayedCall(HttpRequest request, HttpResponse response)
        {
            ResponseModel result = new ResponseModel();
            ResultModel rs = new ResultModel();

            try
            {

                RtcCallModel rtcCallModel = JsonHelper.DeserializeObject<RtcCallModel>(request.Params["rtcCallModel"]);
                rtcCallModel.CallTime = DateTime.Now;

                RTCManager.AddRtcCall(rtcCallModel);

                RTCService rtcService = ServiceManager.GetByType(typeof(RTCService)) as RTCService;

                List<string> deviceIdSet = null;
                if (rtcCallModel.CallType == 0)
                {
                    deviceIdSet = rtcService.GetDevicesToCall(rtcCallModel);

                }
                else if (rtcCallModel.CallType == 1 && !string.IsNullOrEmpty(rtcCallModel.ToDevice))
                {

                    deviceIdSet = new List<string>();
                    deviceIdSet.Add(rtcCallModel.ToDevice);
                }
                if (deviceIdSet != null)
                {
                    if (deviceIdSet.Contains(rtcCallModel.FromDevice))
                    {
                        deviceIdSet.Remove(rtcCallModel.FromDevice);
                    }
                }

                if (deviceIdSet != null && deviceIdSet.Count > 0)
                {
                    rtcService.StartCall(deviceIdSet, rtcCallModel);
                    bool flag = AsynchronizeRtc(deviceIdSet, JsonHelper.SerializeObjectIosDateTime(rtcCallModel));
                    if (flag)
                    {
                        rs.Flag = true;
                        rs.Text = "正在呼叫中...";
                    }
                    if (!flag)
                    {
                        rs.Flag = false;
                        rs.Text = "呼叫失败...";
                    }

                }
                else
                {
                    rs.Flag = false;
                    rs.Text = "未发现被呼主机...";
                }
            }
            catch (Exception e)
            {
                nlog.Error(e);
                rs.Text = e.Message;
                rs.Flag = false;
            }

            ResponseWrite(rs);
        }
        private void KeepCall(HttpRequest request, HttpResponse response)
        {
            ResponseModel result = new ResponseModel();
            ResultModel rs = new ResultModel();

            try
            {
                string serialNo= request.Params["serialNo"];
                  string deviceId = request.Params["DeviceId"];

                RTCService rtcService = ServiceManager.GetByType(typeof(RTCService)) as RTCService;
                // Success is set before the service call. If KeepRtcCall returns null or an empty
                // list, that success text is written and nothing is pushed.
                rs.Flag = true;
                rs.Text = "正在建立通话...";
                List<string> deviceIdSet = rtcService.KeepRtcCall(serialNo);
                if (deviceIdSet != null && deviceIdSet.Count > 0)
                {
                	
                	// The registry lookup passes false, while the handlers that end a call pass
                	// true. The stored model is pushed again to the devices returned by
                	// KeepRtcCall.
                	RtcCallModel rtcCallModel=RTCManager.GetRtcCall(serialNo,false);
                	if(rtcCallModel!=null)
                	{
                
                    bool flag= AsynchronizeRtc(deviceIdSet,  JsonHelper.SerializeObjectIosDateTime(rtcCallModel));
                      if (flag)
                      {
                          rs.Flag = true;
                          rs.Text = "正在呼叫中...";
                      }
                      if (!flag)
                      {
                          rs.Flag = false;
                          rs.Text = "呼叫失败...";
                      }
                	}else{
                	                    // A missing call still reports Flag true in this handler,
                	                    // while AnswerCall and ReceiveCall report Flag false for
                	                    // the same case.
                	                    rs.Flag = true;
                    rs.Text = "通话不存在...";
                	}
	
                }
            }
            catch (Exception e)
            {
                nlog.Error(e);
                rs.Text = e.Message;
                rs.Flag = false;
            }

            ResponseWrite(rs);
        }
        
        /// <summary>
        /// Thin wrapper that returns MediaServerTool's result unchanged. Only the start, delay,
        /// keep and transfer paths read the flag, and the cancel paths ignore it.
        /// </summary>
        private bool AsynchronizeRtc(List<string> deviceIdSet, string content)
        {
            bool flag = MediaServerTool.AsynchronizeRtc(deviceIdSet, content);
            return flag;
        }
        private void AnswerCall(HttpRequest request, HttpResponse response)
        {
            ResponseModel result = new ResponseModel();
            ResultModel rs = new ResultModel();

            try
            {
                string serialNo = request.Params["serialNo"];
                string deviceId = request.Params["DeviceId"];
                RtcCallModel rtcCallModel = RTCManager.GetRtcCall(serialNo, true);


                RTCService rtcService = ServiceManager.GetByType(typeof(RTCService)) as RTCService;
                if (rtcCallModel != null)
                {
                    // The answering device gets the whole serialized call model in Obj. The
                    // service then picks which other devices receive the "!" cancel notice for the
                    // answered call, and the call is removed from the service afterwards.
                    rs.Obj = JsonHelper.SerializeObjectIosDateTime(rtcCallModel);
                    rs.Flag = true;
                    rs.Text = "正在建立通话...";
                    List<string> cancelDevices = rtcService.GetCancelDevicesByDealCall("AnswerCall", deviceId, rtcCallModel);
                    if (cancelDevices != null && cancelDevices.Count > 0)
                    {
                        AsynchronizeRtc(cancelDevices, "!" + rtcCallModel.SerialNo);
                           
                    }
                    rtcService.RemoveCall(rtcCallModel);

                }
                else
                {
                    rs.Flag = false;
                    rs.Text = "通话不存在...";
                }
            }
            catch (Exception e)
            {
                nlog.Error(e);
                rs.Text = e.Message;
                rs.Flag = false;
            }

            ResponseWrite(rs);
        }
        
        
     

        private void CancelCall(HttpRequest request, HttpResponse response)
        {
            ResponseModel result = new ResponseModel();
            ResultModel rs = new ResultModel();

            try
            {
                string serialNo = request.Params["serialNo"];
                string deviceId = request.Params["DeviceId"];
                // Follows the same pattern as TimeoutCall, with the action name "CancelCall"
                // passed to the service. A serial number that is not found is also reported as a
                // success.
                RtcCallModel rtcCallModel = RTCManager.GetRtcCall(serialNo,true);
                RTCService rtcService = ServiceManager.GetByType(typeof(RTCService)) as RTCService;
                if (rtcCallModel != null)
                {
                    rs.Flag = true;
               rs.Text = "取消通话成功3...";
                    List<string> cancelDevices = rtcService.GetCancelDevicesByDealCall("CancelCall", deviceId, rtcCallModel);
                    if (cancelDevices != null && cancelDevices.Count > 0)
                    {
                        AsynchronizeRtc(cancelDevices, "!" + rtcCallModel.SerialNo);
                    }
                    rtcService.RemoveCall(rtcCallModel);

                }
                else
                {
                    rs.Flag = true;
                    rs.Text = "取消通话成功4...";
                }
            }
            catch (Exception e)
            {
                nlog.Error(e);
                rs.Text = e.Message;
                rs.Flag = false;

            }

            ResponseWrite(rs);
        }


        private void TransferCall(HttpRequest request, HttpResponse response)
        {
            ResponseModel result = new ResponseModel();
            ResultModel rs = new ResultModel();

            try
            {
                string serialNo = request.Params["serialNo"];
                string deviceId = request.Params["DeviceId"];
                // The parameter name is read exactly as spelled. When it is blank or whitespace,
                // the service chooses transfer targets from the reporting device and the call's
                // serial number. Otherwise that single device becomes the only target.
                string tranferDeviceId = request.Params["tranferDeviceId"];
            
                RtcCallModel rtcCallModel = RTCManager.GetRtcCall(serialNo,false);
                RTCService rtcService = ServiceManager.GetByType(typeof(RTCService)) as RTCService;

                List<string> deviceIdSet = null;
                if (string.IsNullOrWhiteSpace(tranferDeviceId))
                {
                    deviceIdSet = rtcService.GetDevicesToTransfer(deviceId, rtcCallModel.SerialNo);

                }else{
                 	deviceIdSet = new List<string>();
                    deviceIdSet.Add(tranferDeviceId);
                }
                if (deviceIdSet != null)
                {
                    // The original calling device is dropped from the transfer targets, just as
                    // the caller is dropped in StartCall.
                    if (deviceIdSet.Contains(rtcCallModel.FromDevice))
                    {
                        deviceIdSet.Remove(rtcCallModel.FromDevice);
                    }
                }

                if (deviceIdSet != null && deviceIdSet.Count > 0)
                {
                    // The service records the transfer for the reporting device and the new
                    // targets before the push. The targets then receive the same serialized call
                    // model that a new call sends, so transferred and fresh calls reach devices in
                    // the same form.
                    rtcService.transferCall(deviceId, deviceIdSet, rtcCallModel);
                    bool flag = AsynchronizeRtc(deviceIdSet,  JsonHelper.SerializeObjectIosDateTime(rtcCallModel));
                    if (flag)
                    {
                        rs.Flag = true;
                        rs.Text = "正在转呼中...";
                    }
                    if (!flag)
                    {
                        rs.Flag = false;
                        rs.Text = "转呼失败...";
                    }
                }
                else
                {
                    rs.Flag = false;
                    rs.Text = "未发现被转呼主机...";
                }
           
         
            }
            catch (Exception e)
            {
                nlog.Error(e);
                rs.Text = e.Message;
                rs.Flag = false;
            }

            ResponseWrite(rs);
        }
        #endregion
     
    }
}
