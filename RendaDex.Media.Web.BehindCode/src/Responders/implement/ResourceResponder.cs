/*
 * Handles file-manager requests for the site's resource tree. Process reads the action parameter,
 * makes sure the category and temp folders exist, then hands off to one handler. Each handler
 * checks its paths with IsUnderResourceRoot, which always measures against the /opt/resources
 * root, and reports through a ResponseModel whose First is the success flag; Upload alone writes a
 * bare "true" or "false". Sidecars named by appending ".hash", ".preview.jpg" or ".preview.flv"
 * are hidden from listings and follow their file on delete and rename.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;

using RendaDex.Media.Constant;
using RendaDex.Media.Web.BehindCode.Utility;
using System.Text.RegularExpressions;
using RendaDex.Media.Model.Web;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    public class ResourceResponder : BaseResponder, IResponder
    {
        /// <summary>
        /// Category folders under /opt/resources. InitDirectory creates them on every request, and
        /// they are the only root subfolders GetChildrenJustRoot shows.
        /// </summary>
        static string[] fileTypes = new string[] { "video", "picture", "flash",  "update" };
        /// <summary>
        /// Extra folders created on every request; Upload stages videos in /opt/temp.
        /// </summary>
        static string[] otherPathSet = new string[] { "/opt/temp" };

        public ResourceResponder()
        {

        }
        /// <summary>
        /// Creates missing category and temp folders. Process calls it before every action, so a
        /// deleted category folder reappears on the next request.
        /// </summary>
        private void InitDirectory()
        {
            string dir;
            foreach (string type in fileTypes)
            {
                dir = "/opt/resources/" + type;
                dir = HttpContext.Current.Server.MapPath(dir);
                if (!Directory.Exists(dir))
                    Directory.CreateDirectory(dir);
            }
            foreach (string path in otherPathSet)
            {
                dir = HttpContext.Current.Server.MapPath(path);
                if (!Directory.Exists(dir))
                    Directory.CreateDirectory(dir);
            }
        }

        public string ID
        {
            get { return "ResourceResponder"; }
        }

        /// <summary>
        /// Entry point. The action is trimmed and lowercased, so " ListDirectory " selects
        /// listdirectory. InitDirectory runs before the switch even for an unknown or missing
        /// action; those match no case and write nothing.
        /// </summary>
        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            string action = request.Params.Get("action");
            if (action != null)
                action = action.Trim().ToLower();
            InitDirectory();
            switch (action)
            {
                case "listdirectory":
                    ListDirectory(request, response);
                    break;
                case "getoptions":
                    GetOptions(request, response);
                    break;
                case "getpage":
                    GetPage(request, response);
                    break;
                case "upload":
                    Upload(request, response);
                    break;
                case "deletenode":
                    DeleteNode(request, response);
                    break;
                case "renamefile":
                    RenameFile(request, response);
                    break;
                case "createdirectory":
                    CreateDirectory(request, response);
                    break;
                case "deletedirectory":
                    DeletDirectory(request, response);
                    break;
                case "renamedirectory":
                    RenameDirectory(request, response);
                    break;
            }
        }
       
        /// <summary>
        /// Deletes a file node and its sidecars. The path is site root + nodeParentId + "\" +
        /// nodeText, e.g. parent "/opt/resources/picture" and text "a.jpg".
        /// </summary>
        private void DeleteNode(HttpRequest request, HttpResponse response)
        {
            string parentId = request.Params.Get("nodeParentId");
            string nodeText = request.Params.Get("nodeText");
            string path = request.MapPath("/") + parentId + "\\" + nodeText;
            ResponseModel result = new ResponseModel();
            // Refuses any path that does not resolve below /opt/resources, even one that stays
            // within the site root.
            if (!IsUnderResourceRoot(path))
            {
                result.First = false;
                ResponseWrite(result);
                return;
            }
            // If no file exists at path, First never becomes true, but the sidecar cleanup still
            // runs.
            if (File.Exists(path))
            {
                try
                {
                    File.Delete(path);
                    result.First = true;
                }
                catch (Exception ex)
                {
                    Responders.BaseResponder.nlog.Error(ex);
                    result.First = false;
                    result.Second = ex.Message;
                }
            }
            string[] attachFiles = new string[]{
                path + ".hash",
                path + ".preview.jpg",
                path + ".preview.flv"
            };
            // A failed sidecar deletion is skipped so the remaining ones are still tried, and it
            // does not change the reported result.
            foreach (string file in attachFiles)
            {
                if (File.Exists(file))
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch
                    {
                        continue;
                    }
                }
            }
            ResponseWrite(result);
        }
        private void ListDirectory(System.Web.HttpRequest request, System.Web.HttpResponse response)
        {
            string directory = request.Params.Get("directory");
            ResponseModel result = new ResponseModel();
            // The separator is appended so that the resource root itself passes.
            // MapPath("/opt/resources") plus a separator normalizes to exactly the prefix
            // IsUnderResourceRoot compares against, while the bare root path would fail.
            if (!IsUnderResourceRoot(HttpContext.Current.Server.MapPath(directory) + Path.DirectorySeparatorChar))
            {
                result.First = false;
                ResponseWrite(result);
                return;
            }
            result.First = true;
            // Only the exact string "/opt/resources", ignoring case, gives the category view. Any
            // other allowed folder, including the root written with a trailing slash, is listed by
            // GetChildren.
            if (directory.ToLower() == "/opt/resources".ToLower())
            {
                result.Second = GetChildrenJustRoot(directory);
            }
            else
            {
                result.Second = GetChildren(directory);
            }
            ResponseWrite(result);
        }
        /// <summary>
        /// Returns only root subfolders named in fileTypes, as non-leaf nodes whose Id is the
        /// virtual path, e.g. "/opt/resources/flash".
        /// </summary>
        private List<ExtTreeNodeModel> GetChildrenJustRoot(string directory)
        {
            string root = HttpContext.Current.Server.MapPath("/");

            string path = HttpContext.Current.Server.MapPath(directory);

            List<ExtTreeNodeModel> ret = new List<ExtTreeNodeModel>();

            string[] dirs = Directory.GetDirectories(path);
            foreach (string dir in dirs)
            {
                string dirName = Path.GetFileName(dir);
                bool found = Array.Exists(fileTypes, item => item.ToLower() == dirName.ToLower());
                if (!found)
                    continue;
                ExtTreeNodeModel node = new ExtTreeNodeModel();
                node.Leaf = false;
                node.Text = dirName;
                // Strips the site-root prefix by length and turns backslashes into slashes, giving
                // the virtual path that ListDirectory later accepts as directory.
                node.Id = "/" + dir.Substring(root.Length).Replace("\\", "/");
                ret.Add(node);
            }

            return ret;

        }
        /// <summary>
        /// Lists one level: non-sidecar files as leaves without an Id, then every subfolder as an
        /// expandable node with a virtual Id.
        /// </summary>
        private List<ExtTreeNodeModel> GetChildren(string directory)
        {
            string root = HttpContext.Current.Server.MapPath("/");

            string path = HttpContext.Current.Server.MapPath(directory);

            List<ExtTreeNodeModel> ret = new List<ExtTreeNodeModel>();

            string[] files = Directory.GetFiles(path);
            foreach (string file in files)
            {
                // The suffix checks ignore case, so upper-case sidecar names are hidden as well.
                if (file.ToLower().EndsWith(".hash")
                    || file.ToLower().EndsWith(".preview.flv")
                    || file.ToLower().EndsWith(".preview.jpg"))
                    continue;
                ExtTreeNodeModel node = new ExtTreeNodeModel();
                node.Leaf = true;
                node.Text = Path.GetFileName(file);
                ret.Add(node);
            }
            string[] dirs = Directory.GetDirectories(path);
            foreach (string dir in dirs)
            {
                ExtTreeNodeModel node = new ExtTreeNodeModel();
                node.Leaf = false;
                node.Text = Path.GetFileName(dir);
                node.Id = "/" + dir.Substring(root.Length).Replace("\\", "/");
                ret.Add(node);
            }
            return ret;
        }
        /// <summary>
        /// Returns the ConvertVideoToMp4 setting in Second, or First false if reading it throws.
        /// </summary>
        private void GetOptions(System.Web.HttpRequest request, System.Web.HttpResponse response)
        {
            ResponseModel result = new ResponseModel();
            result.First = true;
            try
            {
                result.Second = WebConfiguration.ConvertVideoToMp4;
            }
            catch
            {
                result.First = false;
            }
            ResponseWrite(result);
        }
        /// <summary>
        /// Grid paging: start is the zero-based first row and limit the row count, defaulting to 0
        /// and 1. A non-numeric value makes Convert.ToInt32 throw before any response is built.
        /// </summary>
        private void GetPage(System.Web.HttpRequest request, System.Web.HttpResponse response)
        {
            ResponseModel result = new ResponseModel();
            string str = string.Empty;
            int page = 1;
            str = request.Params.Get("page");
            if (!string.IsNullOrEmpty(str))
                page = Convert.ToInt32(str);

            int start = 0;
            str = request.Params.Get("start");
            if (!string.IsNullOrEmpty(str))
                start = Convert.ToInt32(str);

            int limit = 1;
            str = request.Params.Get("limit");
            if (!string.IsNullOrEmpty(str))
                limit = Convert.ToInt32(str);

            string path = request.Params.Get("path");
            string fileName = request.Params.Get("fileName");
            path = HttpContext.Current.Server.MapPath(path);
            // As in ListDirectory, the appended separator lets the resource root itself pass the
            // containment check.
            if (!IsUnderResourceRoot(path + Path.DirectorySeparatorChar))
            {
                result.First = false;
                ResponseWrite(result);
                return;
            }
            int count = 0;
            try
            {
                // A null or empty fileName lists all files; otherwise only files matching fileName
                // + ".*" are listed.
                if (string.IsNullOrEmpty(fileName))
                    result.Second = GetByPath(start, limit, path, out count);
                else
                    result.Second = GetByName(start, limit, path, fileName, out count);
                result.First = true;
                // Third is the total count after sidecar filtering, while Second holds only the
                // current slice.
                result.Third = count;
            }
            catch (Exception ex)
            {
                Responders.BaseResponder.nlog.Error(ex);
                result.First = false;
            }
            ResponseWrite(result);
        }
        /// <summary>
        /// Recursive listing sliced to [start, start + limit) with end clamped. For example, 7
        /// files with start 5 and limit 5 give end 7, two rows and count 7. A start beyond the list
        /// yields no rows.
        /// </summary>
        private List<ExtResouceGridModel> GetByPath(int start, int limit, string path, out int count)
        {

            string[] files = Directory.GetFiles(path, "*", SearchOption.AllDirectories);

            files = files.Where(file => file.ToLower().EndsWith(".hash") == false
                && file.ToLower().EndsWith(".preview.flv") == false
                && file.ToLower().EndsWith(".preview.jpg") == false).ToArray();

            int end = start + limit;
            if (end > files.Length)
                end = files.Length;
            List<ExtResouceGridModel> ret = new List<ExtResouceGridModel>();

            ExtResouceGridModel column = null;
            for (int i = start; i < end; i++)
            {
                column = GetColumn(files[i]);
                if (column != null)
                    ret.Add(column);
            }
            count = files.Length;
            return ret;

        }
        private List<ExtResouceGridModel> GetByName(int start, int limit, string path, string fileName, out int count)
        {

            // The pattern keeps names made of fileName, a dot and an extension anywhere under
            // path, e.g. "logo" finds "logo.png" in any subfolder.
            string[] files = Directory.GetFiles(path, fileName + ".*", SearchOption.AllDirectories);
            files = files.Where(file => file.ToLower().EndsWith(".hash") == false
                && file.ToLower().EndsWith(".preview.flv") == false
                && file.ToLower().EndsWith(".preview.jpg") == false).ToArray();

            int end = start + limit;
            if (end > files.Length)
                end = files.Length;
            List<ExtResouceGridModel> ret = new List<ExtResouceGridModel>();

            ExtResouceGridModel column = null;
            // Rows whose GetColumn returns null are dropped, so the page may be shorter than
            // limit.
            for (int i = start; i < end; i++)
            {
                column = GetColumn(files[i]);
                if (column != null)
                    ret.Add(column);
            }
            count = files.Length;
            return ret;
        }
        /// <summary>
        /// Builds a grid row from FileInfo. A file gone since listing yields an empty row; only an
        /// exception yields null, after logging.
        /// </summary>
        private ExtResouceGridModel GetColumn(string fileName)
        {
            try
            {
                ExtResouceGridModel model = new ExtResouceGridModel();
                if (File.Exists(fileName))
                {
                    FileInfo info = new FileInfo(fileName);
                    model.Name = info.Name;
                    model.Path = ToVisualPath(info.FullName);
                    model.Size = info.Length;
                    model.Type = info.Extension;
                    model.UploadTime = info.CreationTime;
                }
                return model;
            }
            catch (Exception ex)
            {
                Responders.BaseResponder.nlog.Error(ex);
                return null;
            }
        }
        /// <summary>
        /// Containment test for every handler. Both sides go through GetFullPath so ".." segments
        /// are resolved, and the root ends in exactly one separator. That way "resources2" is not
        /// mistaken for "resources", and the root itself passes only when the caller appends a
        /// separator. Any exception, such as one from an invalid path, counts as outside.
        /// </summary>
        private bool IsUnderResourceRoot(string path)
        {
            try
            {
                string root = Path.GetFullPath(HttpContext.Current.Server.MapPath("/opt/resources"))
                    .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string full = Path.GetFullPath(path);
                return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Requires PhysicalPath to start with the site root, whose prefix is cut by length. For
        /// example, root "C:\site\" and "C:\site\opt\resources\video\a.mp4" give
        /// "/opt/resources/video/a.mp4".
        /// </summary>
        private string ToVisualPath(string PhysicalPath)
        {
            string root = HttpContext.Current.Server.MapPath("/");
            string path = "/" + PhysicalPath.Substring(root.Length).Replace("\\", "/");
            return path;
        }
        /// <summary>
        /// Stores each posted file under remotePath and writes "true" or "false" as plain text. No
        /// files, a refused name or any exception give false, and files saved earlier in the loop
        /// are kept.
        /// </summary>
        private void Upload(HttpRequest request, HttpResponse response)
        {
            string remotePath = request.Params.Get("remotePath");
            remotePath = request.MapPath(remotePath);
            bool found = false;
            try
            {
                if (request.Files.Count > 0)
                {
                    for(int i = 0; i < request.Files.Count;i++)
                    {
                        HttpPostedFile uploadFile = request.Files[i];
                        string fileName = Path.GetFileName(uploadFile.FileName);
                        fileName = FilterBadNameCharacter(fileName);
                        string savePath = Path.Combine(remotePath, fileName);
                        // A name is refused unless the target is under the resource root and does
                        // not end in a server-executable extension. The extension is checked after
                        // trimming trailing dots and spaces, as Windows does when creating files.
                        if (!IsUnderResourceRoot(savePath) || new Regex(@"\.(asp|aspx|ashx|asmx|asax|ascx|axd|asa|cer|cdx|config|cshtml|vbhtml|svc|rem|soap|shtml|shtm|stm|php|jsp)$", RegexOptions.IgnoreCase).IsMatch(savePath.TrimEnd('.', ' ')))
                            throw new UnauthorizedAccessException();
                        // The old file and its hash are removed first, so a replacement does not
                        // inherit the previous hash.
                        if (File.Exists(savePath))
                            File.Delete(savePath);
                        if (File.Exists(savePath + ".hash"))
                            File.Delete(savePath + ".hash");
                        if (IsVideoFile(savePath))
                        {
                            // The GUID suffix keeps staging files with equal names apart until
                            // MakeConvertTask receives the temp file and the final target.
                            string oldFile = request.MapPath("/opt/temp/" + fileName +"."+ Guid.NewGuid().ToString("d"));
                            uploadFile.SaveAs(oldFile);
                            MediaServerTool.MakeConvertTask(oldFile, savePath);
                        }
                        else
                        {
                            uploadFile.SaveAs(savePath);
                        }
                    }
                    found = true;
                }
            }
            catch (Exception ex)
            {
                Responders.BaseResponder.nlog.Error(ex);
                found = false;
            }
            response.Write(found.ToString().ToLower());
        }
        /// <summary>
        /// Removes every run of the listed characters, space, slash and backslash included, so "a
        /// b/c.png" becomes "abc.png". Null or empty input gives an empty string.
        /// </summary>
        private string FilterBadNameCharacter(string value)
        {

            if (string.IsNullOrEmpty(value))
                return string.Empty;
            value = Regex.Replace(value, @"[!@#$%^&*+=:;""'|\\<,>?/ ]+", string.Empty);
            return value;
        }
        /// <summary>
        /// True when the name ends in one of the listed video extensions, ignoring case.
        /// </summary>
        private bool IsVideoFile(string fileName)
        {
            return new Regex(@"\.(mp4|3gp|rmvb|rm|avi|wmv|mkv|mpg|flv|mov)$", RegexOptions.IgnoreCase).IsMatch(fileName);
        }
        /// <summary>
        /// Renames a file inside remotePath and moves any sidecars to the new name. Only newName is
        /// filtered, and both names must resolve under the resource root. A refusal is thrown, so
        /// Second gets the exception message.
        /// </summary>
        private void RenameFile(HttpRequest request, HttpResponse response)
        {
            string remotePath = request.Params.Get("remotePath");
            remotePath = request.MapPath(remotePath);
            string oldName = request.Params.Get("oldName");
            oldName = Path.Combine(remotePath, oldName);
            string newName = request.Params.Get("newName");
            newName = FilterBadNameCharacter(newName);
            newName = Path.Combine(remotePath, newName);
            ResponseModel result = new ResponseModel();
            result.First = false;
            try
            {
                if (!IsUnderResourceRoot(oldName) || !IsUnderResourceRoot(newName))
                    throw new UnauthorizedAccessException();
                // The main file moves first. If a sidecar move then throws, the main file stays
                // renamed while First reports false.
                File.Move(oldName, newName);
                string oldPreLow = oldName + ".preview.flv";
                string oldPreHigh = oldName + ".preview.jpg";
                string oldHash = oldName + ".hash";

                if (File.Exists(oldPreLow))
                {
                    File.Move(oldPreLow, newName + ".preview.flv");
                }
                if (File.Exists(oldPreHigh))
                {
                    File.Move(oldPreHigh, newName + ".preview.jpg");
                }
                if (File.Exists(oldHash))
                {
                    File.Move(oldHash, newName + ".hash");
                }
                result.First = true;
            }
            catch (Exception ex)
            {
                Responders.BaseResponder.nlog.Error(ex);
                result.Second = ex.Message;
            }
            finally
            {
                ResponseWrite(result);
            }
        }
        /// <summary>
        /// Creates a folder under remotePath after checking that it resolves under the resource
        /// root. An existing folder is reported as a failure with a message in Second, not treated
        /// as success.
        /// </summary>
        private void CreateDirectory(HttpRequest request, HttpResponse response)
        {
            string remotePath = request.Params.Get("remotePath");
            remotePath = request.MapPath(remotePath);
            string newName = request.Params.Get("newName");
            newName = Path.Combine(remotePath, newName);
            ResponseModel result = new ResponseModel();
            result.First = false;
            if (!IsUnderResourceRoot(newName))
            {
                result.Second = new UnauthorizedAccessException().Message;
                ResponseWrite(result);
                return;
            }
            if (Directory.Exists(newName))
            {
                result.Second = tr("the folder exist");
                ResponseWrite(result);
                return;
            }
            try
            {
                Directory.CreateDirectory(newName);
                result.First = true;
            }
            catch (Exception ex)
            {
                Responders.BaseResponder.nlog.Error(ex);
                result.Second = ex.Message;
            }
            finally
            {
                ResponseWrite(result);
            }
        }
        /// <summary>
        /// Recursively deletes the folder and all its contents after the resource-root check. A
        /// refusal or IO error is returned as First false with the message.
        /// </summary>
        private void DeletDirectory(HttpRequest request, HttpResponse response)
        {
            string remotePath = request.Params.Get("remotePath");
            remotePath = request.MapPath(remotePath);
            string oldName = request.Params.Get("oldName");
            oldName = Path.Combine(remotePath, oldName);
            ResponseModel result = new ResponseModel();
            result.First = false;
            try
            {
                if (!IsUnderResourceRoot(oldName))
                    throw new UnauthorizedAccessException();
                Directory.Delete(oldName, true);
                result.First = true;
            }
            catch (Exception ex)
            {
                Responders.BaseResponder.nlog.Error(ex);
                result.Second = ex.Message;
            }
            finally
            {
                ResponseWrite(result);
            }
        }
        /// <summary>
        /// remotePath names the folder itself, and the new name is placed beside it in the same
        /// parent. For example, "/opt/resources/video/a" with newName "b" becomes
        /// "/opt/resources/video/b". Both source and target must lie under the resource root.
        /// </summary>
        private void RenameDirectory(HttpRequest request, HttpResponse response)
        {
            string newName = request.Params.Get("newName");
            string oldName = request.Params.Get("oldName");
            string remotePath = request.Params.Get("remotePath");
            remotePath = request.MapPath(remotePath);
            string savePath = Path.Combine(Directory.GetParent(remotePath).FullName, newName);
            ResponseModel result = new ResponseModel();
            result.First = false;
            try
            {

                if (!IsUnderResourceRoot(remotePath) || !IsUnderResourceRoot(savePath))
                    throw new UnauthorizedAccessException();
                // Directory.Move throws if the target already exists, and the catch reports its
                // message.
                Directory.Move(remotePath, savePath);
                result.First = true;
            }
            catch (Exception ex)
            {
                Responders.BaseResponder.nlog.Error(ex);
                result.Second = ex.Message;
            }
            finally
            {
                ResponseWrite(result);
            }
        }
    }
}
