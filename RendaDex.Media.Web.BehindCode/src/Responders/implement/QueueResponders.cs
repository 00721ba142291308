/*
 * Serves two request handlers that each pick an operation from the lowercased "action" request
 * parameter and reply with one ResponseModel through ResponseWrite. QueueDebugResponder runs a set
 * of setup checks across the queue config, business type, user, window and print config services.
 * It merges the findings into one HTML report, and it also runs a trial ticket draw for a given
 * type and time. QueueMonitoringResponder turns optional filter parameters into a chain of " and
 * ..." SQL condition clauses, with asterisk wildcards, and pages through QueueMonitoringService.
 * In every reply First is the success flag, Second the payload, Third a total count where there is
 * one, and Fourth the error text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Service;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.ServiceModel;
using RendaDex.Media.Serialization;
using Queue.Helper;
namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    /// <summary>
    /// 排队调试响应器
    /// </summary>
    public class QueueDebugResponder : BaseResponder, IResponder
    {
        /// <summary>
        /// Fixed key that this responder exposes through IResponder.
        /// </summary>
        public string ID
        {
            get { return "queuedebug"; }
        }

        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;

            // The action is lowercased, so matching ignores case. An action that matches no case
            // falls through the switch, and no response is written.
            string action = request.Params.Get("action").ToLower();

            switch (action)
            {
                case "checkall":
                    CheckAll(request, response);
                    break;
                case "checktaketicket":
                    CheckTakeTicket(request, response);
                    break;
            }
        }

        /// <summary>
        /// 排队配置服务
        /// </summary>
        private QueueConfigService configService
        {
            // Each access resolves the service again from ServiceManager. The "as" cast gives
            // null, rather than throwing, if the registered object is not of the requested type.
            get { return (ServiceManager.GetByType(typeof(QueueConfigService)) as QueueConfigService); }
        }

        /// <summary>
        /// 业务类型服务
        /// </summary>
        private QueueServerTypeService serverTypeService
        {
            get { return ServiceManager.GetByType(typeof(QueueServerTypeService)) as QueueServerTypeService; }
        }

        /// <summary>
        /// 人员管理服务
        /// </summary>
        private QueueUserService userService
        {
            get { return ServiceManager.GetByType(typeof(QueueUserService)) as QueueUserService; }
        }

        /// <summary>
        /// 窗口管理服务
        /// </summary>
        private QueueWinService winService
        {
            get { return ServiceManager.GetByType(typeof(QueueWinService)) as QueueWinService; }
        }

        /// <summary>
        /// 排队打印配置服务
        /// </summary>
        private QueuePrintConfigService printConfigService
        {
            get { return ServiceManager.GetByType(typeof(QueuePrintConfigService)) as QueuePrintConfigService; }
        }

        /// <summary>
        /// 排队调试服务
        /// </summary>
        private QueueDebugService debugService
        {
            get { return ServiceManager.GetByType(typeof(QueueDebugService)) as QueueDebugService; }
        }

        /// <summary>
        /// Each section collects its findings in its own StringBuilder, which stays empty while
        /// nothing is wrong. Empty sections are filled with a "no error" line at the end, so every
        /// section always shows in the report. Any problems found still count as success (First =
        /// true) with the report in Second. First is false, with the text in Fourth, only when an
        /// exception stops the checks.
        /// </summary>
        private void CheckAll(HttpRequest request, HttpResponse response)
        {
            ResponseModel rm = new ResponseModel();
            try
            {
                StringBuilder allError = new StringBuilder();

                StringBuilder queueConfigError = new StringBuilder();
                StringBuilder serverError = new StringBuilder();
                StringBuilder userError = new StringBuilder();
                StringBuilder winError = new StringBuilder();
                StringBuilder printError = new StringBuilder();

                #region 排队配置

                // Flags filled from the global config rows below. Later checks in this method and
                // in the window section read them.
                bool isVirtualCall = false;
                bool isPhysicalCall = false;

                bool isDetailCall = false;
                bool isDetailWork = false;
                bool isDetailRegister = false;
                bool isDetailPause = false;

                bool isServer = false;

                // Rows are matched by SysName, and the row's MoreInfo text carries its value.
                var configs = configService.LoadGlobal();
                foreach (var item in configs)
                {
                    // Rows with blank MoreInfo are skipped before bool.Parse and JSON parsing see
                    // them. Non-blank text that is neither a boolean nor JSON as expected throws,
                    // and the generic catch below reports it.
                    if (string.IsNullOrWhiteSpace(item.MoreInfo)) continue;

                    // bool.Parse ignores case, so "True" and "true" both enable the caller. Any
                    // other text throws FormatException.
                    if (item.SysName == "virtualCall" && bool.Parse(item.MoreInfo))
                        isVirtualCall = true;

                    if (item.SysName == "physicalCall" && bool.Parse(item.MoreInfo))
                        isPhysicalCall = true;

                    // MoreInfo here is a JSON array of objects with state, first and second
                    // fields. An entry counts only if first and second are both non-blank. For
                    // example, {"state":"Call","first":"A","second":"B"} sets isDetailCall,
                    // because state is lowercased before the compare.
                    if (item.SysName == "screenTypeData")
                    {
                        JArray jarr = (JArray)JsonConvert.DeserializeObject(item.MoreInfo);
                        foreach (var json in jarr)
                        {
                            string dataState = json["state"].ToString();
                            string dataFirst = json["first"].ToString();
                            string dataSecond = json["second"].ToString();

                            if (string.IsNullOrWhiteSpace(dataFirst) || string.IsNullOrWhiteSpace(dataSecond)) continue;

                            if (dataState.ToLower() == "call")
                                isDetailCall = true;

                            if (dataState.ToLower() == "work")
                                isDetailWork = true;

                            if (dataState.ToLower() == "free")
                                isDetailWork = true;

                            if (dataState.ToLower() == "pause")
                                isDetailPause = true;
                        }
                    }

                    // Any non-empty array counts as a configured call server. The array elements
                    // are not inspected.
                    if (item.SysName == "serverConfigData")
                    {
                        JArray jarr = (JArray)JsonConvert.DeserializeObject(item.MoreInfo);
                        if (jarr.Count > 0)
                            isServer = true;
                    }
                }

                // Fails only when neither caller kind is enabled. Enabling either one is enough.
                if (!isVirtualCall && !isPhysicalCall)
                    queueConfigError.AppendFormat("[{0}] {1}<br/>", GetAlertStyle("排队配置"), GetErrorStyle("未设置启用硬件或软件呼叫器"));

                // One valid screen text entry for any state is enough to pass this check.
                if (!isDetailCall && !isDetailWork && !isDetailRegister && !isDetailPause)
                    queueConfigError.AppendFormat("[{0}] {1}(不使用LED窗口屏请忽略)<br/>", GetAlertStyle("排队配置"), GetErrorStyle("屏幕配置文字未填写完整"));

                // A caller port binding is required only when physical calls are enabled. With
                // only virtual calls, this check never fires.
                if (isPhysicalCall && !isServer)
                    queueConfigError.AppendFormat("[{0}] {1}(不使用硬件呼叫器请忽略)<br/>", GetAlertStyle("排队配置"), GetErrorStyle("叫号服务器配置中未绑定硬件呼叫器端口"));

                #endregion

                #region 业务类型

                // Only an empty result is reported here. The same list is reused below to find
                // types with no window.
                var serverTypes = serverTypeService.FindCombo(null);
                if (serverTypes.Objs.Count == 0)
                    serverError.AppendFormat("[{0}] {1}<br/>", GetAlertStyle("业务类型"), GetErrorStyle("未添加业务"));

                #endregion

                #region 人员管理

                var users = userService.FindCombo(null, null);
                if (users.Objs.Count == 0)
                    userError.AppendFormat("[{0}] {1}<br/>", GetAlertStyle("人员管理"), GetErrorStyle("未添加人员"));

                #endregion

                #region 人员和窗口关联

                // Asking for one page of size int.MaxValue, starting at 0, returns every window,
                // so all of them are checked.
                var wins = winService.FindPage(0, int.MaxValue, null, null);
                if (wins.Objs.Count == 0)
                {
                    // With no windows, the whole else branch is skipped, including the
                    // type-to-window and user-to-window checks. A missing window is then the only
                    // window-related finding.
                    winError.AppendFormat("[{0}] {1}<br/>", GetAlertStyle("排队窗口"), GetErrorStyle("未添加窗口"));
                }
                else
                {
                    // Each list collects the display labels of windows that lack one device ID or
                    // binding. Each list becomes one report line.
                    List<string> AllCall = new List<string>();
                    List<string> AllLed = new List<string>();

                    List<string> AllCentralized = new List<string>();
                    List<string> AllEvaluating = new List<string>();

                    List<string> AllType = new List<string>();
                    List<string> AllUser = new List<string>();

                    // Both link tables are loaded once, before the loop. Each window then scans
                    // them with Count, so the work grows with windows times links.
                    List<queuewin2servertype> win2types = winService.GetQueueWin2ServerTypes();
                    List<queuewin2user> win2users = winService.GetQueueWin2Users();

                    foreach (var win in wins.Objs)
                    {
                        // Label format is "Name(Number)" with the number in grey. For example,
                        // window "Desk" with number 3 becomes Desk(<font
                        // style="color:#888;">3</font>).
                        string winstr = string.Format("{0}({1})", win.WinName, "<font style=\"color:#888;\">" + win.WinNumber + "</font>");

                        if (string.IsNullOrWhiteSpace(win.CallID))
                            AllCall.Add(winstr);

                        if (string.IsNullOrWhiteSpace(win.LEDID))
                            AllLed.Add(winstr);

                        if (string.IsNullOrWhiteSpace(win.ShowNumID))
                            AllCentralized.Add(winstr);

                        if (string.IsNullOrWhiteSpace(win.EvaluatingID)) 
                            AllEvaluating.Add(winstr);

                        // A window counts as unbound when no link row carries its WinID.
                        if( win2types.Count(o=>o.WinID==win.WinID)  == 0)
                            AllType.Add(winstr);

                        if(win2users.Count(o=>o.WinID == win.WinID) == 0)
                            AllUser.Add(winstr);
                    }

                    // A missing caller is reported only when physical calls are enabled. The LED,
                    // centralized screen and evaluator gaps below are always listed, with a hint
                    // to ignore them if that device is not used.
                    if (isPhysicalCall && AllCall.Count > 0)
                        winError.AppendFormat("[{0}] {1}(不需要硬件呼叫器请忽略): <br/>{2}<br/>", GetAlertStyle("排队窗口"), GetErrorStyle("以下窗口没有设置呼叫器"), string.Join(" , ", AllCall) + "<br/>");

                    if (AllLed.Count > 0)
                        winError.AppendFormat("[{0}] {1}(不需要窗口屏请忽略): <br/>{2}<br/>", GetAlertStyle("排队窗口"), GetErrorStyle("以下窗口没有设置窗口屏"), string.Join(" , ", AllLed) + "<br/>");

                    if (AllCentralized.Count > 0)
                        winError.AppendFormat("[{0}] {1}(不需要集中屏请忽略): <br/>{2}<br/>", GetAlertStyle("排队窗口"), GetErrorStyle("以下窗口没有设置集中屏"), string.Join(" , ", AllCentralized) + "<br/>");

                    if (AllEvaluating.Count > 0)
                        winError.AppendFormat("[{0}] {1}(不需要评价器请忽略): <br/>{2}<br/>", GetAlertStyle("排队窗口"), GetErrorStyle("以下窗口没有设置评价器"), string.Join(" , ", AllEvaluating) + "<br/>");

                    if (AllType.Count > 0)
                        winError.AppendFormat("[{0}] {1}: <br/>{2}<br/>", GetAlertStyle("排队窗口"), GetErrorStyle("以下窗口没有绑定业务"), string.Join(" , ", AllType) + "<br/>");

                    if (AllUser.Count > 0)
                        winError.AppendFormat("[{0}] {1}(不需要登录用户请忽略): <br/>{2}<br/>", GetAlertStyle("排队窗口"), GetErrorStyle("以下窗口没有绑定人员"), string.Join(" , ", AllUser) + "<br/>");

                    #region 业务和窗口关联
                    // Reverse check, by type: each business type that no window link references is
                    // listed under the business type section, not the window section.
                    List<string> AllServerType = new List<string>();
                    foreach (var type in serverTypes.Objs)
                    {
                        if (win2types.Count(o => o.TypeID == type.TypeID) == 0)
                            AllServerType.Add(string.Format("{0}({1})", type.TypeName, "<font style=\"color:#888;\">" + type.TypeID + "</font>"));
                    }

                    if (AllServerType.Count > 0)
                        serverError.AppendFormat("[{0}] {1}: <br/>{2}<br/>", GetAlertStyle("业务类型"), GetErrorStyle("以下业务类型没有和窗口绑定"), string.Join(" , ", AllServerType) + "<br/>");
                    #endregion

                    #region 人员和窗口关联
                    // Reverse check, by user: each user that no window link references is listed
                    // by name and account under the user section.
                    List<string> AllUserName = new List<string>();
                    foreach (var user in users.Objs)
                    {
                        if (win2users.Count(o => o.UserID == user.UserID) == 0)
                            AllUserName.Add(string.Format("{0}({1})", user.UserName, "<font style=\"color:#888;\">" + user.Account + "</font>"));
                    }

                    if (AllUserName.Count > 0)
                        userError.AppendFormat("[{0}] {1}: <br/>{2}<br/>", GetAlertStyle("人员管理"), GetErrorStyle("以下人员没有和窗口绑定"), string.Join(" , ", AllUserName) + "<br/>");

                    #endregion
                }

                #endregion

                #region 打印配置

                // An empty list gives one message. Otherwise, at least one entry must have N1
                // equal to 1, or a second kind of message is added.
                var printConfigs = printConfigService.FindAllSimple();
                if (printConfigs.Count == 0)
                    printError.AppendFormat("[{0}] {1}", GetAlertStyle("打印配置"), GetErrorStyle("未添加打印配置"));
                else if (printConfigs.Count(o => o.N1 == 1) == 0)
                    printError.AppendFormat("[{0}] {1}<br/>", GetAlertStyle("打印配置"), GetErrorStyle("未启用任何配置"));

                #endregion

                #region 输出

                // Sections that are still empty get a "no error" line, so the report always has
                // all five sections, in a fixed order.
                if (queueConfigError.Length == 0)
                    queueConfigError.AppendFormat("[{0}] 未发现错误<br/>", GetAlertStyle("排队配置"));

                if (serverError.Length == 0)
                    serverError.AppendFormat("[{0}] 未发现错误<br/>", GetAlertStyle("业务类型"));

                if (userError.Length == 0)
                    userError.AppendFormat("[{0}] 未发现错误<br/>", GetAlertStyle("人员管理"));

                if (winError.Length == 0)
                    winError.AppendFormat("[{0}] 未发现错误<br/>", GetAlertStyle("人员排队窗口管理"));

                if (printError.Length == 0)
                    printError.AppendFormat("[{0}] 未发现错误<br/>", GetAlertStyle("打印配置"));

                // Report header: a divider line, then the server's current local time, then a
                // blank line.
                allError.Append("------------------------------------------<br/><br/>");
                allError.Append(DateTime.Now.ToString("yyy-MM-dd HH:mm:ss"));
                allError.Append("<br/>");
                allError.Append("<br/>");

                allError.Append(queueConfigError.ToString());
                allError.Append("<br/>");
                allError.Append(serverError.ToString());
                allError.Append("<br/>");
                allError.Append(userError.ToString());
                allError.Append("<br/>");
                allError.Append(winError.ToString());
                allError.Append("<br/>");
                allError.Append(printError.ToString());
                allError.Append("<br/>");

                // The report goes in Second with First = true, whether or not any problems were
                // listed.
                rm.First = true;
                rm.Second = allError.ToString();
            }
            catch (EndpointNotFoundException endEx)
            {
                StringBuilder allError = new StringBuilder();
                allError.Append("------------------------------------------<br/><br/>");
                allError.Append(DateTime.Now.ToString("yyy-MM-dd HH:mm:ss"));
                allError.Append("<br/>");
                allError.Append("<br/>");
                allError.Append(GetErrorStyle("Queue进程未开启"));
                allError.Append("<br/>");
                allError.Append(endEx.Message);
                allError.Append("<br/>");

                rm.First = false;
                rm.Fourth = allError.ToString();
            }
            catch (Exception ex)
            {
                StringBuilder allError = new StringBuilder();
                allError.Append("------------------------------------------<br/><br/>");
                allError.Append(DateTime.Now.ToString("yyy-MM-dd HH:mm:ss"));
                allError.Append("<br/>");
                allError.Append("<br/>");
                allError.Append(GetErrorStyle(ex.Message));
                allError.Append("<br/>");

                rm.First = false;
                rm.Fourth = allError.ToString();
            }
            #endregion

            // All three outcomes fall through to this single write, so every call gets exactly one
            // response.
            ResponseWrite(rm, false);
        }

        /// <summary>
        /// Validates typeid and time, then asks the debug service to draw a ticket as if taken at
        /// that time. The two validation failures write their own response and return early. They
        /// return plain text in Fourth, not the HTML report.
        /// </summary>
        private void CheckTakeTicket(HttpRequest request, HttpResponse response)
        {
            ResponseModel rm = new ResponseModel();
            try
            {
                string typeid = request.Params.Get("typeid");
                string time = request.Params.Get("time");

                if (string.IsNullOrEmpty(typeid))
                {
                    rm.First = false;
                    rm.Fourth ="业务类型不能为空";

                    ResponseWrite(rm, false);
                    return;
                }

                DateTime dt;
                // DateTime.TryParse uses the server's current culture, so the accepted formats
                // depend on that culture. A missing time parameter fails here as well.
                if (!DateTime.TryParse(time, out dt))
                {
                    rm.First = false;
                    rm.Fourth = "时间格式错误";

                    ResponseWrite(rm, false);
                    return;
                }

                string resultStr;
                queuerecord result = debugService.TakeTicketTest(typeid, dt);
                // A null record means no ticket was issued. This is still a successful call: First
                // stays true and Second shows the failure in red.
                if (result != null)
                {
                    resultStr = "所取号码为: " + result.Queue;
                }
                else
                {
                    resultStr = GetErrorStyle("取号失败");
                }

                StringBuilder allError = new StringBuilder();
                allError.Append("------------------------------------------<br/><br/>");
                allError.Append(DateTime.Now.ToString("yyy-MM-dd HH:mm:ss"));
                allError.Append("<br/>");
                allError.Append("<br/>");
                allError.Append(resultStr);
                allError.Append("<br/>");

                rm.First = true;
                rm.Second = allError.ToString();
            }
            catch (EndpointNotFoundException endEx)
            {
                StringBuilder allError = new StringBuilder();
                allError.Append("------------------------------------------<br/><br/>");
                allError.Append(DateTime.Now.ToString("yyy-MM-dd HH:mm:ss"));
                allError.Append("<br/>");
                allError.Append("<br/>");
                allError.Append(GetErrorStyle("Queue进程未开启"));
                allError.Append("<br/>");
                allError.Append(endEx.Message);
                allError.Append("<br/>");

                rm.First = false;
                rm.Fourth = allError.ToString();
            }
            catch (Exception ex)
            {
                StringBuilder allError = new StringBuilder();
                allError.Append("------------------------------------------<br/><br/>");
                allError.Append(DateTime.Now.ToString("yyy-MM-dd HH:mm:ss"));
                allError.Append("<br/>");
                allError.Append("<br/>");
                allError.Append(GetErrorStyle(ex.Message));
                allError.Append("<br/>");

                rm.First = false;
                rm.Fourth = allError.ToString();
            }

            ResponseWrite(rm, false);
        }

        /// <summary>
        /// Wraps the text in an inline red font tag, used for each finding.
        /// </summary>
        private string GetErrorStyle(string text)
        {
            return string.Format("<font style=\"color:red;\">{0}</font>", text);
        }

        /// <summary>
        /// Wraps the text in a blue bold font tag, used for section labels in square brackets.
        /// </summary>
        private string GetAlertStyle(string text)
        {
            return string.Format("<font style=\"color:blue;font-weight: bold;\">{0}</font>", text);
        }
    }

    /// <summary>
    /// 排队业务监控
    /// </summary>
    public class QueueMonitoringResponder : BaseResponder, IResponder
    {
        /// <summary>
        /// Fixed key that this responder exposes through IResponder.
        /// </summary>
        public string ID
        {
            get { return "queuemonitoring"; }
        }

        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;

            // Lowercased action selects one of three monitoring queries. Any other value writes no
            // response.
            string action = request.Params.Get("action").ToLower();

            switch (action)
            {
                case "getqueuemonitoring":
                    GetQueueMonitoring(request, response);
                    break;
                case "getwindowmonitoring":
                    GetWindowMonitoring(request, response);
                    break;
                case "getglobalmonitoring":
                    GetGlobalMonitoring(request, response);
                    break;
            }
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a single-quoted SQL literal. For
        /// example, O'Neil becomes O''Neil. A null input stays null, and the IsNullOrEmpty checks
        /// below then skip that filter.
        /// </summary>
        private string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Each filter that is present adds a clause starting with " and ", so clauses chain in any
        /// order. The same condition string goes to the count query and the page query, so Third
        /// (the total) and Second (the page rows) are filtered the same way.
        /// </summary>
        private void GetQueueMonitoring(HttpRequest request, HttpResponse response)
        {
            ResponseModel rm = new ResponseModel();

            try
            {
                string Queue = EscapeSql(request.Params.Get("Queue"));
                string TypeName = EscapeSql(request.Params.Get("TypeName"));
                string State = EscapeSql(request.Params.Get("State"));
                string ProcessWindowNumber = EscapeSql(request.Params.Get("ProcessWindowNumber"));

                // Paging defaults to start 0 and limit 1 when the parameters are absent.
                // Non-numeric text makes Convert.ToInt32 throw, and the catch reports the message
                // in Fourth.
                string start = string.Empty;
                int istart = 0;
                start = request.Params.Get("start");
                if (!string.IsNullOrEmpty(start))
                    istart = Convert.ToInt32(start);

                int ilimit = 1;
                start = request.Params.Get("limit");
                if (!string.IsNullOrEmpty(start))
                    ilimit = Convert.ToInt32(start);

                StringBuilder condition = new StringBuilder();

                if (!string.IsNullOrEmpty(Queue))
                {
                    // A leading or trailing asterisk becomes a SQL LIKE % on that side. For
                    // example, "A0*" gives like 'A0%', "*12" gives like '%12', and "*5*" gives
                    // like '%5%'. Plain "A05" gives = 'A05'. The values "*" and "**" are excluded
                    // from the wildcard path and fall to the exact-match branch as literal text.
                    // Asterisks in the middle are left as they are.
                    if ((Queue.StartsWith("*") || Queue.EndsWith("*")) && Queue != "*" && Queue != "**")
                    {
                        if (Queue.StartsWith("*") && Queue.EndsWith("*"))
                        {
                            // Substring(1, Length - 2) strips both asterisks. The "**" exclusion
                            // above keeps this from running on an input of only two asterisks,
                            // where it would leave an empty pattern.
                            condition.AppendFormat(" and Queue like '%{0}%' ", Queue.Substring(1, Queue.Length - 2));
                        }
                        else if (Queue.StartsWith("*"))
                        {
                            condition.AppendFormat(" and Queue like '%{0}' ", Queue.Substring(1));
                        }
                        else if (Queue.EndsWith("*"))
                        {
                            condition.AppendFormat(" and Queue like '{0}%' ", Queue.Substring(0, Queue.Length - 1));
                        }
                    }
                    else
                    {
                        condition.AppendFormat(" and Queue = '{0}' ", Queue);
                    }
                }

                // Same wildcard rules as for Queue, applied to TypeName.
                if (!string.IsNullOrEmpty(TypeName))
                {
                    if ((TypeName.StartsWith("*") || TypeName.EndsWith("*")) && TypeName != "*" && TypeName != "**")
                    {
                        if (TypeName.StartsWith("*") && TypeName.EndsWith("*"))
                        {
                            condition.AppendFormat(" and TypeName like '%{0}%' ", TypeName.Substring(1, TypeName.Length - 2));
                        }
                        else if (TypeName.StartsWith("*"))
                        {
                            condition.AppendFormat(" and TypeName like '%{0}' ", TypeName.Substring(1));
                        }
                        else if (TypeName.EndsWith("*"))
                        {
                            condition.AppendFormat(" and TypeName like '{0}%' ", TypeName.Substring(0, TypeName.Length - 1));
                        }
                    }
                    else
                    {
                        condition.AppendFormat(" and TypeName = '{0}' ", TypeName);
                    }
                }

                if (!string.IsNullOrEmpty(State))
                {
                    // State is always matched exactly. Asterisks get no wildcard treatment here.
                    condition.AppendFormat(" and State='{0}' ", State);
                }

                // Same wildcard rules as for Queue, applied to ProcessWindowNumber.
                if (!string.IsNullOrEmpty(ProcessWindowNumber))
                {
                    if ((ProcessWindowNumber.StartsWith("*") || ProcessWindowNumber.EndsWith("*")) && ProcessWindowNumber != "*" && ProcessWindowNumber != "**")
                    {
                        if (ProcessWindowNumber.StartsWith("*") && ProcessWindowNumber.EndsWith("*"))
                        {
                            condition.AppendFormat(" and ProcessWindowNumber like '%{0}%' ", ProcessWindowNumber.Substring(1, ProcessWindowNumber.Length - 2));
                        }
                        else if (ProcessWindowNumber.StartsWith("*"))
                        {
                            condition.AppendFormat(" and ProcessWindowNumber like '%{0}' ", ProcessWindowNumber.Substring(1));
                        }
                        else if (ProcessWindowNumber.EndsWith("*"))
                        {
                            condition.AppendFormat(" and ProcessWindowNumber like '{0}%' ", ProcessWindowNumber.Substring(0, ProcessWindowNumber.Length - 1));
                        }
                    }
                    else
                    {
                        condition.AppendFormat(" and ProcessWindowNumber = '{0}' ", ProcessWindowNumber);
                    }
                }

                QueueMonitoringService service = ServiceManager.GetByType(typeof(QueueMonitoringService)) as QueueMonitoringService;
                int icount = service.GetQueueMonitoringCount(condition.ToString());

                // Results are ordered by the queue column, ascending, and paged by istart and
                // ilimit.
                var collection = service.GetQueueMonitoring(istart, ilimit, "queue", "asc", condition.ToString());

                rm.First = true;
                rm.Second = collection;
                rm.Third = icount;
            }
            catch (Exception ex)
            {
                rm.First = false;
                rm.Fourth = ex.Message;
            }
            ResponseWrite(rm, false);
        }

        /// <summary>
        /// Same pattern as GetQueueMonitoring, with wildcard filters on WinName and WinNumber and
        /// an exact filter on State. The total count and the page again share one condition string.
        /// </summary>
        private void GetWindowMonitoring(HttpRequest request, HttpResponse response)
        {
            ResponseModel rm = new ResponseModel();

            try
            {
                string WinNumber = EscapeSql(request.Params.Get("WinNumber"));
                string WinName = EscapeSql(request.Params.Get("WinName"));
                string State = EscapeSql(request.Params.Get("State"));

                // Same paging defaults as above: start 0 and limit 1 when absent.
                string start = string.Empty;
                int istart = 0;
                start = request.Params.Get("start");
                if (!string.IsNullOrEmpty(start))
                    istart = Convert.ToInt32(start);

                int ilimit = 1;
                start = request.Params.Get("limit");
                if (!string.IsNullOrEmpty(start))
                    ilimit = Convert.ToInt32(start);

                StringBuilder condition = new StringBuilder();

                if (!string.IsNullOrEmpty(WinName))
                {
                    if ((WinName.StartsWith("*") || WinName.EndsWith("*")) && WinName != "*" && WinName != "**")
                    {
                        if (WinName.StartsWith("*") && WinName.EndsWith("*"))
                        {
                            condition.AppendFormat(" and WinName like '%{0}%' ", WinName.Substring(1, WinName.Length - 2));
                        }
                        else if (WinName.StartsWith("*"))
                        {
                            condition.AppendFormat(" and WinName like '%{0}' ", WinName.Substring(1));
                        }
                        else if (WinName.EndsWith("*"))
                        {
                            condition.AppendFormat(" and WinName like '{0}%' ", WinName.Substring(0, WinName.Length - 1));
                        }
                    }
                    else
                    {
                        condition.AppendFormat(" and WinName = '{0}' ", WinName);
                    }
                }

                if (!string.IsNullOrEmpty(State))
                {
                    condition.AppendFormat(" and State='{0}' ", State);
                }

                // WinNumber uses the same wildcard rules, so "1*" matches every window number that
                // starts with 1.
                if (!string.IsNullOrEmpty(WinNumber))
                {
                    if ((WinNumber.StartsWith("*") || WinNumber.EndsWith("*")) && WinNumber != "*" && WinNumber != "**")
                    {
                        if (WinNumber.StartsWith("*") && WinNumber.EndsWith("*"))
                        {
                            condition.AppendFormat(" and WinNumber like '%{0}%' ", WinNumber.Substring(1, WinNumber.Length - 2));
                        }
                        else if (WinNumber.StartsWith("*"))
                        {
                            condition.AppendFormat(" and WinNumber like '%{0}' ", WinNumber.Substring(1));
                        }
                        else if (WinNumber.EndsWith("*"))
                        {
                            condition.AppendFormat(" and WinNumber like '{0}%' ", WinNumber.Substring(0, WinNumber.Length - 1));
                        }
                    }
                    else
                    {
                        condition.AppendFormat(" and WinNumber = '{0}' ", WinNumber);
                    }
                }

                QueueMonitoringService service = ServiceManager.GetByType(typeof(QueueMonitoringService)) as QueueMonitoringService;
                int icount = service.GetWindowMonitoringCount(condition.ToString());

                // Empty sort column and direction are passed, so the order is left to the service.
                var collection = service.GetWindowMonitoring(istart, ilimit, "", "", condition.ToString());

                rm.First = true;
                rm.Second = collection;
                rm.Third = icount;
            }
            catch (Exception ex)
            {
                rm.First = false;
                rm.Fourth = ex.Message;
            }
            ResponseWrite(rm, false);
        }

        /// <summary>
        /// Takes no request parameters. The service result goes in Second, and no count is set in
        /// Third.
        /// </summary>
        private void GetGlobalMonitoring(HttpRequest request, HttpResponse response)
        {
            ResponseModel rm = new ResponseModel();

            try
            {
                QueueMonitoringService service = ServiceManager.GetByType(typeof(QueueMonitoringService)) as QueueMonitoringService;

                var result = service.GetGlobalMonitoring();

                rm.First = true;
                rm.Second = result;
            }
            catch (Exception ex)
            {
                rm.First = false;
                rm.Fourth = ex.Message;
            }
            ResponseWrite(rm, false);
        }

    }

}
