/*
 * Drives the queue and evaluation features of the web site over HTTP. Each test builds its own
 * business type, staff member and window through NewCounter, so its ticket numbers and counts
 * start from nothing. Sw posts a responder id and action to sw.aspx, and Ok fails the test unless
 * the reply's "first" flag is true; "second" carries the data, "third" a count and "fourth" a
 * message. Tickets are called and finished by an external program started through Run, and some
 * tests write player rows straight into the database with PlayerDAO. Site-wide figures are checked
 * only with lower bounds, since other tests share the database.
 */
using System;
using System.Configuration;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using RendaDex.DBUtility;
using RendaDex.Media.DBDAO;
using RendaDex.Media.Model.DB;
using Xunit;
using static RendaDex.Media.Tests.WebClientSession;

namespace RendaDex.Media.Tests
{
    /// <summary>
    /// The queue system and the evaluation pads through the site (sw.aspx, EvaluatorService.asmx),
    /// on the queue engine's stand-in; tickets are called and finished by the caller stand-in and
    /// pads answer through the pad stand-in (stubs/).
    /// </summary>
    public class QueueTests
    {
        /// <summary>
        /// Opens a session and logs in with Login() taking no arguments; the test stops here if
        /// that login fails.
        /// </summary>
        private static WebClientSession Admin()
        {
            var web = new WebClientSession();
            Assert.True(web.Login());
            return web;
        }

        /// <summary>
        /// responderID and action go first and fields are appended after them, so fields must come
        /// as name/value pairs in that order; the reply is parsed as JSON.
        /// </summary>
        private static JObject Sw(WebClientSession web, string responder, string action, params string[] fields)
        {
            return web.Json("sw.aspx", new[] { "responderID", responder, "action", action }.Concat(fields).ToArray());
        }

        /// <summary>
        /// Shows the whole reply as the failure message when "first" is false; returning the reply
        /// lets a call read its data in the same expression.
        /// </summary>
        private static JObject Ok(JObject r)
        {
            Assert.True((bool)r["first"], r.ToString());
            return r;
        }

        /// <summary>A counter: a business type (its prefix unique), a member of staff and a window serving both.</summary>
        private class Counter
        {
            /// <summary>
            /// Filled by NewCounter: the three ids come from the site, while the names, prefix,
            /// account and window number are made by the test.
            /// </summary>
            public string TypeId, TypeName, Prefix, Account, UserId, WinId, WinNumber;
        }

        /// <summary>
        /// The type and the user are created and looked up first, because the window's save binds
        /// them by id. Each lookup uses Single, so a name matching no row or several rows fails the
        /// test. The prefix is the first six characters of a unique string. The window's evaluating
        /// id is its number plus "-pad", which later tests use as the pad's device id. A non-empty
        /// groupId puts the type under that service group.
        /// </summary>
        private static Counter NewCounter(WebClientSession web, string groupId = "")
        {
            var c = new Counter { TypeName = Unique("type"), Prefix = Unique("P").Substring(0, 6), Account = Unique("s"), WinNumber = Unique("w") };
            Ok(Sw(web, "queueservertype", "save", "data", new JObject { ["TypeName"] = c.TypeName, ["GroupID"] = groupId, ["Prefix"] = c.Prefix }.ToString()));
            c.TypeId = (string)Ok(Sw(web, "queueservertype", "findpage", "typeName", c.TypeName, "limit", "10"))["second"].Single()["typeID"];
            // The password pw1 is what the window login and pad tests later sign in with.
            Ok(Sw(web, "queueuser", "save", "data", new JObject { ["Account"] = c.Account, ["Password"] = "pw1", ["UserName"] = "Name " + c.Account, ["Level"] = 4 }.ToString(), "photostr", ""));
            c.UserId = (string)Ok(Sw(web, "queueuser", "findpage", "account", c.Account, "limit", "10"))["second"].Single()["userID"];
            Ok(Sw(web, "queuewin", "save", "data", new JObject { ["WinNumber"] = c.WinNumber, ["WinName"] = "Window " + c.WinNumber, ["EvaluatingID"] = c.WinNumber + "-pad" }.ToString(),
                "serverTypeIDs", new JArray(c.TypeId).ToString(), "userIDs", new JArray(c.UserId).ToString()));
            c.WinId = (string)Ok(Sw(web, "queuewin", "findpage", "winNumber", c.WinNumber, "limit", "10"))["second"].Single()["winID"];
            return c;
        }

