/*
 * Manages a folder tree of uploaded media under the virtual path "/opt/resources" and serves it as
 * a web API that dispatches on the "command" request parameter. It can list the tree, create,
 * rename and delete folders, and upload, rename and delete files. Each handler URL-decodes its
 * parameters, validates the path with AuthenticationSecurityPath, maps it to disk with
 * Server.MapPath, changes the file system and then updates the matching ResourceService records.
 * Each handler answers through ResponseWrite with a ResponseCode holding a string error code, a
 * translated message and usually the name. Side files named after a main file (".hash",
 * ".preview.flv", ".preview.jpg" and a ".convert" folder) move and are deleted along with it, and
 * the tree hides them.
 */
using RendaDex.Media.Constant;
using RendaDex.Media.Service;
using RendaDex.Media.Web.BehindCode.Models;
using RendaDex.Media.Web.BehindCode.Responders;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;

namespace RendaDex.Media.Web.BehindCode.API.implement
{
    /// <summary>
    /// Works only on the current request through HttpContext.Current, so the logger is the only
    /// state kept between calls.
    /// </summary>
    public class GetSourceAPI : BaseAPI, IAPI
    {
        private static NLog.Logger nlog = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Fixed key "resource" that this API exposes through IAPI.
        /// </summary>
        public string ID
        {
            get
            {
                return "resource";
            }
        }

        /// <summary>
        /// Picks a handler from the "command" value, which Params looks up in the query string,
        /// form, cookies and server variables. The match is exact and case-sensitive, so
        /// "uploadFile" must keep its capital F, and a missing command (null) matches no case and
        /// ends in CommandNotExist.
        /// </summary>
        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            string commandType = request.Params.Get("command");
            switch (commandType)
            {
                case "getresourcetree":
                    GetResourceTree(request, response);
                    break;
                case "newfolder":
                    NewFolder(request, response);
                    break;
                case "modifyfolder":
                    ModifyFolder(request, response);
                    break;
                case "deletefolder":
                    DeleteFolder(request, response);
                    break;
                case "uploadFile":
                    UploadFile(request, response);
                    break;
                case "modifyfile":
                    ModifyFile(request, response);
                    break;
                case "deletefile":
                    DeleteFile(request, response);
                    break;
                default:
                    CommandNotExist();
                    break;
            }
        }

        /// <summary>
        /// Asks ServiceManager for the service on every access rather than caching it; the "as"
        /// cast yields null if the registered object is not a ResourceService.
        /// </summary>
        private ResourceService ResourceService
        {
            get { return ServiceManager.GetByType(typeof(ResourceService)) as ResourceService; }
        }

        /// <summary>
        /// Builds the whole tree in memory on each call. The root node keeps the virtual name
        /// "/opt/resources", while GetResource names its children from physical paths by cutting
        /// off the site root.
        /// </summary>
        private void GetResourceTree(HttpRequest request, HttpResponse response)
        {
            string rootpath = "/opt/resources";
            Model.API.ResourceTreeModel rootmode = new Model.API.ResourceTreeModel();
            rootmode.IsFile = false;
            rootmode.Name = rootpath;
            // The physical root is read recursively, and the mapped site root is passed down so
            // GetResource can turn physical paths back into virtual ones.
            rootpath = HttpContext.Current.Server.MapPath(rootpath);
            string baseroot = HttpContext.Current.Server.MapPath("/");
            GetResource(rootpath, rootmode, baseroot);
            ResponseCode code = new ResponseCode();
            code.ErrorCode = "0";
            code.ErrorMsg = "success";
            code.Data = rootmode;
            ResponseWrite(code);
        }

        /// <summary>
        /// 新建文件夹
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void NewFolder(HttpRequest request, HttpResponse response)
        {
            // Creates one folder named "name" inside the virtual folder "path". The check passes
            // false for checkIfRoot, so new folders may be created directly in the root.
            ResponseCode code = new ResponseCode();

            string strpath = HttpUtility.UrlDecode(request["path"]);
            string strname = HttpUtility.UrlDecode(request["name"]);
            // An empty path already fails this check with 564, so the empty test below can only
            // fire for an empty name.
            if (!AuthenticationSecurityPath(strpath, false))
            {
                code.ErrorCode = "564";
                code.ErrorMsg = Translate("path is not valid");
                code.Data = strname;
                this.ResponseWrite(code);
                return;
            }
            if (string.IsNullOrEmpty(strpath) || string.IsNullOrEmpty(strname))
            {
                code.ErrorCode = "554";
                code.ErrorMsg = Translate("the folder or path cannot be empty");
                code.Data = strname;
                this.ResponseWrite(code);
                return;
            }
            // Filtering strips slashes, backslashes and other punctuation, so the new name can't
            // reach into another folder. A name made only of such characters becomes empty, e.g.
            // "***" gives "". Path.Combine then returns the parent path itself, which exists, so
            // the reply is 553.
            strname = FilterBadNameCharacter(strname);
            strpath = Path.Combine(strpath, strname);
            string serverpath = HttpContext.Current.Server.MapPath(strpath);
            // CreateDirectory also creates any missing folders along the way. An existing folder
            // skips to the 553 reply at the end.
            if (!Directory.Exists(serverpath))
            {
                try
                {
                    Directory.CreateDirectory(serverpath);
                    code.ErrorCode = "0";
                    code.ErrorMsg = Translate("success");
                    code.Data = strname;
                    this.ResponseWrite(code);
                    return;
                }
                catch (Exception r)
                {
                    nlog.Error(r);
                    code.ErrorCode = "552";
                    code.ErrorMsg = Translate("create folder throw exception");
                    code.Data = strname;
                    this.ResponseWrite(code);
                    return;
                }
            }
            code.ErrorCode = "553";
            code.ErrorMsg = Translate("the folder exist");
            code.Data = strname;
            this.ResponseWrite(code);
        }

