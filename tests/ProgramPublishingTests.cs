/*
 * Drives the media server's program features end to end over HTTP, as a logged-in admin session or
 * as a token-bearing API client, and checks the answers and the database rows that follow. Each
 * test gets its own session from Admin, builds programs from ProgramJson through CreateProgram,
 * and adds players straight into the database with AddPlayer. Publishing is checked through the
 * send records that Sends reads back by device id. The sw.aspx answers are read as an envelope:
 * "first" holds success, "second" the payload, and some actions also fill "third" with a count or
 * "fourth" with a message.
 */
using System;
using System.Data.Common;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using RendaDex.DBUtility;
using RendaDex.Media.DBDAO;
using RendaDex.Media.Model.DB;
using Xunit;
using static RendaDex.Media.Tests.WebClientSession;

namespace RendaDex.Media.Tests
{
    /// <summary>
    /// Programs, templates, publishing, schedules, timelines and the program API, through HTTP as
    /// the admin's browser (or an outside system with a token) calls them.
    /// </summary>
    public class ProgramPublishingTests
    {
        /// <summary>
        /// Each call gives a fresh, logged-in session, and the callers dispose it through a using
        /// block. The assert makes a failed login stop the test here instead of at a later request.
        /// </summary>
        private static WebClientSession Admin()
        {
            var web = new WebClientSession();
            Assert.True(web.Login());
            return web;
        }

        /// <summary>
        /// Builds a 1920 by 1080 absolute-layout container holding one element of the given type,
        /// placed at 0,0 with a size of 800 by 600. The element gets a fresh id on each call, so
        /// two programs built from this never share element ids.
        /// </summary>
        private static string ProgramJson(string elementType)
        {
            return new JObject
            {
                ["type"] = "container", ["layout"] = "absolute", ["width"] = "1920", ["height"] = "1080", ["background"] = "",
                ["elements"] = new JArray(new JObject { ["id"] = Unique("e"), ["name"] = "Element", ["type"] = elementType, ["left"] = "0", ["top"] = "0", ["width"] = "800", ["height"] = "600" })
            }.ToString();
        }

        /// <summary>
        /// The answer's "first" must be true, and the whole answer becomes the assert message so a
        /// failure shows the server's reply. The state defaults to "n", which the listing tests
        /// query by. The template test passes "l" for a program that another program links.
        /// </summary>
        private static JObject CreateProgram(WebClientSession web, string name, string json, string state = "n")
        {
            JObject r = web.Json("sw.aspx", "responderID", "program", "action", "create", "data", new JObject { ["Name"] = name, ["State"] = state, ["Json"] = json }.ToString());
            Assert.True((bool)r["first"], r.ToString());
            return (JObject)r["second"];
        }

        /// <summary>
        /// A player as the media server's registration stores it.
        /// </summary>
        private static string AddPlayer()
        {
            // The row is written through PlayerDAO on a connection of its own instead of through
            // HTTP, so the tests have a player without needing a live device. The returned device
            // id is what the send records are filtered on.
            var player = new PlayerModel { Name = Unique("n"), DeviceId = Unique("d"), CreateTime = DateTime.Now };
            using (DbConnection connection = DbHelper.Provider.Factory.CreateConnection())
            {
                connection.ConnectionString = DbHelper.ConnectionString;
                new PlayerDAO().Add(player, connection);
            }
            return player.DeviceId;
        }

        /// <summary>
        /// The read filter is a JSON array of property/value pairs. Here it matches the deviceid
        /// property, so the result holds only the send records for that one player.
        /// </summary>
        private static JArray Sends(WebClientSession web, string deviceId)
        {
            string filter = new JArray(new JObject { ["property"] = "deviceid", ["value"] = deviceId }).ToString();
            return (JArray)web.Json("sw.aspx", "responderID", "programSendEx", "action", "read", "filter", filter)["second"];
        }

        [Fact]
        public void CategoryTree_IsAddedRenamedListedAndDeleted()
        {
            using (var web = Admin())
            {
                string name = Unique("cat");
                // The category is created under the "program" type, and findbytype below lists
                // categories by that same type.
                JObject added = web.Json("sw.aspx", "responderID", "category", "action", "add", "data", new JObject { ["Name"] = name, ["Type"] = "program" }.ToString());
                Assert.True((bool)added["first"]);
                string id = (string)added["second"]["id"];
                // A second add with the same name and type must fail, so the category names within
                // a type are expected to be unique.
                JObject twin = web.Json("sw.aspx", "responderID", "category", "action", "add", "data", new JObject { ["Name"] = name, ["Type"] = "program" }.ToString());
                Assert.False((bool)twin["first"]);

                Assert.True((bool)web.Json("sw.aspx", "responderID", "category", "action", "modify", "data", new JObject { ["Id"] = id, ["Name"] = name + "x" }.ToString())["first"]);
                var list = (JArray)web.Json("sw.aspx", "responderID", "category", "action", "findbytype", "type", "program")["second"];
                // Single throws unless exactly one listed category carries the id, so this also
                // checks that the rename kept the same row.
                Assert.Equal(name + "x", (string)list.Single(c => (string)c["id"] == id)["name"]);

                // Delete takes a JSON array of ids, not a single id.
                Assert.True((bool)web.Json("sw.aspx", "responderID", "category", "action", "delete", "data", new JArray(id).ToString())["first"]);
                list = (JArray)web.Json("sw.aspx", "responderID", "category", "action", "findbytype", "type", "program")["second"];
                Assert.DoesNotContain(list, c => (string)c["id"] == id);
            }
        }

