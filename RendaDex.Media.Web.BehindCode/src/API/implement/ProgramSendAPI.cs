/*
 * Handles the "programsend" web command: it reads a JSON payload, looks up the target LED by
 * device id and pushes an XML text program to it. Process resets the shared response model,
 * dispatches on the lowercased command and always writes that model back as JSON. A single-row
 * request is sent synchronously and its outcome is copied into the response. A multi-row request
 * is handed to a background thread running sendMuti, which replaces any thread this instance
 * started earlier. SendToLED is the one place that talks to the device and turns the outcome into
 * a status word.
 */
using System;
using System.Linq;
using System.Web;
using RendaDex.Media.Service;
using RendaDex.Media.Web.BehindCode.Constant;
using RendaDex.Media.Web.BehindCode.Responders;
using RendaDex.Media.Web.BehindCode.Utility;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Serialization;
using System.Timers;
using RendaDex.Media.Model.API;

namespace RendaDex.Media.Web.BehindCode.API.implement
{
    public class ProgramSendAPI : BaseAPI, IAPI
    {
        /// <summary>
        /// Filled by SendToLED through ref and copied into rm.Second; Process clears it for each
        /// request so an earlier error is not reported again.
        /// </summary>
        private string errorMessage = null;
        /// <summary>
        /// Response written by Process after dispatch; it is replaced with a fresh instance at the
        /// start of every call, so an unknown command writes an empty model.
        /// </summary>
        private ResponseModel rm = new ResponseModel();
        /// <summary>
        /// At most one drawing thread is tracked per instance; a new multi-row request aborts the
        /// previous one before starting its own.
        /// </summary>
        private System.Threading.Thread threadDraw = null;
        #region IAPI 成员

        public string ID
        {
            get { return "programsend"; }
        }
               
        public void Process()
        {
            HttpRequest req = HttpContext.Current.Request;
            HttpResponse res = HttpContext.Current.Response;
            // Matching is case-insensitive because of ToLower; a request without a command
            // parameter makes ToLower throw on null before anything is written.
            string action = req.Params.Get("command").ToLower();
            rm = new ResponseModel();
            errorMessage = null;
            switch (action)
            {
                case "programsend":
                    programsend(req, res);
                    break; 
            }
            res.Write(JsonHelper.SerializeObject(rm));
        }

        private void programsend(HttpRequest request, HttpResponse response)
        {
            string programSendData = request.Params.Get("programSendData");
            if (!string.IsNullOrEmpty(programSendData))
            {
                ProgramSendAPIModel apiModel = JsonHelper.DeserializeObject<ProgramSendAPIModel>(programSendData);
                LEDService ledService = ServiceManager.GetByType(typeof(LEDService)) as LEDService;
                LEDModel ledModel = ledService.FindByDeviceId(apiModel.DeviceId);
                
                // Only DisplayMode 1 produces output; for any other mode rm stays empty and is
                // written back as such.
                if (apiModel.DisplayMode==1)//逐行显示
                {
                  
                   // A DisplayRow of 1 or less sends one program right away and reports its result
                   // in the response.
                   if (apiModel.DisplayRow <= 1)
                        {
                            // The program is one 32x16 absolute container holding a single static
                            // text element; SecurityElement.Escape turns &, <, >, quotes and
                            // apostrophes into entities so the data stays valid inside the content
                            // attribute.
                            string xmlProgram = "<element id=\"" + Guid.NewGuid() + "\" type=\"container\" layout=\"absolute\" width=\"32\" height=\"16\" zoomRate=\"3\">" +
                                             "<element id=\"" + Guid.NewGuid() + "\" type=\"singletext\" left=\"12\" top=\"5\" width=\"10\" height=\"5\" len=\"3600\" layout=\"absolute\" bold=\"false\" italic=\"false\" underline=\"false\" strikeout=\"false\" fontSize=\"12\" fontName=\"宋体\" content=\"" + System.Security.SecurityElement.Escape(apiModel.Datas) + "\"" +
                                              " movedirection=\"showDirect\" speed=\"0\" />" +
                                              "</element>";
                            string isSuccess=SendToLED(ledModel, xmlProgram, ref errorMessage);
                            // First carries the status word from SendToLED ("success", "failed" or
                            // "offline"), and Second the message it set, if any.
                            this.rm .First=isSuccess;
                            this.rm.Second = errorMessage;
                        }
                        else
                        {
                            // Abort exceptions are swallowed so that a thread which has already
                            // ended does not stop the new one from starting.
                            if (threadDraw != null)
                            {
                                try
                                {
                                    threadDraw.Abort();
                                    threadDraw = null;
                                }
                                catch { }
                            }
                            threadDraw = new System.Threading.Thread(sendMuti );
                            // A background thread does not keep the process alive when the
                            // application shuts down.
                            threadDraw.IsBackground = true;
                            threadDraw.Start(apiModel);
                            // Reported as soon as the thread starts; the sends happen afterwards
                            // and their results are never returned to the caller.
                            rm.First = "success";
                           
                        }

                    }
                else  //逐袋显示
                {

                }
                  
              
            }
            else
            {
                // No programSendData at all: First is false and nothing is sent.
                rm.First = false;
            }
        }



