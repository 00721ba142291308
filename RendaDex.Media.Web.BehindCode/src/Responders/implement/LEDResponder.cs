/*
 * Serves LED screen management requests over HTTP. Process reads the action parameter, checks the
 * right tied to that action and hands the current request to one private handler. Each handler
 * fills a ResponseModel, with First as the success flag and Second, Third or Fourth holding data
 * or messages, and writes it through ResponseWrite. Stored screens, groups and timing sends are
 * read and changed through services fetched from ServiceManager. Device commands go through
 * MediaServerTool.LEDTransit or, for screens whose model attribute is yangbang and for timing
 * tasks, through a fresh LEDEngineWCF client that is disposed after the call. The group tree is
 * built recursively from the user's groups, a snapshot of online device ids and a state filter.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Linq;
using System.Web;
using RendaDex.Media.Service;
using RendaDex.Media.Model.DB;
using Newtonsoft.Json;
using RendaDex.Media.Model.Web;
using System.Net;
using System.Net.NetworkInformation;
using RendaDex.Media.Web.BehindCode.Utility;
using Newtonsoft.Json.Linq;
using RendaDex.Media.Serialization;
using RendaDex.Media.Model.File;
using RendaDex.Media.Web.BehindCode.Responders.implement;
using LEDEngineAPI;
using RendaDex.Media.Constant;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    /// <summary>
    /// Registered under the ID "LEDResponder". All handling needs HttpContext.Current. The tree,
    /// delete and group-change handlers also read a UserModel from the session key "USER" and use
    /// its fields directly, so they need a logged-in user there.
    /// </summary>
    public class LEDResponder : BaseResponder, IResponder
    {
        #region Properites

        /// <summary>
        /// Builds a new client from WebConfiguration.LEDEngineAddress on every read, so each caller
        /// owns its own instance. Every use in this class wraps it in a using block, which disposes
        /// it after a single engine call.
        /// </summary>
        public static LEDEngineWCF TryGetAppEngine
        {
            get {
                return new LEDEngineWCF(WebConfiguration.LEDEngineAddress);
            }
        }

        #endregion

        #region IResponder Members

        public string ID
        {
            get
            {
                return "LEDResponder";
            }
        }

        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            // HttpRequest.Params looks up query string, form, cookie and server variables
            // together, so the action may come from any of them.
            string action = request.Params.Get("action");
            if (null != action) {
                // Trimming and lowercasing lets " GetAll " match "getall". A missing action stays
                // null, matches no case below, and Process then writes nothing at all.
                action = action.Trim().ToLower();
            }

            // Each handler runs only when CheckPermission returns true for the named right. The
            // four power and clock actions share one handler, which switches on the same
            // lowercased action again.
            switch (action)
            {
                case "getall": 
                    if (CheckPermission(CommonPermission, true))
                        GetAllLedWithAttributes(request, response);
                    break;
                case "loadalltree":
                    if (CheckPermission(CommonPermission, true))
                        LoadAllTree(request, response);
                    break;
                case "add":
                    if (CheckPermission("LED_NewProgram", true))
                        Add(request, response);
                    break;
                case "changegroup":
                    if (CheckPermission("LED_NewProgram", true))
                        ChangeGroup(request, response);
                    break;
                case "delete":
                    if (CheckPermission("LED_DeleteLED", true))
                        Delete(request, response);
                    break;
                case "modify":
                    if (CheckPermission("LED_ModifyLED", true))
                        Modify(request, response);
                    break;
                case "shutdown":
                case "startup":
                case "adjusttime":
                case "cancelautopower":
                    if (CheckPermission("LED_NewProgram", true))
                        BeforeDoSocket(action, request, response);
                    break;
                case "leddebug":
                    if (CheckPermission("LED_NewProgram", true))
                        LedDebug(request, response);
                    break;
                case "openledconn":
                    if (CheckPermission("LED_NewProgram", true))
                        OpenLedConn(request, response);
                    break;
                case "autopower":
                    if (CheckPermission("LED_PowerOn", true))
                        AutoPower(request, response);
                    break;
                case "sendtext":
                    if (CheckPermission("LED_NewProgram", true))
                        SendText(request, response);
                    break;
                case "settimingprogram":
                    if (CheckPermission("LED_NewProgram", true))
                        SetTimingProgram(request, response);
                    break;
                case "gettiminghis":
                    if (CheckPermission("LED_AdjustTime", true))
                        GetTimingHistory(request);
                    break;
                case "gettimingtask":
                    if (CheckPermission("LED_AdjustTime", true))
                        GetTimingProgram(request, response);
                    break;
                case "addtimingtask":
                    if (CheckPermission("LED_AdjustTime", true))
                        AddTimingProgram(request, response);
                    break;
            }
        }

        private void SendText(HttpRequest request, HttpResponse response)
        {
            string strLedJson = request.Params.Get("data"); //led json
            string strTxt = request.Params.Get("txt");  //文字

            ResponseModel result = new ResponseModel();
            try
            {
                string msg = null;
                // The posted screen JSON is used as sent, without a lookup in storage. The text
                // goes to LEDTransit as the payload, and LEDTransit fills msg by reference, which
                // then becomes Fourth.
                LEDModel led = JsonHelper.DeserializeObject<LEDModel>(strLedJson);
                result.First = MediaServerTool.LEDTransit((int)TransitType.SendTransit, led, strTxt, ref msg);
                result.Fourth = msg;
            }
            catch (Exception err)
            {
                result.First = false;
                result.Fourth = err.Message;
            }

            ResponseWrite(result);
        }

        private void OpenLedConn(HttpRequest request, HttpResponse response)
        {
            string ledData = request.Params.Get("ledData");
            ResponseModel result = new ResponseModel();
            try
            {
                LEDModel led = JsonHelper.DeserializeObject<LEDModel>(ledData);
                // Adding communicatemode network makes OpenConnection treat the screen as
                // cable-connected whatever the client posted. The attribute is appended, so any
                // posted attribute of the same name stays in the list beside it.
                led.Attributes.Add(new LEDAttributeModel() { Name = "communicatemode", Value = "network" });
                led = MediaServerTool.OpenConnection((int)TransitType.OpenConnection, led, null);
                // A null return from OpenConnection means no connection was made. First is then
                // false and Second stays unset.
                bool flag = (null != led);
                if (flag)
                {
                    // A DeviceId that fails IsSWGuid is replaced with a new one, and the name is
                    // set to that id. The screen goes back to the client in Second but is not
                    // stored here.
                    if (!ObjectHelper.IsSWGuid(led.DeviceId))
                        led.DeviceId = ObjectHelper.NewSWGuid();

                    led.Name = led.DeviceId;
                    result.Second = led;
                }
                result.First = flag;
            }
            catch (Exception err)
            {
                result.First = false;
                result.Fourth = err.Message;
            }

            ResponseWrite(result);
        }

        /// <summary>
        /// 执行之前的检查
        /// </summary>
        private void BeforeDoSocket(string action, HttpRequest request, HttpResponse response)
        {
            ResponseModel result = new ResponseModel();
            // Both branches below need a stored screen, so the device id is checked and looked up
            // first. These two early failures put their message in Second rather than Fourth.
            string deviceId = request.Params.Get("deviceId");
            if (string.IsNullOrEmpty(deviceId))
            {
                result.First = false;
                result.Second = "deviceId is null or empty";
                ResponseWrite(result);
                return;
            }

            LEDService ledServ = ServiceManager.GetByType(typeof(LEDService)) as LEDService;
            LEDModel led = ledServ.FindByDeviceId(deviceId);
            if (null == led)
            {
                result.First = false;
                result.Second = "led is null";
                ResponseWrite(result);
                return;
            }
            string model = led.GetAttributeValueByName("model");
            // The model comparison ignores case, so "YangBang" also takes the engine path. A
            // screen without a model attribute takes the transit path below.
            if (null != model && model.ToLower() == "yangbang".ToLower())
            {
                //通过应用引擎直接调用
                try
                {
                    using (LEDEngineWCF engine = TryGetAppEngine)
                    {
                        bool flag = false;
                        string msg = "";
                        // The engine gets the whole stored screen as XML. Each of the four actions
                        // maps to one engine call that returns a success flag and a message.
                        string xml = XmlHelper.GetOuterXml(led);
                        switch (action)
                        {
                            case "shutdown":
                                flag = engine.Client.PowerOff(out msg, xml);
                                break;
                            case "startup":
                                flag = engine.Client.PowerOn(out msg, xml);
                                break;
                            case "adjusttime":
                                flag = engine.Client.ResizeTime(out msg, xml);
                                break;
                            case "cancelautopower":
                                flag = engine.Client.SetScreenCancelTimerPowerOnOff(out msg, xml);
                                // Only after the engine confirms the cancel is every attribute
                                // named autopower, in any case, blanked and saved with Modidfy,
                                // keeping the stored schedule in line with the screen. A failed
                                // call leaves storage unchanged.
                                if (flag == true)
                                {
                                    foreach (LEDAttributeModel attr in led.Attributes)
                                    {
                                        if (attr.Name.ToLower() == "autopower".ToLower())
                                        {
                                            attr.Value = string.Empty;
                                        }
                                    }
                                    ledServ.Modidfy(led, led.Attributes);
                                }
                                break;
                        }
                        result.First = flag;
                        result.Fourth = msg;
                    }
                }catch(Exception ex){
                    result.First = false;
                    result.Fourth = ex.Message;
                }
                finally{
                    // Writing in finally gives one response whether the engine call succeeds or
                    // throws.
                    ResponseWrite(result);
                }
                
            }
            else
            {
                //先判断是网线连接还是通道
                string communicateMode = led.GetAttributeValueByName("communicatemode");
                // Other models support only shutdown, startup and adjusttime. cancelautopower
                // falls to default and gets an error. DoSocket writes its own response, so nothing
                // is written here on those paths.
                switch (action)
                {
                    case "shutdown":
                        //关机
                        DoSocket((int)TransitType.PowerOff, communicateMode, request, response);
                        break;
                    case "startup":
                        //开机
                        DoSocket((int)TransitType.PowerOn, communicateMode, request, response);
                        break;
                    case "adjusttime":
                        //调整时间
                        DoSocket((int)TransitType.ModifyTime, communicateMode, request, response);
                        break;
                    default:
                        result.First = false;
                        result.Fourth = "action is not supported for this model";
                        ResponseWrite(result);
                        break;
                }
            }
        }

        /// <summary>
        /// 调用网线运输方式
        /// </summary>
        private void DoSocket(int transitType, string communicateMode, HttpRequest request, HttpResponse response)
        {
            ResponseModel result = new ResponseModel();
            result.First = true;
            result.Second = string.Empty;
            // DoSocket reads deviceId and loads the screen again itself rather than taking them
            // from BeforeDoSocket.
            string deviceId = request.Params.Get("deviceId");
            if (string.IsNullOrEmpty(deviceId))
            {
                result.First = false;
                result.Second = "deviceId is null or empty";
                ResponseWrite(result);
                return;
            }
            try
            {
                LEDService serv = ServiceManager.GetByType(typeof(LEDService)) as LEDService;
                LEDModel led = serv.FindByDeviceId(deviceId);
                string msg = null;
                // For network screens the LEDTransit return value is ignored and First stays true,
                // so a failure shows only through msg or an exception. Other modes report the
                // transit result directly.
                if (communicateMode == "network")
                {
                    MediaServerTool.LEDTransit(transitType, led, null, ref msg);
                    result.First = true;
                    //异步
                }
                else
                {
                    result.First = MediaServerTool.LEDTransit(transitType, led, null, ref msg);
                }
                result.Fourth = msg;
            }
            catch (Exception err)
            {
                result.First = false;
                result.Fourth = err.Message;
            }

            ResponseWrite(result);
        }

        private void AutoPower(HttpRequest request, HttpResponse response)
        {
            ResponseModel result = new ResponseModel();
            result.First = true;
            result.Second = string.Empty;
            string deviceId = request.Params.Get("deviceId");
            string autoPowerData = request.Params.Get("data");
            if (string.IsNullOrEmpty(deviceId))
            {
                result.First = false;
                result.Second = "deviceId is null or empty";
                ResponseWrite(result);
                return;
            }
            try
            {
                LEDService serv = ServiceManager.GetByType(typeof(LEDService)) as LEDService;
                LEDModel led = serv.FindByDeviceId(deviceId);
                // The XML is taken before the autopower attribute is changed. The engine therefore
                // gets the stored attributes plus the new schedule as a separate argument, while
                // LEDTransit below gets the updated screen object.
                string ledXml = XmlHelper.GetOuterXml(led);
                // When the screen has no autopower attribute, a new one is added with the posted
                // data and the screen id. An existing one is overwritten in place.
                if (null == led.GetAttributeValueByName("autopower"))
                {
                    led.Attributes.Add(new LEDAttributeModel() { Name = "autopower", Value = autoPowerData, LEDId = led.Id });
                }
                else
                {
                    var attr = led.GetAttributeByName("autopower");
                    attr.Value = autoPowerData;
                    attr.LEDId = led.Id;
                }

                bool flag = false;
                string msg = null;
                string model = led.GetAttributeValueByName("model");
                if (null != model && model.ToLower() == "yangbang".ToLower())
                {
                    using (LEDEngineWCF engine = TryGetAppEngine)
                    {
                        flag = engine.Client.SetScreenTimerPowerOnOff(out msg, ledXml, autoPowerData);
                    }
                }
                else
                {
                    flag = MediaServerTool.LEDTransit((int)TransitType.AutoPower, led, null, ref msg);
                }

                result.Fourth = msg;
                // The schedule is saved with Modidfy only when the device call succeeded. A failed
                // save then turns First false even though the device already accepted the
                // schedule.
                if (flag)
                {
                    flag = serv.Modidfy(led, led.Attributes);
                }
                result.First = flag;
            }
            catch (Exception err)
            {
                result.First = false;
                result.Fourth = err.Message;
            }

            ResponseWrite(result);
        }

        private void LedDebug(HttpRequest request, HttpResponse response)
        {
            string connLedData = request.Params.Get("connLed");
            string ledData = request.Params.Get("ledData");
            ResponseModel result = new ResponseModel();
            try
            {
                // The debug command goes to connLed, and led is serialized to JSON as its payload.
                // Second returns led with the added attribute.
                LEDModel connLed = JsonHelper.DeserializeObject<LEDModel>(connLedData);
                LEDModel led = JsonHelper.DeserializeObject<LEDModel>(ledData);

                // A single attribute instance is added to both screens' lists, so both carry
                // communicatemode network.
                LEDAttributeModel commMode = new LEDAttributeModel() { Name = "communicatemode", Value = "network" };
                led.Attributes.Add(commMode);
                connLed.Attributes.Add(commMode);

                string msg = string.Empty;
                // CheckLED must pass before anything is sent. Its message lands in Third, while
                // transit and exception messages go in Fourth.
                bool flag = CheckLED(led, out msg);
                if (flag)
                {
                    string message = null;
                    result.First = MediaServerTool.LEDTransit((int)TransitType.DebugTransit, connLed, JsonHelper.SerializeObject(led, false), ref message);
                    result.Fourth = message;
                    result.Second = led;
                }
                else
                {
                    result.First = false;
                    result.Third = msg;
                }
            }
            catch (Exception err)
            {
                result.First = false;
                result.Fourth = err.Message;
            }

            ResponseWrite(result);
        }

        private void Modify(HttpRequest request, HttpResponse response)
        {
            string ledData = request.Params.Get("ledData");
            string attrsData = request.Params.Get("attrsData");
            ResponseModel result = new ResponseModel();
            try
            {
                LEDModel led = JsonHelper.DeserializeObject<LEDModel>(ledData);
                List<LEDAttributeModel> attrs = JsonHelper.DeserializeObject<List<LEDAttributeModel>>(attrsData);
                // 业务层次的调用
                LEDService serv = ServiceManager.GetByType(typeof(LEDService)) as LEDService;
                // Modidfy saves the screen and the separately posted attribute list together.
                // Second and Third echo back exactly what was posted.
                bool flag = serv.Modidfy(led, attrs);
                result.First = flag;
                result.Second = led;
                result.Third = attrs;
                if (flag)
                {
                    // The reload by DeviceId brings back the stored attributes. Second still
                    // refers to the posted object, because only the local variable is reassigned.
                    led = serv.FindByDeviceId(led.DeviceId);
                    // Only screens whose stored mode is channeling get the saved configuration
                    // pushed at once through MediaTransit. The push only sets Fourth and leaves
                    // First as the save result.
                    if ("channeling" == led.GetAttributeValueByName("communicatemode"))
                    {
                        string model = led.GetAttributeValueByName("model") + "channeling";
                        string message = null;
                        MediaServerTool.LEDTransit((int)TransitType.MediaTransit, led, JsonHelper.SerializeObject(led, false), ref message);
                        result.Fourth = message;
                    }
                }
            }
            catch (Exception err)
            {
                result.First = false;
                result.Fourth = err.Message;
            }

            ResponseWrite(result);
        }

        private bool CheckLED(LEDModel led, out string message)
        {
            string ip = led.GetAttributeValueByName("ip");
            LEDService serv = ServiceManager.GetByType(typeof(LEDService)) as LEDService;
            LEDModel searchLed = serv.FindByNetWorkIP(ip);
            message = string.Empty;
            if (null != searchLed)
            {
                if (searchLed.DeviceId != led.DeviceId)
                {
                    message = string.Format(Translate("The same ip({0}) with led ({1})"), ip, searchLed.Name);
                    return false;
                }
                return true;
            }
            // Any parse failure, including a null ip, is caught and reported as a bad format.
            IPAddress ipAddress = null;
            bool hasIPAddress = false;
            try
            {
                ipAddress = IPAddress.Parse(ip);
                hasIPAddress = true;
            }
            catch { }
            if (!hasIPAddress)
            {
                message = Translate("The IP format is not correct");
                return false;
            }
            bool pingFlag = false;
            try
            {
                using (Ping ping = new Ping())
                {
                    // The ping waits 10 ms. A successful reply means some host already holds the
                    // address, so it is rejected. A timeout or a ping exception counts as the
                    // address being free.
                    PingReply reply = ping.Send(ipAddress, 10);
                    pingFlag = (reply.Status == IPStatus.Success);
                }
            }
            catch { }
            if (pingFlag)
            {
                message = string.Format(Translate("IP ({0}) is occupied"), ip);
                return false;
            }
            return true;
        }

        private void GetTimingHistory(HttpRequest request)
        {
            ResponseModel result = new ResponseModel();

            string limit = request.Params.Get("limit");
            string start = request.Params.Get("start");

            // Missing, non-numeric or negative values fall back to 1000 rows from index 0.
            // Example: limit "abc" and start "-5" give LIMIT 0,1000, while limit "20" and start
            // "40" give LIMIT 40,20, with the start first and the count second.
            if (string.IsNullOrEmpty(limit))
                limit = "1000";
            if (string.IsNullOrEmpty(start))
                start = "0";
            int limitCount, startIndex;
            if (!int.TryParse(limit, out limitCount) || limitCount < 0)
                limitCount = 1000;
            if (!int.TryParse(start, out startIndex) || startIndex < 0)
                startIndex = 0;
            try
            {
                LEDSendService serv=ServiceManager.GetByType(typeof(LEDSendService)) as LEDSendService;
                // Only sends of type timing are returned, newest sendTime first. The clause holds
                // only the parsed integers. Third carries the total number of timing rows for
                // paging, not the size of this page.
                IList<LEDSendModel> data=serv.Find("sendTime",string.Format("DESC LIMIT {0},{1}",startIndex,limitCount),"led_send.type='timing'");
                result.First = true;
                result.Second = data;
                result.Third = serv.GetCount("led_send", "type", "timing");
            }
            catch (Exception err)
            {
                result.First = false;
                result.Fourth = err.Message;
            }

            ResponseWrite(result);
        }

        /// <summary>
        /// Nothing is stored here. The posted table comes back with one more row (led, program,
        /// time), and the client keeps the list until it is sent through settimingprogram. An empty
        /// or missing table starts a new list.
        /// </summary>
        private void AddTimingProgram(HttpRequest request, HttpResponse response)
        {
            ResponseModel result = new ResponseModel();

            string tableData = request.Params.Get("table");  //select数据
            string led = request.Params.Get("led");  //当前LEDId
            string program = request.Params.Get("program"); //当前正在使用的节目
            string time = request.Params.Get("time"); //当前设置的时间
            try
            {
                // Rows from the client are kept as parsed objects and are not checked against
                // stored screens or programs. A malformed table throws and comes back as First
                // false with the parser message.
                var jArray = string.IsNullOrEmpty(tableData) ? new List<object>() : JsonConvert.DeserializeObject<List<object>>(tableData);
                jArray.Add(new {Led=led,Program=program,Time=time});
                result.First = true;
                result.Second = jArray;
            }
            catch (Exception err)
            {
                result.First = false;
                result.Fourth = err.Message;
            }

            ResponseWrite(result);
        }

        private void SetTimingProgram(HttpRequest request, HttpResponse response)
        {
            ResponseModel result = new ResponseModel();

            string tableData = request.Params.Get("table"); // value is json
            string isTest = request.Params.Get("istest");
            string msg = null;
            try
            {
                LEDService serv = ServiceManager.GetByType(typeof(LEDService)) as LEDService;
                LEDProgramService ledprgServ = ServiceManager.GetByType(typeof(LEDProgramService)) as LEDProgramService;
                string xml = null;

                // istest "1" ignores the posted table and builds two fixed rows for one screen.
                // They are timed 20 and 30 seconds from now, because index grows by 10 before each
                // use. Any other value, or none, uses the posted table.
                if (null != isTest && isTest == "1")
                {
                    int index = 10;
                    var jsonArray = new JArray();
                    jsonArray.Add(new JObject(new JProperty("Program", "93a39664-610f-43e6-918d-cdb5ef0d23af"), new JProperty("Led", "9fe62018-1721-4b34-b131-452b0f43e11f"), new JProperty("Time", DateTime.Now.AddSeconds(index += 10))));
                    jsonArray.Add(new JObject(new JProperty("Program", "bc0fddb0-38f7-4d17-a6b0-5f228c273e18"), new JProperty("Led", "9fe62018-1721-4b34-b131-452b0f43e11f"), new JProperty("Time", DateTime.Now.AddSeconds(index += 10))));

                    foreach (var item in jsonArray)
                    {
                        // The test rows use the keys Led and Program and are resolved to stored
                        // XML the same way as posted rows.
                        item["Led"] = XmlHelper.GetOuterXml(serv.FindByDeviceId(item["Led"].ToString()));
                        item["Program"] = XmlHelper.GetOuterXml(ledprgServ.FindById(item["Program"].ToString()));
                    }
                    xml = jsonArray.ToString();
                }
                else
                {
                    // JArray.Parse throws on a missing or invalid table, which ends in the catch
                    // and its log line.
                    var jsonArray = JArray.Parse(tableData);
                    foreach (var item in jsonArray)
                    {
                        // Each row's led and program ids (as addtimingtask hands them out) are replaced
                        // by the XML of the stored records, so the engine gets full objects. The
                        // result is still JSON text, despite the variable name.
                        item["led"] = XmlHelper.GetOuterXml(serv.FindByDeviceId(item["led"].ToString()));
                        item["program"] = XmlHelper.GetOuterXml(ledprgServ.FindById(item["program"].ToString()));
                    }
                    xml = jsonArray.ToString();
                }

                
                //传给引擎
                using (LEDEngineWCF engine = TryGetAppEngine)
                {
                    // The engine receives the whole table in one call. Its flag and message become
                    // First and Fourth.
                    bool IsSucess = engine.Client.SetTimingProgram(out msg, xml);
                    result.First = IsSucess;
                    result.Fourth = msg;
                }
            }
            catch (Exception err)
            {
                result.First = false;
                result.Fourth = err.Message;
                // This is the only handler in this class that also writes errors to LogHelper,
                // under the SetProgramTimingJob prefix.
                LogHelper.WriteLog("SetProgramTimingJob> " + err.Message);
            }

            ResponseWrite(result);
        }

        private void GetTimingProgram(HttpRequest request, HttpResponse response)
        {
            ResponseModel result = new ResponseModel();
            try
            {
                List<object> data = null;
                using (LEDEngineWCF engine = TryGetAppEngine)
                {
                    var selectData = engine.Client.GetTimingTasks();
                    // An empty engine reply is turned into an exception, so the client sees First
                    // false rather than an empty list. Third is the number of tasks returned.
                    if (string.IsNullOrEmpty(selectData))
                        throw new Exception("LEDEngine returns empty value");
                    data = JsonConvert.DeserializeObject<List<object>>(selectData);
                }

                result.Second = data;
                result.Third = data.Count;
                result.First = true;
            }
            catch (Exception err)
            {
                result.First = false;
                result.Fourth = err.Message;
            }

            ResponseWrite(result);
        }

        private void Add(HttpRequest request, HttpResponse response)
        {
            string jsonData = request.Params.Get("data");
            ResponseModel result = new ResponseModel();
            try
            {
                LEDModel led = JsonHelper.DeserializeObject<LEDModel>(jsonData);
                // 业务层次的调用
                LEDService serv = ServiceManager.GetByType(typeof(LEDService)) as LEDService;
                // Register receives the posted screen, and Second returns that same object, so
                // values Register sets on it also reach the client.
                result.First = serv.Register(led);
                result.Second = led;

            }
            catch (Exception err)
            {
                result.First = false;
                result.Fourth = err.Message;
            }

            ResponseWrite(result);
        }

        private void LoadAllTree(HttpRequest request, HttpResponse response)
        {
            ResponseModel result = new ResponseModel();
            //格式 node{id,name,type,[lines]}
            string state = request.Params.Get("state");
            // State "all" keeps every screen leaf and "online" keeps only online ones. Any other
            // value, including a missing state, keeps only offline ones. The filter is applied to
            // screen leaves only; group nodes stay even when all their screens are filtered out.
            LEDFilter filter = p => {
                if (state == "all")
                    return true;
                if (state == "online")
                    return p.Online == true;
                return p.Online == false;
            };
            ExtLEDTreeNodeModel root = new ExtLEDTreeNodeModel();
            root.Id = "root";
            root.Text = "/";
            try
            {
                List<GroupModel> userGroups = new List<GroupModel>();
                UserModel user = HttpContext.Current.Session["USER"] as UserModel;
                UserService serv = ServiceManager.GetByType(typeof(UserService)) as UserService;
                // Accounts listed in SystemUserConfiguration see every group. Other users see only
                // the groups FindGroup returns for their id.
                if (SystemUserConfiguration.HasAccount(user.Account))
                {
                    userGroups = serv.FindAllGroup();
                }
                else
                {
                    userGroups = serv.FindGroup(user.Id);
                }
                // Because defaultGroup is always added here, BuildTree always adds the default
                // node, which holds screens with an empty group id.
                userGroups.Add(new GroupModel { Id = "defaultGroup" });
                // The online device ids are read once, so every leaf is compared against the same
                // snapshot.
                var onlineSet = MediaServerTool.GetOnlineLED();
                // Building starts from the empty parent id, which holds the top-level groups.
                root.Children = BuildTree("", userGroups, filter, onlineSet);
                result.First = true;
                result.Second = root;
            }
            catch (Exception err)
            {
                string message = err.Message;
            }

            ResponseWrite(result);
        }

        private void GetAllLedWithAttributes(HttpRequest request, HttpResponse response)
        {
            ResponseModel result = new ResponseModel();

            try
            {
                LEDService serv = ServiceManager.GetByType(typeof(LEDService)) as LEDService;
                result.First = true;
                // The whole list from FindAllLedWithAttrs goes out in Second, without the group
                // and state filtering that the tree uses.
                result.Second = serv.FindAllLedWithAttrs();
            }
            catch (Exception err)
            {
                result.First = false;
                result.Fourth = err.Message;
            }

            ResponseWrite(result);
        }

        private List<ExtLEDTreeNodeModel> BuildTree(string nodeId, List<GroupModel> userGroups, LEDFilter filter, List<string> onlineSet)
        {
            GroupService grpServ = ServiceManager.GetByType(typeof(GroupService)) as GroupService;
            List<ExtLEDTreeNodeModel> nodes = new List<ExtLEDTreeNodeModel>();
            LEDService ledServ = ServiceManager.GetByType(typeof(LEDService)) as LEDService;
            // Each child group of nodeId that the user owns is added with its full subtree. An
            // unowned group is left out, but its descendants are still searched, so owned groups
            // beneath it rise to this level. Example: unowned A with an owned child B makes B a
            // sibling of A's siblings. B's own subgroups then come back through GetLEDAndTree
            // without further ownership checks.
            List<GroupModel> grps = grpServ.GetChildrenByParentId(nodeId);
            bool inUserList;
            foreach (GroupModel grp in grps)
            {
                inUserList = false;
                foreach (GroupModel gp in userGroups)
                {
                    if (gp.Id == grp.Id)
                    {
                        inUserList = true;
                        break;
                    }
                }

                if (inUserList)
                {
                    ExtLEDTreeNodeModel cn = new ExtLEDTreeNodeModel();
                    cn.Id = grp.Id;
                    cn.Text = grp.Name;
                    cn.Leaf = false;
                    cn.Children = GetLEDAndTree(grp.Id, filter, onlineSet);
                    nodes.Add(cn);
                }
                else
                {
                    var child = BuildTree(grp.Id, userGroups, filter, onlineSet);
                    if (child.Count > 0)
                    {
                        nodes.AddRange(child);
                    }
                }
            }
            // Only the top-level call, with the empty id, adds the default node, built from
            // screens whose group id is empty.
            if (nodeId == "")
            {
                inUserList = false;
                foreach (GroupModel gp in userGroups)
                {
                    if (gp.Id == "defaultGroup")
                    {
                        inUserList = true;
                        break;
                    }
                }
                if (inUserList)
                {
                    ExtLEDTreeNodeModel cn = new ExtLEDTreeNodeModel();
                    cn.Id = "defaultGroup";
                    cn.Text = Translate("default");
                    cn.Leaf = false;
                    List<LEDModel> leds = ledServ.FindByGroupId("");
                    List<ExtLEDTreeNodeModel> subNodes = new List<ExtLEDTreeNodeModel>();
                    foreach (LEDModel led in leds)
                    {
                        ExtLEDTreeNodeModel node = new ExtLEDTreeNodeModel();
                        // Base values are copied first, so the Id, Text, Leaf and Online set next
                        // override whatever was copied.
                        BaseAttibuteToSub(led, node);
                        node.Id = led.Id;
                        node.Text = led.Name;
                        node.Leaf = true;
                        // A screen is online when its DeviceId is in the snapshot. Example: a
                        // snapshot of just "d1" marks only the screen with DeviceId "d1".
                        node.Online = onlineSet.Contains(led.DeviceId);
                        if (filter(node))
                            subNodes.Add(node);
                    }
                    cn.Children = subNodes;
                    nodes.Add(cn);
                }
            }

            return nodes;
        }

        private List<ExtLEDTreeNodeModel> GetLEDAndTree(string nodeId, LEDFilter filter, List<string> onlineSet)
        {
            List<ExtLEDTreeNodeModel> nodes = new List<ExtLEDTreeNodeModel>();
            LEDService ledServ = ServiceManager.GetByType(typeof(LEDService)) as LEDService;
            GroupService grpServ = ServiceManager.GetByType(typeof(GroupService)) as GroupService;
            // A group's own screens come first, then its subgroups, and recursion continues until
            // a group has no children. Screens pass through the filter, while subgroups are always
            // added.
            List<LEDModel> leds = ledServ.FindByGroupId(nodeId);
            foreach (LEDModel led in leds)
            {
                ExtLEDTreeNodeModel node = new ExtLEDTreeNodeModel();
                BaseAttibuteToSub(led, node);
                node.Id = led.Id;
                node.Text = led.Name;
                node.Leaf = true;
                node.Online = onlineSet.Contains(led.DeviceId);
                if (filter(node))
                    nodes.Add(node);
            }

            List<GroupModel> grps = grpServ.GetChildrenByParentId(nodeId);
            foreach (GroupModel grp in grps)
            {
                ExtLEDTreeNodeModel cn = new ExtLEDTreeNodeModel();
                cn.Id = grp.Id;
                cn.Text = grp.Name;
                cn.Leaf = false;
                cn.Children = GetLEDAndTree(cn.Id, filter, onlineSet);
                nodes.Add(cn);
            }

            return nodes;
        }

        private void Delete(HttpRequest request, HttpResponse response)
        {
            string jsonLedIds = request.Params.Get("data");
            ResponseModel result = new ResponseModel();
            try
            {
                List<string> ledIds = JsonHelper.DeserializeObject<List<string>>(jsonLedIds);
                LEDService serv = ServiceManager.GetByType(typeof(LEDService)) as LEDService;
                UserModel user = HttpContext.Current.Session["USER"] as UserModel;
                // The screens are loaded before deleting, so their names are still available for
                // the log entries written afterwards.
                var leds =serv.FindByIds(ledIds);
                bool flag = serv.Delete(ledIds);
                result.First = flag;
                // One log entry per deleted screen is written, only when Delete reports success.
                // Errors here go in Third, not Fourth.
                if (flag)
                {
                    foreach (var item in leds)
                    {
                        serv.AddActionLog(new ActionLogModel() { Actions = Translate("Delete LED") + ": " + item.Name, Ip = ClientTool.GetIpAddress(), Time = DateTime.Now, Type = "ledlog", Account = user.Account, UserName = user.Name });
                    }
                }
            }
            catch (Exception err)
            {
                result.First = false;
                result.Third = err.Message;
            }

            ResponseWrite(result);
        }

        private void ChangeGroup(HttpRequest request, HttpResponse response)
        {
            string groupId = request.Params.Get("groupId");
            string ledIds = request.Params.Get("ledIds");
            ResponseModel result = new ResponseModel();
            try
            {
                List<string> ledIdList = JsonHelper.DeserializeObject<List<string>>(ledIds);
                LEDService serv = ServiceManager.GetByType(typeof(LEDService)) as LEDService;
                UserModel user = HttpContext.Current.Session["USER"] as UserModel;
                // AllocationGroup moves all listed screens to groupId. On success they are
                // reloaded to write one log entry per screen with the user's account and client
                // IP, and errors go in Third.
                bool flag = serv.AllocationGroup(ledIdList, groupId);
                result.First = flag;
                if(flag){
                    var leds = serv.FindByIds(ledIdList);
                    foreach(var item in leds){
                        serv.AddActionLog(new ActionLogModel() { Actions = Translate("Change LED Group") + ": " + item.Name, Ip = ClientTool.GetIpAddress(), Time = DateTime.Now, Type = "ledlog", Account=user.Account, UserName=user.Name });
                    }
                }
            }
            catch (Exception err)
            {
                result.First = false;
                result.Third = err.Message;
            }

            ResponseWrite(result);
        }
        #endregion

        /// <summary>
        /// 给定一个派生类的实例，将实例转换成基类的数据
        /// </summary>
        private void BaseAttibuteToSub(object baseObject, object subObject)
        {
            // Copies every public property of baseObject onto subObject by name, but only when the
            // runtime type of baseObject appears in subObject's chain of base types; otherwise
            // nothing is copied. Here it fills a tree node from a screen model before the node's
            // own fields are set.
            Type baseType = baseObject.GetType();
            Type subType = subObject.GetType();
            bool isSubType = false;
            // The walk starts at subType.BaseType, so identical types never match. Example:
            // copying an object onto another of the same class does nothing.
            for (Type type = subType.BaseType; type != null; type = type.BaseType)
            {
                if (type.Equals(baseType))
                {
                    isSubType = true;
                    break;
                }
            }
            if (!isSubType)
                return;
            var properties = baseType.GetProperties();
            foreach (var property in properties)
            {
                // Each property is read through the base type and written through the sub type
                // under the same name, which works because the sub type inherits those properties.
                var value = baseType.InvokeMember(property.Name, System.Reflection.BindingFlags.GetProperty, null, baseObject, null);
                subType.InvokeMember(property.Name, System.Reflection.BindingFlags.SetProperty, null, subObject, new object[] { value });
            }
        }

        /// <summary>
        /// 过滤LED树数据
        /// </summary>
        private delegate bool LEDFilter(ExtLEDTreeNodeModel LED);
    }
}
