/*
 * Serves face-log statistics, details and CSV exports for the "facelog" responder. Process reads
 * the "action" request parameter and routes it to one handler, and only after
 * CheckPermission("log_viewLog", true) returns true. Each handler follows the same steps. It
 * parses the terminal list (JSON in "data"), the date range and, where used, the age bounds and
 * paging values. It then calls a fresh FaceLogService and fills a ResponseModel, where First is
 * the success flag, Second the payload, Third the total row count for paged queries and Fourth an
 * error message. Export handlers write a GB2312 CSV under a new unique folder and return its
 * virtual path instead of the rows.
 */
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Serialization;
using RendaDex.Media.Service;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Text;
using System.Web;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    public class FaceLogResponder : BaseResponder, IResponder
    {
        /// <summary>
        /// Constant key "facelog" exposed through IResponder; it does not depend on the request.
        /// </summary>
        public string ID
        {
            get
            {
                return "facelog";
            }
        }

        /// <summary>
        /// Writes a response only when the action matches a case and the permission check passes;
        /// an unknown action, or a refused permission, returns without calling ResponseWrite here.
        /// </summary>
        public void Process()
        {
            // Logged at Info level on every call, before the action is known.
            nlog.Info("facelog test");
            var request = HttpContext.Current.Request;
            var response = HttpContext.Current.Response;

            // Request.Params merges query string, form, cookies and server variables, so "action"
            // may come from any of them; a missing action is null, which matches no case and falls
            // to default.
            switch (request.Params.Get("action"))
            {
                case "stat":
                    if (CheckPermission("log_viewLog", true))
                        FindStat(request, response);
                    break;

                case "exportstat":
                    if (CheckPermission("log_viewLog", true))
                        ExportStat(request, response);
                    break;

                case "findstatistics":
                    if (CheckPermission("log_viewLog", true))
                        FindStatistics(request, response);
                    break;

                case "exportstatistics":
                    if (CheckPermission("log_viewLog", true))
                        ExportStatistics(request, response);
                    break;

                case "detail":
                    if (CheckPermission("log_viewLog", true))
                        FindDetails(request, response);
                    break;

                case "exportdetail":
                    if (CheckPermission("log_viewLog", true))
                        ExportDetails(request, response);
                    break;

                case "facestatage":
                    if (CheckPermission("log_viewLog", true))
                        FaceStatAge(request, response);
                    break;

                case "facestatplayer":
                    if (CheckPermission("log_viewLog", true))
                        FaceStatPlayer(request, response);
                    break;

                case "facestattimegroup":
                    if (CheckPermission("log_viewLog", true))
                        FaceStatTimeGroup(request, response);
                    break;

                case "facestatitemtype":
                    if (CheckPermission("log_viewLog", true))
                        FaceStatItemType(request, response);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Paged per-terminal statistics, optionally filtered by resource list and age, returned as
        /// one page plus the full count so the client can page through results.
        /// </summary>
        private void FindStat(HttpRequest request, HttpResponse response)
        {
            var result = new ResponseModel();
            try
            {
                var data = request.Params.Get("data");
                var resources = request.Params.Get("resources");
                // DateTime.Parse throws on a missing or malformed date; the catch below turns that
                // into First = false with the exception text in Fourth.
                var startDate = DateTime.Parse(request.Params.Get("startDate"));
                var endDate = DateTime.Parse(request.Params.Get("endDate"));
                var type = request.Params.Get("type");
                var terminal = JsonHelper.DeserializeObject<List<string>>(data);
                var itemList = JsonHelper.DeserializeObject<List<string>>(resources);

                // start defaults to 0 and limit to 1 when absent or empty; for example
                // start=20&limit=10 yields iStart 20, iLimit 10, and a non-numeric value makes
                // Convert.ToInt32 throw into the catch.
                var start = string.Empty;
                int iStart = 0;
                start = request.Params.Get("start");
                if (!string.IsNullOrEmpty(start))
                    iStart = Convert.ToInt32(start);

                int iLimit = 1;
                start = request.Params.Get("limit");
                if (!string.IsNullOrEmpty(start))
                    iLimit = Convert.ToInt32(start);

                int totalCount = 0;
                // Age bounds default to the inclusive-looking range 0 to 100 when the parameters
                // are absent or empty; int.Parse throws on non-numeric text, which ends in the
                // catch.
                int minAge = 0, maxAge = 100;
                if (!string.IsNullOrEmpty(request.Params.Get("minAge")))
                    minAge = int.Parse(request.Params.Get("minAge"));
                if (!string.IsNullOrEmpty(request.Params.Get("maxAge")))
                    maxAge = int.Parse(request.Params.Get("maxAge"));
                var faceLogService = new FaceLogService();
                // The service fills totalCount through out, independent of the page size, and it
                // is returned in Third beside the page.
                var results = faceLogService.FindStatPage(terminal, itemList, startDate, endDate, minAge, maxAge, iStart, iLimit, out totalCount);
                result.First = true;
                result.Second = results;
                result.Third = totalCount;
            }
            catch (Exception ex)
            {
                // On failure Second and Third keep whatever ResponseModel starts with.
                result.First = false;
                result.Fourth = ex.Message;
            }
            // Reached on both paths, so each call writes one response.
            ResponseWrite(result);
        }

        /// <summary>
        /// Same filters as FindStat but without paging; the whole result set is written to a CSV
        /// file and only the file's virtual path is returned.
        /// </summary>
        private void ExportStat(HttpRequest request, HttpResponse response)
        {
            var result = new ResponseModel();
            try
            {
                var data = request.Params.Get("data");
                var resources = request.Params.Get("resources");
                var startDate = DateTime.Parse(request.Params.Get("startDate"));
                var endDate = DateTime.Parse(request.Params.Get("endDate"));
                var type = request.Params.Get("type");
                var terminal = JsonHelper.DeserializeObject<List<string>>(data);
                var itemList = JsonHelper.DeserializeObject<List<string>>(resources);
                var start = string.Empty;
                int minAge = 0, maxAge = 100;
                if (!string.IsNullOrEmpty(request.Params.Get("minAge")))
                    minAge = int.Parse(request.Params.Get("minAge"));
                if (!string.IsNullOrEmpty(request.Params.Get("maxAge")))
                    maxAge = int.Parse(request.Params.Get("maxAge"));
                // A new GUID in "D" format (32 hex digits with hyphens) gives each export its own
                // folder, so two exports with the same date range write different files.
                string tempID = @"/opt/temp/export/facelog/" + Guid.NewGuid().ToString("D") + "/";
                // The file name is "<start> ~ <end>.csv" with both dates in yyyy-MM-dd form,
                // placed inside the GUID folder.
                tempID = tempID + startDate.ToString("yyyy-MM-dd").Replace("/", "-") + " ~ " + endDate.ToString("yyyy-MM-dd").Replace("/", "-") + ".csv";
                var faceLogService = new FaceLogService();
                var results = faceLogService.FindStat(terminal, itemList, startDate, endDate, minAge, maxAge);
                // MapPath turns the virtual path into a physical one for writing, while Second
                // below carries the unmapped virtual path.
                SaveStatCSV(results, request.MapPath(tempID));
                result.First = true;
                result.Second = tempID;
            }
            catch (Exception ex)
            {
                result.First = false;
                result.Fourth = ex.Message;
                // Unlike FindStat, export failures are also written to the log.
                nlog.Error(ex);
            }
            ResponseWrite(result);
        }

        /// <summary>
        /// Creates the target folder when missing, then writes one header row of translated labels
        /// and one row per model with six comma-separated fields in the same column order as the
        /// header.
        /// </summary>
        public void SaveStatCSV(List<FaceLogStatModel> data, String fileName)
        {
            if (!Directory.Exists(Path.GetDirectoryName(fileName)))
                Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            // append is false, so an existing file at this path is overwritten; GB2312 is the
            // encoding of the bytes written.
            using (var csvFile = new StreamWriter(fileName, false, Encoding.GetEncoding("GB2312")))
            {
                csvFile.WriteLine("{0},{1},{2},{3},{4},{5}",
                    tr("Terminal name"),
                     tr("program_name") ,
                      tr("Resource") ,
                      tr("total") ,
                      tr("Males") ,
                      tr("Woman"));
                // An empty list leaves a file holding only the header row.
                foreach (var s in data)
                {
                    csvFile.WriteLine("{0},{1},{2},{3},{4},{5}",
                        s.PlayerName,
                        s.ProgramName,
                        s.Item,
                        s.Total,
                        s.ManCount,
                        s.WomanCount);
                }
            }
        }

        /// <summary>
        /// Paged statistics grouped under the "type" parameter, which is passed to the service;
        /// paging and age defaults are parsed exactly as in FindStat.
        /// </summary>
        private void FindStatistics(HttpRequest request, HttpResponse response)
        {
            var result = new ResponseModel();
            try
            {
                var data = request.Params.Get("data");
                var startDate = DateTime.Parse(request.Params.Get("startDate"));
                var endDate = DateTime.Parse(request.Params.Get("endDate"));
                var type = request.Params.Get("type");
                var terminal = JsonHelper.DeserializeObject<List<string>>(data);
                var start = string.Empty;
                int iStart = 0;
                start = request.Params.Get("start");
                if (!string.IsNullOrEmpty(start))
                    iStart = Convert.ToInt32(start);

                int iLimit = 1;
                start = request.Params.Get("limit");
                if (!string.IsNullOrEmpty(start))
                    iLimit = Convert.ToInt32(start);

                int totalCount = 0;
                int minAge = 0, maxAge = 100;
                if (!string.IsNullOrEmpty(request.Params.Get("minAge")))
                    minAge = int.Parse(request.Params.Get("minAge"));
                if (!string.IsNullOrEmpty(request.Params.Get("maxAge")))
                    maxAge = int.Parse(request.Params.Get("maxAge"));
                var faceLogService = new FaceLogService();
                // totalCount comes back through out and is returned in Third next to the current
                // page.
                var results = faceLogService.FindStatisticPage(terminal, type, startDate, endDate, minAge, maxAge, iStart, iLimit, out totalCount);
                result.First = true;
                result.Second = results;
                result.Third = totalCount;
            }
            catch (Exception ex)
            {
                result.First = false;
                result.Fourth = ex.Message;
            }
            ResponseWrite(result);
        }

        /// <summary>
        /// Unpaged counterpart of FindStatistics that writes every row to a CSV and returns its
        /// virtual path in Second.
        /// </summary>
        private void ExportStatistics(HttpRequest request, HttpResponse response)
        {
            var result = new ResponseModel();
            try
            {
                var data = request.Params.Get("data");
                var startDate = DateTime.Parse(request.Params.Get("startDate"));
                var endDate = DateTime.Parse(request.Params.Get("endDate"));
                int minAge = 0, maxAge = 100;
                if (!string.IsNullOrEmpty(request.Params.Get("minAge")))
                    minAge = int.Parse(request.Params.Get("minAge"));
                if (!string.IsNullOrEmpty(request.Params.Get("maxAge")))
                    maxAge = int.Parse(request.Params.Get("maxAge"));
                var type = request.Params.Get("type");
                var terminal = JsonHelper.DeserializeObject<List<string>>(data);
                // Same unique-folder and date-range file naming as ExportStat.
                string tempID = @"/opt/temp/export/facelog/" + Guid.NewGuid().ToString("D") + "/";
                tempID = tempID + startDate.ToString("yyyy-MM-dd").Replace("/", "-") + " ~ " + endDate.ToString("yyyy-MM-dd").Replace("/", "-") + ".csv";
                var faceLogService = new FaceLogService();
                var results = faceLogService.FindStatistic(terminal, type, startDate, endDate, minAge, maxAge);
                SaveStatisticsCSV(results, request.MapPath(tempID));
                result.First = true;
                result.Second = tempID;
            }
            catch (Exception ex)
            {
                // Only First is set here; the exception is logged.
                result.First = false;
                nlog.Error(ex);
            }
            ResponseWrite(result);
        }

        /// <summary>
        /// Five-column CSV, program type first, with the same folder creation, overwrite and GB2312
        /// encoding as SaveStatCSV.
        /// </summary>
        public void SaveStatisticsCSV(List<FaceLogStatisticModel> data, String fileName)
        {
            if (!Directory.Exists(Path.GetDirectoryName(fileName)))
                Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            using (var csvFile = new StreamWriter(fileName, false, Encoding.GetEncoding("GB2312")))
            {
                csvFile.WriteLine("{0},{1},{2},{3},{4}",
                    tr("ProgramType"),
                      tr("Resource"),
                      tr("total"),
                      tr("Males"),
                      tr("Woman"));
                foreach (var s in data)
                {
                    csvFile.WriteLine("{0},{1},{2},{3},{4}",
                        s.ItemType,
                        s.Item,
                        s.Total,
                        s.ManCount,
                        s.WomanCount);
                }
            }
        }

        /// <summary>
        /// Paged per-record detail query; it accepts only ranges inside one calendar month and no
        /// longer than seven days, and checks these before looking at the terminal list.
        /// </summary>
        private void FindDetails(HttpRequest request, HttpResponse response)
        {
            var result = new ResponseModel();
            try
            {
                var data = request.Params.Get("data");
                var startDate = DateTime.Parse(request.Params.Get("startDate"));
                var endDate = DateTime.Parse(request.Params.Get("endDate"));

                var er = 0;
                // Compares year and month of both ends, so a range starting on the 28th of one
                // month and ending on the 2nd of the next sets er to 1.
                if (startDate.Year != endDate.Year || startDate.Month != endDate.Month)
                {
                    er = 1;
                }
                // Runs after the month check and overwrites er, so a range that is both
                // cross-month and over a week reports the week message; times count, so start
                // 00:00 and end exactly seven days later at 00:00 is still allowed, while start on
                // the 3rd and end on the 12th sets er to 2.
                if (startDate.AddDays(7) < endDate)
                {
                    er = 2;
                }
                // The early ResponseWrite and return mean the final ResponseWrite is not reached,
                // keeping one response per call.
                if (er != 0)
                {
                    result.First = false;
                    result.Fourth = er == 1 ? tr("cantacrossmouths") : tr("exceedweekarenotsupported");
                    ResponseWrite(result);
                    return;
                }

                var type = request.Params.Get("type");
                // Checked only after the date rules, so a bad range is reported ahead of a missing
                // terminal list.
                if (data == null)
                {
                    result.First = false;
                    result.Fourth = tr("Please select terminal");
                    ResponseWrite(result);
                    return;
                }
                int minAge = 0, maxAge = 100;
                if (!string.IsNullOrEmpty(request.Params.Get("minAge")))
                    minAge = int.Parse(request.Params.Get("minAge"));
                if (!string.IsNullOrEmpty(request.Params.Get("maxAge")))
                    maxAge = int.Parse(request.Params.Get("maxAge"));
                var start = string.Empty;
                int iStart = 0;
                start = request.Params.Get("start");
                if (!string.IsNullOrEmpty(start))
                    iStart = Convert.ToInt32(start);

                // limit defaults to 1 when absent, as in the other paged handlers.
                int iLimit = 1;
                start = request.Params.Get("limit");
                if (!string.IsNullOrEmpty(start))
                    iLimit = Convert.ToInt32(start);
                var terminal = JsonHelper.DeserializeObject<List<string>>(data);
                var faceLogService = new FaceLogService();
                var totalCount = 0;

                // totalCount is filled by the service through out and returned in Third alongside
                // the page.
                var results=faceLogService.FindDetailPage(terminal, type, startDate, endDate, minAge, maxAge, iStart, iLimit, out totalCount);

                result.First = true;
                result.Second = results;
                result.Third = totalCount;
            }
            catch (Exception ex)
            {
                result.First = false;
                result.Fourth = ex.Message;
                nlog.Error(ex);
            }

            ResponseWrite(result);
        }

        /// <summary>
        /// Unpaged counterpart of FindDetails with the same month and seven-day rules, writing all
        /// matching records to a CSV.
        /// </summary>
        private void ExportDetails(HttpRequest request, HttpResponse response)
        {
            var result = new ResponseModel();
            try
            {
                var data = request.Params.Get("data");
                var startDate = DateTime.Parse(request.Params.Get("startDate"));
                var endDate = DateTime.Parse(request.Params.Get("endDate"));
                // Ages are parsed before the range checks here, so a non-numeric age fails in the
                // catch before any range message is produced.
                int minAge = 0, maxAge = 100;
                if (!string.IsNullOrEmpty(request.Params.Get("minAge")))
                    minAge = int.Parse(request.Params.Get("minAge"));
                if (!string.IsNullOrEmpty(request.Params.Get("maxAge")))
                    maxAge = int.Parse(request.Params.Get("maxAge"));
                var er = 0;
                if (startDate.Year != endDate.Year || startDate.Month != endDate.Month)
                {
                    er = 1;
                }
                if (startDate.AddDays(7) < endDate)
                {
                    er = 2;
                }
                if (er != 0)
                {
                    result.First = false;
                    result.Fourth = er == 1 ? tr("cantacrossmouths") : tr("exceedweekarenotsupported");
                    ResponseWrite(result);
                    return;
                }

                var type = request.Params.Get("type");
                // A missing "data" parameter stops the export before any folder or file is
                // created.
                if (data == null)
                {
                    result.First = false;
                    result.Fourth = tr("Please select terminal");
                    ResponseWrite(result);
                    return;
                }
                // Same GUID folder and date-range file name scheme as the other exports.
                string tempID = @"/opt/temp/export/facelog/" + Guid.NewGuid().ToString("D") + "/";
                tempID = tempID + startDate.ToString("yyyy-MM-dd").Replace("/", "-") + " ~ " + endDate.ToString("yyyy-MM-dd").Replace("/", "-") + ".csv";
                var terminal = JsonHelper.DeserializeObject<List<string>>(data);
                var faceLogService = new FaceLogService();

                // FindDetail takes no paging arguments, so the file holds every matching record.
                var results = faceLogService.FindDetail(terminal, type, startDate, endDate, minAge, maxAge);
                SaveDetailCSV(results, request.MapPath(tempID));
                result.First = true;
                result.Second = tempID;
            }
            catch (Exception ex)
            {
                result.First = false;
                result.Fourth = ex.Message;
                nlog.Error(ex);
            }

            ResponseWrite(result);
        }

        /// <summary>
        /// Eight-column detail CSV with translated headers; the gender code is turned into a
        /// translated word per row, and other fields are written as their default string form.
        /// </summary>
        public void SaveDetailCSV(List<FaceLogModel> data, String fileName)
        {
            if (!Directory.Exists(Path.GetDirectoryName(fileName)))
                Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            using (var csvFile = new StreamWriter(fileName, false, Encoding.GetEncoding("GB2312")))
            {
                csvFile.WriteLine("{0},{1},{2},{3},{4},{5},{6},{7}", 
                    tr("Terminal name"),
                    tr("program_name"),
                     tr("Date"),
                    tr("ProgramType"), 
                    tr("Resource"), 
                    tr("sex"), 
                    tr("age"), 
                    tr("batch_no"));

                // Declared once outside the loop and reset to the male label on every iteration
                // before the check.
                string sex;
                foreach (var s in data)
                {
                    sex = tr("male");
                    // Only Gender 0 maps to the female label; every other value, including
                    // unexpected codes, is written as male.
                    if (s.Gender == 0)
                    {
                        sex = tr("female");
                    }
                    csvFile.WriteLine("{0},{1},{2},{3},{4},{5},{6},{7}",
                        s.PlayerName,
                        s.ProgramName,
                        s.LogDate,
                        s.ItemType,
                        s.Item,
                        sex,
                        s.AgeString,
                        s.BatchNo);
                }
            }
        }

        /// <summary>
        /// Age breakdown for the terminals and dates; no age filter or paging is read, and Third
        /// stays unset.
        /// </summary>
        public void FaceStatAge(HttpRequest request, HttpResponse response)
        {
            var result = new ResponseModel();
            try
            {
                var data = request.Params.Get("data");
                var startDate = DateTime.Parse(request.Params.Get("startDate"));
                var endDate = DateTime.Parse(request.Params.Get("endDate"));
                // Parse errors in dates or the terminal JSON end in the catch, with the message
                // returned in Fourth.
                var terminal = JsonHelper.DeserializeObject<List<string>>(data);
                var faceLogService = new FaceLogService();
                var results = faceLogService.FaceStatAge(terminal, startDate, endDate);
                result.First = true;
                result.Second = results;
            }
            catch (Exception ex)
            {
                result.First = false;
                result.Fourth = ex.Message;
            }
            ResponseWrite(result);
        }

        /// <summary>
        /// Per-terminal breakdown over the date range, using the same minimal inputs and response
        /// shape as FaceStatAge.
        /// </summary>
        public void FaceStatPlayer(HttpRequest request, HttpResponse response)
        {
            var result = new ResponseModel();
            try
            {
                var data = request.Params.Get("data");
                var startDate = DateTime.Parse(request.Params.Get("startDate"));
                var endDate = DateTime.Parse(request.Params.Get("endDate"));
                var terminal = JsonHelper.DeserializeObject<List<string>>(data);
                var faceLogService = new FaceLogService();
                var results = faceLogService.FaceStatPlayer(terminal, startDate, endDate);
                result.First = true;
                result.Second = results;
            }
            catch (Exception ex)
            {
                result.First = false;
                result.Fourth = ex.Message;
            }
            ResponseWrite(result);
        }

        /// <summary>
        /// Time-grouped breakdown over the date range; takes only terminals and dates and returns
        /// the service result in Second.
        /// </summary>
        public void FaceStatTimeGroup(HttpRequest request, HttpResponse response)
        {
            var result = new ResponseModel();
            try
            {
                var data = request.Params.Get("data");
                var startDate = DateTime.Parse(request.Params.Get("startDate"));
                var endDate = DateTime.Parse(request.Params.Get("endDate"));
                var terminal = JsonHelper.DeserializeObject<List<string>>(data);
                var faceLogService = new FaceLogService();
                var results = faceLogService.FaceStatTimeGroup(terminal, startDate, endDate);
                result.First = true;
                result.Second = results;
            }
            catch (Exception ex)
            {
                result.First = false;
                result.Fourth = ex.Message;
            }
            ResponseWrite(result);
        }

        /// <summary>
        /// Breakdown by item type; same inputs, error handling and response shape as the other
        /// FaceStat handlers.
        /// </summary>
        private void FaceStatItemType(HttpRequest request, HttpResponse response)
        {
            var result = new ResponseModel();
            try
            {
                var data = request.Params.Get("data");
                var startDate = DateTime.Parse(request.Params.Get("startDate"));
                var endDate = DateTime.Parse(request.Params.Get("endDate"));
                var terminal = JsonHelper.DeserializeObject<List<string>>(data);
                var faceLogService = new FaceLogService();
                // The service result is passed through unchanged as the payload in Second.
                var results = faceLogService.FaceStatItemType(terminal, startDate, endDate);
                result.First = true;
                result.Second = results;
            }
            catch (Exception ex)
            {
                result.First = false;
                result.Fourth = ex.Message;
            }
            ResponseWrite(result);
        }
    }
}
