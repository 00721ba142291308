/*
 * Serves the action-log page: Process lower-cases the "action" parameter and runs a query, a CSV
 * export or a delete of action-log records, each behind a permission check. Every handler parses
 * beginDate and endDate and gets ProgramService from ServiceManager. It passes an empty user name
 * for accounts that SystemUserConfiguration knows, and the session user's Name otherwise. Results
 * go back in a ResponseModel with success in First, the payload in Second and the error message in
 * Fourth. Only ExportLog moves the end date to the last second of its day, and it writes the file
 * through SaveCSV.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.File;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Serialization;
using RendaDex.Media.Service;
using RendaDex.Media.Web.BehindCode.Utility;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    public class LogResponder : BaseResponder, IResponder
    {
        public string ID
        {
            get { return "log"; }
        }

        public void Process()
        {
            var request = System.Web.HttpContext.Current.Request;
            var response = System.Web.HttpContext.Current.Response;
            // Matching is case-insensitive; an unknown action writes no response.
            string action = request.Params.Get("action").ToLower();
            switch (action)
            {
                case "findbydate":
                    {
                        // Viewing and exporting both need "log_viewLog"; if CheckPermission
                        // refuses, the handler is not called.
                        if (CheckPermission("log_viewLog", true))
                        {
                            FindByDate(request, response);
                        }
                        break;
                    }
                case "exportlog":
                    {
                        if (CheckPermission("log_viewLog", true))
                        {
                            ExportLog(request, response);
                        }
                        break;
                    }
                case "deletelog":
                    {
                        // Deleting needs the separate "log_deleteLog" permission.
                        if (CheckPermission("log_deleteLog", true))
                        {
                            DeleteLog(request, response);
                        }
                        break;
                    }
            }
        }

        #region

        private void FindByDate(System.Web.HttpRequest request, System.Web.HttpResponse response)
        {
            var rm = new ResponseModel();

            try
            {
                // A missing or malformed date makes DateTime.Parse throw, and the catch below
                // reports that as First = false.
                DateTime beginDate = DateTime.Parse(request.Params.Get("beginDate"));
                DateTime endDate = DateTime.Parse(request.Params.Get("endDate"));
                string keyword = request.Params.Get("keyword");
                string businessTypes = request.Params.Get("businessTypes");

                var programService = ServiceManager.GetByType(typeof(ProgramService)) as ProgramService;

                // Without a session user nothing is queried, Second stays unset and First is still
                // true.
                UserModel user = System.Web.HttpContext.Current.Session["USER"] as UserModel;
                var userService = ServiceManager.GetByType(typeof(UserService)) as UserService;

                if (user != null)
                {
                    // System accounts pass an empty user name; other users are limited to records
                    // under their own Name.
                    if (SystemUserConfiguration.HasAccount(user.Account))
                    {
                        rm.Second = programService.FindActionLog(businessTypes, keyword, beginDate, endDate, "");
                    }
                    else
                    {
                        rm.Second = programService.FindActionLog(businessTypes, keyword, beginDate, endDate, user.Name);
                    }
                }
                rm.First = true;
            }
            catch (Exception err)
            {
                // The exception is logged before its message goes back to the client in Fourth.
                nlog.Error(err);
                rm.First = false;
                rm.Fourth = err.Message;
            }

            ResponseWrite(rm);
        }

        private void ExportLog(System.Web.HttpRequest request, System.Web.HttpResponse response)
        {
            var rm = new ResponseModel();

            try
            {
                DateTime beginDate = DateTime.Parse(request.Params.Get("beginDate"));
                DateTime endDate = DateTime.Parse(request.Params.Get("endDate"));
                // The end date is formatted with a literal time of day and parsed back, so an
                // endDate given as a bare day becomes 23:59:59 of that day and the export covers
                // the whole last day.
                string endTime = endDate.ToString(string.Format("yyyy-MM-dd {0}", "23:59:59"));
                endDate = DateTime.Parse(endTime);

                string keyword = request.Params.Get("keyword");
                string businessTypes = request.Params.Get("businessTypes");

                var programService = ServiceManager.GetByType(typeof(ProgramService)) as ProgramService;
                UserModel user = System.Web.HttpContext.Current.Session["USER"] as UserModel;
                // With no session user the export is an empty list and the CSV holds only the
                // header; otherwise the name filter is "" for system accounts and user.Name for
                // others.
                var result = user == null ? new List<ActionLogModel>() : programService.FindActionLog(businessTypes, keyword, beginDate, endDate, SystemUserConfiguration.HasAccount(user.Account) ? "" : user.Name);

                // A fresh GUID folder per export keeps files for the same date range apart.
                string fileName = "/opt/temp/export/log/" + Guid.NewGuid().ToString("D") + "/";
                // The file name is the text returned by tr("Action Log") followed by both dates in
                // yyyy-MM-dd form joined by " ~ " and a .csv extension.
                fileName += tr("Action Log") + beginDate.ToString("yyyy-MM-dd").Replace("/", "-") + " ~ " + endDate.ToString("yyyy-MM-dd").Replace("/", "-") + ".csv";
                // MapPath gives the physical location to write to; the virtual path is what goes
                // back to the client in Second.
                this.SaveCSV(result, request.MapPath(fileName));

                rm.First = true;
                rm.Second = fileName;
            }
            catch (Exception err)
            {
                nlog.Error(err);
                rm.First = false;
                rm.Fourth = err.Message;
            }

            ResponseWrite(rm);
        }

        /// <summary>
        /// Creates the folder when it is missing, then writes one header row of translated column
        /// names and one row per record, with the columns in the same order.
        /// </summary>
        public void SaveCSV(List<ActionLogModel> models, string fileName)
        {
            if (!Directory.Exists(Path.GetDirectoryName(fileName)))
                Directory.CreateDirectory(Path.GetDirectoryName(fileName));

            // The file is overwritten rather than appended to, and it is encoded as GB2312.
            using (var sw = new StreamWriter(fileName, false, Encoding.GetEncoding("GB2312")))
            {
                var sb = new StringBuilder();
                sb.Append(Translate("ActionType") + ",");
                sb.Append(Translate("UserName") + ",");
                sb.Append(Translate("IP") + ",");
                sb.Append(Translate("ActionDesc") + ",");
                sb.Append(Translate("ActionTime"));

                sw.WriteLine(sb.ToString());

                // The StringBuilder is cleared and reused for each row.
                foreach (var model in models)
                {
                    sb.Clear();
                    sb.Append(Translate(model.Type) + ",");
                    sb.Append(model.UserName + ",");
                    sb.Append(model.Ip + ",");
                    sb.Append(model.Actions + ",");
                    // The time column is written last, with a leading space, as yyyy-MM-dd
                    // HH:mm:ss.
                    sb.Append(" " + model.Time.ToString("yyyy-MM-dd HH:mm:ss"));
                    sw.WriteLine(sb.ToString());
                }
            }
        }

        /// <summary>
        /// Unlike ExportLog, the end date is used exactly as parsed, without moving it to the end
        /// of that day.
        /// </summary>
        private void DeleteLog(System.Web.HttpRequest request, System.Web.HttpResponse response)
        {
            var rm = new ResponseModel();

            try
            {
                DateTime beginDate = DateTime.Parse(request.Params.Get("beginDate"));
                DateTime endDate = DateTime.Parse(request.Params.Get("endDate"));

                string keyword = request.Params.Get("keyword");
                string businessTypes = request.Params.Get("businessTypes");

                var programService = ServiceManager.GetByType(typeof(ProgramService)) as ProgramService;

                UserModel user = System.Web.HttpContext.Current.Session["USER"] as UserModel;
                var userService = ServiceManager.GetByType(typeof(UserService)) as UserService;

                if (user != null)
                {
                    if (SystemUserConfiguration.HasAccount(user.Account))
                    {
                        // System accounts delete with an empty user name; others pass their own
                        // Name to DeleteLog.
                        rm.Second = programService.DeleteLog(businessTypes, beginDate, endDate, "");
                    }
                    else
                    {
                        rm.Second = programService.DeleteLog(businessTypes, beginDate, endDate, user.Name);
                    }
                }

                // First is true even when no session user existed and no delete was made.
                rm.First = true;
            }
            catch (Exception err)
            {
                nlog.Error(err);
                rm.First = false;
                rm.Fourth = err.Message;
            }

            ResponseWrite(rm);
        }
        #endregion
    }
}