        /// <summary>
        /// Renames the folder at virtual path "folder" to "name" within the same parent.
        /// checkIfRoot is true, so the root folder itself can't be renamed.
        /// </summary>
        private void ModifyFolder(HttpRequest request, HttpResponse response)
        {
            string strpath = HttpUtility.UrlDecode(request["folder"]);
            string strname = HttpUtility.UrlDecode(request["name"]);
            strname = FilterBadNameCharacter(strname);

            ResponseCode code = new ResponseCode();

            if (!AuthenticationSecurityPath(strpath, true))
            {
                code.ErrorCode = "564";
                code.ErrorMsg = Translate("path is not valid");
                code.Data = strname;
                this.ResponseWrite(code);
                return;
            }
            if (string.IsNullOrEmpty(strpath) || string.IsNullOrEmpty(strname))
            {
                code.ErrorCode = "554";
                code.ErrorMsg = Translate("the folder name cannot be empty");
                code.Data = strname;
                this.ResponseWrite(code);
                return;
            }
            //获取当前路径的实际物理路径
            string serverpath = HttpContext.Current.Server.MapPath(strpath);
            if (Directory.Exists(serverpath))
            {
                //重命名目录
                int p = serverpath.LastIndexOf(Path.DirectorySeparatorChar);
                string gpath = serverpath.Substring(0, p);
                try
                {
                    string npath = Path.Combine(gpath, strname);
                    // Refuses to rename onto an existing folder with 565 instead of merging into
                    // it.
                    if (Directory.Exists(npath))
                    {
                        code.ErrorCode = "565";
                        code.ErrorMsg = "the name already exists";
                        code.Data = strname;
                        this.ResponseWrite(code);
                        return;
                    }
                    // The disk is renamed before the records. If the lookup or Update throws
                    // afterwards, the folder already has its new name while the reply is 556.
                    Directory.Move(serverpath, npath);
                    // Record paths are rewritten by segment position. For "/opt/resources/a/b",
                    // fps is ["", "opt", "resources", "a", "b"], so index 4 is compared. A record
                    // "/opt/resources/a/b/c.jpg" renamed to "x" becomes
                    // "/opt/resources/a/x/c.jpg".
                    string[] fps = strpath.Split("/".ToCharArray());
                    List<Model.DB.ResourceModel> modellist = ResourceService.FindByFolderName(strpath);
                    foreach (Model.DB.ResourceModel model in modellist)
                    {
                        string path = model.Path;
                        string[] fd = path.Split("/".ToCharArray());
                        // Records with fewer segments than the folder path can't lie inside it and
                        // are left unchanged.
                        if (fd.Length < fps.Length)
                        {
                            continue;
                        }
                        else
                        {
                            // Only the one segment at the folder's depth is compared, without
                            // regard to case; the earlier segments are not checked again here.
                            if (fps[fps.Length - 1].ToLower().Equals(fd[fps.Length - 1].ToLower()))
                            {
                                fd[fps.Length - 1] = strname;
                            }
                        }
                        // Records whose segment did not match are joined back unchanged and are
                        // still passed to Update with the rest.
                        model.Path = string.Join("/", fd);
                    }
                    ResourceService.Update(modellist);
                    code.ErrorCode = "0";
                    code.ErrorMsg = "success";
                    code.Data = strname;
                    this.ResponseWrite(code);
                    return;
                }
                catch (Exception e)
                {
                    nlog.Error(e);
                    code.ErrorCode = "556";
                    code.ErrorMsg = Translate("folder rename error");
                    code.Data = strname;
                    this.ResponseWrite(code);
                    return;
                }
            }
            code.ErrorCode = "550";
            code.ErrorMsg = Translate("the folder not exist");
            code.Data = strname;
            this.ResponseWrite(code);
        }