        [Fact]
        public void ProgramFromTemplate_IsSavedExportedImportedBackAndListed()
        {
            using (var web = Admin())
            {
                string template = Unique("tpl");
                // The template's body comes from ProgramJson("text"). Its name is passed as a
                // separate parameter, and the finally block further down removes the template by
                // that name.
                JObject made = web.Json("sw.aspx", "responderID", "template", "action", "create", "name", template, "data", new JObject { ["Json"] = ProgramJson("text") }.ToString());
                Assert.True((bool)made["first"], made.ToString());
                try
                {
                    var templates = (JArray)web.Json("sw.aspx", "responderID", "template", "action", "read")["second"];
                    // The stored template json comes back as a JSON object, not a string, so it
                    // can be edited in place below.
                    JObject json = (JObject)templates.Single(t => (string)t["name"] == template)["json"];

                    // The inner program is stored with state "l". Its id becomes the programId of
                    // a linked element added to the outer program's elements.
                    string innerId = (string)CreateProgram(web, Unique("inner"), ProgramJson("text"), "l")["id"];
                    ((JArray)json["elements"]).Add(new JObject { ["id"] = Unique("e"), ["type"] = "linked", ["programId"] = innerId });
                    string name = Unique("prog");
                    JObject program = CreateProgram(web, name, json.ToString());
                    string id = (string)program["id"];
                    // Element 0 is the text element from the template. Its new text goes out
                    // through update, and getbyid must then show it in the program's xml.
                    json["elements"][0]["text"] = "Saved text";
                    var saved = new JObject { ["Id"] = id, ["Name"] = name, ["State"] = "n", ["Json"] = json.ToString() };
                    Assert.True((bool)web.Json("sw.aspx", "responderID", "program", "action", "update", "data", saved.ToString())["first"]);
                    Assert.Contains("Saved text", (string)web.Json("sw.aspx", "responderID", "program", "action", "getbyid", "id", id)["second"]["xml"]);

                    // The export writes the program files; zipping them is the media server's packaging task.
                    string export = Unique("exp");
                    // The reply to packageprogram is not checked. The test looks for the written
                    // files under the web project's export folder instead.
                    web.Json("sw.aspx", "responderID", "task", "action", "packageprogram", "id", id, "name", export,
                        "beginTime", "2026-01-01 00:00:00", "endTime", "2026-01-02 00:00:00");
                    string exportRoot = Path.Combine(RepoRoot(), "RendaDex.Media.Web.BehindCode", "web", "opt", "temp", "program", "export");
                    // Searches every subfolder for a file named after the program id with the ".n"
                    // extension. Single then demands exactly one such file whose path contains
                    // this export's name, and throws on none or more than one.
                    string programFile = Directory.GetFiles(exportRoot, id + ".n", SearchOption.AllDirectories).Single(f => f.Contains(export));

                    // The archive is built with leaveOpen set to true, so the memory stream stays
                    // usable once the archive is disposed. Disposing the archive is what writes
                    // its central directory, which is why the stream is read only after the using
                    // block closes.
                    var zip = new MemoryStream();
                    using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
                    {
                        // Each file beside the exported program file goes under the "programs/"
                        // folder of the zip. The files are copied as text through a StreamWriter.
                        foreach (string file in Directory.GetFiles(Path.GetDirectoryName(programFile)))
                            using (var writer = new StreamWriter(archive.CreateEntry("programs/" + Path.GetFileName(file)).Open()))
                                writer.Write(File.ReadAllText(file));
                        // A video the library does not hold yet gets its length from ffmpeg.
                        string clip = Path.Combine(Path.GetTempPath(), Unique("clip") + ".mp4");
                        // The ffmpeg call makes a 2-second, 160 by 120, 10 fps test-pattern video,
                        // and "-y" lets it overwrite any file already there. WaitForExit makes
                        // sure the file is complete before it is added to the archive.
                        using (var ffmpeg = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("/usr/bin/ffmpeg", "-y -loglevel error -f lavfi -i testsrc=duration=2:size=160x120:rate=10 \"" + clip + "\"") { UseShellExecute = false }))
                            ffmpeg.WaitForExit();
                        // The clip's path in the archive is "resource" followed by the library
                        // path that ResourceDAO.Find is queried with at the end of the test.
                        archive.CreateEntryFromFile(clip, "resource/opt/resources/" + export + "/clip.mp4");
                    }
                    var form = new MultipartFormDataContent();
                    form.Add(new ByteArrayContent(zip.ToArray()), "file", export + ".zip");
                    // The zip is posted as the multipart field "file", and the reply is parsed by
                    // hand because it comes back through Send instead of Json.
                    JObject imported = JObject.Parse(web.Send("sw.aspx?responderID=program&action=importprogram", form).Content.ReadAsStringAsync().Result);
                    Assert.True((bool)imported["first"], imported.ToString());
                    string importedId = (string)imported["second"]["id"];
                    // The import must create a new program and not overwrite the exported one.
                    Assert.NotEqual(id, importedId);
                    // The test expects the imported name to start with the first ten characters of
                    // the original name, followed by a dot.
                    Assert.StartsWith(name.Substring(0, 10) + ".", (string)imported["second"]["name"]);
                    // The imported program links the imported copy of its inner program.
                    var inners = (JArray)web.Json("sw.aspx", "responderID", "program", "action", "findbystate", "state", "l")["second"];
                    // Some "l" program other than the original inner one must have its id in the
                    // imported xml as a programId attribute. That shows the link was pointed at a
                    // program the import created.
                    Assert.Contains(inners, p => (string)p["id"] != innerId && ((string)imported["second"]["xml"]).Contains("programId=\"" + (string)p["id"]));

                    var listed = (JArray)web.Json("sw.aspx", "responderID", "program", "action", "findbystate", "state", "n")["second"];
                    Assert.Contains(listed, p => (string)p["id"] == id);
                    // The imported program's json must still hold the text that was saved before
                    // the export.
                    Assert.Contains("Saved text", (string)listed.Single(p => (string)p["id"] == importedId)["json"]);
                    using (DbConnection connection = DbHelper.Provider.Factory.CreateConnection())
                    {
                        connection.ConnectionString = DbHelper.ConnectionString;
                        // The clip was made with duration=2, so the resource row the import
                        // created must show a Duration of exactly 2.
                        Assert.Equal(2.0M, new ResourceDAO().Find("/opt/resources/" + export + "/clip.mp4", connection).Duration);
                    }
                }
                finally
                {
                    // The template is removed even when an assert above fails, through the action
                    // named "destory".
                    web.Json("sw.aspx", "responderID", "template", "action", "destory", "name", template);
                }
            }
        }

