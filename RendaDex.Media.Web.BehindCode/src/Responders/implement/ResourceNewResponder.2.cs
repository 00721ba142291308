/*
 * Handles resource-library requests: listing, uploading, copying, renaming, deleting and zipping
 * files and folders under the site path "/opt/resources". Virtual paths are mapped to disk with
 * MapPath, and each folder directly under that root is the root folder of the user with that Name.
 * Access checks allow a path inside the caller's own folder, or inside folders of users that
 * IfUserSubName accepts. Configured system accounts and holders of "resource_ViewOthers" may use
 * any path. Changes keep ResourceModel rows, sidecar files (.hash, .preview.*, .convert folders),
 * and PlayerUpdateTask rows under the configured "update" path in step with the disk, and most
 * actions write an action log. Replies are a ResponseModel with First as the success flag; Upload
 * writes "true" or "false" instead, and download streams the file.
 */
namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    using RendaDex.Media.Constant;
    using RendaDex.Media.Model;
    using RendaDex.Media.Model.DB;
    using RendaDex.Media.Model.File;
    using RendaDex.Media.Model.Web;
    using RendaDex.Media.Serialization;
    using RendaDex.Media.Service;
    using RendaDex.Media.Web.BehindCode.Utility;
    using ICSharpCode.SharpZipLib.Zip;
    using ICSharpCode.SharpZipLib.Zip.Compression;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Diagnostics;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Web;
    using System.Web.SessionState;
    public partial class ResourceNewResponder : BaseResponder, IResponder
    {
        public string ID
        {
            // Key that the request dispatcher matches against this responder.
            get { return "ResourceNewResponder"; }
        }

        /// <summary>
        /// Each service property fetches the instance from ServiceManager on every access; nothing
        /// is cached in this class.
        /// </summary>
        private ResourceService ResourceService
        {
            get { return ServiceManager.GetByType(typeof(ResourceService)) as ResourceService; }
        }
        private ProgramService ProgramService
        {
            get { return ServiceManager.GetByType(typeof(ProgramService)) as ProgramService; }
        }
        private Service.PlayerUpdateTaskService PlayerUpdateTaskService
        {
            get { return ServiceManager.GetByType(typeof(Service.PlayerUpdateTaskService)) as Service.PlayerUpdateTaskService; }
        }

        //Resource IsDelete Record
        public Service.RecycleBinService recycleBinService
        {
            get { return ServiceManager.GetByType(typeof(Service.RecycleBinService)) as Service.RecycleBinService; }
        }



        /// <summary>
        /// The action is trimmed and lowercased before matching, so "ListDirectory " still matches.
        /// A null action matches no case, and nothing is written. "copy" is handled by Past.
        /// </summary>
        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;

            string action = request.Params.Get("action");
            if (action != null)
            {
                action = action.Trim().ToLower();
            }

            switch (action)
            {
                case "listdirectory":
                    ListDirectory(request, response);
                    break;
                case "delete":
                    DeleteFile(request, response);
                    break;
                case "setoptions":
                    SetOptions(request, response);
                    break;
                case "getoptions":
                    GetOptions(request, response);
                    break;
                case "upload":
                    Upload(request, response);
                    break;
                case "createdirectory":
                    CreateDirectory(request, response);
                    break;
                case "deletedirectory":
                    DeleteDirectory(request, response);
                    break;
                case "renamedirectory":
                    RenameDirectory(request, response);
                    break;
                case "renamefile":
                    RenameFile(request, response);
                    break;
                case "getall":
                    GetAll(request, response);
                    break;
                case "download":
                    DownLoadSingleFile(request, response);
                    break;
                case "generatedownloadfile":
                    GenerateDownloadFile(request, response);
                    break;
                case "picturesize":
                    GetPictureSize(request, response);
                    break;
                case "copy":
                    Past(request, response);
                    break;
            }
        }



        /// <summary>
        /// Soft-deletes resources. "data" is a JSON array of virtual paths, and each path that has
        /// a ResourceModel row gets a RecycleBinModel pointing at that row's Id. The file and the
        /// resource row stay in place; listings hide them later through GetRecycleBinFiles. Paths
        /// without a row are skipped silently, but the log line still lists every requested path.
        /// With no session user, the first matching resource throws a NullReferenceException when
        /// CreateUserId is read.
        /// </summary>
        private void DeleteFile(HttpRequest request, HttpResponse response)
        {
            // One timestamp is taken up front so every record from this request has the same
            // CreateTime.
            DateTime temp = DateTime.Now;
            UserModel userModel = HttpContext.Current.Session["USER"] as UserModel;
            string _data = request.Params.Get("data");
            List<string> paths = JsonHelper.DeserializeObject<List<string>>(_data);
            ResponseModel res = new ResponseModel();


            List<RecycleBinModel> models = new List<RecycleBinModel>();

            foreach (var item in paths)
            {
                ResourceModel resource = this.ResourceService.Find(item);
                // 2016.04.27 修改Resource删除机制为只将删除记录写入RecycleBin，而不删除实际Resource
                if (resource != null)
                {
                    RecycleBinModel recycleBin = new RecycleBinModel();
                    recycleBin.RecycleType = resource.Category;
                    recycleBin.ObjIdStr = string.Empty;
                    recycleBin.ObjIdNumber = resource.Id;
                    recycleBin.ModifyTime = null;
                    recycleBin.ModifyUserId = string.Empty;
                    recycleBin.CreateTime = temp;
                    recycleBin.CreateUserId = userModel.Id;
                    models.Add(recycleBin);
                }
            }

            // Called even when no path matched, i.e. with an empty list; First is whatever the
            // service returns.
            res.First = this.recycleBinService.Add(models);

            // First must hold a bool here, because the cast throws on anything else.
            if ((bool)res.First)
            {
                this.ProgramService.AddActionLog(new ActionLogModel
                {
                    Actions = string.Format("{0}:\"{1}\"", Translate("Delete"), string.Join("\",\"", paths.ToArray())),
                    Ip = ClientTool.GetIpAddress(),
                    Time = System.DateTime.Now,
                    Type = "resourceLog",
                    Account = userModel.Account,
                    UserName = userModel.Name
                });
            }

            this.ResponseWrite(res, false);
        }

        /// <summary>
        /// Returns the two upload-related switches from WebConfiguration as one object. An
        /// exception while reading them sets First to false.
        /// </summary>
        private void GetOptions(HttpRequest request, HttpResponse response)
        {
            ResponseModel resModel = new ResponseModel();
            resModel.First = true;
            try
            {
                resModel.Second = new
                {
                    ConvertVideoToMp4 = WebConfiguration.ConvertVideoToMp4,
                    CompressPictureSize = WebConfiguration.CompressPictureSize
                };
            }
            catch
            {
                resModel.First = false;
            }

            this.ResponseWrite(resModel, false);
        }

        /// <summary>
        /// Lists one tree level for the client. Access depends on the caller. System and view-all
        /// users see any path. Others asking for "/opt/resources" itself are redirected to their
        /// own folder. Otherwise the path must lie in the caller's folder, or in the folder of the
        /// user named by its fourth segment if IfUserSubName accepts that user. With no session
        /// user the reply has First = false and no data.
        /// </summary>
        private void ListDirectory(HttpRequest request, HttpResponse response)
        {
            ResponseModel resModel = new ResponseModel();
            string sourceDir = "/opt/resources";
            //Get form user login information
            UserModel userModle = HttpContext.Current.Session["USER"] as UserModel;
            //Used to store the path of the current user resources root folder
            string UserDir = string.Empty;
            //Initialize first
            resModel.First = false;
            //user allow list file types
            string allowTypes = request.Params.Get("allowtypes");
            //js send directory path
            string directory = request.Params.Get("directory");

            if (userModle != null)
            {
                UserDir = sourceDir + "/" + userModle.Name;
                //admin or constant super user can view all resources at all level path
                if (SystemUserConfiguration.HasAccount(userModle.Account) || IfViewAllResourcePower(userModle))
                {
                    resModel.First = true;
                }
                else if (directory == sourceDir)
                {
                    resModel.First = true;
                    directory = UserDir;
                }
                //Only of the current user root directory and its subdirectories to view
                else if (IsInDirectory(directory, UserDir))
                {
                    resModel.First = true;
                }
                else
                {
                    try
                    {
                        //get user name
                        string[] userPath = directory.Split('/');
                        // "/opt/resources/bob/x" splits into "", "opt", "resources", "bob", "x",
                        // so index 3 is the user folder name. A shorter path throws here; the
                        // empty catch leaves First false.
                        string tempUserName = userPath[3];
                        //Compare whether the user is a member of their own
                        if (IfUserSubName(tempUserName))
                        {
                            UserDir = sourceDir + "/" + tempUserName;
                            if (IsInDirectory(directory, UserDir))
                            {
                                resModel.First = true;
                            }
                        }
                        else
                        {
                            resModel.First = false;
                        }
                    }
                    catch { }
                }
                //whether has authority
                if (resModel.First.Equals(true))
                {
                    // UserDir is the caller's own folder or the accepted member's folder, and it
                    // is created on demand so that a new user's first listing does not fail.
                    string UserPhysicalPath = request.MapPath(UserDir);
                    //If the current user resources root directory is not exist
                    if (!Directory.Exists(UserPhysicalPath))
                    {
                        Directory.CreateDirectory(UserPhysicalPath);
                    }

                    // "listFile" must be sent; a missing value makes ToLower throw, and nothing
                    // here catches it.
                    bool IsListFile = (request.Params.Get("listFile").ToLower() == "true");
                    //Get the list of id resource was deleted from the database
                    List<string> recycleBinResourceIDs = ResourceService.GetRecycleBinFiles(directory, true);

                    List<ExtTreeNodeModel> treeNodeModelList = GetChildren(directory, IsListFile, allowTypes);
                    if (treeNodeModelList != null && treeNodeModelList.Count > 0 && recycleBinResourceIDs.Count > 0)
                    {
                        // File nodes carry their resource Id as a string in resourceID, so this
                        // drops files that have a recycle-bin record.
                        IEnumerable<ExtTreeNodeModel> list = treeNodeModelList.Where<ExtTreeNodeModel>(i => !recycleBinResourceIDs.Contains(i.resourceID));
                        if (list != null)
                            treeNodeModelList = list.ToList<ExtTreeNodeModel>();
                    }
                    resModel.Second = treeNodeModelList;
                }
            }
            this.ResponseWrite(resModel, false);
        }

        /// <summary>
        /// Returns only the immediate subfolders as non-leaf nodes. Each Id is the site-relative
        /// path: the MapPath("/") prefix is cut off and backslashes are turned into '/'. With a
        /// site root of C:\site\, the folder C:\site\opt\resources\bob gets the Id
        /// "/opt/resources/bob".
        /// </summary>
        private List<ExtTreeNodeModel> GetChildrenJustRoot(string directory)
        {
            string rootPath = HttpContext.Current.Server.MapPath("/");
            string path = HttpContext.Current.Server.MapPath(directory);


            List<ExtTreeNodeModel> treeNodes = new List<ExtTreeNodeModel>();
            string[] directories = Directory.GetDirectories(path, "*", SearchOption.TopDirectoryOnly);

            foreach (var item in directories)
            {
                string text = Path.GetFileName(item);

                ExtTreeNodeModel etm = new ExtTreeNodeModel();
                etm.Leaf = false;
                etm.Text = text;
                etm.Id = "/" + item.Substring(rootPath.Length).Replace("\\", "/");
                treeNodes.Add(etm);
            }

            return treeNodes;
        }



        /// <summary>
        /// Get the child folders of a directory without checking permissions
        /// </summary>
        /// <param name="directory"></param>
        /// <returns></returns>
        private List<ExtTreeNodeModel> GetChildren(string directory)
        {

            // Builds node Ids the same way as GetChildrenJustRoot, by cutting the site root prefix
            // off each physical folder path.
            string rootPath = HttpContext.Current.Server.MapPath("/");
            string path = HttpContext.Current.Server.MapPath(directory);

            List<ExtTreeNodeModel> treeNodes = new List<ExtTreeNodeModel>();
            // Directory.GetDirectories without a SearchOption lists only the top level, so this
            // matches GetChildrenJustRoot apart from the explicit pattern.
            string[] directories = Directory.GetDirectories(path);
            foreach (var item in directories)
            {
                ExtTreeNodeModel node = new ExtTreeNodeModel();
                node.Leaf = false;
                node.Text = Path.GetFileName(item);
                node.Id = "/" + item.Substring(rootPath.Length).Replace("\\", "/");
                treeNodes.Add(node);
            }
            return treeNodes;
        }


        /// <summary>
        /// Get the resource files and folders of a directory as tree nodes
        /// Discard recycle files
        /// Add the root folders of the users the current user may see
        /// </summary>
        /// <param name="directory"></param>
        /// <param name="listFile"></param>
        /// <param name="allowTypes"></param>
        /// <returns></returns>
        private List<ExtTreeNodeModel> GetChildren(string directory, bool listFile, string allowTypes = "all")
        {
            // Builds one tree level. Filtering is off for a null, empty or "all" allowTypes.
            // Otherwise allowTypes is split on ',' or '|' and compared exactly with the lowercased
            // extension, including its dot. So ".mp4|.jpg" keeps only MP4 and JPG files, while
            // "mp4" matches nothing. Folders are never filtered.
            bool allowFilter = false;
            bool bakPreview = false;
            if (string.IsNullOrEmpty(allowTypes) || allowTypes == "all")
                allowFilter = false;
            else
                allowFilter = true;

            // Folders under the configured "update" path hold update packages; their files get the
            // extra upload details below.
            if (directory.StartsWith(SystemPathConfiguration.GetByName("update")))
            {
                bakPreview = true;
            }

            string[] types = allowTypes.Split(',', '|');

            string rootPath = HttpContext.Current.Server.MapPath("/");
            string path = HttpContext.Current.Server.MapPath(directory);
            //save resource tree node model of list
            List<ExtTreeNodeModel> treeNodes = new List<ExtTreeNodeModel>();
            //When the path does not exist the path will be created, 2016.08.07
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            //geting file list
            if (listFile)
            {
                string[] files = Directory.GetFiles(path);
                foreach (var item in files)
                {
                    // Hash and preview sidecars are hidden; only source files become nodes.
                    if (!item.ToLower().EndsWith(".hash") && !item.ToLower().EndsWith(".preview.flv") && !item.ToLower().EndsWith(".preview.jpg"))
                    {
                        try
                        {
                            // Builds the .hash sidecar for files that lack one; failures are
                            // ignored so that one bad file does not stop the listing.
                            string hashFile = item + ".hash";
                            if (!File.Exists(hashFile))
                            {
                                ServerTool.GetOrBuildFileHash(item);
                            }
                        }
                        catch { }

                        ExtTreeNodeModel node = new ExtTreeNodeModel();                       
                        node.resourceID = "0";
                        //Add determined file exist from database, 2016.08.07
                        ResourceModel resource = ResourceService.Find(ToVisualPath(item));
                        if (resource == null)
                        {
                            continue;
                        }
                        if (resource.State != 1)
                        {
                            continue;
                        }
                        node.resourceID = resource.Id.ToString();
                        node.Leaf = true;
                        node.Text = Path.GetFileName(item);
                        node.Type = Path.GetExtension(item).ToLower();
                        node.Duration = resource.Duration.ToString();
                        node.Category = resource.Category.ToString();
                        //For update packages, attach the upload time, user and remark, 2016.08.21
                        if (bakPreview)
                        {
                            // The key is directory + "/" + name. This matches the PackageName that
                            // Upload stores, which has its backslashes turned into '/'.
                            string packageName = string.Format("{0}/{1}", directory, node.Text);
                            Model.DB.PlayerUpdateTaskModel taskModel = PlayerUpdateTaskService.FindByPackageName(packageName);
                            if (taskModel != null)
                            {
                                // Bak0 gets the task's creation time, Bak1 the uploader's account
                                // (as set by Upload) and Bak2 the remark.
                                node.Bak0 = taskModel.CreateTime.ToString();
                                node.Bak1 = taskModel.Bak1;
                                node.Bak2 = taskModel.Remark;
                            }
                        }
                        if (allowFilter)
                        {
                            if (types.Contains(node.Type))
                                treeNodes.Add(node);
                            else
                                continue;
                        }
                        else
                            treeNodes.Add(node);
                    }
                }
            }
            //geting directory list
            string[] directories = Directory.GetDirectories(path);
            // ".convert" folders hold document conversion output from Upload and are hidden from
            // the tree.
            directories = directories.Where<string>(d => !d.EndsWith(".convert")).ToArray<string>();
            //////////////////////////////////////////////////////////////////////////
            //这里用来识别当前登录用户的根目录,2016.08.06
            UserModel userModle = HttpContext.Current.Session["USER"] as UserModel;
            // Assumes a session user. ListDirectory only calls this after checking for one; any
            // other caller without one would get a NullReferenceException.
            string UserDir = "/opt/resources/" + userModle.Name;
            //初始化本地文件列表
            List<string> CurrentGroupUserList = new List<string>();
            //如果当前目录是资源根目录，需要判断当前用户的角色，，GetUserGroupName()方法已经判断了用户角色，此处需要排除同名文件夹，2016.08.06
            if (path == HttpContext.Current.Request.MapPath("/opt/resources"))
            {
                if (SystemUserConfiguration.HasAccount(userModle.Account) ||IfViewAllResourcePower(userModle))
                {
                    CurrentGroupUserList = GetUserGroupName(true);
                }
            }
            //定义当前文件夹名字
            string directoryName = null;

            foreach (var item in directories)
            {
                ExtTreeNodeModel node = new ExtTreeNodeModel();
                node.Leaf = false;
                directoryName = Path.GetFileName(item);
                node.Text = directoryName;
                node.Id = "/" + item.Substring(rootPath.Length).Replace("\\", "/");
                node.Type = "folder";
                if (CurrentGroupUserList.Contains(directoryName))
                {
                    node.UserRootFolder = true;
                }
                treeNodes.Add(node);


            }
            //This method does not add the root directory of the user's own belongings with the program
            //2016.08.03
            //Case that the current path is not resource root directory, user is not super user
            if (!SystemUserConfiguration.HasAccount(userModle.Account)&&!IfViewAllResourcePower(userModle) && UserDir == directory)
            {


                //User member list
                List<string> userList = new List<string>();
                //Obtain the list according to the user's role information
                if (IfViewUserGroupResourcePower(userModle))
                {
                    // With group-view permission the list is the caller's sub-users. Otherwise it
                    // holds only the caller, whom the Id check below skips, so no extra folders
                    // are added.
                    userList = GetCurrentUserSubUserIds();
                }
                else
                {
                    userList.Add(userModle.Id);
                }
                //Organization list of resource root directory
                if (userList.Count > 0)
                {
                    // When an ordinary user opens their own root folder, each other listed user's
                    // root folder is appended as an extra node, and created on disk if missing.
                    // This is how group members' folders become reachable from the user's own
                    // root. A failure for one user skips only that user.
                    List<UserModel> userModelList = GetCurrentUserSubUserMsg(userList);

                    foreach (var item in userModelList)
                    {
                        if (item.Id != userModle.Id)
                        {
                            string UserDir2 = "/opt/resources/" + item.Name;
                            try
                            {
                                
                                string UserPhysicalPath2 = HttpContext.Current.Request.MapPath(UserDir2);
                                //If the current user resources root directory is not exist, it will create try
                                if (!Directory.Exists(UserPhysicalPath2))
                                {
                                    Directory.CreateDirectory(UserPhysicalPath2);
                                }
                                ExtTreeNodeModel node = new ExtTreeNodeModel();
                                node.Leaf = false;
                                node.Text = item.Name;
                                //由于添加了“/”,在js中的文件处理时会出现问题，所以需要重新定义节点的路径
                                node.Id = UserDir2;
                                node.Type = "folder";
                                node.UserRootFolder = true;
                                treeNodes.Add(node);
                            }
                            catch { }
                        }

                    }
                }
            }

            return treeNodes;
        }


        /// <summary>
        /// Get resource sourc response data
        /// Comply with json format requirements, return type List<Model.Web.ExtTreeNodeModel>
        /// </summary>
        /// <param name="directory">Resource response directory</param>
        /// <param name="listFile">Bool of whether list file for return</param>
        /// <param name="allowTypes">File extension</param>
        /// <returns></returns>
        private List<ExtTreeNodeModel> GetChildrenSourceServer(string directory, bool listFile, string allowTypes = "all")
        {
            // Works like GetChildren, but reads file and folder names from SourceUtility using the
            // virtual directory, without MapPath. It does no database lookup, no hash building and
            // no update-task details. A folder node's Id is the returned path with backslashes
            // turned into '/', with no root prefix cut off.
            bool allowFilter = false;
            if (string.IsNullOrEmpty(allowTypes) || allowTypes == "all")
                allowFilter = false;
            else
                allowFilter = true;

            string[] types = allowTypes.Split(',', '|');

            //save resource tree node model of list
            List<ExtTreeNodeModel> treeNodes = new List<ExtTreeNodeModel>();
            //geting file list of current resource directory, 2016.08.11
            if (listFile)
            {
                string[] files = SourceUtility.GetFiles(directory);
                foreach (var item in files)
                {
                    if (!item.ToLower().EndsWith(".hash") && !item.ToLower().EndsWith(".preview.flv") && !item.ToLower().EndsWith(".preview.jpg"))
                    {
                        ExtTreeNodeModel node = new ExtTreeNodeModel();
                        node.Leaf = true;
                        node.Text = Path.GetFileName(item);
                        node.Type = Path.GetExtension(item).ToLower();
                        if (allowFilter)
                        {
                            if (types.Contains(node.Type))
                                treeNodes.Add(node);
                            else
                                continue;
                        }
                        else
                            treeNodes.Add(node);
                    }
                }
            }
            //geting directory, 2016.08.11
            string[] directories = SourceUtility.GetDirectories(directory);
            directories = directories.Where<string>(d => !d.EndsWith(".convert")).ToArray<string>();

            //Judge resource root directory or not, 2016.08.06
            UserModel userModle = HttpContext.Current.Session["USER"] as UserModel;
            string UserDir = "/opt/resources/" + userModle.Name;
            //初始化本地文件列表
            List<string> CurrentGroupUserList = new List<string>();
            //如果当前目录是资源根目录，需要判断当前用户的角色，，GetUserGroupName()方法已经判断了用户角色，此处需要排除同名文件夹，2016.08.06
            if (directory == "/opt/resources")
            {
                if (SystemUserConfiguration.HasAccount(userModle.Account) || IfViewAllResourcePower(userModle))
                {
                    CurrentGroupUserList = GetUserGroupName(true);
                }
            }
            //定义当前文件夹名字
            string directoryName = null;

            foreach (var item in directories)
            {
                ExtTreeNodeModel node = new ExtTreeNodeModel();
                node.Leaf = false;
                directoryName = Path.GetFileName(item);
                node.Text = directoryName;
                node.Id = item.Replace("\\", "/");
                node.Type = "folder";
                if (CurrentGroupUserList.Contains(directoryName))
                {
                    node.UserRootFolder = true;
                }
                treeNodes.Add(node);


            }
            //This method does not add the root directory of the user's own belongings with the program
            //2016.08.03
            //Case that the current path is not resource root directory, user is not super user
            if (!SystemUserConfiguration.HasAccount(userModle.Account) && !IfViewAllResourcePower(userModle) && UserDir == directory)
            {


                //User member list
                List<string> userList = new List<string>();
                //Obtain the list according to the user's role information
                if (IfViewUserGroupResourcePower(userModle))
                {
                    userList = GetCurrentUserSubUserIds();
                }
                else
                {
                    userList.Add(userModle.Id);
                }
                //Organization list of resource root directory
                if (userList.Count > 0)
                {
                    // Same member-folder step as in GetChildren: an ordinary user at their own
                    // root gets every other listed user's root folder appended.
                    List<UserModel> userModelList = GetCurrentUserSubUserMsg(userList);

                    foreach (var item in userModelList)
                    {
                        if (item.Id != userModle.Id)
                        {
                            string UserDir2 = "/opt/resources/" + item.Name;
                            try
                            {

                                string UserPhysicalPath2 = HttpContext.Current.Request.MapPath(UserDir2);
                                //If the current user resources root directory is not exist, it will create try
                                if (!Directory.Exists(UserPhysicalPath2))
                                {
                                    Directory.CreateDirectory(UserPhysicalPath2);
                                }

                                ExtTreeNodeModel node = new ExtTreeNodeModel();
                                node.Leaf = false;
                                node.Text = item.Name;
                                //由于添加了“/”,在js中的文件处理时会出现问题，所以需要重新定义节点的路径
                                node.Id = UserDir2;
                                node.Type = "folder";
                                node.UserRootFolder = true;
                                treeNodes.Add(node);
                            }
                            catch { }
                        }

                    }
                }
            }

            return treeNodes;
        }

        /// <summary>
        /// 获取目录与文件组合列表
        /// </summary>
        /// <returns></returns>
        private void GetAll(HttpRequest request, HttpResponse response)
        {
            // Grid version of ListDirectory. It reads "path" and an optional "fileName" filter and
            // applies the same access rules. When access is denied or there is no session user,
            // First is left unset and Second is empty. Third is always 0.
            ResponseModel resModel = new ResponseModel();
            string sourceDir = "/opt/resources";
            //Get form user login information
            UserModel userModle = HttpContext.Current.Session["USER"] as UserModel;
            //Used to store the path of the current user resources root folder
            string UserDir = string.Empty;
            //js send directory path
            string directory = request.Params.Get("path");
            // path2 keeps the virtual path as sent. It is used for the recycle-bin lookup even
            // when directory is redirected to the user's own folder or later mapped to disk.
            string path2 = request.Params.Get("path");
            string fileName = request.Params.Get("fileName");

            if (userModle != null)
            {

                UserDir = sourceDir + "/" + userModle.Name;
                //admin or constant super user can view all resources at all level path
                if (SystemUserConfiguration.HasAccount(userModle.Account) ||IfViewAllResourcePower(userModle))
                {
                    resModel.First = true;
                }
                else if (directory == sourceDir)
                {
                    resModel.First = true;
                    directory = UserDir;
                }
                //Only of the current user root directory and its subdirectories to view
                else if (IsInDirectory(directory, UserDir))
                {
                    resModel.First = true;
                }
                else
                {
                    try
                    {
                        //get user name
                        string[] userPath = directory.Split('/');
                        string tempUserName = userPath[3];
                        //Compare whether the user is a member of their own
                        if (IfUserSubName(tempUserName))
                        {
                            UserDir = sourceDir + "/" + tempUserName;
                            if (IsInDirectory(directory, UserDir))
                            {
                                resModel.First = true;
                            }
                        }
                        else
                        {
                            resModel.First = false;
                        }
                    }
                    catch { }
                }
            }
            // This check sits outside the session-user block; without a user, First was never set
            // to true, so nothing is listed.
            if (resModel.First.Equals(true))
            {
                string UserPhysicalPath = request.MapPath(UserDir);
                //If the current user resources root directory is not exist
                if (!Directory.Exists(UserPhysicalPath))
                {
                    Directory.CreateDirectory(UserPhysicalPath);
                }

                // From here on, directory is a physical path.
                directory = HttpContext.Current.Server.MapPath(directory);
                if (!Directory.Exists(directory))
                {
                    resModel.First = false;
                    resModel.Second = null;
                    this.ResponseWrite(resModel, false);
                    return;
                }
                int total = 0;
                try
                {
                    //获取已经删除的资源文件集合
                    List<string> recycleBinFiles = ResourceService.GetRecycleBinFiles(path2, false);
                    List<ExtResouceGridModel> result = GetDirectoryAndFile(directory, fileName, path2);
                    if (result.Count > 0 && recycleBinFiles.Count > 0)
                    {
                        // Only the grid path is lowercased, so a row is dropped only when the
                        // recycle list holds the same path in lowercase.
                        IEnumerable<ExtResouceGridModel> list = result.Where<ExtResouceGridModel>(i => !recycleBinFiles.Contains(i.Path.ToLower()));
                        if (list != null)
                            result = list.ToList<ExtResouceGridModel>();
                    }
                    resModel.Second = result;
                    resModel.First = true;
                    resModel.Third = total;
                }
                catch
                {
                    resModel.First = false;
                }
            }
            this.ResponseWrite(resModel, false);
        }

        /// <summary>
        /// Get the folders and files of a physical path as grid rows
        /// </summary>
        /// <param name="path"></param>
        /// <param name="fileName"></param>
        /// <param name="relativePath"></param>
        /// <returns></returns>
        private List<ExtResouceGridModel> GetDirectoryAndFile(string path, string fileName, string relativePath)
        {
            // Returns one row per matching folder and then per matching file, in that order,
            // excluding sidecars and ".convert" folders. An empty fileName lists everything. "abc"
            // becomes the pattern "*abc*". A null fileName yields "**", which also matches every
            // name.
            List<string> dataSoure = new List<string>();

            string filter = fileName == string.Empty ? "*" : "*" + fileName + "*";
            string[] directories = Directory.GetDirectories(path, filter, SearchOption.TopDirectoryOnly);
            directories = directories.Where<string>(directory => !directory.EndsWith(".convert")).ToArray<string>();

            string[] files = Directory.GetFiles(path, filter, SearchOption.TopDirectoryOnly);
            files = files.Where<string>(file => !file.ToLower().EndsWith(".hash") && !file.ToLower().EndsWith(".preview.flv") && !file.ToLower().EndsWith(".preview.jpg")).ToArray<string>();

            //merge folder and files
            dataSoure.AddRange(directories);
            dataSoure.AddRange(files);

            //query resource models array
            List<ExtResouceGridModel> result = new List<ExtResouceGridModel>();
            ExtResouceGridModel column = null;

            //这里用来识别当前登录用户的根目录,2016.08.06
            UserModel userModle = HttpContext.Current.Session["USER"] as UserModel;
            // Mixes separators on purpose. After the replacement below it reads
            // "\opt\resources\<name>", which can be matched as a suffix of the physical path.
            string UserDir = "/opt/resources\\" + userModle.Name;

            //如果当前目录是资源根目录，需要判断当前用户的角色，，GetUserGroupName()方法已经判断了用户角色，此处需要排除同名文件夹，2016.08.06
            if (path == HttpContext.Current.Request.MapPath("/opt/resources"))
            {
                if (SystemUserConfiguration.HasAccount(userModle.Account) || IfViewAllResourcePower(userModle))
                {
                    //角色列表
                    List<string> CurrentGroupUserList = GetUserGroupName(true);

                    string name = "";
                    foreach (var item in dataSoure)
                    {
                        // The name after the last backslash is matched against member and system
                        // user names to flag user root folders.
                        int index = item.LastIndexOf("\\");
                        if (index != -1)
                            name = item.Substring(index + 1);
                        if (CurrentGroupUserList.Contains(name))
                        {
                            column = GetColumn(item, path, true);
                        }
                        else
                        {
                            column = GetColumn(item, path, false);
                        }
                        if (column != null)
                            result.Add(column);
                    }
                }

            }
            else//响应当前公有目录/opt/resources/othername
            {
                foreach (var item in dataSoure)
                {

                    column = GetColumn(item, path, false);
                    if (column != null)
                        result.Add(column);
                }
            }
            //This method does not add the root directory of the user's own belongings with the program
            //2016.08.03
            //Case that the current path is not resource root directory, user is not super user
            UserDir = UserDir.Replace("/", "\\");
            // An ordinary user viewing their own root folder gets a row for each other listed
            // user's root folder, which is created if missing. For example,
            // C:\site\opt\resources\bob ends with "\opt\resources\bob".
            if (path.EndsWith(UserDir) && !SystemUserConfiguration.HasAccount(userModle.Account) &&!IfViewAllResourcePower(userModle))
            {
                //用户成员列表
                List<string> userList = new List<string>();
                //Obtain the list according to the user's role information
                if (IfViewUserGroupResourcePower(userModle))
                {
                    userList = GetCurrentUserSubUserIds();
                }
                else
                {
                    userList.Add(userModle.Id);
                }
                List<UserModel> userModelList = GetCurrentUserSubUserMsg(userList);
                foreach (var item in userModelList)
                {
                    //Organization list of resource root directory
                    try
                    {
                        if (item.Id != userModle.Id)
                        {
                            string UserPhysicalPath = HttpContext.Current.Request.MapPath("/opt/resources/" + item.Name);
                            //If the current user resources root directory is not exist, it will create try
                            if (!Directory.Exists(UserPhysicalPath))
                            {
                                Directory.CreateDirectory(UserPhysicalPath);
                            }
                            column = GetColumn(UserPhysicalPath, path, true);
                            result.Add(column);
                        }
                    }
                    catch { }

                }
            }
            return result;
        }

        /// <summary>
        /// Create resource column item
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        private ExtResouceGridModel GetColumn(string fileName, string path, bool userRootFolder)
        {
            // Builds one grid row. A file gets its size in bytes, its extension, its creation time
            // and a duration of "unknow". For video and audio files, the duration and resolution
            // are probed with ffmpeg. A folder gets its total size and Type "folder". A path that
            // is neither gives an empty row, and any exception gives null.
            try
            {
                ExtResouceGridModel column = new ExtResouceGridModel();
                if (File.Exists(fileName))
                {
                    FileInfo fileInfo = new FileInfo(fileName);

                    column.Name = fileInfo.Name;
                    column.Path = this.ToVisualPath(fileInfo.FullName);
                    column.Size = (float)fileInfo.Length;
                    column.Type = fileInfo.Extension;
                    column.UploadTime = fileInfo.CreationTime;
                    column.Duration = "unknow";
                    if (IsVideoFile(fileName) || IsMusicFile(fileName))
                    {
                        GetVideoOrMusicLength(fileName, column);
                    }
                }
                else if (Directory.Exists(fileName))
                {
                    DirectoryInfo directoryInfo = new DirectoryInfo(fileName);

                    column.Name = directoryInfo.Name;
                    column.Path = this.ToVisualPath(directoryInfo.FullName);
                    // Walks the whole subtree, so the cost grows with the number of files below.
                    column.Size = this.GetDirectorySize(fileName);
                    column.Type = "folder";
                    if (userRootFolder)
                        column.UserRootFolder = true;
                    column.UploadTime = directoryInfo.CreationTime;
                }
                return column;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Sums the lengths of every file below the folder, sidecars included, into a float. A
        /// float counts bytes exactly only up to 16,777,216; larger totals are rounded.
        /// </summary>
        private float GetDirectorySize(string directory)
        {
            float size = 0;

            string[] files = Directory.GetFiles(directory, "*", SearchOption.AllDirectories);
            foreach (var item in files)
            {
                FileInfo fileInfo = new FileInfo(item);
                size = size + fileInfo.Length;
            }
            return size;
        }
        /// <summary>
        /// Convert a physical path to the site path
        /// </summary>
        /// <param name="PhysicalPath"></param>
        /// <returns></returns>
        private string ToVisualPath(string PhysicalPath)
        {
            // Cuts the MapPath("/") prefix off and uses '/' separators; e.g.
            // C:\site\opt\resources\bob\a.mp4 becomes "/opt/resources/bob/a.mp4". The input must
            // lie under the site root, or the cut gives the wrong text or Substring throws.
            string rootPath = HttpContext.Current.Server.MapPath("/");
            string RegularPath = "/" + PhysicalPath.Substring(rootPath.Length).Replace("\\", "/");
            return RegularPath;
        }


        /// <summary>
        /// Saves posted files into remotePath after the same access rules as ListDirectory.
        /// Ordinary users posting to the library root are redirected to their own folder. Each file
        /// name is cleaned, and an existing file of that name is removed together with its resource
        /// row and .hash. The file is then handled by type: video, document, picture or other.
        /// Finally a resource row is inserted or updated. The reply is the plain text "true" or
        /// "false".
        /// </summary>
        private void Upload(HttpRequest request, HttpResponse response)
        {
            //成都版本添加上传文件身份验证限制,2016.08.06
            string sourceDir = "/opt/resources";
            //Get form user login information
            UserModel userModle = HttpContext.Current.Session["USER"] as UserModel;
            ResourceService resourceService = ServiceManager.GetByType(typeof(ResourceService)) as ResourceService;
            //Used to store the path of the current user resources root folder
            string UserDir = string.Empty;
            //js send directory path
            string directory = request.Params.Get("remotePath");

            //Initialize the return bool value of upload method
            bool success = false;

            if (userModle != null)
            {
                UserDir = sourceDir + "/" + userModle.Name;
                //admin or constant super user can view all resources at all level path
                if (SystemUserConfiguration.HasAccount(userModle.Account) ||IfViewAllResourcePower(userModle))
                {
                    success = true;
                }
                else if (directory == sourceDir)
                {
                    success = true;
                    directory = UserDir;
                }
                //Only of the current user root directory and its subdirectories to view
                else if (IsInDirectory(directory, UserDir))
                {
                    success = true;
                }
                else
                {
                    try
                    {
                        //get user name
                        string[] userPath = directory.Split('/');
                        string tempUserName = userPath[3];
                        //Compare whether the user is a member of their own
                        if (IfUserSubName(tempUserName))
                        {
                            UserDir = sourceDir + "/" + tempUserName;
                            if (IsInDirectory(directory, UserDir))
                            {
                                success = true;
                            }
                        }
                        else
                        {
                            success = false;
                        }
                    }
                    catch(Exception error) { nlog.Error(error); }
                }
            }

            if (success)
            {
                List<string> dataSource = new List<string>();
                try
                {
                    string path = HttpContext.Current.Request.MapPath(directory);

                    if (request.Files.Count > 0)
                    {

                        string fileTypeName = string.Empty;

                        for (int i = 0; i < request.Files.Count; i++)
                        {
                            fileTypeName = string.Empty;

                            HttpPostedFile file = request.Files[i];
                            string _name = Path.GetFileName(file.FileName);
                            _name = FilterBadNameCharacter(_name);
                            // Virtual path of the new file; it is also the key for the resource
                            // row.
                            string _path = directory + "/" + _name;
                            //Create ResourceModel object, 2016.08.06
                            ResourceModel resource = NewResourceModel(_path, 0, fileTypeName, userModle.Name, 0);

                            string newFileName = Path.Combine(path, _name);
                            // Replacing a file deletes its old row by path first, so the lookup at
                            // the end finds nothing and inserts a new row with a new Id.
                            if (File.Exists(newFileName))
                            {
                                resourceService.Delete(_path);
                                File.Delete(newFileName);
                            }
                            if (File.Exists(newFileName + ".hash"))
                            {
                                File.Delete(newFileName + ".hash");
                            }
                            //Update upload progress paragraph, 2016.08.03
                            ServerTool.GetOrBuildFileHash(newFileName);
                            if (IsVideoFile(newFileName))
                            {
                                fileTypeName = "video";
                                // The upload goes to "/opt/temp/<guid><ext>", and the final file
                                // at newFileName is produced by the conversion task. The size
                                // comes from the temp copy, and State stays 0, so listings hide
                                // the video for now.
                                string tempName = request.MapPath(@"/opt/temp/" + Guid.NewGuid().ToString("d") + Path.GetExtension(_name));
                                file.SaveAs(tempName);
                                resource.Size = GetFileLength(tempName);
                                // A failed task turns success false only inside the loop; it is
                                // set to true again after the loop, so the reply depends only on
                                // whether an exception occurred.
                                success = success && MediaServerTool.MakeConvertTask(tempName, newFileName);

                            }
                            else if (IsDocumentFile(newFileName))
                            {
                                fileTypeName = "document";
                                file.SaveAs(newFileName);
                                resource.Size = GetFileLength(newFileName);
                                //这里启动多线程来转换PPT是非常危险的，在执行转换PPT的过程中，有可能会出现cpu奇高的问题，谨慎对待！
                                string output = newFileName + ".convert\\";
                                success = success && MediaServerTool.ConvertDocument(newFileName, output);

                            }
                            else if (IsPictureFile(newFileName))
                            {
                                fileTypeName = "picture";
                                file.SaveAs(newFileName);
                                resource.Size = GetFileLength(newFileName);
                                // CMYK images are rewritten as RGB JPEG before any resizing.
                                this.ConvertCMYK(newFileName);

                                //当路径为"/opt/ledresources/"片源时，将图片大小控制在1M大小以内
                                if (directory.StartsWith(@"/opt/ledresources"))
                                {
                                    this.FormatImageSize(newFileName, 1048576);
                                }
                                else
                                {
                                    this.FormatImageSize(newFileName);
                                }
                                resource.State = 1;
                            }
                            else
                            {
                                file.SaveAs(newFileName);
                                resource.Size = GetFileLength(newFileName);
                                resource.State = 1;
                                //这里需要保存在数据库备注，用于区分同一个package的多个版本,从post请求的集合中读取
                                //2016.08.21
                                if (directory.StartsWith(SystemPathConfiguration.GetByName("update")))
                                {
                                    string backMemo = request.Params.Get("remark");
                                    string packageName = System.IO.Path.Combine(directory, _name);
                                    Model.DB.PlayerUpdateTaskModel playerUpdateTaskModel = new Model.DB.PlayerUpdateTaskModel();
                                    playerUpdateTaskModel.CreateTime = DateTime.Now;
                                    playerUpdateTaskModel.PackageName = packageName.Replace("\\", "/");
                                    playerUpdateTaskModel.Remark = string.IsNullOrEmpty(backMemo) ? "" : backMemo;
                                    playerUpdateTaskModel.Bak0 = "1";//标记为预览本地文件模式,2016.08.28
                                    playerUpdateTaskModel.Bak1 = userModle.Account;//标记为上传文件操作用户
                                    this.PlayerUpdateTaskService.Add(playerUpdateTaskModel);
                                }
                            }
                            dataSource.Add(directory + "/" + _name);

                            resource.Category = fileTypeName;
                            // Looks the row up by virtual path and keeps the existing Id when one
                            // is found.
                            ResourceModel item = resourceService.Find(resource.Path);
                            //Always will generate record of resource in the db, 2016.08.13
                            if (item == null)
                            {
                                resourceService.Insert(resource);
                            }
                            else
                            {
                                resource.Id = item.Id;
                                resourceService.Update(resource);
                            }
                        }

                        //Save user operation log in db, 2016.08.13
                        this.ProgramService.AddActionLog(new ActionLogModel
                        {
                            Actions = string.Format("{0}:\"{1}\"", Translate("Upload"), string.Join("\",\"", dataSource.ToArray())),
                            Ip = ClientTool.GetIpAddress(),
                            Time = System.DateTime.Now,
                            Type = "resourceLog",
                            Account = userModle.Account,
                            UserName = userModle.Name
                        });
                        // Only reached after every file has been processed; an exception anywhere
                        // in the loop skips it and yields "false".
                        success = true;

                    }
                }
                catch (Exception error)
                {
                    nlog.Error(error);
                    success = false;
                }
            }
            //返回上传结果
            response.Write(success.ToString().ToLower());
        }

        /// <summary>
        /// Method to create resource db object, 2016.08.06
        /// </summary>
        /// <param name="file"></param>
        /// <param name="size"></param>
        /// <param name="category"></param>
        /// <param name="duration"></param>
        /// <returns></returns>
        private ResourceModel NewResourceModel(string file, long size, string category, string uname, decimal duration)
        {
            // Creates a row with a new Id from IDHelper. Name is the file name without extension
            // and Extension keeps the dot: "/opt/resources/bob/a.b.mp4" gives Name "a.b" and
            // Extension ".mp4". Hash is empty and State is 0; callers set State 1 when the file is
            // ready.
            ResourceModel resource = new ResourceModel();
            resource.Id = IDHelper.NewID();
            resource.Name = Path.GetFileNameWithoutExtension(file);
            resource.Path = file;
            resource.Size = size;
            resource.Extension = System.IO.Path.GetExtension(file);
            resource.Category = category;
            resource.Hash = "";
            resource.ModifyTime = DateTime.Now;
            resource.ModifyUser = uname;
            resource.Duration = duration;
            resource.State = 0;
            return resource;
        }

        /// <summary>
        /// Returns 0 whenever opening the file fails, because the exception is swallowed; a 0 size
        /// can therefore also mean "could not open".
        /// </summary>
        private long GetFileLength(string file)
        {
            long size = 0;
            try
            {
                
                using (FileStream filestream = new FileStream(file, FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
                {
                    size = filestream.Length;
                }
            }
            catch
            { 
            }
            return size;
        }
        /// <summary>
        /// File name illegal characters
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private string FilterBadNameCharacter(string value)
        {
            // Returns "" for null or empty input. Otherwise it removes every run of the listed
            // punctuation, brackets, quotes, slashes, backslashes and spaces. Letters, digits,
            // dots, hyphens, underscores and non-ASCII text are kept. "my file (1).mp4" becomes
            // "myfile1.mp4".
            if (string.IsNullOrEmpty(value))
                return string.Empty;
            value = Regex.Replace(value, @"[`!@#$%^&*\(\)+=:;""'|\\<,>?/\[\]\{\} ]+", string.Empty);
            return value;
        }

        private bool IsVideoFile(string fileName)
        {
            // The extension must end the name and is matched case-insensitively; "A.MP4" matches,
            // but "a.mp4.hash" does not.
            return new Regex(@"\.(mp4|3gp|rmvb|rm|avi|wmv|mkv|mpg|flv|mov|vob|f4v|mepg)$", RegexOptions.IgnoreCase).IsMatch(fileName);
        }

        private bool IsMusicFile(string fileName)
        {
            // Same matching rule as IsVideoFile, over the listed audio extensions as spelled.
            return new Regex(@"\.(mp3|wma|ape|flac|wave)$", RegexOptions.IgnoreCase).IsMatch(fileName);
        }

        private bool IsDocumentFile(string fileName)
        {
            return new Regex(@"\.(doc|docx|xls|xlsx|ppt|pptx|pdf)$", RegexOptions.IgnoreCase).IsMatch(fileName);
        }

        private bool IsPictureFile(string fileName)
        {
            return new Regex(@"\.(jpg|png|bmp|gif|ico|jpeg)$", RegexOptions.IgnoreCase).IsMatch(fileName);
        }

        /// <summary>
        /// Copies the file into a MemoryStream in 1024-byte chunks and decodes the image from that
        /// copy. The FileStream is therefore closed before Save writes to the same path. If the
        /// image is CMYK, it is redrawn onto a new RGB bitmap and saved as JPEG in place, whatever
        /// the original extension. Bytes that are not an image make FromStream throw, which Upload
        /// turns into "false".
        /// </summary>
        private void ConvertCMYK(string fileName)
        {
            Image image = null;
            using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                MemoryStream stream2 = new MemoryStream();
                byte[] buffer = new byte[0x400];
                int count = 0;
                while ((count = stream.Read(buffer, 0, 0x400)) != 0)
                {
                    stream2.Write(buffer, 0, count);
                }
                stream2.Position = 0;
                image = Image.FromStream(stream2);
            }
            if (image == null) return;

            if (this.IsCMYK(image))
            {
                Bitmap blank = new Bitmap(image.Width, image.Height);
                Graphics gh = Graphics.FromImage(blank);
                gh.DrawImage(image, new Rectangle(0, 0, blank.Width, blank.Height), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel);
                blank.Save(fileName, ImageFormat.Jpeg);
            }
        }

        private bool IsCMYK(Image image)
        {
            ImageFlags flags = (ImageFlags)image.Flags;
            // A CMYK or YCCK colour-space flag counts, as does a 32-bit CMYK pixel format.
            if (flags.HasFlag(ImageFlags.ColorSpaceCmyk) || flags.HasFlag(ImageFlags.ColorSpaceYcck))
            {
                return true;
            }
            return (image.PixelFormat == PixelFormat.Format32bppCmyk);
        }

        /// <summary>
        /// Only acts when the file is larger than size bytes. It assumes the byte count scales with
        /// pixel area, so each side is divided by the square root of length/size. A 4 MiB file with
        /// a 1 MiB limit gives a ratio of 4 and a root of 2, so 4000x3000 becomes 2000x1500. The
        /// result is saved as JPEG once; its new byte size is not checked again.
        /// </summary>
        private void FormatImageSize(string fileName, int size)
        {
            Image image = null;
            FileInfo info = new FileInfo(fileName);
            long length = info.Length;
            if (length > size)
            {
                using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                {
                    MemoryStream stream2 = new MemoryStream();
                    byte[] buffer = new byte[0x400];
                    int count = 0;
                    while ((count = stream.Read(buffer, 0, 0x400)) != 0)
                    {
                        stream2.Write(buffer, 0, count);
                    }
                    stream2.Position = 0;
                    image = Image.FromStream(stream2);
                }
                double ratio = ((double)length) / ((double)size);
                ratio = Math.Sqrt(ratio);

                using (Bitmap blank = new Bitmap((int)(image.Width / ratio), (int)(image.Height / ratio)))
                {
                    using (Graphics gh = Graphics.FromImage(blank))
                    {
                        gh.DrawImage(image, new Rectangle(0, 0, blank.Width, blank.Height), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel);
                        gh.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
                        blank.Save(fileName, ImageFormat.Jpeg);
                    }
                }
            }
        }

        /// <summary>
        /// Caps the longer side at 1920 pixels when CompressPictureSize is on. Landscape 4000x3000
        /// becomes 1920x1440, since 3000*1920/4000 = 1440. Portrait 3000x4000 becomes 1440x1920. A
        /// square image is left unchanged at any size, because neither strict comparison holds.
        /// </summary>
        private void FormatImageSize(string fileName)
        {
            //是否对上传的图片进行压缩
            if (!WebConfiguration.CompressPictureSize)
                return;
            Image image = null;
            using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                MemoryStream stream2 = new MemoryStream();
                byte[] buffer = new byte[0x400];
                int count = 0;
                while ((count = stream.Read(buffer, 0, 0x400)) != 0)
                {
                    stream2.Write(buffer, 0, count);
                }
                stream2.Position = 0;
                image = Image.FromStream(stream2);
            }
            if (image == null) return;

            if (image.Width > image.Height && image.Width > 1920)
            {
                using (Bitmap blank = new Bitmap(1920, (image.Height * 1920) / image.Width))
                {
                    using (Graphics gh = Graphics.FromImage(blank))
                    {
                        gh.DrawImage(image, new Rectangle(0, 0, blank.Width, blank.Height), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel);
                        try
                        {
                            // Tries to keep the source encoder through its RawFormat GUID and
                            // falls back to JPEG if that save fails. The portrait branch always
                            // writes JPEG.
                            blank.Save(fileName, new ImageFormat(image.RawFormat.Guid));
                        }
                        catch
                        {
                            blank.Save(fileName, ImageFormat.Jpeg);
                        }
                    }
                }
            }
            else if (image.Height > image.Width && image.Height > 1920)
            {
                using (Bitmap blank = new Bitmap((image.Width * 1920) / image.Height, 1920))
                {
                    using (Graphics gh = Graphics.FromImage(blank))
                    {
                        gh.DrawImage(image, new Rectangle(0, 0, blank.Width, blank.Height), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel);
                        blank.Save(fileName, ImageFormat.Jpeg);
                    }
                }
            }
        }

        /// <summary>
        /// Renames a file inside remotePath. The caller must pass HasResourcePathPower for the
        /// folder, and oldName must be a bare file name. The new name is cleaned and returned in
        /// Third. The file moves first, then each sidecar follows, and then the resource row and
        /// any update-task rows are re-pointed and a log is written. An exception puts its message
        /// in Second. If the file itself had already moved, First can stay true.
        /// </summary>
        private void RenameFile(HttpRequest request, HttpResponse response)
        {
            ResponseModel resModel = new ResponseModel();
            string directory = request.Params.Get("remotePath");
            string oldNameParam = request.Params.Get("oldName");
            // Path.GetFileName(x) != x rejects names that carry a folder part, such as "sub/a.mp4"
            // or "..\a.mp4".
            if (!HasResourcePathPower(HttpContext.Current.Session["USER"] as UserModel, directory) || oldNameParam == ".." || Path.GetFileName(oldNameParam) != oldNameParam)
            {
                resModel.First = false;
                this.ResponseWrite(resModel, false);
                return;
            }
            directory = request.MapPath(directory);
            string oldName = request.Params.Get("oldName");
            oldName = Path.Combine(directory, oldName);
            string newName = request.Params.Get("newName");
            newName = FilterBadNameCharacter(newName);
            resModel.Third = newName;
            newName = Path.Combine(directory, newName);

            resModel.First = false;
            try
            {
                // File.Move throws if the target exists, so an existing file is never overwritten
                // and nothing else is touched.
                File.Move(oldName, newName);
                string videoPreivewFile = oldName + ".preview.flv";
                string preview4mp4file = oldName + ".preview.mp4";
                string picturePreviewFile = oldName + ".preview.jpg";
                string previewMp4File = oldName + ".preview.mp4";
                string previewMp4HashFile = oldName + ".preview.mp4.hash";
                string hashFile = oldName + ".hash";
                string documentConvertFile = oldName + ".convert";
                if (File.Exists(videoPreivewFile))
                {
                    File.Move(videoPreivewFile, newName + ".preview.flv");
                }
                if (File.Exists(preview4mp4file))
                {
                    File.Move(preview4mp4file, newName + ".preview.mp4");
                }
                if (File.Exists(picturePreviewFile))
                {
                    File.Move(picturePreviewFile, newName + ".preview.jpg");
                }
                if (File.Exists(previewMp4File))
                {
                    File.Move(previewMp4File, newName + ".preview.mp4");
                }
                if (File.Exists(previewMp4HashFile))
                {
                    File.Move(previewMp4HashFile, newName + ".preview.mp4.hash");
                }
                if (File.Exists(hashFile))
                {
                    File.Move(hashFile, newName + ".hash");
                }
                if (Directory.Exists(documentConvertFile))
                {
                    Directory.Move(documentConvertFile, newName + ".convert");
                }
                resModel.First = true;

                UserModel model = HttpContext.Current.Session["USER"] as UserModel;
                // The row is found by the old virtual path and given the new one; the new name is
                // cleaned the same way as for the disk.
                string strName = request.Params.Get("remotePath") + @"/" + FilterBadNameCharacter(request.Params.Get("newName"));
                string strName2 = request.Params.Get("remotePath") + @"/" + request.Params.Get("oldName");
                //文件改名时，更新数据库文件名，2016.08.06
                ResourceModel resourceModel = ResourceService.Find(strName2);
                if (resourceModel != null)
                {
                    resourceModel.Name = System.IO.Path.GetFileNameWithoutExtension(strName);
                    resourceModel.Path = strName;
                    this.ResourceService.Update(resourceModel);
                }
                //文件改名时，更新PlayerUpdateTask，2016.08.28
                if (!(string.IsNullOrEmpty(request.Params.Get("remotePath"))))
                {
                    if (request.Params.Get("remotePath").StartsWith(SystemPathConfiguration.GetByName("update")))
                    {
                        // Update tasks are matched by the old full package path and rewritten to
                        // the new one.
                        List<Model.DB.PlayerUpdateTaskModel> playerUpdateTaskModelList = this.PlayerUpdateTaskService.FindAllByPackageName(strName2);
                        foreach (Model.DB.PlayerUpdateTaskModel taskModel in playerUpdateTaskModelList)
                        {
                            taskModel.PackageName = strName;
                        }
                        if (playerUpdateTaskModelList != null && playerUpdateTaskModelList.Count > 0)
                        {
                            this.PlayerUpdateTaskService.Update(playerUpdateTaskModelList);
                        }
                    }
                }
                this.ProgramService.AddActionLog(new ActionLogModel
                {
                    Actions = string.Format("{0} \"{1}\" {2} \"{3}\"", Translate("Rename"), strName2, Translate("to"), strName),
                    Ip = ClientTool.GetIpAddress(),
                    Time = System.DateTime.Now,
                    Type = "resourceLog",
                    Account = model.Account,
                    UserName = model.Name
                });
            }
            catch (Exception ex)
            {
                resModel.Second = ex.Message;
            }
            finally
            {
                this.ResponseWrite(resModel, false);
            }
        }
        /// <summary>
        /// Create file directory
        /// 1)request = resource.service?action=createdirectory&remotePath=/opt/resources&newName=test
        /// 2)return  {"First":true,"Second":true}
        /// Create node = node.Id + @"/" + text
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void CreateDirectory(HttpRequest request, HttpResponse response)
        {
            // Creates a folder "newName" inside remotePath. System and view-all users may create
            // anywhere. An ordinary user creating at the library root is redirected to their own
            // folder, and Fourth reports the parent actually used. Otherwise the same own-folder
            // and member-folder rules as the listings apply. Without a session user, First is
            // false and Second asks for a new login.
            ResponseModel resModel = new ResponseModel();
            //成都版本添加上传文件身份验证限制,2016.08.06
            string remotePath = request.Params.Get("remotePath");
            string sourceDir = "/opt/resources";

            //Get form user login information
            UserModel userModle = HttpContext.Current.Session["USER"] as UserModel;
            //Used to store the path of the current user resources root folder
            string UserDir = string.Empty;

            if (userModle != null)
            {
                UserDir = sourceDir + "/" + userModle.Name;
                //The common path of resource root directory
                if (remotePath == sourceDir)
                {
                    resModel.First = true;
                    //用户可创建文件的可见行级别, 2016.08.13, 从高到低： IfViewAllResourcePower > 用户组(表resource_view_all>sub_system_user) > 单个用户
                    //用户单个角色可看当前用户资源文件夹，需要改变该处的记录，防止这个用户强制修改相对路径创建文件夹! 2016.08.13
                    if (IfViewAllResourcePower(userModle) || SystemUserConfiguration.HasAccount(userModle.Account))
                    {
                        resModel.Fourth = remotePath;
                    }
                    else
                    {
                        List<string> userList = new List<string>();
                        //Obtain the list according to the user's role information
                        if (IfViewUserGroupResourcePower(userModle))
                        {
                            userList = GetCurrentUserSubUserIds();
                        }
                        else
                        {
                            userList.Add(userModle.Id);
                        }
                        List<UserModel> userModelList = GetCurrentUserSubUserMsg(userList);
                        // For an ordinary user the requested root is replaced by their own folder,
                        // so they cannot create folders at the library root.
                        remotePath = UserDir;
                        resModel.Fourth = remotePath;
                    }
                }
                //Administrators or constant super user can create file
                else if (IfViewAllResourcePower(userModle) || SystemUserConfiguration.HasAccount(userModle.Account))
                {
                    resModel.First = true;
                    resModel.Fourth = remotePath;
                }
                //Create a file for the current user
                else if (IsInDirectory(remotePath, UserDir))
                {
                    resModel.First = true;
                }
                else
                {
                    try
                    {
                        string[] userPath = remotePath.Split('/');
                        string tempUserName = userPath[3];
                        if (IfUserSubName(tempUserName))
                        {
                            UserDir = sourceDir + "/" + tempUserName;
                            if (IsInDirectory(remotePath, UserDir))
                            {
                                resModel.First = true;
                            }
                        }
                        else
                        {
                            resModel.First = false;
                        }
                    }
                    catch { }
                }

                if (resModel.First.Equals(true))
                {
                    string newName = request.Params.Get("newName");
                    // Only system and view-all users can still have the root as parent here. A
                    // folder there whose name matches a system account or a member becomes that
                    // user's root folder, which Fifth reports.
                    if (remotePath == @"/opt/resources")
                    {
                        if (SystemUserConfiguration.HasAccount(newName) || IfUserSubName(newName))
                        {
                            resModel.Fifth = ("Folder to create a successful but your user group contains the user, this folder will be as the user's root resources folder");
                        }
                        else
                        {
                            resModel.Fifth = ("Folder to create success but we don't suggest create a directory in the root directory, the operation may appear resources leak problem, suggestion in the folder with the same name with your account");
                        }
                    }
                    //Normal resource creation directory process,2016.08.07 
                    remotePath = request.MapPath(remotePath);
                    // A name that cleans down to "" makes Path.Combine return the parent itself,
                    // which exists, so the reply is "already exists".
                    newName = FilterBadNameCharacter(newName);
                    resModel.Third = newName;
                    newName = Path.Combine(remotePath, newName);

                    resModel.First = false;
                    if (Directory.Exists(newName))
                    {
                        resModel.Second = "该目录已存在！";
                        this.ResponseWrite(resModel, false);
                        return;
                    }
                    try
                    {
                        Directory.CreateDirectory(newName);
                        resModel.First = true;

                        UserModel model = HttpContext.Current.Session["USER"] as UserModel;
                        string strName = remotePath + @"/" + newName;
                        this.ProgramService.AddActionLog(new ActionLogModel
                        {
                            Actions = string.Format("{0}:\"{1}\"", Translate("Create"), strName),
                            Ip = ClientTool.GetIpAddress(),
                            Time = System.DateTime.Now,
                            Type = "resourceLog",
                            Account = model.Account,
                            UserName = model.Name
                        });
                    }
                    catch (Exception error)
                    {
                        resModel.First = false;
                        resModel.Second = error.Message;
                    }
                }
            }
            else
            {
                resModel.First = false;
                resModel.Second = "请重新登录！";
            }

            this.ResponseWrite(resModel, false);
        }

        /// <summary>
        /// Recursively deletes the folder oldName inside remotePath. It then deletes the resource
        /// rows whose path has that folder name at the same depth. Without a session user, no
        /// response body is written at all.
        /// </summary>
        private void DeleteDirectory(HttpRequest request, HttpResponse response)
        {
            ResponseModel resModel = new ResponseModel();
            //成都版本添加上传文件身份验证限制,2016.08.06
            string sourceDir = "/opt/resources";

            //Get form user login information
            UserModel userModle = HttpContext.Current.Session["USER"] as UserModel;
            //Used to store the path of the current user resources root folder
            string UserDir = string.Empty;
            string remotePath = request.Params.Get("remotePath");
            if (userModle != null)
            {
                UserDir = sourceDir + "/" + userModle.Name;
                string oldName = request.Params.Get("oldName");
                //admin or constant super user can view all resources at all level path
                if (SystemUserConfiguration.HasAccount(userModle.Account) ||IfViewAllResourcePower(userModle))
                {
                    resModel.First = true;
                }
                else if (remotePath == sourceDir)
                {
                    //删除同名文件夹，该文件夹屏蔽，防止删除用户目录时强制制造公共目录删除漏洞.
                    try
                    {
                        // At the root, an ordinary user naming a member's folder is allowed only
                        // when "id" equals oldName, which keeps the root as parent. Alternatively
                        // "id" may start with the caller's own folder, which moves the parent into
                        // that folder so the same-named subfolder is the target. Any other name is
                        // also looked up inside the caller's own folder.
                        if (IfUserSubName(oldName))
                        {
                            string id = request.Params.Get("id");
                            if (id == oldName)
                            {
                                resModel.First = true;
                                remotePath = sourceDir;
                            }
                            else
                            {
                                if (id.StartsWith(UserDir))
                                {
                                    resModel.First = true;
                                    remotePath = UserDir;
                                }
                                else
                                {
                                    resModel.First = false;
                                }
                            }
                        }
                        else
                        {
                            resModel.First = true;
                            remotePath = UserDir;
                        }
                    }
                    catch { }
                }
                else if (IsInDirectory(remotePath, UserDir))
                {
                    resModel.First = true;
                }
                else
                {
                    resModel.First = false;
                    try
                    {
                        string[] userPath = remotePath.Split('/');
                        string tempUserName = userPath[3];
                        if (IfUserSubName(tempUserName))
                        {
                            UserDir = sourceDir + "/" + tempUserName;
                            if (IsInDirectory(remotePath, UserDir))
                            {
                                resModel.First = true;
                            }
                        }
                        else
                        {
                            resModel.First = false;
                        }
                    }
                    catch { }
                }


                if (resModel.First.Equals(true))
                {
                    remotePath = request.MapPath(remotePath);
                    oldName = Path.Combine(remotePath, oldName);
                    resModel.First = false;
                    try
                    {

                        string oldNameParam = request.Params.Get("oldName");
                        // This check runs after the parent was mapped but before anything is
                        // deleted. ".." segments or a name with a folder part raise
                        // ArgumentException, whose message ends up in Second.
                        if (oldNameParam == ".." || Path.GetFileName(oldNameParam) != oldNameParam || request.Params.Get("remotePath").Split('/', '\\').Contains(".."))
                        {
                            throw new ArgumentException("oldName");
                        }
                        Directory.Delete(oldName, true);
                        resModel.First = true;

                        UserModel userModel = HttpContext.Current.Session["USER"] as UserModel;
                        string strName = request.Params.Get("remotePath") + @"/" + request.Params.Get("oldName");
                        if (userModel != null)
                        {
                            this.ProgramService.AddActionLog(new ActionLogModel
                            {
                                Actions = string.Format("{0}:\"{1}\"", Translate("Delete"), strName),
                                Ip = ClientTool.GetIpAddress(),
                                Time = System.DateTime.Now,
                                Type = "resourceLog",
                                Account = userModel.Account,
                                UserName = userModel.Name
                            });
                        }
                        //新增文件夹删除之后，删除关于该文件夹的数据库记录,2016.08.06
                        List<ResourceModel> resourceModelLis = this.ResourceService.FindByFolderName(strName);

                        List<long> idList = new List<long>();
                        foreach (ResourceModel item in resourceModelLis)
                        {
                            // Keeps rows whose path segment at the deleted folder's depth matches
                            // its name, ignoring case. "/opt/resources/bob/clips" splits into 5
                            // parts, so index 4 must be "clips". "/opt/resources/bob/clips/a.mp4"
                            // is deleted, while "/opt/resources/bob/clipsx/a.mp4" is kept.
                            string[] userPath = strName.Split('/');
                            string[] userPath2 = item.Path.Split('/');
                            if (userPath2.Length < userPath.Length)
                            { continue; }
                            if (userPath[userPath.Length - 1].ToLower().Equals(userPath2[userPath.Length - 1].ToLower()))
                            {
                                idList.Add(item.Id);
                            }
                        }
                        this.ResourceService.Delete(idList);
                    }
                    catch (Exception error)
                    {
                        resModel.Second = error.Message;
                    }
                    finally
                    {
                        this.ResponseWrite(resModel, false);
                    }
                }
                else
                {
                    this.ResponseWrite(resModel, false);
                }
            }
        }

        /// <summary>
        /// Renames the folder remotePath itself to newName within the same parent. The fourth path
        /// segment names the owner folder. Renaming a user root folder is refused, and an ordinary
        /// user may only rename inside folders of users accepted by IfUserSubName. After the move,
        /// resource rows and update-task package names are rewritten at the renamed segment's
        /// depth.
        /// </summary>
        private void RenameDirectory(HttpRequest request, HttpResponse response)
        {

            ResponseModel resModel = new ResponseModel();
            string newName = request.Params.Get("newName");
            newName = FilterBadNameCharacter(newName);
            string oldName = request.Params.Get("oldName");
            string remotePath = request.Params.Get("remotePath");
            //这一行代码获取当前文件夹及子文件夹下的资源对象，查询字段是path
            List<ResourceModel> temple = this.ResourceService.FindByFolderName(remotePath);


            // "/opt/resources/bob/clips" gives path[3] = "bob". A path with fewer segments throws
            // on the index and gets the "error" reply.
            string[] path = remotePath.Split('/');

            try
            {
                string pathName = path[3];
                if (!string.IsNullOrEmpty(pathName))
                {
                    UserModel userModel = HttpContext.Current.Session["USER"] as UserModel;
                    if (userModel != null)
                    {
                        if (SystemUserConfiguration.HasAccount(userModel.Account) ||IfViewAllResourcePower(userModel))
                        {
                            if (IfUserSubName(pathName) || SystemUserConfiguration.HasAccount(userModel.Account))
                            {
                                //禁用用户根目录改名，2016.08.07
                                if (remotePath == @"/opt/resources/" + pathName)
                                {
                                    resModel.First = false;
                                    resModel.Second = ("The folder belong to your user resource root folder bans rename but can be deleted");
                                    resModel.Fourth = ("用户名下的子目录不允许改名，但是可以通过删除实现！");
                                    this.ResponseWrite(resModel, false);
                                    return;
                                }
                            }
                        }
                        else
                        {
                            if (IfUserSubName(pathName))
                            {
                                if (remotePath == @"/opt/resources/" + pathName)
                                {
                                    resModel.First = false;
                                    resModel.Second = ("The folder belong to your user resource root folder bans rename but can be deleted");
                                    this.ResponseWrite(resModel, false);
                                    return;
                                }
                            }
                            else
                            {
                                resModel.First = false;
                                resModel.Second = "noPower";
                                this.ResponseWrite(resModel, false);
                                return;
                            }
                        }

                    }
                    else
                    {
                        resModel.First = false;
                        resModel.Second = "unLogin";
                        this.ResponseWrite(resModel, false);
                        return;
                    }
                }
                else
                {
                    resModel.First = false;
                    resModel.Second = "error";
                    this.ResponseWrite(resModel, false);
                    return;
                }
            }
            catch (Exception error)
            {
                resModel.First = false;
                resModel.Second = "error";
                resModel.Fourth = error.Message;
                this.ResponseWrite(resModel, false);
                return;
            }


            remotePath = request.MapPath(remotePath);
            // The new folder sits beside the old one, under the same parent.
            string newDirName = Path.Combine(Directory.GetParent(remotePath).FullName, newName);



            resModel.First = false;

            try
            {
                Directory.Move(remotePath, newDirName);
                resModel.First = true;
                resModel.Third = newName;
                UserModel model = HttpContext.Current.Session["USER"] as UserModel;
                string strName = request.Params.Get("remotePath") + @"/" + newName;
                string strName2 = request.Params.Get("remotePath") + @"/" + oldName;
                string[] path2;
                foreach (ResourceModel rm in temple)
                {
                    path2 = rm.Path.Split('/');
                    if (path2.Length < path.Length)
                    {
                        continue;
                    }
                    if (!path[path.Length - 1].ToLower().Equals(path2[path.Length - 1].ToLower()))
                    {
                        continue;
                    }
                    // The matching segment is replaced with the lowercased new name. Renaming
                    // "/opt/resources/bob/clips" to "Ads" turns "/opt/resources/bob/clips/a.mp4"
                    // into "/opt/resources/bob/ads/a.mp4".
                    path2[path.Length - 1] = newName.ToLower();
                    rm.Path = string.Join("/", path2);
                }


                this.ProgramService.AddActionLog(new ActionLogModel
                {
                    Actions = string.Format("{0} \"{1}\" {2} \"{3}\"", Translate("Rename"), strName2, Translate("to"), strName),
                    Ip = ClientTool.GetIpAddress(),
                    Time = System.DateTime.Now,
                    Type = "resourceLog",
                    Account = model.Account,
                    UserName = model.Name
                });
                //调用服务更新文件路径
                this.ResourceService.Update(temple);

                //重命名目录之后，将修改目录下存储的插播节点文件进行修改,2016.08.28
                if (!(string.IsNullOrEmpty(request.Params.Get("remotePath"))))
                {
                    if (request.Params.Get("remotePath").StartsWith(SystemPathConfiguration.GetByName("update")))
                    {
                        // Tasks are found by the old folder path and rewritten with the same depth
                        // rule as the resource rows.
                        List<Model.DB.PlayerUpdateTaskModel> playerUpdateTaskModelList = this.PlayerUpdateTaskService.FindAllByPackageName(request.Params.Get("remotePath"));
                        foreach (Model.DB.PlayerUpdateTaskModel taskModel in playerUpdateTaskModelList)
                        {
                            string[] packageNameArray = taskModel.PackageName.Split('/');
                            if (packageNameArray.Length < path.Length)
                            {
                                continue;
                            }
                            if (!path[path.Length - 1].ToLower().Equals(packageNameArray[path.Length - 1].ToLower()))
                            {
                                continue;
                            }
                            packageNameArray[path.Length - 1] = newName.ToLower();
                            taskModel.PackageName = string.Join("/", packageNameArray);
                        }
                        if (playerUpdateTaskModelList != null && playerUpdateTaskModelList.Count > 0)
                        {
                            this.PlayerUpdateTaskService.Update(playerUpdateTaskModelList);
                        }
                    }
                }
            }
            catch (Exception error)
            {
                resModel.Second = (error.Message);
                resModel.Fourth = error.Message;
            }
            finally
            {
                this.ResponseWrite(resModel, false);
            }
        }
        /// <summary>
        /// 目录或文件的复制或粘贴
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void Past(HttpRequest request, HttpResponse response)
        {
            // Copies each path in the JSON "sourcePaths" into destPath. Every source and the
            // destination must pass HasResourcePathPower, or First is false and nothing is copied.
            // Files get a name that does not collide, a resource row through SaveResource, and
            // copies of their sidecars. Folders are copied recursively under a name that does not
            // collide. An exception stops the remaining items; copies already made stay, and First
            // is false.
            List<string> sourcePaths = JsonHelper.DeserializeObject<List<string>>(request.Params.Get("sourcePaths"));
            //js send Paste address
            string destPath = (request.Params.Get("destPath"));
            //Mapping physical address
            destPath = request.MapPath(destPath);

            ResponseModel resModel = new ResponseModel();
            UserModel pastUser = HttpContext.Current.Session["USER"] as UserModel;
            if (sourcePaths == null || !HasResourcePathPower(pastUser, request.Params.Get("destPath")) || sourcePaths.Any(p => !HasResourcePathPower(pastUser, p)))
            {
                resModel.First = false;
                this.ResponseWrite(resModel, false);
                return;
            }
            try
            {
                foreach (string item in sourcePaths)
                {
                    string sourceItem = request.MapPath(item);
                    if (File.Exists(sourceItem))
                    {
                        // Copying "a.mp4" into a folder that already has it gives "a-copy.mp4",
                        // then "a-copy2.mp4", and so on.
                        string desFile = GenerateFileName(Path.Combine(destPath, Path.GetFileName(sourceItem)), "-copy");
                        File.Copy(sourceItem, desFile, true);
                        this.SaveResource(sourceItem, desFile);
                        string sourceFileHash = sourceItem + ".hash";
                        try
                        {
                            // The source hash is built first if it is missing, so the copy
                            // receives one too.
                            ServerTool.GetOrBuildFileHash(sourceItem);
                        }
                        catch
                        { }
                        if (File.Exists(sourceFileHash))
                        {
                            File.Copy(sourceFileHash, desFile + ".hash", true);
                        }
                        sourceFileHash = sourceItem + ".preview.flv";
                        if (File.Exists(sourceFileHash))
                        {
                            File.Copy(sourceFileHash, desFile + ".preview.flv", true);
                        }
                        sourceFileHash = sourceItem + ".preview.jpg";
                        if (File.Exists(sourceFileHash))
                        {
                            File.Copy(sourceFileHash, desFile + ".preview.jpg", true);
                        }
                    }
                    else if (Directory.Exists(sourceItem))
                    {
                        string destItem = destPath + "\\" + sourceItem.Substring(sourceItem.LastIndexOf('\\'));
                        // An existing folder "clips" yields "clips-copy", then "clips-copy2", and
                        // so on.
                        destItem = GeneratePathName(destItem, "-copy");

                        CopyDirectory(sourceItem, destItem);
                    }
                }
                resModel.First = true;
                UserModel model = HttpContext.Current.Session["USER"] as UserModel;
                string ActionSourcePaths = string.Join(",", sourcePaths.ToArray());
                string destPath2 = request.Params.Get("destPath");
                this.ProgramService.AddActionLog(new ActionLogModel
                {
                    Actions = string.Format("{0} \"{1}\" {2} \"{3}\"", Translate("Copy"), ActionSourcePaths, Translate("to"), destPath2),
                    Ip = ClientTool.GetIpAddress(),
                    Time = System.DateTime.Now,
                    Type = "resourceLog",
                    Account = model.Account,
                    UserName = model.Name
                });
            }
            catch (Exception error)
            {
                resModel.First = false;
                nlog.Error(error);
            }
            this.ResponseWrite(resModel, false);
        }

        /// <summary>
        /// 文件已存在时，在扩展名前加上后缀生成新文件名
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="suffix"></param>
        /// <returns></returns>
        private string GenerateFileName(string fileName, string suffix)
        {
            // Inserts the suffix before the last dot and then adds a counter starting at 2:
            // "a.mp4" becomes "a-copy.mp4", then "a-copy2.mp4". A name without a dot makes
            // LastIndexOf return -1, and Insert throws.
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

        private string GeneratePathName(string pathName, string suffit)
        {
            // Folder version of GenerateFileName: the suffix and counter go at the end, e.g.
            // "clips" becomes "clips-copy", then "clips-copy2".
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

        private void CopyDirectory(string sourcePath, string destPath)
        {
            DirectoryInfo sourceDir = new DirectoryInfo(sourcePath);
            DirectoryInfo destDir = new DirectoryInfo(destPath);

            // Refuses a destination whose full path starts with the source path, ignoring case, so
            // that the copy never recurses into its own output.
            if (destDir.FullName.StartsWith(sourceDir.FullName, StringComparison.CurrentCultureIgnoreCase))
            {
                throw new Exception("父目录不能拷贝到子目录！");
            }

            if (!sourceDir.Exists)
                return;
            if (!destDir.Exists)
            {
                destDir.Create();
            }
            FileInfo[] files = sourceDir.GetFiles();
            for (int j = 0; j < files.Length; j++)
            {
                // Every file is copied, sidecars included, with overwrite. SaveResource then adds
                // rows only for source files.
                File.Copy(files[j].FullName, destDir.FullName + @"\" + files[j].Name, true);
                this.SaveResource(files[j].FullName, destDir.FullName + @"\" + files[j].Name);
            }
            DirectoryInfo[] dirs = sourceDir.GetDirectories();
            for (int i = 0; i < dirs.Length; i++)
            {
                CopyDirectory(dirs[i].FullName, destDir.FullName + @"\" + dirs[i].Name);
            }
        }
        /// <summary>
        /// Document download resource method
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void DownLoadSingleFile(HttpRequest request, HttpResponse response)
        {
            // Streams one file. It is allowed when the caller passes HasResourcePathPower for the
            // path, or when the path lies under "/opt/temp/resource/download/" with no ".."
            // segment. That second case is where GenerateDownloadFile puts its zips. A refusal
            // returns 403 and a missing file 404. The content type is always zip.
            string fileName = request.Params.Get("fileName");
            if (!HasResourcePathPower(HttpContext.Current.Session["USER"] as UserModel, fileName)
                && !(fileName != null && fileName.StartsWith(@"/opt/temp/resource/download/") && !fileName.Split('/', '\\').Contains("..")))
            {
                response.StatusCode = 403;
                return;
            }
            fileName = request.MapPath(fileName);
            if (System.IO.File.Exists(fileName))
            {

                response.ContentType = @"application/zip";
                response.AddHeader("Content-Disposition", @"attachment;filename=" + HttpUtility.UrlEncode(Path.GetFileName(fileName)));
                response.WriteFile(fileName);

            }
            else
            {
                response.StatusCode = 404;
            }


        }

        private void GenerateDownloadFile(HttpRequest request, HttpResponse response)
        {
            string _data = request.Params.Get("data");
            List<string> paths = JsonHelper.DeserializeObject<List<string>>(_data);
            Guid guid = Guid.NewGuid();
            // Each request gets its own folder named by a new GUID, so concurrent downloads never
            // share files.
            string zipDir = @"/opt/temp/resource/download/" + guid.ToString("D") + @"/资源";
            string zipFile = zipDir + ".zip";
            string pzip = HttpContext.Current.Server.MapPath(zipDir);
            ResponseModel model = new ResponseModel();
            try
            {
                if (Directory.Exists(pzip))
                {
                    Directory.Delete(pzip, true);
                }
                Directory.CreateDirectory(pzip);
                foreach (string path in paths)
                {
                    if (!HasResourcePathPower(HttpContext.Current.Session["USER"] as UserModel, path))
                    {
                        // Any path the user may not access aborts the whole zip and returns First
                        // = false; the temp folder is left behind.
                        throw new UnauthorizedAccessException(path);
                    }
                    string ppath = HttpContext.Current.Server.MapPath(path);
                    this.CoptyFile(ppath, pzip);
                }
                FastZip fz = new FastZip();
                // The zip is written next to the staging folder. The staging folder is then
                // deleted, and Second returns the zip's virtual path for the download action.
                fz.CreateZip(pzip + ".zip", pzip, true, "");
                Directory.Delete(pzip, true);
                model.First = true;
                model.Second = zipFile;
            }
            catch
            {
                model.First = false;
            }
            this.ResponseWrite(model, false);
        }

        /// <summary>
        /// A file is copied straight into destPath. A folder is recreated under destPath with its
        /// own name and filled recursively. Sidecar files are skipped inside folders, but a file
        /// named directly in the request is always copied.
        /// </summary>
        private void CoptyFile(string sourcePath,string destPath)
        {
            if (File.Exists(sourcePath))
            {
                File.Copy(sourcePath, System.IO.Path.Combine(destPath, Path.GetFileName(sourcePath)), true);
            }
            else if (Directory.Exists(sourcePath))
            {
                string sourceFile = destPath + sourcePath.Substring(sourcePath.LastIndexOf('\\'));
                Directory.CreateDirectory(sourceFile);
                foreach (string sDir in Directory.GetDirectories(sourcePath, "*", SearchOption.TopDirectoryOnly))
                {
                    this.CoptyFile(sDir, sourceFile);
                }
                foreach (string sFile in Directory.GetFiles(sourcePath, "*", SearchOption.TopDirectoryOnly))
                {


                    //复制文件时排除非源文件
                    if (sFile.ToLower().EndsWith(".hash") || sFile.ToLower().EndsWith(".preview.flv") || sFile.ToLower().EndsWith(".preview.jpg"))
                    {
                        continue;
                    }
                    File.Copy(sFile, Path.Combine(sourceFile, Path.GetFileName(sFile)), true);
                }
            }
        }

        /// <summary>
        /// Returns the width and height of the image at the mapped "src" path as JSON. A missing
        /// file leaves First false with no Second; a decode error puts its message in Second.
        /// </summary>
        private void GetPictureSize(HttpRequest request, HttpResponse response)
        {
            string src = request.Params.Get("src");
            src = request.MapPath(src);
            ResponseModel resModel = new ResponseModel();
            resModel.First = false;
            try
            {
                if (System.IO.File.Exists(src))
                {
                    using (FileStream stream = System.IO.File.OpenRead(src))
                    {
                        Image source = Image.FromStream(stream);
                        JObject size = new JObject();
                        size["width"] = source.Width;
                        size["height"] = source.Height;
                        resModel.Second = size;
                        resModel.First = true;
                    }
                }
            }
            catch (Exception error)
            {
                resModel.Second = error.Message;
            }
            finally
            {
                this.ResponseWrite(resModel, false);
            }
        }

        /// <summary>
        /// Judge user has authority to view all resource
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public bool IfViewAllResourcePower(UserModel user)
        {
            // Loads the user's permission list and filters it through ModuleConfiguration for the
            // user's _System. The result is true only if "resource_ViewOthers" is present. A null
            // user throws, so callers check for one first.
            bool RightToView = false;
            UserService us = ServiceManager.GetByType(typeof(UserService)) as UserService;
            List<string> permission = us.FindPermission(user.Id);

            List<string> userPermission = ModuleConfiguration.GetUserPermissionsList(user._System, permission);
            foreach (string item in userPermission)
            {
                if (item == "resource_ViewOthers")
                {
                    RightToView = true;
                    break;
                }
            }
            return RightToView;
        }

        /// <summary>
        /// Judge login user whether userName belong to
        /// </summary>
        /// <param name="userName"></param>
        /// <returns></returns>
        public bool IfUserSubName(string userName)
        {
            // The name must equal a member's Name exactly, including case. Every call queries the
            // member list again.
            bool HasUser = false;
            List<string> userIds = GetCurrentUserSubUserIds();
            List<UserModel> userModels = GetCurrentUserSubUserMsg(userIds);
            foreach (UserModel item in userModels)
            {
                if (item.Name == userName)
                {
                    HasUser = true;
                    break;
                }
            }

            return HasUser;
        }
        /// <summary>
        /// 获取当前用户组的用户名列表，用来识别资源文件夹根一层的用户文件夹
        /// </summary>
        /// <param name="admin"></param>
        /// <returns>当前用户组的用户名列表</returns>
        public List<string> GetUserGroupName(bool admin)
        {
            // Member names come first. With admin set, the system user names are appended, so the
            // list may hold the same name twice.
            List<string> nameList = new List<string>();
            List<string> userIds = GetCurrentUserSubUserIds();
            List<UserModel> userModels = GetCurrentUserSubUserMsg(userIds);
            foreach (UserModel item in userModels)
            {
                nameList.Add(item.Name);
            }
            if (admin)
            {
                List<string> nameList1 = SystemUserConfiguration.GetSystemUserName();
                nameList.AddRange(nameList1);
            }
            return nameList;
        }

        /// <summary>
        /// Judge whether the path is the directory itself or inside it
        /// </summary>
        private bool IsInDirectory(string path, string dir)
        {
            // True for dir itself or anything below it, with a '/' boundary.
            // "/opt/resources/bob/x" is inside "/opt/resources/bob", but "/opt/resources/bobby" is
            // not. Any ".." segment gives false, the comparison is case-sensitive, and a null path
            // throws.
            return !path.Split('/', '\\').Contains("..") && (path == dir || path.StartsWith(dir + "/"));
        }

        /// <summary>
        /// Judge whether the user may operate on the resource path
        /// </summary>
        private bool HasResourcePathPower(UserModel user, string path)
        {
            // A null user, an empty path or any ".." segment is refused before any permission
            // lookup.
            if (user == null || string.IsNullOrEmpty(path) || path.Split('/', '\\').Contains(".."))
                return false;
            if (SystemUserConfiguration.HasAccount(user.Account) || IfViewAllResourcePower(user))
                return true;
            string[] userPath = path.Split('/');
            // The path must start with "/opt/resources/<name>", where name is the caller or an
            // accepted member. "/opt/resources/bob/a.mp4" passes for bob. "opt/resources/bob"
            // fails because the first part is "opt", not "", and "/opt/resources" alone fails the
            // length test.
            return userPath.Length > 3 && userPath[0] == "" && userPath[1] == "opt" && userPath[2] == "resources"
                && (userPath[3] == user.Name || IfUserSubName(userPath[3]));
        }
        private void SaveResource(string sourcePath, string targetPath)
        {
            // Does nothing when the target file does not exist.
            if (!File.Exists(targetPath)) return;

            decimal duration = decimal.Zero;
            // A target that already has a row keeps it and is only set to State 1. Otherwise a new
            // row is built here; sidecar files get none.
            ResourceModel resModel = ResourceService.Find(ToVisualPath(targetPath));
            if (resModel == null)
            {
                FileInfo fileInfo = new FileInfo(targetPath);
                if (fileInfo.Extension == ".hash" || fileInfo.Name.EndsWith(".preview.flv") || fileInfo.Name.EndsWith(".preview.jpg"))
                    return;
                UserModel userModel = HttpContext.Current.Session["USER"] as UserModel;

                string category = "";
                if (IsVideoFile(fileInfo.Name))
                {
                    category = "video";
                    ResourceModel sourceResource = ResourceService.Find(ToVisualPath(sourcePath));
                    if (sourceResource != null)
                    {
                        // A positive duration on the source row is reused, so an already known
                        // length is not probed again.
                        if (sourceResource.Duration > decimal.Zero)
                        {
                            duration = sourceResource.Duration;
                        }
                        else
                        {
                            double seconds = 0;
                            ExtResouceGridModel gm = new ExtResouceGridModel();
                            GetVideoOrMusicLength(targetPath, gm);
                            // The probed text goes through GetSeconds. If the probe set no
                            // duration, parsing fails and the duration is 0.
                            seconds = GetSeconds(gm.Duration);

                            duration = Convert.ToDecimal(seconds);
                        }
                    }
                    else
                    {
                        double seconds = 0;
                        ExtResouceGridModel gm = new ExtResouceGridModel();
                        GetVideoOrMusicLength(targetPath, gm);
                        seconds = GetSeconds(gm.Duration);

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
                // Category is "video", "audio", "document" or "picture" by extension, and "" for
                // anything else; only videos get a duration.
                resModel = NewResourceModel(ToVisualPath(targetPath), fileInfo.Length, category, userModel == null ? "" : userModel.Name, duration);
            }
            resModel.State = 1;
            ResourceService.Save(resModel);
        }
        /// <summary>
        /// 获取视频或音频文件的分辨率和长度
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="gm"></param>
        private void GetVideoOrMusicLength(string fileName, ExtResouceGridModel gm)
        {
            string duration = "";
            using (Process process = new Process())
            {
                HttpRequest request = HttpContext.Current.Request;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.ErrorDialog = false;
                process.StartInfo.RedirectStandardError = true;
                process.StartInfo.CreateNoWindow = false;
                process.StartInfo.FileName = AppDomain.CurrentDomain.BaseDirectory + @"Application\ffmpeg.exe";
                if (File.Exists(fileName))
                {
                    // Quotes are removed from the path so that it can be wrapped in quotes as one
                    // argument.
                    process.StartInfo.Arguments = " -i \"" + fileName.Replace("\"", "") + "\"";
                    process.Start();
                    StreamReader reader = process.StandardError;
                    // Waits at most 1000 ms; ReadToEnd then reads whatever the process wrote to
                    // its error stream.
                    process.WaitForExit(1000);
                    string content = reader.ReadToEnd();
                    if (!(string.IsNullOrEmpty(content)))
                    {
                        int start = content.LastIndexOf("Video: ");
                        string resolution = "";
                        if (start != -1)
                        {
                            int lineEnd = content.IndexOfAny(new char[] { '\r', '\n' }, start);
                            string temp = lineEnd == -1 ? content.Substring(start + "Video: ".Length) : content.Substring(start + "Video: ".Length, lineEnd - start - "Video: ".Length);
                            string[] videoArray = temp.Split(',');
                            // From "h264 (High), yuv420p, 1920x1080 [SAR 1:1]" the third field,
                            // with spaces removed, is "1920x1080[SAR1:1]", and the loop below
                            // keeps "1920x1080".
                            string resolutionArea = videoArray.Length > 2 ? videoArray[2].Replace(" ", "") : "";
                            for (int i = 0; i < resolutionArea.Length; i++)
                            {
                                bool flag = new Regex(@"[0-9x]").IsMatch(resolutionArea[i].ToString());
                                if (flag)
                                {
                                    resolution += resolutionArea[i].ToString();
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }

                        // "Duration: 00:03:25.04" yields "00:03:25"; the fractional part is cut
                        // off by the fixed 8-character length.
                        content = content.Substring(content.LastIndexOf("Duration: ") + "Duration: ".Length, "00:00:00".Length);
                        duration = content;
                        if (!string.IsNullOrEmpty(resolution))
                        {
                            gm.Resolution = resolution;
                        }
                    }
                    process.Close();
                }
            }
            // A probe that reads "00:00:00" leaves the existing Duration, e.g. "unknow", in place.
            if (duration != "00:00:00")
            {
                gm.Duration = duration;
            }
        }

        /// <summary>
        /// 以秒为单位来表示时间
        /// </summary>
        /// <param name="duration"></param>
        /// <returns></returns>
        private double GetSeconds(string duration)
        {
            // Parses "hh:mm:ss" as a time on today's date and subtracts today's midnight, leaving
            // the seconds: "00:03:25" gives 205. Text that does not parse, such as hours of 24 or
            // more, gives 0.
            try
            {
                DateTime time = DateTime.Now.Date;
                if (DateTime.TryParse(duration, out time))
                {
                    TimeSpan ts = TimeSpan.FromTicks(time.Ticks);
                    TimeSpan ts2 = TimeSpan.FromTicks(DateTime.Now.Date.Ticks);
                    TimeSpan ts3 = ts.Subtract(ts2);
                    return ts3.TotalSeconds;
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
