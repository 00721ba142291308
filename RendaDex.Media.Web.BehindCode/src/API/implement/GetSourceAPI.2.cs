/*
 * A web API with ID "resource" that manages the resource library kept under the virtual folder
 * /opt/resources. Process reads the command parameter and dispatches to listing, to creating,
 * renaming and deleting folders, and to uploading, renaming and deleting files. Every handler
 * answers with ResponseCode objects through ResponseWrite: ErrorCode "0" means success and a
 * numeric code means failure. Paths arrive URL-decoded from the request and pass
 * AuthenticationSecurityPath before MapPath turns them into disk paths. Disk changes are mirrored
 * in the database through ResourceService, keyed by the virtual path, and side files (.hash,
 * .preview.flv/.jpg, .convert folders) travel with their main file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.IO;
using System.Drawing;
using RendaDex.Media.Web.BehindCode.Responders;
using RendaDex.Media.Service;
using RendaDex.Media.Web.BehindCode.Models;
using RendaDex.Media.Model.API;
using NLog;
using RendaDex.Media.Web.BehindCode.Utility;
using RendaDex.Media.Model.DB;
using System.Text.RegularExpressions;
using RendaDex.Media.Constant;

namespace RendaDex.Media.Web.BehindCode.API.implement
{
    /// <summary>
    /// Holds no fields of its own besides the static logger; every handler reads
    /// HttpContext.Current, so it works only inside a request.
    /// </summary>
    public class GetSourceAPI : BaseAPI, IAPI
    {   
        public string ID { get { return "resource"; } }

        public void Process()
        {
            HttpRequest request=HttpContext.Current.Request;
            HttpResponse response=HttpContext.Current.Response;
            // Command names are matched case-sensitively, and uploadFile is the only camel-cased
            // one. Anything else, including a missing command, goes to CommandNotExist.
            string command = request.Params.Get("command");
            switch (command) 
            {
                case "getresourcetree":
                    this.GetResourceTree(request, response);
                    break;
                case "newfolder":
                    this.NewFolder(request, response);
                    break;
                case "modifyfolder":
                    this.ModifyFolder(request, response);
                    break;
                case "deletefolder":
                    this.DeleteFolder(request, response);
                    break;
                case "uploadFile":
                    this.UploadFile(request, response);
                    break;
                case "modifyfile":
                    this.ModifyFile(request, response);
                    break;
                case "deletefile":
                    this.DeleteFile(request, response);
                    break;
                default:
                    this.CommandNotExist();
                    break;
            }
        }

        /// <summary>
        /// Fetched from ServiceManager on every use, not cached; the as-cast yields null if the
        /// registered object is of another type.
        /// </summary>
        private ResourceService ResourceService
        {
            get
            {
                return ServiceManager.GetByType(typeof(ResourceService)) as ResourceService;
            }
        }

        private void GetResourceTree(HttpRequest request, HttpResponse response)
        {
            string basePath = "/opt/resources";
            ResourceTreeModel tr = new ResourceTreeModel();
            tr.IsFile = false;
            tr.Name = basePath;
            // The root node keeps the virtual path as its Name, while the walk below works on the
            // physical folder and rebuilds child names relative to the physical site root.
            basePath = HttpContext.Current.Server.MapPath(basePath);
            string rootPath = HttpContext.Current.Server.MapPath("/");
            // When the walk finishes, the answer carries ErrorCode 0 with the whole tree in Data.
            this.GetResource(basePath, tr, rootPath);
            ResponseCode resCode = new ResponseCode();
            resCode.ErrorCode = "0";
            resCode.ErrorMsg = "success";
            resCode.Data = tr;
            this.ResponseWrite(resCode);
        }

        /// <summary>
        /// Creates the folder name inside path. path may be the resources root itself (checkIfRoot
        /// false), so top-level folders can be made. The answer is 564 for a bad path, 554 if
        /// either value is empty, 553 if the folder already exists and 552 if creation throws.
        /// </summary>
        private void NewFolder(HttpRequest request, HttpResponse response)
        {
            ResponseCode resCode = new ResponseCode();
            string path = HttpUtility.UrlDecode(request["path"]);
            string name = HttpUtility.UrlDecode(request["name"]);
            if (!AuthenticationSecurityPath(path,false))
            {
                resCode.ErrorCode = "564";
                resCode.ErrorMsg = Translate("path is not valid");
                resCode.Data = name;
                this.ResponseWrite(resCode);
            }
            else if (!string.IsNullOrEmpty(path) && !string.IsNullOrEmpty(name))
            {
                // The name is filtered only after the emptiness check; e.g. "my docs!" becomes
                // "mydocs". A name made only of filtered characters turns empty, and Path.Combine
                // then yields path itself, which exists and so gets 553.
                name = FilterBadNameCharacter(name);
                string[] strTemp = { path, name };
                path = Path.Combine(strTemp);
                string serverPath = HttpContext.Current.Server.MapPath(path);
                // Only a folder that doesn't exist yet is created; Directory.CreateDirectory also
                // makes any missing parents along the way.
                if (!Directory.Exists(serverPath))
                {
                    try
                    {
                        Directory.CreateDirectory(serverPath);
                        resCode.ErrorCode = "0";
                        resCode.ErrorMsg = Translate("success");
                        resCode.Data = name;
                        this.ResponseWrite(resCode);
                    }
                    catch (Exception ex)
                    {
                        nlog.Error(ex);
                        resCode.ErrorCode = "552";
                        resCode.ErrorMsg = Translate("create folder throw exception");
                        resCode.Data = name;
                        this.ResponseWrite(resCode);
                    }
                }
                else
                {
                    resCode.ErrorCode = "553";
                    resCode.ErrorMsg = Translate("the folder exist");
                    resCode.Data = name;
                    this.ResponseWrite(resCode);
                }
            }
            else 
            {
                resCode.ErrorCode = "554";
                resCode.ErrorMsg = Translate("the folder or path cannot be empty");
                resCode.Data = name;
                this.ResponseWrite(resCode);
            }
        }

        /// <summary>
        /// Renames the folder given by folder to name within the same parent, then rewrites the
        /// stored paths of the records under it. The root itself can't be renamed, because
        /// checkIfRoot is true.
        /// </summary>
        private void ModifyFolder(HttpRequest request, HttpResponse response)
        {
            string path = HttpUtility.UrlDecode(request["folder"]);
            string name = HttpUtility.UrlDecode(request["name"]);
            // Filtering happens before the checks, so a name made only of filtered characters is
            // answered with 554.
            name = FilterBadNameCharacter(name);
            ResponseCode resCode = new ResponseCode();
            if (!AuthenticationSecurityPath(path,true))
            {
                resCode.ErrorCode = "564";
                resCode.ErrorMsg = Translate("path is not valid");
                resCode.Data = name;
                this.ResponseWrite(resCode);
                return;
            }
            if (string.IsNullOrEmpty(path) || string.IsNullOrEmpty(name))
            {
                resCode.ErrorCode = "554";
                resCode.ErrorMsg = Translate("the folder name cannot be empty");
                resCode.Data = name;
                this.ResponseWrite(resCode);
                return;
            }
            string serverPath = HttpContext.Current.Server.MapPath(path);
            if (Directory.Exists(serverPath))
            {
                // The parent is cut at the last backslash of the physical path, so this relies on
                // Windows separators from MapPath; e.g. C:\site\opt\resources\a gives
                // C:\site\opt\resources.
                int index = serverPath.LastIndexOf("\\");
                string basePath = serverPath.Substring(0, index);

                try
                {
                    string newPath = Path.Combine(basePath, name);
                    // An existing target answers 565, and its message is not passed through
                    // Translate as the others are.
                    if (Directory.Exists(newPath))
                    {
                        resCode.ErrorCode = "565";
                        resCode.ErrorMsg = "the name already exists";
                        resCode.Data = name;
                        this.ResponseWrite(resCode);
                        return;
                    }
                    Directory.Move(serverPath, newPath);

                    // 修改数据库中，已经被转换的文件
                    
                    string[] patySections = path.Split('/');
                    List<ResourceModel> res = ResourceService.FindByFolderName(path);
                    foreach (ResourceModel re in res)
                    {
                        string[] patySecs = re.Path.Split('/');
                        // Records shallower than the folder can't lie inside it, and indexing them
                        // at the folder's depth would run past their end.
                        if (patySecs.Length < patySections.Length)
                        {
                            continue;
                        }

                        if (patySections[patySections.Length - 1].ToLower().Equals(patySecs[patySections.Length - 1].ToLower()))
                        {
                            patySecs[patySections.Length - 1] = name.ToLower();
                        }
                        re.Path = string.Join("/", patySecs);
                    }
                    // This runs after Directory.Move, so a database failure here answers 556 with
                    // the folder already renamed on disk.
                    ResourceService.Update(res);
                    
                    resCode.ErrorCode = "0";
                    resCode.ErrorMsg = "success";                    
                    resCode.Data = name;
                    this.ResponseWrite(resCode);
                }
                catch (Exception ex)
                {
                    nlog.Error(ex);
                    resCode.ErrorCode = "556";
                    resCode.ErrorMsg = Translate("folder rename error");
                    resCode.Data = name;
                    this.ResponseWrite(resCode);
                    return;
                }
            }
            else
            {
                resCode.ErrorCode = "550";
                resCode.ErrorMsg = Translate("the folder not exist");
                resCode.Data = name;
                this.ResponseWrite(resCode);
            }
        }

        /// <summary>
        /// Deletes a non-root folder with all its contents, then the database records that lie
        /// under it. Codes: 564 for a bad or root path, 559 for an empty path, 550 for a missing
        /// folder and 558 for any exception.
        /// </summary>
        private void DeleteFolder(HttpRequest request, HttpResponse response)
        {
            string path = HttpUtility.UrlDecode(request["folder"]);
            ResponseCode resCode = new ResponseCode();
            if (!AuthenticationSecurityPath(path,true)) 
            {
                resCode.ErrorCode = "564";
                resCode.ErrorMsg = Translate("path is not valid");
                this.ResponseWrite(resCode);
            }
            else if (!string.IsNullOrEmpty(path))
            {
                string serverPath = HttpContext.Current.Server.MapPath(path);

                if (Directory.Exists(serverPath))
                {
                    try
                    {
                        // The recursive delete runs before the records are looked up, so records
                        // are removed only after the disk delete has succeeded.
                        Directory.Delete(serverPath, true);

                        // 删除数据库中，已经被转换的文件
                        List<ResourceModel> res = ResourceService.FindByFolderName(path);
                        List<long> ids = new List<long>();
                        foreach (ResourceModel re in res)
                        {
                            // This uses the same positional match as ModifyFolder: a record is
                            // taken when its segment at the folder's depth equals the folder's
                            // last segment, ignoring case. E.g. folder /opt/resources/a takes
                            // /opt/resources/A/b.pdf but not /opt/resources/ab.pdf.
                            string[] patySections = path.Split('/');
                            string[] patySecs = re.Path.Split('/');
                            if (patySecs.Length < patySections.Length)
                            {
                                continue;
                            }

                            if (patySections[patySections.Length - 1].ToLower().Equals(patySecs[patySections.Length - 1].ToLower()))
                            {
                                ids.Add(re.Id);
                            }
                        }
                        ResourceService.Delete(ids);

                        resCode.ErrorCode = "0";
                        resCode.ErrorMsg = "success";
                        this.ResponseWrite(resCode);
                    }
                    catch (Exception ex)
                    {
                        nlog.Error(ex);
                        resCode.ErrorCode = "558";
                        resCode.ErrorMsg = Translate("folder deletion failed");
                        this.ResponseWrite(resCode);
                    }
                }
                else
                {
                    resCode.ErrorCode = "550";
                    resCode.ErrorMsg = Translate("the folder not exist");
                    this.ResponseWrite(resCode);
                }
            }
            else
            {
                resCode.ErrorCode = "559";
                resCode.ErrorMsg = Translate("the path cannot be empty");
                this.ResponseWrite(resCode);
            }
        }

        /// <summary>
        /// Saves every posted file into the folder path and answers each file with its own
        /// ResponseCode, so several files give several responses and no file gives none. Files go
        /// by extension: videos go to a temporary name and are handed to the media server to
        /// convert into attPath; documents are saved and converted into a .convert folder; pictures
        /// are normalised and marked ready; other non-script files are saved as they are; script or
        /// executable types are refused with 560.
        /// </summary>
        private void UploadFile(HttpRequest request, HttpResponse response)
        {
           string path = HttpUtility.UrlDecode(request["path"]);
            ResponseCode resCode = new ResponseCode();
            if (!AuthenticationSecurityPath(path,true)) 
            {
                resCode.ErrorCode = "564";
                resCode.ErrorMsg = Translate("path is not valid");
                resCode.Data = "";
                this.ResponseWrite(resCode);
            }
            else if (string.IsNullOrEmpty(path))
            {
                resCode.ErrorCode = "559";
                resCode.ErrorMsg = Translate("the path cannot be empty");
                resCode.Data = "";
                this.ResponseWrite(resCode);
            }
            else
            {
                ResourceService ResourceService = ServiceManager.GetByType(typeof(ResourceService)) as ResourceService;
                HttpFileCollection fileCollection = request.Files;
                string uname = "";
                for (int index = 0; index < fileCollection.Count; index++)
                {
                    //获取提交的文件
                    HttpPostedFile file = fileCollection[index];

                    //获取文件名
                    string fileName = Path.GetFileName(HttpUtility.UrlDecode(file.FileName));
                    fileName = FilterBadNameCharacter(fileName);
                    // The record's Path is the virtual path, e.g. /opt/resources/a/myfile1.jpg;
                    // SaveResource and the later Find calls match records by it.
                    string relativeFilePath = path + "/" + fileName;
                    ResourceModel resModel = this.NewResourceModel(relativeFilePath, 0,"", uname, 0);
                    string serverReourcePath = "/opt/resources";
                    string dir = HttpContext.Current.Server.MapPath(path);
                    string serRoot = HttpContext.Current.Server.MapPath(serverReourcePath);
                    // This is a second guard against the resources root: the physical folder is
                    // compared with the root's, and a match is answered with 563.
                    if (dir != serRoot)
                    {

                        //文件保存目录路径
                        if (Directory.Exists(dir))
                        {
                            string attPath = Path.Combine(dir, fileName);
                            // An existing file of the same name is never overwritten; it is
                            // answered with 561.
                            if (!File.Exists(attPath))
                            {
                                try
                                {
                                    //保存文件到磁盘上
                                    string finalFileName;
                                    // A video is written under /opt/temp with a fresh GUID name
                                    // plus the original extension, and MakeConvertTask gets that
                                    // temp file as its source and attPath as its target. The
                                    // record is saved before the task is made, with State left at
                                    // 0.
                                    if (IsVideoFile(attPath))//视频文件
                                    {
                                        finalFileName = request.MapPath("/opt/temp/" + Guid.NewGuid().ToString("d") + Path.GetExtension(fileName));
                                        file.SaveAs(finalFileName);

                                        // 更新待上传记录
                                        resModel.Size = this.GetFileLength(finalFileName);
                                        resModel.Category = "video";
                                        this.SaveResource(resModel);

                                        // 调用媒体处理服务器处理
                                        if (MediaServerTool.MakeConvertTask(finalFileName, attPath))
                                        {
                                            resCode.ErrorCode = "0";
                                            resCode.ErrorMsg = "success";
                                            resCode.Data = fileName;
                                            this.ResponseWrite(resCode);
                                        }
                                        else
                                        {
                                            resCode.ErrorCode = "560";
                                            resCode.ErrorMsg = Translate("the system is abnormal");
                                            resCode.Data = fileName;
                                            this.ResponseWrite(resCode);
                                        }
                                    }
                                    else if (IsDocumentFile(attPath))//文档文件
                                    {
                                        file.SaveAs(attPath);

                                        // 更新待上传记录
                                        resModel.Size = this.GetFileLength(attPath);
                                        resModel.Category = "document";
                                        this.SaveResource(resModel);

                                        // The converted output goes into a folder named after the
                                        // file plus .convert, e.g. a.pdf.convert\. GetResource
                                        // hides such folders, and ModifyFile and DeleteFile move
                                        // or delete them together with the file.
                                        string tempPath = attPath + ".convert\\";
                                        if (MediaServerTool.ConvertDocument(attPath, tempPath))
                                        {
                                            resCode.ErrorCode = "0";
                                            resCode.ErrorMsg = "success";
                                            resCode.Data = fileName;
                                            this.ResponseWrite(resCode);
                                        }
                                        else
                                        {
                                            resCode.ErrorCode = "560";
                                            resCode.ErrorMsg = Translate("the system is abnormal");
                                            resCode.Data = fileName;
                                            this.ResponseWrite(resCode);
                                        }
                                    }
                                    else if (IsPictureFile(attPath))//图片文件
                                    {
                                        file.SaveAs(attPath);

                                        // 更新待上传记录
                                        resModel.Size = this.GetFileLength(attPath);
                                        resModel.Category = "picture";
                                        // A CMYK image is re-saved as JPEG before any size change,
                                        // so the size step reads the converted file.
                                        this.ConvertCMYK(attPath);
                                        // A path starting with /opt/ledresources gets the limit of
                                        // 1048576 bytes; any other path gets the 1920-pixel limit.
                                        if (path.StartsWith("/opt/ledresources"))
                                        {
                                            this.FormatImageSize(attPath, 1048576);
                                        }
                                        else
                                        {
                                            this.FormatImageSize(attPath);
                                        }

                                        // State 1 marks pictures and plain files as ready at once,
                                        // while videos and documents keep the 0 set by
                                        // NewResourceModel. Size was measured before resizing, so
                                        // the record keeps the uploaded length.
                                        resModel.State = 1;
                                        this.SaveResource(resModel);

                                        resCode.ErrorCode = "0";
                                        resCode.ErrorMsg = "success";
                                        resCode.Data = fileName;
                                        this.ResponseWrite(resCode);
                                    }
                                    else if (!IsServerScriptFile(attPath))  //其它文件
                                    {
                                        file.SaveAs(attPath);

                                        // 更新待上传记录
                                        resModel.Size = this.GetFileLength(attPath);
                                        resModel.State = 1;
                                        this.SaveResource(resModel);

                                        resCode.ErrorCode = "0";
                                        resCode.ErrorMsg = "success";
                                        resCode.Data = fileName;
                                        this.ResponseWrite(resCode);
                                    }
                                    else
                                    {
                                        resCode.ErrorCode = "560";
                                        resCode.ErrorMsg = Translate("the file type is not allowed");
                                        resCode.Data = fileName;
                                        this.ResponseWrite(resCode);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    nlog.Error(ex);
                                    resCode.ErrorCode = "560";
                                    resCode.ErrorMsg = Translate("the system is abnormal");
                                    resCode.Data = fileName;
                                    this.ResponseWrite(resCode);
                                }
                            }
                            else
                            {
                                resCode.ErrorCode = "561";
                                resCode.ErrorMsg = Translate("the file exist");
                                resCode.Data = fileName;
                                this.ResponseWrite(resCode);
                            }
                        }
                        else
                        {
                            resCode.ErrorCode = "550";
                            resCode.ErrorMsg = Translate("the folder not exist");
                            resCode.Data = fileName;
                            this.ResponseWrite(resCode);
                        }
                    }
                    else {
                        resCode.ErrorCode = "563";
                        resCode.ErrorMsg = Translate("stored in the root directory is prohibited ");
                        resCode.Data = fileName;
                        this.ResponseWrite(resCode);
                    }
                }
            }

        }

        /// <summary>
        /// Renames a file within its folder and keeps its extension; name is the new base name,
        /// e.g. fileName /opt/resources/a/x.mp4 with name y gives y.mp4. The .hash file and the
        /// converted side files follow, and the record's Name and Path are updated.
        /// </summary>
        private void ModifyFile(HttpRequest request, HttpResponse response)
        {
            string oldFile = HttpUtility.UrlDecode(request["fileName"]);
            string name = HttpUtility.UrlDecode(request["name"]);
            name = FilterBadNameCharacter(name);

            ResponseCode resCode = new ResponseCode();
            // The folder check runs on the file's directory, with GetDirectoryName's backslashes
            // turned back into slashes; e.g. /opt/resources/a/x.mp4 gives /opt/resources/a. A file
            // directly in the root therefore fails with 564.
            string path = Path.GetDirectoryName(oldFile);
            path = path.Replace("\\", "/");
            if (!AuthenticationSecurityPath(path,true))
            {
                resCode.ErrorCode = "564";
                resCode.ErrorMsg = Translate("path is not valid");
                resCode.Data = name;
                this.ResponseWrite(resCode);
                return;
            }            

            if (string.IsNullOrEmpty(oldFile) || string.IsNullOrEmpty(name))
            {
                resCode.ErrorCode = "566";
                resCode.ErrorMsg = Translate("the file name cannot be empty");
                resCode.Data = name;
                this.ResponseWrite(resCode);
                return;
            }

            string serverOldFile = HttpContext.Current.Server.MapPath(oldFile);
            // A missing source file answers 551 before anything is renamed.
            if (File.Exists(serverOldFile))
            {
                // The parent is cut at the last backslash of the physical path, as in
                // ModifyFolder.
                int index = serverOldFile.LastIndexOf("\\");
                string basePath = serverOldFile.Substring(0, index);

                try
                {
                    // 文件改名
                    string newFile = Path.Combine(basePath, name + Path.GetExtension(serverOldFile));
                    if (File.Exists(newFile))
                    {
                        resCode.ErrorCode = "565";
                        resCode.ErrorMsg = "the name already exists";
                        resCode.Data = name;
                        this.ResponseWrite(resCode);
                        return;
                    }
                    File.Move(serverOldFile, newFile);
                    // The .hash companion sits beside the file, named after the file plus .hash,
                    // and is renamed with it.
                    if (File.Exists(serverOldFile + ".hash"))
                    {
                        try
                        {
                            File.Move(serverOldFile + ".hash", newFile + ".hash");
                        }
                        catch 
                        {
                            resCode.ErrorCode = "600";
                            resCode.ErrorMsg = Translate("the system is abnormal");
                            resCode.Data = name;
                            this.ResponseWrite(resCode);
                            
                        }
                    }

                    // 相关转换文件改名
                    if (this.IsVideoFile(serverOldFile))//视频文件
                    {
                        // A video's previews are named by appending a suffix to the full file
                        // name, e.g. x.mp4.preview.jpg, so they become y.mp4.preview.jpg.
                        string[] tempAry = new string[]{ ".preview.flv", ".preview.jpg"};
                        foreach (string temp in tempAry)
                        {
                            string srcFile = serverOldFile + temp;
                            if (File.Exists(srcFile))
                            {
                                try
                                {
                                    File.Move(srcFile, newFile + temp);
                                }
                                catch 
                                {
                                    resCode.ErrorCode = "600";
                                    resCode.ErrorMsg = Translate("the system is abnormal");
                                    resCode.Data = name;
                                    this.ResponseWrite(resCode);
                                }
                            }
                        }
                    }
                    else if (this.IsDocumentFile(serverOldFile))//文档文件
                    {
                        string srcFile = serverOldFile + ".convert";
                        if (Directory.Exists(srcFile))
                        {
                            try
                            {
                                Directory.Move(srcFile, newFile + ".convert");
                            }
                            catch
                            {
                                resCode.ErrorCode = "600";
                                resCode.ErrorMsg = Translate("the system is abnormal");
                                resCode.Data = name;
                                this.ResponseWrite(resCode);
                            }
                        }
                    }
                    // 修改数据库中记录
                    ResourceModel res = ResourceService.Find(oldFile);
                    // The record is found by the old virtual path as sent. Name takes name without
                    // its extension, and Path is rebuilt from the folder, name and the old
                    // extension. E.g. name v1.2 on /opt/resources/a/x.mp4 gives Name v1 and Path
                    // /opt/resources/a/v1.2.mp4, which matches the file on disk.
                    if (res != null)
                    {
                        res.Name = Path.GetFileNameWithoutExtension(name);
                        res.Path = Path.Combine(path, name).Replace("\\", "/") + Path.GetExtension(oldFile);
                        ResourceService.Update(res);
                    }
                    resCode.ErrorCode = "0";
                    resCode.ErrorMsg = "success";
                    resCode.Data = name;
                    this.ResponseWrite(resCode);

                }
                catch (Exception ex)
                {
                    nlog.Error(ex);
                    resCode.ErrorCode = "600";
                    resCode.ErrorMsg = Translate("the system is abnormal");
                    resCode.Data = name;
                    this.ResponseWrite(resCode);
                }
            }
            else
            {
                resCode.ErrorCode = "551";
                resCode.ErrorMsg = Translate("the file not exist");
                resCode.Data = name;
                this.ResponseWrite(resCode);
            }
        }

        /// <summary>
        /// Deletes one file together with its record, its .hash file and its converted side files.
        /// The folder part is checked as in ModifyFile, so files directly in the root are refused
        /// with 564.
        /// </summary>
        private void DeleteFile(HttpRequest request, HttpResponse response)
        {
            string path = HttpUtility.UrlDecode(request["fileName"]);

            ResponseCode resCode = new ResponseCode();
            string dir = Path.GetDirectoryName(path);
            dir = dir.Replace("\\", "/");
            if (!AuthenticationSecurityPath(dir,true))
            {
                resCode.ErrorCode = "564";
                resCode.ErrorMsg = Translate("path is not valid");
                this.ResponseWrite(resCode);
            }
            else if (!string.IsNullOrEmpty(path))
            {
                string serverPath = HttpContext.Current.Server.MapPath(path);
                // Only an existing file goes further; a missing one answers 551 and touches
                // neither the disk nor the database.
                if (File.Exists(serverPath))
                {
                    try
                    {
                       // The record goes first, keyed by the virtual path as received, and the
                       // disk deletes follow.
                       ResourceService.Delete(path);

                        File.Delete(serverPath);
                        if (File.Exists(serverPath + ".hash")) 
                        {
                            File.Delete(serverPath + ".hash");
                        }

                        // 相关转换文件删除
                        if (this.IsVideoFile(serverPath))//视频文件
                        {
                            // Preview names are the full file name plus a suffix, the same names
                            // ModifyFile renames.
                            string[] tempAry = new string[] {serverPath + ".preview.jpg",serverPath + ".preview.flv"};
                            foreach (string temppa in tempAry)
                            {
                                if (File.Exists(temppa))
                                {
                                    try
                                    {
                                        File.Delete(temppa);
                                    }
                                    catch 
                                    {
                                        resCode.ErrorCode = "600";
                                        resCode.ErrorMsg = Translate("the system is abnormal");
                                        this.ResponseWrite(resCode);
                                        return;
                                    }
                                }
                            }
                        }
                        else if (this.IsDocumentFile(serverPath))//文档文件
                        {
                            string srcFile = serverPath + ".convert";
                            if (Directory.Exists(srcFile))
                            {
                                try
                                {
                                    Directory.Delete(srcFile, true);
                                }
                                catch 
                                {
                                    resCode.ErrorCode = "600";
                                    resCode.ErrorMsg = Translate("the system is abnormal");
                                    this.ResponseWrite(resCode);
                                    return;
                                }
                            }
                        }
                        resCode.ErrorCode = "0";
                        resCode.ErrorMsg = "success";
                        this.ResponseWrite(resCode);
                    }
                    catch (Exception ex)
                    {
                        nlog.Error(ex);
                        resCode.ErrorCode = "600";
                        resCode.ErrorMsg = Translate("the system is abnormal");
                        this.ResponseWrite(resCode);
                    }
                }
                else
                {
                    resCode.ErrorCode = "551";
                    resCode.ErrorMsg = Translate("the file not exist");
                    this.ResponseWrite(resCode);
                }
            }
            else
            {
                resCode.ErrorCode = "559";
                resCode.ErrorMsg = Translate("the path cannot be empty");
                this.ResponseWrite(resCode);
            }
        }

        /// <summary>
        /// Removes every run of the listed punctuation, slashes, backslashes and spaces, while
        /// dots, hyphens, underscores and letters in any script stay. Null or empty input gives an
        /// empty string. E.g. "a/b c.txt" becomes "abc.txt".
        /// </summary>
        private string FilterBadNameCharacter(string value)
        {
            if (string.IsNullOrEmpty(value)) return string.Empty;
            return Regex.Replace(value, @"[`!@#$%^&*\(\)+=:;""'|\\<,>?/\[\]\{\} ]+", String.Empty);

        }

        /// <summary>
        /// Matches the extension at the very end of the name, ignoring case; e.g. CLIP.MP4 matches,
        /// but clip.mp4.txt does not.
        /// </summary>
        private bool IsVideoFile(string fileName)
        {
            Regex fileMatch = new Regex(@"\.(mp4|3gp|rmvb|rm|avi|wmv|mkv|mpg|flv|mov|vob|f4v|mepg)$", RegexOptions.IgnoreCase);
            return fileMatch.IsMatch(fileName);
        }

        private bool IsDocumentFile(string fileName)
        {
            Regex fileMatch = new Regex(@"\.(doc|docx|xls|xlsx|ppt|pptx|pdf)$", RegexOptions.IgnoreCase);
            return fileMatch.IsMatch(fileName);
        }

        private bool IsPictureFile(string fileName)
        {
            Regex fileMatch = new Regex(@"\.(jpg|png|bmp|gif|ico|jpeg)$", RegexOptions.IgnoreCase);
            return fileMatch.IsMatch(fileName);
        }

        /// <summary>
        /// Unlike the other checks, this one also matches when dots or whitespace trail the
        /// extension, so "a.aspx." and "a.aspx " count as scripts. php followed by one digit, such
        /// as php5, matches too.
        /// </summary>
        private bool IsServerScriptFile(string fileName)
        {
            Regex fileMatch = new Regex(@"\.(aspx?|ashx|asmx|asax|ascx|asa|axd|cer|cdx|config|cshtml|vbhtml|svc|rem|soap|master|cs|vb|php\d?|phtml|jsp|exe|dll|bat|cmd|shtml?|stm|htaccess)[.\s]*$", RegexOptions.IgnoreCase);
            return fileMatch.IsMatch(fileName);
        }

        /// <summary>
        /// Fills resTr depth-first: subfolders come first, each one recursed into, and then files,
        /// so within a node folders precede files. Folders ending in .convert and files ending in
        /// .hash, .preview.flv or .preview.jpg are left out, which hides the side files that upload
        /// and rename create.
        /// </summary>
        private void GetResource(string strBaseDir, ResourceTreeModel resTr, string rootPath)
        {
            //获取当前目录中的文件夹
            string[] dirs = Directory.GetDirectories(strBaseDir, "*", SearchOption.TopDirectoryOnly);
            // The .convert check is case-sensitive, unlike the lowercased suffix checks on files
            // below.
            dirs = dirs.Where(d => !d.EndsWith(".convert")).ToArray();
            foreach (string strDirName in dirs)
            {
                ResourceTreeModel folderTr = new ResourceTreeModel();
                // Name becomes a site-relative path: the physical site root is swapped for a slash
                // and backslashes for slashes. E.g. C:\site\opt\resources\a gives /opt/resources/a
                // when rootPath is C:\site\.
                folderTr.Name = strDirName.Replace(rootPath, "/").Replace("\\", "/");
                folderTr.IsFile = false;
                resTr.Children.Add(folderTr);
                GetResource(strDirName, folderTr, rootPath);
            }
            //获取所有文件
            string[] files = Directory.GetFiles(strBaseDir, "*", SearchOption.TopDirectoryOnly);
            foreach (string file in files)
            {
                // The suffix checks lowercase the name first, so X.HASH is hidden as well.
                if (file.ToLower().EndsWith(".hash") || file.ToLower().EndsWith(".preview.flv") || file.ToLower().EndsWith(".preview.jpg")) 
                {
                    continue;
                }
                ResourceTreeModel fileTr = new ResourceTreeModel();
                fileTr.Name = file.Replace(rootPath, "/").Replace("\\", "/");
                fileTr.IsFile = true;
                resTr.Children.Add(fileTr);
            }
        }

        /// <summary>
        /// Returns true only for a non-empty path that starts with /opt/resources and holds none of
        /// : . * ? &lt; &gt; " |. With checkIfRoot, the root itself, written with or without one
        /// trailing slash, is refused too. E.g. /opt/resources/a passes either way, /opt/resources
        /// passes only without checkIfRoot, and /opt/resources/a/x.mp4 never passes because it has
        /// a dot. That is why ModifyFile and DeleteFile check the file's folder instead.
        /// </summary>
        private bool AuthenticationSecurityPath(string path, bool checkIfRoot)
        {
            bool result = false;
            if (!string.IsNullOrEmpty(path)) 
            {
                Regex invalidPathReg = new Regex(@"[:.*?<>""|]+", RegexOptions.IgnoreCase);
                bool invalidCharacle = invalidPathReg.IsMatch(path);
                if (path.StartsWith("/opt/resources") && !invalidCharacle) 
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
        /// The bytes are copied into a MemoryStream and the file stream is closed, so the image
        /// doesn't hold the file when it is saved back over the same path. A CMYK or YCCK image is
        /// redrawn onto a new bitmap of the same size and written over the file as JPEG, whatever
        /// its original format; other images are left untouched.
        /// </summary>
        private void ConvertCMYK(string fileName)
        {
            System.Drawing.Image image = null;
            using (System.IO.FileStream fs = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read))
            {
                System.IO.MemoryStream ms = new System.IO.MemoryStream();
                byte[] buffer = new byte[1024];
                int read = 0;
                while ((read = fs.Read(buffer, 0, 1024)) != 0)
                {
                    ms.Write(buffer, 0, read);
                }
                ms.Position = 0;
                image = System.Drawing.Image.FromStream(ms);
            }
            if (image == null) return;
            if (this.IsCMYK(image))
            {
                Bitmap newBitmap = new Bitmap(image.Width, image.Height);
                Graphics newGraphics = Graphics.FromImage(newBitmap);
                newGraphics.DrawImage(image, new Rectangle(0, 0, newBitmap.Width, newBitmap.Height), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel);
                newBitmap.Save(fileName, System.Drawing.Imaging.ImageFormat.Jpeg);
            }
        }

        /// <summary>
        /// Treats an image as CMYK when its flags report the CMYK or YCCK colour space, or when its
        /// PixelFormat equals the raw value 8207.
        /// </summary>
        private bool IsCMYK(System.Drawing.Image image)
        {
            System.Drawing.Imaging.ImageFlags flag = (System.Drawing.Imaging.ImageFlags)image.Flags;
            if (flag.HasFlag(System.Drawing.Imaging.ImageFlags.ColorSpaceCmyk) || flag.HasFlag(System.Drawing.Imaging.ImageFlags.ColorSpaceYcck))
            {
                return true;
            }
            if (image.PixelFormat == (System.Drawing.Imaging.PixelFormat)8207)
            {
                return true;
            }
            return false;
        }

        #region 指定图片大小缩放图片
        /// <summary>
        /// Shrinks an image whose file is larger than size bytes and re-saves it as JPEG; smaller
        /// files are left as they are. Both sides are divided by the square root of the byte ratio,
        /// so the pixel count falls by that ratio. E.g. a 4194304-byte 4000×3000 file with size
        /// 1048576 gives ratio 4, factor 2 and a 2000×1500 result.
        /// </summary>
        private void FormatImageSize(string fileName, int size)
        {
            System.Drawing.Image image = null;
            // The comparison uses the file length in bytes, not the pixel size.
            System.IO.FileInfo fi=new System.IO.FileInfo(fileName);
            long fileLen = fi.Length;
            if (fileLen > size)
            {
                using (System.IO.FileStream fs = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    System.IO.MemoryStream ms = new System.IO.MemoryStream();
                    byte[] buffer = new byte[1024];
                    int read = 0;
                    while ((read = fs.Read(buffer, 0, 1024)) != 0)
                    {
                        ms.Write(buffer, 0, read);
                    }
                    ms.Position = 0;
                    image = System.Drawing.Image.FromStream(ms);
                }

                // multiple is the square root of the byte ratio, and the (int) casts truncate, so
                // each new side rounds down.
                double multiple = fileLen / (double)size;
                multiple = Math.Sqrt(multiple);
                using (Bitmap newBitmap = new Bitmap((int)(image.Width / multiple), (int)(image.Height / multiple)))
                {
                    using (Graphics newGraphics = Graphics.FromImage(newBitmap))
                    {
                        newGraphics.DrawImage(image, new Rectangle(0, 0, newBitmap.Width, newBitmap.Height), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel);
                        newGraphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
                        newBitmap.Save(fileName, System.Drawing.Imaging.ImageFormat.Jpeg);
                    }
                }
            }
        }

        #endregion

        #region 大于1920缩放图片
        /// <summary>
        /// When CompressPictureSize is on, an image whose longer side exceeds 1920 pixels is scaled
        /// to 1920 on that side, keeps its proportions, and is re-saved as JPEG; e.g. 3840×2160
        /// becomes 1920×1080. A square image is never resized, since both branches need one side
        /// strictly longer than the other.
        /// </summary>
        private void FormatImageSize(string fileName)
        {
            if (!WebConfiguration.CompressPictureSize) return;
            System.Drawing.Image image = null;
            using (System.IO.FileStream fs = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read))
            {
                System.IO.MemoryStream ms = new System.IO.MemoryStream();
                byte[] buffer = new byte[1024];
                int read = 0;
                while ((read = fs.Read(buffer, 0, 1024)) != 0)
                {
                    ms.Write(buffer, 0, read);
                }
                ms.Position = 0;
                image = System.Drawing.Image.FromStream(ms);
            }
            if (image == null) return;

            if (image.Width > image.Height && image.Width > 1920)
            {
                // Height scales by 1920/width in integer arithmetic and rounds down; e.g.
                // 4000×2250 gives 1920×1080.
                using (Bitmap newBitmap = new Bitmap(1920, image.Height * 1920 / image.Width))
                {
                    using (Graphics newGraphics = Graphics.FromImage(newBitmap))
                    {
                        newGraphics.DrawImage(image, new Rectangle(0, 0, newBitmap.Width, newBitmap.Height), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel);
                        newBitmap.Save(fileName, System.Drawing.Imaging.ImageFormat.Jpeg);
                    }
                }
 
            }
            else if (image.Height > image.Width && image.Height > 1920)
            {
                using (Bitmap newBitmap = new Bitmap(image.Width * 1920 / image.Height, 1920))
                {
                    using (Graphics newGraphics = Graphics.FromImage(newBitmap))
                    {
                        newGraphics.DrawImage(image, new Rectangle(0, 0, newBitmap.Width, newBitmap.Height), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel);
                        newBitmap.Save(fileName, System.Drawing.Imaging.ImageFormat.Jpeg);
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Builds an unsaved record with a new id, with name and extension taken from the virtual
        /// path, an empty Hash, the current local time and State 0. Callers fill in Size and
        /// Category after saving the file. E.g. /opt/resources/a/x.MP4 gives Name x and Extension
        /// .MP4.
        /// </summary>
        private ResourceModel NewResourceModel(string file,long size,string category,string uname,decimal duration)
        {
            ResourceModel rModel = new ResourceModel();
            rModel.Id = IDHelper.NewID();
            rModel.Name = Path.GetFileNameWithoutExtension(file);
            rModel.Path = file;
            rModel.Size = size;
            rModel.Extension = Path.GetExtension(file);
            rModel.Category = category;
            rModel.Hash = "";
            rModel.ModifyTime = System.DateTime.Now;
            rModel.ModifyUser = uname;
            rModel.Duration = duration;
            rModel.State = 0;
            return rModel;
        }

        /// <summary>
        /// Returns the file's length, or 0 when the file can't be opened. The file is opened for
        /// write access with ReadWrite sharing, so a read-only or locked file also reads as 0.
        /// </summary>
        private long GetFileLength(string file)
        {
            long lenght = 0;
            try
            {
                using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
                {
                    lenght = fs.Length;
                }
            }
            catch { }
            return lenght;
        }

        /// <summary>
        /// Upserts by virtual path. A record already stored under model.Path keeps its id and is
        /// overwritten by model; otherwise model is inserted with the fresh id from
        /// NewResourceModel. A null model is ignored.
        /// </summary>
        private void SaveResource(ResourceModel model)
        {
            if (model == null) return;
            ResourceService ResourceService = ServiceManager.GetByType(typeof(ResourceService)) as ResourceService;
            ResourceModel temp = ResourceService.Find(model.Path);
            if (temp == null)
            {
                ResourceService.Insert(model);
            }
            else
            {
                model.Id = temp.Id;
                ResourceService.Update(model);
            }
        }
        /// <summary>
        /// Shared by all instances; the handlers log the errors they catch here.
        /// </summary>
        static Logger nlog = LogManager.GetCurrentClassLogger();
    }
}