        private static string TakeTicket(WebClientSession web, Counter c)
        {
            // Takes a ticket for the counter's type with a fixed card and returns only its number;
            // for a fresh type the first is the prefix followed by 001.
            return (string)Ok(Sw(web, "queuerecord", "taketicket", "typeID", c.TypeId, "idCardNo", "110", "cardName", "Card"))["second"]["queue"];
        }

        private static string Run(string stub, params string[] args)
        {
            // The program is found three levels above the test output directory, under
            // stubs/<name>/bin/Debug, and started under mono with every argument wrapped in double
            // quotes.
            string exe = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../stubs", stub, "bin/Debug", stub + ".exe"));
            var info = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
            { UseShellExecute = false, RedirectStandardOutput = true };
            using (var p = Process.Start(info))
            {
                // All output is read before waiting for exit, so a child that fills the redirected
                // pipe cannot block while the test waits on it. The trimmed text is what the tests
                // compare with ticket numbers.
                string output = p.StandardOutput.ReadToEnd().Trim();
                p.WaitForExit();
                return output;
            }
        }

        /// <summary>The window's caller device: calls the next ticket to it, or finishes the one it serves.</summary>
        private static string Caller(string action, Counter c)
        {
            // Passes the connection string from the app config so the program works on the site's
            // own data. It prints the ticket it called or finished.
            return Run("QueueCaller", ConfigurationManager.AppSettings["ConnectionString"], action, c.WinNumber, c.Account);
        }

        [Fact]
        public void ServiceGroupTree_HoldsChildGroups_AndTheBusinessTypesOfAGroup()
        {
            using (var web = Admin())
            {
                string parentName = Unique("hall");
                // Empty Id and ParentId add a top-level group; its id is then found by name in
                // findall, where Single needs the name to be unique.
                Ok(Sw(web, "queueservergroup", "add", "data", new JObject { ["Id"] = "", ["ParentId"] = "", ["Name"] = parentName }.ToString()));
                string parentId = (string)Ok(Sw(web, "queueservergroup", "findall"))["second"].Single(g => (string)g["groupName"] == parentName)["id"];
                Ok(Sw(web, "queueservergroup", "add", "data", new JObject { ["Id"] = "", ["ParentId"] = parentId, ["Name"] = "desk" }.ToString()));
                // A second child with the same name under the same parent is refused.
                Assert.False((bool)Sw(web, "queueservergroup", "add", "data", new JObject { ["Id"] = "", ["ParentId"] = parentId, ["Name"] = "desk" }.ToString())["first"]);

                // loadtree returns a root node whose children are the top-level groups, so the new
                // group must hold exactly the one "desk" child.
                var tree = Ok(Sw(web, "queueservergroup", "loadtree"))["second"];
                var parent = tree["children"].Single(n => (string)n["id"] == parentId);
                Assert.Equal("desk", (string)parent["children"].Single()["name"]);

                var c = NewCounter(web, parentId);
                // The group is new, so filtering by its groupID must give just the counter's type,
                // and that type reports the group's name.
                var page = Ok(Sw(web, "queueservertype", "findpage", "groupID", parentId, "limit", "10"));
                Assert.Equal(c.TypeName, (string)page["second"].Single()["typeName"]);
                Assert.Equal(parentName, (string)Ok(Sw(web, "queueservertype", "getbytypeid", "typeID", c.TypeId))["second"]["groupName"]);
            }
        }