        /// <summary>
        /// Runs on threadDraw with the deserialized model as its start argument and resolves the
        /// LED again on that thread.
        /// </summary>
        private void sendMuti(object obj)
        {
            ProgramSendAPIModel apiModel = obj as ProgramSendAPIModel;
            LEDService ledService = ServiceManager.GetByType(typeof(LEDService)) as LEDService;
            LEDModel ledModel = ledService.FindByDeviceId(apiModel.DeviceId);
            // Items are comma separated; for example "a,b,c,d" gives four entries.
            string[] strArr = apiModel.Datas.Split(',');
          
            for (int i = 0; i < strArr.Length; i++)
            {
                string displayStr = "";

                // Indexes 0 through DisplayRow inclusive each send a program, and later indexes
                // only pause. With four items and DisplayRow 2, indexes 0, 1 and 2 send and index
                // 3 sleeps.
                if (i <= apiModel.DisplayRow)
                {
                    displayStr += strArr[i].ToString() + "&lt;/br&gt;";

                    string xmlProgram = "<element id=\"" + Guid.NewGuid() + "\" type=\"container\" layout=\"absolute\" width=\"32\" height=\"16\" zoomRate=\"3\">" +
                                     "<element id=\"" + Guid.NewGuid() + "\" type=\"singletext\" left=\"12\" top=\"5\" width=\"10\" height=\"5\" len=\"3600\" layout=\"absolute\" bold=\"false\" italic=\"false\" underline=\"false\" strikeout=\"false\" fontSize=\"12\" fontName=\"宋体\" content=\"" + System.Security.SecurityElement.Escape(apiModel.Datas) + "\"" +
                                      " movedirection=\"showDirect\" speed=\"0\" />" +
                                      "</element>";
                    string error = null;
                    // The send result and error message are discarded on this thread.
                    SendToLED(ledModel, xmlProgram, ref error);
                }
                else
                {
                    // DisplayInteval is passed to Thread.Sleep as milliseconds; 0 falls back to
                    // 3000 ms.
                    if (apiModel.DisplayInteval == 0)
                    {
                        System.Threading.Thread.Sleep(3000);
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(apiModel.DisplayInteval);
                    }

                }
               

            }
        }
      
        /// <summary>
        /// 往单个LED发送数据
        /// </summary>
        /// <param name="led">LED对象</param>
        /// <param name="xmlData">要发送的节目XML</param>
        private string SendToLED(LEDModel led, string xmlData, ref string errorMessage)
        {
            // Only an LED whose communicatemode attribute equals channeling is checked against the
            // online list; other LEDs are sent to without that check.
            bool isGPRS = led.GetAttributeValueByName("communicatemode") == "channeling";
            bool isOnline = MediaServerTool.GetOnlineLED().Contains(led.DeviceId);
            if (isGPRS && !isOnline)
            {
                errorMessage = "终端离线";
                return "offline";
            }
            // Transit type 2002 carries the XML; LEDTransit fills errorMessage through ref, and
            // its bool becomes "success" or "failed".
            bool result = MediaServerTool.LEDTransit(2002, led, xmlData, ref errorMessage);
            if (result)
                return "success";
            else
                return "failed";
        }

        #endregion
    }
}
