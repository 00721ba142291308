/*
 * Serves ward call-log queries and the recorded audio files linked to those calls. Process
 * lowercases the action, so matching is case-insensitive. DownloadRecordFile streams a recording,
 * and RecordFileExist reports whether a download would be allowed. Both apply the same rule: the
 * requested path must resolve inside the configured WmRecordDir. The user must be a configured
 * system account or hold the WardCallLog_DownloadRecordFile permission. GetCallLog returns one
 * page of log entries and the total count used for paging.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.SessionState;
using RendaDex.Media.Serialization;
using RendaDex.Media.Service;
using RendaDex.Media.Model.DB.WM;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Web.BehindCode.Utility;
using System.IO;

namespace RendaDex.Media.Web.BehindCode.Responders.WardMedia
{
    public class WmCallLogResponder : BaseResponder, IResponder
    {

        #region BaseRespnder
        /// <summary>
        /// Returns true for every action of this responder.
        /// </summary>
        public override bool CheckLoginOrNot()
        {
            return true;
        }
        #endregion

        #region IResponder 成员

        public string ID
        {
            get { return "CallLogResponder"; }
        }

        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            // ToLower is called on the raw parameter, so a request without an action throws before
            // the switch.
            string act = request.Params.Get("action").ToLower();

            switch (act)
            {
                //获取通话记录
                case "getcalllog":
                    GetCallLog(request, response);
                    break;
                case "downloadrecordfile":
                    DownloadRecordFile(request, response);
                    break;
                case "recordfileexist":
                    RecordFileExist(request, response);
                    break;
                default:
                    break;
            }
        }

        #endregion

        //下载录音文件
        private void DownloadRecordFile(HttpRequest request, HttpResponse response)
        {
            try
            {

                UserModel user = HttpContext.Current.Session["USER"] as UserModel;
                UserService _service = (UserService)ServiceManager.GetByType(typeof(UserService));
                bool pms = false;
                // Accounts listed in SystemUserConfiguration skip the permission lookup. All other
                // accounts need the download permission in their permission list.
                if (!SystemUserConfiguration.HasAccount(user.Account))
                {
                    List<string> permissions = _service.FindPermissionByAccount(user.Account);
                    pms = permissions.Contains("WardCallLog_DownloadRecordFile");
                }
                else
                {
                    pms = true;
                }

                string path = request.Params["path"];
                // A leading slash is removed because Path.Combine returns a rooted second argument
                // on its own and ignores the record directory. For example, "/ward1/a.wav" becomes
                // "ward1/a.wav".
                path = path.StartsWith("/") ? path.Substring(1) : path;
                string filePath = Path.Combine(WebConfiguration.WmRecordDir.Replace("\\", "/"), path).Replace("\\", "/");
                // The root is normalized to exactly one trailing separator. This stops a sibling
                // folder whose name merely starts with the root's name from passing the prefix
                // test.
                string rootDir = Path.GetFullPath(WebConfiguration.WmRecordDir).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
                // GetFullPath resolves ".." segments before the comparison, so "../other/a.wav"
                // resolves outside the root and fails. The comparison ignores case.
                bool inRecordDir = Path.GetFullPath(filePath).StartsWith(rootDir, StringComparison.OrdinalIgnoreCase);
                // All four conditions must hold to stream the file. Any failure, including a
                // missing file, redirects to 404.htm.
                if (user != null && pms && inRecordDir && System.IO.File.Exists(filePath))
                {
                    FileInfo objFileInfo = new FileInfo(filePath);

                    response.Clear();
                    response.ClearContent();
                    response.ClearHeaders();
                    response.ContentType = "application/octet-stream";
                    // The file name is URL-encoded as UTF-8 so that non-ASCII names survive in the
                    // header. Content-Length comes from the file size on disk.
                    response.AddHeader("Content-Disposition", "attachment;filename=" + HttpUtility.UrlEncode(objFileInfo.Name, System.Text.Encoding.UTF8));
                    response.AddHeader("Content-Length", (objFileInfo.Length).ToString());
                    response.AddHeader("Content-Transfer-Encoding", "binary");
                    response.WriteFile(objFileInfo.FullName);
                    response.Flush();
                    // End stops further processing of the request once the file has been flushed.
                    response.End();
                }
                else
                {
                    response.Redirect("404.htm");
                }
            }
            catch (System.Exception e)
            {
                nlog.Error(e);
                // Any exception, including a failed permission lookup, is logged and ends in the
                // same 404 redirect.
                response.Redirect("404.htm");
            }
        }

        //录音文件存在校验
        private void RecordFileExist(HttpRequest request, HttpResponse response)
        {
            ResponseModel res = new ResponseModel();
            try
            {
                UserModel user = HttpContext.Current.Session["USER"] as UserModel;
                UserService _service = (UserService)ServiceManager.GetByType(typeof(UserService));
                bool pms = false;
                if (!SystemUserConfiguration.HasAccount(user.Account))
                {
                    List<string> permissions = _service.FindPermissionByAccount(user.Account);
                    pms = permissions.Contains("WardCallLog_DownloadRecordFile");
                }
                else
                {
                    pms = true;
                }

                string path = request.Params["path"];
                path = path.StartsWith("/") ? path.Substring(1) : path;
                string filePath = Path.Combine(WebConfiguration.WmRecordDir.Replace("\\", "/"), path).Replace("\\", "/");
                string rootDir = Path.GetFullPath(WebConfiguration.WmRecordDir).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
                bool inRecordDir = Path.GetFullPath(filePath).StartsWith(rootDir, StringComparison.OrdinalIgnoreCase);
                // Only a full pass sets First to true. When a check fails, no Fourth message is
                // given, so the client cannot tell a missing file from a missing permission.
                if (user != null && pms && inRecordDir && System.IO.File.Exists(filePath))
                {
                    res.First = true;
                }
            }
            catch (System.Exception e)
            {
                nlog.Error(e);
                res.First = false;
                res.Fourth = e.Message;
            }
            ResponseWrite(res, false);
        }

        //获取通话记录
        private void GetCallLog(HttpRequest request, HttpResponse response)
        {
            ResponseModel res = new ResponseModel();
            try
            {
                // start and limit are parsed with int.Parse. A missing or non-numeric value
                // throws, and the catch reports it in Fourth.
                int start = int.Parse(request.Params["start"]);
                int limit = int.Parse(request.Params["limit"]);
                string wardCode = request.Params["wardCode"];
                string callType = request.Params["callType"];
                DateTime startDate1 = DateTime.Parse(request.Params.Get("startDate1"));
                // The end date is moved forward one day before being passed on. A date-only value
                // for day D therefore arrives as midnight of D plus one.
                DateTime startDate2 = DateTime.Parse(request.Params.Get("startDate2")).AddDays(1);
                int totalNum;
                UserModel user = HttpContext.Current.Session["USER"] as UserModel;
                WmCallLogService _service = (WmCallLogService)ServiceManager.GetByType(typeof(WmCallLogService));
                // The service fills totalNum through the out parameter, and Third returns it next
                // to the current page in Second. The session user is passed along with the ward,
                // call type and date filters.
                IList<WmRtcCallLogModel> wmCallLogModel = _service.GetCallLog(start, limit, out totalNum, wardCode, callType, startDate1, startDate2, user);

                res.First = true;
                res.Second = wmCallLogModel;
                res.Third = totalNum;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                res.First = false;
                res.Fourth = ex.Message;
            }
            ResponseWrite(res, false);
        }

    }
}