        [Fact]
        public void Window_ServesItsTypesWithItsStaff_AndRefusesATakenNumber()
        {
            using (var web = Admin())
            {
                var c = NewCounter(web);
                // The bindings made in NewCounter are read back from each side: types and staff by
                // window id, and the window by its pad's device id.
                Assert.Equal(c.TypeId, (string)Ok(Sw(web, "queueservertype", "getbywinid", "winID", c.WinId))["second"].Single()["typeID"]);
                // A save without TypeID counts as a new type, so reusing the name is refused with
                // this message. With the TypeID, the same name saves as an update of that type.
                Assert.Equal("TypeName is exist", (string)Sw(web, "queueservertype", "save", "data", new JObject { ["TypeName"] = c.TypeName }.ToString())["fourth"]);
                Ok(Sw(web, "queueservertype", "save", "data", new JObject { ["TypeID"] = c.TypeId, ["TypeName"] = c.TypeName, ["Prefix"] = c.Prefix }.ToString()));
                Assert.Equal(c.Account, (string)Ok(Sw(web, "queueuser", "getbywinid", "winID", c.WinId))["second"].Single()["account"]);
                Assert.Equal(c.WinNumber, (string)Ok(Sw(web, "queuewin", "getwinbydeviceid", "deviceId", c.WinNumber + "-pad"))["second"].Single()["winNumber"]);

                // Window numbers are unique: a second window with a taken number fails, and its
                // message names the number.
                var taken = Sw(web, "queuewin", "save", "data", new JObject { ["WinNumber"] = c.WinNumber, ["WinName"] = "other" }.ToString(), "serverTypeIDs", "[]", "userIDs", "[]");
                Assert.False((bool)taken["first"]);
                Assert.Contains(c.WinNumber, (string)taken["fourth"]);

                // Right credentials return the staff member's id and a wrong password fails. An
                // unknown window number fails with the site's own message.
                Assert.Equal(c.UserId, (string)Ok(Sw(web, "queuewin", "login", "winnumber", c.WinNumber, "account", c.Account, "password", "pw1"))["second"]["userID"]);
                Assert.False((bool)Sw(web, "queuewin", "login", "winnumber", c.WinNumber, "account", c.Account, "password", "wrong")["first"]);
                Assert.Equal("窗口号不存在", (string)Sw(web, "queuewin", "login", "winnumber", Unique("none"), "account", c.Account, "password", "pw1")["fourth"]);
            }
        }

        [Fact]
        public void Ticket_IsTakenCalledAndFinished_WithTheWaitingCountAndTheWindowsRecords()
        {
            using (var web = Admin())
            {
                var c = NewCounter(web);
                // The first ticket of the new type is the prefix plus 001. "third" holds the
                // waiting count, and "fourth" holds the number of the window serving the type.
                var r = Ok(Sw(web, "queuerecord", "taketicket", "typeID", c.TypeId, "idCardNo", "110", "cardName", "Card"));
                string first = (string)r["second"]["queue"];
                Assert.Equal(c.Prefix + "001", first);
                Assert.Equal(1, (int)r["third"]);
                Assert.Equal(c.WinNumber, (string)r["fourth"]);
                Assert.Equal(c.Prefix + "002", TakeTicket(web, c));
                Assert.Equal(2, (int)Ok(Sw(web, "queuerecord", "getwaitpersioncount", "typeID", c.TypeId))["second"]);

                // Call hands out the oldest waiting ticket, 001. It then shows as "calling" on the
                // window and is no longer counted as waiting, leaving 1 of the 2 taken.
                Assert.Equal(first, Caller("call", c));
                var records = Ok(Sw(web, "queuerecord", "getrecordbywin", "winnumber", c.WinNumber))["second"];
                Assert.Equal("calling", (string)records.Single()["state"]);
                Assert.Equal(1, (int)Ok(Sw(web, "queuerecord", "getwaitpersioncount", "typeID", c.TypeId))["second"]);

                // Finishing moves the ticket into the window's history as "finished", recorded
                // with the staff member's name. An empty window number is refused with a message.
                Assert.Equal(first, Caller("finish", c));
                var his = Ok(Sw(web, "queuerecord", "getrecordhisbywin", "winnumber", c.WinNumber))["second"].Single();
                Assert.Equal("finished", (string)his["state"]);
                Assert.Equal("Name " + c.Account, (string)his["userName"]);
                Assert.Equal("窗口号不能为空", (string)Sw(web, "queuerecord", "getrecordbywin", "winnumber", "")["fourth"]);
            }
        }

