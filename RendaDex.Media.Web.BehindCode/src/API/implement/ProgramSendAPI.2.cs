/*
 * Pushes text from a "programsend" request to an LED device. Process reads the command parameter
 * and dispatches to programsend. programsend deserializes the JSON in programSendData, looks up
 * the LED by device id, and, in display mode 1, either sends one XML text element at once or hands
 * the data to a background thread running sendMuti. Both paths end in SendToLED and write their
 * outcome into the shared fields rm and errorMessage. Only one background thread is kept: a later
 * multi-row request aborts the earlier one before starting its own.
 */
using System;
using System.Linq;

namespace RendaDex.Media.Web.BehindCode.API.implement
{  
    /// <summary>

    /// ProgramSendAPI 的摘要说明。

    /// </summary>

    public class ProgramSendAPI : BaseAPI, IAPI
    {

        /// <summary>
        /// Holds the outcome of the latest send. First is the SendToLED status string, or false
        /// when no data came, and Second is the error message.
        /// </summary>
        private Model.Web.ResponseModel rm = new Model.Web.ResponseModel();
        
        /// <summary>
        /// Filled by ref from SendToLED, and shared by the request path and the background thread.
        /// </summary>
        private string errorMessage = null;

        #region IAPI 成员

        public string ID
        {
            get { return "programsend"; }
        }

        /// <summary>
        /// Holds the background sender for multi-row data, so a later request can abort it before
        /// starting a new one.
        /// </summary>
        private System.Threading.Thread threadDraw = null;

        public void Process()
        {
            System.Web.HttpRequest request = System.Web.HttpContext.Current.Request;

            System.Web.HttpResponse response = System.Web.HttpContext.Current.Response;

            // Lower-cased so that "ProgramSend" and "programsend" both match; any other command
            // does nothing.
            string command = request.Params.Get("command").ToLower();

            switch (command)
            {

                case "programsend": programsend(request, response); break;               

            }
        }

        private void programsend(System.Web.HttpRequest request, System.Web.HttpResponse response)
        {

            var programSendDataStr = request.Params.Get("programSendData");
            if (!string.IsNullOrEmpty(programSendDataStr))
            {
                var programSendData = Serialization.JsonHelper.DeserializeObject<Model.API.ProgramSendAPIModel>(programSendDataStr);
                var ledService = Responders.ServiceManager.GetByType(typeof(Service.LEDService)) as Service.LEDService;
                var led = ledService.FindByDeviceId(programSendData.DeviceId);
                // Only display mode 1 sends anything; other modes leave rm as it was.
                if (programSendData.DisplayMode == 1)
                {
                    if (programSendData.DisplayRow <= 1)
                    {
                        // Builds a 32x16 container at zoom 3 holding one text element, with new
                        // GUIDs as ids. The content is escaped so that quotes, ampersands and
                        // angle brackets stay inside the attribute.
                        var xmlData = @"<element id=""" + Guid.NewGuid().ToString() + @""" type=""container"" layout=""absolute"" width=""32"" height=""16"" zoomRate=""3""><element id=""" + Guid.NewGuid().ToString() + @""" type=""singletext"" left=""12"" top=""5"" width=""10"" height=""5"" len=""3600"" layout=""absolute"" bold=""false"" italic=""false"" underline=""false"" strikeout=""false"" fontSize=""12"" fontName=""宋体"" content=""" + System.Security.SecurityElement.Escape(programSendData.Datas) + @""" movedirection=""showDirect"" speed=""0"" />" + @"</element>";
                        var status = SendToLED(led, xmlData, ref errorMessage);
                        rm.First = status;
                        rm.Second = errorMessage;
                    }
                    else
                    {
                        if (threadDraw != null)
                        {
                            try
                            {
                                // Any error raised by Abort is swallowed, so the new thread below
                                // still starts.
                                threadDraw.Abort();
                                threadDraw = null;
                            }
                            catch
                            {

                            }
                        }
                        threadDraw = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(sendMuti));
                        // A background thread does not keep the process alive at shutdown.
                        threadDraw.IsBackground = true;
                        threadDraw.Start(programSendData);
                    }
                }
                
            }
            else
            {
                // Missing or empty data is reported as false with no message.
                rm.First = false;
            }
        }

        /// <summary>
        /// Runs on threadDraw and gets the model through the object argument passed to Start.
        /// </summary>
        private void sendMuti(object obj)
        {
            var programSendData = obj as Model.API.ProgramSendAPIModel;
            var ledService = Responders.ServiceManager.GetByType(typeof(Service.LEDService)) as Service.LEDService;
            var led = ledService.FindByDeviceId(programSendData.DeviceId);
            var dataStr = programSendData.Datas;
            var rows = programSendData.DisplayRow;
            var datas = dataStr.Split(',');
           
            for (int i = 0; i < datas.Length; i++)
            {
                string data = "";
                // Example: with DisplayRow 2 and Datas "a,b,c,d,e", items 0 to 2 each send the
                // full escaped Datas string, and items 3 and 4 each only pause.
                if (i <= rows)
                {
                    data+=datas[i].ToString()+@"&lt;/br&gt;";
                    var xmlData = @"<element id=""" + Guid.NewGuid().ToString() + @""" type=""container"" layout=""absolute"" width=""32"" height=""16"" zoomRate=""3""><element id=""" + Guid.NewGuid().ToString() + @""" type=""singletext"" left=""12"" top=""5"" width=""10"" height=""5"" len=""3600"" layout=""absolute"" bold=""false"" italic=""false"" underline=""false"" strikeout=""false"" fontSize=""12"" fontName=""宋体"" content=""" + System.Security.SecurityElement.Escape(programSendData.Datas) + @""" movedirection=""showDirect"" speed=""0"" />" + @"</element>";
                    var status = SendToLED(led, xmlData, ref errorMessage);
                    rm.First = status;
                    rm.Second = errorMessage;
                }
                else
                {
                    // An interval of 0 falls back to a 3000 ms pause; any other value is used as
                    // milliseconds.
                    if (programSendData.DisplayInteval == 0)
                    {
                        System.Threading.Thread.Sleep(3000);
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(programSendData.DisplayInteval);
                    }

                }
            }
        }

        #endregion

        private string SendToLED(Model.DB.LEDModel led, string xmlData, ref string errorMessage)
        {
            // The online check applies only to devices whose communicatemode attribute is
            // "channeling"; other devices are sent to directly.
            var isChannelingCommunicateMode = led.GetAttributeValueByName("communicatemode") == "channeling";
            var isOnline = Utility.MediaServerTool.GetOnlineLED().Contains(led.DeviceId);
            if (isChannelingCommunicateMode && !isOnline)
            {
                errorMessage = "终端离线";
                return "offline";
            }
            // Maps the LEDTransit result to "success" or "failed", so callers see one of three
            // statuses, the third being "offline".
            var success = Utility.MediaServerTool.LEDTransit((int)Model.API.EnumAPIType.universal, led, xmlData, ref errorMessage);
            if (success)
                return "success";
            else
                return "failed";
        }

    }
}