        /// <summary>
        /// Deletes the folder at virtual path "folder" with all its contents and records.
        /// checkIfRoot is true, so the root can't be deleted, and an empty path already fails this
        /// check with 564.
        /// </summary>
        private void DeleteFolder(HttpRequest request, HttpResponse response)
        {
            string strpath = HttpUtility.UrlDecode(request["folder"]);

            ResponseCode code = new ResponseCode();

            if (!AuthenticationSecurityPath(strpath, true))
            {
                code.ErrorCode = "564";
                code.ErrorMsg = Translate("path is not valid");
                this.ResponseWrite(code);
                return;
            }

            //获取当前路径的实际物理路径
            if (!string.IsNullOrEmpty(strpath))
            {
                string serverpath = HttpContext.Current.Server.MapPath(strpath);
                if (Directory.Exists(serverpath))
                {
                    try
                    {
                        // Deletes recursively on disk first and removes records afterwards. If the
                        // record step throws, the files are already gone and the reply is 558.
                        Directory.Delete(serverpath, true);
                        List<Model.DB.ResourceModel> modellist = ResourceService.FindByFolderName(strpath);
                        List<long> deletids = new List<long>();
                        foreach (Model.DB.ResourceModel model in modellist)
                        {
                            string fse = strpath;
                            // Uses the same match by segment position as ModifyFolder. Ids of the
                            // matching records are collected so they can all be removed in one
                            // Delete call.
                            string[] fps = fse.Split("/".ToCharArray());
                            string srp = model.Path;
                            string[] fd = srp.Split("/".ToCharArray());
                            if (fd.Length < fps.Length)
                            {
                                continue;
                            }
                            else if(fps[fps.Length-1].ToLower().Equals(fd[fps.Length-1].ToLower()))
                            {
                                deletids.Add(model.Id);
                            }
                        }
                        ResourceService.Delete(deletids);
                        code.ErrorCode = "0";
                        code.ErrorMsg = "success";
                        this.ResponseWrite(code);
                        return;
                    }
                    catch (Exception e)
                    {
                        nlog.Error(e);
                        code.ErrorCode = "558";
                        code.ErrorMsg = Translate("folder deletion failed");
                        this.ResponseWrite(code);
                        return;
                    }
                }
                else
                {
                    code.ErrorCode = "550";
                    code.ErrorMsg = Translate("the folder not exist");
                    this.ResponseWrite(code);
                    return;
                }
            }
            code.ErrorCode = "559";
            code.ErrorMsg = Translate("the path cannot be empty");
            this.ResponseWrite(code);
        }