        [Fact]
        public void Monitoring_ShowsTheQueueAndTheWindowAtWork()
        {
            using (var web = Admin())
            {
                var c = NewCounter(web);
                string ticket = TakeTicket(web, c);
                TakeTicket(web, c);
                Assert.Equal(ticket, Caller("call", c));

                // The Queue filter ends in "*" to match every ticket with the prefix. The two come
                // back with the called one first, and "third" holds their total.
                var queue = Ok(Sw(web, "queuemonitoring", "getqueuemonitoring", "Queue", c.Prefix + "*", "limit", "10"));
                Assert.Equal(2, (int)queue["third"]);
                Assert.Equal(new[] { "calling", "waiting" }, queue["second"].Select(q => (string)q["state"]));

                // The working window shows the ticket it is serving, with one ticket still
                // waiting.
                var win = Ok(Sw(web, "queuemonitoring", "getwindowmonitoring", "WinNumber", c.WinNumber, "State", "work", "limit", "10"))["second"].Single();
                Assert.Equal(ticket, (string)win["queue"]);
                Assert.Equal(1, (int)win["waitingCount"]);

                // Global counts take in the whole shared database, so only lower bounds are
                // checked.
                var global = Ok(Sw(web, "queuemonitoring", "getglobalmonitoring"))["second"];
                Assert.True((int)global["waitingCount"] >= 1 && (int)global["callingCount"] >= 1);
                Assert.True((int)global["totalCount"] >= 2);
            }
        }

        [Fact]
        public void PrintTemplate_IsSavedAsXml_AndOnlyTheEnabledOneIsUsed()
        {
            using (var web = Admin())
            {
                // Save returns the new template's id in "second".
                string a = (string)Ok(Sw(web, "queueprintconfig", "save", "data", new JObject { ["Name"] = "a", ["Content"] = "{\"title\":\"Welcome\"}" }.ToString()))["second"];
                string b = (string)Ok(Sw(web, "queueprintconfig", "save", "data", new JObject { ["Name"] = "b", ["Content"] = "{\"title\":\"Hello\"}" }.ToString()))["second"];
                // Enabling b after a leaves b as the enabled template and sets a's n1 to 0, so
                // only one template stays enabled.
                Ok(Sw(web, "queueprintconfig", "enabled", "id", a));
                Ok(Sw(web, "queueprintconfig", "enabled", "id", b));

                var enabled = Ok(Sw(web, "queueprintconfig", "getenabled"))["second"];
                Assert.Equal(b, (string)enabled["id"]);
                Assert.Contains("Hello", (string)enabled["content"]);
                Assert.Equal(0, (int)Ok(Sw(web, "queueprintconfig", "findallsimple"))["second"].Single(p => (string)p["id"] == a)["n1"]);
                Assert.Equal("id is empty", (string)Sw(web, "queueprintconfig", "enabled", "id", "")["fourth"]);
            }
        }

        [Fact]
        public void GlobalConfig_IsSavedAndLoaded_AndDecidesWhetherAWindowNeedsALogin()
        {
            using (var web = Admin())
            {
                var c = NewCounter(web);
                // saveglobal stores the fields it is sent; physicalCall was not sent and loads
                // back as an empty string. With needLogin false, a window logs in by its number
                // alone.
                Ok(Sw(web, "queueconfig", "saveglobal", "needLogin", "false", "virtualCall", "true", "authcode", "abc"));
                var configs = Ok(Sw(web, "queueconfig", "loadglobal"))["second"];
                Assert.Equal("true", (string)configs.Single(o => (string)o["sysName"] == "virtualCall")["moreInfo"]);
                Assert.Equal("", (string)configs.Single(o => (string)o["sysName"] == "physicalCall")["moreInfo"]);
                Ok(Sw(web, "queuewin", "login", "winnumber", c.WinNumber));

                // This save omits needLogin, and number-only login is then refused with the site's
                // message. These settings are site-wide and remain after the test.
                Ok(Sw(web, "queueconfig", "saveglobal", "virtualCall", "true"));
                Assert.Equal("请使用账号密码登录", (string)Sw(web, "queuewin", "login", "winnumber", c.WinNumber)["fourth"]);
            }
        }

