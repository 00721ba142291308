/*
 * Handles database upgrade requests: it reports the current schema version, and it applies
 * structure scripts until the database reaches the version required in code. Process reads the
 * action parameter and passes it to one of two handlers. Each handler gets DbUpgradeService from
 * ServiceManager and writes a ResponseModel through ResponseWrite. For the structure upgrade, the
 * handler walks the MysqlScript/Structure folder recursively and keeps scripts whose starting
 * version lies from the current version up to the required one. It sorts them by the versions in
 * their names and runs them between creating and dropping a temporary MySQL user.
 */
using System;
using System.Collections.Generic;
using System.Web;

using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Service;

using System.Text.RegularExpressions;
using System.IO;
using RendaDex.Media.Model.DB.WM;
using System.Diagnostics;
namespace RendaDex.Media.Web.BehindCode.Responders.WardMedia
{
    /// <summary>
    /// 病房媒体数据库升级响应
    /// </summary>
    public class DbUpgradeResponder : BaseResponder, IResponder
    {
        /// <summary>
        /// 仅获取数据库版本时跳过登录验证
        /// </summary>
        /// <returns></returns>
        public override bool CheckLoginOrNot()
        {
            // Reads the action directly from the request, so the decision can be made before
            // Process runs. The comparison ignores case, which matches the ToLower in Process. It
            // returns false only for getcurrentdbversion, and true for every other action,
            // including a missing one.
            string action = HttpContext.Current.Request.Params.Get("action");
            return !"getcurrentdbversion".Equals(action, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 响应ID
        /// </summary>
        public string ID
        {
            get { return "DbUpgrade"; }
        }

        /// <summary>
        /// 响应处理人
        /// </summary>
        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;

            // The action parameter must be present, because ToLower is called on it directly. An
            // action not listed below falls to default and no handler runs.
            string action = request.Params.Get("action").ToLower();

            switch (action)
            { 
                case "getcurrentdbversion":     // 获取数据库当前版本
                    GetCurrentDbVersion(request, response);
                    break;
                case "dodbupgradestruct":       // 数据库结构升级
                    DoDbUpgradeStruct(request, response);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 进行数据库结构升级
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void DoDbUpgradeStruct(HttpRequest request, HttpResponse response)
        {
            ResponseModel responseModel = new ResponseModel();
            try
            {
                // The session user is null when the session holds none. Here it is only passed on
                // to create the temporary upgrade user.
                UserModel sessionUser = HttpContext.Current.Session["USER"] as UserModel;
                DbUpgradeService service = ServiceManager.GetByType(typeof(DbUpgradeService)) as DbUpgradeService;
                
                //获取当前数据库版本
                DbUpgradeModel dbUpgradeModel = service.GetCurrentDbVersion();

                //扫描脚本文件夹
                //比较版本，不小于数据库版本，小于要求的版本
                //对脚本按版本排序
                string requrieVersion = "1.0.0";
                // A malformed VersionName makes the Version constructor throw; the catch reports
                // that message through Fourth. A two-part value such as 1.0 compares below 1.0.0,
                // because its missing build part counts as -1.
                Version currentVersion = new Version(dbUpgradeModel.VersionName);
                Version reqVersion = new Version(requrieVersion);
                if (currentVersion < reqVersion)  // 当前版本低于升级版本
                {
                    // MapPath with a leading slash resolves from the application root. If the
                    // folder does not exist, scanStruct returns at once and the list stays empty,
                    // which leads to the missing-script message below.
                    string scriptPath = HttpContext.Current.Server.MapPath("/MysqlScript/Structure");
                    DirectoryInfo directory = new DirectoryInfo(scriptPath);

                    List<FileInfo> fileRoots = new List<FileInfo>();
                    // Collects every script whose starting version v satisfies current <= v <
                    // required. For example, with the database at 0.9.0 and 1.0.0 required,
                    // 0.9.0-0.9.1.sql is kept and 1.0.0-1.0.1.sql is not.
                    scanStruct(currentVersion, reqVersion, directory, ref fileRoots);

                    // The service receives the list in this order, so sorting by the version pair
                    // in each name sets the order in which the scripts are applied.
                    SortAsFileNameByVersion(ref fileRoots);
                    if (fileRoots.Count > 0)
                    {
                        // The temporary user is created only when there are scripts to run, but
                        // the finally block below drops it on every path.
                        service.CreateMysqlTempUserForUpgrade(sessionUser);
                        service.DoDbUpgradeStruct(fileRoots);

                        // Re-reads the version after the scripts have run. If they did not lift it
                        // to the required version, the call is reported as failed with the
                        // missing-script message, even though scripts were applied.
                        dbUpgradeModel = service.GetCurrentDbVersion();
                        currentVersion = new Version(dbUpgradeModel.VersionName);
                        if (currentVersion < reqVersion)
                        {
                            responseModel.First = false;
                            responseModel.Fourth = "缺少数据库升级脚本,请检查！";
                        }
                        else
                        {
                            responseModel.First = true;
                            responseModel.Success = true;
                            responseModel.Second = dbUpgradeModel;
                        }
                    }
                    else
                    {
                        responseModel.First = false;
                        responseModel.Fourth = "缺少数据库升级脚本,请检查！";
                    }
                }
                else
                {
                    // The version is read a second time here, and that fresh model is the one
                    // returned.
                    dbUpgradeModel = service.GetCurrentDbVersion();
                    responseModel.First = true;
                    responseModel.Success = true;
                    responseModel.Second = dbUpgradeModel;
                }
            }
            catch (Exception e)
            {
                // Any failure, from parsing a version to running a script, is logged and its
                // message is returned with First false.
                nlog.Error(e);
                responseModel.First = false;
                responseModel.Fourth = e.Message;
            }
            finally
            { 
                // 删除升级用的临时用户
                DbUpgradeService service = ServiceManager.GetByType(typeof(DbUpgradeService)) as DbUpgradeService;
                // The service is fetched again because the one declared in the try block is out of
                // scope here. The drop runs after success, after failure, and when no upgrade was
                // needed.
                if(service != null) service.DropMysqlTempUserForUpgrade();
            }
           
            // Runs after the finally block, so the client gets the result only once the temporary
            // user has been dropped.
            ResponseWrite(responseModel, false);
        }

        /// <summary>
        /// 获取数据库当前版本
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void GetCurrentDbVersion(HttpRequest request, HttpResponse response)
        {
            ResponseModel responseModel = new ResponseModel();
            try
            {
                // This is the one action that CheckLoginOrNot exempts, so the session may hold no
                // user when this runs.
                UserModel sessionUser = HttpContext.Current.Session["USER"] as UserModel;
                DbUpgradeService service = ServiceManager.GetByType(typeof(DbUpgradeService)) as DbUpgradeService;
                DbUpgradeModel dbUpgradeModel = service.GetCurrentDbVersion();
                responseModel.First = true;
                responseModel.Success = true;
                responseModel.Second = dbUpgradeModel;
            }
            catch (Exception e)
            {
                nlog.Error(e);
                responseModel.First = false;
                // Success stays true on this error path as well; First and Fourth carry the
                // outcome.
                responseModel.Success = true;
                responseModel.Fourth = e.Message;
            }
            ResponseWrite(responseModel, false);
        }

        #region 脚本排序
        private void SortAsFileNameByVersion(ref List<FileInfo> fileList)
        {
            // Compares names of the form a-b.sql. The text before the first hyphen is the starting
            // version, and the text after it, cut at the last dot, is the ending version. Files
            // are ordered by starting version, and files with the same start are ordered by ending
            // version. For 0.9.0-0.9.2.sql against 0.9.0-0.9.1.sql the starts tie, and 0.9.2 >
            // 0.9.1 puts the second file first.
            fileList.Sort(delegate(FileInfo x, FileInfo y) 
            {
                // A part that is not a valid version makes the Version constructor throw inside
                // the comparison. Sort then throws an InvalidOperationException wrapping it, which
                // the caller's catch reports.
                string versionPartX = x.Name.Split(new char[] { '-' })[0];
                string versionPartY = x.Name.Split(new char[] { '-' })[1].Substring(0, x.Name.Split(new char[] { '-' })[1].LastIndexOf("."));

                string versionPartC = y.Name.Split(new char[] { '-' })[0];
                string versionPartD = y.Name.Split(new char[] { '-' })[1].Substring(0, y.Name.Split(new char[] { '-' })[1].LastIndexOf("."));

                Version vX = new Version(versionPartX);
                Version vY = new Version(versionPartC);

                if(vX != vY)
                {
                    return vX.CompareTo(vY);
                }
                else
                {
                    Version vXI = new Version(versionPartY);
                    Version vYI = new Version(versionPartD);
                    return vXI.CompareTo(vYI); 
                }
            });
        }

        private void SortAsFileNameByName(ref List<FileInfo> fileList)
        {
            fileList.Sort(delegate(FileInfo x, FileInfo y)
            {
                return x.Name.CompareTo(y.Name);
            });
        }

        #endregion

        #region 扫描文件夹

        /// <summary>
        /// 验证文件名: number-number.sql
        /// </summary>
        /// <param name="name">文件名</param>
        /// <returns></returns>
        private bool ValidateFileNameByVersion(string name)
        {
            // Accepts one to three numeric groups, a hyphen, one to three more groups, then sql.
            // The pattern has no anchors, so IsMatch succeeds when that shape appears anywhere
            // within the name.
            string patten = @"\d+(.\d+){0,2}-\d+(.\d+){0,2}.sql";
            bool result = Regex.IsMatch(name, patten);
            return result;
        }

        /// <summary>
        /// 验证文件名:data-20150204181710095.sql
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private bool ValidateFileNameByData(string name)
        {
            string patten = @"data-\d{14}\.sql";
            bool result = Regex.IsMatch(name, patten);
            return result;
        }

        private void scanStruct(Version curVersion, Version requrieVersion, FileSystemInfo info, ref List<FileInfo> fileInfos)
        {
            // Returns without adding anything for a path that does not exist or is not a
            // directory. This is also how the recursion below ends for files that fail the name
            // check.
            if (!info.Exists) return;

            DirectoryInfo dir = info as DirectoryInfo;
            if (dir == null) return;

            FileSystemInfo[] files = dir.GetFileSystemInfos();
            for (int i = 0; i < files.Length; i++)
            {
                FileInfo file = files[i] as FileInfo;

                // Directories and files that fail the name check both go to the else branch, so
                // subfolders are searched at any depth and every match lands in the one shared
                // list.
                if (file != null && ValidateFileNameByVersion(file.Name))
                {
                    string versionPart = file.Name.Split(new char[] { '-' })[0];
                    Version curScriptVersion = new Version(versionPart);
                    // Only the starting version in the name is checked. The lower bound is
                    // inclusive and the upper bound exclusive, so a script starting at the
                    // required version is never picked.
                    if (curVersion <= curScriptVersion && curScriptVersion < requrieVersion)
                    {
                        fileInfos.Add(file);
                    }
                }
                else
                    scanStruct(curVersion, requrieVersion, files[i], ref fileInfos);
            }
        }

        private void scanData(FileSystemInfo info, ref List<FileInfo> fileInfos)
        {
            if (!info.Exists) return;

            DirectoryInfo dir = info as DirectoryInfo;
            if (dir == null) return;

            FileSystemInfo[] files = dir.GetFileSystemInfos();
            for (int i = 0; i < files.Length; i++)
            {
                FileInfo file = files[i] as FileInfo;

                if (file != null && ValidateFileNameByData(file.Name))
                {
                    fileInfos.Add(file);
                }
            }
        }

        #endregion
    }
}
