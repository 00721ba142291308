/*
 * Drives device control end to end: each test acts through the admin web pages, the MediaService
 * web service, the media server's TCP port or a UDP heartbeat, then checks the reply. For commands
 * that must reach the terminal, a test also checks the lines the terminal appended to its log
 * after a line-count mark taken beforehand. The static constructor runs once before any test and
 * ties the terminal's player row to a group and to MAC and local-IP attributes, which the group
 * reboot, player tree and startup checks rely on. Most tests log in through Admin, while Service
 * calls the web service without logging in.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using RendaDex.DBUtility;
using RendaDex.Media.Model.NetWork;
using RendaDex.Media.NetWork;
using RendaDex.Media.Serialization;
using RendaDex.Media.Service;
using Xunit;
using static RendaDex.Media.Tests.WebClientSession;

namespace RendaDex.Media.Tests
{
    /// <summary>
    /// Device control: the web's commands through the media server to the stand-in terminal that
    /// test.sh starts (scripts/start-terminal.sh, device id TERMINAL-01), whose log tells what it got.
    /// The terminal registers its player row when it starts; its group is put in the database.
    /// </summary>
    public class DeviceControlTests
    {
        /// <summary>
        /// The terminal's device id; the static constructor, every log check and every player
        /// lookup key on it.
        /// </summary>
        private const string Device = "TERMINAL-01";
        /// <summary>
        /// Group code given to the terminal's group; externControl reboots by this code.
        /// </summary>
        private const string GroupCode = "T01";
        /// <summary>
        /// The RDX_STATE directory, or a fixed fallback when that variable is unset, joined with
        /// "terminal-" + device id + ".log". Every log assertion reads this file, so the terminal
        /// must write there.
        /// </summary>
        private static readonly string Log = Path.Combine(Environment.GetEnvironmentVariable("RDX_STATE") ?? "/var/tmp/rdx", "terminal-" + Device + ".log");

        /// <summary>
        /// Runs once, before the class is first used. "insert ignore" skips rows whose key already
        /// exists, so repeated runs leave one group, one link and one pair of attributes. The
        /// player row must already exist when this runs, because the two select-based inserts copy
        /// nothing when no player has this DeviceId.
        /// </summary>
        static DeviceControlTests()
        {
            using (DbConnection cn = DbHelper.Provider.Factory.CreateConnection())
            {
                cn.ConnectionString = DbHelper.ConnectionString;
                cn.Open();
                // The group gets the fixed id 'terminal-01-group'; the token API test finds the
                // terminal under this id in the player tree.
                DbHelper.ExecuteNonQuery(cn, CommandType.Text, "insert ignore into `group` (`Id`,`Name`,`Code`,`ParentId`) values ('terminal-01-group','Terminals',@code,'')", DbHelper.MakeInParameter("@code", GroupCode));
                // Links the player to the group by selecting its Id, so the link appears only if
                // the player row exists.
                DbHelper.ExecuteNonQuery(cn, CommandType.Text, "insert ignore into `groupplayerref` select 'terminal-01-ref', `Id`, 'terminal-01-group' from `player` where `DeviceId` = @device", DbHelper.MakeInParameter("@device", Device));
                // Cross-joins the player with a two-row derived table to add MAC and
                // player_local_ip attributes. Each row's id is the player Id concatenated with the
                // attribute name, which keeps it unique per player and makes a rerun's rows
                // ignored. The startup check in the token test finds this MAC in the terminal's
                // log, written with dashes.
                DbHelper.ExecuteNonQuery(cn, CommandType.Text, "insert ignore into `playerattribute` select concat(`Id`, a.n), `Id`, a.n, a.v, null from `player`, (select 'MAC' n, '00:11:22:AA:BB:CC' v union all select 'player_local_ip', '10.77.0.2') a where `DeviceId` = @device", DbHelper.MakeInParameter("@device", Device));
            }
        }


        /// <summary>
        /// The assertion stops the test at once if login fails; the caller owns the session and
        /// disposes it.
        /// </summary>
        private static WebClientSession Admin()
        {
            var web = new WebClientSession();
            Assert.True(web.Login());
            return web;
        }

        /// <summary>
        /// The terminal's log lines written since mark (a line count taken before).
        /// </summary>
        private static string LoggedSince(int mark)
        {
            // FileShare.ReadWrite lets the file be opened while the terminal process still holds
            // it open for writing.
            using (var reader = new StreamReader(new FileStream(Log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                // Splits on '\n' and drops the first mark pieces. Example: the log is "a\nb\n"
                // when marked (mark 2) and "a\nb\nc\n" later; skipping 2 of ["a","b","c",""]
                // leaves "c\n".
                return string.Join("\n", reader.ReadToEnd().Split('\n').Skip(mark));
            }
        }

        /// <summary>
        /// Counts completed lines: a log ending in '\n' splits into one more piece than it has
        /// lines, hence the minus one. A test takes this before a command, so LoggedSince(mark)
        /// shows only what followed.
        /// </summary>
        private static int Mark()
        {
            return LoggedSince(0).Split('\n').Length - 1;
        }

        /// <summary>
        /// Asks the media server once with code 601; the reply must carry code 602 and a JSON list
        /// of the device ids that are online.
        /// </summary>
        private static List<string> Online()
        {
            var reply = MediaServerTests.AskOnce(601);
            Assert.Equal(602, reply.Key);
            return JsonHelper.DeserializeObject<List<string>>(reply.Value);
        }

        /// <summary>
        /// Posts the form to a MediaService method with a new session that is not logged in. The
        /// method's string result is the text of the XML root, parsed here as JSON.
        /// </summary>
        private static JObject Service(string method, params string[] fields)
        {
            string xml = new WebClientSession().Text("Services/MediaService.asmx/" + method, fields);
            return JObject.Parse(XDocument.Parse(xml).Root.Value);
        }

        [Fact]
        public void Heartbeat_PutsATerminalIn601_WhichListsItNotBefore()
        {
            // A fresh id must be absent before the heartbeat, so its presence afterwards can only
            // come from the packet sent below. The terminal's own presence shows that the list
            // works at all.
            string id = Unique("beat-");
            Assert.DoesNotContain(id, Online());
            Assert.Contains(Device, Online());
            using (var udp = new UdpClient())
            {
                byte[] beat = NotifyPackage.Pack(id);
                // The heartbeat goes over UDP to the server's listen port, and the server learns
                // the id from the packet.
                udp.Send(beat, beat.Length, MediaServerTests.Cfg.IP, MediaServerTests.Cfg.ListenPort);
            }
            // The UDP send returns before the server handles the packet, so the half-second pause
            // gives it time before the list is read again.
            System.Threading.Thread.Sleep(500);
            Assert.Contains(id, Online());
        }

        [Fact]
        public void Transit_ReachesABeatingTerminal_AndAnswers303ThenFailureWhenItIsSilent_Or3WhenUnknown()
        {
            // Bound to any address on an ephemeral port so the client has a local endpoint. The
            // heartbeat sent from it tells the server where to forward requests for this id.
            using (var udp = new UdpClient(new IPEndPoint(IPAddress.Any, 0)))
            using (Socket socket = MediaServerTests.Connect())
            {
                string id = Unique("silent-");
                // Before any heartbeat the id is unknown, and the server answers the 301 request
                // with code 3.
                Assert.Equal(3, MediaServerTests.Ask(socket, MessageHelper.Pack(301, new TransitRequestModel { To = id, TransitType = 303, ExpiredSeconds = 2 })).Key);

                byte[] beat = NotifyPackage.Pack(id);
                udp.Send(beat, beat.Length, MediaServerTests.Cfg.IP, MediaServerTests.Cfg.ListenPort);
                System.Threading.Thread.Sleep(500);
                // Bounds the wait for the forwarded request to 5 s, so Receive throws instead of
                // blocking the test forever.
                udp.Client.ReceiveTimeout = 5000;
                // Sent without reading the reply; the server's answer frames are read below, after
                // the forwarded datagram is checked.
                TCPSafeOperator.Send(socket, MessageHelper.Pack(301, new TransitRequestModel { To = id, TransitType = 304, ExpiredSeconds = 2, Content = "x" }));
                IPEndPoint from = null;
                byte[] got = udp.Receive(ref from);
                // The datagram starts with a big-endian int code, hence NetworkToHostOrder, and
                // that code must be the same 301 the request used.
                Assert.Equal(301, IPAddress.NetworkToHostOrder(BitConverter.ToInt32(got, 0)));
                // The packed model starts at byte 8 and runs to the end; it must still carry the
                // requested TransitType 304.
                Assert.Equal(304, MessageHelper.Unpack<TransitRequestModel>(got, 8, got.Length - 8).TransitType);

                // Empty "frames" send nothing: each Ask only reads the server's next frame.
                var codes = new List<int>();
                // Frames with code 5 may come any number of times first, so the loop reads until a
                // different code shows up. The UDP side never answers, so with ExpiredSeconds 2
                // that code must be 303, followed by a frame with code 2.
                do codes.Add(MediaServerTests.Ask(socket, new byte[0]).Key);
                while (codes.Last() == 5);
                Assert.Equal(303, codes.Last());
                Assert.Equal(2, MediaServerTests.Ask(socket, new byte[0]).Key);
                // Sends a frame with code 1 and no body before the socket is disposed.
                TCPSafeOperator.Send(socket, MessageHelper.Pack(1));
            }
        }

        [Fact]
        public void PlayerControl_ScreenshotAndStop_ReachTheTerminal_AndItsAnswerComesBack()
        {
            using (var web = Admin())
            {
                // Taken before the first command, so the log slice covers all three commands.
                int mark = Mark();
                // checkOnline puts the string "online" in data for a terminal the server lists.
                Assert.Equal("online", (string)web.Json("sw.aspx", "responderID", "playerControl", "ctrlCode", "checkOnline", "deviceId", Device)["data"]);
                JObject shot = web.Json("sw.aspx", "responderID", "playerControl", "ctrlCode", "screenshot", "deviceId", Device);
                Assert.Equal("0", (string)shot["errorCode"]);
                // The screenshot succeeds with errorCode "0", and its data must parse as a GUID.
                Assert.True(Guid.TryParse((string)shot["data"], out Guid cached));
                Assert.Equal("0", (string)web.Json("sw.aspx", "responderID", "playerControl", "ctrlCode", "stop", "deviceId", Device)["errorCode"]);
                string log = LoggedSince(mark);
                // Each command shows up in the terminal's log as a TransitType line; between them,
                // the commands must leave these two codes.
                Assert.Contains("TransitType=101", log);
                Assert.Contains("TransitType=303", log);
            }
        }

        [Fact]
        public void ExternControl_RebootsTheOnlinePlayersOfAGroup()
        {
            using (var web = Admin())
            {
                int mark = Mark();
                // A known group code gets the plain-text answer "1".
                Assert.Equal("1", web.Text("sw.aspx", "responderID", "externControl", "group", GroupCode, "controlType", "reboot"));
                // The terminal is in the group through the link the static constructor made, so
                // the reboot reaches it as a 406 command.
                Assert.Contains("TransitType=406", LoggedSince(mark));
                // A code that no group has gets the answer "0".
                Assert.Equal("0", web.Text("sw.aspx", "responderID", "externControl", "group", Unique("none"), "controlType", "reboot"));
            }
        }

        [Fact]
        public void ProjectorAndRda_BoundToAPlayer_AreListedForIt_AndSwitchedThroughTheTerminal()
        {
            using (var web = Admin())
            {
                int mark = Mark();
                string name = Unique("projector ");
                // Only first is read from add, so the new projector's id is looked up in
                // listprojector by its unique name.
                Assert.True((bool)web.Json("sw.aspx", "responderID", "projector", "action", "add", "data", new JObject { ["name"] = name, ["openProjector"] = "PWR ON" }.ToString())["first"]);
                string id = (string)((JArray)web.Json("sw.aspx", "responderID", "projector", "action", "listprojector")["second"]).Single(p => (string)p["name"] == name)["id"];
                // Binding and switching take a JSON array of device ids; here it holds only the
                // terminal.
                string devices = new JArray(Device).ToString();
                Assert.True((bool)web.Json("sw.aspx", "responderID", "projector", "action", "binding", "deviceIds", devices, "projectorplayer", new JObject { ["projectorID"] = id }.ToString())["first"]);
                // listprojectorbydeviceid puts the projector bound to the device in second as one
                // object.
                Assert.Equal(name, (string)web.Json("sw.aspx", "responderID", "projector", "action", "listprojectorbydeviceid", "deviceId", Device)["second"]["name"]);
                Assert.True((bool)web.Json("sw.aspx", "responderID", "projector", "action", "openprojector", "deviceIds", devices)["first"]);

                string rda = Unique("rda-");
                // The RDA is uploaded with an id chosen by the test, so unlike the projector it
                // needs no lookup before binding.
                Assert.True((bool)web.Json("sw.aspx", "responderID", "rda", "action", "upload", "data", new JObject { ["id"] = rda, ["name"] = "TV " + rda }.ToString())["first"]);
                Assert.True((bool)web.Json("sw.aspx", "responderID", "rda", "action", "binding", "deviceIds", devices, "rdaplayer", new JObject { ["rdaid"] = rda }.ToString())["first"]);
                // The parameter is named playerid, but the device id is what is passed and
                // matched.
                Assert.Equal(rda, (string)web.Json("sw.aspx", "responderID", "rda", "action", "listrdabyplayerid", "playerid", Device)["second"]["id"]);
                Assert.True((bool)web.Json("sw.aspx", "responderID", "rda", "action", "changetv", "deviceIds", devices)["first"]);

                // One slice covers openprojector and changetv, and all three codes must appear in
                // it, in any order.
                string log = LoggedSince(mark);
                Assert.Contains("TransitType=9104", log);
                Assert.Contains("TransitType=9101", log);
                Assert.Contains("TransitType=9003", log);
            }
        }

        [Fact]
        public void SyncGroup_HoldsItsMembers_OncePerPlayer_AndOneMaster()
        {
            using (var web = Admin())
            {
                string name = Unique("wall");
                // Group names are unique: adding the same name a second time fails.
                Assert.True((bool)web.Json("sw.aspx", "responderID", "sycgroup", "action", "addsycgroup", "groupName", name)["first"]);
                Assert.False((bool)web.Json("sw.aspx", "responderID", "sycgroup", "action", "addsycgroup", "groupName", name)["first"]);
                // The group is addressed by its tagKey, read from the full list by name.
                string group = (string)((JArray)web.Json("sw.aspx", "responderID", "sycgroup", "action", "findallsycgroup")["second"]).Single(g => (string)g["name"] == name)["tagKey"];
                string a = Unique("a-"), b = Unique("b-");
                var members = new JArray(new JObject { ["value"] = a }, new JObject { ["value"] = b });
                Assert.True((bool)web.Json("sw.aspx", "responderID", "sycgroup", "action", "addsycgroupdetail", "groupId", group, "data", members.ToString())["first"]);
                // Adding a member that is already in the group fails, even in a one-element list.
                Assert.False((bool)web.Json("sw.aspx", "responderID", "sycgroup", "action", "addsycgroupdetail", "groupId", group, "data", new JArray(members[0]).ToString())["first"]);
                // Setting b and then a as master leaves only a as master, as the states below
                // show: naming a new master demotes the old one.
                Assert.True((bool)web.Json("sw.aspx", "responderID", "sycgroup", "action", "setmaster", "groupId", group, "deviceId", b)["first"]);
                Assert.True((bool)web.Json("sw.aspx", "responderID", "sycgroup", "action", "setmaster", "groupId", group, "deviceId", a)["first"]);

                // Asked through member b, the answer lists every member of b's group with its
                // state. Keyed by device id, it must hold exactly a as "m" and b as "b".
                var states = ((JArray)web.Json("sw.aspx", "responderID", "sycgroup", "action", "findplayersbydeviceId", "deviceId", b)["second"])
                    .ToDictionary(m => (string)m["deviceId"], m => (string)m["state"]);
                Assert.Equal(new Dictionary<string, string> { { a, "m" }, { b, "b" } }, states);
                // For a member's device id, the web service answers the master's device id.
                Assert.Equal(a, (string)Service("FindSyncMedicalPlayersByDeviceId", "deviceId", b)["second"]);
                // The paged list reports the total count of two members in third.
                Assert.Equal(2, (int)web.Json("sw.aspx", "responderID", "sycgroup", "action", "findplayerpagebygroupid", "groupId", group, "start", "0", "limit", "10")["third"]);
            }
        }

        [Fact]
        public void Terminal_RegisteredItsPlayerRowWhenItStarted()
        {
            Assert.Contains("registered: True", LoggedSince(0));
            // The registered player row shows up in the full player list under its device id.
            Assert.Contains(Device, ((JArray)Service("GetAllPlayers")["second"]).Select(p => (string)p["deviceId"]));
        }

        [Fact]
        public void Realtime_ShowsThePlayersLastHardwareInfo()
        {
            // The hardware info goes in directly through LogsService, in-process, as one JSON
            // string, and UploadModel must return true.
            Assert.True(new LogsService().UploadModel(Device, "hardwareinfo", new List<string> { "{\"cpu\":\"17%\",\"memory\":\"2048\"}" }));
            using (var web = Admin())
            {
                // Asks for the terminal and an unknown id over a date range wide enough to include
                // the upload. Only the terminal has info, so exactly one entry comes back.
                JObject r = web.Json("sw.aspx", "responderID", "realtime", "action", "findinfo", "data", new JArray(Device, Unique("nobody")).ToString(), "startDate", "2000-01-01", "endDate", "2100-01-01");
                JToken info = ((JArray)r["second"]).Single();
                // The name ends with a space and the device id, and cpu comes from the uploaded
                // JSON.
                Assert.EndsWith(" " + Device, (string)info["name"]);
                Assert.Equal("17%", (string)info["cpu"]);
            }
        }

        [Fact]
        public void PlayerAction_IsSavedWithTheServersFields()
        {
            string content = Unique("menu");
            using (var web = Admin())
            {
                // The client sends only deviceId, content and an action of "other". The row read
                // back below must carry the request's responder and action, not the "other" from
                // data.
                Assert.True((bool)web.Json("sw.aspx", "responderID", "playeraction", "action", "save", "data", new JObject { ["deviceId"] = Device, ["content"] = content, ["action"] = "other" }.ToString())["first"]);
            }
            // Read back directly through PlayerActionService, newest first within the first 1000
            // rows, and found by the unique content.
            var saved = new PlayerActionService().FindAll(0, 1000, "CreateTime", "desc").Single(a => a.Content == content);
            Assert.Equal("playeraction", saved.ResponderId);
            Assert.Equal("save", saved.Action);
            Assert.Equal(Device, saved.DeviceId);
        }

        [Fact]
        public void RtcCall_IsSentToTheCalledDevice_AndLiveUntilEnded()
        {
            string serial = Unique("call-");
            using (var web = Admin())
            {
                int mark = Mark();
                // serialNo names the call in every later action and in the terminal's log.
                var call = new JObject { ["serialNo"] = serial, ["fromDevice"] = Unique("caller-"), ["callType"] = 1, ["toDevice"] = Device };
                Assert.True((bool)web.Json("sw.aspx", "responderID", "RTCResponder", "action", "startcall", "rtcCallModel", call.ToString())["flag"]);
                // islivecall answers in text: "0" after the call starts but before it is received,
                // and "1" once it is received.
                Assert.Equal("0", (string)web.Json("sw.aspx", "responderID", "RTCResponder", "action", "islivecall", "serialNo", serial, "DeviceId", Device)["text"]);
                Assert.True((bool)web.Json("sw.aspx", "responderID", "RTCResponder", "action", "receivecall", "serialNo", serial, "DeviceId", Device)["flag"]);
                Assert.Equal("1", (string)web.Json("sw.aspx", "responderID", "RTCResponder", "action", "islivecall", "serialNo", serial, "DeviceId", Device)["text"]);
                Assert.True((bool)web.Json("sw.aspx", "responderID", "RTCResponder", "action", "endcall", "serialNo", serial, "DeviceId", Device)["flag"]);
                // After endcall, islivecall answers with flag false.
                Assert.False((bool)web.Json("sw.aspx", "responderID", "RTCResponder", "action", "islivecall", "serialNo", serial, "DeviceId", Device)["flag"]);
                // Polls up to 20 times at 500 ms, 10 s in all, for the serial to reach the log; if
                // it never does, the asserts below fail.
                for (int i = 0; i < 20 && !LoggedSince(mark).Contains(serial); i++) System.Threading.Thread.Sleep(500);
                Assert.Contains("TransitType=1501", LoggedSince(mark));
                Assert.Contains(serial, LoggedSince(mark));
            }
        }

        [Fact]
        public void IotGate_OpensThroughTheTerminal()
        {
            using (var web = Admin())
            {
                int mark = Mark();
                // setremotetogate with issetplayergateopen and the terminal in deviceIdS must
                // reach the terminal as a 50001 command.
                Assert.True((bool)web.Json("sw.aspx", "responderID", "IOTControlGateResponder", "action", "setremotetogate", "SetRemoteToGate", "issetplayergateopen", "deviceIdS", new JArray(Device).ToString())["first"]);
                Assert.Contains("TransitType=50001", LoggedSince(mark));
            }
        }

        [Fact]
        public void PlayerApi_GivesTheTreeAndTerminalInfo_AndSetsTheVolume_AndWakesTheTerminal_WithAToken()
        {
            using (var web = Admin())
            {
                string remark = Unique("api");
                // The token is created with a unique remark so that it can be picked out of
                // findalltokens.
                Assert.True((bool)web.Json("sw.aspx", "responderID", "token", "action", "addtokens", "enable", "true", "remark", remark)["first"]);
                JToken token = ((JArray)web.Json("sw.aspx", "responderID", "token", "action", "findalltokens")["second"]).Single(t => (string)t["remark"] == remark);
                // The finally removes the token even when an assertion fails, so the token does
                // not outlive the test.
                try
                {
                    // Every call below sends apiID "player" and the token first, then the given
                    // name/value pairs.
                    Func<string[], JObject> api = f => web.Json("API.aspx", new[] { "apiID", "player", "accessToken", (string)token["token"] }.Concat(f).ToArray());
                    // An apiID that no handler knows answers errorCode "501".
                    Assert.Equal("501", (string)web.Json("API.aspx", "apiID", "nothing", "accessToken", (string)token["token"])["errorCode"]);

                    // The player tree holds groups as children, and the static constructor's group
                    // holds exactly the terminal.
                    JToken player = api(new[] { "command", "getplayertree" })["data"]["children"].Single(g => (string)g["id"] == "terminal-01-group")["children"].Single();
                    Assert.Equal(Device, (string)player["deviceId"]);
                    Assert.True((bool)player["isOnline"]);
                    Assert.EndsWith(" " + Device, (string)api(new[] { "command", "getterminalinfo", "terminalId", Device })["data"]["name"]);

                    int mark = Mark();
                    // setvolume answers with the left value. The terminal gets both values as
                    // "left|right", here 33|30, and getvolume then answers 33.
                    Assert.Equal("33", (string)api(new[] { "command", "setvolume", "deviceId", Device, "left", "33", "right", "30" })["data"]);
                    Assert.Equal("33", (string)api(new[] { "command", "getvolume", "deviceId", Device })["data"]);
                    Assert.Contains("TransitType=501 Content=33|30", LoggedSince(mark));
                    // getuserterminaltree checks the account and password; a wrong password gives
                    // this error message instead of a tree.
                    Assert.Equal("error in account or password", (string)api(new[] { "command", "getuserterminaltree", "account", "admin", "password", "wrong" })["errorMsg"]);
                    JToken tree = api(new[] { "command", "getuserterminaltree", "account", "admin", "password", WebClientSession.AdminPassword })["data"];
                    Assert.Equal(Device, (string)tree["children"].Single(g => (string)g["id"] == "terminal-01-group")["children"].Single()["deviceId"]);
                    // startup answers "0", and the terminal's log must show a wake for the MAC
                    // attribute the static constructor stored, with the colons turned to dashes.
                    Assert.Equal("0", (string)api(new[] { "command", "startup", "terminalId", Device })["errorCode"]);
                    Assert.Contains("wake MAC=00-11-22-AA-BB-CC bytes=102", LoggedSince(mark));
                }
                finally
                {
                    // Removes the token by its id, which also stops the token string from working.
                    web.Json("sw.aspx", "responderID", "token", "action", "romovetokens", "ids", (string)token["id"]);
                }
                // After removal, the same token answers errorCode "504".
                Assert.Equal("504", (string)web.Json("API.aspx", "apiID", "player", "accessToken", (string)token["token"], "command", "getplayertree")["errorCode"]);
            }
        }

        [Fact]
        public void MediaService_ListsThePlayers_AndSendsACommand_AnsweringAnUnknownDeviceAsNoAnswer()
        {
            // Both lists hold the terminal, since it is registered and online.
            Assert.Contains(Device, ((JArray)Service("GetAllPlayers")["second"]).Select(p => (string)p["deviceId"]));
            Assert.Contains(Device, ((JArray)Service("GetOnlinePlayers")["second"]).Select(p => (string)p["deviceId"]));

            int mark = Mark();
            // transitType 304 sent to the terminal answers first true and reaches its log.
            JObject sent = Service("SendCmdToTerminal", "deviceId", Device, "transitType", "304");
            Assert.True((bool)sent["first"]);
            Assert.Contains("TransitType=304", LoggedSince(mark));

            // For a device that is not online, first is false and fourth holds a value; the test
            // checks only that fourth is set.
            JObject unknown = Service("SendCmdToTerminal", "deviceId", Unique("unknown-"), "transitType", "304");
            Assert.False((bool)unknown["first"]);
            Assert.NotNull(unknown["fourth"]);
        }

        [Fact]
        public void MediaService_SendsFaceSyncQueueAndReservedProgramToTheTerminal_AndCallsToTheLedEngine()
        {
            // Returns the XML root of a MediaService answer, whose child elements carry the result
            // fields.
            Func<string, string[], XElement> send = (method, fields) => XDocument.Parse(new WebClientSession().Text("Services/MediaService.asmx/" + method, fields)).Root;
            // Matches the child by local name only, so the service's XML namespace does not
            // matter.
            Func<XElement, string, string> field = (r, name) => r.Elements().Single(e => e.Name.LocalName == name).Value;
            int mark = Mark();
            Assert.Equal("true", field(send("SendSyschFace", new[] { "deviceId", Device, "action", "add", "data", "face-7" }), "First"));
            Assert.Equal("true", field(send("SendExchangeQueueType_V8", new[] { "deviceId", Device, "viewtype", "1", "VersionCode", "7", "iscall", "1", "CallTimes", "3", "data", "A001", "subType", "12" }), "First"));
            Assert.Equal("true", field(send("SwitchReservedProgram", new[] { "deviceId", Device, "programName", "reserved-1", "open", "1", "force", "0" }), "First"));
            // Whitespace is stripped from the log so the JSON comparisons below hold however the
            // content is spaced or indented.
            string got = System.Text.RegularExpressions.Regex.Replace(LoggedSince(mark), @"\s+", "");
            Assert.Contains("TransitType=30014Content={\"action\":\"add\",\"data\":\"face-7\"}", got);
            // The form fields come out renamed and as numbers in the content: viewtype 1 as type,
            // VersionCode 7 as versionCode, iscall 1 as isCall, CallTimes 3 as callTimes, subType
            // 12, and data A001 as content.
            Assert.Contains("TransitType=30013Content={\"type\":1,\"subType\":12,\"versionCode\":7,\"callTimes\":3,\"isCall\":1,\"content\":\"A001\"}", got);
            Assert.Contains("TransitType=30015Content={\"open\":1,\"force\":0,\"programName\":\"reserved-1\"}", got);

            string led = Unique("LED-");
            var web = Admin();
            // The LED device is added through the LED responder before SendSpecialToLED is called
            // with its id.
            Assert.True((bool)web.Json("sw.aspx", "responderID", "LEDResponder", "action", "add", "data", new JObject { ["Name"] = led, ["DeviceId"] = led, ["Attributes"] = new JArray() }.ToString())["first"]);
            var json = new JObject { ["deviceId"] = led, ["ledengine"] = "127.0.0.1", ["callcontent"] = "A001 room 3",
                ["areas"] = new JArray(new JObject { ["name"] = "R3_Calling", ["content"] = "A001" }, new JObject { ["name"] = "P_WaitList", ["content"] = "A2,A3,A4,A5" }) };
            // The Fourth field holds XML text whose root carries DeviceId, a Call element with
            // callcontent and one Area element per area.
            XElement shown = XElement.Parse(field(send("SendSpecialToLED", new[] { "json", json.ToString() }), "Fourth"));
            Assert.Equal(led, (string)shown.Attribute("DeviceId"));
            Assert.Equal("A001 room 3", (string)shown.Element("Call"));
            Assert.Equal("A001", (string)shown.Elements("Area").Single(a => (string)a.Attribute("name") == "R3_Calling"));
            // The comma list is laid out three items to a line: each item is followed by three
            // ideographic spaces (U+3000), and a newline follows every third item. "A2,A3,A4,A5"
            // gives A2, A3 and A4 on one line, then A5.
            Assert.Equal("A2\u3000\u3000\u3000A3\u3000\u3000\u3000A4\u3000\u3000\u3000\nA5\u3000\u3000\u3000", (string)shown.Elements("Area").Single(a => (string)a.Attribute("name") == "P_WaitList"));
        }
    }
}