        [Fact]
        public void Debug_ListsWhatIsNotSetUp_AndATestTicketIsNotKept()
        {
            using (var web = Admin())
            {
                var c = NewCounter(web);
                string lone = Unique("w");
                // A window saved with empty type and user lists is what checkall must report as
                // unbound.
                Ok(Sw(web, "queuewin", "save", "data", new JObject { ["WinNumber"] = lone, ["WinName"] = "Lone" }.ToString(), "serverTypeIDs", "[]", "userIDs", "[]"));

                // checkall returns one text report: it must hold the unbound-window heading, the
                // lone window's number and a further fixed phrase.
                string all = (string)Ok(Sw(web, "queuedebug", "checkall"))["second"];
                Assert.Contains("以下窗口没有绑定业务", all);
                Assert.Contains(lone, all);
                Assert.Contains("打印配置", all);

                // checktaketicket reports the number a ticket taken at the given time would get,
                // 001 here. The waiting count stays 0, so nothing is stored. An unparsable time
                // gets an error message.
                string test = (string)Ok(Sw(web, "queuedebug", "checktaketicket", "typeid", c.TypeId, "time", "2026-01-05 09:00:00"))["second"];
                Assert.Contains("所取号码为: " + c.Prefix + "001", test);
                Assert.Equal(0, (int)Ok(Sw(web, "queuerecord", "getwaitpersioncount", "typeID", c.TypeId))["second"]);
                Assert.Equal("时间格式错误", (string)Sw(web, "queuedebug", "checktaketicket", "typeid", c.TypeId, "time", "no")["fourth"]);
            }
        }

        [Fact]
        public void Statistics_CountTheFinishedTickets_ByCustomerServerAndWindow()
        {
            using (var web = Admin())
            {
                var c = NewCounter(web);
                TakeTicket(web, c);
                TakeTicket(web, c);
                // Each call serves the oldest waiting ticket, so two call-and-finish rounds finish
                // both tickets.
                for (int i = 0; i < 2; i++) { Caller("call", c); Caller("finish", c); }
                string today = DateTime.Now.ToString("yyyy-MM-dd");

                // Yearly counts include every test's tickets, so this year's row only needs at
                // least 2.
                var years = Ok(Sw(web, "queuestatistics", "customeryear", "startTime", today, "endTime", today))["second"];
                Assert.True((int)years.Single(y => (string)y["data"] == DateTime.Now.Year.ToString())["count"] >= 2);
                // serverday counts only the types listed in servers, giving one row named after
                // the type with its 2 finished tickets. Leaving servers out is refused.
                var server = Ok(Sw(web, "queuestatistics", "serverday", "startTime", today, "endTime", today, "servers", new JArray(c.TypeId).ToString()))["second"].Single();
                Assert.Equal(c.TypeName, (string)server["data"]);
                Assert.Equal(2, (int)server["count"]);
                // Both tickets taken at the window count in total and in processed; the wildcard
                // history search finds the same 2.
                var window = Ok(Sw(web, "queuestatistics", "windowcount", "startTime", today, "endTime", today, "windows", new JArray(c.WinNumber).ToString()))["second"].Single();
                Assert.Equal(2, (int)window["total"]);
                Assert.Equal(2, (int)window["processed"]);
                Assert.Equal(2, (int)Ok(Sw(web, "queuestatistics", "getqueuerecordhis", "queue", c.Prefix + "*"))["third"]);
                Assert.Equal("serverType is empty", (string)Sw(web, "queuestatistics", "serverday", "startTime", today, "endTime", today)["fourth"]);
            }
        }

