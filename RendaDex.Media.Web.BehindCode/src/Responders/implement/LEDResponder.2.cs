/*
 * Handles LED device requests. Process trims and lowercases the action and dispatches to handlers
 * for the device tree, registration, regrouping, deletion, editing, power and time commands,
 * connection testing, scheduled power and sending text. Device records come from LEDService and
 * group records from GroupService. Commands go either through an LED engine client for devices
 * with one specific "model" attribute value, or through MediaServerTool.LEDTransit with a numeric
 * transit type. Every handler fills a ResponseModel, using First for success, Second for the
 * payload and Third or Fourth for messages, and writes it with ResponseWrite(res, false).
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.SessionState;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Service;
using RendaDex.Media.Serialization;
using RendaDex.Media.Constant;
using System.Net.NetworkInformation;
using RendaDex.Media.Net;
using RendaDex.Media.Model.File;
using RendaDex.Media.Web.BehindCode.Utility;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    public class LEDResponder : BaseResponder, IResponder
    {
        /// <summary>
        /// Each read creates a new engine client for WebConfiguration.LEDEngineAddress. Callers
        /// wrap it in using, so every client serves one command and is then disposed.
        /// </summary>
        public static LEDEngineAPI.LEDEngineWCF TryGetAppEngine
        { 
             get { return new LEDEngineAPI.LEDEngineWCF(WebConfiguration.LEDEngineAddress); }
        }

        #region IResponder 成员
        public string ID
        {
            get { return "LEDResponder"; }
        }
        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            string action = request.Params.Get("action");
            // Trimming and lowercasing make action matching case-insensitive. A null action stays
            // null, matches no case, and writes nothing.
            if (action != null) action = action.Trim().ToLower();
            switch (action)
            {
                case "loadalltree":
                    LoadAllTree(request, response);
                    break;
                case "add":
                    Add(request, response);
                    break;
                case "changegroup":
                    ChangeGroup(request, response);
                    break;
                case "delete":
                    Delete(request, response);
                    break;
                case "modify":
                    Modify(request, response);
                    break;
                // These four actions share BeforeDoSocket, which picks the transport from the
                // device's model attribute.
                case "shutdown":
                case "startup":
                case "adjusttime":
                case "cancelautopower":
                    BeforeDoSocket(action, request, response);
                    break;
                case "leddebug":
                    LedDebug(request, response);
                    break;
                case "openledconn":
                    OpenLedConn(request, response);
                    break;
                case "autopower":
                    AutoPower(request, response);
                    break;
                case "sendtext":
                    SendText(request, response);
                    break;
            }
        }

        private void SendText(HttpRequest request, HttpResponse response)
        {
            // "data" is a JSON LEDModel and "txt" is the text to send. LEDTransit's boolean result
            // goes to First and its ref error message to Fourth.
            string ledData = request.Params.Get("data");
            string text = request.Params.Get("txt");
            ResponseModel res = new ResponseModel();
            try
            {
                String errorMsg = null;
                var led = JsonHelper.DeserializeObject<LEDModel>(ledData);
                res.First = MediaServerTool.LEDTransit(2009, led, text, ref errorMsg);
                res.Fourth = errorMsg;
            }
            catch (Exception ex)
            {
                res.First = false;
                res.Fourth = ex.Message;
            }
            this.ResponseWrite(res, false);
        }

        private void OpenLedConn(HttpRequest request, HttpResponse response)
        {
            string ledData = request.Params.Get("ledData");
            ResponseModel res = new ResponseModel();
            try
            {
                var led = JsonHelper.DeserializeObject<LEDModel>(ledData);
                // The communicatemode attribute is forced to "network" on the posted device before
                // the connection is opened, whatever the client sent.
                led.Attributes.Add(new LEDAttributeModel { Name = "communicatemode", Value = "network" });
                var openled = MediaServerTool.OpenConnection(2007, led, null);
                // A null result from OpenConnection means the open failed. First is then false and
                // Fourth carries no message.
                bool open = openled != null;
                if (open)
                {
                    // If the returned DeviceId is not accepted by ObjectHelper.IsSWGuid, a fresh
                    // one is generated. The device id also becomes the display name.
                    if (!ObjectHelper.IsSWGuid(openled.DeviceId)) openled.DeviceId = ObjectHelper.NewSWGuid();
                    openled.Name = openled.DeviceId;
                    res.Second = openled;
                }
                res.First = open;
            }
            catch (Exception ex)
            {
                res.First = false;
                res.Fourth = ex.Message;
            }
            this.ResponseWrite(res, false);
        }

        private void BeforeDoSocket(string action, HttpRequest request, HttpResponse response)
        {
            ResponseModel res = new ResponseModel();
            string deviceId = request.Params.Get("deviceId");
            // In this method's validation failures, the message goes in Second, not Fourth.
            if (string.IsNullOrEmpty(deviceId))
            {
                res.First = false;
                res.Second = "deviceId is null or empty";
                this.ResponseWrite(res, false);
                return;
            }
            LEDService _ledservice = ServiceManager.GetByType(typeof(LEDService)) as LEDService;
            LEDModel led = _ledservice.FindByDeviceId(deviceId);
            if (led == null)
            {
                res.First = false;
                res.Second = "led is null";
                this.ResponseWrite(res, false);
                return;
            }
            string model = led.GetAttributeValueByName("model");
            // The model comparison ignores case. Matching devices are serialized to XML and sent
            // through the engine client, and the message returned by ref goes to Fourth.
            if (model != null && model.ToLower() == "yangbang".ToLower())
            {
                try
                {
                    using (LEDEngineAPI.LEDEngineWCF ledEngine = TryGetAppEngine)
                    {
                        bool ok = false;
                        string msg = "";
                        string xml = XmlHelper.GetOuterXml(led);
                        switch (action)
                        {
                            case "shutdown":
                                ok = ledEngine.Client.PowerOff(ref msg, xml);
                                break;
                            case "startup":
                                ok = ledEngine.Client.PowerOn(ref msg, xml);
                                break;
                            case "adjusttime":
                                ok = ledEngine.Client.ResizeTime(ref msg, xml);
                                break;
                            case "cancelautopower":
                                ok = ledEngine.Client.SetScreenCancelTimerPowerOnOff(ref msg, xml);
                                // Only after the device confirms the cancellation are the local
                                // "autopower" values cleared and saved with Modidfy. Modidfy's
                                // return value does not change First.
                                if (ok)
                                {
                                    foreach (LEDAttributeModel attr in led.Attributes)
                                    {
                                        if (attr.Name.ToLower() == "autopower".ToLower())
                                        {
                                            attr.Value = string.Empty;
                                        }
                                    }
                                    _ledservice.Modidfy(led, led.Attributes);
                                }
                                break;
                        }
                        res.First = ok;
                        res.Fourth = msg;
                    }
                }
                catch(Exception ex) {
                    res.First = false;
                    res.Fourth = ex.Message;
                }
                this.ResponseWrite(res, false);
            }
            else {
                // Other devices support only shutdown, startup and adjusttime, which map to
                // transit types 2003, 2004 and 2005. cancelautopower reaches default and is
                // reported as unsupported.
                string communicateMode = led.GetAttributeValueByName("communicatemode");
                switch (action)
                {
                    case "shutdown":
                        DoSocket(2003, communicateMode, request, response);
                        break;
                    case "startup":
                        DoSocket(2004, communicateMode, request, response);
                        break;
                    case "adjusttime":
                        DoSocket(2005, communicateMode, request, response);
                        break;
                    default:
                        res.First = false;
                        res.Second = "action is not supported by this led";
                        this.ResponseWrite(res, false);
                        break;
                }
            }
        }
        private void DoSocket(int transitType, string communicateMode, HttpRequest request, HttpResponse response)
        {
            ResponseModel res = new ResponseModel();
            res.First = true;
            res.Second = string.Empty;
            // The deviceId is re-read and the device looked up again here, independent of the
            // lookup BeforeDoSocket already did.
            string deviceId = request.Params.Get("deviceId");
            if (string.IsNullOrEmpty(deviceId))
            {
                res.First = false;
                res.Second = "deviceId is null or empty";
                this.ResponseWrite(res, false);
                return;
            }
            try
            {
                LEDService _ledservice = ServiceManager.GetByType(typeof(LEDService)) as LEDService;
                LEDModel led=_ledservice.FindByDeviceId(deviceId);
                string errorMsg = null;
                // In "network" mode First is true whatever LEDTransit returns, so only errorMsg
                // signals a problem. In any other mode First is LEDTransit's result.
                if (communicateMode == "network")
                {
                    MediaServerTool.LEDTransit(transitType, led, null, ref errorMsg);
                    res.First = true;
                }
                else {
                    res.First = MediaServerTool.LEDTransit(transitType, led, null, ref errorMsg);
                }
                res.Fourth = errorMsg;
            }
            catch (Exception ex)
            {
                res.First = false;
                res.Fourth = ex.Message;
            }
            this.ResponseWrite(res, false);
        }
        private void AutoPower(HttpRequest request, HttpResponse response)
        {
            ResponseModel res = new ResponseModel();
            res.First = true;
            res.Second = string.Empty;
            string deviceId = request.Params.Get("deviceId");
            string data = request.Params.Get("data");
            if (string.IsNullOrEmpty(deviceId))
            {
                res.First = false;
                res.Second = "deviceId is null or empty";
                this.ResponseWrite(res, false);
                return;
            }
            try
            {
                LEDService _ledservice = ServiceManager.GetByType(typeof(LEDService)) as LEDService;
                LEDModel led = _ledservice.FindByDeviceId(deviceId);
                // The XML is taken before the autopower attribute is updated. The engine path
                // therefore gets the schedule through the separate data argument, while the
                // LEDTransit path receives the updated model.
                string xml = XmlHelper.GetOuterXml(led);
                // A missing "autopower" attribute is added with the posted data. An existing one
                // is updated in place, and its LEDId is set either way.
                if (led.GetAttributeValueByName("autopower") == null)
                {
                    led.Attributes.Add(new LEDAttributeModel() { Name = "autopower", Value = data, LEDId = led.Id });
                }
                else {
                    LEDAttributeModel attra = led.GetAttributeByName("autopower");
                    attra.Value = data;
                    attra.LEDId = led.Id;
                }

                bool ok = false;
                string msg = null;
                string model = led.GetAttributeValueByName("model");
                if (model != null && model.ToLower() == "yangbang".ToLower())
                {
                    using (LEDEngineAPI.LEDEngineWCF ledEngine = TryGetAppEngine)
                    {
                        ok = ledEngine.Client.SetScreenTimerPowerOnOff(ref msg, xml, data);
                    }
                }
                else {
                    ok = MediaServerTool.LEDTransit(2006, led, null, ref msg);
                }
                res.Fourth = msg;
                // The stored attributes are saved only after the device accepts the schedule.
                // First then reflects the result of the save rather than the result of the
                // command.
                if (ok)
                {
                    ok = _ledservice.Modidfy(led, led.Attributes);
                }
                res.First = ok;
            }
            catch (Exception ex)
            {
                res.First = false;
                res.Fourth = ex.Message;
            }
            this.ResponseWrite(res, false);
        }

        private void LedDebug(HttpRequest request, HttpResponse response)
        {
            // "connLed" is deserialized as the device that LEDTransit addresses, and "ledData" as
            // the configuration sent to it as JSON.
            string data = request.Params.Get("connLed");
            string led = request.Params.Get("ledData");
            ResponseModel res = new ResponseModel();
            try
            {
                var conled = JsonHelper.DeserializeObject<LEDModel>(data);
                var dbled = JsonHelper.DeserializeObject<LEDModel>(led);
                // The same attribute instance is added to both models, so both carry
                // communicatemode "network".
                var attrc = new LEDAttributeModel { Name = "communicatemode", Value = "network" };
                dbled.Attributes.Add(attrc);
                conled.Attributes.Add(attrc);

                string message = string.Empty;
                // CheckLED runs first. If it rejects the IP, nothing is sent, and its message is
                // returned in Third.
                bool ok = CheckLED(dbled, out message);
                if (ok)
                {
                    String errorMsg = null;
                    res.First = MediaServerTool.LEDTransit(2008, conled, JsonHelper.SerializeObject(dbled,false), ref errorMsg);
                    res.Fourth = errorMsg;
                    res.Second = dbled;
                }
                else
                {
                    res.First = false;
                    res.Third = message;
                }
            }
            catch (Exception ex)
            {
                res.First = false;
                res.Fourth = ex.Message;
            }
            this.ResponseWrite(res, false);
        }

        private void Modify(HttpRequest request, HttpResponse response)
        {
            string data = request.Params.Get("ledData");
            string attrsdata = request.Params.Get("attrsData");
            ResponseModel res = new ResponseModel();
            try
            {
                LEDModel led = JsonHelper.DeserializeObject<LEDModel>(data);
                List<LEDAttributeModel> attrs = JsonHelper.DeserializeObject<List<LEDAttributeModel>>(attrsdata);
                LEDService _ledservice = ServiceManager.GetByType(typeof(LEDService)) as LEDService;
 
                // The response echoes the posted model and attributes in Second and Third,
                // whatever Modidfy returns.
                bool ok = _ledservice.Modidfy(led, attrs);
                res.First = ok;
                res.Second = led;
                res.Third = attrs;
                if (ok)
                {
                    // The stored device is re-read by DeviceId. Only a device whose
                    // communicatemode is "channeling" is then pushed with transit type 2001, and
                    // that push affects only Fourth, never First.
                    led = _ledservice.FindByDeviceId(led.DeviceId);
                    if ("channeling" == led.GetAttributeValueByName("communicatemode"))
                    {
                        String errorMsg = null;
                        MediaServerTool.LEDTransit(2001, led, JsonHelper.SerializeObject(led,false), ref errorMsg);
                        res.Fourth = errorMsg;
                    }
                }
            }
            catch (Exception ex)
            {
                res.First = false;
                res.Fourth = ex.Message;
            }
            this.ResponseWrite(res, false);
        }

        private bool CheckLED(LEDModel led, out string message)
        {
            string ip = led.GetAttributeValueByName("ip");
            LEDService _ledservice = ServiceManager.GetByType(typeof(LEDService)) as LEDService;
            var db = _ledservice.FindByNetWorkIP(ip);
            message = string.Empty;
            if (db != null)
            {
                if (db.DeviceId != led.DeviceId)
                {
                    message = string.Format(Translate("The same ip({0}) with led ({1})"), ip, db.Name);
                    return false;
                }
                else return true;
            }
            else {
                try
                {
                    System.Net.IPAddress check = System.Net.IPAddress.Parse(ip);
                    try
                    {
                        // Errors from Ping are swallowed by the inner catch, so a failed ping
                        // counts as a free address, just like a timeout.
                        using (Ping pingSender = new Ping())
                        {
                            PingReply reply = pingSender.Send(check, 10);
                            if (reply.Status == IPStatus.Success)
                            {
                                message = string.Format(Translate("IP ({0}) is occupied"), ip);
                                return false;
                            }
                        }

                    }
                    catch { }
                }
                catch {
                    message = Translate("The IP format is not correct");
                    return false;
                }
            }
            return true;
        }
        private void Add(HttpRequest request, HttpResponse response)
        {
            string data = request.Params.Get("data");
            ResponseModel res = new ResponseModel();
            try
            {
                LEDModel led = JsonHelper.DeserializeObject<LEDModel>(data);
                LEDService _ledservice = ServiceManager.GetByType(typeof(LEDService)) as LEDService;
                // Register's result goes to First, and the posted model is echoed back in Second.
                res.First = _ledservice.Register(led);
                res.Second = led;
            }
            catch (Exception ex)
            {
                res.First = false;
                res.Fourth = ex.Message;
            }
            this.ResponseWrite(res, false);
        }

        /// <summary>
        /// Predicate applied to LED leaf nodes only. Group nodes are never filtered, so a group
        /// stays in the tree even when all its devices are filtered out.
        /// </summary>
        private delegate bool LEDFilter(ExtLEDTreeNodeModel LED);
        private void LoadAllTree(HttpRequest request, HttpResponse response)
        {
            ResponseModel res = new ResponseModel();
            // state "all" keeps every device and "online" keeps online devices. Any other value,
            // including a missing one, keeps offline devices only.
            string state = request.Params.Get("state");
            List<string> codeList = SplitStr(request.Params.Get("code"));

            // A non-empty code list also restricts leaves to devices whose Code is listed.
            // Example: state=online and code="A1, B2" keep a device only if its Code is A1 or B2
            // and it is online.
            LEDFilter filter = (ExtLEDTreeNodeModel LED) =>
            {
                if (state == "all")
                {
                    if (codeList.Count > 0)
                    {
                        if (codeList.Count > 0 && !codeList.Contains(((LEDModel)LED).Code))
                        {
                            return false;
                        }
                        else
                        {
                            return true;
                        }
                    }
                    else
                        return true;
                }
                else if (state == "online")
                {
                    if (codeList.Count > 0)
                    {
                        if (codeList.Count > 0 && !codeList.Contains(((LEDModel)LED).Code))
                        {
                            return false;
                        }
                        else
                        {
                            return LED.Online;
                        }
                    }
                    else
                        return LED.Online;
                }
                else {
                    if (codeList.Count > 0)
                    {
                        if (codeList.Count > 0 && !codeList.Contains(((LEDModel)LED).Code))
                        {
                            return false;
                        }
                        else
                        {
                            return !LED.Online;
                        }
                    }
                    else
                        return !LED.Online;
                }
            };

            ExtLEDTreeNodeModel rootnode = new ExtLEDTreeNodeModel();
            ((LEDModel)rootnode).Id = "root";
            rootnode.Text = "/";
            try
            {

                List<GroupModel> uGroups = new List<GroupModel>();
                UserModel user = System.Web.HttpContext.Current.Session["USER"] as UserModel;
                UserService us = ServiceManager.GetByType(typeof(UserService)) as UserService;
                // System accounts see every group, and other users see only their assigned groups.
                if (SystemUserConfiguration.HasAccount(user.Account))
                {
                    uGroups = us.FindAllGroup();
                }
                else
                {
                    uGroups = us.FindGroup(user.Id);
                }
                // The pseudo-group "defaultGroup" is always appended, so BuildTree always adds the
                // "default" node for devices with no group.
                uGroups.Add(new GroupModel { Id = "defaultGroup" });

                // The set of online device ids is fetched once and shared by every level of the
                // tree build.
                List<string> onlieSet = MediaServerTool.GetOnlineLED();

                List<ExtLEDTreeNodeModel> list = BuildTree("", uGroups, filter, onlieSet);
                rootnode.Children = list;
                res.First = true;
                res.Second = rootnode;
            }
            catch (Exception ex)
            {
                string msg = ex.Message;
            }

            this.ResponseWrite(res,false);
        }
        /// <summary>
        /// Walks groups like GroupResponder's tree. A granted group becomes a node whose full
        /// contents come from GetLEDAndTree with no further permission checks. A group that is not
        /// granted is skipped, but its granted descendants are lifted into this level.
        /// </summary>
        private List<ExtLEDTreeNodeModel> BuildTree(string nodeId, List<GroupModel> userGroups,LEDFilter filter ,List<string> onlineSet)
        {
            GroupService _groupservice = ServiceManager.GetByType(typeof(GroupService)) as GroupService;
            List<ExtLEDTreeNodeModel> nodelist = new List<ExtLEDTreeNodeModel>();

            #region 先根递归目录
            LEDService _ledservice=ServiceManager.GetByType(typeof(LEDService)) as LEDService;
            var groups = _groupservice.GetChildrenByParentId(nodeId);
            foreach (var group in groups)
            {
                bool hasGet = false;
                foreach (GroupModel ug in userGroups)
                {
                    if (ug.Id == group.Id)
                    {
                        hasGet = true;
                        break;
                    }
                }
                if (hasGet)
                {
                    ExtLEDTreeNodeModel sub = new ExtLEDTreeNodeModel();
                    ((LEDModel)sub).Id = group.Id;
                    sub.Text = group.Name;
                    sub.Leaf = false;
                    var subList = GetLEDAndTree(group.Id, filter,onlineSet);
                    sub.Children = subList;
                    nodelist.Add(sub);
                }
                else {
                    var subNodes=BuildTree(group.Id, userGroups, filter, onlineSet);
                    if (subNodes.Count > 0)
                    {
                        nodelist.AddRange(subNodes);
                    }
                }
            }
            #endregion

            // Only the top-level call, with an empty nodeId, adds the "default" node. It holds
            // devices whose group id is empty, filtered like any other leaves.
            if (nodeId == "")
            {
                bool hasGet = false;
                foreach (GroupModel ug in userGroups)
                {
                    if (ug.Id == "defaultGroup")
                    {
                        hasGet = true;
                        break;
                    }
                }
                if (hasGet)
                {
                    ExtLEDTreeNodeModel defalt = new ExtLEDTreeNodeModel();
                    ((LEDModel)defalt).Id = "defaultGroup";
                    defalt.Text = Translate("default");
                    defalt.Leaf = false;
                    List<LEDModel> dleds = _ledservice.FindByGroupId("");
                    List<ExtLEDTreeNodeModel> defList = new List<ExtLEDTreeNodeModel>();
                    foreach (var led in dleds)
                    {
                        ExtLEDTreeNodeModel subled = new ExtLEDTreeNodeModel();
                        BaseAttibuteToSub(led, subled);
                        ((LEDModel)subled).Id = led.Id;
                        subled.Text = led.Name;
                        subled.Leaf = true;
                        subled.Online = onlineSet.Contains(led.DeviceId);
                        if (filter(subled))
                            defList.Add(subled);
                    }
                    defalt.Children = defList;
                    nodelist.Add(defalt);
                }
            }
            return nodelist;
        }
        private List<ExtLEDTreeNodeModel> GetLEDAndTree(string nodeId, LEDResponder.LEDFilter filter, List<string> onlineSet)
        {
            // Lists a group's devices first, filtered, then its subgroups, recursing through every
            // level. Each level therefore shows devices before subgroups.
            List<ExtLEDTreeNodeModel> list = new List<ExtLEDTreeNodeModel>();
            LEDService _ledservice=ServiceManager.GetByType(typeof(LEDService)) as LEDService;
            GroupService _groupservice = ServiceManager.GetByType(typeof(GroupService)) as GroupService;
            var leds=_ledservice.FindByGroupId(nodeId);
            foreach (var led in leds)
            {
                ExtLEDTreeNodeModel sub = new ExtLEDTreeNodeModel();
                // The device's properties are copied onto the tree node by reflection before the
                // tree-specific Id, Text, Leaf and Online fields are set.
                BaseAttibuteToSub(led, sub);
                ((LEDModel)sub).Id = led.Id;
                sub.Text = led.Name;
                sub.Leaf = true;
                sub.Online = onlineSet.Contains(led.DeviceId);
                if (filter(sub))
                    list.Add(sub);
            }
            var groups=_groupservice.GetChildrenByParentId(nodeId);
            foreach (var group in groups)
            {
                ExtLEDTreeNodeModel sub = new ExtLEDTreeNodeModel();
                ((LEDModel)sub).Id = group.Id;
                sub.Text = group.Name;
                sub.Leaf = false;
                sub.Children = GetLEDAndTree(((LEDModel)sub).Id, filter, onlineSet);
                list.Add(sub);
            }
            return list;
        }
        private void Delete(HttpRequest request, HttpResponse response)
        {
            string data = request.Params.Get("data");
            ResponseModel res = new ResponseModel();
            try
            {
                List<string> ledIds = JsonHelper.DeserializeObject<List<string>>(data);
                LEDService _ledservice = ServiceManager.GetByType(typeof(LEDService)) as LEDService;
                UserModel user = System.Web.HttpContext.Current.Session["USER"] as UserModel;
                // Devices are read before deletion so their names are still available for the
                // per-device log entries. Errors in this handler go to Third rather than Fourth.
                var leds = _ledservice.FindByIds(ledIds);
                bool ok = _ledservice.Delete(ledIds);
                res.First = ok;
                if (ok)
                {
                    foreach (var led in leds)
                    {
                        _ledservice.AddActionLog(new ActionLogModel
                        {
                            Actions = Translate("Delete LED") + ": " + led.Name,
                            Ip = ClientTool.GetIpAddress(),
                            Time = DateTime.Now,
                            Type = "ledlog",
                            Account = user.Account,
                            UserName = user.Name
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                res.First = false;
                res.Third = ex.Message;
            }
            this.ResponseWrite(res, false);
        }
        private void ChangeGroup(HttpRequest request, HttpResponse response)
        {
            string groupId = request.Params.Get("groupId");
            string ids = request.Params.Get("ledIds");
            ResponseModel res = new ResponseModel();
            try
            {
                List<string> ledIds = JsonHelper.DeserializeObject<List<string>>(ids);
                LEDService _ledservice = ServiceManager.GetByType(typeof(LEDService)) as LEDService;
                UserModel user = System.Web.HttpContext.Current.Session["USER"] as UserModel;

                // AllocationGroup moves all listed devices to groupId. Devices are read afterwards
                // only to log their names.
                bool ok = _ledservice.AllocationGroup(ledIds, groupId);
                res.First = ok;
                if (ok)
                {
                    var leds = _ledservice.FindByIds(ledIds);
                    foreach (var led in leds)
                    {
                        _ledservice.AddActionLog(new ActionLogModel
                        {
                            Actions = Translate("Change LED Group") + ": " + led.Name,
                            Ip = ClientTool.GetIpAddress(),
                            Time = DateTime.Now,
                            Type = "ledlog",
                            Account = user.Account,
                            UserName = user.Name
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                res.First = false;
                res.Third = ex.Message;
            }
            this.ResponseWrite(res, false);
        }
        #endregion
        #region private
        /// <summary>
        /// Splits on commas, trims each part and drops blank parts. Example: " A1, ,B2 " gives
        /// ["A1","B2"], and a null or blank input gives an empty list.
        /// </summary>
        private static List<string> SplitStr(string code)
        {
            List<string> list = new List<string>();
            if (string.IsNullOrWhiteSpace(code))
            {
                return list;
            }
            string[] ary = code.Split(new Char[] { ',' });
            for (int i = 0; i < ary.Length; i++)
            {
                string p = ary[i].Trim();
                if (!string.IsNullOrWhiteSpace(p))
                {
                    list.Add(p);
                }
            }
            return list;
        }
        /// <summary>
        /// Copies every public property of baseObject onto subObject by name, using reflection.
        /// This happens only when subObject's type derives from baseObject's runtime type. The
        /// ancestor walk starts at subType.BaseType, so two objects of the same type copy nothing.
        /// </summary>
        private void BaseAttibuteToSub(Object baseObject, Object subObject)
        {
            Type baseType = baseObject.GetType();
            Type subType = subObject.GetType();
            bool isSub = false;
            Type subCType = subType.BaseType;
            while (subCType != null)
            {
                if (subCType == baseType)
                {
                    isSub = true;
                    break;
                }
                subCType = subCType.BaseType;
            }
            if (!isSub)
                return;
            PropertyInfo[] ps = baseType.GetProperties();
            foreach (PropertyInfo p in ps)
            {
                var obj = baseType.InvokeMember(p.Name,
                        BindingFlags.GetProperty,
                        null,
                        baseObject,
                        null);

                subType.InvokeMember(p.Name,
                            BindingFlags.SetProperty,
                            null,
                            subObject,
                            new Object[] { obj });
            }
        }
        #endregion
    }
}
