using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using RendaDex.DBUtility;
using RendaDex.Media.DBDAO;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.NetWork;
using RendaDex.Media.NetWork;
using RendaDex.Media.Serialization;
using Xunit;
using static RendaDex.Media.Tests.WebClientSession;

namespace RendaDex.Media.Tests
{
    /// <summary>
    /// Player files, update tasks and cache servers through the running site (an administrator's
    /// session, or a player's requests without one), and the media server's 703, 1001 and 1201
    /// frames read as their web callers read them.
    /// </summary>
    public class PlayerFilesTests
    {
        /// <summary>
        /// Computed once when the type is first used. WebRoot and every pack path build on it.
        /// </summary>
        private static readonly string Root = FindRoot();
        /// <summary>
        /// Files written under this folder are what the site serves as "/opt/update/...".
        /// </summary>
        private static readonly string WebRoot = Path.Combine(Root, "RendaDex.Media.Web.BehindCode", "web");

        /// <summary>
        /// Climbs parent directories from the test binaries until one contains a
        /// RendaDex.Media.Server folder, and takes that as the source root.
        /// </summary>
        private static string FindRoot()
        {
            DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "RendaDex.Media.Server"))) dir = dir.Parent;
            return dir.FullName;
        }


        /// <summary>
        /// Writes a player straight to the database with a unique name and device id and an empty
        /// attribute list. Tests then use its Id and DeviceId in requests.
        /// </summary>
        private static PlayerModel NewPlayer()
        {
            var player = new PlayerModel { Name = Unique("n"), DeviceId = Unique("d"), CreateTime = DateTime.Now, Attributes = new List<PlayerAttributeModel>() };
            using (DbConnection connection = DbHelper.Provider.Factory.CreateConnection())
            {
                connection.ConnectionString = DbHelper.ConnectionString;
                new PlayerDAO().Add(player, connection);
            }
            return player;
        }

        /// <summary>A file under the web root's update folder, as an administrator puts an update pack there.</summary>
        private static string NewPack(string content)
        {
            // The returned name is the site-relative path that requests use; prefixed with
            // WebRoot, it is the path on disk.
            string name = "/opt/update/" + Unique("pack") + ".zip";
            // Creates the update folder if it is missing; if it already exists, nothing changes.
            Directory.CreateDirectory(Path.Combine(WebRoot, "opt", "update"));
            File.WriteAllText(WebRoot + name, content);
            return name;
        }

        /// <summary>
        /// A logged-in administrator session. The caller disposes it.
        /// </summary>
        private static WebClientSession Admin()
        {
            var web = new WebClientSession();
            Assert.True(web.Login());
            return web;
        }

        [Fact]
        public void CacheServer_IsAdded_BoundToAPlayer_Listed_AndRemoved()
        {
            using (var web = Admin())
            using (var player = new WebClientSession())
            {
                string name = Unique("cs");
                // Id "0" in the saved data makes the call create a new cache server.
                Assert.True((bool)web.Json("sw.aspx", "responderID", "cacheServer", "action", "save", "data", "{\"Id\":\"0\",\"Name\":\"" + name + "\",\"Ip\":\"10.77.0.2\",\"Port\":6101}")["first"]);
                // findall answers with a bare JSON array, not the first/second shape.
                JArray found = JArray.Parse(web.Text("sw.aspx", "responderID", "cacheServer", "action", "findall", "name", name));
                string id = (string)found.Single()["id"];
                // Ids carry a "CS" prefix. The calls below use id.Substring(2), the part after it.
                Assert.StartsWith("CS", id);

                PlayerModel p = NewPlayer();
                // binding returns in "second" the number of bindings made: one player to one
                // server gives 1.
                Assert.Equal(1, (int)web.Json("sw.aspx", "responderID", "cacheServer", "action", "binding", "playerIds", p.Id, "cacheServerIds", id)["second"]);
                Assert.Equal(id.Substring(2), (string)web.Json("sw.aspx", "responderID", "cacheServer", "action", "getbindingcacheservers", "playerId", p.Id)["second"]["value"]);
                // The player asks for its download server: its own cache server unless it is in the "cl" list.
                Assert.Equal("http://10.77.0.2:6101", player.Text("sw.aspx", "responderID", "downloadFile", "action", "getresourceserver", "deviceID", p.DeviceId));
                // Passing the bound server's own URL in "cl" excludes it, leaving no server, so
                // the answer is empty text.
                Assert.Equal("", player.Text("sw.aspx", "responderID", "downloadFile", "action", "getresourceserver", "deviceID", p.DeviceId, "cl", "http://10.77.0.2:6101"));
                // cacheserverinfo takes the id without its prefix and answers "ip:port" with no
                // scheme.
                Assert.Equal("10.77.0.2:6101", player.Text("sw.aspx", "responderID", "downloadFile", "action", "cacheserverinfo", "csid", id.Substring(2)));
                Assert.Equal("csid is empty!", player.Text("sw.aspx", "responderID", "downloadFile", "action", "cacheserverinfo"));

                // Only a binding that was there counts as unbound.
                Assert.Equal(1, (int)web.Json("sw.aspx", "responderID", "cacheServer", "action", "unbinding", "playerIds", p.Id)["second"]);
                // The binding is already gone, so a second unbinding counts 0.
                Assert.Equal(0, (int)web.Json("sw.aspx", "responderID", "cacheServer", "action", "unbinding", "playerIds", p.Id)["second"]);

                Assert.True((bool)web.Json("sw.aspx", "responderID", "cacheServer", "action", "delete", "ids", id)["first"]);
                Assert.Empty(JArray.Parse(web.Text("sw.aspx", "responderID", "cacheServer", "action", "findall", "name", name)));
            }
        }

        [Fact]
        public void DownloadFile_ServesListHashAndContent_OnlyUnderItsFolders()
        {
            // The content is 23 bytes: "pack content " is 13 and the digits add 10. Offset 13
            // therefore skips exactly to "0123456789".
            string pack = NewPack("pack content 0123456789");
            using (var player = new WebClientSession())
            {
                // list answers with one site path per line, so the pack is matched as a whole
                // line.
                Assert.Contains(pack, player.Text("sw.aspx", "responderID", "downloadFile", "action", "list", "dir", "/opt/update").Split('\n'));
                string hash = player.Text("sw.aspx", "responderID", "downloadFile", "action", "hash", "src", pack);
                Assert.NotEmpty(hash);
                // Two calls must give the same hash. The algorithm itself is not checked.
                Assert.Equal(hash, player.Text("sw.aspx", "responderID", "downloadFile", "action", "hash", "src", pack));
                Assert.Equal("23", player.Text("sw.aspx", "responderID", "downloadFile", "action", "length", "src", pack));
                Assert.Equal("pack content 0123456789", player.Text("sw.aspx", "responderID", "downloadFile", "action", "content", "src", pack));
                // A download resumed at an offset gets the rest of the file.
                Assert.Equal("0123456789", player.Text("sw.aspx", "responderID", "downloadFile", "action", "content", "src", pack, "offset", "13"));

                // A path outside the served folders gets 404 rather than content.
                Assert.Equal(HttpStatusCode.NotFound, player.Send("sw.aspx", "responderID", "downloadFile", "action", "hash", "src", "/Web.config").StatusCode);
            }
        }

        /// <summary>
        /// An administrator creates an update task for a player; the player then finds it without
        /// logging in and reports it finished.
        /// </summary>
        [Fact]
        public void UpdateTask_IsCreated_SeenByItsPlayer_AndFinished()
        {
            string pack = NewPack("update");
            PlayerModel p = NewPlayer();
            using (var web = Admin())
            using (var player = new WebClientSession())
            {
                // Mac is the player's DeviceId, and the answer names the matching player in
                // playerName.
                JObject created = web.Json("sw.aspx", "responderID", "playerUpdateTask", "action", "create", "data", "{\"Mac\":\"" + p.DeviceId + "\",\"PackageName\":\"" + pack + "\"}");
                Assert.True((bool)created["first"]);
                Assert.Equal(p.Name, (string)created["second"]["playerName"]);
                string taskId = (string)created["second"]["id"];
                Assert.Contains(web.Json("sw.aspx", "responderID", "playerUpdateTask", "action", "getupdatepacklist")["second"], t => (string)t["packageName"] == pack);
                // This filters by both pack and device, and "third" is the total number of
                // matching tasks.
                JObject page = web.Json("sw.aspx", "responderID", "playerUpdateTask", "action", "findpagebypackpath", "packPath", pack, "deviceId", p.DeviceId, "limit", "10");
                Assert.Equal(1, (int)page["third"]);
                // The task grid sorts by the player's name.
                Assert.True((bool)web.Json("sw.aspx", "responderID", "playerUpdateTask", "action", "read", "limit", "5", "sort", "[{\"property\":\"playerName\",\"direction\":\"ASC\"}]")["first"]);
                // A page of one task counts all tasks, for the grid's pages.
                string other = (string)web.Json("sw.aspx", "responderID", "playerUpdateTask", "action", "create", "data", "{\"Mac\":\"" + NewPlayer().DeviceId + "\",\"PackageName\":\"" + NewPack("other") + "\"}")["second"]["id"];
                // A limit of 100000 reads every task in one page. A one-row page's "third" must
                // still equal that count.
                int tasks = ((JArray)web.Json("sw.aspx", "responderID", "playerUpdateTask", "action", "read", "limit", "100000")["second"]).Count;
                Assert.Equal(tasks, (int)web.Json("sw.aspx", "responderID", "playerUpdateTask", "action", "read", "limit", "1")["third"]);

                // The player asks for its unfinished task, then reports it done.
                string[] call = { "responderID", "common", "class", "PlayerUpdateTaskService", "method", "GetUnfinishedTaskByMac", "arguments", "[\"" + p.DeviceId + "\"]" };
                // The same call array is sent before and after finishing, so the two answers can
                // be compared.
                JObject seen = JObject.Parse(player.Text("sw.aspx", call));
                Assert.Equal(taskId, (string)seen["id"]);
                Assert.Equal(pack, (string)seen["packageName"]);
                // SetTaskFinished answers with the plain text "1".
                Assert.Equal("1", player.Text("sw.aspx", "responderID", "common", "class", "PlayerUpdateTaskService", "method", "SetTaskFinished", "arguments", "[\"" + taskId + "\"]"));
                // Once finished, the task is no longer unfinished, so the same call answers with
                // empty text.
                Assert.Equal("", player.Text("sw.aspx", call));
                page = web.Json("sw.aspx", "responderID", "playerUpdateTask", "action", "findpagebypackpath", "packPath", pack, "limit", "10");
                // The finished task's state is 1.
                Assert.Equal(1, (int)page["second"].Single()["state"]);

                // destory takes a JSON array of ids. Both tasks are removed, including the second
                // one created above.
                Assert.True((bool)web.Json("sw.aspx", "responderID", "playerUpdateTask", "action", "destory", "data", "[\"" + taskId + "\",\"" + other + "\"]")["first"]);
                Assert.Equal(0, (int)web.Json("sw.aspx", "responderID", "playerUpdateTask", "action", "findpagebypackpath", "packPath", pack, "limit", "10")["third"]);
            }
        }

        [Fact]
        public void UploadedLog_IsImportedIntoThePlayerLog()
        {
            // The device id is "00:10:" plus 8 hex characters of a Guid, so each run's log rows
            // are its own.
            string device = "00:10:" + Guid.NewGuid().ToString("N").Substring(0, 8);
            using (var client = new System.Net.Http.HttpClient())
            {
                // Posts without a session: one tab-separated record dated 2012-08-30, in a file
                // named statistic20120830.log. "type" picks the log folder, and the answer is the
                // text "True" or "False".
                string Upload(string type)
                {
                    var form = new MultipartFormDataContent();
                    form.Add(new ByteArrayContent(Encoding.UTF8.GetBytes("2012-08-30 13:23:43,312\t\tvideo\t\tprog1\t\ta.mp4\t\t12.6\n")), "file", "statistic20120830.log");
                    string url = WebClientSession.Site + "/sw.aspx?responderID=playerUploadFile&action=upload&deviceId=" + device + "&type=" + type;
                    return client.PostAsync(url, form).Result.Content.ReadAsStringAsync().Result;
                }
                // A type that climbs out of the log folder is refused.
                Assert.Equal("False", Upload("../../bin"));
                // With the "statistic" type, the upload is accepted.
                Assert.Equal("True", Upload("statistic"));
            }

            // The import thread takes the file within its 30 s round; the log is read as a page reads it.
            JArray found = new JArray();
            using (var web = new WebClientSession())
            {
                // Up to 90 reads, one second apart, stopping as soon as any record is found.
                for (int i = 0; i < 90 && found.Count == 0; i++)
                {
                    Thread.Sleep(1000);
                    // Find's arguments are a list of devices, a null argument, and a from/to range
                    // that brackets the record's date.
                    found = JArray.Parse(web.Text("sw.aspx", "responderID", "common", "class", "LogsService", "method", "Find",
                        "arguments", "[[\"" + device + "\"],null,\"2012-08-30T00:00:00\",\"2012-08-31T00:00:00\"]"));
                }
            }
            // Exactly one record must come back, and its url is the "a.mp4" column from the
            // uploaded line.
            Assert.Equal("a.mp4", (string)found.Single()["url"]);
        }

        /// <summary>
        /// Sends one packed frame to the media server, then reads a 4-byte reply type and a 4-byte
        /// length, both converted from network byte order, and that many bytes of UTF-8 text. The
        /// text is null when the length is 0. A frame of type 1 is sent before the socket closes.
        /// </summary>
        private static KeyValuePair<int, string> Ask(int type, object body = null)
        {
            using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
            {
                // A 10 s receive timeout turns a silent server into a failed test instead of a
                // hang.
                socket.ReceiveTimeout = 10000;
                socket.Connect("10.77.0.2", 6100);
                TCPSafeOperator.Send(socket, body == null ? MessageHelper.Pack(type) : MessageHelper.Pack(type, body));
                int reply = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(TCPSafeOperator.Receive(socket, 4), 0));
                int length = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(TCPSafeOperator.Receive(socket, 4), 0));
                string text = length > 0 ? Encoding.UTF8.GetString(TCPSafeOperator.Receive(socket, length)) : null;
                TCPSafeOperator.Send(socket, MessageHelper.Pack(1));
                return new KeyValuePair<int, string>(reply, text);
            }
        }

        [Fact]
        public void SourceServer_IsTheWebServersDataPage()
        {
            var reply = Ask(703);
            Assert.Equal(704, reply.Key);
            // The reply text is itself a packed value, so it is unpacked again to get
            // "host:port/sw.aspx".
            string address = MessageHelper.Unpack<string>(Encoding.UTF8.GetBytes(reply.Value));
            Assert.Equal("10.77.0.2:6101/sw.aspx", address);
            // SourceUtility lists a directory through it.
            string pack = NewPack("x");
            using (var client = new System.Net.Http.HttpClient())
            {
                string files = client.GetStringAsync("http://" + address + "?responderId=downloadFile&action=files&dir=/opt/update").Result;
                Assert.Contains(pack, files.Split('\n'));
            }
        }

        [Fact]
        public void Collect_StartsKnownCollectors_AndRefusesOthers()
        {
            // A 1201 frame with no body is still answered with 1202.
            Assert.Equal(1202, Ask(1201).Key);
            var weather = new CollectDataModel();
            weather.Ids.Add("101010100");
            weather.Collectors.Add(CollectDataModel.WEATHER_COLLECTOR);
            // The id passed to the weather collector is taken as given.
            Assert.Equal(1202, Ask(1201, weather).Key);
            var unknown = new CollectDataModel();
            unknown.Collectors.Add("NoSuchCollector");
            // A collector name the server does not know is answered with code 3.
            Assert.Equal(3, Ask(1201, unknown).Key);
        }

        [Fact]
        public void DirectoryPackage_PacksListsAndDeletesATask()
        {
            string pack = NewPack("packed content");
            string user = Unique("u");
            // The source is a site path and the destination is that path under "/resource". The
            // zip is written below the web root, in opt/temp/task/<user>/p.
            var task = new DirectoryPackageTaskModel
            {
                Id = Unique("t"), Type = DirectoryPackageTaskModel.TaskType.NewTask, UserId = user, Name = "p",
                RootPath = WebRoot + "/", TargetFile = WebRoot + "/opt/temp/task/" + user + "/p",
                SourceFileList = new List<string> { pack }, DestFileList = new List<string> { "/resource" + pack }
            };
            // 1002 only acknowledges the task; packing continues in the background.
            Assert.Equal(1002, Ask(1001, task).Key);

            // A ListTask puts the user id in Id and lists that user's tasks.
            var list = new DirectoryPackageTaskModel { Id = user, Type = DirectoryPackageTaskModel.TaskType.ListTask };
            DirectoryPackageTaskModel listed = null;
            // Polls up to 50 times, 200 ms apart (about 10 s), until State leaves 0. Single relies
            // on this user owning just the one task.
            for (int i = 0; i < 50 && (listed == null || listed.State == 0); i++)
            {
                Thread.Sleep(200);
                var reply = Ask(1001, list);
                Assert.Equal(1002, reply.Key);
                listed = MessageHelper.Unpack<List<DirectoryPackageTaskModel>>(Encoding.UTF8.GetBytes(reply.Value)).Single();
            }
            Assert.Equal(1, listed.State);
            Assert.Equal(100, listed.Percent);
            using (ZipArchive zip = ZipFile.OpenRead(listed.TargetFile))
            using (StreamReader reader = new StreamReader(zip.GetEntry("resource" + pack).Open()))
            {
                Assert.Equal("packed content", reader.ReadToEnd());
            }

            // A DeleteTask names the task by its own id and also removes the zip it produced.
            var delete = new DirectoryPackageTaskModel { Id = task.Id, Type = DirectoryPackageTaskModel.TaskType.DeleteTask };
            Assert.Equal(1002, Ask(1001, delete).Key);
            Assert.False(File.Exists(listed.TargetFile));
            // The task is already deleted, so the second delete gets code 3.
            Assert.Equal(3, Ask(1001, delete).Key);
            // Spaces and newlines are stripped, so only an empty list passes, however the reply is
            // formatted.
            Assert.Equal("[]", Ask(1001, list).Value.Replace(" ", "").Replace("\n", ""));
        }
    }
}