        [Fact]
        public void PadStaffLogsOn_AndRatesATicket_WhichEvaluateStatisticShows()
        {
            using (var web = Admin())
            {
                var c = NewCounter(web);
                string ticket = TakeTicket(web, c);
                Caller("call", c);
                Caller("finish", c);

                // The pad logs staff on with account, password and device id, returning the user
                // id as item1. A wrong password fails.
                var staff = Ok(Sw(web, "EvaluateResponder", "logon", "account", c.Account, "pwd", "pw1", "deviceId", c.WinNumber + "-pad"))["second"];
                Assert.Equal(c.UserId, (string)staff["item1"]);
                Assert.False((bool)Sw(web, "EvaluateResponder", "logon", "account", c.Account, "pwd", "bad")["first"]);
                // getbyuserid returns no password. Changing the password through the pad keeps the
                // photo hash unchanged. Afterwards the new password logs on, with the account in
                // item2.
                string hash = (string)Ok(Sw(web, "queueuser", "getbyuserid", "userid", c.UserId))["second"]["photoHash"];
                Assert.Null((string)Ok(Sw(web, "queueuser", "getbyuserid", "userid", c.UserId))["second"]["password"]);
                Ok(Sw(web, "EvaluateResponder", "modifypassword", "account", c.Account, "pwd", "pw1", "newPwd", "pw2", "newPwdConfirm", "pw2"));
                Assert.Equal(hash, (string)Ok(Sw(web, "queueuser", "getbyuserid", "userid", c.UserId))["second"]["photoHash"]);
                Assert.Equal(c.Account, (string)Ok(Sw(web, "EvaluateResponder", "logon", "account", c.Account, "pwd", "pw2"))["second"]["item2"]);

                // The rating is tied to the finished ticket and its window. It then shows in the
                // detail search, as one 5 in the staff tally (e_5) and as one in the type's total
                // (e_all).
                Ok(Sw(web, "EvaluateResponder", "evaluate", "account", c.Account, "ticket", ticket, "score", "5", "scoretext", "Satisfied", "counterno", c.WinNumber));

                var detail = Ok(Sw(web, "evaluateStatistic", "detailSearch", "staff", c.UserId, "limit", "10"))["second"].Single();
                Assert.Equal(ticket, (string)detail["queue"]);
                Assert.Equal(5, (int)detail["evaluateResult"]);
                var byStaff = Ok(Sw(web, "evaluateStatistic", "findStaff", "staff", c.UserId, "limit", "10"))["second"].Single();
                Assert.Equal(1, (int)byStaff["e_5"]);
                Assert.Equal(1, (int)Ok(Sw(web, "evaluateStatistic", "businessStatistic", "businessType", c.TypeId, "limit", "10"))["second"].Single()["e_all"]);
            }
        }

        [Fact]
        public void EvaluatorService_SendsToThePadOfTheMac_AndTellsWhenNoneHasIt()
        {
            // A player carrying a mac attribute is written straight to the database, so the
            // service can find a pad by that mac.
            string mac = Unique("mac");
            var player = new PlayerModel { Name = "pad", DeviceId = Unique("pad"), CreateTime = DateTime.Now };
            player.Attributes.Add(new PlayerAttributeModel { Name = "mac", Value = mac });
            player.Attributes.Add(new PlayerAttributeModel { Name = "ip", Value = "10.77.0.2" });
            using (DbConnection connection = DbHelper.Provider.Factory.CreateConnection())
            {
                connection.ConnectionString = DbHelper.ConnectionString;
                new PlayerDAO().Add(player, connection);
            }
            string exe = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../stubs/EvaluationPad/bin/Debug/EvaluationPad.exe"));
            var pad = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
            try
            {
                // ReadLine blocks until the program prints, so requests are sent only after it
                // reports it is listening.
                Assert.Equal("listening 6107", pad.StandardOutput.ReadLine());
                using (var web = new WebClientSession())
                {
                    // The service wraps a result code in escaped XML. It is 0 when a player has
                    // the mac, and the pad then receives a JSON logon message with the given id.
                    // It is 1 for a mac no player has.
                    string ok = web.Text("Services/EvaluatorService.asmx/Logon", "logonID", "nobody", "Mac", mac);
                    Assert.Contains("&lt;ResultCode&gt;0&lt;", ok);
                    Assert.Contains("\"msgType\":\"logon\",\"msgLogonID\":\"nobody\"", pad.StandardOutput.ReadLine());

                    string none = web.Text("Services/EvaluatorService.asmx/logout", "Mac", Unique("mac"));
                    Assert.Contains("&lt;ResultCode&gt;1&lt;", none);
                }
            }
            finally
            {
                // Killed in finally so the pad program does not outlive a failing test.
                pad.Kill();
            }
        }

