/*
 * Integration tests that drive the web application over HTTP and check its JSON replies. Most
 * calls go to sw.aspx, where a responderID and an action pick the handler; the token-based
 * programsend call goes to API.aspx instead. Each test opens a logged-in session through Admin,
 * builds screens, programs and sends with the helpers, then reads them back. In most replies
 * "first" is the success flag and "second" is the payload, with later fields carrying a state or
 * count. Names and device ids come from Unique so that lookups with Single match exactly one
 * record.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Service;
using WifiBoard;
using Xunit;
using static RendaDex.Media.Tests.WebClientSession;

namespace RendaDex.Media.Tests
{
    /// <summary>
    /// LED screens, LED programs and their sends, the programsend API and wifi boards, through the
    /// running web application (LED transits reach the media server's 1301 plug-in).
    /// </summary>
    public class LedAndWifiBoardTests
    {
        /// <summary>
        /// Fails the test at once if login is refused. The caller owns the returned session and
        /// disposes it in a using block.
        /// </summary>
        private static WebClientSession Admin()
        {
            var web = new WebClientSession();
            Assert.True(web.Login());
            return web;
        }

        /// <summary>
        /// Puts responderID=LEDResponder and the action ahead of the caller's alternating
        /// name/value fields. For example, Led(web, "startup", "deviceId", "X") sends responderID,
        /// LEDResponder, action, startup, deviceId, X.
        /// </summary>
        private static JObject Led(WebClientSession web, string action, params string[] fields)
        {
            return web.Json("sw.aspx", new[] { "responderID", "LEDResponder", "action", action }.Concat(fields).ToArray());
        }

        /// <summary>
        /// Adds a screen of the model and mode; gives it as stored.
        /// </summary>
        private static JObject AddScreen(WebClientSession web, string model, string mode, string ip = null)
        {
            // The fresh device id is the only key used to find the stored screen again. If two
            // screens shared it, the Single below would throw.
            string deviceId = Unique("LED-");
            // Model and communication mode are sent as name/value attribute entries. The ip entry
            // is added only when an address is given, so a screen on a serial channel has none.
            var attrs = new JArray(new JObject { ["Name"] = "model", ["Value"] = model }, new JObject { ["Name"] = "communicatemode", ["Value"] = mode });
            if (ip != null) attrs.Add(new JObject { ["Name"] = "ip", ["Value"] = ip });
            Assert.True((bool)Led(web, "add", "data", new JObject { ["Name"] = Unique("screen "), ["DeviceId"] = deviceId, ["Attributes"] = attrs }.ToString())["first"]);
            // The add reply gives only a flag, so the stored form, with its database id and
            // createTime, is fetched from getall by device id.
            return (JObject)Led(web, "getall")["second"].Single(l => (string)l["deviceId"] == deviceId);
        }

        private static JObject SendOf(WebClientSession web, string name)
        {
            // The read filter is a JSON array of property/value pairs; here it matches on the
            // send's name.
            var filter = new JArray(new JObject { ["property"] = "name", ["value"] = name }).ToString();
            // Single requires exactly one send with this name, which is why callers pass a unique
            // name. The record is re-read on every call, so each check sees the current state.
            return (JObject)web.Json("sw.aspx", "responderID", "ledProgramSend", "action", "read", "filter", filter)["second"].Single();
        }

        private static string AddProgram(WebClientSession web, string name)
        {
            // The program body is itself JSON: a container holding one singletext element. It is
            // sent as a string inside the add request's Json field.
            string json = new JObject { ["type"] = "container", ["elements"] = new JArray(new JObject { ["type"] = "singletext", ["content"] = "Welcome" }) }.ToString();
            JObject r = web.Json("sw.aspx", "responderID", "LEDProgramResponder", "action", "add", "data", new JObject { ["Name"] = name, ["Type"] = "text", ["Json"] = json }.ToString());
            Assert.True((bool)r["first"]);
            // Returns the new program's id from the reply payload. That id is what sends and
            // timing tasks refer to.
            return (string)r["second"]["id"];
        }

        [Fact]
        public void LedScreen_AddedToAGroup_PoweredTimed_AndSentText()
        {
            using (var web = Admin())
            {
                // The empty parentId makes the new group show up directly under the tree's
                // top-level children, as the loadalltree lookup below expects.
                string groupId = (string)web.Json("sw.aspx", "responderID", "group", "action", "add", "data", new JObject { ["name"] = Unique("leds "), ["parentId"] = "" }.ToString())["second"]["id"];
                JObject screen = AddScreen(web, "shizhan_vs", "network", "10.77.0.60");
                string deviceId = (string)screen["deviceId"];
                // changegroup takes a JSON array of the screens' database ids, not their device
                // ids.
                Assert.True((bool)Led(web, "changegroup", "groupId", groupId, "ledIds", new JArray((string)screen["id"]).ToString())["first"]);
                // The tree is searched by group id, and the group must hold exactly one child: the
                // screen just moved.
                JToken group = Led(web, "loadalltree", "state", "all")["second"]["children"].Single(g => (string)g["id"] == groupId);
                Assert.Equal(deviceId, (string)group["children"].Single()["deviceId"]);

                // A screen found at its address gets a device id and that id as its first name.
                var atIp = new JObject { ["DeviceId"] = "", ["Attributes"] = new JArray(new JObject { ["Name"] = "ip", ["Value"] = "10.77.0.64" }) };
                // The address is sent with an empty DeviceId. The reply supplies the id and uses
                // it as the name too.
                JObject found = Led(web, "openledconn", "ledData", atIp.ToString());
                Assert.True((bool)found["first"]);
                Assert.NotEmpty((string)found["second"]["deviceId"]);
                Assert.Equal((string)found["second"]["deviceId"], (string)found["second"]["name"]);

                // A network screen is driven through the media server's LED transit.
                foreach (string action in new[] { "startup", "shutdown", "adjusttime" })
                {
                    // Each of the three power and clock actions must succeed and report "ok" in
                    // the fourth field.
                    JObject r = Led(web, action, "deviceId", deviceId);
                    Assert.True((bool)r["first"]);
                    Assert.Equal("ok", (string)r["fourth"]);
                }
                screen.Remove("createTime");
                JObject sent = Led(web, "sendtext", "data", screen.ToString(), "txt", "Gate 3 open");
                Assert.True((bool)sent["first"]);
                Assert.Equal("ok", (string)sent["fourth"]);

                // A screen of the engine's model is driven through the LED engine; its timer power
                // is kept only once the engine took it, and cleared when cancelled.
                string engineScreen = (string)AddScreen(web, "yangbang", "network", "10.77.0.61")["deviceId"];
                Assert.True((bool)Led(web, "startup", "deviceId", engineScreen)["first"]);
                Assert.True((bool)Led(web, "autopower", "deviceId", engineScreen, "data", "08:00-20:00")["first"]);
                // Re-reads getall on every call, so the two checks below see the value before and
                // after cancelling. Single on the autopower attribute means cancelling leaves the
                // attribute in place with an empty value.
                Func<string> autoPower = () => (string)Led(web, "getall")["second"].Single(l => (string)l["deviceId"] == engineScreen)["attributes"].Single(a => (string)a["name"] == "autopower")["value"];
                Assert.Equal("08:00-20:00", autoPower());
                Assert.True((bool)Led(web, "cancelautopower", "deviceId", engineScreen)["first"]);
                Assert.Equal("", autoPower());
            }
        }

        [Fact]
        public void LedProgram_Saved_SentToAScreen_CheckedDismissed_AndItsStateRead()
        {
            using (var web = Admin())
            {
                string programName = Unique("program ");
                string programId = AddProgram(web, programName);
                Assert.Contains(web.Json("sw.aspx", "responderID", "LEDProgramResponder", "action", "findall")["second"], p => (string)p["id"] == programId);
                string deviceId = (string)AddScreen(web, "shizhan_vs", "network", "10.77.0.62")["deviceId"];

                string sendName = Unique("send ");
                var send = new JObject { ["Name"] = sendName, ["ProgramId"] = programId, ["DeviceId"] = deviceId, ["Type"] = "normal" };
                // Without autoCheck the send is only recorded. Its state comes back in "third" and
                // its record starts unchecked.
                JObject r = web.Json("sw.aspx", "responderID", "ledProgramSend", "action", "sendsingle", "data", send.ToString());
                Assert.True((bool)r["first"]);
                Assert.Equal("unsent", (string)r["third"]);
                JObject record = SendOf(web, sendName);
                Assert.Equal("unchecked", (string)record["checkState"]);

                // check and dismiss take the send ids as a JSON array. check also takes the
                // screens' device ids.
                string ids = new JArray((string)record["id"]).ToString();
                Assert.True((bool)web.Json("sw.aspx", "responderID", "ledProgramSend", "action", "check", "ids", ids, "deviceIds", new JArray(deviceId).ToString())["first"]);
                Assert.Equal("checked", (string)SendOf(web, sendName)["checkState"]);
                Assert.True((bool)web.Json("sw.aspx", "responderID", "ledProgramSend", "action", "dismiss", "ids", ids)["first"]);
                // Dismissing a checked send turns its checkState to cancelled, so the states run
                // unchecked, checked, cancelled.
                Assert.Equal("cancelled", (string)SendOf(web, sendName)["checkState"]);

                // Checked at once, the program goes to the screen and the send keeps the outcome.
                string autoName = Unique("send ");
                send["Name"] = autoName;
                // The same send object is reused under a new name. With autoCheck the program is
                // sent straight away, and the reply and the stored record both carry the outcome.
                r = web.Json("sw.aspx", "responderID", "ledProgramSend", "action", "sendsingle", "autoCheck", "true", "data", send.ToString());
                Assert.Equal("success", (string)r["third"]);
                record = SendOf(web, autoName);
                Assert.Equal("success", (string)record["sendState"]);
                Assert.Equal("checked", (string)record["checkState"]);
            }
        }

        [Fact]
        public void LedTimingTask_RunsAtItsTime_AndIsListedInTheTimingHistory()
        {
            using (var web = Admin())
            {
                string programId = AddProgram(web, Unique("timed "));
                string deviceId = (string)AddScreen(web, "yangbang", "network", "10.77.0.63")["deviceId"];
                // The task is due two seconds from now, written as yyyy-MM-dd HH:mm:ss. The
                // reply's payload is the timing table that settimingprogram then installs.
                JObject table = Led(web, "addtimingtask", "led", deviceId, "program", programId, "time", DateTime.Now.AddSeconds(2).ToString("yyyy-MM-dd HH:mm:ss"));
                Assert.True((bool)Led(web, "settimingprogram", "table", table["second"].ToString())["first"]);
                JToken ran = null;
                // Polls the timing history up to 30 times, sleeping 500 ms in the loop's step
                // part, so the limit is about 15 seconds. With a two-second delay the entry should
                // appear after four or five polls. One more sleep runs after it is found, before
                // the condition ends the loop.
                for (int i = 0; i < 30 && ran == null; i++, System.Threading.Thread.Sleep(500))
                    ran = Led(web, "gettiminghis")["second"].FirstOrDefault(h => (string)h["programId"] == programId);
                Assert.NotNull(ran);
                Assert.Equal(deviceId, (string)ran["deviceId"]);
                Assert.Equal("success", (string)ran["sendState"]);
            }
        }

        [Fact]
        public void FailedLedSend_IsListedInTheSendErrorLog()
        {
            using (var web = Admin())
            {
                string programId = AddProgram(web, Unique("program "));
                // A screen on a serial channel is reached only while online; this one never was.
                JObject screen = AddScreen(web, "shizhan_vs", "channeling");
                string deviceId = (string)screen["deviceId"];
                string sendName = Unique("send ");
                var send = new JObject { ["Name"] = sendName, ["ProgramId"] = programId, ["DeviceId"] = deviceId, ["Type"] = "normal" };
                JObject r = web.Json("sw.aspx", "responderID", "ledProgramSend", "action", "sendsingle", "autoCheck", "true", "data", send.ToString());
                // The screen has no address and is not online, so an autoCheck send comes back
                // "offline" in both the reply and the stored record.
                Assert.Equal("offline", (string)r["third"]);
                Assert.Equal("offline", (string)SendOf(web, sendName)["sendState"]);

                // The error log is loaded for today's date. Entries carry the send's name as
                // programName and the screen's stored name as ledName.
                var errors = web.Json("sw.aspx", "responderID", "LEDSendErrorResponder", "action", "loadbydate", "data", DateTime.Now.ToString("yyyy-MM-dd"))["second"];
                Assert.Contains(errors, e => (string)e["programName"] == sendName && (string)e["ledName"] == (string)screen["name"]);
                Assert.Contains(web.Json("sw.aspx", "responderID", "LEDSendErrorResponder", "action", "loadall")["second"], e => (string)e["programName"] == sendName);
            }
        }

        [Fact]
        public void ProgramSendApi_PublishesLedText_WithAToken()
        {
            using (var web = Admin())
            {
                string deviceId = (string)AddScreen(web, "shizhan_vs", "network", "10.77.0.63")["deviceId"];
                string remark = Unique("led api ");
                // A fresh enabled token is made with a unique remark, so findalltokens can pick
                // out exactly this one.
                Assert.True((bool)web.Json("sw.aspx", "responderID", "token", "action", "addtokens", "enable", "true", "remark", remark)["first"]);
                JToken token = web.Json("sw.aspx", "responderID", "token", "action", "findalltokens")["second"].Single(t => (string)t["remark"] == remark);
                try
                {
                    string data = new JObject { ["DeviceId"] = deviceId, ["Datas"] = "Gate 3 open", ["DisplayMode"] = 1, ["DisplayRow"] = 1 }.ToString();
                    // API.aspx selects its handler by apiID and authenticates with accessToken.
                    // Unlike sw.aspx, "first" here is the string "success", not a bool.
                    JObject r = web.Json("API.aspx", "apiID", "programsend", "accessToken", (string)token["token"], "command", "programsend", "programSendData", data);
                    Assert.Equal("success", (string)r["first"]);
                    Assert.Equal("ok", (string)r["second"]);
                    // Two rows are sent as comma-separated Datas with DisplayRow 2.
                    data = new JObject { ["DeviceId"] = deviceId, ["Datas"] = "Gate 3,Gate 4", ["DisplayMode"] = 1, ["DisplayRow"] = 2 }.ToString();
                    Assert.Equal("success", (string)web.Json("API.aspx", "apiID", "programsend", "accessToken", (string)token["token"], "command", "programsend", "programSendData", data)["first"]);
                    // An unknown token is refused with errorCode "504" rather than a first field.
                    Assert.Equal("504", (string)web.Json("API.aspx", "apiID", "programsend", "accessToken", "nothing", "command", "programsend", "programSendData", data)["errorCode"]);
                }
                finally
                {
                    // Runs even when an assertion above fails, so the token made for this test
                    // does not outlive it. The action name is used as the handler spells it.
                    web.Json("sw.aspx", "responderID", "token", "action", "romovetokens", "ids", (string)token["id"]);
                }
            }
        }

        [Fact]
        public void WifiBoard_GroupAndBoardAdded_ProgramSentToIt_AndPreviewed()
        {
            // A board is registered as its server (the stand-in) reports it, into the root group.
            string mac = "AA:BB:" + Guid.NewGuid().ToString("N").Substring(0, 8).ToUpper();
            // The host is created before the admin session and, since using blocks unwind in
            // reverse, disposed after it. The mac is "AA:BB:" plus eight upper-case hex digits,
            // for example "AA:BB:3F9C1A07".
            using (new WifiBoardHost(WifiBoardHost.DefaultPrefix, WebClientSession.Site + "/sw.aspx", mac))
            using (var web = Admin())
            {
                // Same pattern as Led but for the wifiboard responder. Because a lambda cannot
                // take params, calls with no fields pass new string[0].
                Func<string, string[], JObject> wifi = (action, fields) => web.Json("sw.aspx", new[] { "responderID", "wifiboard", "action", action }.Concat(fields).ToArray());
                Assert.True((bool)wifi("isapirunning", new string[0])["first"]);
                // Unlike LED groups, wifi-board group ids come back as integers.
                int groupId = (int)wifi("addgroup", new[] { "data", new JObject { ["name"] = Unique("ward ") }.ToString() })["second"];
                Assert.Contains(wifi("getgroups", new string[0])["second"]["children"], g => (int)g["id"] == groupId);

                // The board registered under this mac is read back with epdsize 29.
                Assert.Equal(29, (int)wifi("getwifiboard", new[] { "mac", mac })["second"].Single()["epdsize"]);
                // moveboards reports in "third" how many boards were moved: 1 for the single mac
                // given.
                Assert.Equal(1, (int)wifi("moveboards", new[] { "macs", new JArray(mac).ToString(), "groupid", groupId.ToString() })["third"]);
                Assert.True((bool)wifi("savewifiboard", new[] { "data", new JObject { ["name"] = "Bed 12", ["mac"] = mac }.ToString() })["first"]);
                JToken board = wifi("getwifiboardbygroup", new[] { "groupid", groupId.ToString() })["second"].Single();
                Assert.Equal("Bed 12", (string)board["name"]);

                string programName = Unique("bed card ");
                string json = new JObject { ["elements"] = new JArray(new JObject { ["type"] = "text", ["content"] = "Patient A<br/>Room 3" }) }.ToString();
                Assert.True((bool)wifi("updateprogram", new[] { "data", new JObject { ["name"] = programName, ["groupid"] = -1, ["json"] = json }.ToString() })["first"]);
                string programId = (string)wifi("getprogram", new[] { "name", programName })["second"].Single()["id"];
                // The content was saved with a <br/> tag and is read back with CRLF in its place.
                // getprogramcontent returns the program JSON as a string, so it is parsed first.
                Assert.Equal("Patient A\r\nRoom 3", (string)JObject.Parse((string)wifi("getprogramcontent", new[] { "id", programId })["second"])["elements"][0]["content"]);

                var target = new JArray(new JObject { ["mac"] = mac, ["name"] = "Bed 12", ["face"] = "A" });
                JObject sent = wifi("sendprogram", new[] { "data", new JObject { ["programid"] = programId, ["programname"] = programName, ["target"] = target }.ToString() });
                Assert.True((bool)sent["first"]);
                // After one send, the history looked up by the board's mac holds exactly one
                // record, named after the program.
                Assert.Equal(programName, (string)wifi("gethistory", new[] { "name", mac })["second"].Single()["programname"]);
                // A second send: one page of one record still reports both as the total.
                Assert.True((bool)wifi("sendprogram", new[] { "data", new JObject { ["programid"] = programId, ["programname"] = programName, ["target"] = target }.ToString() })["first"]);
                Assert.Equal(2, (int)wifi("gethistory", new[] { "name", mac, "limit", "1" })["third"]);

                // Send returns the raw HTTP response rather than parsed JSON, because the preview
                // is an image.
                var preview = web.Send("sw.aspx", "responderID", "wifiboard", "action", "preview", "id", programId, "mac", mac, "content", "Patient A");
                Assert.Equal("image/png", preview.Content.Headers.ContentType.MediaType);
                byte[] png = preview.Content.ReadAsByteArrayAsync().Result;
                // The first four bytes of the PNG signature and the last four bytes of the closing
                // IEND chunk's CRC confirm a complete PNG body.
                Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, png.Take(4));
                Assert.Equal(new byte[] { 0xAE, 0x42, 0x60, 0x82 }, png.Skip(png.Length - 4));

                // A copy of a data context is bound to the board; deleting by the board's mac removes it.
                string contextName = Unique("context ");
                Assert.True((bool)wifi("adddatacontext", new[] { "data", new JObject { ["name"] = contextName }.ToString() })["first"]);
                int contextId = (int)wifi("getdatacontext", new string[0])["second"].Single(d => (string)d["name"] == contextName)["id"];
                Assert.True((bool)wifi("binddatacontext", new[] { "mac", mac, "dtid", contextId.ToString(), "iscopy", "true" })["first"]);
                // Binding with iscopy=true gives the board its own context, with an id different
                // from the one it was copied from.
                Assert.NotEqual(contextId, (int)wifi("getdatacontext", new[] { "mac", mac })["second"].Single()["id"]);
                // Saving by the board's mac writes the content of the board's context.
                Assert.Equal(1, (int)wifi("savedatacontext", new[] { "mac", mac, "data", new JObject { ["name"] = contextName, ["content"] = new JArray(new JObject { ["mode"] = "fixed", ["value"] = "Room 3" }) }.ToString() })["second"]);
                Assert.Equal("Room 3", (string)wifi("getdatacontext", new[] { "mac", mac })["second"].Single()["content"][0]["value"]);
                Assert.Equal(1, (int)wifi("deletedatacontext", new[] { "mac", mac })["second"]);
                // After deletion, a lookup by mac still returns one entry, but that entry has a
                // null id.
                Assert.Null(wifi("getdatacontext", new[] { "mac", mac })["second"].Single()["id"]);
            }
        }

        [Fact]
        public void LedMistakes_AreAnsweredAsTheCodeSays()
        {
            using (var web = Admin())
            {
                // An empty device id is refused with this exact message, before any screen lookup.
                JObject r = Led(web, "startup", "deviceId", "");
                Assert.False((bool)r["first"]);
                Assert.Equal("deviceId is null or empty", (string)r["second"]);
                // A unique device id that matches no stored screen gets the "led is null" answer.
                Assert.Equal("led is null", (string)Led(web, "startup", "deviceId", Unique("none-"))["second"]);
                // The media server opens no connection to a screen without an address.
                var noIp = new JObject { ["DeviceId"] = Unique("LED-"), ["Attributes"] = new JArray() };
                // The screen data has no ip attribute, so openledconn fails.
                Assert.False((bool)Led(web, "openledconn", "ledData", noIp.ToString())["first"]);
                // A sendprogram body with only a programname, lacking program id and target, is
                // refused.
                Assert.False((bool)web.Json("sw.aspx", "responderID", "wifiboard", "action", "sendprogram", "data", "{\"programname\":\"x\"}")["first"]);
            }
        }
    }
}
