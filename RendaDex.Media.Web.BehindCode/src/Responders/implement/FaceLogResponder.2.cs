/*
 * Serves the face-log pages of the web back end: Process reads the "action" request parameter and
 * hands off to one handler, which parses the filters, asks FaceLogService for data and reports
 * through one ResponseModel written by ResponseWrite. Query handlers return a page of rows plus
 * the unpaged total, while export handlers fetch the full set, save it as a GB2312 CSV in a fresh
 * GUID-named folder and return the file's virtual path. The filters are a JSON string list in
 * "data", a start and end date, an optional age range and, for paged queries, start and limit.
 * Parse failures and service errors are caught inside each handler and come back as a false
 * success flag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using Newtonsoft.Json;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Serialization;
using RendaDex.Media.Service;
using System.Text;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    /// <summary>
    /// 人脸日志接口
    /// </summary>
    public class FaceLogResponder : BaseResponder,IResponder
    {
        public string ID
        {
            get { return "facelog"; }
        }
        public void Process()
        {
            // Written at info level on every request, before the action is known.
            nlog.Info("facelog test");
            var request = HttpContext.Current.Request;
            var response = HttpContext.Current.Response;

            // Action names are matched case-sensitively. A missing or unknown action matches no
            // case, so no response body is written.
            var action = request.Params.Get("action");
            switch (action)
            {
                case "stat":
                    FindStat(request, response);
                    break;
                case "exportstat":
                    ExportStat(request, response);
                    break;
                case "findstatistics":
                    FindStatistics(request, response);
                    break;
                case "exportstatistics":
                    ExportStatistics(request, response);
                    break;
                case "detail":
                    FindDetails(request, response);
                    break;
                case "exportdetail":
                    ExportDetails(request, response);
                    break;
                case "facestatage":
                    FaceStatAge(request, response);
                    break;
                case "facestatplayer":
                    FaceStatPlayer(request, response);
                    break;
                case "facestattimegroup":
                    FaceStatTimeGroup(request, response);
                    break;
            }
        }

        /// <summary>
        /// 查询日志
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void FindStat(HttpRequest request, HttpResponse response)
        {
            // ResponseModel carries the result: First is the success flag, Second the payload,
            // Third the unpaged total and Fourth the error message. The single ResponseWrite at
            // the end sends whichever branch ran.
            var resposeModel = new ResponseModel();

            try
            {
                var data = request.Params.Get("data");
                var resourcesData = request.Params.Get("resources");
                // DateTime.Parse throws on a missing or malformed date. The catch turns that into
                // First = false with the parse message in Fourth.
                var startDate = DateTime.Parse(request.Params.Get("startDate"));
                var endDate = DateTime.Parse(request.Params.Get("endDate"));
                var type = request.Params.Get("type");
                // Both "data" and "resources" are JSON arrays of strings. They are passed to the
                // service as they are.
                var players = JsonHelper.DeserializeObject<List<string>>(data);
                var resources = JsonHelper.DeserializeObject<List<string>>(resourcesData);
                var limitstring = string.Empty;
                // Paging falls back to start 0 and limit 1 when a parameter is absent. For
                // example, start=20 with limit=10 asks for the third page of ten. A non-numeric
                // value makes Convert.ToInt32 throw, and the catch reports it.
                int start = 0;
                limitstring = request.Params.Get("start");
                if (!string.IsNullOrEmpty(limitstring))
                    start = Convert.ToInt32(limitstring);
                int limit = 1;
                limitstring = request.Params.Get("limit");
                if (!string.IsNullOrEmpty(limitstring))
                    limit = Convert.ToInt32(limitstring);

                // The age range defaults to 0 and 100 when either bound is empty. Neither bound is
                // checked against the other before it reaches the service.
                int minAge = 0;
                int maxAge = 100;
                int totalCount = 0;
                if (!string.IsNullOrEmpty(request.Params.Get("minAge")))
                    minAge = int.Parse(request.Params.Get("minAge"));
                if (!string.IsNullOrEmpty(request.Params.Get("maxAge")))
                    maxAge = int.Parse(request.Params.Get("maxAge"));

                var faceLogService = new FaceLogService();
                // The service returns one page and reports the unpaged row count through the out
                // parameter. That count goes into Third so the client can size its pager.
                var stats = faceLogService.FindStatPage(players,resources,startDate, endDate,minAge,maxAge, start, limit, out totalCount);
                resposeModel.First = true;
                resposeModel.Second = stats;
                resposeModel.Third = totalCount;
            }
            catch (Exception e)
            {
                resposeModel.First = false;
                resposeModel.Fourth = e.Message;
            }
            ResponseWrite(resposeModel, false);
        }

        /// <summary>
        /// 导出日志
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void ExportStat(HttpRequest request, HttpResponse response)
        {
            var resposeModel = new ResponseModel();

            try
            {
                var data = request.Params.Get("data");
                var resourcesData = request.Params.Get("resources");
                var startDate = DateTime.Parse(request.Params.Get("startDate"));
                var endDate = DateTime.Parse(request.Params.Get("endDate"));
                var type = request.Params.Get("type");

                var players = JsonHelper.DeserializeObject<List<string>>(data);
                var resources = JsonHelper.DeserializeObject<List<string>>(resourcesData);
                var limitstring = string.Empty;

                int minAge = 0;
                int maxAge = 100;
                if (!string.IsNullOrEmpty(request.Params.Get("minAge")))
                    minAge = int.Parse(request.Params.Get("minAge"));
                if (!string.IsNullOrEmpty(request.Params.Get("maxAge")))
                    maxAge = int.Parse(request.Params.Get("maxAge"));

                // A new GUID folder per export keeps two exports of the same date range from
                // overwriting each other. The file name itself is just the two dates joined by " ~
                // ".
                var fileName = "/opt/temp/export/facelog/" + Guid.NewGuid().ToString("D")+ "/";
                fileName = fileName + startDate.ToString("yyyy-MM-dd").Replace("/", "-") + " ~ " + endDate.ToString("yyyy-MM-dd").Replace("/", "-") + ".csv";
                var faceLogService = new FaceLogService();
                // The unpaged FindStat is used here, so the CSV holds every matching row, not one
                // page.
                var stats = faceLogService.FindStat(players, resources, startDate, endDate, minAge,maxAge);
                // MapPath turns the virtual path into a physical one for writing. Second receives
                // the virtual path, which the client uses to fetch the file.
                SaveStatCSV(stats,request.MapPath(fileName));

                resposeModel.First = true;
                resposeModel.Second = fileName;
            }
            catch (Exception e)
            {
                resposeModel.First = false;
                resposeModel.Fourth = e.Message;
                BaseResponder.nlog.Error(e);
            }
            ResponseWrite(resposeModel, false);
        }

        /// <summary>
        /// 保存为 CSV
        /// </summary>
        /// <param name="data"></param>
        /// <param name="fileName"></param>
        public void SaveStatCSV(List<FaceLogStatModel> data, string fileName)
        {
            // The directory is created here because each export's GUID folder does not exist yet.
            if (!Directory.Exists(Path.GetDirectoryName(fileName)))
                Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            // With append set to false, any existing file at the path is overwritten. The text is
            // encoded as GB2312.
            using (StreamWriter streamWriter = new StreamWriter(fileName, false, Encoding.GetEncoding("GB2312")))
            {
                // The header's six columns line up, in order, with the six fields written for each
                // row below.
                streamWriter.WriteLine("终端名称,节目名称,资源,总人数,男性人数,女性人数");
                foreach (var log in data)
                {
                    streamWriter.WriteLine("{0},{1},{2},{3},{4},{5}", log.PlayerName, log.ProgramName, log.Item, log.Total, log.ManCount, log.WomanCount);
                }
            }
        }

        /// <summary>
        /// 查询统计日志
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void FindStatistics(HttpRequest request, HttpResponse response)
        {
            var resposeModel = new ResponseModel();

            try
            {
                var data = request.Params.Get("data");
                var startDate = DateTime.Parse(request.Params.Get("startDate"));
                var endDate = DateTime.Parse(request.Params.Get("endDate"));
                var type = request.Params.Get("type");
                var players = JsonHelper.DeserializeObject<List<string>>(data);
                var limitstring = string.Empty;
                int start = 0;
                limitstring = request.Params.Get("start");
                if (!string.IsNullOrEmpty(limitstring))
                    start = Convert.ToInt32(limitstring);
                int limit = 1;
                limitstring = request.Params.Get("limit");
                if (!string.IsNullOrEmpty(limitstring))
                    limit = Convert.ToInt32(limitstring);
                int totalCount = 0;
                int minAge = 0;
                int maxAge = 100;
                if (!string.IsNullOrEmpty(request.Params.Get("minAge")))
                    minAge = int.Parse(request.Params.Get("minAge"));
                if (!string.IsNullOrEmpty(request.Params.Get("maxAge")))
                    maxAge = int.Parse(request.Params.Get("maxAge"));
                var faceLogService = new FaceLogService();
                // Unlike FindStat, this query is narrowed by the "type" parameter instead of a
                // resources list.
                var statistics = faceLogService.FindStatisticPage(players, type, startDate, endDate, minAge, maxAge, start, limit, out totalCount);

                resposeModel.First = true;
                resposeModel.Second = statistics;
                resposeModel.Third = totalCount;
            }
            catch (Exception e)
            {
                resposeModel.First = false;
                resposeModel.Fourth = e.Message;
            }
            ResponseWrite(resposeModel, false);
        }

        private void ExportStatistics(HttpRequest request, HttpResponse response)
        {
            var resposeModel = new ResponseModel();

            try
            {
                var data = request.Params.Get("data");
                var startDate = DateTime.Parse(request.Params.Get("startDate"));
                var endDate = DateTime.Parse(request.Params.Get("endDate"));
                int minAge = 0;
                int maxAge = 100;
                if (!string.IsNullOrEmpty(request.Params.Get("minAge")))
                    minAge = int.Parse(request.Params.Get("minAge"));
                if (!string.IsNullOrEmpty(request.Params.Get("maxAge")))
                    maxAge = int.Parse(request.Params.Get("maxAge"));
                var type = request.Params.Get("type");
                var players = JsonHelper.DeserializeObject<List<string>>(data);

                var fileName = "/opt/temp/export/facelog/" + Guid.NewGuid().ToString("D") + "/";
                fileName = fileName + startDate.ToString("yyyy-MM-dd").Replace("/", "-") + " ~ " + endDate.ToString("yyyy-MM-dd").Replace("/", "-") + ".csv";
                var faceLogService = new FaceLogService();
                // This is the unpaged statistic query, so every grouped row is exported.
                var statistics = faceLogService.FindStatistic(players, type, startDate, endDate, minAge,maxAge);

                SaveStatisticsCSV(statistics, request.MapPath(fileName));

                resposeModel.First = true;
                resposeModel.Second = fileName;
            }
            catch (Exception e)
            {
                resposeModel.First = false;
                // The exception is logged, and the response still carries First = false.
                BaseResponder.nlog.Error(e);
            }
            ResponseWrite(resposeModel, false);
        }

        public void SaveStatisticsCSV(List<FaceLogStatisticModel> data, string fileName)
        {
            if (!Directory.Exists(Path.GetDirectoryName(fileName)))
                Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            // Same file handling as SaveStatCSV: the folder is created, the file is overwritten
            // and GB2312 is used. Each row has five columns that match the header order.
            using (StreamWriter streamWriter = new StreamWriter(fileName, false, Encoding.GetEncoding("GB2312")))
            {
                streamWriter.WriteLine("类型,资源,总人数,男性人数,女性人数");
                foreach (var log in data)
                {
                    streamWriter.WriteLine("{0},{1},{2},{3},{4}", log.ItemType , log.Item,  log.Total, log.ManCount, log.WomanCount);
                }
            }
        }

        private void FindDetails(HttpRequest request, HttpResponse response)
        {
            var resposeModel = new ResponseModel();

            try
            {
                var data = request.Params.Get("data");
                var startDate = DateTime.Parse(request.Params.Get("startDate"));
                var endDate = DateTime.Parse(request.Params.Get("endDate"));

                //限制月份不能跨月
                int day = 0;
                // The month check runs first and sets day to 1. The week check can then overwrite
                // it with 2, so a range that both crosses a month and exceeds seven days reports
                // the week message. A range of exactly seven days passes, because start plus seven
                // days is not less than end.
                if (startDate.Year != endDate.Year || startDate.Month != endDate.Month)
                {
                    day = 1;
                }
                //限制时间段在一周内
                if (startDate.AddDays(7) < endDate)
                {
                    day = 2;
                }
                // The early ResponseWrite is followed by return, so the shared ResponseWrite after
                // the try block is not reached a second time.
                if (day != 0)
                {
                    resposeModel.First = false;
                    resposeModel.Fourth = (day == 1 ? "详细查询不能跨月操作!" : "详细查询不支持超过一周的查询!");
                    ResponseWrite(resposeModel, false);
                    return;
                }

                var type = request.Params.Get("type");
                // This runs after the date-window check, so a request with a bad range and no data
                // reports the date error. Only a missing parameter is caught here; an empty string
                // goes on to deserialization.
                if (data == null)
                {
                    resposeModel.First = false;
                    resposeModel.Fourth = "请选择终端进行查询！";
                    ResponseWrite(resposeModel, false);
                    return;
                }

                int minAge = 0;
                int maxAge = 100;
                if (!string.IsNullOrEmpty(request.Params.Get("minAge")))
                    minAge = int.Parse(request.Params.Get("minAge"));
                if (!string.IsNullOrEmpty(request.Params.Get("maxAge")))
                    maxAge = int.Parse(request.Params.Get("maxAge"));

                var limitstring = string.Empty;
                int start = 0;
                limitstring = request.Params.Get("start");
                if (!string.IsNullOrEmpty(limitstring))
                    start = Convert.ToInt32(limitstring);
                int limit = 1;
                limitstring = request.Params.Get("limit");
                if (!string.IsNullOrEmpty(limitstring))
                    limit = Convert.ToInt32(limitstring);




                var players = JsonHelper.DeserializeObject<List<string>>(data);
                var faceLogService = new FaceLogService();

                int totalCount = 0;
                // Detail rows are paged the same way as FindStat, with the total in Third.
                var entitys = faceLogService.FindDetailPage(players, type, startDate, endDate, minAge, maxAge, start, limit,out totalCount);

                resposeModel.First = true;
                resposeModel.Second = entitys;
                resposeModel.Third = totalCount;
            }
            catch (Exception e)
            {
                resposeModel.First = false;
                resposeModel.Fourth = e.Message;
                BaseResponder.nlog.Error(e);
            }
            ResponseWrite(resposeModel, false);
        }

        private void ExportDetails(HttpRequest request, HttpResponse response)
        {
            var resposeModel = new ResponseModel();

            try
            {
                var data = request.Params.Get("data");
                var startDate = DateTime.Parse(request.Params.Get("startDate"));
                var endDate = DateTime.Parse(request.Params.Get("endDate"));

                int minAge = 0;
                int maxAge = 100;
                if (!string.IsNullOrEmpty(request.Params.Get("minAge")))
                    minAge = int.Parse(request.Params.Get("minAge"));
                if (!string.IsNullOrEmpty(request.Params.Get("maxAge")))
                    maxAge = int.Parse(request.Params.Get("maxAge"));

                //限制月份不能跨月
                int day = 0;
                // The same month-then-week window rule as FindDetails applies, with
                // export-specific messages.
                if (startDate.Year != endDate.Year || startDate.Month != endDate.Month)
                {
                    day = 1;
                }
                //限制时间段在一周内
                if (startDate.AddDays(7) < endDate)
                {
                    day = 2;
                }
                if (day != 0)
                {
                    resposeModel.First = false;
                    resposeModel.Fourth = (day == 1 ? "详细导出不能跨月操作!" : "详细导出不支持超过一周的查询!");
                    ResponseWrite(resposeModel, false);
                    return;
                }

                var type = request.Params.Get("type");
                // Reached only after the window check, so the date error takes precedence over
                // missing data.
                if (data == null)
                {
                    resposeModel.First = false;
                    resposeModel.Fourth = "请选择终端进行详细日志导出！";
                    ResponseWrite(resposeModel, false);
                    return;
                }
                var fileName = "/opt/temp/export/facelog/" + Guid.NewGuid().ToString("D") + "/";
                fileName = fileName + startDate.ToString("yyyy-MM-dd").Replace("/", "-") + " ~ " + endDate.ToString("yyyy-MM-dd").Replace("/", "-") + ".csv";
                var players = JsonHelper.DeserializeObject<List<string>>(data);
                var faceLogService = new FaceLogService();
                // The unpaged detail query is used, and its rows are written by SaveDetailCSV.
                var entitys = faceLogService.FindDetail(players, type, startDate, endDate, minAge, maxAge);
                SaveDetailCSV(entitys,request.MapPath(fileName));

                resposeModel.First = true;
                resposeModel.Second = fileName;
            }
            catch (Exception e)
            {
                resposeModel.First = false;
                resposeModel.Fourth = e.Message;
            }
            ResponseWrite(resposeModel, false);
        }

        public void FaceStatAge(HttpRequest request, HttpResponse response)
        {
            var resposeModel = new ResponseModel();

            try
            {
                var data = request.Params.Get("data");
                var startDate = DateTime.Parse(request.Params.Get("startDate"));
                var endDate = DateTime.Parse(request.Params.Get("endDate"));

                var players = JsonHelper.DeserializeObject<List<string>>(data);

                // The service comes from ServiceManager instead of being constructed. This query
                // is filtered only by the data list and the date range, with no age or paging
                // parameters.
                var faceLogService = ServiceManager.GetByType(typeof(FaceLogService)) as FaceLogService;
                var stats = faceLogService.FaceStatAge(players, startDate, endDate);

                resposeModel.First = true;
                resposeModel.Second = stats;
            }
            catch (Exception e)
            {
                resposeModel.First = false;
                resposeModel.Fourth = e.Message;
            }
            ResponseWrite(resposeModel, false);
        }
        public void FaceStatPlayer(HttpRequest request, HttpResponse response)
        {
            var resposeModel = new ResponseModel();

            try
            {
                var data = request.Params.Get("data");
                var startDate = DateTime.Parse(request.Params.Get("startDate"));
                var endDate = DateTime.Parse(request.Params.Get("endDate"));

                var players = JsonHelper.DeserializeObject<List<string>>(data);

                var faceLogService = ServiceManager.GetByType(typeof(FaceLogService)) as FaceLogService;
                // Same pattern as FaceStatAge; only the service method differs.
                var stats = faceLogService.FaceStatPlayer(players, startDate, endDate);

                resposeModel.First = true;
                resposeModel.Second = stats;
            }
            catch (Exception e)
            {
                resposeModel.First = false;
                resposeModel.Fourth = e.Message;
            }
            ResponseWrite(resposeModel, false);
        }
        public void FaceStatTimeGroup(HttpRequest request, HttpResponse response)
        {
            var resposeModel = new ResponseModel();

            try
            {
                var data = request.Params.Get("data");
                var startDate = DateTime.Parse(request.Params.Get("startDate"));
                var endDate = DateTime.Parse(request.Params.Get("endDate"));

                var players = JsonHelper.DeserializeObject<List<string>>(data);

                var faceLogService = ServiceManager.GetByType(typeof(FaceLogService)) as FaceLogService;
                // Same pattern as FaceStatAge; the result is grouped by the service's
                // FaceStatTimeGroup.
                var stats = faceLogService.FaceStatTimeGroup(players, startDate, endDate);

                resposeModel.First = true;
                resposeModel.Second = stats;
            }
            catch (Exception e)
            {
                resposeModel.First = false;
                resposeModel.Fourth = e.Message;
            }
            ResponseWrite(resposeModel, false);
        }

        public void SaveDetailCSV(List<FaceLogModel> data,string fileName)
        {
            if (!Directory.Exists(Path.GetDirectoryName(fileName)))
                Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            using (StreamWriter streamWriter = new StreamWriter(fileName, false, Encoding.GetEncoding("GB2312")))
            {
                streamWriter.WriteLine("终端名称,节目名称,日期,类型,资源,性别,年龄,批次号");
                foreach (var log in data)
                {
                    // Gender 0 is written as "女", and any other value, including unexpected ones,
                    // as "男".
                    var gender = "男";
                    if (log.Gender == 0){
                        gender = "女";
                    }
                    // The eight values follow the header order, and age is written from AgeString,
                    // not from a numeric field.
                    streamWriter.WriteLine("{0},{1},{2},{3},{4},{5},{6},{7}", log.PlayerName, log.ProgramName, log.LogDate, log.ItemType, log.Item, gender, log.AgeString,log.BatchNo);
                }
            }
        }
    }
}