        [Fact]
        public void Sync_TakesTheBusinessTypesAndStaffOfTheSiteItSetsUp()
        {
            using (var web = Admin())
            {
                var c = NewCounter(web);
                // The site's own address, without the scheme, is saved as the sync source, so the
                // site syncs from itself. This saveglobal also replaces the other global settings.
                string address = WebClientSession.Site.Substring("http://".Length);
                Ok(Sw(web, "queueconfig", "saveglobal", "authcode", "code15", "syncAddress", address));
                var settings = Ok(Sw(web, "queuesync", "loadsyncaddress"))["second"];
                Assert.Equal(address, (string)settings.Single(o => (string)o["sysName"] == "syncAddress")["moreInfo"]);

                // Counted before syncing, since every type the site has is taken over and
                // businessTypeRows must equal this count.
                int types = Ok(Sw(web, "queueservertype", "findall"))["second"].Count();
                var result = Ok(Sw(web, "queuesync", "sync", "syncAddress", address, "authcode", "code15"))["second"];
                Assert.Equal(types, (int)result["businessTypeRows"]);
                // Each type is made anew from the site's, which it names by its code (C1).
                var type = Ok(Sw(web, "queueservertype", "findpage", "typeName", c.TypeName, "limit", "10"))["second"].Single();
                Assert.NotEqual(c.TypeId, (string)type["typeID"]);
                Assert.Equal(c.TypeId, (string)type["c1"]);
                // Staff are taken over in the same way, with the account in c1, and the new user
                // can be read by its new id.
                var staff = Ok(Sw(web, "queueuser", "findpage", "account", c.Account, "limit", "10"))["second"].Single();
                Assert.Equal(c.Account, (string)staff["c1"]);
                Ok(Sw(web, "queueuser", "getbyuserid", "userid", (string)staff["userID"]));

                // A wrong authcode still returns success, but no staff are taken.
                Assert.Equal(0, (int)Ok(Sw(web, "queuesync", "sync", "syncAddress", address, "authcode", "wrong"))["second"]["staffRows"]);
            }
        }

        [Fact]
        public void QueueData_PushedForAHall_IsKeptForItsPlayers()
        {
            // A player with a code attribute counts as a screen of that hall; this session is not
            // logged in.
            string code = Unique("hall");
            var player = new PlayerModel { Name = "screen", DeviceId = Unique("screen"), CreateTime = DateTime.Now };
            player.Attributes.Add(new PlayerAttributeModel { Name = "code", Value = code });
            using (DbConnection connection = DbHelper.Provider.Factory.CreateConnection())
            {
                connection.ConnectionString = DbHelper.ConnectionString;
                new PlayerDAO().Add(player, connection);
            }
            using (var web = new WebClientSession())
            {
                string number = Unique("N");
                var data = new JObject { ["Number"] = number, ["Window"] = "3", ["Business"] = "Deposits", ["Code"] = code, ["AllCount"] = 4 };
                // send returns errorCode "0" and keeps the data under the player with that code,
                // listing the player's device id (field deivceId) and name. A code no player has
                // returns "627".
                Assert.Equal("0", (string)Sw(web, "queue", "send", "data", data.ToString())["errorCode"]);
                var kept = Sw(web, "queue", "getqueuedata")["data"].Single(q => (string)q["number"] == number);
                Assert.Equal(player.DeviceId, (string)kept["deivceId"]);
                Assert.Equal("screen", (string)kept["playerName"]);
                data["Code"] = Unique("nohall");
                Assert.Equal("627", (string)Sw(web, "queue", "send", "data", data.ToString())["errorCode"]);
            }
        }

        [Fact]
        public void TicketForAnUnknownBusinessType_IsNoTicket()
        {
            using (var web = Admin())
            {
                // An unknown type is not an error: the reply succeeds with no ticket and a count
                // of 0, and the debug check reports a failure text.
                var r = Ok(Sw(web, "queuerecord", "taketicket", "typeID", Unique("none")));
                Assert.Null(r["second"]);
                Assert.Equal(0, (int)r["third"]);
                Assert.Contains("取号失败", (string)Ok(Sw(web, "queuedebug", "checktaketicket", "typeid", Unique("none"), "time", "2026-01-05 09:00:00"))["second"]);
            }
        }
    }
}