        [Fact]
        public void DeletedProgram_GoesToTheRecycleBin_LeavesTheLists_AndComesBackWithUndo()
        {
            using (var web = Admin())
            {
                string id = (string)CreateProgram(web, Unique("bin"), ProgramJson("text"))["id"];
                // The program counts as listed only when both findbystate and findbystateuserid
                // return it. The lambda asks the server again on each call, so it can be checked
                // before the delete, after it and after the undo.
                Func<bool> listed = () => ((JArray)web.Json("sw.aspx", "responderID", "program", "action", "findbystate", "state", "n")["second"]).Any(p => (string)p["id"] == id)
                    && ((JArray)web.Json("sw.aspx", "responderID", "program", "action", "findbystateuserid", "state", "n")["second"]).Any(p => (string)p["id"] == id);
                Assert.True(listed());
                Assert.True((bool)web.Json("sw.aspx", "responderID", "program", "action", "destory", "data", new JArray(id).ToString())["first"]);
                // The recycle bin is filtered on ObjIdStr equal to the program id. Single asserts
                // that the delete left exactly one bin entry for it.
                JToken recycled = ((JArray)web.Json("sw.aspx", "responderID", "recyclebin", "action", "read", "start", "0", "limit", "10", "filter", new JArray(new JObject { ["property"] = "ObjIdStr", ["value"] = id }).ToString())["second"]).Single();
                Assert.Equal("program", (string)recycled["recycleType"]);
                Assert.False(listed());
                // Undo takes the bin entry's own id, not the program id.
                Assert.True((bool)web.Json("sw.aspx", "responderID", "recyclebin", "action", "undo", "data", new JArray((string)recycled["id"]).ToString())["first"]);
                Assert.True(listed());
            }
        }

