/*
 * Handles resource library requests. Process lower-cases the action parameter and dispatches to
 * listing, upload, delete, rename, copy, download and option handlers, most of them behind a
 * CheckPermission call. Resources are virtual paths mapped with MapPath, and per-user areas sit at
 * "/opt/resources/<user name>". A path is open to HasAccount or "resource_ViewOthers" users, to
 * the user's own folder, or to the folder of a sub-user of the session login. A file may carry
 * ".hash" and ".preview.*" sidecars and a ".convert" folder; these are hidden from listings and
 * deleted, renamed or copied with it. ResourceService records keyed by virtual path follow disk
 * changes, and successful changes add a "resourceLog" action log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Text.RegularExpressions;
using System.IO;
using System.Drawing;
using RendaDex.Media.Model;
using RendaDex.Media.Service;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Web.BehindCode.Utility;
using RendaDex.Media.Constant;
using System.Drawing.Imaging;
using RendaDex.Media.Serialization;
using RendaDex.Media.Model.File;
using Newtonsoft.Json.Linq;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    /// <summary>
    /// 获取和资源操作的基础类响应者
    /// </summary>
    public partial class ResourceNewResponder : BaseResponder, IResponder
    {
        #region 属性

        /// <summary>
        /// 获得响应者ID
        /// </summary>
        public string ID
        {
            get { return "ResourceNewResponder"; }
        }


        /// <summary>
        /// 获得资源Service
        /// </summary>
        private ResourceService ResourceService
        {
            // Each read asks ServiceManager again; the property keeps no instance of its own.
            get { return ServiceManager.GetByType(typeof(ResourceService)) as ResourceService; }
        }

        /// <summary>
        /// 获得节目操作service
        /// </summary>
        private ProgramService ProgramService
        {
            get { return ServiceManager.GetByType(typeof(ProgramService)) as ProgramService; }
        }

        /// <summary>
        /// 获得播放器更新任务Service
        /// </summary>
        private PlayerUpdateTaskService PlayerUpdateTaskService
        {
            get { return ServiceManager.GetByType(typeof(PlayerUpdateTaskService)) as PlayerUpdateTaskService; }
        }

        /// <summary>
        /// 获得回收站Service
        /// </summary>
        private RecycleBinService RecycleBinService
        {
            get { return ServiceManager.GetByType(typeof(RecycleBinService)) as RecycleBinService; }
        }

        #endregion

        /// <summary>
        /// 资源新建操作
        /// </summary>
        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            // The action is trimmed and lower-cased, so " ListDirectory " selects "listdirectory".
            // A missing action stays null and falls to default, writing nothing.
            string action = request.Params.Get("action");
            if (action != null)
                action = action.Trim().ToLower();

            switch (action)
            {
                case "listdirectory":
                    if (CheckPermission(CommonPermission, true))
                        ListDirectory(request, response);
                    break;
                case "delete":
                    if (CheckPermission(CommonPermission, true))
                        DeleteFile(request, response);
                    break;
                case "setoptions":
                    SetOptions(request, response);
                    break;
                case "getoptions":
                    GetOptions(request, response);
                    break;
                case "upload":
                    if (CheckPermission(CommonPermission, true))
                        Upload(request, response);
                    break;
                case "createdirectory":
                    // These actions pass when any one of the listed permissions is held
                    // (Logical.Or), instead of the CommonPermission set passed by the other cases.
                    if (CheckPermission(new string[] { "resource_ViewOthers", "program_CreateDirectory", "resource_CreateDirectory", "player_ViewProperty" }, Logical.Or))
                        CreateDirectory(request, response);
                    break;
                case "deletedirectory":
                    if (CheckPermission(new string[] { "resource_ViewOthers", "program_DeleteDirecory", "resource_DeleteDirectory", "\tplayer_ViewProperty" }, Logical.Or))
                        DeleteDirectory(request, response);
                    break;
                case "renamedirectory":
                    if (CheckPermission(new string[] { "program_RenameDirectory", "resource_ViewOthers", "resource_RenameDirectory", "player_ViewProperty" }, Logical.Or))
                        RenameDirectory(request, response);
                    break;
                case "renamefile":
                    if (CheckPermission(new string[] { "resource_ViewOthers", "program_RenameFile", "resource_RenameFile", "player ViewProperty" }, Logical.Or))
                        RenameFile(request, response);
                    break;
                case "getall":
                    if (CheckPermission(CommonPermission, true))
                        GetAll(request, response);
                    break;
                case "download":
                    if (CheckPermission(CommonPermission, true))
                        DownLoadSingleFile(request, response);
                    break;
                case "generatedownloadfile":
                    if (CheckPermission(CommonPermission, true))
                        GenerateDownloadFile(request, response);
                    break;
                case "picturesize":
                    if (CheckPermission(CommonPermission, true))
                        GetPictureSize(request, response);
                    break;
                case "copy":
                    if (CheckPermission(CommonPermission, true))
                        Past(request, response);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 删除文件
        /// </summary>
        /// <param name="request">请求对象</param>
        /// <param name="response">响应对象</param>
        private void DeleteFile(HttpRequest request, HttpResponse response)
        {
            // data is a JSON array of virtual paths. A path with a resource record is only queued
            // for the recycle bin, and its file stays on disk. A path without one is deleted from
            // disk along with its .convert folder and sidecars. result.First reflects the last
            // disk deletion attempted, then is replaced by the recycle bin result when anything
            // was queued.
            string data = request.Params.Get("data");
            List<string> fileNames = JsonHelper.DeserializeObject<List<string>>(data);
            ResponseModel result = new ResponseModel();
            UserModel user = HttpContext.Current.Session["USER"] as UserModel;
            List<RecycleBinModel> recycled = new List<RecycleBinModel>();
            ResourceModel resource;
            string path;
            foreach (string fileName in fileNames)
            {
                resource = ResourceService.Find(fileName);
                // 资源删除只写入回收站（在回收站彻底删除）；没有资源记录的文件直接删除
                if (resource != null)
                {
                    // ObjIdNumber carries the resource id and ObjIdStr stays empty; the entry is
                    // stamped with the session user's id and the current time.
                    recycled.Add(new RecycleBinModel { RecycleType = resource.Category, ObjIdStr = string.Empty, ObjIdNumber = resource.Id, CreateTime = DateTime.Now, CreateUserId = user.Id });
                    continue;
                }
                // Only paths without a resource record reach here; the virtual path is mapped to
                // the physical file.
                path = HttpContext.Current.Server.MapPath(fileName);
                // The file is removed only if it exists and passes CheckSecurityPath; otherwise
                // result.First is left as it was.
                if (File.Exists(path) && SecurityTool.CheckSecurityPath(path))
                {
                    try
                    {
                        File.Delete(path);
                        string convertPath = path + ".convert";
                        if (Directory.Exists(convertPath))
                        {
                            try
                            {
                                Directory.Delete(convertPath, true);
                            }
                            catch { }
                        }
                        result.First = true;
                    }
                    catch (Exception ex)
                    {
                        result.First = false;
                        result.Second = ex.Message;
                    }
                }
                // These sidecars are removed whether or not the main file was, and any error
                // deleting them is ignored.
                string[] files = {
                                     path + ".hash",
                                     path + ".preview.jpg",
                                     path + ".preview.mp4",
                                     path+".preview.mp4.hash"
                                 };
                foreach (string file in files)
                {
                    if (File.Exists(file))
                    {
                        try
                        {
                            File.Delete(file);
                        }
                        catch
                        {
                        }
                    }
                }
            }
            // Queued records go to the recycle bin in one call, and its result replaces First.
            if (recycled.Count > 0)
                result.First = RecycleBinService.Add(recycled);
            // true.Equals is false when First is null or not a bool, so nothing is logged unless a
            // step succeeded. The log lists every requested path, e.g. Delete:"/a.jpg","/b.mp4"
            // with the translated verb.
            if (true.Equals(result.First))
            {
                ProgramService.AddActionLog(new ActionLogModel
                    {
                        Actions =  string.Format("{0}:\"{1}\"", Translate("Delete"), string.Join("\",\"", fileNames.ToArray())),
                        Ip = ClientTool.GetIpAddress(),
                        Time = DateTime.Now,
                        Type = "resourceLog",
                        Account = user.Account,
                        UserName = user.Name
                    });
            }
            ResponseWrite(result);
        }


        /// <summary>
        /// 获得资源选项
        /// </summary>
        /// <param name="request">请求对象</param>
        /// <param name="response">响应对象</param>
        private void GetOptions(HttpRequest request, HttpResponse response)
        {
            // First is set before the try, so only an exception while reading WebConfiguration
            // turns it false.
            ResponseModel result = new ResponseModel();
            result.First = true;
            try
            {
                result.Second = new { convertVideoToMp4 = WebConfiguration.ConvertVideoToMp4, compressPictureSize = WebConfiguration.CompressPictureSize };
            }
            catch
            {
                result.First = false;       
            }
            ResponseWrite(result);
        }


        /// <summary>
        /// 设置资源选项 (the options GetOptions reads: convertVideoToMp4, compressPictureSize)
        /// </summary>
        /// <param name="request">请求对象</param>
        /// <param name="response">响应对象</param>
        private void SetOptions(HttpRequest request, HttpResponse response)
        {
            ResponseModel result = new ResponseModel();
            bool value;
            // bool.TryParse accepts "true" or "false" in any case. A missing or other value leaves
            // that option as it was, and the reply echoes the current values either way.
            if (bool.TryParse(request.Params.Get("convertVideoToMp4"), out value))
                WebConfiguration.ConvertVideoToMp4 = value;
            if (bool.TryParse(request.Params.Get("compressPictureSize"), out value))
                WebConfiguration.CompressPictureSize = value;
            result.First = true;
            result.Second = new { convertVideoToMp4 = WebConfiguration.ConvertVideoToMp4, compressPictureSize = WebConfiguration.CompressPictureSize };
            ResponseWrite(result);
        }


        /// <summary>
        /// 列出目录
        /// </summary>
        /// <param name="request">请求对象</param>
        /// <param name="response">响应对象</param>
        private void ListDirectory(HttpRequest request, HttpResponse response)
        {
            // Lists one directory for a tree view. The mapped directory must pass
            // CheckSecurityPath first. A logged-in user is then allowed if they hold HasAccount or
            // "resource_ViewOthers", if they ask for the root (and are moved to their own folder),
            // if the directory is inside their own folder, or if it is inside a sub-user's folder.
            // Any other case, or no session user, replies First=false without children.
            ResponseModel result = new ResponseModel();
            string defaultURLPath = "/opt/resources";//查看根目录                             

            //获取当前登录用户的账号名//
            UserModel user = HttpContext.Current.Session["USER"] as UserModel;
            string myselfURLPath = string.Empty;//查看自己操作的目录
            result.First = false;//设置返回值为假
            string allowTypes = request.Params.Get("allowtypes");
            string directoryName = request.Params.Get("directory");
            if (!SecurityTool.CheckSecurityPath(HttpContext.Current.Server.MapPath(directoryName)))
            {
                ResponseWrite(result);
                return;
            }

            if (user != null)
            {
                // For example, user name "u1" gives "/opt/resources/u1", the folder that a
                // restricted user owns.
                myselfURLPath =defaultURLPath + "/" + user.Name;           
                //判断用户是否为总管理员account==admin:返回全部目录//
                if (SystemUserConfiguration.HasAccount(user.Account)|| IfViewAllResourcePower(user))
                {
                    result.First = true;
                }
                //如果是自己根据自己名字所创建的目录则普通用户可以访问//
                else if (directoryName == defaultURLPath)
                {
                    result.First = true;
                    // A restricted user asking for the root is answered with the contents of their
                    // own folder instead.
                    directoryName = myselfURLPath;
                }
                else if (IsInDirectory(directoryName, myselfURLPath))
                {
                    result.First = true;
                }
                else
                {
                    try
                    {
                        // Segment 3 is the user folder: "/opt/resources/u2/pics" splits into "",
                        // "opt", "resources", "u2", "pics". Fewer segments throw
                        // IndexOutOfRangeException, which the empty catch absorbs, leaving First
                        // false.
                        string[] mySplit=directoryName.Split('/');
                        string userSubName=mySplit[3];
                        // The segment must equal the name of a user managed by the session login,
                        // and the path must then still lie inside that user's folder.
                        if (IfUserSubName(userSubName))                     
                        {
                            myselfURLPath = defaultURLPath +"/"+ userSubName;
                            if (IsInDirectory(directoryName, myselfURLPath))
                            {
                                result.First = true;
                            }
                        }
                        else
                        {
                            result.First = false;
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                }

                if (result.First.Equals(true))
                {
                    // The chosen user folder is created on first use, so a new account's area
                    // exists before anything is listed.
                    string mypath = request.MapPath(myselfURLPath);
                    if (!Directory.Exists(mypath))
                        Directory.CreateDirectory(mypath);

                    // Only the text "true", in any case, lists files; any other value lists
                    // folders only.
                    bool listFile = request.Params.Get("listFile").ToLower() == "true";
                    // Entries whose resourceID appears in the directory's recycle-bin list are
                    // removed, so recycled files stay hidden although they are still on disk.
                    List<string> recycledIds = ResourceService.GetRecycleBinFiles(directoryName, true);
                    result.Second = GetChildren(directoryName, listFile, allowTypes).Where(i => !recycledIds.Contains(i.resourceID)).ToList();
                }
            }
            ResponseWrite(result);
        }


        /// <summary>
        /// 获得只顶级目录项
        /// </summary>
        /// <param name="directory">目录名</param>
        /// <returns>目录子实体</returns>
        private List<ExtTreeNodeModel> GetChildrenJustRoot(string directory)
        {
            string rootPath = HttpContext.Current.Server.MapPath("/");
            string dirPath = HttpContext.Current.Server.MapPath(directory);
            List<ExtTreeNodeModel> result = new List<ExtTreeNodeModel>();

            var subDirs = Directory.GetDirectories(dirPath, "*", SearchOption.TopDirectoryOnly);
            foreach (var subDir in subDirs)
            {
                string subDirName = Path.GetFileName(subDir);
                ExtTreeNodeModel treeItem = new ExtTreeNodeModel();
                treeItem.Leaf = false;
                treeItem.Text = subDirName;
                treeItem.Id = "/" + subDir.Substring(rootPath.Length).Replace(@"\", "/");
                result.Add(treeItem);
            }
            return result;
        }


        /// <summary>
        /// 获得目录的子目录
        /// </summary>
        /// <param name="directory">目录名</param>
        /// <returns></returns>
        private List<ExtTreeNodeModel> GetChildren(string directory)
        {
            // Produces the same nodes as GetChildrenJustRoot, because Directory.GetDirectories
            // without a search option also returns direct subfolders only.
            string rootPath = HttpContext.Current.Server.MapPath("/");
            string dirPath = HttpContext.Current.Server.MapPath(directory);
            List<ExtTreeNodeModel> result = new List<ExtTreeNodeModel>();


            var subDirs = Directory.GetDirectories(dirPath);
            foreach (var subDir in subDirs)
            {
                ExtTreeNodeModel treeItem = new ExtTreeNodeModel();
                treeItem.Leaf = false;
                treeItem.Text = Path.GetFileName(subDir);
                treeItem.Id = "/" + subDir.Substring(rootPath.Length).Replace(@"\", "/");
                result.Add(treeItem);
            }

            return result;
        }

        /// <summary>
        /// 获得目录下的所有子资源实体
        /// </summary>
        /// <param name="directory">目录名</param>
        /// <param name="listFile"></param>
        /// <returns>所有子资源实体</returns>
        private List<ExtTreeNodeModel> GetChildren(string directory, bool listFile, string allowTypes = "all")
        {
            // Builds the tree nodes for one directory: files first when listFile is true, then
            // subfolders, then, for a restricted user viewing their own folder, one extra node per
            // sub-user folder. A file is listed only when ResourceService has a record for its
            // virtual path with State 1. A record still at State 0, such as one for a video saved
            // by Upload, therefore keeps the file hidden. A missing directory is created and
            // listed as empty.
            bool filterType;
            bool isUpdateFolder=false;
            // Null, empty or "all" disables type filtering.
            if (string.IsNullOrEmpty(allowTypes) || allowTypes == "all")
                filterType = false;
            else
                filterType = true;

            // Files under the configured "update" folder get their player update task details
            // attached below.
            if (directory.StartsWith(SystemPathConfiguration.GetByName("update")))
            {
                isUpdateFolder = true;
            }
            // A value such as ".mp4,.jpg|.png" gives three entries. They are compared with the
            // lower-cased extension including its dot, so entries must be given as ".mp4", not
            // "mp4".
            string[] allowTypesArray = (allowTypes ?? "").Split(',', '|');

            string rootPath = HttpContext.Current.Server.MapPath("/");
            string dirPath = HttpContext.Current.Server.MapPath(directory);
            List<ExtTreeNodeModel> result = new List<ExtTreeNodeModel>();

            if (!Directory.Exists(dirPath))
            {
                Directory.CreateDirectory(dirPath);
            }

            if (listFile)
            {
                var subFiles = Directory.GetFiles(dirPath);
                foreach (var subFile in subFiles)
                {
                    // Sidecar files are never shown as entries of their own.
                    if (subFile.ToLower().EndsWith(".hash") || subFile.ToLower().EndsWith(".preview.flv")
                        || subFile.ToLower().EndsWith(".preview.jpg") || subFile.ToLower().EndsWith(".preview.mp4"))
                    {
                        continue;
                    }
                    try
                    {
                        // A missing .hash sidecar is built along the way; failures are ignored so
                        // one bad file does not stop the listing.
                        string hashFile = subFile + ".hash";
                        if (!File.Exists(hashFile))
                        {
                            ServerTool.GetOrBuildFileHash(subFile);
                        }

                    }
                    catch
                    {

                    }

                   
                    ExtTreeNodeModel treeItem = new ExtTreeNodeModel();
                    treeItem.resourceID = "0";
                    // The lookup is by virtual path, so a file on disk without a record is
                    // skipped.
                    ResourceModel resource = ResourceService.Find(ToVisualPath(subFile));
                    if(resource==null){
                        continue;
                    }

                    if(resource.State!=1){
                        continue;
                    }

                    treeItem.resourceID = resource.Id.ToString();



                    treeItem.Leaf = true;
                    treeItem.Text = Path.GetFileName(subFile);
                    treeItem.Type = Path.GetExtension(subFile).ToLower();
                    if (isUpdateFolder)
                    {                    
                        string packName = string.Format("{0}/{1}", directory, treeItem.Text);
                        PlayerUpdateTaskModel task = PlayerUpdateTaskService.FindByPackageName(packName);
                        if (task!=null)
                        {
                            // Bak0 gets the task's creation time, Bak1 the uploader account that
                            // Upload writes into the task, and Bak2 the remark.
                            treeItem.Bak0 = task.CreateTime.ToString();
                            treeItem.Bak1 = task.Bak1;
                            treeItem.Bak2 = task.Remark;
                        }
                    
                    }
                        if (filterType)
                    {
                        // Type filtering happens after the record and task lookups, so those
                        // lookups also run for files that are then dropped.
                        if (allowTypesArray.Contains(treeItem.Type))
                            result.Add(treeItem);
                        else
                            continue;
                    }
                    else
                        result.Add(treeItem);
                }
            }

            var subDirs = Directory.GetDirectories(dirPath);
            // ".convert" output folders are hidden from the tree.
            subDirs = subDirs.Where(d => !d.EndsWith(".convert")).ToArray();
            UserModel user = HttpContext.Current.Session["USER"] as UserModel;
            string userFolder = "/opt/resources/" + user.Name;
            List<string> rootUsername = new List<string>();
            // Physical paths are compared, so only a listing of "/opt/resources" itself marks
            // folders as user root folders, and only for HasAccount or "resource_ViewOthers"
            // users.
            if ((dirPath == HttpContext.Current.Request.MapPath("/opt/resources")))
            {
                if (SystemUserConfiguration.HasAccount(user.Account)||IfViewAllResourcePower(user))
                {
                    // The names cover the session login's sub-users plus the system user names; a
                    // matching folder at the root is flagged UserRootFolder.
                    rootUsername = GetUserGroupName(true);
                }                    
                
            }
            string subDirName = null;
            foreach (var subDir in subDirs)
            {
                ExtTreeNodeModel treeItem = new ExtTreeNodeModel();
                treeItem.Leaf = false;
                subDirName = Path.GetFileName(subDir);
                treeItem.Text = subDirName;
                treeItem.Id = "/" + subDir.Substring(rootPath.Length).Replace(@"\", "/");
                treeItem.Type = "folder";
                if (rootUsername.Contains(subDirName))
                {
                    treeItem.UserRootFolder = true;
                }
                result.Add(treeItem);
            }
            // A restricted user's sub-user folders sit beside their own at the root, which they
            // cannot list. Here those folders are added as children of the user's own folder and
            // created when missing. Without the group-view power the id list holds only the user's
            // own id, which the loop below skips, so nothing is added.
            if (!(SystemUserConfiguration.HasAccount(user.Account))&&(!IfViewAllResourcePower(user))&&directory== userFolder )
            {
                List<string> userSubIds=new List<string>();
                if (IfViewUserGroupResourcePower(user))
                {
                    userSubIds = GetCurrentUserSubUserIds();
                }
                else
                {
                    userSubIds.Add(user.Id);
                }
                if (userSubIds.Count > 0)
                {
                    List<UserModel> userGroup = GetCurrentUserSubUserMsg(userSubIds);
                    foreach (var subUserMsg in userGroup)
                    {
                        if (subUserMsg.Id != user.Id)
                        {
                            string subfile = "/opt/resources/" + subUserMsg.Name;
                            try
                            {
                                string createUserFloderName = HttpContext.Current.Request.MapPath(subfile);
                                if (!Directory.Exists(createUserFloderName))
                                {
                                    Directory.CreateDirectory(createUserFloderName);
                                }
                                else
                                {

                                }
                                ExtTreeNodeModel treeItem = new ExtTreeNodeModel();
                                treeItem.Leaf = false;
                                treeItem.Text = subUserMsg.Name;
                                // Id is the virtual path itself, so a later request for this node
                                // targets the sub-user's real folder rather than a child of the
                                // current one.
                                treeItem.Id = subfile;
                                treeItem.Type = "folder";
                                treeItem.UserRootFolder = true;
                                result.Add(treeItem);
                            }
                            catch (Exception ex)
                            {
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// 获得源服务器目录的子资源树
        /// </summary>
        /// <param name="directory">源服务器子资源目录</param>
        /// <param name="listFile">是否无查看目录下的文件</param>
        /// <param name="allowTypes"></param>
        /// <returns></returns>
        private List<ExtTreeNodeModel> GetChildrenSourceServer(string directory, bool listFile, string allowTypes = "all")
        {
            // Mirrors GetChildren for paths served by SourceUtility. Names are used as returned,
            // with no MapPath, no record or update task lookup and no .hash building, and
            // ".preview.mp4" is not among the suffixes hidden here.
            bool filterType;
            if (string.IsNullOrEmpty(allowTypes) || allowTypes == "all")
                filterType = false;
            else
                filterType = true;

            string[] allowTypesArray = allowTypes.Split(',', '|');

            List<ExtTreeNodeModel> result = new List<ExtTreeNodeModel>();

            if (listFile)
            {
                var subFiles = SourceUtility.GetFiles(directory);
                foreach (string subFile in subFiles)
                {
                    if (subFile.ToLower().EndsWith(".hash") || subFile.ToLower().EndsWith(".preview.flv")
                        || subFile.ToLower().EndsWith(".preview.jpg"))
                    {
                        continue;
                    }
                    ExtTreeNodeModel treeItem = new ExtTreeNodeModel();


                    treeItem.Leaf = true;
                    treeItem.Text = Path.GetFileName(subFile);
                    treeItem.Type = Path.GetExtension(subFile).ToLower();
                    if (filterType)
                    {
                        if (allowTypesArray.Contains(treeItem.Type))
                            result.Add(treeItem);
                        else
                            continue;
                    }
                    else
                        result.Add(treeItem);
                }
            }

            var subDirs = SourceUtility.GetDirectories(directory);
            subDirs = subDirs.Where(d => !d.EndsWith(".convert")).ToArray();
            UserModel user = HttpContext.Current.Session["USER"] as UserModel;
            string userFolder = "/opt/resources/" + user.Name;
            List<string> rootUsername = new List<string>();
            // The virtual directory string itself is compared with the root here, since no
            // physical mapping is done.
            if ((directory == "/opt/resources"))
            {
                if (SystemUserConfiguration.HasAccount(user.Account) || IfViewAllResourcePower(user))
                {
                    rootUsername = GetUserGroupName(true);
                }

            }
            string subDirName = null;
            foreach (var subDir in subDirs)
            {
                ExtTreeNodeModel treeItem = new ExtTreeNodeModel();
                treeItem.Leaf = false;
                subDirName = Path.GetFileName(subDir);
                treeItem.Text = subDirName;
                // Id is the SourceUtility path with backslashes turned into slashes, not a path
                // cut relative to the site root.
                treeItem.Id = subDir.Replace(@"\", "/");
                treeItem.Type = "folder";
                if (rootUsername.Contains(subDirName))
                {
                    treeItem.UserRootFolder = true;
                }
                result.Add(treeItem);
            }
            if (!SystemUserConfiguration.HasAccount(user.Account) && !IfViewAllResourcePower(user) && userFolder == directory)
            {
                List<string> userSubIds = new List<string>();
                if (IfViewUserGroupResourcePower(user))
                {
                    userSubIds = GetCurrentUserSubUserIds();
                }
                else
                {
                    userSubIds.Add(user.Id);
                }
                if (userSubIds.Count > 0)
                {
                    List<UserModel> userGroup = GetCurrentUserSubUserMsg(userSubIds);
                    foreach (var subUserMsg in userGroup)
                    {
                        if (subUserMsg.Id != user.Id)
                        {
                            string subfile = "/opt/resources/" + subUserMsg.Name;
                            try
                            {
                                string createUserFloderName = HttpContext.Current.Request.MapPath(subfile);
                                if (!Directory.Exists(createUserFloderName))
                                {
                                    Directory.CreateDirectory(createUserFloderName);
                                }
                                else
                                {

                                }
                                ExtTreeNodeModel treeItem = new ExtTreeNodeModel();
                                treeItem.Leaf = false;
                                treeItem.Text = subUserMsg.Name;
                                treeItem.Id = subfile;
                                treeItem.Type = "folder";
                                treeItem.UserRootFolder = true;
                                result.Add(treeItem);
                            }
                            catch (Exception ex)
                            {
                            }
                        }
                    }
                }
            }

            return result;
        }


        /// <summary>
        /// 递归获得目录下的所有资源
        /// </summary>
        /// <param name="request">请求对象</param>
        /// <param name="response">响应对象</param>
        private void GetAll(HttpRequest request, HttpResponse response)
        {
            // Returns grid rows for one folder under the same access rules as ListDirectory,
            // optionally narrowed by a name fragment. Rows whose lower-cased path is in the
            // recycle-bin list are removed. Third carries a total that stays 0 here.
            ResponseModel result = new ResponseModel();
            string defaultURLPath = "/opt/resources";//查看根目录     

            //获取当前登录用户的账号名//
            UserModel user = HttpContext.Current.Session["USER"] as UserModel;
            string myselfURLPath = string.Empty;//查看自己操作的目录


            string path = request.Params.Get("path");
            // visualPath keeps the virtual path as requested, for the recycle-bin lookup, since
            // path is replaced by its physical form below.
            string visualPath = path;
            string fileName = request.Params.Get("fileName");


            if (user != null)
            {
                myselfURLPath = defaultURLPath + "/" + user.Name;
                //判断用户是否为总管理员account==admin:返回全部目录//
                if (SystemUserConfiguration.HasAccount(user.Account)||IfViewAllResourcePower(user))
                {
                    result.First = true;
                }
                //如果是自己根据自己名字所创建的目录则普通用户可以访问//
                else if (path == defaultURLPath)
                {
                    result.First = true;
                    path = myselfURLPath;
                }
                else if (IsInDirectory(path, myselfURLPath))
                {
                    result.First = true;
                }
                else
                {
                    try
                    {
                        string[] mySplit = path.Split('/');
                        // Same segment rule as ListDirectory: "/opt/resources/u2/x" yields "u2".
                        // Too few segments throw into the empty catch, and First stays unset.
                        string userSubName = mySplit[3];
                        if (IfUserSubName(userSubName))
                        {
                            myselfURLPath = defaultURLPath + "/" + userSubName;
                            if (IsInDirectory(path, myselfURLPath))
                            {
                                result.First = true;
                            }
                        }
                        else
                        {
                            result.First = false;
                        }
                    }
                    catch(Exception ex)
                    {
                    }
                }



                if (result.First.Equals(true))
                {
                    // For permitted users the folder chosen above is created if missing, before
                    // the requested path is checked.
                    string mypath = request.MapPath(myselfURLPath);
                    if (!Directory.Exists(mypath))
                        Directory.CreateDirectory(mypath);
                    path = HttpContext.Current.Server.MapPath(path);
                    // The requested folder must exist and pass CheckSecurityPath; otherwise the
                    // reply is First=false with no rows.
                    if (!Directory.Exists(path) || !SecurityTool.CheckSecurityPath(path))
                    {
                        result.First = false;
                        result.Second = null;
                        ResponseWrite(result);
                        return;
                    }

                    int total = 0;
                    try
                    {
                        List<string> recycledFiles = ResourceService.GetRecycleBinFiles(visualPath, false);
                        // Each row's Path is lower-cased before the Contains test against the list
                        // from GetRecycleBinFiles(visualPath, false).
                        result.Second = GetDirectoryAndFile(path, fileName).Where(i => !recycledFiles.Contains(i.Path.ToLower())).ToList();
                        result.First = true;
                        result.Third = total;
                    }
                    catch
                    {
                        result.First = false;
                    }
                }
            }
            ResponseWrite(result);
        }


        /// <summary>
        /// 获得目录下的所有文件和子目录
        /// </summary>
        /// <param name="path">路径名</param>
        /// <param name="fileName">文件名</param>
        /// <returns>目录下的所有文件和子目录</returns>
        private List<ExtResouceGridModel> GetDirectoryAndFile(string path, string fileName)
        {

            // Collects the top-level folders and files of a physical path into grid rows, leaving
            // out ".convert" folders and sidecar files. At the site's "/opt/resources" folder,
            // only HasAccount or "resource_ViewOthers" users get rows, with user folders flagged.
            // Elsewhere every entry gets a row, and a restricted user's own folder gains a row per
            // sub-user folder.
            List<string> lvFile = new List<string>();



            // An empty fileName lists everything, and "abc" becomes "*abc*". A null value gives
            // "**", which also matches everything.
            string searchPattern = fileName == string.Empty ? "*" : "*" + fileName + "*";
            string[] files = Directory.GetDirectories(path, searchPattern, SearchOption.TopDirectoryOnly);
            files = files.Where(directory => !directory.EndsWith(".convert")).ToArray();
            string[] files2 = Directory.GetFiles(path, searchPattern, SearchOption.TopDirectoryOnly);
            files2 = files2.Where(file => !file.ToLower().EndsWith(".hash") && !file.ToLower().EndsWith(".preview.flv")
                && !file.ToLower().EndsWith(".preview.mp4") && !file.ToLower().EndsWith(".preview.jpg")).ToArray();
            lvFile.AddRange(files);
            lvFile.AddRange(files2);
            List<ExtResouceGridModel> gms = new List<ExtResouceGridModel>();
            ExtResouceGridModel gm = null;

            UserModel user = HttpContext.Current.Session["USER"] as UserModel;
            
            string userFolder = "/opt/resources\\" + user.Name;
          
            if (path == HttpContext.Current.Request.MapPath("/opt/resources"))
            {
                if (SystemUserConfiguration.HasAccount(user.Account)||IfViewAllResourcePower(user))
                {
                    List<string> rootUsername = GetUserGroupName(true);
                    string subDirName = "";
                    foreach (var subFile in lvFile)
                    {
                        string subFile2 = subFile;
                        // The text after the last backslash is the entry's name, compared with the
                        // user group names to flag user root folders.
                        int lastStr = subFile2.LastIndexOf("\\");
                        if (lastStr != -1)
                        {
                            subDirName = subFile2.Substring(lastStr + 1);
                        }
                        if (rootUsername.Contains(subDirName))
                        {
                            gm = GetColumn(subFile2, path, true);
                        }
                        else
                        {
                            gm = GetColumn(subFile2, path, false);
                        }
                        
                        if (gm != null)
                            gms.Add(gm);
                    
                    }
                }
            }
            else
            {
                foreach (var subFile in lvFile)
                {
                    string subFile2 = subFile;
                    gm = GetColumn(subFile2, path, false);
                    if (gm != null)
                        gms.Add(gm);
                }
            }
            userFolder = userFolder.Replace("/", "\\");
            // A restricted user viewing their own folder also gets rows for their sub-users'
            // folders, created when missing, so those folders can be reached from here.
            if (path.EndsWith(userFolder) && (!((SystemUserConfiguration.HasAccount(user.Account))|| IfViewAllResourcePower(user))))
            {
                List<string> userSubIds = new List<string>();
                if (IfViewUserGroupResourcePower(user))
                {
                    userSubIds = GetCurrentUserSubUserIds();
                }
                else
                {
                    userSubIds.Add(user.Id);
                }
                List<UserModel> userGroup = GetCurrentUserSubUserMsg(userSubIds);
                foreach (var subUserMsg in userGroup)
                {
                    try
                    {
                        if (subUserMsg.Id != user.Id)
                        {
                            string subfile = HttpContext.Current.Request.MapPath("/opt/resources/" + subUserMsg.Name);
                            if (!Directory.Exists(subfile))
                            {
                                Directory.CreateDirectory(subfile);
                            }
                            // The row points at the sub-user's folder even though it is listed
                            // inside the current path.
                            gm = GetColumn(subfile, path, true);
                            gms.Add(gm);
                        }
                    }
                    catch
                    {
                    }
                }
            }
            return gms;
        }

        /// <summary>
        /// 获得一个资源列
        /// </summary>
        /// <param name="fileName">文件名或目录名</param>
        /// <param name="path">路径名</param>
        /// <returns></returns>
        private ExtResouceGridModel GetColumn(string fileName, string path, bool userRootFolder)
        {
            // Turns one path into a grid row. A file gets its name, virtual path, byte length,
            // extension with dot and creation time, plus a duration probed with ffmpeg for video
            // and audio. A folder gets the summed size of all files below it, type "folder", and
            // the UserRootFolder flag when asked. A path that is neither keeps the row's defaults,
            // and any exception returns null.
            try
            {
                ExtResouceGridModel gm = new ExtResouceGridModel();
                if (File.Exists(fileName))
                {
                    //是文件
                    FileInfo fileInfo = new FileInfo(fileName);
                    gm.Name = fileInfo.Name;
                    gm.Path = ToVisualPath(fileInfo.FullName);
                    gm.Size = fileInfo.Length;
                    gm.Type = fileInfo.Extension;
                    gm.UploadTime = fileInfo.CreationTime;
                    // "unknow" stays unless ffmpeg reports a duration other than "00:00:00".
                    gm.Duration = "unknow";

                    if (IsVideoFile(fileName) || IsMusicFile(fileName))
                    {
                        GetVideoOrMusicLength(fileName, gm);
                    }

                }
                else if (Directory.Exists(fileName))
                {
                    //是目录
                    DirectoryInfo dirInfo = new DirectoryInfo(fileName);
                    gm.Name = dirInfo.Name;
                    gm.Path = ToVisualPath(dirInfo.FullName);
                    gm.Size = GetDirectorySize(fileName);

                    gm.Type = "folder";
                    if(userRootFolder)
                        gm.UserRootFolder=true;
                    gm.UploadTime = dirInfo.CreationTime;

                }
                return gm;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// 获得文件夹的大小
        /// </summary>
        /// <param name="directory"></param>
        /// <returns></returns>
        private float GetDirectorySize(string directory)
        {
            // Sums the lengths of every file at any depth, sidecars and .convert contents
            // included, so a folder's size counts more than its listed files.
            float length = 0;
            foreach (var fileName in Directory.GetFiles(directory, "*", SearchOption.AllDirectories))
            {
                FileInfo fileInfo = new FileInfo(fileName);
                length += fileInfo.Length;
            }
            return length;
        }

        /// <summary>
        /// 转为虚拟路径
        /// </summary>
        /// <param name="PhysicalPath">完整路径名</param>
        /// <returns></returns>
        private string ToVisualPath(string PhysicalPath)
        {
            string rootPath = HttpContext.Current.Server.MapPath("/");
            string visualPath = "/" + PhysicalPath.Substring(rootPath.Length).Replace(@"\", "/");
            return visualPath;
        }


        /// <summary>
        /// 上传文件
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void Upload(HttpRequest request, HttpResponse response)
        {
            // Saves posted files into remotePath under the same access rules as ListDirectory and
            // records each one in ResourceService. The plain-text reply is "true" on success or
            // the exception message on failure; message stays null when there is no session user
            // or access is refused. Videos go to a temporary file for conversion, documents are
            // saved and converted, and pictures are normalised and resized. Files under the
            // configured update folder also create a player update task.
            string defaultURLPath = "/opt/resources";//查看根目录

            //获取当前登录用户的账号名//
            UserModel user = HttpContext.Current.Session["USER"] as UserModel;
            ResourceService serv = ServiceManager.GetByType(typeof(ResourceService)) as ResourceService;

            string myselfURLPath = string.Empty;//查看自己操作的目录
            string remotePath = request.Params.Get("remotePath");
            // br carries the access decision and then the result of each conversion call. Because
            // of &&, once br is false the later conversion calls are not made, although later
            // files are still saved and recorded.
            bool br = false;
            string message = null;
            if (user != null)
            {
                myselfURLPath = defaultURLPath + "/" + user.Name;
                //判断用户是否为总管理员account==admin:返回全部目录//
                if (SystemUserConfiguration.HasAccount(user.Account) || IfViewAllResourcePower(user))
                {
                    br = true;
                }
                //如果是自己根据自己名字所创建的目录则普通用户可以访问//
                else if (remotePath == defaultURLPath)
                {
                    br = true;
                    // A restricted user's upload to the root is placed in their own folder.
                    remotePath = myselfURLPath;
                }
                else if (IsInDirectory(remotePath, myselfURLPath))
                {
                    br = true;
                }
                else
                {
                    try
                    {
                        string[] mySplit = remotePath.Split('/');
                        string userSubName = mySplit[3];
                        if (IfUserSubName(userSubName))
                        {
                            myselfURLPath = defaultURLPath + "/" + userSubName;
                            if (IsInDirectory(remotePath, myselfURLPath))
                            {
                                br = true;
                            }
                        }
                        else
                        {
                            br = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        nlog.Error(ex);
                    }
                }

                if (br)
                {
                    List<string> gms = new List<string>();
                    try
                    {
                        // path is the physical target folder; it must pass CheckSecurityPath, or
                        // the request fails with that message.
                        var path = HttpContext.Current.Request.MapPath(remotePath);
                        //检查路径合法性
                        if (!SecurityTool.CheckSecurityPath(path))
                            throw new Exception(Translate("path is not valid"));
                        // A request with no files still answers "true" and writes no log.
                        if (request.Files.Count > 0)
                        {
                            string category = string.Empty;
                            for (int i = 0; i < request.Files.Count; i++)
                            {
                                category = string.Empty;
                                HttpPostedFile file = request.Files[i];
                                // GetFileName drops any client folder part, then
                                // FilterBadNameCharacter strips punctuation and spaces: "my
                                // photo(1).jpg" becomes "myphoto1.jpg".
                                string fileName = Path.GetFileName(file.FileName);
                                fileName = FilterBadNameCharacter(fileName);
                                // CheckFile throws for blocked extensions; the catch reports that
                                // message, and the remaining files are not processed.
                                CheckFile(fileName);
                                string visualPath = remotePath + "/" + fileName;
                                // The record starts with State 0 and an empty category. The
                                // branches below fill in the category, and all but the video
                                // branch set State 1.
                                ResourceModel resource = NewResourceModel(visualPath, 0, category, user.Name, 0);


                                string fileSavePath = Path.Combine(path, fileName);
                                // Replacing a file removes its old record and the file first, then
                                // the stale .hash, before the new content is saved.
                                if (File.Exists(fileSavePath))
                                {
                                    serv.Delete(visualPath);
                                    File.Delete(fileSavePath);
                                }
                                if (File.Exists(fileSavePath + ".hash"))
                                {
                                    File.Delete(fileSavePath + ".hash");
                                }
                                ServerTool.GetOrBuildFileHash(fileSavePath);
                                if (IsVideoFile(fileSavePath))
                                {
                                    category = "video";
                                    // The upload is saved under "/opt/temp" with a new GUID name
                                    // and the original extension. MakeConvertTask receives that
                                    // file and the final path, so nothing is written to
                                    // fileSavePath in this branch.
                                    string tmpPath = request.MapPath("/opt/temp/" + Guid.NewGuid().ToString("d") + Path.GetExtension(fileName));
                                    file.SaveAs(tmpPath);
                                    resource.Size = GetFileLength(tmpPath);
                                    br = br && MediaServerTool.MakeConvertTask(tmpPath, fileSavePath);
                                }
                                else if (IsDocumentFile(fileSavePath))
                                {
                                    category = "document";
                                    file.SaveAs(fileSavePath);
                                    resource.Size = GetFileLength(fileSavePath);
                                    string convertPath = fileSavePath + @".convert\";
                                    br = br && MediaServerTool.ConvertDocument(fileSavePath, convertPath);

                                    resource.State = 1;
                                }
                                else if (IsPictureFile(fileSavePath))
                                {
                                    category = "picture";
                                    file.SaveAs(fileSavePath);
                                    resource.Size = GetFileLength(fileSavePath);
                                    // CMYK or YCCK pictures are redrawn and saved as JPEG before
                                    // any resizing.
                                    ConvertCMYK(fileSavePath);

                                    // Pictures under "/opt/ledresources" are shrunk toward 1048576
                                    // bytes; others are limited to 1920 pixels on the long side
                                    // when CompressPictureSize is set.
                                    if (remotePath.StartsWith("/opt/ledresources"))
                                    {
                                        FormatImageSize(fileSavePath, 1048576);
                                    }
                                    else
                                    {
                                        FormatImageSize(fileSavePath);
                                    }
                                    resource.State = 1;

                                   
                                }
                                else
                                {
                                    file.SaveAs(fileSavePath);
                                    resource.Size = GetFileLength(fileSavePath);
                                    resource.State = 1;

                                    if (remotePath.StartsWith(SystemPathConfiguration.GetByName("update")))
                                    {
                                        string remark = request.Params.Get("remark");

                                        string packName = Path.Combine(remotePath, fileName);
                                        PlayerUpdateTaskModel  task = new PlayerUpdateTaskModel();
                                        task.CreateTime = DateTime.Now;
                                        task.PackageName = packName.Replace(@"\","/");
                                        task.Remark = string.IsNullOrEmpty(remark) ? "" : remark;
                                        // Bak0 is stored as "1", and Bak1 holds the uploader's
                                        // account, which GetChildren shows.
                                        task.Bak0 = "1";
                                        task.Bak1 = user.Account;
                                        this.PlayerUpdateTaskService.Add(task);

                                    }
                                   
                                }
                                // gms collects virtual paths for the single log entry written
                                // after the loop.
                                gms.Add(remotePath + "/" + fileName);
                                resource.Category = category;

                                // An existing record for the path keeps its Id and is updated;
                                // otherwise the new record is inserted. When the file already
                                // existed on disk, its record was deleted above, so that case
                                // normally inserts.
                                ResourceModel oldResource = serv.Find(resource.Path);
                                if (oldResource == null)
                                {
                                    serv.Insert(resource);                                    
                                }
                                else
                                {
                                    resource.Id = oldResource.Id;
                                    serv.Update(resource);
                                }
                            }
                            ProgramService.AddActionLog(new ActionLogModel
                            {
                                Actions = string.Format("{0}:\"{1}\"", Translate("Upload"), string.Join("\",\"", gms.ToArray())),
                                Ip = ClientTool.GetIpAddress(),
                                Time = DateTime.Now,
                                Type = "resourceLog",
                                Account = user.Account,
                                UserName = user.Name
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        nlog.Error(ex);
                        br = false;
                        message = ex.Message;
                    }
                    // The success text is "true"; on failure, message keeps the exception text.
                    if (br)
                    {
                        message = br.ToString().ToLower();
                    }
                }
            }
            response.Write(message);
        }

        /// <summary>
        ///  //添加一些约定属性
        /// Category 直接表明目录资源类型
        /// ModifyUser 为添加此资源的用户账号
        /// Hash 资源簿的哈希值该处不填写
        /// Duration 播放时长(默认0，图片，document，text同类型)
        /// State 资源文件的状态，默认为0
        /// </summary>
        /// <param name="file"></param>
        /// <param name="size"></param>
        /// <param name="category"></param>
        /// <returns></returns>
        private ResourceModel NewResourceModel(string file, long size, string category, string uname, decimal duration)
        {
            // Builds an unsaved record: a fresh Id from IDHelper.NewID, Name without extension,
            // Extension with its dot, empty Hash, the current time and State 0.
            // "/opt/resources/u1/a.mp4" gives Name "a" and Extension ".mp4".
            return new ResourceModel
            {
                Id = IDHelper.NewID(),
                Name = Path.GetFileNameWithoutExtension(file),
                Path = file,
                Size = size,
                Extension = Path.GetExtension(file),
                Category = category,
                Hash = "",
                ModifyTime = DateTime.Now,
                ModifyUser = uname,
                Duration = duration,
                State = 0
            };
        }


        private long GetFileLength(string file)
        {
            // Returns 0 when the file cannot be opened, so a failure shows as an empty size rather
            // than an error.
            long fileLen = 0;
            try
            {
                using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
                {
                    fileLen = fs.Length;
                }
            }
            catch (Exception ex)
            {

            }
            return fileLen;
        }


        /// <summary>
        /// 过滤非法文件名字符
        /// </summary>
        /// <param name="fileName">文件名</param>
        /// <returns></returns>
        private string FilterBadNameCharacter(string value)
        {
            // Null or empty gives an empty string. Otherwise every run of the listed characters,
            // space and slashes included, is removed, while letters, digits, dots, hyphens and
            // underscores stay: "../x y.jpg" becomes "..xy.jpg".
            if (string.IsNullOrEmpty(value))
                return string.Empty;
            else
                value = System.Text.RegularExpressions.Regex.Replace(value, @"[`!@#$%^&*\(\)+=:;""'|\\<,>?/\[\]\{\} ]+", string.Empty);
            return value;
        }


        /// <summary>
        /// 检查文件是否含有威胁性代码//
        /// </summary>
        /// <param name="fileName">The file name.</param>
        /// <returns></returns>
        private bool CheckFile(string fileName)
        {
            // Throws instead of returning false, so callers inside a try abort the whole
            // operation. The regex tests the last extension case-insensitively ("page.ASPX" is
            // rejected), and SecurityTool.IsServerScriptFile is consulted as well.
            Regex reg = new Regex(@"\.(aspx|asp|asa|ashx|php|py|jsp|jspx|cgi|vbs|js|bat|ini)$", RegexOptions.IgnoreCase);
            if (reg.IsMatch(fileName) || SecurityTool.IsServerScriptFile(fileName))
            {
                throw new Exception("非法文件");
            }
            return true;
        }

        /// <summary>
        /// 判断是否为视频文件//
        /// </summary>
        /// <param name="fileName">The file name.</param>
        /// <returns></returns>
        private bool IsVideoFile(string fileName)
        {
            // Decides by the final extension only, ignoring case; the file content is not read.
            Regex reg = new Regex(@"\.(mp4|3gp|rmvb|rm|avi|wmv|mkv|mpg|flv|mov|vob|f4v|mepg)$", RegexOptions.IgnoreCase);
            return reg.IsMatch(fileName);
        }

        /// <summary>
        /// 判断是否为音频文件//
        /// </summary>
        /// <param name="fileName">The file name.</param>
        /// <returns></returns>
        private bool IsMusicFile(string fileName)
        {
            Regex reg = new Regex(@"\.(mp3|wma|ape|flac|wave)$", RegexOptions.IgnoreCase);
            return reg.IsMatch(fileName);
        }

        /// <summary>
        /// 判断是否为文档文件//
        /// </summary>
        /// <param name="fileName">The file name.</param>
        private bool IsDocumentFile(string fileName)
        {
            Regex reg = new Regex(@"\.(doc|docx|xls|xlsx|ppt|pptx|pdf)$", RegexOptions.IgnoreCase);
            return reg.IsMatch(fileName);
        }

        /// <summary>
        /// 判断是否为图片文件//
        /// </summary>
        /// <param name="fileName">The file name.</param>
        private bool IsPictureFile(string fileName)
        {
            Regex reg = new Regex(@"\.(jpg|png|bmp|gif|ico|jpeg)$", RegexOptions.IgnoreCase);
            return reg.IsMatch(fileName);
        }

        /// <summary>
        /// 判断是否为合法（视频，压缩包,图片）文件//
        /// </summary>
        /// <param name="fileName">The file name.</param>
        /// <returns></returns>
        private bool IsLegalFile(string fileName)
        {
            // True for .rar or .zip, or for any extension accepted by the video, audio, document
            // or picture checks.
            bool b = false;
            Regex reg = new Regex(@"\.(rar|zip)$", RegexOptions.IgnoreCase);
            b = reg.IsMatch(fileName);
            b = b || IsVideoFile(fileName) || IsMusicFile(fileName) || IsDocumentFile(fileName) || IsPictureFile(fileName);
            return b;
        }

        /// <summary>
        /// The file is copied into memory first so the FileStream can close before the image is
        /// saved back to the same path. Image.FromStream needs its stream to stay usable for the
        /// image's lifetime, which the MemoryStream provides.
        /// </summary>
        private void ConvertCMYK(string fileName)
        {
            Image img = null;
            using (System.IO.FileStream fi = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                MemoryStream msI = new MemoryStream();
                byte[] buffI = new byte[1024];
                int m = 0;
                while ((m = fi.Read(buffI, 0, 1024)) != 0)
                {
                    msI.Write(buffI, 0, m);
                }
                msI.Position = 0;
                img = Image.FromStream(msI);
            }
            if (null == img) return;

            if (IsCMYK(img))
            {
                // Drawing onto a new Bitmap yields an RGB image, which is saved as JPEG over the
                // original path whatever the file's extension.
                Image tempImg = new Bitmap(img.Width, img.Height);
                Graphics g = Graphics.FromImage(tempImg);
                g.DrawImage(img, new System.Drawing.Rectangle(0, 0, tempImg.Width, tempImg.Height), 0, 0, img.Width, img.Height, GraphicsUnit.Pixel);
                tempImg.Save(fileName, ImageFormat.Jpeg);
            }
        }

        /// <summary>
        /// True when the image flags report a CMYK or YCCK colour space; otherwise it falls back to
        /// comparing PixelFormat with the raw value 0x200F.
        /// </summary>
        private bool IsCMYK(Image image)
        {
            var flags = (ImageFlags)image.Flags;
            if (flags.HasFlag(ImageFlags.ColorSpaceCmyk) || flags.HasFlag(ImageFlags.ColorSpaceYcck))
            {
                return true;
            }
            else
                return image.PixelFormat == (PixelFormat)0x200F;
        }

        /// <summary>
        /// Shrinks a file larger than size bytes by dividing both sides by sqrt(length / size),
        /// which divides the pixel count by about length / size. Example: a 4194304-byte 4000x3000
        /// picture with size 1048576 has ratio 4 and scale 2, so it becomes 2000x1500. The result
        /// is re-encoded as JPEG, and its final byte size is not checked against size.
        /// </summary>
        private void FormatImageSize(string fileName, int size)
        {
            Image img = null;
            FileInfo info = new FileInfo(fileName);
            long length = info.Length;
            if (length > size)
            {
                using (System.IO.FileStream fi = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                {
                    MemoryStream msI = new MemoryStream();
                    byte[] buffI = new byte[1024];
                    int mI = 0;
                    while ((mI = fi.Read(buffI, 0, 1024)) != 0)
                    {
                        msI.Write(buffI, 0, mI);
                    }
                    msI.Position = 0;
                    img = Image.FromStream(msI);
                }
                double proportion = ((double)(length) / (double)(size));
                proportion = Math.Sqrt(proportion);
                using (Image tempImg = new Bitmap((int)(img.Width / proportion), (int)(img.Height / proportion)))
                {
                    using (Graphics g = Graphics.FromImage(tempImg))
                    {
                        g.DrawImage(img, new System.Drawing.Rectangle(0, 0, tempImg.Width, tempImg.Height), 0, 0, img.Width, img.Height, GraphicsUnit.Pixel);
                        g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;


                        tempImg.Save(fileName, ImageFormat.Jpeg);
                    }
                }
            }
        }

        /// <summary>
        /// Runs only when CompressPictureSize is set. A landscape picture wider than 1920 becomes
        /// 1920 wide, with the height scaled in integer maths (4000x3000 gives 1920x1440). A
        /// portrait picture taller than 1920 becomes 1920 high. Square pictures match neither
        /// strict comparison and stay unchanged. Landscape output keeps the original format when it
        /// can be saved that way, falling back to JPEG; portrait output is JPEG.
        /// </summary>
        private void FormatImageSize(string fileName)
        {
            if (!WebConfiguration.CompressPictureSize)
                return;
            Image img = null;
            using (System.IO.FileStream fi = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                MemoryStream msI = new MemoryStream();
                byte[] buffI = new byte[1024];
                int mI = 0;
                while ((mI = fi.Read(buffI, 0, 1024)) != 0)
                {
                    msI.Write(buffI, 0, mI);
                }
                msI.Position = 0;
                img = Image.FromStream(msI);
            }
            if (null == img) return;
            if (img.Width > img.Height && img.Width > 1920)
            {
                using (Bitmap tempImg = new Bitmap(1920, img.Height * 1920 / img.Width))
                {
                    using (Graphics g = Graphics.FromImage(tempImg))
                    {
                        g.DrawImage(img, new System.Drawing.Rectangle(0, 0, tempImg.Width, tempImg.Height), 0, 0, img.Width, img.Height, GraphicsUnit.Pixel);
                        try
                        {
                            tempImg.Save(fileName, new ImageFormat(img.RawFormat.Guid));
                        }
                        catch
                        {
                            tempImg.Save(fileName, ImageFormat.Jpeg);
                        }
                    }
                }
            }
            else if (img.Height > img.Width && img.Height > 1920)
            {
                using (Bitmap tempImg = new Bitmap(img.Width * 1920 / img.Height, 1920))
                {
                    using (Graphics g = Graphics.FromImage(tempImg))
                    {
                        g.DrawImage(img, new System.Drawing.Rectangle(0, 0, tempImg.Width, tempImg.Height), 0, 0, img.Width, img.Height, GraphicsUnit.Pixel);
                        tempImg.Save(fileName, ImageFormat.Jpeg);
                    }
                }
            }
        }

        /// <summary>
        /// 重命名文件
        /// </summary>
        /// <param name="request">请求对象</param>
        /// <param name="response">响应对象</param>
        private void RenameFile(HttpRequest request, HttpResponse response)//重命名资源文件
        {
            // Renames one file inside remotePath and carries its sidecars, database record and
            // player update tasks along. The new name is filtered first and returned in Third. Any
            // failure, including a blocked extension or an existing target, leaves First false
            // with the message in Second. The reply is sent in finally on every path.
            ResponseModel Result = new ResponseModel();

            string remotePath = request.Params.Get("remotePath");
            remotePath = request.MapPath(remotePath);
            string oldName = request.Params.Get("oldName");
            // oldName is combined as given; only the new name passes through
            // FilterBadNameCharacter.
            oldName = Path.Combine(remotePath, oldName);
            string newName = request.Params.Get("newName");
            newName = FilterBadNameCharacter(newName);
            Result.Third = newName;
            newName = Path.Combine(remotePath, newName);

            Result.First = false;

            try
            {
                CheckFile(newName);
                if (!SecurityTool.CheckSecurityPath(oldName) || !SecurityTool.CheckSecurityPath(newName))
                    throw new Exception(Translate("path is not valid"));
                // File.Move throws when the target already exists, before any sidecar is touched.
                File.Move(oldName, newName);

                // Each sidecar is moved only if present and keeps its suffix on the new name, e.g.
                // "a.mp4.hash" becomes "b.mp4.hash".
                string oldPreviewName = oldName + ".preview.flv";
                string oldPreviewMp4Name = oldName + ".preview.mp4";
                string oldThumbName = oldName + ".preview.jpg";
                string oldHash = oldName + ".hash";
                string oldConvertDirectory = oldName + ".convert";

                if (File.Exists(oldPreviewName))
                {
                    File.Move(oldPreviewName, newName + ".preview.flv");
                }
                if (File.Exists(oldPreviewMp4Name))
                {
                    File.Move(oldPreviewMp4Name, newName + ".preview.mp4");
                }
                if (File.Exists(oldThumbName))
                {
                    File.Move(oldThumbName, newName + ".preview.jpg");
                }
                if (File.Exists(oldHash))
                {
                    File.Move(oldHash, newName + ".hash");
                }
                if (Directory.Exists(oldConvertDirectory))
                {
                    Directory.Move(oldConvertDirectory, newName + ".convert");
                }

                Result.First = true;
                UserModel user = HttpContext.Current.Session["USER"] as UserModel;
                // Record paths are virtual, "<remotePath>/<name>", using the same filtered new
                // name as on disk.
                string newPath = request.Params.Get("remotePath") + "/" + FilterBadNameCharacter(request.Params.Get("newName"));
                string oldPath = request.Params.Get("remotePath") + "/" + request.Params.Get("oldName");
                ResourceModel resource = ResourceService.Find(oldPath);
                if (resource != null)
                {
                    resource.Name = Path.GetFileNameWithoutExtension(newPath);
                    resource.Path = newPath;
                    ResourceService.Update(resource);
                }

                if (!string.IsNullOrEmpty(request.Params.Get("remotePath")))
                {
                    if (request.Params.Get("remotePath").StartsWith(SystemPathConfiguration.GetByName("update")))
                    {
                        // Every task whose package name is the old path gets the new one; the list
                        // is saved only when it is non-empty.
                        List<PlayerUpdateTaskModel> tasks = PlayerUpdateTaskService.FindAllByPackageName(oldPath);
                        foreach (var task in tasks)
                        {
                            task.PackageName = newPath;
                        }
                        if (tasks != null && tasks.Count > 0)
                        {
                            PlayerUpdateTaskService.Update(tasks);
                        }

                    }
                }
               
                ProgramService.AddActionLog(new ActionLogModel
                {
                    Actions = string.Format("{0} \"{1}\" {2} \"{3}\"", Translate("Rename"), oldPath, Translate("to"), newPath),
                    Ip = ClientTool.GetIpAddress(),
                    Time = DateTime.Now,
                    Type = "resourceLog",
                    Account = user.Account,
                    UserName = user.Name
                });
            }
            catch (Exception ex)
            {
                Result.Second = ex.Message;
            }
            finally
            {
                ResponseWrite(Result);
            }
        }


        /// <summary>
        /// 创建目录
        /// </summary>
        /// <param name="request">请求对象</param>
        /// <param name="response">响应对象</param>
        private void CreateDirectory(HttpRequest request, HttpResponse response)
        {
            // Creates a folder under remotePath. The root is open to any logged-in user:
            // HasAccount and "resource_ViewOthers" users create there, while others are redirected
            // into their own folder. Elsewhere, access follows the ListDirectory rules. Fourth
            // reports the effective parent path in the root and privileged cases, and Fifth
            // carries a notice when creating directly at the root. No session user gives
            // First=false with a login message.
            ResponseModel Result = new ResponseModel();
            string remotePath = request.Params.Get("remotePath");
            string defaultURLPath = "/opt/resources";
            UserModel user = HttpContext.Current.Session["USER"] as UserModel;
            string myselfURLPath = string.Empty;

            if (user != null)
            {
                
                myselfURLPath = defaultURLPath + "/" + user.Name;
                //判断用户是否为总管理员account==admin:返回全部目录//
                if (remotePath == defaultURLPath)
                {
                    Result.First = true;
                    if (IfViewAllResourcePower(user) || SystemUserConfiguration.HasAccount(user.Account))
                    {
                        Result.Fourth = remotePath;
                    }
                    else
                    {
                        List<string> userSubIds = new List<string>();
                        if (IfViewUserGroupResourcePower(user))
                        {
                            userSubIds = GetCurrentUserSubUserIds();
                        }
                        else
                        {
                            userSubIds.Add(user.Id);
                        }
                        List<UserModel> userGroup = GetCurrentUserSubUserMsg(userSubIds);
                        remotePath = myselfURLPath;
                        Result.Fourth = remotePath;
                    }
                }
                //如果是自己根据自己名字所创建的目录则普通用户可以访问//
               else if (IfViewAllResourcePower(user) || SystemUserConfiguration.HasAccount(user.Account))
                {
                    Result.First = true;
                    Result.Fourth = remotePath;
                }
                else if (IsInDirectory(remotePath, myselfURLPath))
                {
                    Result.First = true;
                }
                else
                {
                    try
                    {
                        string[] mySplit = remotePath.Split('/');
                        string userSubName = mySplit[3];
                        if (IfUserSubName(userSubName))
                        {
                            myselfURLPath = defaultURLPath +"/"+ userSubName;
                            if (IsInDirectory(remotePath, myselfURLPath))
                            {
                                Result.First = true;
                            }
                        }
                        else
                        {
                            Result.First = false;
                        }
                    }
                    catch(Exception ex)
                    {
                    }
                }
                if (Result.First.Equals(true))
                {
                    string newName = request.Params.Get("newName");
                    if (remotePath == "/opt/resources")
                    {
                        // At the root, Fifth says whether the new name matches a system or
                        // sub-user name; in that case the folder serves as that user's root
                        // resource folder.
                        if (SystemUserConfiguration.HasAccount(newName)||IfUserSubName(newName))
                        {
                            Result.Fifth = "Folder to create a successful but your user group contains the user, this folder will be as the user's root resources folder";
                        }
                        else
                        {
                            Result.Fifth = "Folder to create success but we don't suggest create a directory in the root directory, the operation may appear resources leak problem, suggestion in the folder with the same name with your account";
                        }
                    }
                    remotePath = request.MapPath(remotePath);
                    newName = FilterBadNameCharacter(newName);
                    Result.Third = newName;
                    newName = Path.Combine(remotePath, newName);

                    // First is reset here so that only a successful create reports true.
                    Result.First = false;

                    // An existing folder is answered at once, with a message in Second and First
                    // false.
                    if (Directory.Exists(newName))
                    {
                        Result.Second = tr("the folder exist");
                        ResponseWrite(Result);
                        return;
                    }
                    try
                    {
                        // The combined physical path must pass CheckSecurityPath; the name has
                        // already been filtered of slashes.
                        if (!SecurityTool.CheckSecurityPath(newName))
                            throw new Exception(Translate("path is not valid"));
                        Directory.CreateDirectory(newName);
                        Result.First = true;
                        UserModel user2 = HttpContext.Current.Session["USER"] as UserModel;
                        string newPath = remotePath + "/" + newName;

                        ProgramService.AddActionLog(new ActionLogModel
                        {
                            Actions = string.Format("{0}:\"{1}\"", Translate("Create"), newPath),
                            Ip = ClientTool.GetIpAddress(),
                            Time = DateTime.Now,
                            Type = "resourceLog",
                            Account = user2.Account,
                            UserName = user2.Name
                        });
                    }
                    catch (Exception ex)
                    {
                        Result.First = false;
                    }
                }
                else
                {
                }
            }
            else
            {
                Result.First = false;
                Result.Second = tr("loginagain");
            }
            ResponseWrite(Result);
        }

        /// <summary>
        /// 删除目录
        /// </summary>
        /// <param name="request">请求对象</param>
        /// <param name="response">响应对象</param>
        private void DeleteDirectory(HttpRequest request, HttpResponse response)
        {
            //获得相对目录
            ResponseModel Result = new ResponseModel();
            // Deletes the folder named by oldName inside remotePath, together with its contents
            // and its ResourceService records. Privileged users may delete anywhere that passes
            // the path checks. Restricted users may delete within their own folder or a
            // sub-user's, with special handling at the root.
            string defaultURLPath = "/opt/resources";
            UserModel user = HttpContext.Current.Session["USER"] as UserModel;
            string myselfURLPath = string.Empty;
            string remotePath = request.Params.Get("remotePath");
            if (user != null)
            {
                myselfURLPath = defaultURLPath + "/" + user.Name;                
              
                string oldName = request.Params.Get("oldName");
                //判断用户是否为总管理员account==admin:返回全部目录//

                if (SystemUserConfiguration.HasAccount(user.Account)||IfViewAllResourcePower(user))
                {
                    Result.First = true;
                }                    
                //如果是自己根据自己名字所创建的目录则普通用户可以访问//
                else if (remotePath == defaultURLPath)
                {
                    try
                    {
                        // At the root, a sub-user name deletes that sub-user's root folder only
                        // when the id parameter equals the name. If id instead starts with the
                        // user's own folder, the folder of that name inside the own folder is
                        // deleted. Any other name is resolved under the user's own folder.
                        if(IfUserSubName(oldName))
                        {
                            string Id = request.Params.Get("id");
                            // A missing id parameter throws at StartsWith; the catch leaves First
                            // unset, and nothing is deleted.
                            if (Id == oldName)
                            {
                                Result.First = true;
                                remotePath = defaultURLPath;
                            }
                            else
                            {
                                if (Id.StartsWith(myselfURLPath))
                                {
                                    Result.First = true;
                                    remotePath = myselfURLPath;
                                }
                                else
                                {
                                    Result.First = false;
                                }
                            }
                        }
                        else
                        {
                            Result.First = true;                       
                            remotePath = myselfURLPath;
                        }
              
                    }
                    catch (Exception ex)
                    {
                    }
                }              
                else if (IsInDirectory(remotePath, myselfURLPath))
                {
                    Result.First = true;
                }
                else
                {
                    Result.First = false;
                    try
                    {
                        string[] mySplit = remotePath.Split('/');
                        string userSubName = mySplit[3];
                        if (IfUserSubName(userSubName))
                        {
                            myselfURLPath = defaultURLPath + "/" + userSubName;
                            if (IsInDirectory(remotePath, myselfURLPath))
                            {
                                Result.First = true;
                            }
                        }
                        else
                        {
                            Result.First = false;
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                }          
                if (Result.First.Equals(true))
                {
                    remotePath = request.MapPath(remotePath);
                    oldName = System.IO.Path.Combine(remotePath, oldName);
                    Result.First = false;
                    try
                    {
                        string oldNameParam = request.Params.Get("oldName");
                        // Besides passing CheckSecurityPath, oldName must be a single name (not
                        // "..", no separators), and the raw remotePath may not contain a ".."
                        // segment.
                        if (!SecurityTool.CheckSecurityPath(oldName) || oldNameParam == ".." || Path.GetFileName(oldNameParam) != oldNameParam || request.Params.Get("remotePath").Split('/', '\\').Contains(".."))
                            throw new Exception(Translate("path is not valid"));
                        // The delete is recursive: the folder's files, sidecars and subfolders all
                        // go.
                        System.IO.Directory.Delete(oldName, true);

                        Result.First = true;

                        UserModel user2 = HttpContext.Current.Session["USER"] as UserModel;
                        string oldPath = request.Params.Get("remotePath") + "/" + request.Params.Get("oldName");
                        if (user2 != null)
                        {
                            ProgramService.AddActionLog(new ActionLogModel
                            {
                                Actions = string.Format("{0}:\"{1}\"", Translate("Delete"), oldPath),
                                Ip = ClientTool.GetIpAddress(),
                                Time = DateTime.Now,
                                Type = "resourceLog",
                                Account = user2.Account,
                                UserName = user2.Name
                            });
                        }
                        // Records are matched by segment position. For oldPath
                        // "/opt/resources/u1/pics" (five segments), record
                        // "/opt/resources/u1/pics/a.jpg" has "pics" at index 4, compared
                        // case-insensitively, and is deleted.
                        List<ResourceModel> resources = ResourceService.FindByFolderName(oldPath);
                        List<long> ids = new List<long>();
                        foreach (ResourceModel item in resources)
                        {

                            string[] reName = oldPath.Split('/');
                            string[] path = item.Path.Split('/');
                            if (path.Length < reName.Length)
                            {
                                continue;
                            }
                            if (reName[reName.Length - 1].ToLower().Equals(path[reName.Length - 1].ToLower()))
                            {
                                ids.Add(item.Id);
                            }

                        }
                        ResourceService.Delete(ids);
                    }
                    catch (Exception ex)
                    {
                        Result.Second = ex.Message;
                    }
                    finally
                    {
                        // The reply is sent whether the delete succeeded or threw.
                        ResponseWrite(Result);
                    }
                }
                else
                {
                    ResponseWrite(Result);
                }
            }

        }


        /// <summary>
        /// 重命名目录
        /// </summary>
        /// <param name="request">请求对象</param>
        /// <param name="response">响应对象</param>
        private void RenameDirectory(HttpRequest request, HttpResponse response)
        {
            // Renames the folder remotePath itself, not a child of it, to the filtered newName in
            // the same parent. It then rewrites stored resource paths and update task package
            // names. Segment 3 of remotePath names the owning user folder: the per-user folder
            // "/opt/resources/<name>" is refused in the cases checked below, and restricted users
            // whose segment is not a sub-user name get "noPower".
            ResponseModel Result = new ResponseModel();

            string newName = request.Params.Get("newName");
            newName = FilterBadNameCharacter(newName);
            string oldName = request.Params.Get("oldName");
            string remotePath = request.Params.Get("remotePath");
            // Records are fetched before the move, using the old virtual path.
            List<ResourceModel> resources = ResourceService.FindByFolderName(remotePath);
            // "/opt/resources/u1/pics" splits into five parts with "u1" at index 3. A shorter path
            // throws there, and the catch answers "error".
            string[] mineSource=remotePath.Split('/');
            try
            {
                string sourceUserName = mineSource[3];
                if (!string.IsNullOrEmpty(sourceUserName))
                {
                    UserModel userMsg = HttpContext.Current.Session["USER"] as UserModel;
                    if (userMsg != null)
                    {
                        if (SystemUserConfiguration.HasAccount(userMsg.Account)||IfViewAllResourcePower(userMsg))
                        {
                            if(IfUserSubName(sourceUserName)||SystemUserConfiguration.HasAccount(userMsg.Account))
                            {
                                if (remotePath == ("/opt/resources/" + sourceUserName))
                                {
                                    Result.First = false;
                                    Result.Second = "The folder belong to your user resource root folder bans rename but can be deleted" ;
                                    Result.Fourth="！";
                                    ResponseWrite(Result);
                                    return;
                                }
                            }
                        }
                        else
                        {
                            if (IfUserSubName(sourceUserName))
                            {
                                if (remotePath == ("/opt/resources/" + sourceUserName))
                                {
                                    Result.First = false;
                                    Result.Second = "The folder belong to your user resource root folder bans rename but can be deleted";
                                    ResponseWrite(Result);
                                    return;
                                }

                            }
                            else
                            {
                                Result.First = false;
                                Result.Second ="noPower";
                                ResponseWrite(Result);
                                return;
                            }
                            
                        }
                    }
                    else
                    {
                        Result.First = false;
                        Result.Second = "unLogin";
                        ResponseWrite(Result);
                        return;
                    }
                }
                else
                {
                    Result.First = false;
                    Result.Second = "error";
                    ResponseWrite(Result);
                    return;
                }
            }
            catch (Exception ex)
            {
                Result.First = false;
                Result.Second = "error";
                Result.Fourth = ex.Message;
                ResponseWrite(Result);
                return;
            }

           
            remotePath = request.MapPath(remotePath);
            // The new folder stays in the same parent: GetParent of the mapped folder combined
            // with newName.
            string newFullName = Path.Combine(Directory.GetParent(remotePath).FullName, newName);
            Result.First = false;

            try
            {
                if (!SecurityTool.CheckSecurityPath(remotePath) || !SecurityTool.CheckSecurityPath(newFullName))
                    throw new Exception(Translate("path is not valid"));
                // Directory.Move throws when the target exists, and Second and Fourth then carry
                // the message.
                Directory.Move(remotePath, newFullName);
          
                Result.First = true;
                Result.Third = newName;
     
                UserModel user = HttpContext.Current.Session["USER"] as UserModel;
                string newPath = request.Params.Get("remotePath") + "/" + newName;
                string oldPath = request.Params.Get("remotePath") + "/" + oldName;
                // reName holds the old folder's segments. In each record, the segment at reName's
                // last index is replaced when it matches case-insensitively. Renaming
                // "/opt/resources/u1/pics" to "photos" turns "/opt/resources/u1/pics/a.jpg" into
                // "/opt/resources/u1/photos/a.jpg".
                string[] reName = mineSource;
                foreach (ResourceModel item in resources)
                {
                    string[] path = item.Path.Split('/');
                    if (path.Length < reName.Length)
                    {
                        continue;
                    }
                    if (reName[reName.Length - 1].ToLower().Equals(path[reName.Length - 1].ToLower()))
                    {
                        path[reName.Length - 1] = newName;
                    }
                    // Every fetched record is rejoined and saved, changed or not.
                    item.Path = string.Join("/", path);
                }
                ProgramService.AddActionLog(new ActionLogModel
                {
                    Actions = string.Format("{0} \"{1}\" {2} \"{3}\"", Translate("Rename"), oldPath, Translate("to"), newPath),
                    Ip = ClientTool.GetIpAddress(),
                    Time = DateTime.Now,
                    Type = "resourceLog",
                    Account = user.Account,
                    UserName = user.Name
                });
                ResourceService.Update(resources);
                if (!string.IsNullOrEmpty(request.Params.Get("remotePath")))
                {
                    if (request.Params.Get("remotePath").StartsWith(SystemPathConfiguration.GetByName("update")))
                    {
                        // Tasks are fetched by the old folder path and renamed with the same
                        // segment rule.
                        List<PlayerUpdateTaskModel> tasks = PlayerUpdateTaskService.FindAllByPackageName(request.Params.Get("remotePath"));
                        foreach (var task in tasks)
                        {
                            string[] path = task.PackageName.Split('/');
                            if (path.Length < reName.Length)
                            {
                                continue;
                            }
                            if (reName[reName.Length - 1].ToLower().Equals(path[reName.Length - 1].ToLower()))
                            {
                                path[reName.Length - 1] = newName;
                            }
                            task.PackageName = string.Join("/", path);
                        }
                        if (tasks != null && tasks.Count > 0)
                        {
                            PlayerUpdateTaskService.Update(tasks);
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                Result.Second = ex.Message;
                Result.Fourth = ex.Message;
            }
            finally
            {
                ResponseWrite(Result);
            }
        }


        /// <summary>
        /// 复制
        /// </summary>
        /// <param name="request">请求对象</param>
        /// <param name="response">响应对象</param>
        private void Past(HttpRequest request, HttpResponse response)
        {
            // Copies files and folders into destPath. The destination and every source, as virtual
            // paths, must pass HasResourcePathPower before anything is copied; otherwise, or when
            // sourcePaths is null, First is false. Name clashes get "-copy" suffixes, copies are
            // recorded through SaveResource, and one log entry lists all sources.
            List<string> sourcePaths = JsonHelper.DeserializeObject<List<string>>(request.Params.Get("sourcePaths"));
            string destPath = request.Params.Get("destPath");
            
            destPath = request.MapPath(destPath);
           
            ResponseModel Result = new ResponseModel();
            UserModel pastUser = HttpContext.Current.Session["USER"] as UserModel;
            if (sourcePaths == null || !HasResourcePathPower(pastUser, request.Params.Get("destPath")) || sourcePaths.Any(p => !HasResourcePathPower(pastUser, p)))
            {
                Result.First = false;
                ResponseWrite(Result);
                return;
            }

            try
            {
                foreach (string item in sourcePaths)
                {
                    string sourcePath = request.MapPath(item);
                    if (File.Exists(sourcePath))
                    {
                        // An existing target name becomes "-copy", then "-copy2" and so on, so the
                        // copied main file gets a free name.
                        string destFilePath = GenerateFileName(Path.Combine(destPath, Path.GetFileName(sourcePath)), "-copy");                        
                        
                        if (!SecurityTool.CheckSecurityPath(sourcePath) || !SecurityTool.CheckSecurityPath(destFilePath))
                            throw new Exception(Translate("path is not valid"));
                        //复制文件  
                        File.Copy(sourcePath, destFilePath, true);
                        // The copy is recorded at State 1, reusing the source's duration for
                        // videos when it has one.
                        SaveResource(sourcePath, destFilePath);

                        string hashFile = sourcePath + ".hash";
                        try
                        {
                            // The source's .hash is built if missing, so the copy gets one too.
                            ServerTool.GetOrBuildFileHash(sourcePath);
                        }
                        catch { }
                        if (File.Exists(hashFile))
                        {
                            File.Copy(hashFile, destFilePath + ".hash", true);
                        }

                        // A ".preview.flv" source preview is copied under a ".preview.mp4" name;
                        // otherwise an existing ".preview.mp4" is copied.
                        string previewFile = sourcePath + ".preview.flv";
                        if (File.Exists(previewFile))
                        {
                            File.Copy(previewFile, destFilePath + ".preview.mp4", true);
                        }
                        else
                        {
                            string previewMp4File = string.Format("{0}{1}", sourcePath, ".preview.mp4");
                            if (File.Exists(previewMp4File))
                                File.Copy(previewMp4File, string.Format("{0}{1}", destFilePath, ".preview.mp4"), true);
                        }

                        string thumbnailFile = sourcePath + ".preview.jpg";
                        if (File.Exists(thumbnailFile))
                        {
                            File.Copy(thumbnailFile, destFilePath + ".preview.jpg", true);
                        }
                    }
                    else if (Directory.Exists(sourcePath))
                    {                      
                        string destPathName = Path.Combine(destPath, Path.GetFileName(sourcePath));
                        destPathName = GeneratePathName(destPathName, "-copy");
                        if (!SecurityTool.CheckSecurityPath(sourcePath) || !SecurityTool.CheckSecurityPath(destPathName))
                            throw new Exception(Translate("path is not valid"));
                        // Folders are copied recursively by CopyDirectory, sidecars included as
                        // plain files.
                        CopyDirectory(sourcePath,destPathName );
                    }                   
                }

                Result.First = true;
                UserModel user = HttpContext.Current.Session["USER"] as UserModel;
                string oldPaths = string.Join(",", sourcePaths.ToArray());
                string newPath = request.Params.Get("destPath");
                ProgramService.AddActionLog(new ActionLogModel
                {
                    Actions = string.Format("{0} \"{1}\" {2} \"{3}\"", Translate("Copy"), oldPaths, Translate("to"), newPath),
                    Ip = ClientTool.GetIpAddress(),
                    Time = DateTime.Now,
                    Type = "resourceLog",
                    Account = user.Account,
                    UserName = user.Name
                });
            }
            catch (Exception ex)
            {
                // An exception stops the loop; items already copied stay in place, and First is
                // false.
                Result.First = false;
                nlog.Error(ex);
            }

            ResponseWrite(Result);
        }

        /// <summary>
        /// Inserts the suffix before the last dot of the full path: if "a.jpg" exists, it tries
        /// "a-copy.jpg", then "a-copy2.jpg", "a-copy3.jpg" and so on. A path with no dot makes
        /// LastIndexOf return -1, and Insert throws.
        /// </summary>
        private string GenerateFileName(string fileName, string suffix)
        {
            if (File.Exists(fileName))
            {
                string result = fileName.Insert(fileName.LastIndexOf('.'), suffix);
                int index = 2;
                while (true)
                {
                    if (File.Exists(result))
                    {
                        result = fileName.Insert(fileName.LastIndexOf('.'), suffix + index);
                        index++;
                    }
                    else
                        return result;
                }
            }
            return fileName;
        }

        /// <summary>
        /// 文件夹重复名生成
        /// </summary>
        /// <param name="pathName">原文件夹名</param>
        /// <param name="suffit">重复出现添加字符</param>
        /// <returns></returns>
        private string GeneratePathName(string pathName, string suffit)
        {
            // Appends the suffix: "pics" gives "pics-copy", then "pics-copy2", "pics-copy3" and so
            // on until a name is free.
            if (Directory.Exists(pathName))
            {
                string result = pathName + suffit;
                int index = 2;
                while (true)
                {
                    if (Directory.Exists(result))
                    {
                        result = pathName + suffit + index;
                        index++;
                    }
                    else
                        return result;
                }
            }
            return pathName;
        }        

        /// <summary>
        /// 复制文件夹
        /// </summary>
        /// <param name="sourcePath">源文件夹</param>
        /// <param name="destPath">目标文件夹</param>
        private void CopyDirectory(string sourcePath, string destPath)
        {
            // Copies a folder tree, overwriting same-named files in the destination and recording
            // each copied file with SaveResource.
            DirectoryInfo dir = new DirectoryInfo(sourcePath);
            DirectoryInfo destDir = new DirectoryInfo(destPath);
            // The separator appended to both sides means only the folder itself or its descendants
            // match. Copying "pics" into "pics2" is allowed, while copying it into "pics\sub"
            // throws; the test ignores case.
            if ((destDir.FullName + Path.DirectorySeparatorChar).StartsWith(dir.FullName + Path.DirectorySeparatorChar, StringComparison.CurrentCultureIgnoreCase))
            {
                throw new InvalidOperationException(tr("cannotmoveparentdirectory"));
            }
            // A missing source returns quietly with nothing copied.
            if (!dir.Exists)
            {
                return;
            }
            if (!destDir.Exists)
            {
                destDir.Create();
            }

            System.IO.FileInfo[] files = dir.GetFiles();
            for (int j = 0; j < files.Length; j++)
            {
                File.Copy(files[j].FullName, destDir.FullName + @"\" + files[j].Name, true);
                SaveResource(files[j].FullName, destDir.FullName + @"\" + files[j].Name);
            }

            System.IO.DirectoryInfo[] Childs = dir.GetDirectories();
            for (int i = 0; i < Childs.Length; i++)
            {
                CopyDirectory(Childs[i].FullName, destDir.FullName + @"\" + Childs[i].Name);
            }
        }

        /// <summary>
        /// 下载单个文件
        /// </summary>
        /// <param name="request">请求对象</param>
        /// <param name="response">响应对象</param>
        private void DownLoadSingleFile(HttpRequest request, HttpResponse response)
        {
            // Streams the mapped file as an attachment with content type "application/zip" and the
            // URL-encoded file name. A missing file, or one failing CheckSecurityPath, gets status
            // 404.
            String fileName = request.Params.Get("fileName");
            //路径处理
            fileName = request.MapPath(fileName);
            if (File.Exists(fileName) && SecurityTool.CheckSecurityPath(fileName))
            {
                response.ContentType = "application/zip"; //压缩档案下载
                response.AddHeader("Content-Disposition", "attachment;filename=" + HttpUtility.UrlEncode(Path.GetFileName(fileName)));
                response.WriteFile(fileName);
            }
            else
            {
                response.StatusCode = 404;
            }
        }


        private void GenerateDownloadFile(HttpRequest request, HttpResponse response)
        {
            // Copies the selected entries into a new GUID folder ending in "资源", zips it to
            // "<folder>.zip" beside it, deletes the folder and returns the zip's virtual path in
            // Second. Any entry failing CheckSecurityPath or HasResourcePathPower aborts with
            // First=false.
            string data = request.Params.Get("data");
            List<string> entrys = JsonHelper.DeserializeObject<List<string>>(data);
            Guid g = Guid.NewGuid();
            string downloadFilePath = "/opt/temp/resource/download/" + g.ToString("D") + "/资源";
            string downloadFileName = downloadFilePath + ".zip";

            string downloadFilePath2 = HttpContext.Current.Server.MapPath(downloadFilePath);
            ResponseModel result = new ResponseModel();
            try
            {
                // The GUID is fresh, so this only clears a leftover folder of the same name.
                if (Directory.Exists(downloadFilePath2))
                {
                    Directory.Delete(downloadFilePath2, true);
                }
                Directory.CreateDirectory(downloadFilePath2);
                foreach (var file in entrys)
                {
                    string fileName = HttpContext.Current.Server.MapPath(file);
                    if (!SecurityTool.CheckSecurityPath(fileName) || !HasResourcePathPower(HttpContext.Current.Session["USER"] as UserModel, file))
                        throw new Exception(Translate("path is not valid"));
                    CoptyFile(fileName, downloadFilePath2);
                }


                //压缩文件夹
                ICSharpCode.SharpZipLib.Zip.FastZip fastZip = new ICSharpCode.SharpZipLib.Zip.FastZip();
                // FastZip.CreateZip with recurse set packs every file below the folder; the empty
                // file filter excludes nothing.
                fastZip.CreateZip(downloadFilePath2 + ".zip", downloadFilePath2, true, string.Empty);

                //删除文件夹
                Directory.Delete(downloadFilePath2, true);

                result.First = true;
                result.Second = downloadFileName;

            }
            catch
            {
                result.First = false;
            }
            ResponseWrite(result);
        }

        /// <summary>
        /// A selected file is copied as it is. A selected folder is recreated and filled
        /// recursively, subfolders first, skipping .hash, .preview.flv and .preview.jpg files
        /// inside it. Any other entry is ignored.
        /// </summary>
        private void CoptyFile(string sourcePath, string destPath)
        {
            if (File.Exists(sourcePath))
            {
                File.Copy(sourcePath, Path.Combine(destPath, Path.GetFileName(sourcePath)), true);
            }
            else if (Directory.Exists(sourcePath))
            {
                string curPath = Path.Combine(destPath, Path.GetFileName(sourcePath));
                Directory.CreateDirectory(curPath);
                //遍历文件夹
                var floders = Directory.GetDirectories(sourcePath, "*", SearchOption.TopDirectoryOnly);
                foreach (var floder in floders)
                {
                    CoptyFile(floder, curPath);
                }
                var files = Directory.GetFiles(sourcePath, "*", SearchOption.TopDirectoryOnly);
                foreach (var file in files)
                {
                    if (file.ToLower().EndsWith(".hash") || file.ToLower().EndsWith(".preview.flv")
                        || file.ToLower().EndsWith(".preview.jpg"))
                    {
                        continue;
                    }
                    File.Copy(file, Path.Combine(curPath, Path.GetFileName(file)), true);
                }

            }
        }

        /// <summary>
        /// 获得一个图片尺寸
        /// </summary>
        /// <param name="request">请求对象</param>
        /// <param name="response">响应对象</param>
        private void GetPictureSize(HttpRequest request, HttpResponse response)
        {
            // Replies with {"width":…,"height":…} for the mapped image. A missing file leaves
            // First false without a message. A path failing CheckSecurityPath, or content that is
            // not an image, puts the exception message in Second.
            string src = request.Params.Get("src");
            src = request.MapPath(src);
            ResponseModel result = new ResponseModel();
            result.First = false;
            try
            {
                if (!SecurityTool.CheckSecurityPath(src))
                    throw new Exception(Translate("path is not valid"));
                if (File.Exists(src))
                {
                    using (FileStream fileStream = File.OpenRead(src))
                    {
                        Image img = Image.FromStream(fileStream);
                        JObject jObject = new JObject();
                        jObject["width"] = img.Width;
                        jObject["height"] = img.Height;
                        result.Second = jObject;
                        result.First = true;
                    }
                }
            }
            catch (Exception ex)
            {
                result.Second = ex.Message;
            }
            finally
            {
                ResponseWrite(result);
            }
        }

        /// <summary>
        /// True when the user's permission list holds "resource_ViewOthers" exactly. The check is
        /// case-sensitive and makes one ServiceManager and FindPermission call each time.
        /// </summary>
        public bool IfViewAllResourcePower(UserModel user)
        {
            bool temp = false;
            UserService proUser = ServiceManager.GetByType(typeof(UserService)) as UserService;
            List<string> permissions=proUser.FindPermission(user.Id);
            foreach (string per in permissions)
            {
                if (per == "resource_ViewOthers")
                {
                    temp = true;
                    break;
                }    
            }
            return temp;
        }

        /// <summary>
        /// Compares with the names of users managed by the session login, with an exact,
        /// case-sensitive match. Callers pass path segments, since a user's folder is
        /// "/opt/resources/" plus their name.
        /// </summary>
        public bool IfUserSubName(string userName)
        {
            bool temp = false;
            List<string> userSubIds = GetCurrentUserSubUserIds();//当前登录账号管理的子账号的Id列表
            List<UserModel> subUserGroup = GetCurrentUserSubUserMsg(userSubIds);
            foreach (UserModel msg in subUserGroup)   
            {
                if (msg.Name == userName)
                {
                    temp = true;
                    break;
                }
            }
            return temp;
        }

        /// <summary>
        /// Returns the names of the session login's sub-users, plus the system user names when
        /// admin is true; these flag user root folders at the resource root.
        /// </summary>
        public List<string> GetUserGroupName(bool admin)
        {
            List<string> names = new List<string>();
            List<string> userSubIds = GetCurrentUserSubUserIds();
            List<UserModel> userGroup =GetCurrentUserSubUserMsg(userSubIds);
            foreach (UserModel um in userGroup)
            {
                names.Add(um.Name);
            }
            if (admin)
            {
                List<string> sysName = SystemUserConfiguration.GetSystemUserName();
                names.AddRange(sysName);
            }
            return names;
        }

        /// <summary>
        /// Judge whether the path is the directory itself or inside it
        /// </summary>
        private bool IsInDirectory(string path, string dir)
        {
            // Rejects any ".." segment under either separator, then requires an exact match or dir
            // followed by "/". "/opt/resources/u10/x" is not inside "/opt/resources/u1", because
            // the character after the prefix must be '/'.
            return !path.Split('/', '\\').Contains("..") && (path == dir || path.StartsWith(dir + "/"));
        }

        /// <summary>
        /// Judge whether the user may operate on the resource path
        /// </summary>
        private bool HasResourcePathPower(UserModel user, string path)
        {
            // Works on virtual paths. Privileged users pass any path without "..". Others need
            // "/opt/resources/<name>/…", where name is their own or a sub-user's:
            // "/opt/resources/u2/a.jpg" splits into "", "opt", "resources", "u2", "a.jpg".
            // "/opt/resources/u1" alone (four parts) also passes; "/opt/resources" (three parts)
            // does not.
            if (user == null || string.IsNullOrEmpty(path) || path.Split('/', '\\').Contains(".."))
                return false;
            if (SystemUserConfiguration.HasAccount(user.Account) || IfViewAllResourcePower(user))
                return true;
            string[] userPath = path.Split('/');
            return userPath.Length > 3 && userPath[0] == "" && userPath[1] == "opt" && userPath[2] == "resources"
                && (userPath[3] == user.Name || IfUserSubName(userPath[3]));
        }

        /// <summary>
        /// 保存资源的信息到资源表//
        /// </summary>
        /// <param name="sourcePath"></param>
        /// <param name="targetPath"></param>
        private void SaveResource(string sourcePath, string targetPath)
        {
            // Ensures a record exists for a copied file. An existing record for the target is only
            // set to State 1 and saved. Otherwise sidecars are skipped, and a new record gets a
            // category from the extension; videos also get a duration, taken from the source
            // record when positive or else from probing the copy.
            if (!File.Exists(targetPath))
                return;
            decimal duration = 0;
            ResourceModel resource = ResourceService.Find(ToVisualPath(targetPath));
            if (resource == null)
            {
                /*添加新资源*/
                var fileInfo = new FileInfo(targetPath);
                // .hash, .preview.flv and .preview.jpg copies get no record; a .preview.mp4 copy
                // is not in this list and is recorded like any other video.
                if (fileInfo.Extension == ".hash" || fileInfo.Name.EndsWith(".preview.flv") || fileInfo.Name.EndsWith(".preview.jpg"))
                {
                    return;
                }

                UserModel user = HttpContext.Current.Session["USER"] as UserModel;
                string category = "";
                if (IsVideoFile(fileInfo.Name))
                {
                    category = "video";
                    ResourceModel srcResource = ResourceService.Find(ToVisualPath(sourcePath));
                    double seconds = 0;
                    ExtResouceGridModel model = new ExtResouceGridModel();
                    if (srcResource != null)
                    {
                        if (srcResource.Duration > 0)
                        {
                            duration = srcResource.Duration;
                        }
                        else
                        {
                            GetVideoOrMusicLength(targetPath, model);
                            seconds = GetSeconds(model.Duration);
                            duration = Convert.ToDecimal(seconds);
                        }
                    }
                    else
                    {
                        GetVideoOrMusicLength(targetPath, model);
                        seconds = GetSeconds(model.Duration);
                        duration = Convert.ToDecimal(seconds);
                    }
                }
                else if (IsMusicFile(fileInfo.Name))
                {
                    category = "audio";
                }
                else if (IsDocumentFile(fileInfo.Name))
                {
                    category = "document";
                }
                else if (IsPictureFile(fileInfo.Name))
                {
                    category = "picture";
                }
                // ModifyUser is empty when no user is in session.
                resource = NewResourceModel(ToVisualPath(targetPath), fileInfo.Length, category, user == null ? "" : user.Name, duration);

            }
            resource.State = 1;
            ResourceService.Save(resource);
        }


        /// <summary>
        /// 获得视频或音频文件的尺寸
        /// </summary>
        /// <param name="fileName">视频或音频文件路径</param>
        private void GetVideoOrMusicLength(string fileName, ExtResouceGridModel gm)
        {
            // Probes fileName with ffmpeg "-i" and parses its standard error. The text after the
            // last "Duration: " gives the duration, so "Duration: 00:03:25.04," yields "00:03:25",
            // and VideoResolution supplies gm.Resolution when it finds one. A missing file starts
            // no process, and "00:00:00" is treated as unknown, leaving gm.Duration unchanged.
            string time = "";
            using (System.Diagnostics.Process process = new System.Diagnostics.Process())
            {
                HttpRequest request = HttpContext.Current.Request;

                process.StartInfo.UseShellExecute = false;
                process.StartInfo.ErrorDialog = false;
                process.StartInfo.RedirectStandardError = true;
                process.StartInfo.CreateNoWindow = false;
                process.StartInfo.FileName = WebConfiguration.FfmpegPath;
                if (File.Exists(fileName))
                {
                    process.StartInfo.Arguments = " -i \"" + fileName + "\"";
                    process.Start();
                    StreamReader reader = process.StandardError; //截取输出流
                    // WaitForExit waits at most one second; ReadToEnd then blocks until ffmpeg
                    // closes its error stream.
                    process.WaitForExit(1000);
                    string output = reader.ReadToEnd();   //从流中读取字
                    if (!string.IsNullOrEmpty(output))
                    {
                        string match = VideoResolution(output);
                        output = output.Substring(output.LastIndexOf("Duration: ") + "Duration: ".Length, "00:00:00".Length);
                        time = output;
                        if (!string.IsNullOrEmpty(match))
                        {
                            gm.Resolution = match;
                        }
                    }
                    process.Close();
                }

            }
            if (time != "00:00:00")
            {
                gm.Duration = time;
            }
        }

        /// <summary>
        /// 获取总时长秒
        /// </summary>
        /// <param name="duration">时长</param>
        private double GetSeconds(string duration)
        {
            try
            {
                // Parses "00:03:25" as that time on the current date and subtracts midnight of
                // today, giving 205 seconds. Text that does not parse, such as "unknow", gives 0.
                DateTime d = DateTime.Now.Date;

                if (DateTime.TryParse(duration, out d))
                {
                    TimeSpan t1 = TimeSpan.FromTicks(d.Ticks);
                    TimeSpan t2 = TimeSpan.FromTicks(DateTime.Now.Date.Ticks);
                    TimeSpan t3 = t1.Subtract(t2);
                    return t3.TotalSeconds;
                }

                return 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }
    }
}
