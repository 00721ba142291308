/*
 * Serves a file manager for the site's resource folders: tree listing, paged file grids, upload,
 * rename, delete and folder operations on paths mapped from request parameters. Each handler reads
 * its own parameters, maps virtual paths to disk with MapPath, confines them with IsInsideFolder,
 * and writes a ResponseModel whose First is the success flag. Upload is the exception and writes a
 * bare "true" or "false". Media files may have sidecar files named by appending ".hash",
 * ".preview.jpg" or ".preview.flv"; listings hide them, and delete and rename take them along with
 * the main file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Web;
using RendaDex.Media.Service;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Web.BehindCode.Utility;
using RendaDex.Media.Serialization;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    public class ResourceResponder : BaseResponder, IResponder
    {
        /// <summary>
        /// Category folder names under /opt/resources. InitDirectory creates one folder per entry,
        /// and GetChildrenJustRoot shows only the root subfolders whose names match one of these,
        /// ignoring case.
        /// </summary>
        private static string[] fileTypes = new string[] { "video", "picture", "flash", "update" };
        /// <summary>
        /// Extra virtual folders that InitDirectory creates. Upload stages incoming video in
        /// /opt/temp, so that folder has to exist before a video upload.
        /// </summary>
        private static string[] otherPathSet = new string[] { "/opt/temp" };
        public ResourceResponder()
            : base()
        {

        }

        /// <summary>
        /// Creates any missing category folder and extra folder and leaves existing ones untouched.
        /// It uses HttpContext.Current, so it works only while a request is being served.
        /// </summary>
        private void InitDirectory()
        {
            foreach (string path in fileTypes)
            {
                // Prefixes the category with the resource root, so "video" maps from
                // "/opt/resources/video".
                string physicalPath = "/opt/resources/" + path;
                physicalPath = HttpContext.Current.Server.MapPath(physicalPath);
                if (!Directory.Exists(physicalPath))
                    Directory.CreateDirectory(physicalPath);
            }

            foreach (string path in otherPathSet)
            {
                string physicalPath= HttpContext.Current.Server.MapPath(path);
                if (!Directory.Exists(physicalPath))
                    Directory.CreateDirectory(physicalPath);
            }
        }

        #region IResponder 成员

        /// <summary>
        /// Fixed name that identifies this responder; it does not depend on the request.
        /// </summary>
        public string ID
        {
            get { return "ResourceResponder"; }
        }

        public void Process()
        {
        }

        /// <summary>
        /// Deletes one file node of the tree plus its sidecars. nodeParentId is the parent folder
        /// in the virtual form the tree uses as node Id, and nodeText is the file name. For
        /// example, "/opt/resources/video" and "clip.mp4" give site root +
        /// "/opt/resources/video\clip.mp4".
        /// </summary>
        private void DeleteNode(HttpRequest request, HttpResponse response)
        {
            string nodeParentId = request.Params.Get("nodeParentId");
            string nodeText = request.Params.Get("nodeText");
            string path = request.MapPath("/") + nodeParentId + "\\" + nodeText;
            ResponseModel model = new ResponseModel();
            // IsInsideFolder resolves ".." segments first. A nodeText that climbs out of the site
            // root is therefore refused with First false.
            if (!IsInsideFolder(request.MapPath("/"), path))
            {
                model.First = false;
                ResponseWrite(model, false);
                return;
            }
            // When the path names no file, First is never set to true, yet the sidecar cleanup
            // below still runs.
            if (File.Exists(path))
            {
                try
                {
                    File.Delete(path);
                    model.First = true;
                }
                catch (Exception ex)
                {
                    nlog.Error(ex);
                    model.First = false;
                    model.Second = ex.Message;
                }
            }

            // Sidecars are removed even when deleting the main file failed. Each failure is
            // swallowed, so one locked sidecar does not stop the rest or change the reported
            // result.
            string[] subPathSet = new string[] {path+".hash",path+".preview.jpg",path+".preview.flv"};

            foreach (string subPath in subPathSet)
            {
                if (File.Exists(subPath))
                {
                    try
                    {
                        File.Delete(subPath);
                    }
                    catch { }
                }
            }

            ResponseWrite(model, false);
        }

        /// <summary>
        /// Returns the tree children of a folder given as a virtual path. Only the exact string
        /// "/opt/resources", compared ignoring case, gets the category-only view; "/opt/resources/"
        /// with a trailing slash goes to GetChildren instead.
        /// </summary>
        private void ListDirectory(HttpRequest request, HttpResponse response)
        {
            string directory = request.Params.Get("directory");
            ResponseModel model = new ResponseModel();
            model.First = true;
            if (directory.ToLower() == "/opt/resources".ToLower())
            {
                model.Second = this.GetChildrenJustRoot(directory);
            }
            else
            {
                model.Second = this.GetChildren(directory);
            }

            ResponseWrite(model, false);
        }

        /// <summary>
        /// Lists only the root's subfolders that are named in fileTypes, so other folders at the
        /// resource root stay hidden. Files at the root are not listed here.
        /// </summary>
        private List<ExtTreeNodeModel> GetChildrenJustRoot(string directory)
        {
            string root = HttpContext.Current.Server.MapPath("/");
            string physicalPath = HttpContext.Current.Server.MapPath(directory);

            List<ExtTreeNodeModel> nodeSet = new List<ExtTreeNodeModel>();
          
            string[] pathSet = Directory.GetDirectories(physicalPath);
            foreach (string path in pathSet)
            {
                string dirName = Path.GetFileName(path);

                bool exists = Array.Exists<string>(fileTypes, (item) => { return item.ToLower() == dirName.ToLower(); });

                if (!exists)
                    continue;
   
                ExtTreeNodeModel node = new ExtTreeNodeModel();
                node.Leaf = false;
                node.Text = dirName;
                // Turns the physical path back into a virtual Id by dropping the site-root prefix
                // by length and swapping separators. For example, root "C:\site\" and folder
                // "C:\site\opt\resources\video" give "/opt/resources/video", the form
                // ListDirectory accepts as directory.
                node.Id = "/" + path.Substring(root.Length).Replace("\\", "/");
                nodeSet.Add(node);
            }

            return nodeSet;
        }

        /// <summary>
        /// Lists one level only. Files come first as leaves without an Id, then subfolders as
        /// expandable nodes with a virtual Id.
        /// </summary>
        private List<ExtTreeNodeModel> GetChildren(string directory)
        {            
            string root = HttpContext.Current.Server.MapPath("/");
            string physicalPath = HttpContext.Current.Server.MapPath(directory);

            List<ExtTreeNodeModel> nodeSet = new List<ExtTreeNodeModel>();
            string[] fileSet = Directory.GetFiles(physicalPath);

            foreach (string file in fileSet)
            {
                // Sidecar files are hidden by suffix, ignoring case, so "clip.mp4.HASH" is skipped
                // too.
                if (file.ToLower().EndsWith(".hash") || file.ToLower().EndsWith(".preview.flv") || file.ToLower().EndsWith(".preview.jpg"))
                    continue;

                ExtTreeNodeModel node = new ExtTreeNodeModel();
                node.Leaf = true;
                node.Text = Path.GetFileName(file);
                nodeSet.Add(node);
            }

            string[] pathSet = Directory.GetDirectories(physicalPath);
            foreach (string path in pathSet)
            {
                ExtTreeNodeModel node = new ExtTreeNodeModel();
                node.Leaf = false;
                node.Text = Path.GetFileName(path);
                node.Id = "/" + path.Substring(root.Length).Replace("\\", "/");
                nodeSet.Add(node);
            }

            return nodeSet;
        }

        /// <summary>
        /// Reports the WebConfiguration.ConvertVideoToMp4 setting in Second. If reading it throws,
        /// First turns false and Second stays unset.
        /// </summary>
        private void GetOptions(HttpRequest request, HttpResponse response)
        {
            ResponseModel model = new ResponseModel();
            model.First = true;
            try
            {
                model.Second = WebConfiguration.ConvertVideoToMp4;
            }
            catch
            {
                model.First = false;
            }
            ResponseWrite(model, false);
        }

        /// <summary>
        /// Answers a grid page request. start is the zero-based offset of the first row and limit
        /// the row count, defaulting to 0 and 1 when absent or empty. A non-numeric value makes
        /// Convert.ToInt32 throw outside the try block below.
        /// </summary>
        private void GetPage(HttpRequest request, HttpResponse response)
        {
            ResponseModel model = new ResponseModel();

            string parameter = string.Empty;

            int page = 1;
            parameter = request.Params.Get("page");
            if (!string.IsNullOrEmpty(parameter))
                page = Convert.ToInt32(parameter);

            int start = 0;
            parameter = request.Params.Get("start");
            if (!string.IsNullOrEmpty(parameter))
                start = Convert.ToInt32(parameter);

            int limit = 1;
            parameter = request.Params.Get("limit");
            if (!string.IsNullOrEmpty(parameter))
                limit = Convert.ToInt32(parameter);

            string path = request.Params.Get("path");
            string fileName = request.Params.Get("fileName");

            path = HttpContext.Current.Server.MapPath(path);

            int count = 0;
            try
            {
                // Only an empty fileName lists every file. A missing fileName is null, which is
                // not equal to string.Empty, so it goes to GetByName, where the pattern null +
                // ".*" becomes ".*".
                if (fileName == string.Empty)
                    model.Second = GetByPath(start, limit, path, out count);
                else
                    model.Second = GetByName(start, limit, path, fileName, out count);

                model.First = true;
                // Third holds the total match count across all pages, while Second holds only the
                // current slice.
                model.Third = count;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                model.First = false;
            }

            ResponseWrite(model, false);
        }

        /// <summary>
        /// Lists every file under path recursively, drops sidecars, and returns rows for the slice
        /// [start, start + limit). With 25 files, start 20 and limit 10, end is clamped from 30 to
        /// 25, so five rows come back while count is 25. A start at or past the end yields an empty
        /// list.
        /// </summary>
        private List<ExtResouceGridModel> GetByPath(int start, int limit, string path, out int count)
        {

            string[] fileSet = Directory.GetFiles(path, "*", SearchOption.AllDirectories);
            fileSet = fileSet.Where(file => !file.ToLower().EndsWith(".hash") && !file.ToLower().EndsWith(".preview.flv") && !file.ToLower().EndsWith(".preview.jpg")).ToArray();

            int end = start + limit;
            if (end > fileSet.Length)
                end = fileSet.Length;

            List<ExtResouceGridModel> models = new List<ExtResouceGridModel>();
            ExtResouceGridModel model = null;

            for (int i = start; i < end; i++)
            {
                // A file whose GetColumn returns null is skipped. A page can then hold fewer rows
                // than limit while count still includes that file.
                model = this.GetColumn(fileSet[i]);
                if (model != null)
                    models.Add(model);
            }

            count = fileSet.Length;

            return models;
        }

        /// <summary>
        /// Uses the same paging as GetByPath, but the search pattern fileName + ".*" keeps only
        /// names such as "intro.mp4" in any subfolder. A match like "intro.mp4.hash" is then
        /// dropped as a sidecar.
        /// </summary>
        private List<ExtResouceGridModel> GetByName(int start, int limit, string path, string fileName, out int count)
        {

            string[] fileSet = Directory.GetFiles(path, fileName + ".*", SearchOption.AllDirectories);
            fileSet = fileSet.Where(file => !file.ToLower().EndsWith(".hash") && !file.ToLower().EndsWith(".preview.flv") && !file.ToLower().EndsWith(".preview.jpg")).ToArray();
            int end = start + limit;
            if (end > fileSet.Length)
                end = fileSet.Length;

            List<ExtResouceGridModel> models = new List<ExtResouceGridModel>();
            ExtResouceGridModel model = null;

            for (int i = start; i < end; i++)
            {
                model = this.GetColumn(fileSet[i]);
                if (model != null)
                    models.Add(model);
            }

            count = fileSet.Length;

            return models;
        }

        /// <summary>
        /// Builds one grid row from the file's metadata. If the file vanished after listing, an
        /// empty row is still returned; null comes back only when reading the metadata throws, and
        /// that error is logged.
        /// </summary>
        private ExtResouceGridModel GetColumn(string fileName)
        {
            try
            {
                ExtResouceGridModel model = new ExtResouceGridModel();
                if (File.Exists(fileName))
                {
                    FileInfo fileInfo = new FileInfo(fileName);
                    model.Name = fileInfo.Name;
                    // Path is the virtual form made by ToVisualPath. Type is the extension with
                    // its leading dot, e.g. ".mp4", and UploadTime is the file system creation
                    // time.
                    model.Path = this.ToVisualPath(fileInfo.FullName);
                    model.Size = (float)fileInfo.Length;
                    model.Type = fileInfo.Extension;
                    model.UploadTime = fileInfo.CreationTime;
                }
                return model;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Assumes PhysicalPath starts with the site root returned by MapPath("/"). The prefix is
        /// cut by length and backslashes become slashes.
        /// </summary>
        private string ToVisualPath(string PhysicalPath)
        {
            string root = HttpContext.Current.Server.MapPath("/");

            string visualPath = "/" + PhysicalPath.Substring(root.Length)
                                          .Replace("\\", "/");

            return visualPath;
        }

        /// <summary>
        /// Saves every posted file into remotePath and writes plain "true" or "false". Any failure,
        /// including a refused name, stops the loop and reports false, but files saved earlier in
        /// the same request stay on disk. A request with no files also reports false.
        /// </summary>
        private void Upload(HttpRequest request, HttpResponse response)
        {
            string remotePath = request.Params.Get("remotePath");
            remotePath = request.MapPath(remotePath);

            bool success = false;

            try
            {
                if (request.Files.Count > 0)
                {
                    for (int i = 0; i < request.Files.Count; i++)
                    {
                        HttpPostedFile file = request.Files[i];
                        // Path.GetFileName keeps only the last segment, dropping any client-side
                        // folders in the posted name.
                        string fileName = Path.GetFileName(file.FileName);
                        //去除文件名字符的非法字符
                        fileName = FilterBadNameCharacter(fileName);

                        string remoteFileName = Path.Combine(remotePath, fileName);

                        // The target must resolve under /opt/resources and must not have a
                        // server-executable extension. Either failure throws, so the catch reports
                        // false.
                        if (!IsInsideFolder(request.MapPath("/opt/resources"), remoteFileName) || IsServerScriptFile(remoteFileName))
                            throw new UnauthorizedAccessException(remoteFileName);

                        // The old file and its .hash are removed before writing, so a replaced
                        // file does not keep the hash of its previous content.
                        if (File.Exists(remoteFileName))
                            File.Delete(remoteFileName);

                        if (File.Exists(remoteFileName + ".hash"))
                            File.Delete(remoteFileName + ".hash");

                        if (IsVideoFile(remoteFileName))
                        {
                            // Videos are first saved under /opt/temp with a new GUID appended, so
                            // two uploads of the same name do not overwrite each other's staging
                            // file. That temp path and the final target path are then passed to
                            // MakeConvertTask.
                            string tempSavedFile = request.MapPath("/opt/temp/" + fileName + "." + Guid.NewGuid().ToString("d"));
                            file.SaveAs(tempSavedFile);

                            RendaDex.Media.Web.BehindCode.Utility.MediaServerTool.MakeConvertTask(tempSavedFile, remoteFileName);
                        }
                        else
                        {
                            file.SaveAs(remoteFileName);
                        }


                    }

                    success = true;

                }

            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                success = false;
            }

            response.Write(success.ToString().ToLower());

        }

        /// <summary>
        /// Strips every run of the listed characters, which include space, slash and backslash, so
        /// "my clip?.mp4" becomes "myclip.mp4". Dots survive, so a result such as ".." still
        /// depends on the later containment check. Null or empty input gives an empty string.
        /// </summary>
        private string FilterBadNameCharacter(string value)
        {
            if (string.IsNullOrEmpty(value))
                return string.Empty;

            value = System.Text.RegularExpressions.Regex.Replace(value, @"[!@#$%^&*+=:;""'|\\<,>?/ ]+", string.Empty);
            return value;
        }

        /// <summary>
        /// Containment test used before writes and deletes. Both paths are normalized with
        /// GetFullPath, which resolves ".." and mixed separators, and the folder gets exactly one
        /// trailing separator. As a result "C:\site\opt\resources2\a" is not taken as inside
        /// "C:\site\opt\resources". Any path GetFullPath rejects returns false.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            try
            {
                string fullPath = Path.GetFullPath(path);
                string fullFolder = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                return fullPath.StartsWith(fullFolder, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Matches the listed video extensions at the end of the name, ignoring case. A match
        /// routes an upload through the temp folder and MakeConvertTask.
        /// </summary>
        private bool IsVideoFile(string fileName)
        {
            System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex(@"\.(mp4|3gp|rmvb|rm|avi|wmv|mkv|mpg|flv|mov)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

            return reg.IsMatch(fileName);
        }

        /// <summary>
        /// Trailing dots and spaces are trimmed before matching because Windows drops them when
        /// creating a file, so "page.aspx. " would still be stored as "page.aspx".
        /// </summary>
        private bool IsServerScriptFile(string fileName)
        {
            System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex(@"\.(asp|aspx|ashx|asmx|asax|ascx|axd|asa|cer|cdx|config|cshtml|vbhtml|svc|rem|soap|shtml|shtm|stm|php|jsp)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

            return reg.IsMatch(fileName.TrimEnd('.', ' '));
        }

        /// <summary>
        /// Renames a file inside remotePath and moves its sidecars to the new name. Only newName is
        /// filtered, and both names must resolve inside remotePath. A refused name returns early,
        /// but the finally block still writes First false.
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
            ResponseModel model = new ResponseModel()
            {
                First = false
            };

            try
            {
                if (!IsInsideFolder(remotePath, oldName) || !IsInsideFolder(remotePath, newName))
                    return;

                // File.Move throws if newName already exists or oldName is missing, and the catch
                // puts the message in Second. The main file is moved before its sidecars, so a
                // sidecar failure leaves the main file renamed but reports false.
                File.Move(oldName, newName);

                string oldLowResVideoPath = oldName + ".preview.flv";
                string oldPosterPath = oldName + ".preview.jpg";
                string oldHashFilePath = oldName + ".hash";

                if(File.Exists(oldLowResVideoPath))
                {
                    File.Move(oldLowResVideoPath, newName + ".preview.flv");
                }

                if(File.Exists(oldPosterPath))
                {
                    File.Move(oldPosterPath, newName + ".preview.jpg");
                }

                if(File.Exists(oldHashFilePath))
                {
                    File.Move(oldHashFilePath, newName + ".hash");
                }

                model.First = true;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                model.Second = ex.Message;
            }
            finally
            {
                ResponseWrite(model, false);
            }
        }

        /// <summary>
        /// Creates newName inside remotePath. A name that escapes remotePath gets First false with
        /// no message; an existing folder gets First false with a message in Second.
        /// </summary>
        private void CreateDirectory(HttpRequest request, HttpResponse response)
        {
            string remotePath = request.Params.Get("remotePath");
            remotePath = request.MapPath(remotePath);
            string newName = request.Params.Get("newName");
            newName = Path.Combine(remotePath, newName);
            ResponseModel model = new ResponseModel()
            {
                First = false
            };
            if (!IsInsideFolder(remotePath, newName))
            {
                ResponseWrite(model, false);
            }
            else if (Directory.Exists(newName))
            {
                model.Second = "该目录已存在！";
                ResponseWrite(model, false);
            }
            else
            {
                try
                {
                    Directory.CreateDirectory(newName);
                    model.First = true;
                }
                catch (Exception ex)
                {
                    nlog.Error(ex);
                    model.Second = ex.Message;
                }
                finally
                {
                    ResponseWrite(model, false);
                }
            }
        }

        /// <summary>
        /// Recursively deletes a folder and everything in it. The target must lie inside both
        /// remotePath and /opt/resources; otherwise nothing is deleted and First stays false with
        /// no message.
        /// </summary>
        private void DeletDirectory(HttpRequest request, HttpResponse response)
        {
            string remotePath = request.Params.Get("remotePath");
            remotePath = request.MapPath(remotePath);
            string oldName = request.Params.Get("oldName");
            oldName = Path.Combine(remotePath, oldName);
            ResponseModel model = new ResponseModel()
            {
                First = false
            };

            try
            {
                if (IsInsideFolder(remotePath, oldName) && IsInsideFolder(request.MapPath("/opt/resources"), oldName))
                {
                    Directory.Delete(oldName, true);
                    model.First = true;
                }
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                model.Second = ex.Message;
            }
            finally
            {
                ResponseWrite(model, false);
            }
        }

        /// <summary>
        /// remotePath is the folder to rename, and newName is its new name within the same parent.
        /// For example, "/opt/resources/video/old" with newName "new" becomes ".../video/new". The
        /// source must be inside /opt/resources and the target inside that parent.
        /// </summary>
        private void RenameDirectory(HttpRequest request, HttpResponse response)
        {
            string newName = request.Params.Get("newName");
            string oldName = request.Params.Get("oldName");
            string remotePath = request.Params.Get("remotePath");
            remotePath = request.MapPath(remotePath);
            string renamePath = Path.Combine(Directory.GetParent(remotePath).FullName, newName);
            ResponseModel model = new ResponseModel()
            {
                First = false
            };

            try
            {
                if (IsInsideFolder(request.MapPath("/opt/resources"), remotePath) && IsInsideFolder(Directory.GetParent(remotePath).FullName, renamePath))
                {
                    // Directory.Move throws if the target exists; the message then goes into
                    // Second.
                    Directory.Move(remotePath, renamePath);
                    model.First = true;
                }
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                model.Second = ex.Message;
            }
            finally
            {
                ResponseWrite(model, false);
            }
        }

        #endregion
    }
}
