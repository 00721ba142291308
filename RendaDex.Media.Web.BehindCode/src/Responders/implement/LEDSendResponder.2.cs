/*
 * Handles the LED program-send requests that the web front end routes here, and drives what
 * happens once an entry is checked. Process reads the "action" parameter and dispatches to one
 * handler, which creates, checks, dismisses, deletes, lists or exports send records through
 * LEDSendService and answers with a ResponseModel. Checked entries reach the screens in two ways:
 * CheckSingle and SendSingle push one program right away, choosing the LEDEngine client or
 * MediaServerTool by the device's "model" attribute, while Check and SendMulti ask each device to
 * resync asynchronously. SetLedSendError runs after the send handlers and turns a failed or
 * non-success result into an error record.
 */
using LEDEngineAPI;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using RendaDex.Media.Web.BehindCode.Utility;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Serialization;
using RendaDex.Media.Service;
using RendaDex.Media.Constant;
using RendaDex.Media.Model;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Model.File;
using System.Xml;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    /// <summary>
    /// ResponseModel is used as a four-slot result throughout: First holds the success flag, Second
    /// the payload, Third the send state, and Fourth the error message.
    /// </summary>
    public class LEDSendResponder : BaseResponder, IResponder
    {
        /// <summary>
        /// Shared by every request, because the field is static; it is created on first use by the
        /// property below.
        /// </summary>
        private static LEDEngineWCF engine;
        public static LEDEngineWCF LEDEngineWCF
        {
            get
            {
                // The engine is built once from WebConfiguration.LEDEngineAddress and then reused;
                // changing that setting has no effect on an engine that already exists.
                if (engine == null)
                    engine = new LEDEngineWCF(WebConfiguration.LEDEngineAddress);
                return engine;
            }
        }

        public string ID { get { return "ledProgramSend"; } }
        /// <summary>
        /// Writes nothing when the action is missing or unknown, because the default branch does
        /// nothing and no handler calls ResponseWrite.
        /// </summary>
        public void Process()
        {
            HttpRequest request = System.Web.HttpContext.Current.Request;
            HttpResponse response = System.Web.HttpContext.Current.Response;
            string action = request.Params.Get("action");
            // Trimming and lowercasing make the match case-insensitive: for example " SendMulti"
            // and "sendmulti" both select SendMulti.
            if (action != null)
                action = action.Trim().ToLower();
            switch (action)
            {
                case "sendmulti": SendMulti(request, response); break;
                case "sendsingle": SendSingle(request, response); break;
                case "read": Read(request, response); break;
                case "check": Check(request, response); break;
                case "checksingle": CheckSingle(request, response); break;
                case "dismiss": Dismiss(request, response); break;
                case "destroy": Destroy(request, response); break;
                case "findbyids": FindByIds(request, response); break;
                case "export": Export(request, response); break;
                default: break;
            }
        }
        /// <summary>
        /// Checks one stored send entry and then pushes its program to the screen at once, so
        /// checking and sending happen in one request.
        /// </summary>
        private void CheckSingle(HttpRequest request, HttpResponse response)
        {
            string data = request.Params.Get("data");
            ResponseModel rm = new ResponseModel();
            try
            {
                LEDSendModel model = JsonHelper.DeserializeObject<LEDSendModel>(data);
                UserModel user = System.Web.HttpContext.Current.Session["USER"] as UserModel;
                LEDSendService service = ServiceManager.GetByType(typeof(LEDSendService)) as LEDSendService;
                // Only the single id taken from the posted model is marked, and the current
                // session user is recorded as the checker.
                bool state = service.CheckByIds(new List<string>() { model.Id }, user.Id, DateTime.Now);
                rm.First = state;
                // Nothing is sent when the check fails; Third then stays null, so SetLedSendError
                // writes no send error for this request.
                if (state)
                {
                    service.AddActionLog(new ActionLogModel() { Actions = string.Format("{0}:\"{1}\"", Translate("Check"), model.ToString()), Ip = ClientTool.GetIpAddress(), Time = DateTime.Now, Type = "sendLog", Account = user.Id, UserName = user.Name });
                    LEDService serv = ServiceManager.GetByType(typeof(LEDService)) as LEDService;
                    LEDModel led = serv.FindByDeviceId(model.DeviceId);
                    LEDProgramService ledProgramService = ServiceManager.GetByType(typeof(LEDProgramService)) as LEDProgramService;
                    string errorMessage = null;
                    string sendState = "";
                    // Devices whose "model" attribute equals "yangbang" go through the LEDEngine
                    // service; every other device goes through MediaServerTool.
                    if (led.GetAttributeValueByName("model").ToLower() == "yangbang".ToLower())
                    {
                          sendState = SendToLED_LEDEngine(led, ledProgramService.FindById(model.ProgramId), model.Data, ref errorMessage);
                    }
                    else
                    {
                         sendState = SendToLED(led, ledProgramService.FindById(model.ProgramId), model.Data, ref errorMessage);
                    }
                        // The send state is saved on the record as well as returned, so Third is
                        // one of "success", "failed" or "offline" from the two send methods.
                        rm.Fourth = errorMessage;
                        service.UpdateSendState(model.Id, sendState);
                        rm.Third = sendState;
                    
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a missing session user or a device that cannot be
                // found, turns into First = false with the exception text in Fourth.
                rm.First = false;
                rm.Fourth = ex.Message;
            }
            // Must run before ResponseWrite, because SetLedSendError can rewrite Third and Fourth
            // before they are returned.
            SetLedSendError(rm);
            ResponseWrite(rm, false);
        }
        /// <summary>
        /// Stores one new send entry; when autoCheck is set, it is checked by the same user and
        /// sent right away.
        /// </summary>
        private void SendSingle(HttpRequest request, HttpResponse response)
        {
            string data = request.Params.Get("data");
            bool autoCheck = false;
            // A missing or unparsable autoCheck leaves it false, so the entry is only stored and
            // waits for a separate check.
            bool.TryParse(request.Params.Get("autoCheck"), out autoCheck);
            ResponseModel rm = new ResponseModel();
            try
            {
                List<string> devIds = new List<string>();
                LEDSendModel ledSend = JsonHelper.DeserializeObject<LEDSendModel>(data);
                UserModel user = System.Web.HttpContext.Current.Session["USER"] as UserModel;
                string json = ledSend.Data;
                // The posted Data arrives as JSON and is stored as XML made by JsonToXml; an empty
                // Data value is stored unchanged.
                if (!string.IsNullOrEmpty(json))
                {
                    ledSend.Data = JsonToXml(json);
                }
                // New entries start as unsent and unchecked, with no checker or dismisser
                // recorded.
                ledSend.SendState = "unsent";
                ledSend.CheckState = "unchecked";
                ledSend.SendUserId = user.Id;
                ledSend.CheckUserId = string.Empty;
                ledSend.UncheckUserId = string.Empty;
                ledSend.SendTime = DateTime.Now;
                // The 1970-01-01 value marks check and uncheck times that have not happened yet.
                DateTime endTime = new DateTime(1970, 1, 1);
                ledSend.CheckTime = endTime;
                ledSend.UncheckTime = endTime;
                // Auto-checking gives the check the same user and timestamp as the send.
                if (autoCheck)
                {
                    ledSend.CheckState = "checked";
                    ledSend.CheckUserId = user.Id;
                    ledSend.CheckTime = ledSend.SendTime;
                }
                LEDSendService serv = ServiceManager.GetByType(typeof(LEDSendService)) as LEDSendService;
                bool b = serv.Add(ledSend);
                rm.First = b;
                // Presetting "unsent" keeps SetLedSendError from logging an error when the entry
                // is only stored and not pushed.
                rm.Third = "unsent";
                if (b)
                {
                    LEDService ledService = ServiceManager.GetByType(typeof(LEDService)) as LEDService;
                    LEDModel led = ledService.FindByDeviceId(ledSend.DeviceId);
                    serv.AddActionLog(new ActionLogModel() { Actions = Translate("Send") + " \"" + ledSend.Name + "\" " + Translate("to") + " \"" + led.Name + " \"", Ip = ClientTool.GetIpAddress(), Time = DateTime.Now, Type = "ledlog", Account = user.Id, UserName = user.Name });
                    // Sends the XML converted above, or the stored program's XML when the program
                    // id resolves, following the same model rule as CheckSingle.
                    if (autoCheck)
                    {
                        LEDProgramService ledProgramService = ServiceManager.GetByType(typeof(LEDProgramService)) as LEDProgramService;
                        string errorMessage = null;
                        string sendState = "";
                        if (led.GetAttributeValueByName("model").ToLower() == "yangbang".ToLower())
                        {
                            sendState = SendToLED_LEDEngine(led, ledProgramService.FindById(ledSend.ProgramId), ledSend.Data, ref errorMessage);
                        }
                        else
                        {
                            sendState = SendToLED(led, ledProgramService.FindById(ledSend.ProgramId), ledSend.Data, ref errorMessage);
                        }

                        rm.Fourth = errorMessage;
                        serv.UpdateSendState(ledSend.Id, sendState);
                        rm.Third = sendState;
                        // Putting the entry in Second lets SetLedSendError fill the LED and
                        // program names of any error record.
                        rm.Second = ledSend;
                    }
                }
            }
            catch (Exception ex)
            {
                rm.First = false;
                rm.Fourth = ex.Message;
            }
            // Runs on both success and failure; a failed Add or an exception is logged as a
            // terminal error record.
            SetLedSendError(rm);
            ResponseWrite(rm, false);
        }
        /// <summary>
        /// 填充LED发送错误
        /// </summary>
        /// <param name="rm"></param>
        private void SetLedSendError(ResponseModel rm)
        {
            // Casting First to bool requires every caller to set it first; all the send handlers
            // set it in both the try and the catch paths.
            if ((bool)rm.First)
            {
                // "success" and "unsent" are the two results that count as normal; any other
                // non-null state produces an error record.
                if (rm.Third != null && rm.Third.ToString() != "success" && rm.Third.ToString() != "unsent")
                {
                    LEDSendErrorService LedSendErrorService = ServiceManager.GetByType(typeof(LEDSendErrorService)) as LEDSendErrorService;
                    // Names stay empty when Second is not a single LEDSendModel, such as the list
                    // SendMulti stores or nothing at all from CheckSingle.
                    LEDSendModel sendModel = rm.Second as LEDSendModel;
                    LedSendErrorModel model = new LedSendErrorModel()
                    {
                        LedName = sendModel == null ? "" : sendModel.LedName,
                        ProgramName = sendModel == null ? "" : sendModel.Name,
                        CreatedTime = DateTime.Now
                    };
                    // The state string decides the error type: "offline" comes from SendToLED when
                    // a channeling device is not online, and "failed" comes from a send that
                    // returned false.
                    switch (rm.Third.ToString())
                    {
                        case "offline":
                            model.ErrorType = "终端离线";
                            break;
                        case "failed":
                            // This test looks at Third, which here is always "failed", so in
                            // practice the message check in the else branch decides the outcome.
                            if (rm.Third.ToString().Contains("读取电源状态完成，当前为电源开启状态"))
                            {
                                rm.Third = "success";
                                rm.Fourth = "";
                                model.ErrorContent = "";
                                model.ErrorType = "";
                            }
                            else
                            {
                                // A failed send with no message is recorded as the terminal
                                // dropping out partway through the send.
                                if (rm.Fourth == null)
                                {
                                    model.ErrorType = "终端掉线";
                                    model.ErrorContent = "节目发送过程中，终端掉线";
                                }
                                else
                                {
                                    // A failure whose message reports a completed power-state read
                                    // with the power on is changed to success, and the response
                                    // has its error cleared; a record with empty type and content
                                    // is still added.
                                    if (rm.Fourth.ToString().Contains("读取电源状态完成，当前为电源开启状态"))
                                    {
                                        rm.Third = "success";
                                        rm.Fourth = "";
                                        model.ErrorContent = "";
                                        model.ErrorType = "";
                                    }
                                    else
                                    {
                                        model.ErrorType = "LED控制板通信异常";
                                        model.ErrorContent = rm.Fourth.ToString();
                                    }
                                }
                            }
                            break;
                        default:
                            model.ErrorType = "LED未知异常";
                            break;
                    }
                    LedSendErrorService.Add(model);
                }
            }
            else
            {
                // Reached whenever First is false, whether the store failed, the check failed or
                // an exception was caught; the record carries Fourth as its content.
                LEDSendErrorService LedSendErrorService = ServiceManager.GetByType(typeof(LEDSendErrorService)) as LEDSendErrorService;
                LEDSendModel sendModel = rm.Second as LEDSendModel;
                LedSendErrorModel model = new LedSendErrorModel()
                {
                    LedName = sendModel == null ? "" : sendModel.LedName,
                    ProgramName = sendModel == null ? "" : sendModel.Name,
                    ErrorType = "x86终端异常",
                    ErrorContent = rm.Fourth == null ? "" : rm.Fourth.ToString(),
                    CreatedTime = DateTime.Now
                };
                LedSendErrorService.Add(model);
            }
        }

        /// <summary>
        /// 发送条屏节目
        /// </summary>
        /// <param name="led"></param>
        /// <param name="program"></param>
        /// <param name="xmlData"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        private string SendToLED(LEDModel led, LEDProgramModel program, string xmlData, ref string errorMessage)
        {
            // A channeling device has to appear in MediaServerTool's online list before anything
            // is sent; devices in other modes are tried whether or not they are listed.
            bool isChanneling = led.GetAttributeValueByName("communicatemode") == "channeling";
            bool isOnline = MediaServerTool.GetOnlineLED().Contains(led.DeviceId);
            // Returns "offline" without contacting the device and sets the message that
            // SetLedSendError later reports.
            if (isChanneling && !isOnline)
            {
                errorMessage = "终端离线";
                return "offline";
            }
            else
            {
                bool b;
                // A stored program's XML takes priority over the per-send XML; xmlData is used
                // only when no program was found for the id.
                if (program != null)
                {
                    b = MediaServerTool.LEDTransit(2002, led, program.Xml, ref errorMessage);
                }
                else
                {
                    b = MediaServerTool.LEDTransit(2002, led, xmlData, ref errorMessage);
                }

                if (b) return "success"; else return "failed";
            }
        }

        /// <summary>
        /// 发送洋棒节目
        /// </summary>
        /// <param name="led"></param>
        /// <param name="program"></param>
        /// <param name="xmlData"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        private string SendToLED_LEDEngine(LEDModel led, LEDProgramModel program, string xmlData, ref string errorMessage)
        {
            bool ret;
            // Goes through the shared static client, so the first call also creates the
            // connection.
            LEDEngineWCF service = LEDEngineWCF;
            // Both the device and the program are serialized to XML and passed to AddProgram,
            // which also fills errorMessage through its out parameter.
            if (program != null)
            {
                string ledxml = XmlHelper.GetOuterXml(led);
                string programxml = XmlHelper.GetOuterXml(program);
                ret = service.Client.AddProgram(out errorMessage, ledxml, programxml, null);
            }
            else
            {
                // With no program there is nothing to upload; the result is "failed" and
                // errorMessage is left as the caller passed it, usually null.
                return "failed";
            }

            if (ret) return "success"; else return "failed";
        }
        /// <summary>
        /// Stores several send entries in one RangeAdd call; with autoCheck the affected devices
        /// get an asynchronous resync instead of a direct push.
        /// </summary>
        private void SendMulti(HttpRequest request, HttpResponse response)
        {
            string data = request.Params.Get("data");
            bool autoCheck = false;
            bool.TryParse(request.Params.Get("autoCheck"), out autoCheck);
            ResponseModel rm = new ResponseModel();
            try
            {
                List<string> devIds = new List<string>();
                List<LEDSendModel> ledSends = JsonHelper.DeserializeObject<List<LEDSendModel>>(data);
                UserModel user = System.Web.HttpContext.Current.Session["USER"] as UserModel;
                // Every entry gets the same initial state as in SendSingle; its Data is stored as
                // posted, with no JSON-to-XML conversion.
                foreach (LEDSendModel ledSend in ledSends)
                {
                    ledSend.SendState = "unsent";
                    ledSend.CheckState = "unchecked";
                    ledSend.SendUserId = user.Id;
                    ledSend.CheckUserId = string.Empty;
                    ledSend.UncheckUserId = string.Empty;
                    ledSend.SendTime = DateTime.Now;
                    DateTime endTime = new DateTime(1970, 1, 1);
                    ledSend.CheckTime = endTime;
                    ledSend.UncheckTime = endTime;
                    if (autoCheck)
                    {
                        ledSend.CheckState = "checked";
                        ledSend.CheckUserId = user.Id;
                        ledSend.CheckTime = ledSend.SendTime;
                    }
                    // Collects each distinct device id once, so two entries for one device add it
                    // to devIds a single time.
                    if (!devIds.Contains(ledSend.DeviceId))
                        devIds.Add(ledSend.DeviceId);
                }
                LEDSendService serv = ServiceManager.GetByType(typeof(LEDSendService)) as LEDSendService;
                // All entries are stored in one call; First reflects only that single result.
                bool b = serv.RangeAdd(ledSends);
                rm.First = b;
                if (b)
                {
                    LEDService ledService = ServiceManager.GetByType(typeof(LEDService)) as LEDService;
                    List<LEDModel> leds = new List<LEDModel>();
                    // Entries whose device id has no LED are skipped, so they get no action log
                    // and are left out of the resync.
                    foreach (LEDSendModel ledSend in ledSends)
                    {
                        LEDModel led = ledService.FindByDeviceId(ledSend.DeviceId);
                        if (led == null)
                            continue;
                        leds.Add(led);
                        serv.AddActionLog(new ActionLogModel() { Actions = Translate("Send") + " \"" + ledSend.Name + "\" " + Translate("to") + " \"" + led.Name + " \"", Ip = ClientTool.GetIpAddress(), Time = DateTime.Now, Type = "ledlog", Account = user.Id, UserName = user.Name });
                    }
                    // A device with several entries appears several times in leds and so receives
                    // one resync request per entry.
                    if (autoCheck)
                    {
                        SynchronizeProgram(leds);
                        rm.Second = ledSends;
                    }
                }
            }
            catch (Exception ex)
            {
                rm.First = false;
                rm.Fourth = ex.Message;
            }
            SetLedSendError(rm);
            ResponseWrite(rm, false);
        }
        /// <summary>
        /// Lists send records, building an SQL WHERE clause from the ExtJS-style filter array of
        /// property/value pairs and sorting by the "sort" parameter.
        /// </summary>
        private void Read(HttpRequest request, HttpResponse response)
        {
            string sortProperty = string.Empty;
            string sortDirection = string.Empty;
            FindSorter(request.Params.Get("sort"), out sortProperty, out sortDirection);
            string filter = request.Params.Get("filter");
            List<string> list = new List<string>();
            if (!string.IsNullOrEmpty(filter))
            {
                // The filter must be a JSON array; each item that lacks a property or value, or
                // has an empty one after trimming, is ignored.
                JArray array = JsonHelper.DeserializeObject<object>(filter) as JArray;
                foreach (JToken jt in array)
                {
                    if (jt["property"] == null || jt["value"] == null)
                        continue;
                    string property = jt["property"].ToString().Trim();
                    string value = jt["value"].ToString().Trim();
                    if (value == string.Empty || property == string.Empty)
                        continue;
                    switch (property.ToLower())
                    {
                        // Each known property maps to one condition on led_send, and unknown
                        // properties are dropped; for example name "ab" becomes led_send.name like
                        // '%ab%'.
                        case "checkstate": list.Add("led_send." + property + "='" + EscapeSqlValue(value) + "'"); break;
                        case "name": list.Add("led_send." + property + " like '%" + EscapeSqlValue(value) + "%'"); break;
                        case "senddate1": list.Add("led_send.sendTime>='" + EscapeSqlValue(value) + "'"); break;
                        case "senddate2": list.Add("led_send.sendTime<'" + EscapeSqlValue(value) + "'"); break;
                        // The effective-date pair selects records whose period overlaps the range:
                        // the record must end after the first date and begin before the second.
                        case "effectivedate1": list.Add("led_send.endTime>'" + EscapeSqlValue(value) + "'"); break;
                        case "effectivedate2": list.Add("led_send.beginTime<'" + EscapeSqlValue(value) + "'"); break;
                        // checkedleds carries a comma-separated id list that QuoteSqlList turns
                        // into quoted items for an IN clause.
                        case "checkedleds": list.Add("led_send.deviceId in (" + QuoteSqlList(value) + ")"); break;
                    }
                }
            }
            // Conditions are joined with " and "; with no usable filters the string is empty and
            // is passed to Find as is.
            string where = string.Join(" and ", list.ToArray());
            ResponseModel rm = new ResponseModel();
            try
            {
                LEDSendService serv = ServiceManager.GetByType(typeof(LEDSendService)) as LEDSendService;
                IList<LEDSendModel> models = serv.Find(sortProperty, sortDirection, where);
                rm.First = true;
                rm.Second = models;
            }
            catch (Exception ex)
            {
                rm.First = false;
                rm.Fourth = ex.Message;
            }
            ResponseWrite(rm, false);
        }
        /// <summary>
        /// Backslashes are doubled before single quotes, so for example O'Brien becomes O''Brien.
        /// </summary>
        private string EscapeSqlValue(string value)
        {
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }
        /// <summary>
        /// Splits on commas, trims spaces and surrounding quote characters, then re-quotes each
        /// item: for example a, 'b' becomes 'a','b'.
        /// </summary>
        private string QuoteSqlList(string value)
        {
            List<string> items = new List<string>();
            foreach (string item in value.Split(','))
            {
                string id = item.Trim().Trim('\'', '"');
                items.Add("'" + EscapeSqlValue(id) + "'");
            }
            return string.Join(",", items.ToArray());
        }
        /// <summary>
        /// Marks the given entries as checked, logs their names, and then asks every listed device
        /// to reload its program.
        /// </summary>
        private void Check(HttpRequest request, HttpResponse response)
        {
            string idsstr = request.Params.Get("ids");
            string deviceIdsStr = request.Params.Get("deviceIds");
            ResponseModel rm = new ResponseModel();
            try
            {
                List<string> ids = JsonHelper.DeserializeObject<List<string>>(idsstr);
                UserModel user = System.Web.HttpContext.Current.Session["USER"] as UserModel;
                LEDSendService serv = ServiceManager.GetByType(typeof(LEDSendService)) as LEDSendService;
                // The check covers the ids list, while the resync uses the separate deviceIds
                // parameter, so the client has to send both lists.
                bool b = serv.CheckByIds(ids, user.Id, DateTime.Now);
                rm.First = b;
                if (b)
                {
                    StringBuilder actones = new StringBuilder();
                    foreach (string s in ids)
                    {
                        LEDSendModel ledSend = serv.FindById(s);
                        actones.AppendFormat("\"{0}\",", ledSend.Name);
                    }
                    // Drops the trailing comma, giving a log text such as "A","B".
                    actones.Remove(actones.Length - 1, 1);
                    serv.AddActionLog(new ActionLogModel() { Actions = string.Format("{0}:\"{1}\"", Translate("Check"), actones.ToString()), Ip = ClientTool.GetIpAddress(), Time = DateTime.Now, Type = "sendLog", Account = user.Id, UserName = user.Name });

                    // Device ids with no matching LED are skipped, and the remaining devices are
                    // resynced through SynchronizeProgram.
                    List<string> deviceIds = JsonHelper.DeserializeObject<List<string>>(deviceIdsStr);
                    LEDService ledService = ServiceManager.GetByType(typeof(LEDService)) as LEDService;
                    List<LEDModel> models = new List<LEDModel>();
                    foreach (string deviceId in deviceIds)
                    {
                        LEDModel model = ledService.FindByDeviceId(deviceId);
                        if (model != null)
                            models.Add(model);
                    }
                    SynchronizeProgram(models);
                }
            }
            catch (Exception ex)
            {
                rm.First = false;
                rm.Fourth = ex.Message;
            }
            ResponseWrite(rm, false);
        }
        /// <summary>
        /// Reverses a check for the given entries, storing the user and time of the uncheck, and
        /// logs the entry names; it sends nothing to the devices.
        /// </summary>
        private void Dismiss(HttpRequest request, HttpResponse response)
        {
            string idsstr = request.Params.Get("ids");
            ResponseModel rm = new ResponseModel();
            try
            {
                List<string> ids = JsonHelper.DeserializeObject<List<string>>(idsstr);
                UserModel user = System.Web.HttpContext.Current.Session["USER"] as UserModel;
                LEDSendService serv = ServiceManager.GetByType(typeof(LEDSendService)) as LEDSendService;
                // The names are read only after a successful uncheck, so a failed uncheck writes
                // no log.
                bool b = serv.UncheckByIds(ids, user.Id, DateTime.Now);
                rm.First = b;
                if (b)
                {
                    StringBuilder actones = new StringBuilder();
                    foreach (string s in ids)
                    {
                        LEDSendModel ledSend = serv.FindById(s);
                        actones.AppendFormat("\"{0}\",", ledSend.Name);
                    }
                    actones.Remove(actones.Length - 1, 1);
                    serv.AddActionLog(new ActionLogModel() { Actions = string.Format("{0}:{1}", Translate("Dismiss"), actones.ToString()), Ip = ClientTool.GetIpAddress(), Time = DateTime.Now, Type = "sendLog", Account = user.Id, UserName = user.Name });
                };
            }
            catch (Exception ex)
            {
                rm.First = false;
                rm.Fourth = ex.Message;
            }
            ResponseWrite(rm, false);
        }
        /// <summary>
        /// Deletes the given send entries and logs their names on success.
        /// </summary>
        private void Destroy(HttpRequest request, HttpResponse response)
        {
            string idsstr = request.Params.Get("ids");
            string deviceIdsStr = request.Params.Get("deviceIds");
            ResponseModel rm = new ResponseModel();
            try
            {
                List<string> ids = JsonHelper.DeserializeObject<List<string>>(idsstr);
                UserModel user = System.Web.HttpContext.Current.Session["USER"] as UserModel;
                LEDSendService serv = ServiceManager.GetByType(typeof(LEDSendService)) as LEDSendService;
                // Names are collected before DeleteByIds, because the records cannot be read once
                // they are gone.
                StringBuilder actones = new StringBuilder();
                foreach (string s in ids)
                {
                    LEDSendModel ledSend = serv.FindById(s);
                    actones.AppendFormat("\"{0}\",", ledSend.Name);
                }
                // With an empty id list the builder is empty, so this call throws before anything
                // is deleted and the request reports First = false.
                actones.Remove(actones.Length - 1, 1);
                bool b = serv.DeleteByIds(ids);
                rm.First = b;
                if (b)
                {
                    serv.AddActionLog(new ActionLogModel() { Actions = string.Format("{0}:{1}", Translate("Delete"), actones.ToString()), Ip = ClientTool.GetIpAddress(), Time = DateTime.Now, Type = "sendLog", Account = user.Id, UserName = user.Name });
                }
            }
            catch (Exception ex)
            {
                rm.First = false;
                rm.Fourth = ex.Message;
            }
            ResponseWrite(rm, false);
        }

        /// <summary>
        /// 发送命令更新节目
        /// </summary>
        /// <param name="leds"></param>
        private void SynchronizeProgram(List<LEDModel> leds)
        {
            // Each device gets a fire-and-forget request with the same command value that the
            // direct sends use, plus a mode string.
            foreach (LEDModel led in leds)
            {
                // The mode string joins the two attributes with no separator: for example
                // "yangbang" and "channeling" give "yangbangchanneling".
                string mode = led.GetAttributeValueByName("model") + led.GetAttributeValueByName("communicatemode");
                MediaServerTool.LEDTransitAsyn(2002, led.DeviceId, mode);
            }
        }

        /// <summary>
        /// Returns the records for a JSON list of ids through the list overload of FindById.
        /// </summary>
        private void FindByIds(HttpRequest request, HttpResponse response)
        {
            string idsstr = request.Params.Get("ids");
            ResponseModel rm = new ResponseModel();
            try
            {
                List<string> ids = JsonHelper.DeserializeObject<List<string>>(idsstr);
                LEDSendService serv = ServiceManager.GetByType(typeof(LEDSendService)) as LEDSendService;
                rm.Second = serv.FindById(ids);
                rm.First = true;
            }
            catch (Exception ex)
            {
                rm.First = false;
                rm.Fourth = ex.Message;
            }
            ResponseWrite(rm, false);
        }
        /// <summary>
        /// 導出CSV数据
        /// </summary>
        private void Export(HttpRequest request, HttpResponse response)
        {
            // Export works in two requests: without downLoad it writes the CSV and returns a link,
            // and with downLoad it streams that file back.
            string downLoad = request.Params.Get("downLoad");
            if (string.IsNullOrEmpty(downLoad))
            {
                var startDate = DateTime.Parse(request.Params.Get("startDate"));
                var endDate = DateTime.Parse(request.Params.Get("endDate"));
                // The file name covers the requested range in the form start ~ end.csv, with both
                // dates formatted as yyyy-MM-dd.
                var filename = startDate.ToString("yyyy-MM-dd").Replace("/", "-") + " ~ " + endDate.ToString("yyyy-MM-dd").Replace("/", "-") + ".csv";

                string jsonData = request.Params.Get("jsonExportData");

                // A folder named after the current time down to ten-millionths of a second keeps
                // one export from overwriting another.
                string newUri = "\\DownLoadTemp\\" + DateTime.Now.ToString("yyyy-MM-dd_HHmmss_fffffff");

                string dirPath = HttpContext.Current.Server.MapPath(newUri);

                string uri = newUri + "\\" + filename;

                string path = HttpContext.Current.Server.MapPath(uri);

                // If the folder already exists, it is cleared and created again, so it only ever
                // holds this export.
                if (!Directory.Exists(dirPath))
                {
                    Directory.CreateDirectory(dirPath);
                }
                else
                {
                    DeleteFolder(dirPath);
                    Directory.CreateDirectory(dirPath);
                }

                // Written in the GB2312 encoding, with a header row of translated column titles
                // followed by one line per record from the posted JSON.
                using (StreamWriter sw = new StreamWriter(path, false, System.Text.Encoding.GetEncoding("GB2312")))
                {
                    string str = "";
                    string str1 = "";

                    str = str + Translate("batch") + ",";
                    str = str + Translate("Led Program Name") + ",";
                    str = str + Translate("Device Id") + ",";
                    str = str + Translate("leng") + ",";
                    str = str + Translate("send State") + ",";
                    str = str + Translate("check State") + ",";
                    str = str + Translate("send time") + ",";
                    str = str + Translate("Check Time") + ",";
                    str = str + Translate("Uncheck Time");
                    sw.WriteLine(str);
                    List<LEDSendModel> datas = JsonHelper.DeserializeObject<List<LEDSendModel>>(jsonData);
                    foreach (LEDSendModel data in datas)
                    {
                        string sendState = Translate(data.SendState);
                        string checkState = Translate(data.CheckState);
                        // Only names that contain a comma are wrapped in quotes; the other fields
                        // are written as they are, and unset check times appear as the 1970 value.
                        str1 =
                           str1
                            + data.Batch + ","
                            + (data.Name.Contains(",") ? AddQuotationMark(data.Name) : data.Name) + ","
                            + data.DeviceId + ","
                            + data.Len.ToString() + ","
                            + sendState + ","
                            + checkState + ","
                            + data.SendTime.ToString("yyyy-MM-dd HH:mm:ss") + ","
                            + data.CheckTime.ToString("yyyy-MM-dd HH:mm:ss") + ","
                            + data.UncheckTime.ToString("yyyy-MM-dd HH:mm:ss");
                        sw.WriteLine(str1);
                        str1 = "";
                    }
                }

                ResponseModel rm = new ResponseModel();
                rm.First = true;
                // Backslashes become forward slashes so the path can go into the link that calls
                // this action again.
                string url = uri.Replace("\\", "/");
                rm.Second = "sw.aspx?responderId=ledProgramSend&action=export&downLoad=" + url;
                ResponseWrite(rm, false);
            }
            else
            {
                // The requested path is resolved to a full path first, so IsInDownLoadTemp
                // compares the real location after any ".." parts are resolved.
                string fullName = Path.GetFullPath(HttpContext.Current.Server.MapPath(downLoad));
                if (IsInDownLoadTemp(fullName) && File.Exists(fullName))
                {
                    string fileName = Path.GetFileName(fullName);
                    response.ContentType = "application/octet-stream";
                    response.AddHeader("Content-Disposition", "attachment;filename=" + fileName);
                    response.TransmitFile(fullName);
                    response.Flush();
                    response.Close();
                    // The export folder is removed only when the client is reported as no longer
                    // connected after the file has been sent.
                    if (!response.IsClientConnected)
                    {
                        var p = Path.GetDirectoryName(fullName);
                        DeleteFolder(p);
                    }
                }
            }
        }
        /// <summary>
        /// Accepts a file only when its folder lies strictly below DownLoadTemp; a file placed
        /// directly in DownLoadTemp is refused.
        /// </summary>
        private bool IsInDownLoadTemp(string fullName)
        {
            // The base path is normalized to end with exactly one separator, so a neighbouring
            // folder such as DownLoadTemp2 does not match as a prefix.
            string baseDir = Path.GetFullPath(HttpContext.Current.Server.MapPath("\\DownLoadTemp")).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string dir = Path.GetDirectoryName(fullName);
            // For a folder equal to the base, dir plus the separator is the same length as
            // baseDir, so the length test fails; each deeper folder passes it, for example
            // DownLoadTemp\x.
            return dir != null && (dir + Path.DirectorySeparatorChar).StartsWith(baseDir, StringComparison.OrdinalIgnoreCase) && dir.Length + 1 > baseDir.Length;
        }
        /// <summary>
        /// Used by Export for CSV name fields that contain a comma; quotes already inside the text
        /// are left as they are.
        /// </summary>
        private string AddQuotationMark(string str)
        {
            string newstr = "\"" + str + "\"";
            return newstr;
        }
        /// <summary>
        /// Deletes a folder and its contents, returning false on any exception instead of throwing.
        /// </summary>
        private bool DeleteFolder(string path)
        {
            bool result = false;
            // An empty or null path counts as already deleted, so true is returned without
            // touching the disk.
            if (string.IsNullOrEmpty(path))
            {
                result = true;
            }
            if (!result)
            {
                try
                {
                    string[] files = System.IO.Directory.GetFileSystemEntries(path);
                    foreach (string file in files)
                    {
                        if (File.Exists(file))
                        {
                            File.Delete(file);
                        }
                        else
                        {
                            DeleteFolder(file);
                        }
                    }
                    // Files and subfolders have already been removed one by one before this
                    // recursive delete of the folder itself.
                    Directory.Delete(path, true);
                    result = true;
                }
                catch (Exception)
                {
                    result = false;
                    return false;
                }
            }
            return result;
        }
        /// <summary>
        /// Turns a flat JSON object into one XML element named "element": for example
        /// {"a":"x","on":true,"items":[{"b":1}]} becomes &lt;element a="x" on="true"&gt;&lt;item
        /// b="1" /&gt;&lt;/element&gt;.
        /// </summary>
        private string JsonToXml(string json)
        {
            // The input must be a JSON object; a JSON array or plain value makes JObject.Parse
            // throw, which the SendSingle catch reports.
            JObject jt = JObject.Parse(json);
            XmlDocument document = new XmlDocument();
            XmlNode element = document.CreateElement("element");
            document.AppendChild(element);
            Parse(jt, element, document);
            return element.OuterXml;
        }
        /// <summary>
        /// Handles scalar values as attributes and arrays as repeated child elements; properties
        /// holding nested objects or other token types add nothing.
        /// </summary>
        private void Parse(JObject jobject, XmlNode node, XmlDocument doc)
        {
            foreach (KeyValuePair<string, JToken> item in jobject)
            {
                if (item.Value is JValue)
                {
                    XmlAttribute attribute = doc.CreateAttribute(item.Key);
                    attribute.Value = item.Value.ToString();
                    // Booleans are lowercased because a JValue prints them as True and False.
                    if (item.Value.Type == JTokenType.Boolean)
                        attribute.Value = item.Value.ToString().ToLower();
                    node.Attributes.Append(attribute);
                }
                else if (item.Value is JArray)
                {
                    // The child element name is the array key minus its last character, so "items"
                    // yields one "item" element per entry.
                    string key = item.Key;
                    key = key.Substring(0, key.Length - 1);
                    JArray array = item.Value as JArray;
                    for (int i = 0; i < array.Count; i++)
                    {
                        XmlNode newNode = doc.CreateElement(key);
                        node.AppendChild(newNode);
                        // Each array entry is parsed again as a JObject, so the entries have to be
                        // objects; an array of plain values makes this parse throw.
                        JObject j = JObject.Parse(array[i].ToString());
                        Parse(j, newNode, doc);
                    }
                }
            }
        }
    }
}