        #region 文件操作
        /// <summary>
        /// 上传文件操作
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void UploadFile(HttpRequest request, HttpResponse response)
        {
            // Saves every file posted in the form into the virtual folder "path". checkIfRoot is
            // true, so "/opt/resources" and "/opt/resources/" are rejected with 564 before any
            // file is read.
            string strpath = HttpUtility.UrlDecode(request["path"]);
            ResponseCode code = new ResponseCode();

            if (!AuthenticationSecurityPath(strpath, true))
            {
                code.ErrorCode = "564";
                code.ErrorMsg = Translate("path is not valid");
                code.Data = "";
                this.ResponseWrite(code);
                return;
            }

            if (string.IsNullOrEmpty(strpath))
            {
                code.ErrorCode = "559";
                code.ErrorMsg = Translate("the path cannot be empty");
                code.Data = "";
                this.ResponseWrite(code);
                return;
            }
            ResourceService rs = ServiceManager.GetByType(typeof(ResourceService)) as ResourceService;
            HttpFileCollection files = request.Files;
            // Stays empty, so new records carry no user name.
            string uname = string.Empty;
            // Each posted file is handled on its own and writes its own ResponseCode, so a form
            // with three files makes three ResponseWrite calls. An early file that succeeds stays
            // saved even if a later one fails.
            for (int i = 0; i < files.Count; i++)
            {
                HttpPostedFile file = files[i];
                // Decodes the client's file name and keeps only its last part, then filters it.
                // For example "C:\pics\my photo.jpg" becomes "my photo.jpg" and then
                // "myphoto.jpg".
                string fileName = Path.GetFileName(HttpUtility.UrlDecode(file.FileName));
                fileName = FilterBadNameCharacter(fileName);
                string filepath = strpath + "/" + fileName;
                // The record starts with size 0 and state 0. The branches below fill in Size,
                // Category and State before it is saved.
                Model.DB.ResourceModel tm = NewResourceModel(filepath, 0, uname, string.Empty, 0M);
                string re1 = "/opt/resources";
                string serverpath = HttpContext.Current.Server.MapPath(strpath);
                string baseroot = HttpContext.Current.Server.MapPath(re1);
                // Compares mapped physical paths, so any spelling that maps onto the root folder
                // is refused with 563.
                if (serverpath != baseroot)
                {
                    if (Directory.Exists(serverpath))
                    {
                        string path = Path.Combine(serverpath, fileName);
                        // Existing files are never overwritten; a duplicate name gets 561.
                        if (!File.Exists(path))
                        {
                            try
                            {
                                // Builds a unique temp name from a hyphenated GUID plus the
                                // original extension, e.g. "/opt/temp/<guid>.mp4". The name is
                                // built for every file but used only for videos.
                                string tempFile = request.MapPath("/opt/temp/" + Guid.NewGuid().ToString("d") + Path.GetExtension(fileName));
                                //判断文件是否是视频类型
                                if (IsVideoFile(path))
                                {
                                    file.SaveAs(tempFile);
                                    tm.Size = GetFileLength(tempFile);
                                    tm.Category = "video";
                                    SaveResource(tm);
                                    if (Utility.MediaServerTool.MakeConvertTask(tempFile, path))
                                    {
                                        code.ErrorCode = "0";
                                        code.ErrorMsg = "success";
                                        code.Data = fileName;
                                        this.ResponseWrite(code);
                                    }
                                    else
                                    {
                                        code.ErrorCode = "560";
                                        code.ErrorMsg = Translate("the system is abnormal");
                                        code.Data = fileName;
                                        this.ResponseWrite(code);
                                    }
                                }
                                else if (IsDocumentFile(path))
                                {
                                    // Documents are saved in place and recorded with state 0.
                                    // ConvertDocument then writes into a folder named after the
                                    // file plus ".convert", which GetResource hides and ModifyFile
                                    // and DeleteFile move or delete with the file.
                                    file.SaveAs(path);
                                    tm.Size = GetFileLength(path);
                                    tm.Category = "document";
                                    SaveResource(tm);
                                    string outPath = path + ".convert\\";
                                    if (Utility.MediaServerTool.ConvertDocument(path, outPath))
                                    {
                                        code.ErrorCode = "0";
                                        code.ErrorMsg = "success";
                                        code.Data = fileName;
                                        this.ResponseWrite(code);
                                    }
                                    else
                                    {
                                        code.ErrorCode = "560";
                                        code.ErrorMsg = Translate("the system is abnormal");
                                        code.Data = fileName;
                                        this.ResponseWrite(code);
                                    }
                                }
                                else if (IsPictureFile(path))
                                {
                                    // The size is read before ConvertCMYK and FormatImageSize may
                                    // rewrite the file as JPEG, so Size holds the uploaded length,
                                    // not the final one.
                                    file.SaveAs(path);
                                    tm.Size = GetFileLength(path);
                                    tm.Category = "picture";
                                    ConvertCMYK(path);
                                    
                                    // Paths under "/opt/ledresources" get a byte cap of 1024 *
                                    // 1024 = 1,048,576. Other pictures use the dimension cap that
                                    // depends on configuration.
                                    if (strpath.StartsWith("/opt/ledresources"))
                                    {
                                        FormatImageSize(path, 1024 * 1024);
                                    }
                                    else
                                    {
                                        FormatImageSize(path);
                                    }
                                    // Pictures and other plain files are marked state 1 at once,
                                    // while videos and documents keep state 0 from
                                    // NewResourceModel.
                                    tm.State = 1;
                                    SaveResource(tm);
                                    code.ErrorCode = "0";
                                    code.ErrorMsg = "success";
                                    code.Data = fileName;
                                    this.ResponseWrite(code);
                                }
                                else if (Utility.SecurityTool.IsServerScriptFile(path))
                                {
                                    code.ErrorCode = "564";
                                    code.ErrorMsg = Translate("path is not valid");
                                    code.Data = fileName;
                                    this.ResponseWrite(code);
                                }
                                else
                                {
                                    // Any other file type is stored as uploaded, keeping the
                                    // category NewResourceModel set.
                                    file.SaveAs(path);
                                    tm.Size = GetFileLength(path);
                                    tm.State = 1;
                                    SaveResource(tm);
                                    code.ErrorCode = "0";
                                    code.ErrorMsg = "success";
                                    code.Data = fileName;
                                    this.ResponseWrite(code);
                                }
                            }
                            catch (Exception e)
                            {
                                nlog.Error(e);
                                code.ErrorCode = "560";
                                code.ErrorMsg = Translate("the system is abnormal");
                                code.Data = fileName;
                                this.ResponseWrite(code);
                            }
                        }
                        else
                        {
                            code.ErrorCode = "561";
                            code.ErrorMsg = Translate("the file exist");
                            code.Data = fileName;
                            this.ResponseWrite(code);
                        }
                    }
                    else
                    {
                        code.ErrorCode = "550";
                        code.ErrorMsg = Translate("the folder not exist");
                        code.Data = fileName;
                        this.ResponseWrite(code);
                    }
                }
                else
                {
                    code.ErrorCode = "563";
                    code.ErrorMsg = Translate("stored in the root directory is prohibited ");
                    code.Data = fileName;
                    this.ResponseWrite(code);
                }
            }
        }
        /// <summary>
        /// 文件重命名操作
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void ModifyFile(HttpRequest request, HttpResponse response)
        {
            // Renames the file at virtual path "fileName" to "name" and always keeps the original
            // extension. For example "/opt/resources/a/clip.mp4" with name "new" becomes "new.mp4"
            // in the same folder.
            string strpath = HttpUtility.UrlDecode(request["fileName"]);
            string strname = HttpUtility.UrlDecode(request["name"]);
            strname = FilterBadNameCharacter(strname);

            ResponseCode code = new ResponseCode();

            // Checks the folder part because AuthenticationSecurityPath rejects any "." and so
            // would reject every file path with an extension. GetDirectoryName of
            // "/opt/resources/a/clip.mp4" gives "\opt\resources\a", which becomes
            // "/opt/resources/a" again. Because checkIfRoot is true, files lying directly in the
            // root can't be renamed.
            var fold = System.IO.Path.GetDirectoryName(strpath).Replace("\\", "/");
            if (!AuthenticationSecurityPath(fold, true))
            {
                code.ErrorCode = "564";
                code.ErrorMsg = Translate("path is not valid");
                code.Data = strname;
                this.ResponseWrite(code);
                return;
            }

            if (string.IsNullOrEmpty(strpath) || string.IsNullOrEmpty(strname))
            {
                code.ErrorCode = "566";
                code.ErrorMsg = Translate("the file name cannot be empty");
                code.Data = strname;
                this.ResponseWrite(code);
                return;
            }
            //获取当前路径的实际物理路径
            string serverpath = HttpContext.Current.Server.MapPath(strpath);
            if (System.IO.File.Exists(serverpath))
            {
                //重命名文件
                int p = serverpath.LastIndexOf(Path.DirectorySeparatorChar);
                string gpath = serverpath.Substring(0, p);
                try
                {
                    // The filter keeps dots, so a name such as "new.txt" for "clip.mp4" yields
                    // "new.txt.mp4".
                    string npath = System.IO.Path.Combine(gpath, strname + System.IO.Path.GetExtension(serverpath));
                    if (System.IO.File.Exists(npath))
                    {
                        code.ErrorCode = "565";
                        code.ErrorMsg = "the name already exists";
                        code.Data = strname;
                        this.ResponseWrite(code);
                        return;
                    }
                    System.IO.File.Move(serverpath, npath);
                    // Side files follow the main file by the same suffix, e.g. "clip.mp4.hash"
                    // becomes "new.mp4.hash".
                    if (File.Exists(serverpath + ".hash"))
                    {
                        try
                        {
                            File.Move(serverpath + ".hash", npath + ".hash");
                        }
                        catch
                        {
                            code.ErrorCode = "600";
                            code.ErrorMsg = Translate("the system is abnormal");
                            code.Data = strname;
                            this.ResponseWrite(code);
                        }
                    }
                    // The old path has the same extension as the new one, so testing it chooses
                    // the same branch as testing the new path.
                    if (IsVideoFile(serverpath))
                    {
                        string pattern = ".preview.flv";
                        string pattern2 = ".preview.jpg";
                        string[] arr = new string[] { pattern, pattern2 };
                        foreach (string pa in arr)
                        {
                            string fk = serverpath + pa;
                            if (File.Exists(fk))
                            {
                                try
                                {
                                    System.IO.File.Move(fk, npath + pa);
                                }
                                catch
                                {
                                    code.ErrorCode = "600";
                                    code.ErrorMsg = Translate("the system is abnormal");
                                    code.Data = strname;
                                    this.ResponseWrite(code);
                                }
                            }
                        }
                    }
                    else if (IsDocumentFile(serverpath))
                    {
                        string fk = serverpath + ".convert";
                        if (Directory.Exists(fk))
                        {
                            try
                            {
                                Directory.Move(fk, npath + ".convert");
                            }
                            catch
                            {
                                code.ErrorCode = "600";
                                code.ErrorMsg = Translate("the system is abnormal");
                                code.Data = strname;
                                this.ResponseWrite(code);
                            }
                        }
                    }
                    
                    // The record is looked up by the old virtual path. Its Path is rebuilt as
                    // folder + new name + old extension, e.g. "/opt/resources/a/new.mp4". If no
                    // record exists, only the disk changes and the reply is still success.
                    var mg = ResourceService.Find(strpath);
                    if (mg != null)
                    {
                        mg.Name = System.IO.Path.GetFileNameWithoutExtension(strname);
                        mg.Path = Path.Combine(fold, strname).Replace("\\", "/") + Path.GetExtension(strpath);
                        ResourceService.Update(mg);
                    }
                    code.ErrorCode = "0";
                    code.ErrorMsg = "success";
                    code.Data = strname;
                    this.ResponseWrite(code);
                    return;
                }
                catch (Exception e)
                {
                    nlog.Error(e);
                    code.ErrorCode = "600";
                    code.ErrorMsg = Translate("the system is abnormal");
                    code.Data = strname;
                    this.ResponseWrite(code);
                    return;
                }
            }
            code.ErrorCode = "551";
            code.ErrorMsg = Translate("the file not exist");
            code.Data = strname;
            this.ResponseWrite(code);
        }
        /// <summary>
        /// 删除文件操作
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void DeleteFile(HttpRequest request, HttpResponse response)
        {
            // Deletes the file at virtual path "fileName" together with its record and side files,
            // checking its folder part as ModifyFile does.
            string strpath = HttpUtility.UrlDecode(request["fileName"]);

            ResponseCode code = new ResponseCode();

            var fold = System.IO.Path.GetDirectoryName(strpath).Replace("\\", "/");
            if (!AuthenticationSecurityPath(fold, true))
            {
                code.ErrorCode = "564";
                code.ErrorMsg = Translate("path is not valid");
                this.ResponseWrite(code);
                return;
            }

            if (!string.IsNullOrEmpty(strpath))
            {
                //获取当前路径的实际物理路径
                string serverpath = HttpContext.Current.Server.MapPath(strpath);
                if (File.Exists(serverpath))
                {
                    try
                    {
                        // The record is removed before the file, so if File.Delete throws, the
                        // record is already gone and the reply is 600.
                        ResourceService.Delete(strpath);
                        File.Delete(serverpath);
                        if (File.Exists(serverpath + ".hash"))
                        {
                            File.Delete(serverpath + ".hash");
                        }


                        //删除视频和文档的附属产生的文件
                        if (IsVideoFile(serverpath))
                        {
                            string[] arr = new string[] { serverpath + ".preview.jpg", serverpath + ".preview.flv" };
                            foreach (string ps in arr)
                            {
                                if (File.Exists(ps))
                                {
                                    try
                                    {
                                        File.Delete(ps);
                                    }
                                    catch
                                    {
                                        code.ErrorCode = "600";
                                        code.ErrorMsg = Translate("the system is abnormal");
                                        this.ResponseWrite(code);
                                        return;
                                    }
                                }
                            }
                        }
                        else if (IsDocumentFile(serverpath))
                        {
                            // Documents take their whole conversion folder with them, deleted
                            // recursively.
                            string fk = serverpath + ".convert";
                            if (Directory.Exists(fk))
                            {
                                try
                                {
                                    Directory.Delete(fk, true);
                                }
                                catch
                                {
                                    code.ErrorCode = "600";
                                    code.ErrorMsg = Translate("the system is abnormal");
                                    this.ResponseWrite(code);
                                    return;
                                }
                            }
                        }
                        code.ErrorCode = "0";
                        code.ErrorMsg = "success";
                        this.ResponseWrite(code);
                        return;
                    }
                    catch (Exception e)
                    {
                        nlog.Error(e);
                        code.ErrorCode = "600";
                        code.ErrorMsg = Translate("the system is abnormal");
                        this.ResponseWrite(code);
                        return;
                    }
                }
                else
                {
                    code.ErrorCode = "551";
                    code.ErrorMsg = Translate("the file not exist");
                    this.ResponseWrite(code);
                    return;
                }
            }
            code.ErrorCode = "559";
            code.ErrorMsg = Translate("the path cannot be empty");
            this.ResponseWrite(code);
        }

