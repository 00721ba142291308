/*
 * Handles the "task" requests of the media web back end. Process reads the action parameter,
 * checks a permission, and hands the request to a private handler that lists, finds, deletes or
 * queues packaging tasks through TaskManager. Resource packaging expands the posted paths into a
 * file list under the site root. Program packaging writes schedule and program JSON into a fresh
 * cache folder and pairs every source file with a destination path inside the package. Each
 * handler reports its outcome in a ResponseModel written back by ResponseWrite, logging any
 * exception and setting First to false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.NetWork;
using RendaDex.Media.Model.ProgramData;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Serialization;
using RendaDex.Media.Service;
using RendaDex.Media.Web.BehindCode.Responders;
using static RendaDex.Media.Web.BehindCode.Utility.MediaServerTool;


namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
   public partial class TaskResponder : BaseResponder, IResponder
    {

        /// <summary>
        /// 响应者ID
        /// </summary>
        public string ID
        {
            get { return "task"; }
        }

        /// <summary>
        /// 请求处理
        /// </summary>
        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;

            string command = request.Params.Get("action");

            // The action is matched case-insensitively by lowering it. An action that matches no
            // case falls through, and nothing is written to the response.
            switch (command.ToLower())
            {
                case "list":
                    if (this.CheckPermission(this.CommonPermission, true))
                        this.List(request, response);
                    break;


                case "packageresource"://资源打包
                    if (this.CheckPermission(this.CommonPermission, true))
                        this.PackageResource(request, response);
                    break;

                case "delete":
                    // Deleting needs the dedicated task_RemoveTast permission, while every other
                    // action here checks CommonPermission.
                    if (this.CheckPermission("task_RemoveTast", true))
                        this.Delete(request, response);
                    break;


                case "findbyid":
                    if (this.CheckPermission(this.CommonPermission, true))
                        this.FindById(request, response);
                    break;

                case "packageprogram":
                    if (this.CheckPermission(this.CommonPermission, true))
                        this.PackageProgram(request, response);
                    break;

                case "exportactionlog":
                    if (this.CheckPermission(this.CommonPermission, true))
                        this.ExportActionLog(request, response);
                    break;
            }
        }


        /// <summary>
        /// 任务列表
        /// </summary>
        /// <param name="request">请求消息</param>
        /// <param name="response">响应消息</param>
        private void List(HttpRequest request, HttpResponse response)
        {
            ResponseModel resp = new ResponseModel();
            try
            {
                UserModel user = HttpContext.Current.Session["USER"] as UserModel;

                // ListTask receives an empty string rather than the session user's Id. On success
                // Second holds the returned list and First is true.
                resp.Second = TaskManager.ListTask("");
                resp.First = true;
            }
            catch (Exception e)
            {
                nlog.Error(e);
                resp.First = false;
            }

            this.ResponseWrite(resp);
        }

        /// <summary>
        /// 资源打包
        /// </summary>
        /// <param name="request">请求消息</param>
        /// <param name="response">响应消息</param>
        private void PackageResource(HttpRequest request, HttpResponse response)
        {
            ResponseModel resp = new ResponseModel();

            UserModel user = HttpContext.Current.Session["USER"] as UserModel;

            // data is a JSON array of site-relative paths. The file name of the first entry
            // becomes the package name, so ["/upload/video"] gives "video".
            string data = request.Params.Get("data");
            List<string> fileNames = JsonHelper.DeserializeObject<List<string>>(data);
            string targetPackage = Path.GetFileName(fileNames[0]);
            // Each call gets its own folder under /opt/temp/task/{user Id}/{new GUID}/, so two
            // packages with the same name land in different places.
            string targetFile = "/opt/temp/task/" + user.Id + "/" + Guid.NewGuid().ToString("D") + "/" + targetPackage;

            DirectoryPackageTaskModel task = new DirectoryPackageTaskModel();
            // The task Id is taken from the client here, whereas PackageProgram generates a new
            // GUID.
            task.Id = request.Params.Get("id");
            task.TargetFile = targetFile;
            // Directories are expanded to their files and paths outside the site root are dropped.
            // The destination list is the very same list instance, so each file keeps its own path
            // inside the package.
            task.SourceFileList = FileterFile(fileNames);
            task.DestFileList = task.SourceFileList;
            task.Name = targetPackage;
            task.UserId = user.Id;
            task.RootPath = request.MapPath("/");
            task.Remark = request.Params.Get("remark");



            bool result;
            try
            {
                // First carries the boolean returned by AddTask. An exception is logged and
                // reported as false.
                result = TaskManager.AddTask(task);
                resp.First = result;
            }
            catch (Exception e)
            {
                nlog.Error(e);
                resp.First = false;
            }

            this.ResponseWrite(resp);
        }

        /// <summary>
        /// 节目打包
        /// </summary>
        /// <param name="request">请求消息</param>
        /// <param name="response">响应消息</param>
        private void PackageProgram(HttpRequest request, HttpResponse response)
        {
            string id = request.Params.Get("id");
            // The two times are parsed outside the try block, so a missing or unparsable value
            // surfaces as an exception from Process rather than as First = false.
            DateTime beginTime = DateTime.Parse(request.Params.Get("beginTime"));
            DateTime endTime = DateTime.Parse(request.Params.Get("endTime"));
            string name = request.Params.Get("name");
            UserModel user = HttpContext.Current.Session["USER"] as UserModel;

            ResponseModel resp = new ResponseModel();

            try
            {
                ProgramService ps = ServiceManager.GetByType(typeof(ProgramService)) as ProgramService;
                // The stored program supplies the name fallback and the inner program ids. The
                // linked one supplies the Xml that names the resource files and is written as the
                // schedule entry.
                ProgramModel originalProgram = ps.FindByID(id);
                ProgramModel linkedProgram = ps.FindByIDLinked(id);
                List<string> innerIds = ProgramHelper.FindInnerProgramId(originalProgram);
                List<ProgramModel> innerPrograms = new List<ProgramModel>();
                if (innerIds!=null&&innerIds.Count>0)
                {
                    ProgramModel program;
                    // Inner ids with no matching program are skipped, so innerPrograms holds only
                    // programs that were found.
                    foreach (string innerId in innerIds)
                    {
                        program = ps.FindByID(innerId);
                        if(null==program)
                        {
                            continue;
                        }
                        else
                        {
                            innerPrograms.Add(program);
                        }
                    }
                }

                // The name falls back from the name parameter to the stored program's name, and
                // then to beginTime as a 14-digit yyyyMMddHHmmss stamp.
                if (string.IsNullOrEmpty(name))
                {
                    name = originalProgram.Name;
                }
                if (string.IsNullOrEmpty(name))
                {
                    name = beginTime.ToString("yyyyMMddHHmmss");
                }
                // Path.GetFileName keeps only the last path segment, so "a/b" becomes "b". A
                // result that is empty or made only of dots, such as "..", is replaced by the
                // timestamp.
                string packageName = Path.GetFileName(name);
                if (string.IsNullOrEmpty(packageName) || packageName.Trim('.').Length == 0)
                {
                    packageName = beginTime.ToString("yyyyMMddHHmmss");
                }
                // A new GUID folder under /opt/temp/program/export/ keeps concurrent exports
                // apart. cachePath is both the folder GenerateProgram writes into and the task's
                // target file.
                string cachePath = "/opt/temp/program/export/" + Guid.NewGuid().ToString("D") + "/" + packageName;

                // programFiles are virtual paths under cachePath. resourceFiles are the media
                // files named by the linked program's Xml, plus their sidecar files.
                List<string> programFiles= GenerateProgram(originalProgram, linkedProgram, innerPrograms, beginTime, endTime, name, cachePath);
                List<string> resourceFiles = GetProgramFiles(linkedProgram);

                // Destinations are built before programFiles are appended to resourceFiles. The
                // dest list therefore holds resource destinations followed by program
                // destinations, the same order as the combined source list, so source i pairs with
                // dest i.
                List<string> resourceDestFiles = GetProgramDestFiles(resourceFiles, programFiles, cachePath);
                resourceFiles.AddRange(programFiles);

                DirectoryPackageTaskModel task = new DirectoryPackageTaskModel();
                task.Id = Guid.NewGuid().ToString("D");
                task.Name = name;
                task.RootPath = request.MapPath("/");
                task.State = 0;
                task.UserId = user.Id;
                task.SourceFileList = resourceFiles;
                task.DestFileList = resourceDestFiles;
                task.TargetFile = cachePath;
                task.Remark = request.Params.Get("remark");

                resp.First = TaskManager.AddTask(task);

            }
            catch (Exception e)
            {
                nlog.Error(e);
                resp.First = false;
            }

            this.ResponseWrite(resp);
        }


        /// <summary>
        /// 移除任务
        /// </summary>
        /// <param name="request">请求消息</param>
        /// <param name="response">响应消息</param>
        private void Delete(HttpRequest request, HttpResponse response)
        {
            ResponseModel resp = new ResponseModel();
            string id = request.Params.Get("id");

            try
            {
                // First is whatever TaskManager.Delete returns for the given id. An exception is
                // logged and reported as false.
                resp.First = TaskManager.Delete(id);
            }
            catch (Exception e)
            {
                nlog.Error(e);
                resp.First = false;
            }
            ResponseWrite(resp);
        }
        /// <summary>
        /// 查找任务
        /// </summary>
        /// <param name="request">请求消息</param>
        /// <param name="response">响应消息</param>
        private void FindById(HttpRequest request, HttpResponse response)
        {
            ResponseModel resp = new ResponseModel();
            string id = request.Params.Get("id");

            try
            {
                // First is true whenever the lookup does not throw, whether or not a task was
                // found.
                resp.Second = TaskManager.FindById(id);
                resp.First = true;
            }
            catch (Exception e)
            {
                nlog.Error(e);
                resp.First = false;
            }
            ResponseWrite(resp);
        }


        #region 方法

        /// <summary>
        /// 文件过滤
        /// </summary>
        /// <param name="fileNames">原始列表</param>
        /// <returns>过滤列表</returns>
        private List<string> FileterFile(List<string> fileNames)
        {
            List<string> result = new List<string>();

            // pattern is the mapped root minus its first character, and its length cuts that
            // prefix off full file paths. With root D:\site\ (length 8), pattern has length 7, so
            // D:\site\a\b.jpg becomes \a\b.jpg and then /a/b.jpg, keeping a leading slash.
            string pattern = HttpContext.Current.Request.MapPath("/").Substring(1); // 转换绝对路径
            // rootPath is normalised and given a trailing separator so the StartsWith test matches
            // whole folder names. Without it, D:\site would also accept D:\site2.
            string rootPath = Path.GetFullPath(HttpContext.Current.Request.MapPath("/"));
            if (!rootPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                rootPath += Path.DirectorySeparatorChar;
            }

            string path;
            foreach (string fileName in fileNames)
            {
                path = HttpContext.Current.Request.MapPath(fileName);
                // Entries whose mapped full path lies outside the site root, for example through
                // .. segments, are skipped. The comparison ignores case.
                if (!Path.GetFullPath(path).StartsWith(rootPath, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                // A directory is replaced by every file beneath it, at any depth.
                if (Directory.Exists(path))
                {
                    string[] fileList = Directory.GetFiles(path, "*", SearchOption.AllDirectories);
                    if (fileList == null)
                    {
                        continue;
                    }
                    string temp = ".convert\\";
                    foreach (string file in fileList)
                    {
                        // Hash files, preview files and anything inside a .convert\ folder are
                        // left out of the package. The match is made on the lowered full path.
                        if (file.ToLower().EndsWith(".hash") || file.ToLower().EndsWith(".preview.flv") || file.ToLower().EndsWith(".preview.jpg")||file.ToLower().Contains(temp))
                        {
                            continue;
                        }
                        path = file.Substring(pattern.Length).Replace('\\', '/');
                        result.Add(path);
                    }
                }
                else
                {
                    // Entries that are not existing directories are kept exactly as sent, with no
                    // check that the file exists.
                    result.Add(fileName);
                }
            }

            return result;
        }

        /// <summary>
        /// 生成节目文件
        /// </summary>
        /// <param name="originalProgram">原始节目</param>
        /// <param name="linkedProgram">生成节目</param>
        /// <param name="innerPrograms">内部节目</param>
        /// <param name="beginTime">开始时间</param>
        /// <param name="endTime">结束时间</param>
        /// <param name="name">节目名称</param>
        /// <param name="cachePath">导出节目路径</param>
        /// <returns>节目包路径</returns>
        private List<string> GenerateProgram(ProgramModel originalProgram, ProgramModel linkedProgram, List<ProgramModel> innerPrograms, DateTime beginTime, DateTime endTime, string name, string cachePath)
        {
            List<string> fileNames = new List<string>();
            string path;

            // The schedule entry goes to cachePath/list/date/ under a name built from both times
            // as yyyyMMddHHmmss stamps and the linked program's current Id.
            path = cachePath + "/list/date/";
            string fileName = beginTime.ToString("yyyyMMddHHmmss") + "-" + endTime.ToString("yyyyMMddHHmmss") + "-" + linkedProgram.Id;

            string directory = HttpContext.Current.Request.MapPath(path);
            string file = Path.Combine(directory, fileName);
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            // The file is created or overwritten (append is false) and holds one ProgramSendModel
            // serialized as JSON.
            using (StreamWriter writer = new StreamWriter(file, false))
            {
                ProgramSendModel model = new ProgramSendModel();
                // linkedProgram gets a fresh Id after the file name was built from its old one.
                // The serialized program carries the new Id while the file name keeps the old, and
                // the caller's object is changed as well.
                linkedProgram.Id = Guid.NewGuid().ToString("D");
                model.Name = name;
                model.BeginTime = beginTime;
                model.EndTime = endTime;
                model.Program = linkedProgram;
                model.Type = "normal";
                model.SendState = "success";
                model.CheckState = "checked";
                model.SendTime = System.DateTime.Now;
                model.CheckTime = System.DateTime.Now;
                model.Id = Guid.NewGuid().ToString("D");
                model.Priority = -2;
                writer.Write(JsonHelper.SerializeObject(model, false));
            }
            // The returned paths are the virtual cachePath-based ones, not the mapped physical
            // paths, so GetProgramDestFiles can strip cachePath from them.
            fileNames.Add(path + fileName);

            path = cachePath + "/programs/";
            string directory2 = HttpContext.Current.Request.MapPath(path);
            if (!Directory.Exists(directory2))
            {
                Directory.CreateDirectory(directory2);
            }
            // originalProgram is appended to the caller's innerPrograms list, so it is written
            // last and the list stays changed after the call.
            innerPrograms.Add(originalProgram);
            string fileName2;
            string file2;
            foreach (ProgramModel program in innerPrograms)
            {
                // Each program is stored as programs/{Id}.{State}. Two entries with the same Id
                // and State overwrite one file but still add two paths.
                fileName2 = program.Id + "." + program.State;
                file2 = Path.Combine(directory2, fileName2);
                using (StreamWriter writer = new StreamWriter(file2, false))
                {
                    writer.Write(JsonHelper.SerializeObject(program, false));
                }
                fileNames.Add(path + fileName2);
            }

            return fileNames;
        }

        /// <summary>
        /// 取得节目包文件
        /// </summary>
        /// <param name="program">节目</param>
        /// <returns>节目包路径</returns>
        private List<string> GetProgramFiles(ProgramModel program)
        {
            // The program's Xml is parsed, and CollectFiles splits the referenced entries into
            // single files and folders.
            ElementData data = ElementDataHelper.Parse(program.Xml);
            List<string> result = new List<string>();

            List<string> filePaths = new List<string>();
            List<string> folderPaths = new List<string>();
            ElementDataHelper.CollectFiles(filePaths, folderPaths, data);
            string absoluteFolderPath;
            // Folders are mapped to physical paths and expanded recursively by GetFiles into
            // /opt-based paths.
            foreach (string folerPath in folderPaths)
            {
                absoluteFolderPath = HttpContext.Current.Request.MapPath(folerPath);
                result.AddRange(GetFiles(absoluteFolderPath));
            }

            string directory, directory2;
            foreach (string filePath in filePaths)
            {
                // Each file is added as referenced, followed by whichever of its .hash,
                // .preview.mp4 and .preview.jpg sidecars exist beside it.
                result.Add(filePath);
                directory = HttpContext.Current.Request.MapPath(filePath);

                directory2 = directory + ".hash";
                if (File.Exists(directory2))
                {
                    result.Add(filePath + ".hash");
                }

                directory2 = directory + ".preview.mp4";
                if (File.Exists(directory2))
                {
                    result.Add(filePath + ".preview.mp4");
                }
                
                directory2 = directory + ".preview.jpg";
                if (File.Exists(directory2))
                {
                    result.Add(filePath + ".preview.jpg");
                }

                // If a .convert folder exists beside the file, its top-level files are added as
                // filePath + ".convert\" + name. Subfolders are not searched.
                directory2 = directory + ".convert";
                if (Directory.Exists(directory2))
                {
                    string remoteDirectory = filePath + ".convert\\";
                    foreach (string fileName in Directory.GetFiles(directory2))
                    {
                        result.Add(remoteDirectory + Path.GetFileName(fileName));
                    }
                }
            }

            return result;
        }


        /// <summary>
        /// 取得文件列表
        /// </summary>
        /// <param name="directory">目录</param>
        /// <returns></returns>
        private List<string> GetFiles(string directory)
        {
            List<string> fileNames = new List<string>();

            // Subdirectories are walked first by recursion, so deeper files come before the
            // folder's own files.
            string[] directoryList=Directory.GetDirectories(directory);
            foreach(string directoryItem in directoryList)
            {
                fileNames.AddRange(this.GetFiles(directoryItem));
            }

            string[] fileList=Directory.GetFiles(directory);
            string fileName;
            foreach(string file in fileList)
            {
                // Backslashes become slashes and everything before the first "/opt" is cut, so
                // X:\opt\res\a.mp4 becomes /opt/res/a.mp4.
                fileName = file.Replace("\\", "/");
                fileName = fileName.Substring(fileName.IndexOf("/opt"));
                fileNames.Add(fileName);
            }

            return fileNames;
        }


        /// <summary>
        /// Builds package-relative destinations in the same order as the inputs. Resource paths get
        /// a /resource prefix, e.g. /opt/res/a.mp4 becomes /resource/opt/res/a.mp4. Program files
        /// have cachePath removed, e.g. {cachePath}/programs/p.1 becomes /programs/p.1.
        /// </summary>
        private List<string> GetProgramDestFiles(List<string> resourceFiles, List<string> programFiles,string cachePath)
        {
            List<string> destFiles = new List<string>();

            foreach(string file in resourceFiles)
            {
                destFiles.Add("/resource" + file);
            }
            foreach(string file in programFiles)
            {
                destFiles.Add(file.Replace(cachePath, ""));
            }

            return destFiles;
        }
        #endregion
    }
}