        /// <summary>
        /// Walks up from the test binaries' folder to the first folder that holds
        /// RendaDex.Media.Web.BehindCode. If no such folder exists, Parent ends as null at the
        /// file-system root, and the loop then throws a NullReferenceException.
        /// </summary>
        internal static string RepoRoot()
        {
            DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "RendaDex.Media.Web.BehindCode"))) dir = dir.Parent;
            return dir.FullName;
        }

        [Fact]
        public void PublishedProgram_IsCheckedDismissedAndCancelled()
        {
            using (var web = Admin())
            {
                string programId = (string)CreateProgram(web, Unique("prog"), ProgramJson("text"))["id"];
                string deviceId = AddPlayer();
                // The send covers a one-year window with priority 1. autoCheck is "false", so the
                // new record has to start as "unchecked".
                var send = new JObject { ["ProgramId"] = programId, ["Name"] = "Send", ["DeviceId"] = deviceId, ["Type"] = "normal", ["Priority"] = 1,
                    ["BeginTime"] = "2026-01-01 00:00:00", ["EndTime"] = "2027-01-01 00:00:00" };
                Assert.True((bool)web.Json("sw.aspx", "responderID", "programSendEx", "action", "sendmulti", "autoCheck", "false", "data", new JArray(send).ToString())["first"]);
                JToken record = Sends(web, deviceId).Single();
                Assert.Equal("unchecked", (string)record["checkState"]);
                // Both arrays are serialized once and reused by the check, dismiss and cancel
                // calls that follow.
                string ids = new JArray((string)record["id"]).ToString(), devices = new JArray(deviceId).ToString();

                // The player is offline: the send answers as written and the record keeps its state.
                Assert.True((bool)web.Json("sw.aspx", "responderID", "programSendEx", "action", "check", "ids", ids, "deviceIds", devices)["first"]);
                // The expected checkState goes from "unchecked" to "checked", then "checkfailed"
                // after dismiss, then "cancelled". Each step reads the record again from the
                // server.
                Assert.Equal("checked", (string)Sends(web, deviceId).Single()["checkState"]);
                Assert.True((bool)web.Json("sw.aspx", "responderID", "programSendEx", "action", "dismiss", "ids", ids)["first"]);
                Assert.Equal("checkfailed", (string)Sends(web, deviceId).Single()["checkState"]);
                Assert.True((bool)web.Json("sw.aspx", "responderID", "programSendEx", "action", "cancel", "ids", ids, "deviceIds", devices)["first"]);
                Assert.Equal("cancelled", (string)Sends(web, deviceId).Single()["checkState"]);
            }
        }

        [Fact]
        public void ThirtySecondProgram_IsSentForAnHour()
        {
            using (var web = Admin())
            {
                // The picture element holds a single item whose len is "30".
                var picture = new JObject { ["id"] = Unique("e"), ["type"] = "picture", ["items"] = new JArray(new JObject { ["len"] = "30", ["src"] = "/a.jpg" }) };
                var json = new JObject { ["type"] = "container", ["layout"] = "absolute", ["elements"] = new JArray(picture) };
                JObject program = CreateProgram(web, Unique("prog"), json.ToString());
                // The create reply's bak9 must equal the single item's len of "30".
                Assert.Equal("30", (string)program["bak9"]);
                // The send window is one hour long, twice as long as the 30 seconds just checked.
                // The test asserts only that the send succeeds.
                var send = new JObject { ["ProgramId"] = program["id"], ["Name"] = "Send", ["DeviceId"] = AddPlayer(), ["Type"] = "normal", ["Priority"] = 1,
                    ["BeginTime"] = "2026-06-01 08:00:00", ["EndTime"] = "2026-06-01 09:00:00" };
                JObject sent = web.Json("sw.aspx", "responderID", "programSendEx", "action", "sendmulti", "autoCheck", "false", "data", new JArray(send).ToString());
                Assert.True((bool)sent["first"], sent.ToString());
            }
        }

        [Fact]
        public void CheckedSend_ReachesTheOnlineTerminal()
        {
            // The stand-in terminal that test.sh starts logs each command it gets (201: sync programs).
            string log = Path.Combine(Environment.GetEnvironmentVariable("RDX_STATE") ?? "/var/tmp/rdx", "terminal-TERMINAL-01.log");
            // The terminal's player row, which DeviceControlTests puts in the database (it may run later).
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(DeviceControlTests).TypeHandle);
            using (var web = Admin())
            {
                string programId = (string)CreateProgram(web, Unique("prog"), ProgramJson("text"))["id"];
                var send = new JObject { ["ProgramId"] = programId, ["Name"] = "Send", ["DeviceId"] = "TERMINAL-01", ["Type"] = "normal", ["Priority"] = 1,
                    ["BeginTime"] = "2026-01-01 00:00:00", ["EndTime"] = "2027-01-01 00:00:00" };
                Assert.True((bool)web.Json("sw.aspx", "responderID", "programSendEx", "action", "sendmulti", "autoCheck", "false", "data", new JArray(send).ToString())["first"]);
                string ids = new JArray(Sends(web, "TERMINAL-01").Select(r => (string)r["id"])).ToString();
                // Remembers the log's length before the check. Only text written after that point
                // is read, so commands from earlier tests do not count. FileInfo.Length throws if
                // the log file does not exist.
                long mark = new FileInfo(log).Length;
                Assert.True((bool)web.Json("sw.aspx", "responderID", "programSendEx", "action", "check", "ids", ids, "deviceIds", new JArray("TERMINAL-01").ToString())["first"]);
                string got = "";
                // Polls up to 50 times at 200 ms each, so about ten seconds, and stops as soon as
                // the marker shows up.
                for (int i = 0; i < 50 && !got.Contains("TransitType=201"); i++)
                {
                    System.Threading.Thread.Sleep(200);
                    // FileShare.ReadWrite lets the log be opened while the terminal process still
                    // holds it open for writing.
                    using (var reader = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    {
                        reader.BaseStream.Seek(mark, SeekOrigin.Begin);
                        got = reader.ReadToEnd();
                    }
                }
                Assert.Contains("TransitType=201", got);
            }
        }

        [Fact]
        public void Schedule_IsFilledAndSentToAPlayer_NotToNoPlayer()
        {
            using (var web = Admin())
            {
                string programId = (string)CreateProgram(web, Unique("prog"), ProgramJson("text"))["id"];
                string name = Unique("sch");
                // The schedule is created with a name only, and its id ties the content row and
                // the send to it.
                JObject schedule = web.Json("sw.aspx", "responderID", "scheduling", "action", "create", "data", new JObject { ["Name"] = name }.ToString());
                Assert.True((bool)schedule["first"]);
                string id = (string)schedule["second"]["id"];
                var content = new JObject { ["Name"] = "Morning", ["ProgramId"] = programId, ["SchedulingId"] = id,
                    ["BeginTime"] = "2026-06-01 08:00:00", ["EndTime"] = "2026-06-01 12:00:00", ["Date"] = "2026-06-01" };
                // The content places the program in one morning window of a single day, saved
                // under the schedule id.
                Assert.True((bool)web.Json("sw.aspx", "responderID", "scheduling", "action", "savecontent", "schedulingId", id, "data", new JArray(content).ToString())["first"]);
                // findcontent returns its row count in "third", and one saved content must give 1.
                Assert.Equal(1, (int)web.Json("sw.aspx", "responderID", "scheduling", "action", "findcontent", "schedulingId", id)["third"]);

                string deviceId = AddPlayer();
                Assert.True((bool)web.Json("sw.aspx", "responderID", "scheduling", "action", "send", "name", name, "schedulingId", id, "autoCheck", "false",
                    "schedulingName", name, "data", new JArray(deviceId).ToString())["first"]);
                JToken sent = Sends(web, deviceId).Single();
                Assert.Equal(programId, (string)sent["programId"]);
                // The send record's name is the schedule name, then four spaces, then the content
                // name in parentheses.
                Assert.Equal(name + "    (Morning)", (string)sent["name"]);

                // With an empty device array the send fails, and the test pins the exact text the
                // server puts in "fourth".
                JObject none = web.Json("sw.aspx", "responderID", "scheduling", "action", "send", "name", name, "schedulingId", id, "autoCheck", "false", "data", "[]");
                Assert.False((bool)none["first"]);
                Assert.Equal("The scheduling has none program,failed to send!", (string)none["fourth"]);
            }
        }

        [Fact]
        public void TimelineParts_AreAddedAndSaved_AndUsersAssignedToTheirSlots()
        {
            using (var web = Admin())
            {
                string programId = (string)CreateProgram(web, Unique("prog"), ProgramJson("timershaft"))["id"];
                // A program whose element is of type "timershaft" is expected to get one program
                // line. That line must hold exactly one time line, or the Single on the next line
                // throws.
                string lineId = (string)LineOf(web, programId)["id"];
                string timeLineId = (string)LineOf(web, programId)["timeLines"].Single()["id"];

                // The part belongs to the time line, not to the program line. It is timed from
                // 08:00:00 with a Length of 3600 in "plan" mode.
                var part = new JObject { ["LineId"] = timeLineId, ["Name"] = "Morning", ["IsTiming"] = "true", ["Begintime"] = "08:00:00", ["Length"] = 3600, ["Mode"] = "plan" };
                JObject added = web.Json("sw.aspx", "responderID", "timeline", "action", "addTimepart", "data", part.ToString());
                Assert.True((bool)added["first"]);
                string partId = (string)added["second"]["id"];
                // Adding the same part a second time must fail, so the duplicate is rejected.
                Assert.False((bool)web.Json("sw.aspx", "responderID", "timeline", "action", "addTimepart", "data", part.ToString())["first"]);

                string deviceId = AddPlayer();
                // Weeks and DeviceIds are sent with trailing commas, as the browser builds them.
                // The saved weeks come back as "1,3", so the trailing comma is dropped on save.
                var line = new JObject { ["ID"] = lineId, ["ProgramId"] = programId, ["ProgramName"] = "P", ["BeginTime"] = "2026-06-01", ["EndTime"] = "2026-06-07",
                    ["Weeks"] = "1,3,", ["DeviceIds"] = deviceId + ",", ["PlayerIds"] = "" };
                Assert.True((bool)web.Json("sw.aspx", "responderID", "timeline", "action", "saveProgramLine", "data", line.ToString())["first"]);
                JToken saved = LineOf(web, programId);
                Assert.Equal("1,3", (string)saved["weeks"]);
                // After saveProgramLine the line must still carry the part added earlier, under
                // its first time line.
                Assert.Equal("Morning", (string)saved["timeLines"][0]["timeParts"].Single()["name"]);

                string account = Unique("u");
                var user = new JObject { ["account"] = account, ["name"] = "Name " + account, ["password"] = "Abc123!x", ["state"] = "1" };
                Assert.True((bool)web.Json("sw.aspx", "responderID", "user", "action", "create", "baseInformation", user.ToString(), "groupIds", "[]", "roleIds", "[]")["first"]);
                // The user's id is looked up by account through the paged user list, and Single
                // requires exactly one match.
                string userId = (string)((JArray)web.Json("sw.aspx", "responderID", "user", "action", "getpage", "start", "0", "limit", "10", "name", account)["second"]).Single()["id"];

                string users = new JArray(userId).ToString();
                Assert.True((bool)web.Json("sw.aspx", "responderID", "timershaft", "action", "associatedUsers", "userIds", users, "timeSlotId", partId, "order", "1")["first"]);
                // Linking the same users to the same part a second time must fail.
                Assert.False((bool)web.Json("sw.aspx", "responderID", "timershaft", "action", "associatedUsers", "userIds", users, "timeSlotId", partId, "order", "1")["first"]);
                JToken grid = ((JArray)web.Json("sw.aspx", "responderID", "timershaft", "action", "findUsersByTimePartIds", "timePartIds", new JArray(partId).ToString())["second"]).Single();
                Assert.Equal("Name " + account, (string)grid["userName"]);
                Assert.Equal("Morning", (string)grid["timePartName"]);
                // A newly linked user's slot reports the state "empty".
                Assert.Equal("empty", (string)grid["state"]);
                // Together with the next line this walks the hierarchy: the program line id loads
                // its time line, and the time line id loads its part.
                Assert.Equal(timeLineId, (string)web.Json("sw.aspx", "responderID", "timershaft", "action", "loadTimeLineModel", "id", lineId)["second"].Single()["id"]);
                Assert.Equal(partId, (string)web.Json("sw.aspx", "responderID", "timershaft", "action", "loadTimePartModel", "id", timeLineId)["second"].Single()["id"]);
                JToken slot = web.Json("sw.aspx", "responderID", "timershaft", "action", "findAssociatedUsersByTimeSlotId", "timePartId", partId)["second"].Single();
                Assert.Equal(userId, (string)slot["userId"]);
                // The slot is updated in place by its id, and its order moves from 1 to 7.
                var moved = new JObject { ["Id"] = slot["id"], ["UserId"] = userId, ["Order"] = 7 };
                Assert.True((bool)web.Json("sw.aspx", "responderID", "timershaft", "action", "modifyAssociatedUsersById", "data", moved.ToString())["first"]);
                Assert.Equal(7, (int)web.Json("sw.aspx", "responderID", "timershaft", "action", "findAssociatedUsersByTimeSlotId", "timePartId", partId)["second"].Single()["order"]);
                string other = (string)CreateProgram(web, Unique("prog"), ProgramJson("text"))["id"];
                // The "add" action creates a program line for another program, and its weeks are
                // read back through the same tree.
                Assert.True((bool)web.Json("sw.aspx", "responderID", "timershaft", "action", "add", "data", new JObject { ["ProgramId"] = other, ["Weeks"] = "2", ["BeginTime"] = "2026-06-01", ["EndTime"] = "2026-06-07" }.ToString())["first"]);
                Assert.Equal("2", (string)LineOf(web, other)["weeks"]);

                // One send a planned day (Monday 1 and Wednesday 3 June) to the line's player.
                Assert.True((bool)web.Json("sw.aspx", "responderID", "timershaft", "action", "sendToPlayer", "programId", programId, "timePartIds", new JArray(partId).ToString())["first"]);
                // The first child of each record's beginTime is read as Unix milliseconds and
                // turned into the local day of the month. Weeks "1,3" must give exactly two sends,
                // one on each of those days.
                Assert.Equal(new[] { 1, 3 }, Sends(web, deviceId).Select(x => DateTimeOffset.FromUnixTimeMilliseconds((long)x["beginTime"].First).LocalDateTime.Day).OrderBy(d => d));
                // Removing the slot takes its id together with the user ids and part ids, and the
                // slot lookup must then come back empty.
                Assert.True((bool)web.Json("sw.aspx", "responderID", "timershaft", "action", "deleteAssociatedUsersByIds", "ids", new JArray(slot["id"]).ToString(), "userIds", users, "timePartIds", new JArray(partId).ToString())["first"]);
                Assert.Empty(web.Json("sw.aspx", "responderID", "timershaft", "action", "findAssociatedUsersByTimeSlotId", "timePartId", partId)["second"]);
            }
        }

        private static JToken LineOf(WebClientSession web, string programId)
        {
            // loadAllProgramLine answers with a tree whose children each carry their line data
            // under "attr".
            var tree = (JArray)web.Json("sw.aspx", "responderID", "timershaft", "action", "loadAllProgramLine")["second"]["children"];
            // Single throws when the program has no line or more than one line in the tree.
            return tree.Select(c => c["attr"]).Single(a => (string)a["programId"] == programId);
        }

        [Fact]
        public void PackagingTask_IsListedAndFoundById()
        {
            using (var web = Admin())
            {
                string programId = (string)CreateProgram(web, Unique("prog"), ProgramJson("text"))["id"];
                string export = Unique("exp");
                // The packaging reply is not checked. The task is found afterwards by its name in
                // the task list.
                web.Json("sw.aspx", "responderID", "task", "action", "packageprogram", "id", programId, "name", export,
                    "beginTime", "2026-01-01 00:00:00", "endTime", "2026-01-02 00:00:00");
                JObject tasks = web.Json("sw.aspx", "responderID", "task", "action", "list");
                Assert.True((bool)tasks["first"]);
                // First is used, so the test tolerates more than one task with this name, though
                // Unique should keep it to one.
                string id = (string)((JArray)tasks["second"]).First(t => (string)t["name"] == export)["id"];
                Assert.Equal(export, (string)web.Json("sw.aspx", "responderID", "task", "action", "findbyid", "id", id)["second"]["name"]);
            }
        }

        [Fact]
        public void ElementBackground_IsDrawnAndReturnedAsAPicture()
        {
            using (var web = Admin())
            {
                // forecolor 16711680 is 0xFF0000 and backcolor 255 is 0x0000FF. The assertions
                // below only check that pure red and pure blue both appear somewhere, not which
                // one is the text and which the background.
                var item = new JObject { ["content"] = "Hello", ["font"] = "DejaVu Sans", ["bold"] = "true", ["italic"] = "false", ["underline"] = "false",
                    ["strikeout"] = "false", ["transparent"] = "false", ["fontsize"] = "30", ["forecolor"] = "16711680", ["backcolor"] = "255" };
                // The picture is drawn at 300 by 100. The reply's "second" holds an id that
                // cachedPicture serves the image by.
                JObject made = web.Json("sw.aspx", "responderID", "elementBackground", "type", "marquee", "width", "300", "height", "100",
                    "data", new JObject { ["name"] = "Marquee", ["items"] = new JArray(item) }.ToString());
                Assert.True((bool)made["first"]);

                HttpResponseMessage picture = web.Send("sw.aspx", "responderID", "cachedPicture", "id", (string)made["second"]);
                Assert.Equal("image/png", picture.Content.Headers.ContentType.MediaType);
                using (var bitmap = new Bitmap(picture.Content.ReadAsStreamAsync().Result))
                {
                    Assert.Equal(new Size(300, 100), bitmap.Size);
                    // Reads every one of the 300 × 100 pixels and keeps the distinct ARGB values,
                    // so the color checks below look at the whole image.
                    var colors = Enumerable.Range(0, 300).SelectMany(x => Enumerable.Range(0, 100).Select(y => bitmap.GetPixel(x, y).ToArgb())).Distinct().ToList();
                    Assert.Contains(Color.Blue.ToArgb(), colors);
                    Assert.Contains(Color.Red.ToArgb(), colors);
                }
            }
        }

        [Fact]
        public void ElementBackground_DrawsATicketButtonsPicture_AndATextsName()
        {
            using (var web = Admin())
            {
                string file = Path.Combine(Path.GetTempPath(), Unique("red") + ".png");
                using (var red = new Bitmap(40, 40))
                {
                    using (Graphics g = Graphics.FromImage(red)) g.Clear(Color.Red);
                    red.Save(file, System.Drawing.Imaging.ImageFormat.Png);
                }
                // The uploaded red square's server path comes back in "second" and becomes the
                // button item's src.
                string src = (string)JObject.Parse(web.Upload("sw.aspx", new[] { file }, "responderID", "upload", "action", "upload"))["second"];
                // Each drawing is 200 by 100. The helper asserts success and decodes the cached
                // picture into a Bitmap, which the caller must dispose.
                Func<string, JObject, Bitmap> draw = (type, data) =>
                {
                    JObject made = web.Json("sw.aspx", "responderID", "elementBackground", "type", type, "width", "200", "height", "100", "data", data.ToString());
                    Assert.True((bool)made["first"]);
                    return new Bitmap(web.Send("sw.aspx", "responderID", "cachedPicture", "id", (string)made["second"]).Content.ReadAsStreamAsync().Result);
                };
                using (Bitmap button = draw("taketicketbutton", new JObject { ["items"] = new JArray(new JObject { ["src"] = src }) }))
                {
                    // A point in the lower right part of the button must be the upload's pure red.
                    // That shows the picture was drawn over the area and not left out.
                    Assert.Equal(Color.Red.ToArgb(), button.GetPixel(150, 80).ToArgb());
                }
                var item = new JObject { ["content"] = "Named", ["font"] = "DejaVu Sans", ["bold"] = "false", ["italic"] = "false", ["underline"] = "false",
                    ["strikeout"] = "false", ["transparent"] = "false", ["fontsize"] = "30", ["forecolor"] = "16711680", ["backcolor"] = "255" };
                using (Bitmap text = draw("text", new JObject { ["name"] = "Named", ["items"] = new JArray(item) }))
                {
                    // The text element carries a name as well as its item. A blue pixel anywhere
                    // shows the item was still drawn.
                    Assert.Contains(Enumerable.Range(0, 200).SelectMany(x => Enumerable.Range(0, 100).Select(y => text.GetPixel(x, y).ToArgb())), c => c == Color.Blue.ToArgb());
                }
            }
        }

        [Fact]
        public void ProgramSendRead_FiltersByPriorityAndDeviceIds()
        {
            using (var web = Admin())
            {
                string programId = (string)CreateProgram(web, Unique("prog"), ProgramJson("text"))["id"];
                string[] devices = { AddPlayer(), AddPlayer(), AddPlayer() };
                // Each device gets one send, with the priority equal to its index plus one, so 1,
                // 2 and 3.
                var sends = new JArray(devices.Select((d, i) => new JObject { ["ProgramId"] = programId, ["Name"] = "Send", ["DeviceId"] = d, ["Type"] = "normal", ["Priority"] = i + 1,
                    ["BeginTime"] = "2026-01-01 00:00:00", ["EndTime"] = "2027-01-01 00:00:00" }));
                Assert.True((bool)web.Json("sw.aspx", "responderID", "programSendEx", "action", "sendmulti", "autoCheck", "false", "data", sends.ToString())["first"]);
                Func<JArray, JArray> read = filter => (JArray)web.Json("sw.aspx", "responderID", "programSendEx", "action", "read", "filter", filter.ToString())["second"];
                // The deviceids filter takes its value as a JSON array serialized into a string,
                // not as a nested array.
                var twoDevices = new JObject { ["property"] = "deviceids", ["value"] = new JArray(devices[0], devices[1]).ToString() };
                // Both sides are sorted, because the read does not promise an order.
                Assert.Equal(devices.Take(2).OrderBy(d => d), read(new JArray(twoDevices)).Select(s => (string)s["deviceId"]).OrderBy(d => d));
                // Filters are combined: the priority "2" narrows the two listed devices to
                // devices[1], whose priority is 1 + 1.
                Assert.Equal(new[] { devices[1] }, read(new JArray(twoDevices, new JObject { ["property"] = "priority", ["value"] = "2" })).Select(s => (string)s["deviceId"]));
            }
        }

        [Fact]
        public void ProgramAPI_ListsAndPublishes_WithAToken()
        {
            using (var web = Admin())
            {
                string remark = Unique("api");
                // The token is created with a unique remark and then found by that remark, since
                // the add reply is not used for it.
                Assert.True((bool)web.Json("sw.aspx", "responderID", "token", "action", "addtokens", "enable", "true", "remark", remark)["first"]);
                JToken token = ((JArray)web.Json("sw.aspx", "responderID", "token", "action", "findalltokens")["second"]).Single(t => (string)t["remark"] == remark);
                try
                {
                    string programId = (string)CreateProgram(web, Unique("prog"), ProgramJson("text"))["id"];
                    string category = Unique("cat");
                    string categoryId = (string)web.Json("sw.aspx", "responderID", "category", "action", "add", "data", new JObject { ["Name"] = category, ["Type"] = "program" }.ToString())["second"]["id"];
                    // The category is set through a plain request whose reply is not checked. The
                    // lookups below show whether it took effect.
                    web.Send("sw.aspx", "responderID", "program", "action", "updatecategoryid", "Id", programId, "CategoryId", categoryId);
                    // This session never logs in, so its API.aspx calls are allowed only through
                    // the access token.
                    var api = new WebClientSession();
                    JObject list = api.Json("API.aspx", "apiID", "program", "accessToken", (string)token["token"], "command", "getprogram");
                    Assert.Equal("0", (string)list["errorCode"]);
                    Assert.Equal(category, (string)((JArray)list["data"]).Single(p => (string)p["id"] == programId)["categoryName"]);
                    Assert.Equal(category, (string)web.Json("sw.aspx", "responderID", "program", "action", "getbyid", "id", programId)["second"]["categoryName"]);
                    // No other program has a category, so it heads the page sorted by category.
                    var page = (JArray)web.Json("sw.aspx", "responderID", "program", "action", "read", "start", "0", "limit", "1", "sort", "[{\"property\":\"CategoryId\",\"direction\":\"DESC\"}]")["second"];
                    Assert.Equal(category, (string)page.Single(p => (string)p["id"] == programId)["categoryName"]);
                    var newProgram = new JObject { ["Name"] = Unique("apiprog"), ["State"] = "n", ["CategoryId"] = categoryId, ["Json"] = ProgramJson("text") };
                    // A program created through the API with a CategoryId must report that
                    // category's name in its reply.
                    Assert.Equal(category, (string)api.Json("API.aspx", "apiID", "program", "accessToken", (string)token["token"], "command", "newprogram", "programData", newProgram.ToString())["data"]["categoryName"]);

                    string deviceId = AddPlayer();
                    var send = new JObject { ["ProgramId"] = programId, ["DeviceId"] = deviceId, ["Name"] = "Api send", ["BeginTime"] = "2026-06-01 08:00:00", ["EndTime"] = "2026-06-01 09:00:00" };
                    // With autoCheck "true" the API send must leave the record already "checked",
                    // unlike the admin sends above that pass "false".
                    Assert.Equal("0", (string)api.Json("API.aspx", "apiID", "program", "accessToken", (string)token["token"], "command", "programsend", "autoCheck", "true", "data", new JArray(send).ToString())["errorCode"]);
                    Assert.Equal("checked", (string)Sends(web, deviceId).Single()["checkState"]);

                    send["EndTime"] = "2026-06-02 09:00:00";
                    // The same send with its end a day later must be refused with the error code
                    // "628".
                    Assert.Equal("628", (string)api.Json("API.aspx", "apiID", "program", "accessToken", (string)token["token"], "command", "programsend", "autoCheck", "true", "data", new JArray(send).ToString())["errorCode"]);
                    // The unknown token "nothing" must be answered with the error code "504".
                    Assert.Equal("504", (string)api.Json("API.aspx", "apiID", "program", "accessToken", "nothing", "command", "getprogram")["errorCode"]);
                }
                finally
                {
                    // The token is removed through the action named "romovetokens", even when an
                    // assert above failed.
                    web.Json("sw.aspx", "responderID", "token", "action", "romovetokens", "ids", (string)token["id"]);
                }
            }
        }
    }
}
