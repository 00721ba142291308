/*
 * Serves the action-log page. Process lower-cases the "action" parameter and sends it to a query,
 * a CSV export or a delete of action-log records, and only the delete asks for a permission. Each
 * handler parses beginDate and endDate and gets ProgramService from ServiceManager. It passes an
 * empty string as the user name for accounts that SystemUserConfiguration knows, and the session
 * user's Name for everyone else. Results go back in a ResponseModel: First flags success, Second
 * carries the payload and Fourth the exception message. ExportLog writes the records through
 * SaveCSV and returns the file's virtual path instead of the records.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.File;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Serialization;
using RendaDex.Media.Service;
using RendaDex.Media.Web.BehindCode.Utility;

#endregion

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    /// <summary>
    /// 日志请求的响应类
    /// </summary>
    public class LogResponder : BaseResponder, IResponder
    {
        #region Implementation of IHandler

        /// <summary>
        /// 获取响应类的标识
        /// </summary>
        public string ID
        {
            get { return "log"; }
        }

        /// <summary>
        /// 响应类的处理方法
        /// </summary>
        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;

            // Matching is case-insensitive; an action that matches no case writes nothing at all.
            string action = request.Params.Get("action").ToLower();
            switch (action)
            {
                // findbydate and exportlog run here with no permission check.
                case "findbydate":
                    FindByDate(request, response);
                    break;
                case "exportlog":
                    ExportLog(request, response);
                    break;
                // deletelog runs only when CheckPermission grants "log_deleteLog"; otherwise this
                // method writes nothing itself.
                case "deletelog":
                    if (CheckPermission("log_deleteLog", true))
                        DeleteLog(request, response);
                    break;

            }

        }


        #endregion
        #region Private Methods

        //根据时间查询
        private void FindByDate(HttpRequest request, HttpResponse response)
        {
            ResponseModel responeModel = new ResponseModel();
            try
            {
                // DateTime.Parse throws on a missing or malformed date, and the catch below turns
                // that into First = false with the message in Fourth.
                DateTime startTime = DateTime.Parse(request.Params.Get("beginDate"));
                DateTime endTime = DateTime.Parse(request.Params.Get("endDate"));
                string keyword = request.Params.Get("keyword");
                string businessTypesJson = request.Params.Get("businessTypes");

                ProgramService svc = ServiceManager.GetByType(typeof(ProgramService)) as ProgramService;

                // The session's "USER" entry decides the filter. With no logged-in user nothing is
                // queried and Second stays unset, yet First is still set to true below.
                UserModel user = (System.Web.HttpContext.Current.Session["USER"] as UserModel);
                UserService userService = ServiceManager.GetByType(typeof(UserService)) as UserService;
                if (user != null)
                {
                    // Accounts known to SystemUserConfiguration query with an empty user name;
                    // everyone else is limited to their own Name.
                    if (SystemUserConfiguration.HasAccount(user.Account))
                    { responeModel.Second = svc.FindActionLog(businessTypesJson, keyword, startTime, endTime, ""); }
                    else
                    { responeModel.Second = svc.FindActionLog(businessTypesJson, keyword, startTime, endTime, user.Name); }
                   
                }
                responeModel.First = true;
            }
            catch (Exception e)
            {
                nlog.Error(e);
                responeModel.First = false;
                responeModel.Fourth = e.Message;

            }

            // This runs on both paths, so the client always receives a ResponseModel, whether the
            // query succeeded or failed.
            this.ResponseWrite(responeModel, false);
        }
        //删除相应时间查询后的所有日志
        private void DeleteLog(HttpRequest request, HttpResponse response)
        {
            ResponseModel responeModel = new ResponseModel();
            try
            {
                // The delete parses the same parameters as the query, but ProgramService.DeleteLog
                // is given only the business types, the date range and the user name.
                DateTime startTime = DateTime.Parse(request.Params.Get("beginDate"));
                DateTime endTime = DateTime.Parse(request.Params.Get("endDate"));
                string keyword = request.Params.Get("keyword");
                string businessTypesJson = request.Params.Get("businessTypes");

                ProgramService svc = ServiceManager.GetByType(typeof(ProgramService)) as ProgramService;
                UserModel user = (System.Web.HttpContext.Current.Session["USER"] as UserModel);
                UserService userService = ServiceManager.GetByType(typeof(UserService)) as UserService;
                if (user != null)
                {
                    if (SystemUserConfiguration.HasAccount(user.Account))
                    { responeModel.Second = svc.DeleteLog(businessTypesJson, startTime, endTime, ""); }
                    else
                    { responeModel.Second = svc.DeleteLog(businessTypesJson, startTime, endTime, user.Name); }

                }
                // First is true even when there was no session user and nothing was deleted.
                responeModel.First = true;
            }
            catch (Exception e)
            {
                nlog.Error(e);
                responeModel.First = false;
                responeModel.Fourth = e.Message;

            }

            this.ResponseWrite(responeModel, false);
        }

        //导出查询结果
        private void ExportLog(HttpRequest request, HttpResponse response)
        {
            ResponseModel responeModel = new ResponseModel();
            try
            {
                DateTime startTime = DateTime.Parse(request.Params.Get("beginDate"));
                DateTime endTime = DateTime.Parse(request.Params.Get("endDate"));
                string keyword = request.Params.Get("keyword");
                string businessTypesJson = request.Params.Get("businessTypes");

                ProgramService svc = ServiceManager.GetByType(typeof(ProgramService)) as ProgramService;

                UserModel user = (System.Web.HttpContext.Current.Session["USER"] as UserModel);
                // models starts empty, so a request without a session user still writes a CSV that
                // holds only the header row.
                List<ActionLogModel> models = new List<ActionLogModel>();
                if (user != null)
                {
                    if (SystemUserConfiguration.HasAccount(user.Account))
                    { models = svc.FindActionLog(businessTypesJson, keyword, startTime, endTime, ""); }
                    else
                    { models = svc.FindActionLog(businessTypesJson, keyword, startTime, endTime, user.Name); }
                }
                // Each export goes into its own GUID-named folder under /opt/temp/export/log/, so
                // two exports of the same date range never overwrite each other's file.
                string fileURL = @"/opt/temp/export/log/" + Guid.NewGuid().ToString("D") + @"/";
                // The file name is the two dates in yyyy-MM-dd form joined by " ~ ", with a .csv
                // extension.
                fileURL += startTime.ToString("yyyy-MM-dd").Replace("/", "-") + " ~ " + endTime.ToString("yyyy-MM-dd").Replace("/", "-") + ".csv";

                // MapPath turns the virtual path into a physical one for writing, while Second
                // hands the virtual path back to the client.
                SaveCSV(models, request.MapPath(fileURL));
                responeModel.First = true;
                responeModel.Second = fileURL;
            }
            catch (Exception e)
            {
                nlog.Error(e);
                responeModel.First = false;
                responeModel.Fourth = e.Message;

            }

            this.ResponseWrite(responeModel, false);
        }

        /// <summary>
        /// Creates the target folder if it is missing, then writes a header row of translated
        /// column names followed by one row per record. Each row holds the translated Type,
        /// UserName, Ip, Actions and Time, in that order.
        /// </summary>
        public void SaveCSV(List<ActionLogModel> models, string fileName)
        {
            if (!Directory.Exists(Path.GetDirectoryName(fileName))) Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            // append is false, so an existing file at this path is overwritten; the text is
            // encoded as GB2312.
            using (StreamWriter sw = new StreamWriter(fileName, false, Encoding.GetEncoding("GB2312")))
            {
                StringBuilder csvBuilder = new StringBuilder();
                csvBuilder.Append(Translate("ActionType") + ",");
                csvBuilder.Append(Translate("UserName") + ",");
                csvBuilder.Append(Translate("IP") + ",");
                csvBuilder.Append(Translate("ActionDesc") + ",");
                csvBuilder.Append(Translate("ActionTime"));
                sw.WriteLine(csvBuilder.ToString());
                string[] splitChar = new[] { "\t\t" };
                foreach (var item in models)
                {
                    csvBuilder.Clear();
                    csvBuilder.Append(Translate(item.Type) + ",");
                    csvBuilder.Append(item.UserName + ",");
                    csvBuilder.Append(item.Ip + ",");
                    csvBuilder.Append(item.Actions + ",");
                    // The time is the last column, written with a leading space in yyyy-MM-dd
                    // HH:mm:ss form.
                    csvBuilder.Append(" " + item.Time.ToString("yyyy-MM-dd HH:mm:ss"));
                    sw.WriteLine(csvBuilder.ToString());
                }
            }
        }
        #endregion
    }

}
