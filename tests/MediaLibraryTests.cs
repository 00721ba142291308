/*
 * Exercises the media library's HTTP responders end to end against a running site. Each test logs
 * a WebClientSession in, makes its media with ffmpeg through Make and drives responders on sw.aspx
 * through Do, or API.aspx with a token, then checks the JSON answers, whose "first" is the success
 * flag and whose "second" onward carry the payload. Tree and Grid read a folder's two listings,
 * and MakeFolder creates a uniquely named folder under Home that most tests delete at their end.
 * Video is converted after the upload returns, so tests poll the listings, 60 tries at 500 ms
 * (about 30 s), before asserting on it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;
using static RendaDex.Media.Tests.WebClientSession;

namespace RendaDex.Media.Tests
{
    /// <summary>
    /// The media library (ResourceNewResponder, ResourceResponder, recyclebin, resourcerecipe,
    /// upload) and the token API resource, through HTTP; the picture and the video are made here
    /// with ffmpeg, the video converted by the media server's converter (test.sh starts it).
    /// </summary>
    public class MediaLibraryTests
    {
        /// <summary>
        /// Responder ID for most library calls. ResourceResponder is the one that
        /// OldFileManager_DispatchesItsActions drives.
        /// </summary>
        private const string Library = "ResourceNewResponder";
        /// <summary>
        /// The administrator's library root. MakeFolder returns Home + "/" + name, and
        /// deletedirectory later gets that name back by cutting Home plus one slash off the front.
        /// </summary>
        private static readonly string Home = "/opt/resources/Administrator";


        /// <summary>
        /// A file made by ffmpeg from its test source: a 640x480 picture or a 2 s 320x240 video
        /// (.flv, or H.264 .mp4).
        /// </summary>
        private static string Make(string name)
        {
            // Each call gets a fresh temp directory, so repeated names such as pic.png from
            // different tests or runs never overwrite each other. The file keeps the requested
            // name because the listings are later matched by that name.
            string file = Path.Combine(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Unique("media"))).FullName, name);
            // testsrc at 10 frames per second for 2 s gives 20 frames of 320x240, which the tests
            // read back as duration "00:00:02" and resolution "320x240".
            string video = "-f lavfi -i testsrc=duration=2:size=320x240:rate=10 -c:v ";
            // The extension picks the codec: ".flv" uses flv1, ".mp4" uses libx264, and any other
            // name gets one 640x480 frame whose format ffmpeg infers from the extension (for
            // example .png).
            string args = name.EndsWith(".flv") ? video + "flv1" : name.EndsWith(".mp4") ? video + "libx264"
                : "-f lavfi -i testsrc=size=640x480 -frames:v 1";
            // -y overwrites without asking and -loglevel error keeps the output quiet. The path is
            // quoted so a temp path with spaces stays one argument.
            using (Process p = Process.Start(new ProcessStartInfo("/usr/bin/ffmpeg", "-y -loglevel error " + args + " \"" + file + "\"") { UseShellExecute = false }))
            {
                // Waiting makes sure the file is complete before an upload reads it. The exit code
                // is not checked; the File.Exists assertion below is the only check.
                p.WaitForExit();
            }
            Assert.True(File.Exists(file));
            return file;
        }

        /// <summary>
        /// Puts the responderID pair in front of the alternating name/value fields and hands them
        /// to web.Json. For example, Do(web, Library, "action", "getoptions") sends
        /// responderID=ResourceNewResponder and action=getoptions. Fields must come in pairs.
        /// </summary>
        private static JObject Do(WebClientSession web, string responder, params string[] fields)
        {
            return web.Json("sw.aspx", new[] { "responderID", responder }.Concat(fields).ToArray());
        }

        /// <summary>
        /// listdirectory with listFile=true returns folders and files as nodes carrying id (full
        /// path), text (name), type and resourceID. Success is asserted here, so every caller can
        /// rely on the node array.
        /// </summary>
        private static JArray Tree(WebClientSession web, string directory)
        {
            JObject r = Do(web, Library, "action", "listdirectory", "directory", directory, "listFile", "true");
            Assert.True((bool)r["first"]);
            return (JArray)r["second"];
        }

        /// <summary>
        /// The grid view of a folder. An empty fileName asks for all rows, which carry name,
        /// duration and resolution. Unlike Tree, it does not assert success.
        /// </summary>
        private static JArray Grid(WebClientSession web, string directory)
        {
            return (JArray)Do(web, Library, "action", "getall", "path", directory, "fileName", "")["second"];
        }

        /// <summary>
        /// The folder name comes from Unique so that concurrent or repeated runs do not share
        /// folders. The returned full path is what every later call uses.
        /// </summary>
        private static string MakeFolder(WebClientSession web)
        {
            string name = Unique("lib");
            Assert.True((bool)Do(web, Library, "action", "createdirectory", "remotePath", Home, "newName", name)["first"]);
            return Home + "/" + name;
        }

        /// <summary>
        /// Walks one folder through its whole life: a subfolder, upload of a picture and a video,
        /// conversion, rename, recycle, restore, permanent delete, and finally removal of the
        /// folder.
        /// </summary>
        [Fact]
        public void Library_UploadListRenameRecycleRestoreAndDelete()
        {
            using (var web = new WebClientSession())
            {
                Assert.True(web.Login());
                string folder = MakeFolder(web);
                string sub = Unique("sub");
                Assert.True((bool)Do(web, Library, "action", "createdirectory", "remotePath", folder, "newName", sub)["first"]);
                // A folder node's id is its full path, so the match is on folder + "/" + sub, not
                // on the bare name.
                Assert.Contains(Tree(web, folder), n => (string)n["id"] == folder + "/" + sub && (string)n["type"] == "folder");

                // Upload answers with the plain text "true" rather than the JSON shape that Do
                // reads.
                Assert.Equal("true", web.Upload("sw.aspx", new[] { Make("pic.png"), Make("clip.flv") },
                    "responderID", Library, "action", "upload", "remotePath", folder));

                // The picture is listed at once; the video once the converter has made it and its thumbnail.
                Assert.Contains(Tree(web, folder), n => (string)n["text"] == "pic.png" && (string)n["resourceID"] != "0");
                JToken video = null;
                // Sleep sits in the for-increment, so it runs after every attempt: at most 60
                // reads, about 30 s, ending early once the grid shows clip.flv.
                for (int i = 0; i < 60 && video == null; i++, Thread.Sleep(500))
                    video = Grid(web, folder).FirstOrDefault(g => (string)g["name"] == "clip.flv");
                Assert.NotNull(video);
                // The converter marks the video's row converted through DBService.asmx: then the tree lists it.
                bool listed = false;
                // The grid showing the video is not enough; the tree is polled separately with the
                // same 60 × 500 ms budget.
                for (int i = 0; i < 60 && !listed; i++, Thread.Sleep(500))
                    listed = Tree(web, folder).Any(n => (string)n["text"] == "clip.flv");
                Assert.True(listed);
                Assert.Equal("00:00:02", (string)video["duration"]);
                Assert.Equal("320x240", (string)video["resolution"]);
                // The converter's thumbnail is stored beside the video as its name plus
                // ".preview.jpg" and is fetched through the download action.
                byte[] thumb = web.Send("sw.aspx", "responderID", Library, "action", "download", "fileName", folder + "/clip.flv.preview.jpg").Content.ReadAsByteArrayAsync().Result;
                // FF D8 is the JPEG start-of-image marker, so this checks that a real JPEG came
                // back.
                Assert.Equal(new byte[] { 0xFF, 0xD8 }, thumb.Take(2));
                JObject size = Do(web, Library, "action", "picturesize", "src", folder + "/pic.png");
                // Width 640 is the size Make gives every picture.
                Assert.Equal(640, (int)size["second"]["width"]);

                Assert.True((bool)Do(web, Library, "action", "renamefile", "remotePath", folder, "oldName", "pic.png", "newName", "renamed.png")["first"]);
                // Single requires exactly one renamed.png. Its resourceID feeds the recycle-bin
                // filter below.
                JToken picture = Tree(web, folder).Single(n => (string)n["text"] == "renamed.png");

                // Deleted, it goes to the recycle bin and leaves the lists; undo brings it back; deleted again, and for good from the bin.
                string filter = new JArray(new JObject { ["property"] = "ObjIdNumber", ["value"] = (string)picture["resourceID"] }).ToString();
                // The filter narrows the bin to this picture's ObjIdNumber, so entries from other
                // tests never reach the Single or Empty checks.
                Func<JArray> bin = () => (JArray)Do(web, "recyclebin", "action", "read", "start", "0", "limit", "10", "filter", filter)["second"];
                // Counts the picture in both listings: 2 while it is visible, 0 once it is gone
                // from both.
                Func<int> shown = () => Tree(web, folder).Count(n => (string)n["text"] == "renamed.png") + Grid(web, folder).Count(g => (string)g["name"] == "renamed.png");
                // Delete takes a JSON array of full paths; the same string is reused for the
                // second delete.
                string delete = new JArray(folder + "/renamed.png").ToString();
                Assert.True((bool)Do(web, Library, "action", "delete", "data", delete)["first"]);
                JToken recycled = bin().Single();
                // The bin lists the entry by name without its extension.
                Assert.Equal("renamed", (string)recycled["name"]);
                Assert.Equal(0, shown());
                // Undo takes the bin entry's id, not the file path.
                Assert.True((bool)Do(web, "recyclebin", "action", "undo", "data", new JArray((string)recycled["id"]).ToString())["first"]);
                Assert.Empty(bin());
                // Restored, the picture is back in both the tree and the grid.
                Assert.Equal(2, shown());

                Assert.True((bool)Do(web, Library, "action", "delete", "data", delete)["first"]);
                // The bin's id is read fresh, since the second delete makes a new entry.
                Assert.True((bool)Do(web, "recyclebin", "action", "delete", "data", new JArray((string)bin().Single()["id"]).ToString())["first"]);
                Assert.Empty(bin());
                Assert.Equal(0, shown());

                Assert.True((bool)Do(web, Library, "action", "delete", "data", new JArray(folder + "/clip.flv").ToString())["first"]);
                Assert.DoesNotContain(Grid(web, folder), g => (string)g["name"] == "clip.flv");
                // For example, "/opt/resources/Administrator/lib1" gives the parent Home and the
                // oldName "lib1".
                Assert.True((bool)Do(web, Library, "action", "deletedirectory", "remotePath", Home, "oldName", folder.Substring(Home.Length + 1))["first"]);
                Assert.DoesNotContain(Tree(web, Home), n => (string)n["id"] == folder);
            }
        }

        /// <summary>
        /// Zips chosen files for download, and checks that paths outside the library and users
        /// without rights to the files are refused.
        /// </summary>
        [Fact]
        public void Library_DownloadsChosenFilesAsZip()
        {
            using (var web = new WebClientSession())
            {
                Assert.True(web.Login());
                string folder = MakeFolder(web);
                // The upload's answer is not checked here; the zip below depends on the file being
                // there.
                web.Upload("sw.aspx", new[] { Make("zipped.png") }, "responderID", Library, "action", "upload", "remotePath", folder);
                // On success, "second" holds the generated zip's path, which the download action
                // then serves by that name.
                JObject r = Do(web, Library, "action", "generatedownloadfile", "data", new JArray(folder + "/zipped.png").ToString());
                Assert.True((bool)r["first"]);
                var zip = web.Send("sw.aspx", "responderID", Library, "action", "download", "fileName", (string)r["second"]);
                Assert.Equal("application/zip", zip.Content.Headers.ContentType.MediaType);
                byte[] bytes = zip.Content.ReadAsByteArrayAsync().Result;
                // "PK" is the signature that opens every zip local file header.
                Assert.Equal("PK", Encoding.ASCII.GetString(bytes, 0, 2));
                // Zip headers store entry names uncompressed, so the name shows up in the raw
                // bytes.
                Assert.Contains("zipped.png", Encoding.UTF8.GetString(bytes));
                Assert.False((bool)Do(web, Library, "action", "generatedownloadfile", "data", new JArray("/Web.config").ToString())["first"]);
                // A user with no right to the others' files zips and copies none of them.
                string account = Unique("u");
                // The new account's password meets the strength rules (it is accepted in
                // PasswordStrengthTests), and its only role is log_viewLog.
                WebAdminTests.AddUser(web, account, "Abc123!x", WebAdminTests.AddGroup(web, Unique("g"), ""), WebAdminTests.AddRole(web, "log_viewLog"));
                using (var user = new WebClientSession())
                {
                    Assert.True(user.Login(account, "Abc123!x"));
                    Assert.False((bool)Do(user, Library, "action", "generatedownloadfile", "data", new JArray(folder + "/zipped.png").ToString())["first"]);
                    Assert.False((bool)Do(user, Library, "action", "copy", "sourcePaths", new JArray(folder + "/zipped.png").ToString(), "destPath", folder)["first"]);
                }
                // Cleanup only; its answer is not asserted.
                Do(web, Library, "action", "deletedirectory", "remotePath", Home, "oldName", folder.Substring(Home.Length + 1));
            }
        }

        [Fact]
        public void Library_CopiesZipsAndRenamesAFolderOfH264Video()
        {
            using (var web = new WebClientSession())
            {
                Assert.True(web.Login());
                string folder = MakeFolder(web);
                // "Clips" can be a fixed name because the parent folder from MakeFolder is already
                // unique.
                Assert.True((bool)Do(web, Library, "action", "createdirectory", "remotePath", folder, "newName", "Clips")["first"]);
                Assert.Equal("true", web.Upload("sw.aspx", new[] { Make("cam.mp4") }, "responderID", Library, "action", "upload", "remotePath", folder + "/Clips"));
                // Once converted, the H.264 video is listed; copied beside itself, with its size.
                bool listed = false;
                for (int i = 0; i < 60 && !listed; i++, Thread.Sleep(500))
                    listed = Grid(web, folder + "/Clips").Any(g => (string)g["name"] == "cam.mp4");
                Assert.True(listed);
                // Copying a folder into its own parent makes a sibling named with a "-copy"
                // suffix.
                Assert.True((bool)Do(web, Library, "action", "copy", "sourcePaths", new JArray(folder + "/Clips").ToString(), "destPath", folder)["first"]);
                // Single requires the copy to hold just cam.mp4, and its resolution must carry
                // over from the converted source.
                Assert.Equal("320x240", (string)Grid(web, folder + "/Clips-copy").Single()["resolution"]);
                Assert.True((bool)Do(web, Library, "action", "generatedownloadfile", "data", new JArray(folder + "/Clips").ToString())["first"]);
                // A renamed folder keeps its case in the stored paths.
                Assert.True((bool)Do(web, Library, "action", "renamedirectory", "remotePath", folder + "/Clips-copy", "oldName", "Clips-copy", "newName", "MyClips")["first"]);
                // FindByFolderName is called through the common responder with its arguments as a
                // JSON array. Contains compares ordinally, so "/MyClips/" must keep its exact
                // case.
                Assert.Contains(folder + "/MyClips/cam.mp4", web.Text("sw.aspx", "responderID", "common", "class", "ResourceService", "method", "FindByFolderName", "arguments", new JArray(folder + "/MyClips").ToString()));
                Do(web, Library, "action", "deletedirectory", "remotePath", Home, "oldName", folder.Substring(Home.Length + 1));
            }
        }

        /// <summary>
        /// The upload responder, given no target folder, stores the file in Home + "/upload/" and
        /// reports the video's length.
        /// </summary>
        [Fact]
        public void Upload_SavesToTheUsersUploadFolderWithTheVideosLength()
        {
            using (var web = new WebClientSession())
            {
                Assert.True(web.Login());
                // A unique name keeps the shared upload folder free of clashes between runs.
                string name = Unique("up") + ".mp4";
                string file = Make(name);
                // Here the upload answers with JSON: "second" is the stored path and "fifth" is
                // the length in seconds, as a double.
                JObject r = JObject.Parse(web.Upload("sw.aspx", new[] { file }, "responderID", "upload", "action", "upload"));
                Assert.True((bool)r["first"]);
                Assert.Equal(Home + "/upload/" + name, (string)r["second"]);
                Assert.Equal(2.0, (double)r["fifth"]);
                JObject info = Do(web, "upload", "action", "info", "path", Home + "/upload/" + name);
                Assert.Equal(2, (int)info["second"]);
                // "third" is the size in whole thousands of bytes, using integer division; for
                // example, 5500 bytes gives 5.
                Assert.Equal(new FileInfo(file).Length / 1000, (long)info["third"]);
                Assert.True((bool)Do(web, Library, "action", "delete", "data", new JArray(Home + "/upload/" + name).ToString())["first"]);
                // Once the file is deleted, info on its path fails.
                Assert.False((bool)Do(web, "upload", "action", "info", "path", Home + "/upload/" + name)["first"]);
            }
        }

        /// <summary>
        /// Collects the cases the responders must refuse, plus one round trip through the options.
        /// </summary>
        [Fact]
        public void Library_RefusesWhatItMustNot()
        {
            using (var web = new WebClientSession())
            {
                Assert.True(web.Login());
                // An upload with no file is answered as failed, with no length.
                JObject r = Do(web, "upload", "action", "upload");
                Assert.False((bool)r["first"]);
                Assert.Equal(0, (double)r["fifth"]);
                // A folder outside the library is neither listed nor made, a file not renamed there.
                Assert.False((bool)Do(web, Library, "action", "listdirectory", "directory", "/opt/resources/../../bin", "listFile", "true", "allowtypes", "all")["first"]);
                Assert.False((bool)Do(web, "ResourceResponder", "action", "createdirectory", "remotePath", "/opt/temp", "newName", Unique("x"))["first"]);
                // Undo of an entry the recycle bin does not hold fails.
                Assert.False((bool)Do(web, "recyclebin", "action", "undo", "data", new JArray(Guid.NewGuid().ToString()).ToString())["first"]);
                // The options set are the options read.
                Assert.True((bool)Do(web, Library, "action", "setoptions", "convertVideoToMp4", "true")["first"]);
                Assert.True((bool)Do(web, Library, "action", "getoptions")["second"]["convertVideoToMp4"]);
                // setoptions also returns the stored options in "second", so the false value is
                // read straight from its answer. The option is left false afterwards.
                Assert.False((bool)Do(web, Library, "action", "setoptions", "convertVideoToMp4", "false")["second"]["convertVideoToMp4"]);
            }
        }

        /// <summary>
        /// A recipe's item moves through unchecked, checked, rejected and back to unchecked.
        /// Deleting the recipe takes its items with it.
        /// </summary>
        [Fact]
        public void Recipe_ItemsAreCheckedAndUnchecked()
        {
            using (var web = new WebClientSession())
            {
                Assert.True(web.Login());
                string part = Unique("part");
                // The recipe goes in as a JSON object string, and "second" returns it with its new
                // id. The same part is reused for the duplicate attempt below.
                JObject created = Do(web, "resourcerecipe", "action", "create", "data", new JObject { ["Name"] = Unique("recipe"), ["Type"] = "video", ["TimePartId"] = part }.ToString());
                Assert.True((bool)created["first"]);
                string recipeId = (string)created["second"]["id"];
                // One recipe per user and time slot.
                Assert.False((bool)Do(web, "resourcerecipe", "action", "create", "data", new JObject { ["Name"] = Unique("recipe"), ["TimePartId"] = part }.ToString())["first"]);

                var item = new JObject { ["RecipeId"] = recipeId, ["Name"] = "clip", ["Path"] = "/opt/resources/video/clip.flv", ["Type"] = "video", ["Priority"] = 1 };
                // autoCheck=false is what makes the item start out "unchecked".
                Assert.True((bool)Do(web, "resourcerecipe", "action", "saveitem", "autoCheck", "false", "data", new JArray(item).ToString())["first"]);
                // Every call re-reads the recipe's items. Single requires exactly one item.
                Func<JToken> stored = () => ((JArray)Do(web, "resourcerecipe", "action", "findbyrecipeid", "recipeId", recipeId, "createUserPermission", "all")["second"]).Single();
                string itemId = (string)stored()["id"];
                Assert.Equal("unchecked", (string)stored()["state"]);
                Assert.True((bool)Do(web, "resourcerecipe", "action", "checkitem", "data", new JArray(itemId).ToString())["first"]);
                Assert.Equal("checked", (string)stored()["state"]);
                Assert.True((bool)Do(web, "resourcerecipe", "action", "uncheckitem", "data", new JArray(itemId).ToString())["first"]);
                // Unchecking an item gives "rejected", not a return to "unchecked"; only
                // resubmititem does that.
                Assert.Equal("rejected", (string)stored()["state"]);
                Assert.True((bool)Do(web, "resourcerecipe", "action", "resubmititem", "data", new JArray(itemId).ToString())["first"]);
                Assert.Equal("unchecked", (string)stored()["state"]);
                // createTime comes back as an array, and its first element must be positive.
                Assert.True((long)((JArray)Do(web, "resourcerecipe", "action", "findall")["second"]).Single(r => (string)r["id"] == recipeId)["createTime"][0] > 0);
                Assert.Equal(itemId, (string)((JArray)Do(web, "resourcerecipe", "action", "myitemsbypid", "pid", part)["second"]).Single()["id"]);
                // Checking nothing fails and changes nothing.
                Assert.False((bool)Do(web, "resourcerecipe", "action", "checkitem", "data", "[]")["first"]);

                Assert.True((bool)Do(web, "resourcerecipe", "action", "delete", "data", new JArray(recipeId).ToString())["first"]);
                Assert.DoesNotContain((JArray)Do(web, "resourcerecipe", "action", "findall")["second"], r => (string)r["id"] == recipeId);
                // With the recipe gone, its items are gone too.
                Assert.Empty((JArray)Do(web, "resourcerecipe", "action", "findbyrecipeid", "recipeId", recipeId, "createUserPermission", "all")["second"]);
            }
        }

        /// <summary>
        /// The older ResourceResponder under "/opt/resources/picture": list, create, upload,
        /// rename, page, delete a node, then rename and delete the folder.
        /// </summary>
        [Fact]
        public void OldFileManager_DispatchesItsActions()
        {
            using (var web = new WebClientSession())
            {
                Assert.True(web.Login());
                const string R = "ResourceResponder";
                string name = Unique("old");
                Assert.Contains((JArray)Do(web, R, "action", "listdirectory", "directory", "/opt/resources")["second"], n => (string)n["text"] == "picture");
                Assert.True((bool)Do(web, R, "action", "createdirectory", "remotePath", "/opt/resources/picture", "newName", name)["first"]);
                string folder = "/opt/resources/picture/" + name;
                Assert.Equal("true", web.Upload("sw.aspx", new[] { Make("old.png") }, "responderID", R, "action", "upload", "remotePath", folder));
                Assert.True((bool)Do(web, R, "action", "renamefile", "remotePath", folder, "oldName", "old.png", "newName", "new.png")["first"]);
                // "third" is the total count and "second" holds the rows with full paths.
                JObject page = Do(web, R, "action", "getpage", "path", folder, "start", "0", "limit", "10");
                Assert.Equal(1, (int)page["third"]);
                Assert.Equal(folder + "/new.png", (string)page["second"][0]["path"]);
                // deletenode names the file by its parent path and node text rather than by its
                // full path.
                Assert.True((bool)Do(web, R, "action", "deletenode", "nodeParentId", folder, "nodeText", "new.png")["first"]);
                Assert.Empty((JArray)Do(web, R, "action", "listdirectory", "directory", folder)["second"]);
                // Unlike the library's renamedirectory, this one takes the folder's full path and
                // a new name, with no oldName.
                Assert.True((bool)Do(web, R, "action", "renamedirectory", "remotePath", folder, "newName", name + "b")["first"]);
                Assert.True((bool)Do(web, R, "action", "deletedirectory", "remotePath", "/opt/resources/picture", "oldName", name + "b")["first"]);
                // StartsWith covers both the original name and name + "b".
                Assert.DoesNotContain((JArray)Do(web, R, "action", "listdirectory", "directory", "/opt/resources/picture")["second"], n => ((string)n["text"]).StartsWith(name));
            }
        }

        /// <summary>
        /// A token lets API.aspx create, fill, rename and delete a folder without the session's
        /// responders.
        /// </summary>
        [Fact]
        public void ResourceApi_TreeUploadRenameAndDeleteWithAToken()
        {
            using (var web = new WebClientSession())
            {
                Assert.True(web.Login());
                string remark = Unique("api");
                Assert.True((bool)Do(web, "token", "action", "addtokens", "enable", "true", "remark", remark)["first"]);
                // The new token is found by its unique remark, because addtokens' answer is not
                // used for the id.
                JToken token = ((JArray)Do(web, "token", "action", "findalltokens")["second"]).Single(t => (string)t["remark"] == remark);
                // The finally block removes the token even when an assertion fails.
                try
                {
                    string[] api = { "apiID", "resource", "accessToken", (string)token["token"] };
                    // Every API call carries apiID and accessToken, then the command fields.
                    // errorCode "0" means success.
                    Func<string[], JObject> call = f => web.Json("API.aspx", api.Concat(f).ToArray());
                    string name = Unique("api");
                    string folder = Home + "/" + name;
                    Assert.Equal("0", (string)call(new[] { "command", "newfolder", "path", Home, "name", name })["errorCode"]);
                    Assert.Equal("0", (string)JObject.Parse(web.Upload("API.aspx", new[] { Make("api.png") }, api.Concat(new[] { "command", "uploadFile", "path", folder }).ToArray()))["errorCode"]);
                    string tree = call(new[] { "command", "getresourcetree" })["data"].ToString();
                    Assert.Contains(folder + "/api.png", tree);
                    // The new name is given without an extension, and the file becomes api2.png,
                    // as the delete two lines down shows.
                    Assert.Equal("0", (string)call(new[] { "command", "modifyfile", "fileName", folder + "/api.png", "name", "api2" })["errorCode"]);
                    // The old path no longer exists after the rename, and the API answers 551.
                    Assert.Equal("551", (string)call(new[] { "command", "deletefile", "fileName", folder + "/api.png" })["errorCode"]);
                    Assert.Equal("0", (string)call(new[] { "command", "deletefile", "fileName", folder + "/api2.png" })["errorCode"]);
                    Assert.Equal("564", (string)call(new[] { "command", "deletefolder", "folder", "/opt/resources" })["errorCode"]);
                    Assert.Equal("0", (string)call(new[] { "command", "deletefolder", "folder", folder })["errorCode"]);
                    Assert.DoesNotContain(folder, call(new[] { "command", "getresourcetree" })["data"].ToString());
                    // Sent with a made-up token in place of the api fields, the request is
                    // answered with 504.
                    Assert.Equal("504", (string)web.Json("API.aspx", "apiID", "resource", "accessToken", "nosuchtoken", "command", "getresourcetree")["errorCode"]);
                }
                finally
                {
                    Do(web, "token", "action", "romovetokens", "ids", (string)token["id"]);
                }
            }
        }
    }
}