        /// <summary>
        /// Removes every run of the listed characters, including space, both slashes, quotes and
        /// brackets, while dots, hyphens, underscores and non-ASCII letters stay. For example "my
        /// file(1).jpg" becomes "myfile1.jpg". Null or empty input returns an empty string, never
        /// null.
        /// </summary>
        private string FilterBadNameCharacter(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }
            value = Regex.Replace(value, @"[`!@#$%^&*\(\)+=:;""'|\\<,>?/\[\]\{\} ]+", string.Empty);
            return value;
        }

        /// <summary>
        /// Matches only the final extension and ignores case, so "MOVIE.MP4" matches but
        /// "clip.mp4.hash" does not. The Regex is built again on every call.
        /// </summary>
        private bool IsVideoFile(string fileName)
        {
            Regex rx = new Regex(@"\.(mp4|3gp|rmvb|rm|avi|wmv|mkv|mpg|flv|mov|vob|f4v|mepg)$", RegexOptions.IgnoreCase);
            return rx.IsMatch(fileName);
        }

        /// <summary>
        /// Has the same final-extension rule as IsVideoFile. These are the types whose conversion
        /// output lives in a ".convert" folder.
        /// </summary>
        private bool IsDocumentFile(string fileName)
        {
            Regex rx = new Regex(@"\.(doc|docx|xls|xlsx|ppt|pptx|pdf)$", RegexOptions.IgnoreCase);
            return rx.IsMatch(fileName);
        }

        /// <summary>
        /// Decides which uploads go through the JPEG re-encoding and resizing steps.
        /// </summary>
        private bool IsPictureFile(string fileName)
        {
            Regex rx = new Regex(@"\.(jpg|png|bmp|gif|ico|jpeg)$", RegexOptions.IgnoreCase);
            return rx.IsMatch(fileName);
        }

        #endregion

        /// <summary>
        /// Walks the folders depth first and adds each node's subfolders before its files, in the
        /// order Directory returns them. Folders ending in ".convert" are skipped with their
        /// contents. Hiding those folders uses a case-sensitive EndsWith, while files are hidden by
        /// lower-cased suffix.
        /// </summary>
        private void GetResource(string strBaseDir, Media.Model.API.ResourceTreeModel resTr, string rootPath)
        {
            string[] dir = Directory.GetDirectories(strBaseDir, "*", SearchOption.TopDirectoryOnly);
            dir = dir.Where(d => !d.EndsWith(".convert")).ToArray();
            foreach (string d in dir)
            {
                Model.API.ResourceTreeModel tmp = new Model.API.ResourceTreeModel();
                // Turns a physical path back into a virtual one. With a site root of "C:\site\",
                // the path "C:\site\opt\resources\a" becomes "/opt\resources\a" and then
                // "/opt/resources/a".
                tmp.Name = d.Replace(rootPath, "/").Replace("\\", "/");
                tmp.IsFile = false;
                resTr.Children.Add(tmp);
                GetResource(d, tmp, rootPath);    //递归
            }
            string[] file = Directory.GetFiles(strBaseDir, "*", SearchOption.TopDirectoryOnly);
            foreach (string f in file)
            {
                // The empty branch leaves out ".hash" and preview side files, so they never appear
                // as tree entries.
                if ((f.ToLower().EndsWith(".hash")) || (f.ToLower().EndsWith(".preview.flv")) || (f.ToLower().EndsWith(".preview.jpg")))
                {
                    
                }
                else
                {
                    Model.API.ResourceTreeModel tmp = new Model.API.ResourceTreeModel();
                    tmp.Name = f.Replace(rootPath, "/").Replace("\\", "/");
                    tmp.IsFile = true;
                    resTr.Children.Add(tmp);
                }
            }
        }

        /// <summary>
        /// Returns true only when the path is non-empty, contains none of ": . * ? &lt; &gt; \" |",
        /// and starts with "/opt/resources". When checkIfRoot is set, it also must not be exactly
        /// "/opt/resources" or "/opt/resources/". Because any dot fails, ".." segments and folder
        /// names with dots are refused. For example "/opt/resources/a" passes, "/opt/resources/a.b"
        /// fails and "/opt/resources" fails only when checkIfRoot is true.
        /// </summary>
        private bool AuthenticationSecurityPath(string path, bool checkIfRoot)
        {
            bool result = false;
            if (!string.IsNullOrEmpty(path))
            {
                Regex rx = new Regex(@"[:.*?<>""|]+", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                bool check = rx.IsMatch(path);
                if (path.StartsWith("/opt/resources") && !check)
                {
                    if (checkIfRoot)
                    {
                        if (path == "/opt/resources" || path == "/opt/resources/")
                        {
                            result = false;
                        }
                        else
                        {
                            result = true;
                        }
                    }
                    else
                    {
                        result = true;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// 转换图片CMYK格式(转换格式为：内存流转换，原图片格式(bmp、gif等)自动转为jpg)
        /// </summary>
        /// <param name="fileName">文件全路径</param>
        private void ConvertCMYK(string fileName)
        {
            // Re-encodes CMYK or YCCK pictures as RGB JPEG in place and leaves other pictures
            // untouched. The file is copied into a MemoryStream in 1 KB chunks so the file handle
            // is closed before the image is saved over the same name. An image made by FromStream
            // keeps using its source stream, so reading the file directly would lock it.
            System.Drawing.Image image = null;
            using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                MemoryStream ms = new MemoryStream();
                byte[] bytes = new byte[1024];
                int num = 0;
                while ((num = fs.Read(bytes, 0, 1024)) != 0)
                {
                    ms.Write(bytes, 0, num);
                }
                ms.Position = 0;
                // FromStream throws on data that is not an image. In UploadFile this lands in the
                // catch as 560, after the file is already saved.
                image = System.Drawing.Image.FromStream(ms);
            }
            if (null == image) return;
            if (this.IsCMYK(image))
            {
                // Drawing onto a new Bitmap converts the colors. The result is saved as JPEG under
                // the original name, whatever its extension, so a CMYK ".png" ends up holding JPEG
                // bytes.
                System.Drawing.Bitmap oBitmap = new System.Drawing.Bitmap(image.Width, image.Height);
                System.Drawing.Graphics oGraphic = System.Drawing.Graphics.FromImage(oBitmap);
                oGraphic.DrawImage(image, new System.Drawing.Rectangle(0, 0, oBitmap.Width, oBitmap.Height), 0, 0, image.Width, image.Height, System.Drawing.GraphicsUnit.Pixel);
                oBitmap.Save(fileName, System.Drawing.Imaging.ImageFormat.Jpeg);
            }
        }

        /// <summary>
        /// True when the image flags report a CMYK or YCCK color space; otherwise the raw
        /// PixelFormat is compared with the fixed value 8207.
        /// </summary>
        private bool IsCMYK(System.Drawing.Image image)
        {
            System.Drawing.Imaging.ImageFlags f = (System.Drawing.Imaging.ImageFlags)image.Flags;
            if (f.HasFlag(System.Drawing.Imaging.ImageFlags.ColorSpaceCmyk) || f.HasFlag(System.Drawing.Imaging.ImageFlags.ColorSpaceYcck))
            {
                return true;
            }
            return ((int)image.PixelFormat == 8207);
        }

        /// <summary>
        /// 图片文件大小格式化(自动排除小于最大限制的图片)
        /// </summary>
        /// <param name="fileName">文件全路径</param>
        /// <param name="size">最大限制字节数</param>
        private void FormatImageSize(string fileName, int size)
        {
            // Files no larger than the limit are left alone. Larger ones are scaled so their pixel
            // count drops by the ratio of file size to limit, on the assumption that bytes grow
            // with pixels.
            System.Drawing.Image image = null;
            FileInfo info = new FileInfo(fileName);
            long length = info.Length;
            if (length <= size) return;
            using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                MemoryStream ms = new MemoryStream();
                byte[] bytes = new byte[1024];
                int num = 0;
                while ((num = fs.Read(bytes, 0, 1024)) != 0)
                {
                    ms.Write(bytes, 0, num);
                }
                ms.Position = 0;
                image = System.Drawing.Image.FromStream(ms);
            }
            // Dividing each side by the square root of the ratio divides the area by the ratio
            // itself. For example a 4,194,304-byte 4000x3000 image with a 1,048,576 limit gives n
            // = 4 and sq = 2, so the new image is 2000x1500. The result is saved as JPEG.
            double n = (double)length / (double)size;
            double sq = Math.Sqrt(n);
            using (System.Drawing.Bitmap oBitmap = new System.Drawing.Bitmap((int)(image.Width / sq), (int)(image.Height / sq)))
            {
                using (System.Drawing.Graphics oGraphic = System.Drawing.Graphics.FromImage(oBitmap))
                {
                    oGraphic.DrawImage(image, new System.Drawing.Rectangle(0, 0, oBitmap.Width, oBitmap.Height), 0, 0, image.Width, image.Height, System.Drawing.GraphicsUnit.Pixel);
                    oGraphic.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
                    oBitmap.Save(fileName, System.Drawing.Imaging.ImageFormat.Jpeg);
                }
            }
        }

        /// <summary>
        /// 图片文件大小格式化(使用配置文件项)
        /// </summary>
        /// <param name="fileName">文件全路径</param>
        private void FormatImageSize(string fileName)
        {
            // Does nothing unless CompressPictureSize is enabled in configuration. Otherwise the
            // longer side is capped at 1920 pixels and the aspect ratio is kept.
            if (!Utility.WebConfiguration.CompressPictureSize) return;
            System.Drawing.Image image = null;
            using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                MemoryStream ms = new MemoryStream();
                byte[] bytes = new byte[1024];
                int num = 0;
                while ((num = fs.Read(bytes, 0, 1024)) != 0)
                {
                    ms.Write(bytes, 0, num);
                }
                ms.Position = 0;
                image = System.Drawing.Image.FromStream(ms);
            }
            if (null == image) return;
            // Both branches need one side strictly longer than the other, so a square image such
            // as 3000x3000 is never resized.
            if (image.Width > image.Height && image.Width > 1920)
            {
                // Integer math keeps the aspect ratio: 4000x3000 becomes 1920 by 3000*1920/4000 =
                // 1440.
                using (System.Drawing.Bitmap oBitmap = new System.Drawing.Bitmap(1920, image.Height * 1920 / image.Width))
                {
                    using (System.Drawing.Graphics oGraphic = System.Drawing.Graphics.FromImage(oBitmap))
                    {
                        oGraphic.DrawImage(image, new System.Drawing.Rectangle(0, 0, oBitmap.Width, oBitmap.Height), 0, 0, image.Width, image.Height, System.Drawing.GraphicsUnit.Pixel);
                        oBitmap.Save(fileName, System.Drawing.Imaging.ImageFormat.Jpeg);
                    }
                }
            }
            else if (image.Height > image.Width && image.Height > 1920)
            {
                // Portrait case mirrors the one above: 3000x4000 becomes 1440x1920.
                using (System.Drawing.Bitmap oBitmap = new System.Drawing.Bitmap(image.Width * 1920 / image.Height, 1920))
                {
                    using (System.Drawing.Graphics oGraphic = System.Drawing.Graphics.FromImage(oBitmap))
                    {
                        oGraphic.DrawImage(image, new System.Drawing.Rectangle(0, 0, oBitmap.Width, oBitmap.Height), 0, 0, image.Width, image.Height, System.Drawing.GraphicsUnit.Pixel);
                        oBitmap.Save(fileName, System.Drawing.Imaging.ImageFormat.Jpeg);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a new record with a fresh id from IDHelper.NewID. The name and extension come
        /// from the path, so "/opt/resources/a/clip.mp4" gives Name "clip" and Extension ".mp4",
        /// with an empty Hash, the local time and state 0.
        /// </summary>
        private Model.DB.ResourceModel NewResourceModel(string file, long size, string category, string uname, decimal duration)
        {
            Model.DB.ResourceModel tm = new Model.DB.ResourceModel()
            {
                Id = IDHelper.NewID(),
                Name = System.IO.Path.GetFileNameWithoutExtension(file),
                Path = file,
                Size = size,
                Extension = System.IO.Path.GetExtension(file),
                Category = category,
                Hash = "",
                ModifyTime = DateTime.Now,
                ModifyUser = uname,
                Duration = duration,
                State = 0
            };
            return tm;
        }

        /// <summary>
        /// Reads the length through a stream opened for writing with FileShare.ReadWrite. Any
        /// exception, such as a missing file or denied access, yields 0 instead of failing the
        /// upload.
        /// </summary>
        private long GetFileLength(string file)
        {
            long length = 0;
            try
            {
                using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
                {
                    length = fs.Length;
                }
            }
            catch
            {
            }
            return length;
        }

        /// <summary>
        /// Inserts or updates by path. If a record already exists for the same virtual path, its Id
        /// is copied onto the new model and that row is updated, so uploading again to one path
        /// never duplicates records. A null model is ignored.
        /// </summary>
        private void SaveResource(Model.DB.ResourceModel model)
        {
            if (model == null) return;
            ResourceService resourceService = ServiceManager.GetByType(typeof(ResourceService)) as ResourceService;
            Model.DB.ResourceModel tm = resourceService.Find(model.Path);
            if (tm == null)
            {
                resourceService.Insert(model);
            }
            else
            {
                model.Id = tm.Id;
                resourceService.Update(model);
            }
        }
    }
}
