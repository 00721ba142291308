/*
 * Serves the statistics screens of a web back end: Process reads the action parameter and, after a
 * permission check, hands the current request to one handler. Each handler parses dates, JSON id
 * lists and paging values from the request, mostly calls a statistics, log, online-time or runtime
 * service, and writes one ResponseModel. In that model, First flags success, Second carries the
 * rows or an export path, Third a total count where paging applies, and Fourth an error message.
 * Most export handlers write a GB2312 CSV into a fresh GUID folder and return its virtual path.
 * The group-tree and online/offline handlers share helpers that walk parent-child group rows and
 * gather per-day base data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.IO;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model;
using RendaDex.Media.Serialization;
using RendaDex.Media.Service;
using System.Data;
using System.Threading.Tasks;
namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    /// <summary>
    /// Inherits nlog, tr, CheckPermission, CommonPermission and ResponseWrite from BaseResponder
    /// and declares no fields of its own, so every handler works only on locals and the current
    /// request.
    /// </summary>
    public class StatisticsResponder : BaseResponder, IResponder
    {
        /// <summary>
        /// Fixed identifier exposed through IResponder; it never changes per request.
        /// </summary>
        public string ID
        {
            get { return "statistics"; }
        }
        /// <summary>
        /// 处理请求
        /// </summary>
        public void Process()
        {
            // Reads the ambient HttpContext, so Process must run on a request thread where
            // HttpContext.Current is set, or these lines throw before any handler runs.
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            // The action name is logged before dispatch, so every call is traced even when the
            // permission check then blocks it.
            string action = request.Params.Get("action");
            nlog.Info("statistics.action=" + action);
            // Cases are matched case-sensitively (commonExport keeps its capital E); an action
            // that matches no case leaves this method without writing a response.
            switch (action)
            {
                // The named-permission actions pass two permission names joined with Logical.And,
                // while the remaining actions pass CommonPermission with a flag; of those, only
                // statisticdb passes false.
                case "stat": if (CheckPermission(new string[2] { "statistics_View", "statistics_ShowFaceStatisticByProgramMaterial" }, Logical.And)) Stat(request, response); break;
                case "exportstat": if (CheckPermission(new string[2] { "statistics_ShowFaceStatisticByProgramMaterial", "statistics_ShowStatisticChart" }, Logical.And)) ExportStat(request, response); break;
                case "findstatistics": if (CheckPermission(new string[2] { "statistics_ShowFaceStatisticByMaterial", "statistics_View" }, Logical.And)) FindDBStatistics(request, response); break;
                case "exportstatistics": if (CheckPermission(new string[2] { "statistics_ShowFaceStatisticByMaterial", "statistics_ShowStatisticChart" }, Logical.And)) ExportStatistics(request, response); break;
                case "detail": if (CheckPermission(new string[2] { "statistics_View", "statistics_ShowFaceIdentify" }, Logical.And)) FindDBDetails(request, response); break;
                case "exportdetail": if (CheckPermission(new string[2] { "statistics_ShowFaceIdentify", "statistics_ShowStatisticChart" }, Logical.And)) ExportDetails(request, response); break;
                case "runtime": if (CheckPermission(CommonPermission, true)) FindRuntime(request, response); break;
                case "exportruntime": if (CheckPermission(CommonPermission, true)) ExportRuntimes(request, response); break;
                case "onlinetime": if (CheckPermission(CommonPermission, true)) FindOnlineTime(request, response); break;
                case "exportonlinetime": if (CheckPermission(CommonPermission, true)) ExportOnlineTimes(request, response); break;
                case "statisticdb": if (CheckPermission(CommonPermission, false)) StatisticDB(request, response); break;
                case "statitemtype": if (CheckPermission(CommonPermission, true)) StatItemType(request, response); break;
                case "statonlineoffline": if (CheckPermission(CommonPermission, true)) StatOnLineOffLine(request, response); break;
                case "statonlineoffline2": if (CheckPermission(CommonPermission, true)) StatOnLineOffLine2(request, response); break;
                case "statplayeraction": if (CheckPermission(CommonPermission, true)) StatPlayerAction(request, response); break;
                case "statactionlog": if (CheckPermission(CommonPermission, true)) StatActionlog(request, response); break;
                case "statprogramsendlog": if (CheckPermission(CommonPermission, true)) StatProgramSendLog(request, response); break;
                case "getalllevel": if (CheckPermission(CommonPermission, true)) GetAllLevel(request, response); break;
                case "commonExport": if (CheckPermission(CommonPermission, true)) CommonExport(request, response); break;
            }
        }
        /// <summary>
        /// Returns one page of play statistics grouped by terminal, programme and material for the
        /// chosen terminals, materials and date range.
        /// </summary>
        private void Stat(HttpRequest request, HttpResponse response)
        {
            ResponseModel result = new ResponseModel();
            try
            {

                string data = request.Params.Get("data");
                string resources = request.Params.Get("resources");
                // DateTime.Parse throws on a missing or malformed date; the catch turns that into
                // First false with the exception message in Fourth.
                DateTime startDate = DateTime.Parse(request.Params.Get("startDate"));
                DateTime endDate = DateTime.Parse(request.Params.Get("endDate"));
                string type = request.Params.Get("type");
                // Both terminal and material lists arrive as JSON string arrays in the data and
                // resources parameters.
                List<string> terminals = JsonHelper.DeserializeObject<List<string>>(data);
                List<string> materials = JsonHelper.DeserializeObject<List<string>>(resources);
                string param;
                // Paging defaults to offset 0 and a page of one row when start or limit is absent;
                // a non-numeric value makes Convert.ToInt32 throw, which ends in the catch.
                int start = 0;
                param = request.Params.Get("start");
                if (!string.IsNullOrEmpty(param)) start = Convert.ToInt32(param);
                int limit = 1;
                param = request.Params.Get("limit");
                if (!string.IsNullOrEmpty(param)) limit = Convert.ToInt32(param);
                int totalCount = 0;
                DBStatisticService dbStatisticService = new DBStatisticService();

                // StatPage fills totalCount with the size of the whole result, which goes to Third
                // next to the single page in Second.
                List<LogStatModel> data2 = dbStatisticService.StatPage(terminals, materials, startDate, endDate, start, limit, out totalCount);

                result.First = true;
                result.Second = data2;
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
        /// 按大分类查询
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void StatItemType(HttpRequest request, HttpResponse response)
        {
            // Returns totals per broad category for the chosen terminals and date range, with no
            // paging.
            ResponseModel result = new ResponseModel();
            try
            {
                string data = request.Params.Get("data");
                DateTime startDate = DateTime.Parse(request.Params.Get("startDate"));
                DateTime endDate = DateTime.Parse(request.Params.Get("endDate"));
                List<string> terminals = JsonHelper.DeserializeObject<List<string>>(data);
                // The service comes from ServiceManager instead of a new instance; if the lookup
                // yields anything that is not a DBStatisticService, the as-cast gives null and the
                // call below throws into the catch.
                DBStatisticService service = ServiceManager.GetByType(typeof(DBStatisticService)) as DBStatisticService;
                List<StatModel> data2 = service.StatItemType(terminals, startDate, endDate);
                result.First = true;
                result.Second = data2;
            }
            catch (Exception ex)
            {
                result.First = false;
                result.Fourth = ex.Message;
            }
            ResponseWrite(result);
        }
        /// <summary>
        /// 导出按节目材料查询统计列表
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void ExportStat(HttpRequest request, HttpResponse response)
        {
            // Builds the same statistics as Stat but for the whole range without paging, writes
            // them to CSV and returns the file's virtual path.
            ResponseModel result = new ResponseModel();
            try
            {

                string data = request.Params.Get("data");
                string resources = request.Params.Get("resources");
                DateTime startDate = DateTime.Parse(request.Params.Get("startDate"));
                DateTime endDate = DateTime.Parse(request.Params.Get("endDate"));
                string type = request.Params.Get("type");
                List<string> terminals = JsonHelper.DeserializeObject<List<string>>(data);
                List<string> materials = JsonHelper.DeserializeObject<List<string>>(resources);
                // A new GUID folder per call keeps two exports of the same range and title from
                // targeting one file; the name is the translated title followed by start ~ end in
                // yyyy-MM-dd.
                string filePath = "/opt/temp/export/statistics/" + Guid.NewGuid().ToString("D") + "/";
                filePath += this.tr("Log Statistics (by programme material)")+startDate.ToString("yyyy-MM-dd").Replace("/", "-") + " ~ " + endDate.ToString("yyyy-MM-dd").Replace("/", "-") + ".csv";
                DBStatisticService dbStatisticService = new DBStatisticService();
                // Stat, not StatPage, so every matching row lands in the file.
                List<LogStatModel> data2 = dbStatisticService.Stat(terminals, materials, startDate, endDate);
                // MapPath turns the virtual path into a physical one for writing, while Second
                // returns the virtual path itself.
                SaveStatCSV(data2, request.MapPath(filePath));
                result.First = true;
                result.Second = filePath;
            }
            catch (Exception ex)
            {
                result.First = false;
                result.Fourth = ex.Message;
                // Export handlers log the exception as well as returning its message, unlike the
                // plain query handlers above.
                nlog.Error(ex);
            }
            ResponseWrite(result);
        }

        /// <summary>
        /// 存储csv格式的素材播放统计
        /// </summary>
        /// <param name="data">统计集合</param>
        /// <param name="fileName">文件名</param>
        public void SaveStatCSV(List<LogStatModel> data, string fileName)
        {
            // Creates the GUID folder on first use; CreateDirectory also builds any missing parent
            // folders.
            if (!Directory.Exists(Path.GetDirectoryName(fileName)))
                Directory.CreateDirectory(Path.GetDirectoryName(fileName));

            // append is false, so an existing file of that name is overwritten; text is encoded in
            // the GB2312 code page rather than UTF-8.
            using (StreamWriter sw = new StreamWriter(fileName, false, Encoding.GetEncoding("GB2312")))
            {
                // Header cells are translated through tr, so column titles follow the current
                // language while the column order stays fixed.
                sw.WriteLine("{0},{1},{2},{3},{4}",
                    this.tr("Terminal name"), this.tr("program_name"), this.tr("Resource"), this.tr("playtimes"), this.tr("playduration"));
                foreach (LogStatModel logModel in data)
                {
                    // Concatenating with "" turns a null text field into an empty string before
                    // ReplaceCharacter, which would otherwise throw on null; the numeric Times and
                    // Len columns are written unquoted.
                    sw.WriteLine("{0},{1},{2},{3},{4}",
                        ReplaceCharacter("" + logModel.PlayerName), ReplaceCharacter("" + logModel.ProgramName), ReplaceCharacter("" + logModel.Item), logModel.Times, logModel.Len);
                }
            }
        }
        /// <summary>
        /// Returns one page of per-day play totals by material for the chosen terminals, optionally
        /// filtered by the type parameter.
        /// </summary>
        private void FindDBStatistics(HttpRequest request, HttpResponse response)
        {
            ResponseModel result = new ResponseModel();
            try
            {
                string data = request.Params.Get("data");
                DateTime startDate = DateTime.Parse(request.Params.Get("startDate"));
                DateTime endDate = DateTime.Parse(request.Params.Get("endDate"));
                string type = request.Params.Get("type");
                List<string> terminals = JsonHelper.DeserializeObject<List<string>>(data);
                string param = string.Empty;
                int start = 0;
                param = request.Params.Get("start");
                if (!string.IsNullOrEmpty(param)) start = Convert.ToInt32(param);
                int limit = 1;
                param = request.Params.Get("limit");
                if (!string.IsNullOrEmpty(param)) limit = Convert.ToInt32(param);
                int totalCount = 0;
                DBStatisticService dbStatisticService = new DBStatisticService();
                ResourceService resourceService = new ResourceService();

                // Find_DayPage gets the type filter and fills totalCount for Third, mirroring the
                // paging contract of Stat.
                List<StatisticsModel> data2 = dbStatisticService.Find_DayPage(terminals, startDate, endDate, type, start, limit, out totalCount);

                result.First = true;
                result.Second = data2;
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
        /// Exports the per-day material totals of FindDBStatistics for the whole range, without
        /// paging, to a CSV file.
        /// </summary>
        private void ExportStatistics(HttpRequest request, HttpResponse response)
        {
            ResponseModel result = new ResponseModel();
            try
            {
                string data = request.Params.Get("data");
                DateTime startDate = DateTime.Parse(request.Params.Get("startDate"));
                DateTime endDate = DateTime.Parse(request.Params.Get("endDate"));
                string type = request.Params.Get("type");
                List<string> terminals = JsonHelper.DeserializeObject<List<string>>(data);

                string filePath = "/opt/temp/export/statistics/" + Guid.NewGuid().ToString("D") + "/";
                filePath += this.tr("Play log (statistics by material)") + startDate.ToString("yyyy-MM-dd").Replace("/", "-") + " ~ " + endDate.ToString("yyyy-MM-dd").Replace("/", "-") + ".csv";
                DBStatisticService dbStatisticService = new DBStatisticService();
                // Find_Day is the unpaged counterpart of Find_DayPage and takes the same filters.
                List<StatisticsModel> data2 = dbStatisticService.Find_Day(terminals, startDate, endDate, type);
                SaveStatisticsCSV(data2, request.MapPath(filePath));
                result.First = true;
                result.Second = filePath;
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
        /// 通用导出
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void CommonExport(HttpRequest request, HttpResponse response)
        {
            // Writes caller-supplied lines to a CSV named after the type parameter and returns its
            // virtual path.
            ResponseModel result = new ResponseModel();
            try
            {
                string type = request.Params.Get("type");
                // Each string in the data array becomes one finished CSV line; no escaping is
                // added, so the client must send the cells already formatted.
                List<string> ls = JsonHelper.DeserializeObject<List<string>>(request.Params.Get("data"));
                DateTime date = DateTime.Now;
                string exportFolder = "/opt/temp/export/statistics/";
                // The name is type plus local time to the second; two calls with the same type
                // within one second resolve to the same file, and the later one overwrites the
                // earlier.
                string filePath = exportFolder + type + date.ToString("yyyyMMddHHmmss");
                filePath += ".csv";
                // baseDir is the resolved export folder ending in exactly one separator, so a
                // sibling folder whose name only starts with statistics cannot pass the prefix
                // test below.
                string baseDir = Path.GetFullPath(request.MapPath(exportFolder)).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string fullPath = Path.GetFullPath(request.MapPath(filePath));
                // type is spliced into the path, so separators or .. segments in it could move the
                // target; GetFullPath resolves them, and any result outside the export folder is
                // refused, comparing without regard to case.
                if (!fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                {
                    throw new ArgumentException("Invalid export type", "type");
                }
                // The resolved physical path is used for writing, while Second keeps the virtual
                // form built above.
                SaveStatisticsCSVNew(ls, fullPath);
                result.First = true;
                result.Second = filePath;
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
        /// 存储csv格式的素材播放统计
        /// </summary>
        /// <param name="data">统计集合</param>
        /// <param name="fileName">文件名</param>
        public void SaveStatisticsCSV(List<StatisticsModel> data, string fileName)
        {
            if (!Directory.Exists(Path.GetDirectoryName(fileName)))
                Directory.CreateDirectory(Path.GetDirectoryName(fileName));

            // Same encoding and overwrite rule as SaveStatCSV.
            using (StreamWriter sw = new StreamWriter(fileName, false, Encoding.GetEncoding("GB2312")))
            {
                sw.WriteLine("{0},{1},{2},{3},{4}",
                    this.tr("Date"), this.tr("Resource"), this.tr("ProgramType"), this.tr("playtimes"), this.tr("playduration"));
                foreach (StatisticsModel logModel in data)
                {
                    // LogDate and Type are written as they format by default and unquoted; only
                    // Url passes through ReplaceCharacter.
                    sw.WriteLine("{0},{1},{2},{3},{4}",
                        logModel.LogDate, ReplaceCharacter("" + logModel.Url), logModel.Type, logModel.Times, logModel.Len);
                }
            }
        }
        /// <summary>
        /// 导出，把字符串集合逐行存到csv文件中
        /// </summary>
        /// <param name="data"></param>
        /// <param name="fileName"></param>
        public void SaveStatisticsCSVNew(List<string> data, string fileName)
        {
            // Creates the target folder if it is missing, as the other writers do.
            if (!Directory.Exists(Path.GetDirectoryName(fileName)))
                Directory.CreateDirectory(Path.GetDirectoryName(fileName));

            using (StreamWriter sw = new StreamWriter(fileName, false, Encoding.GetEncoding("GB2312")))
            {
                // Lines are written verbatim in list order; an empty list yields an empty file,
                // and a null list throws, which CommonExport turns into an error response.
                for (int i = 0; i < data.Count; i++)
                {
                    sw.WriteLine( data[i]);
                }
            }
        }

        /// <summary>
        /// Returns one page of individual play-log rows for the chosen terminals, limited to a
        /// range of at most seven days.
        /// </summary>
        private void FindDBDetails(HttpRequest request, HttpResponse response)
        {
            ResponseModel result = new ResponseModel();
            try
            {
                string data = request.Params.Get("data");
                DateTime startDate = DateTime.Parse(request.Params.Get("startDate"));
                DateTime endDate = DateTime.Parse(request.Params.Get("endDate"));
                int isTimeOver = 0;

                // The range may span seven days at most: a start at midnight with an end exactly
                // seven days later passes, while one second more is refused before any query runs.
                if (startDate.AddDays(7d) < endDate)
                {
                    isTimeOver = 2;
                }
                // The refusal writes its own response and returns, so the final ResponseWrite is
                // skipped and only one response goes out.
                if (isTimeOver != 0)
                {
                    result.First = false;
                    result.Fourth = tr("morethanoneweek");
                    ResponseWrite(result);
                    return;
                }
                string type = request.Params.Get("type");
                // Only a missing data parameter is refused; an empty JSON array or other value
                // still reaches the service.
                if (data == null)
                {
                    result.First = false;
                    result.Fourth = tr("terminaltoquery");
                    ResponseWrite(result);
                    return;
                }
                string param = string.Empty;
                int start = 0;
                param = request.Params.Get("start");
                // Same paging defaults as Stat: offset 0, one row.
                if (!string.IsNullOrEmpty(param)) start = Convert.ToInt32(param);
                int limit = 1;
                param = request.Params.Get("limit");
                if (!string.IsNullOrEmpty(param)) limit = Convert.ToInt32(param);
                List<string> terminals = JsonHelper.DeserializeObject<List<string>>(data);
                LogsService logsService = new LogsService();
                ResourceService resourceService = new ResourceService();
                int totalCount = 0;
                // FindPage applies the type filter and returns the unpaged total through
                // totalCount.
                List<LogModel> data2 = logsService.FindPage(terminals, type, startDate, endDate, start, limit, out totalCount);
                result.First = true;
                result.Second = data2;
                result.Third = totalCount;
            }
            catch (Exception ex)
            {
                // Errors here are logged, and the response carries First false without a message
                // in Fourth.
                result.First = false;
                nlog.Error(ex);
            }
            ResponseWrite(result);
        }

        /// <summary>
        /// Exports the detail play log of FindDBDetails for a range of at most seven days to CSV.
        /// </summary>
        private void ExportDetails(HttpRequest request, HttpResponse response)
        {
            ResponseModel result = new ResponseModel();
            try
            {
                string data = request.Params.Get("data");
                DateTime startDate = DateTime.Parse(request.Params.Get("startDate"));
                DateTime endDate = DateTime.Parse(request.Params.Get("endDate"));
                int isTimeOver = 0;
                // Same seven-day limit as FindDBDetails, answered with the export-specific message
                // key.
                if (startDate.AddDays(7d) < endDate)
                {
                    isTimeOver = 2;
                }
                if (isTimeOver != 0)
                {
                    result.First = false;
                    result.Fourth = tr("exportweek");
                    ResponseWrite(result);
                    return;
                }
                string type = request.Params.Get("type");
                // A missing terminal list is refused with its own message before any file path is
                // built.
                if (data == null)
                {
                    result.First = false;
                    result.Fourth = tr("Please select terminal");
                    ResponseWrite(result);
                    return;
                }
                string filePath = "/opt/temp/export/statistics/" + Guid.NewGuid().ToString("D") + "/";
                filePath += this.tr("Play log (details)") + startDate.ToString("yyyy-MM-dd").Replace("/", "-") + " ~ " + endDate.ToString("yyyy-MM-dd").Replace("/", "-") + ".csv";
                List<string> terminals = JsonHelper.DeserializeObject<List<string>>(data);
                LogsService logsService = new LogsService();
                ResourceService resourceService = new ResourceService();
                // Find returns every matching row; the seven-day limit is the only bound on the
                // file size here.
                List<LogModel> data2 = logsService.Find(terminals, type, startDate, endDate);
                SaveDetailCSV(data2, request.MapPath(filePath));
                result.First = true;
                result.Second = filePath;
            }
            catch (Exception ex)
            {
                result.First = false;
                result.Fourth = ex.Message;
            }
            ResponseWrite(result);
        }

        /// <summary>
        /// 存储csv格式的统计详情
        /// </summary>
        /// <param name="data">统计集合</param>
        /// <param name="fileName">文件名</param>
        public void SaveDetailCSV(List<LogModel> data, string fileName)
        {
            if (!Directory.Exists(Path.GetDirectoryName(fileName)))
                Directory.CreateDirectory(Path.GetDirectoryName(fileName));

            // Same encoding and overwrite rule as the other writers.
            using (StreamWriter sw = new StreamWriter(fileName, false, Encoding.GetEncoding("GB2312")))
            {
                sw.WriteLine("{0},{1},{2},{3},{4},{5},{6}",
                    this.tr("Terminal name"), this.tr("program_name"), this.tr("Date"), this.tr("Category"), this.tr("Resource"), this.tr("ProgramType"), this.tr("duration"));
                foreach (LogModel logModel in data)
                {
                    // Terminal, programme and Url text is escaped; LogDate, Category, Type and Len
                    // go out unquoted.
                    sw.WriteLine("{0},{1},{2},{3},{4},{5},{6}",
                        ReplaceCharacter("" + logModel.PlayerName), ReplaceCharacter("" + logModel.ProgramName), logModel.LogDate, logModel.Category, ReplaceCharacter("" + logModel.Url), logModel.Type, logModel.Len);
                }
            }
        }

        /// <summary>
        /// Returns per-day online time for the chosen terminals; unlike the detail queries, no
        /// limit on the date range is checked.
        /// </summary>
        private void FindOnlineTime(HttpRequest request, HttpResponse response)
        {
            ResponseModel result = new ResponseModel();
            try
            {
                string data = request.Params.Get("data");
                DateTime startDate = DateTime.Parse(request.Params.Get("startDate"));
                DateTime endDate = DateTime.Parse(request.Params.Get("endDate"));
                // A missing terminal list gets a translated message and an early return, so only
                // one response is written.
                if (data == null)
                {
                    result.First = false;
                    result.Fourth = tr("terminaltoquery");
                    ResponseWrite(result);
                    return;
                }
                List<string> terminals = JsonHelper.DeserializeObject<List<string>>(data);
                PlayerOnlineService playerOnlineService = new PlayerOnlineService();
                // The same Statistics call feeds ExportOnlineTimes, so the screen and the file
                // show the same rows.
                List<PlayerOnlineResultModel> data2 = playerOnlineService.Statistics(terminals, startDate, endDate);
                result.First = true;
                result.Second = data2;
            }
            catch (Exception ex)
            {
                // Errors are logged and reported with First false and no message.
                result.First = false;
                nlog.Error(ex);
            }
            ResponseWrite(result);
        }

        /// <summary>
        /// Writes the online-time rows of FindOnlineTime to a CSV under the onlines export folder.
        /// </summary>
        private void ExportOnlineTimes(HttpRequest request, HttpResponse response)
        {
            ResponseModel result = new ResponseModel();
            try
            {
                string data = request.Params.Get("data");
                DateTime startDate = DateTime.Parse(request.Params.Get("startDate"));
                DateTime endDate = DateTime.Parse(request.Params.Get("endDate"));
                if (data == null)
                {
                    result.First = false;
                    result.Fourth = tr("terminaltoquery");
                    ResponseWrite(result);
                    return;
                }
                // The file name is only the date range; the GUID folder keeps exports apart.
                string filePath = "/opt/temp/export/onlines/" + Guid.NewGuid().ToString("D") + "/";
                filePath += startDate.ToString("yyyy-MM-dd").Replace("/", "-") + " ~ " + endDate.ToString("yyyy-MM-dd").Replace("/", "-") + ".csv";
                List<string> terminals = JsonHelper.DeserializeObject<List<string>>(data);
                PlayerOnlineService playerOnlineService = new PlayerOnlineService();
                List<PlayerOnlineResultModel> data2 = playerOnlineService.Statistics(terminals, startDate, endDate);
                SaveOnlineTimesCSV(data2, request.MapPath(filePath));
                result.First = true;
                result.Second = filePath;
            }
            catch (Exception ex)
            {
                result.First = false;
                result.Fourth = ex.Message;
            }
            ResponseWrite(result);
        }

        /// <summary>
        /// 存储csv格式的播放器统计
        /// </summary>
        /// <param name="data">统计集合</param>
        /// <param name="fileName">文件名</param>
        public void SaveOnlineTimesCSV(List<PlayerOnlineResultModel> data, string fileName)
        {
            if (!Directory.Exists(Path.GetDirectoryName(fileName)))
                Directory.CreateDirectory(Path.GetDirectoryName(fileName));

            // Same encoding and overwrite rule as the other writers.
            using (StreamWriter sw = new StreamWriter(fileName, false, Encoding.GetEncoding("GB2312")))
            {
                sw.WriteLine("{0},{1},{2}", this.tr("Date"), this.tr("Terminal name"), this.tr("OnlineTime"));
                foreach (PlayerOnlineResultModel playerModel in data)
                {
                    // Only the terminal name is escaped; LogDate and OnlineTime are written as
                    // they format by default.
                    sw.WriteLine("{0},{1},{2}", playerModel.LogDate, ReplaceCharacter("" + playerModel.PlayerName), playerModel.OnlineTime);
                }
            }
        }

        /// <summary>
        /// Returns per-day running time for the chosen terminals within a single calendar month.
        /// </summary>
        private void FindRuntime(HttpRequest request, HttpResponse response)
        {
            ResponseModel result = new ResponseModel();
            try
            {
                string data = request.Params.Get("data");
                DateTime startDate = DateTime.Parse(request.Params.Get("startDate"));
                DateTime endDate = DateTime.Parse(request.Params.Get("endDate"));
                int isTimeOver = 0;
                // Start and end must share year and month: a start on the 28th with an end on the
                // 2nd of the next month is refused, while any two days of one month pass, even
                // with the end before the start.
                if (startDate.Year != endDate.Year || startDate.Month != endDate.Month)
                {
                    result.First = false;
                    // isTimeOver is still 0 at this point, so the second message key is the one
                    // returned.
                    result.Fourth = isTimeOver == 1 ? tr("cantacrossmouths") : tr("exceedweekarenotsupported");
                    ResponseWrite(result);
                    return;
                }
                if (data == null)
                {
                    result.First = false;
                    result.Fourth = tr("terminaltoquery");
                    ResponseWrite(result);
                    return;
                }
                List<string> terminals = JsonHelper.DeserializeObject<List<string>>(data);
                PlayerRuntimeService playerRuntimeService = new PlayerRuntimeService();
                // PlayerRuntimeService.Statistics feeds both this view and ExportRuntimes.
                List<PlayerRuntimeResultModel> data2 = playerRuntimeService.Statistics(terminals, startDate, endDate);
                result.First = true;
                result.Second = data2;
            }
            catch (Exception ex)
            {
                result.First = false;
                nlog.Error(ex);
            }
            ResponseWrite(result);
        }

        /// <summary>
        /// Writes the running-time rows of FindRuntime to a CSV under the runtimes export folder,
        /// with the same one-month rule.
        /// </summary>
        private void ExportRuntimes(HttpRequest request, HttpResponse response)
        {
            ResponseModel result = new ResponseModel();
            try
            {
                string data = request.Params.Get("data");
                DateTime startDate = DateTime.Parse(request.Params.Get("startDate"));
                DateTime endDate = DateTime.Parse(request.Params.Get("endDate"));
                int isTimeOver = 0;
                // Same calendar-month rule as FindRuntime, reported with the export message key.
                if (startDate.Year != endDate.Year || startDate.Month != endDate.Month)
                {
                    result.First = false;
                    result.Fourth = isTimeOver == 1 ? tr("cantacrossmouths") : tr("runtimeexportonemoths");
                    ResponseWrite(result);
                    return;
                }
                if (data == null)
                {
                    result.First = false;
                    result.Fourth = tr("terminaltoquery");
                    ResponseWrite(result);
                    return;
                }
                // New GUID folder per call; the file name is only the date range.
                string filePath = "/opt/temp/export/runtimes/" + Guid.NewGuid().ToString("D") + "/";
                filePath += startDate.ToString("yyyy-MM-dd").Replace("/", "-") + " ~ " + endDate.ToString("yyyy-MM-dd").Replace("/", "-") + ".csv";
                List<string> terminals = JsonHelper.DeserializeObject<List<string>>(data);
                PlayerRuntimeService playerRuntimeService = new PlayerRuntimeService();
                List<PlayerRuntimeResultModel> data2 = playerRuntimeService.Statistics(terminals, startDate, endDate);
                SaveRuntimeCSV(data2, request.MapPath(filePath));
                result.First = true;
                result.Second = filePath;
            }
            catch (Exception ex)
            {
                result.First = false;
                result.Fourth = ex.Message;
            }
            ResponseWrite(result);
        }

        /// <summary>
        /// 存储csv格式的播放器统计
        /// </summary>
        /// <param name="data">统计集合</param>
        /// <param name="fileName">文件名</param>
        public void SaveRuntimeCSV(List<PlayerRuntimeResultModel> data, string fileName)
        {
            if (!Directory.Exists(Path.GetDirectoryName(fileName)))
                Directory.CreateDirectory(Path.GetDirectoryName(fileName));

            // Same encoding and overwrite rule as the other writers.
            using (StreamWriter sw = new StreamWriter(fileName, false, Encoding.GetEncoding("GB2312")))
            {
                sw.WriteLine("{0},{1},{2}", this.tr("Date"), this.tr("Terminal name"), this.tr("running_time"));
                foreach (PlayerRuntimeResultModel playerModel in data)
                {
                    // Only the terminal name is escaped; LogDate and Runtime are written unquoted.
                    sw.WriteLine("{0},{1},{2}", playerModel.LogDate, ReplaceCharacter("" + playerModel.PlayerName), playerModel.Runtime);
                }
            }
        }

        /// <summary>
        /// Returns the whole player-group tree under a synthetic root, each node carrying the
        /// device ids beneath it.
        /// </summary>
        private void StatOnLineOffLine2(HttpRequest request, HttpResponse response)
        {
            ResponseModel result = new ResponseModel();
            try
            {
                // The root has level 0, so top-level groups get level 1 and each step down adds
                // one.
                ExtPlayerStatTreeNodeModel pagePlayerStatTreeRootNodeModel = new ExtPlayerStatTreeNodeModel();
                pagePlayerStatTreeRootNodeModel.Id = "root";
                pagePlayerStatTreeRootNodeModel.Text = "/";
                pagePlayerStatTreeRootNodeModel.Leaf = false;
                pagePlayerStatTreeRootNodeModel.Level = 0;

                DBStatisticService service = ServiceManager.GetByType(typeof(DBStatisticService)) as DBStatisticService;
                // Top-level rows are those whose ParentId is the empty string; a row with a null
                // ParentId matches no parent and is left out of the tree.
                pagePlayerStatTreeRootNodeModel.Children = GetPlayerGroupChildren("", service.GetStatPlayerGroup(), pagePlayerStatTreeRootNodeModel);
                result.First = true;
                result.Second = pagePlayerStatTreeRootNodeModel;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                result.First = false;
                result.Fourth = ex.Message;
            }
            ResponseWrite(result);
        }

        /// <summary>
        /// 获取当前播放器组的下所有的DeviceId
        /// </summary>
        /// <param name="parentId"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        private List<string> GetDeviceIds(string parentId, List<ExtPlayerStatTreeNodeModel> data)
        {
            // Collects, depth first, the ids of every device row below parentId, at any depth,
            // without duplicates.
            List<string> deviceIds = new List<string>();
            // Siblings are visited in Code order, so the result follows the tree's display order;
            // ParentId links must not form a cycle, or the recursion never ends.
            foreach (ExtPlayerStatTreeNodeModel t in data.Where(t => t.ParentId == parentId).OrderBy(t => t.Code).ToList())
            {
                // IsGroup equal to "n" marks a device row; group rows add nothing themselves but
                // are still descended into.
                if (t.IsGroup == "n")
                {
                    if (!deviceIds.Contains(t.Id))
                    {
                        deviceIds.Add(t.Id);
                    }
                }
                // Example: group g holds device d1 and subgroup s, and s holds device d2;
                // GetDeviceIds("g") gives d1, d2 when d1 sorts before s by Code.
                foreach (string c in GetDeviceIds(t.Id, data))
                {
                    // Contains keeps each id once even if the same device id appears under several
                    // parents.
                    if (!deviceIds.Contains(c))
                    {
                        deviceIds.Add(c);
                    }
                }
            }
            return deviceIds;
        }
        /// <summary>
        /// 从播放器组集合中获取指定Id的父级的所有子集
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private List<ExtPlayerStatTreeNodeModel> GetPlayerGroupChildren(string parentId, List<ExtPlayerStatTreeNodeModel> data, ExtPlayerStatTreeNodeModel startTreeRoot)
        {
            // Builds a fresh node for each child of parentId and recurses, so the source rows in
            // data are never modified.
            List<ExtPlayerStatTreeNodeModel> playerGroupChildren = new List<ExtPlayerStatTreeNodeModel>();
            var items = data.Where(t => t.ParentId == parentId).OrderBy(t => t.Code);
            foreach (ExtPlayerStatTreeNodeModel item in items.ToList())
            {
                ExtPlayerStatTreeNodeModel playerGroupModel = new ExtPlayerStatTreeNodeModel();
                playerGroupModel.Id = item.Id;
                playerGroupModel.Name = item.Name;
                playerGroupModel.Text = item.Name;
                playerGroupModel.Code = item.Code;
                playerGroupModel.ParentId = item.ParentId;
                playerGroupModel.IsChecked = item.IsChecked;
                playerGroupModel.IsGroup = item.IsGroup;
                playerGroupModel.Level = startTreeRoot.Level + 1;
                ((StatModel)playerGroupModel).Count1 = startTreeRoot.Level + 1;
                // Each node gets its own full subtree walk, so a group node lists every device
                // beneath it, not only its direct children.
                playerGroupModel.DeviceIdS = GetDeviceIds(item.Id, data);
                if (item.IsGroup == "n")
                {
                    // startTreeRoot here is the parent being built; a device is also pushed into
                    // its parent's list, which for the synthetic root is the only way it receives
                    // ids, so its DeviceIdS must already hold a list.
                    if (!startTreeRoot.DeviceIdS.Contains(item.Id))
                    {
                        startTreeRoot.DeviceIdS.Add(item.Id);
                    }
                    // A device has no children, so GetDeviceIds returned an empty list for it;
                    // adding its own id lets each device node report itself.
                    if (!playerGroupModel.DeviceIdS.Contains(item.Id))
                    {
                        playerGroupModel.DeviceIdS.Add(item.Id);
                    }
                }
                playerGroupModel.Children = GetPlayerGroupChildren(playerGroupModel.Id, data, playerGroupModel);
                // Nodes without children become leaves, which covers devices and empty groups
                // alike.
                if (playerGroupModel.Children.Count < 1)
                {
                    playerGroupModel.Leaf = true;
                }
                playerGroupChildren.Add(playerGroupModel);
            }
            return playerGroupChildren;
        }



        /// <summary>
        /// Summarises daily online and offline time, either per device or per group of one level,
        /// as totals or as paged day-by-day rows.
        /// </summary>
        private void StatOnLineOffLine(HttpRequest request, HttpResponse response)
        {
            ResponseModel result = new ResponseModel();
            List<StatModel> Data = new List<StatModel>();
            try
            {
                // levelOrType is "byDevice" unless the client names a level value, which must
                // equal the Bk4 level of the player-group rows.
                string levelOrType = "byDevice";
                if (!string.IsNullOrWhiteSpace(request.Params.Get("levelOrType")))
                {
                    levelOrType = request.Params.Get("levelOrType");
                }
                DateTime startDate = DateTime.Now;
                int start = 0;
                // Paging defaults to offset 0 and up to 10000 rows; it applies only to the details
                // mode.
                int limit = 10000;
                if (!string.IsNullOrWhiteSpace(request.Params.Get("start")))
                {
                    start = int.Parse(request.Params.Get("start"));
                }
                if (!string.IsNullOrWhiteSpace(request.Params.Get("limit")))
                {
                    limit = int.Parse(request.Params.Get("limit"));
                }
                if (!string.IsNullOrWhiteSpace(request.Params.Get("startDate")))
                {
                    startDate = DateTime.Parse(request.Params.Get("startDate"));
                }
                DateTime endDate = DateTime.Now;
                if (!string.IsNullOrWhiteSpace(request.Params.Get("endDate")))
                {
                    endDate = DateTime.Parse(request.Params.Get("endDate"));
                }

                List<string> treeDeviceIds = new List<string>();
                if (!string.IsNullOrWhiteSpace(request.Params.Get("treeDeviceIds")))
                {
                    treeDeviceIds = JsonHelper.DeserializeObject<List<string>>(request.Params.Get("treeDeviceIds"));
                }

                List<string> deviceIds = new List<string>();
                if (!string.IsNullOrWhiteSpace(request.Params.Get("deviceIds")))
                {
                    deviceIds = JsonHelper.DeserializeObject<List<string>>(request.Params.Get("deviceIds"));
                }
                string dateType = request.Params.Get("dateType");
                // Reads the dateType parameter; when it is absent or "1", the range becomes the
                // whole month of startDate, for example the 15th of a 30-day month yields the 1st
                // to the 30th, and any given endDate is ignored.
                if (string.IsNullOrWhiteSpace(dateType) || dateType == "1")
                {
                    startDate = new DateTime(startDate.Year, startDate.Month, 1);
                    endDate = startDate.AddMonths(1).AddDays(-1);
                }
                string statType = request.Params.Get("statType");
                if (string.IsNullOrWhiteSpace(statType))
                {
                    statType = "OnLineOffLineLongStat";
                }

                // The range is widened to cover whole days, from midnight of the first day to
                // 23:59:59 of the last.
                startDate = new DateTime(startDate.Year, startDate.Month, startDate.Day, 0, 0, 0);
                endDate = new DateTime(endDate.Year, endDate.Month, endDate.Day, 23, 59, 59);
                int totalCount = 0;
                // Only a custom range can end up reversed, because the month rule always gives a
                // start before the end.
                if (startDate > endDate)
                {
                    result.First = false;
                    result.Fourth = tr("The start time must not be greater than the end time");
                }
                else
                {
                    // statDay receives the number of days queried and is later the divisor in the
                    // per-group average.
                    int statDay = 0;
                    if (levelOrType == "byDevice")
                    {
                        if (statType == "OnLineOffLineLongStat")
                        {
                            // Summary per device over the tree selection in treeDeviceIds; each
                            // base row is one device on one day, with Count1 holding its online
                            // seconds.
                            List<StatModel> onlineOffLineBaseData = GetOnlineOffLineBaseDataByDateDeviceIds(startDate, endDate, treeDeviceIds, out statDay);
                            // Grouping by id and name gives one entry per device with its mean
                            // daily online time, listed from the lowest mean upward.
                            foreach (var item in onlineOffLineBaseData
                                        .GroupBy(x => new { x.Bk1, x.Bk2 }).Select(y => new
                                        {
                                            deviceID = y.Key.Bk1,
                                            deviceName = y.Key.Bk2,
                                            onlineAveLongS = y.Average(z => z.Count1)
                                        }).OrderBy(z => z.onlineAveLongS).Distinct())
                            {
                                StatModel result2 = new StatModel();
                                result2.Bk1 = item.deviceID;
                                result2.Bk2 = item.deviceName;
                                // 86400 is the number of seconds in a day, so Count4 is the mean
                                // offline time; a mean of 80000 gives 6400.
                                result2.Count3 = (int)Math.Round(item.onlineAveLongS);
                                result2.Count4 = 86400 - result2.Count3;
                                // Count1 and Count2 count the days flagged qualified ("y") and not
                                // qualified ("n"), matched on device id alone.
                                result2.Count1 = onlineOffLineBaseData.Count(x => x.Bk1 == item.deviceID && x.Bk3 == "y");
                                result2.Count2 = onlineOffLineBaseData.Count(x => x.Bk1 == item.deviceID && x.Bk3 == "n");
                                // With no unqualified days the rate is 1, which also covers a
                                // device with no flagged days and avoids dividing by zero.
                                if (result2.Count2 == 0)
                                {
                                    result2.Double1 = 1;
                                }
                                else
                                {
                                    // Qualified share rounded to four places: 27 qualified and 3
                                    // unqualified days give 0.9.
                                    result2.Double1 = Math.Round((1.0 * result2.Count1) / (result2.Count1 + result2.Count2), 4);
                                }
                                Data.Add(result2);
                            }
                        }
                        if (statType == "OnLineOffLineLongStatDetails")
                        {
                            // Details mode takes the deviceIds parameter instead of treeDeviceIds,
                            // so the client names the devices to list.
                            List<StatModel> onlineOffLineBaseData = GetOnlineOffLineBaseDataByDateDeviceIds(startDate, endDate, deviceIds, out statDay);
                            List<StatModel> stat = new List<StatModel>();
                            // Grouping by device, flag and day yields one row per device and day;
                            // the average only matters when the service returns several rows for
                            // the same key.
                            foreach (var item in onlineOffLineBaseData.GroupBy(x => new { x.Bk1, x.Bk2, x.Bk3, x.Bk4 }).Select(y => new
                            {
                                deviceID = y.Key.Bk1,
                                deviceName = y.Key.Bk2,
                                isQualified = y.Key.Bk3,
                                logDay = y.Key.Bk4,
                                onlineAveLongS = y.Average(z => z.Count1)
                            }).OrderBy(z => z.logDay).Distinct())
                            {
                                StatModel result2 = new StatModel();
                                result2.Bk1 = item.deviceID;
                                result2.Bk2 = item.deviceName;
                                result2.Count1 = (int)Math.Round(item.onlineAveLongS);
                                result2.Count2 = 86400 - result2.Count1;
                                result2.Bk3 = item.isQualified;
                                result2.Bk4 = item.logDay;
                                stat.Add(result2);
                            }
                            // totalCount is the full row count before paging, while Data receives
                            // only the slice from start of up to limit rows, ordered by day.
                            totalCount = stat.Count();
                            foreach (var item in stat.OrderBy(x => x.Bk4).Skip(start).Take(limit))
                            {
                                Data.Add(item);
                            }
                        }
                    }
                    else
                    {
                        List<StatModel> onlineOffLineBaseData = new List<StatModel>();
                        // Group rows of the chosen level, each pairing a group (Bk1 id, Bk2 name,
                        // Bk3 code) with a device below it (Bk6 id, Bk7 name).
                        onlineOffLineBaseData.AddRange(GetAllPlayerGroup().Where(x => x.Bk4 == levelOrType).OrderBy(z => z.Bk3));
                        // Base data still follows the tree selection; devices outside the chosen
                        // level's groups drop out in the join.
                        List<StatModel> allStatData = GetOnlineOffLineBaseDataByDateDeviceIds(startDate, endDate, treeDeviceIds, out statDay);
                        // Inner join on device id gives one row per device, day and enclosing
                        // group; a device under two groups of this level counts in both.
                        var joinStatData = from resultTempItem in allStatData
                                           join playerGroupItem in onlineOffLineBaseData on resultTempItem.Bk1 equals playerGroupItem.Bk6
                                           select new { mainGroupId = playerGroupItem.Bk1, mainGroupName = playerGroupItem.Bk2, mainGroupCode = playerGroupItem.Bk3, deviceId = playerGroupItem.Bk6, deviceName = playerGroupItem.Bk7, onlineTime = resultTempItem.Count1, isQualified = resultTempItem.Bk3, logDate = resultTempItem.Bk4 };
                        if (statType == "OnLineOffLineLongStat")
                        {
                            // One summary row per group, in group Code order.
                            foreach (var item in joinStatData.OrderBy(z => z.mainGroupCode).GroupBy(x => new { x.mainGroupId, x.mainGroupName }).Select(y => new { mainGroupId = y.Key.mainGroupId, mainGroupName = y.Key.mainGroupName }))
                            {
                                StatModel result2 = new StatModel();
                                result2.Bk1 = item.mainGroupId;
                                result2.Bk2 = item.mainGroupName;
                                // Qualified and unqualified device-days of the group, skipping
                                // joined rows without a device id.
                                result2.Count1 = joinStatData.Where(x => x.mainGroupId == item.mainGroupId && x.mainGroupName == item.mainGroupName && !string.IsNullOrWhiteSpace(x.deviceId) && x.isQualified == "y").Count();
                                result2.Count2 = joinStatData.Where(x => x.mainGroupId == item.mainGroupId && x.mainGroupName == item.mainGroupName && !string.IsNullOrWhiteSpace(x.deviceId) && x.isQualified == "n").Count();
                                if (result2.Count2 == 0)
                                {
                                    result2.Double1 = 1;
                                }
                                else
                                {
                                    result2.Double1 = Math.Round((1.0 * result2.Count1) / (result2.Count1 + result2.Count2), 4);
                                }
                                // Count3 is the number of distinct devices in the group that have
                                // data.
                                result2.Count3 = joinStatData.Where(x => x.mainGroupId == item.mainGroupId && x.mainGroupName == item.mainGroupName && !string.IsNullOrWhiteSpace(x.deviceId)).Select(y => y.deviceId).Distinct().Count();
                                result2.Count4 = statDay;
                                // Count5 first holds the group's total online seconds and becomes
                                // the mean per device-day by integer division: 4320000 seconds
                                // over 2 devices and 30 days gives 72000, so Count6 is 14400.
                                result2.Count5 = joinStatData.Where(x => x.mainGroupId == item.mainGroupId && x.mainGroupName == item.mainGroupName && !string.IsNullOrWhiteSpace(x.deviceId)).Sum(y => y.onlineTime);
                                int Result = result2.Count3 * result2.Count4;
                                // A group with no devices or no days falls back to 0 instead of
                                // dividing by zero.
                                if (Result > 0)
                                {
                                    result2.Count5 = result2.Count5 / Result;
                                }
                                else
                                {
                                    result2.Count5 = 0;
                                }
                                result2.Count6 = 86400 - result2.Count5;
                                Data.Add(result2);
                            }
                        }
                        if (statType == "OnLineOffLineLongStatDetails")
                        {
                            // Details for one group, chosen by the groupId parameter, using the
                            // same row layout and paging as the per-device details.
                            string groupId = request.Params.Get("groupId");
                            List<StatModel> stat = new List<StatModel>();
                            foreach (var item in joinStatData.Where(x => x.mainGroupId == groupId).GroupBy(x => new { x.deviceId, x.deviceName, x.isQualified, x.logDate }).Select(z => new { deviceId = z.Key.deviceId, deviceName = z.Key.deviceName, isQualified = z.Key.isQualified, logDate = z.Key.logDate, onlineAveLongS = z.Average(z2 => z2.onlineTime) }).OrderBy(z3 => z3.logDate).Distinct())
                            {
                                StatModel result2 = new StatModel();
                                result2.Bk1 = item.deviceId;
                                result2.Bk2 = item.deviceName;
                                result2.Count1 = (int)Math.Round(item.onlineAveLongS);
                                result2.Count2 = 86400 - result2.Count1;
                                result2.Bk3 = item.isQualified;
                                result2.Bk4 = item.logDate;
                                stat.Add(result2);
                            }
                            totalCount = stat.Count();
                            foreach (var item in stat.OrderBy(x => x.Bk4).Skip(start).Take(limit))
                            {
                                Data.Add(item);
                            }
                        }
                    }
                    result.First = true;
                    // When isExport is set, the rows are left out and only success and the count
                    // go back.
                    if (string.IsNullOrWhiteSpace(request.Params.Get("isExport")))
                    {
                        result.Second = Data;
                    }
                    // totalCount stays 0 in the summary modes, since they are not paged.
                    result.Third = totalCount;
                }
            }
            catch (Exception ex)
            {
                result.First = false;
                result.Fourth = ex.Message;
            }
            ResponseWrite(result);
        }
        /// <summary>
        /// 获取汇总统计基础数据
        /// </summary>
        /// <param name="beginDate"></param>
        /// <param name="endDate"></param>
        /// <param name="deviceIds"></param>
        /// <param name="statDay"></param>
        /// <returns></returns>
        private List<StatModel> GetOnlineOffLineBaseDataByDateDeviceIds(DateTime beginDate, DateTime endDate, List<string> deviceIds, out int statDay)
        {
            statDay = 0;
            DBStatisticService service = ServiceManager.GetByType(typeof(DBStatisticService)) as DBStatisticService;
            List<StatModel> result = new List<StatModel>();
            DateTime beginDateTemp = beginDate;
            while (beginDateTemp < endDate)
            {
                result.AddRange(service.GetOnlineOffLineBaseData(deviceIds, beginDateTemp));
                beginDateTemp = beginDateTemp.AddDays(1);
                statDay++;
            }
            return result;
        }
        /// <summary>
        /// 获取所有播放器组
        /// </summary>
        /// <returns></returns>
        private List<StatModel> GetAllPlayerGroup()
        {
            DBStatisticService service = ServiceManager.GetByType(typeof(DBStatisticService)) as DBStatisticService;
            return service.GetStatPlayerGroup2();
        }
        /// <summary>
        /// 获取所有播放器等级
        /// </summary>
        private void GetAllLevel(HttpRequest request, HttpResponse response)
        {
            ResponseModel result = new ResponseModel();
            List<StatModel> Data = new List<StatModel>();
            try
            {
                // Levels sort as strings, so 1, 2 and 10 come out as 1, 10, 2.
                foreach (var level in GetAllPlayerGroup().Where(x => !string.IsNullOrWhiteSpace(x.Bk4)).Select(y => y.Bk4).Distinct().OrderBy(z => z))
                {
                    StatModel bank = new StatModel();
                    bank.Bk1 = this.tr("Level") + level;
                    bank.Bk2 = level;
                    Data.Add(bank);
                }
                result.First = true;
                result.Second = Data;
            }
            catch (Exception ex)
            {
                result.First = false;
                result.Fourth = ex.Message;
            }
            ResponseWrite(result);
        }
        /// <summary>
        /// 播放器响应统计
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void StatPlayerAction(HttpRequest request, HttpResponse response)
        {
            ResponseModel result = new ResponseModel();
            try
            {
                string levelOrType = "byDevice";
                if (!string.IsNullOrWhiteSpace(request.Params.Get("levelOrType")))
                {
                    levelOrType = request.Params.Get("levelOrType");
                }
                List<string> actionContents = new List<string>();
                if (!string.IsNullOrWhiteSpace(request.Params.Get("actionContents")))
                {
                    // actionContents limits the actions to the listed contents, and
                    // likeActionContent is passed as an empty string when blank.
                    actionContents = JsonHelper.DeserializeObject<List<string>>(request.Params.Get("actionContents"));
                }
                string likeActionContent = request.Params.Get("likeActionContent");
                if (string.IsNullOrWhiteSpace(likeActionContent))
                {
                    likeActionContent = "";
                }
                int start = 0;
                int limit = 10000;
                if (!string.IsNullOrWhiteSpace(request.Params.Get("start")))
                {
                    start = int.Parse(request.Params.Get("start"));
                }
                if (!string.IsNullOrWhiteSpace(request.Params.Get("limit")))
                {
                    limit = int.Parse(request.Params.Get("limit"));
                }
                string statType = request.Params.Get("statType");
                // This handler reads the dataType parameter, while StatOnLineOffLine reads
                // dateType; either way, absent or "1" means the whole month of startDate.
                string dataType = request.Params.Get("dataType");
                DateTime startDate = DateTime.Now;
                if (!string.IsNullOrWhiteSpace(request.Params.Get("startDate")))
                {
                    startDate = DateTime.Parse(request.Params.Get("startDate"));
                }
                DateTime endDate = DateTime.Now;
                if (!string.IsNullOrWhiteSpace(request.Params.Get("endDate")))
                {
                    endDate = DateTime.Parse(request.Params.Get("endDate"));
                }
                List<string> treeDeviceIds = new List<string>();
                if (!string.IsNullOrWhiteSpace(request.Params.Get("treeDeviceIds")))
                {
                    treeDeviceIds = JsonHelper.DeserializeObject<List<string>>(request.Params.Get("treeDeviceIds"));
                }
                if (string.IsNullOrWhiteSpace(dataType) || dataType == "1")
                {
                    startDate = new DateTime(startDate.Year, startDate.Month, 1);
                    endDate = startDate.AddMonths(1).AddDays(-1);
                }
                if (string.IsNullOrWhiteSpace(statType))
                {
                    statType = "PlayerActionStat";
                }
                startDate = new DateTime(startDate.Year, startDate.Month, startDate.Day, 0, 0, 0);
                endDate = new DateTime(endDate.Year, endDate.Month, endDate.Day, 23, 59, 59);
                if (startDate > endDate)
                {
                    result.First = false;
                    result.Fourth = tr("The start time must not be greater than the end time");
                }
                else
                {
                    DBStatisticService service = ServiceManager.GetByType(typeof(DBStatisticService)) as DBStatisticService;
                    if (levelOrType == "byDevice")
                    {
                        if (statType == "PlayerActionStat")
                        {
                            result.First = true;
                            // Mode "0" asks the service for summary rows.
                            List<StatModel> stat = service.StatPlayerAction(treeDeviceIds, startDate, endDate, "0", actionContents, likeActionContent);
                            foreach (var item in stat)
                            {
                                // Every row gets a new GUID as Id on every call, so Ids are unique
                                // within one response but differ between calls.
                                item.Id = Guid.NewGuid().ToString("D");
                            }
                            result.Second = stat;
                        }
                        if (statType == "PlayerActionDetails")
                        {
                            // Mode "1" asks for one row per action.
                            List<StatModel> stat = service.StatPlayerAction(treeDeviceIds, startDate, endDate, "1", actionContents, likeActionContent);
                            result.First = true;
                            // aaa is a lazy slice of the list; setting Id changes the shared
                            // StatModel objects, so the page serialised later carries the same
                            // Ids.
                            var aaa = stat.Skip(start).Take(limit);
                            foreach (var item in aaa)
                            {
                                item.Id = Guid.NewGuid().ToString("D");
                            }
                            result.Second = aaa;
                            // The count covers all detail rows, not just the page.
                            result.Third = stat.Count();
                        }
                    }
                    else
                    {
                        // Group views always start from detail rows, which are then joined to the
                        // groups of the chosen level on device id.
                        List<StatModel> stat = service.StatPlayerAction(treeDeviceIds, startDate, endDate, "1", actionContents, likeActionContent);
                        List<StatModel> allPlayerGroupData = new List<StatModel>();
                        allPlayerGroupData.AddRange(GetAllPlayerGroup().Where(x => x.Bk4 == levelOrType).OrderBy(z => z.Bk3));
                        // Detail rows supply device id in Bk1, content in Bk3, action time in Bk4
                        // and IP in Bk5.
                        var joinStatData = from playerActionDetailsItem in stat
                                           join playerGroupItem in allPlayerGroupData on playerActionDetailsItem.Bk1 equals playerGroupItem.Bk6
                                           select new
                                           { mainGroupId = playerGroupItem.Bk1, mainGroupName = playerGroupItem.Bk2, mainGroupCode = playerGroupItem.Bk3, deviceId = playerGroupItem.Bk6, deviceName = playerGroupItem.Bk7, content = playerActionDetailsItem.Bk3, actionTime = playerActionDetailsItem.Bk4, ip = playerActionDetailsItem.Bk5 };
                        List<StatModel> result2 = new List<StatModel>();
                        if (statType == "PlayerActionStat")
                        {
                            // One row per group counting its joined actions; here Bk2 holds the
                            // group id and Bk1 its name, the reverse of the group rows in
                            // StatOnLineOffLine.
                            foreach (var item in joinStatData.OrderBy(z => z.mainGroupCode).GroupBy(x => new { x.mainGroupId, x.mainGroupName }).Select(y => new { mainGroupId = y.Key.mainGroupId, mainGroupName = y.Key.mainGroupName, clickCount = y.Count() }).Distinct())
                            {
                                StatModel item2 = new StatModel();
                                item2.Bk2 = item.mainGroupId;
                                item2.Bk1 = item.mainGroupName;
                                item2.Count1 = item.clickCount;
                                result2.Add(item2);
                            }
                            result.First = true;
                            result.Second = result2;
                        }
                        if (statType == "PlayerActionDetails")
                        {
                            string groupId = request.Params.Get("groupId");
                            // Distinct on the projected rows drops entries equal in every field,
                            // so a device listed twice under the same group yields one row per
                            // action.
                            foreach (var item in joinStatData.Where(x => x.mainGroupId == groupId).OrderBy(y => y.mainGroupCode).Select(z => z).Distinct())
                            {
                                StatModel item2 = new StatModel();
                                item2.Bk1 = item.deviceId;
                                item2.Bk2 = item.deviceName;
                                item2.Bk3 = item.content;
                                item2.Bk4 = item.actionTime;
                                item2.Bk5 = item.ip;
                                result2.Add(item2);
                            }
                            result.First = true;
                            result.Third = result2.Count();
                            // Third holds the count before paging and Second the slice from start
                            // of up to limit rows.
                            result.Second = result2.Skip(start).Take(limit);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                result.First = false;
                result.Fourth = ex.Message;
            }
            ResponseWrite(result);
        }
        /// <summary>
        /// 系统操作记录统计
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void StatActionlog(HttpRequest request, HttpResponse response)
        {
            ResponseModel result = new ResponseModel();
            try
            {
                string statType = request.Params.Get("statType");
                // Reads the dateType parameter into a variable named dataType; absent or "1"
                // selects the whole month of startDate.
                string dataType = request.Params.Get("dateType");
                string account = request.Params.Get("account");
                string likeUserName = request.Params.Get("likeUserName");
                if (string.IsNullOrWhiteSpace(likeUserName))
                {
                    likeUserName = "";
                }
                int start = 0;
                int limit = 10000;
                if (!string.IsNullOrWhiteSpace(request.Params.Get("start")))
                {
                    start = int.Parse(request.Params.Get("start"));
                }
                if (!string.IsNullOrWhiteSpace(request.Params.Get("limit")))
                {
                    limit = int.Parse(request.Params.Get("limit"));
                }
                DateTime startDate = DateTime.Now;
                if (!string.IsNullOrWhiteSpace(request.Params.Get("startDate")))
                {
                    startDate = DateTime.Parse(request.Params.Get("startDate"));
                }
                DateTime endDate = DateTime.Now;
                if (!string.IsNullOrWhiteSpace(request.Params.Get("endDate")))
                {
                    endDate = DateTime.Parse(request.Params.Get("endDate"));
                }
                if (string.IsNullOrWhiteSpace(dataType) || dataType == "1")
                {
                    startDate = new DateTime(startDate.Year, startDate.Month, 1);
                    endDate = startDate.AddMonths(1).AddDays(-1);
                }
                if (string.IsNullOrWhiteSpace(statType))
                {
                    statType = "ActionlogStat";
                }
                startDate = new DateTime(startDate.Year, startDate.Month, startDate.Day, 0, 0, 0);
                endDate = new DateTime(endDate.Year, endDate.Month, endDate.Day, 23, 59, 59);
                if (startDate > endDate)
                {
                    result.First = false;
                    result.Fourth = tr("The start time must not be greater than the end time");
                }
                else
                {
                    DBStatisticService service = ServiceManager.GetByType(typeof(DBStatisticService)) as DBStatisticService;
                    if (statType == "ActionlogStat")
                    {
                        result.First = true;
                        // Mode "0" gives the unpaged summary.
                        result.Second = service.StatActionlog(startDate, endDate, "0", account, likeUserName);
                    }
                    if (statType == "ActionlogDetails")
                    {
                        result.First = true;
                        // Mode "1" gives detail rows; the page goes to Second and the full count
                        // to Third.
                        var stat = service.StatActionlog(startDate, endDate, "1", account, likeUserName);
                        result.Second = stat.Skip(start).Take(limit);
                        result.Third = stat.Count();
                    }
                }
            }
            catch (Exception ex)
            {
                result.First = false;
                result.Fourth = ex.Message;
            }
            ResponseWrite(result);
        }
        /// <summary>
        /// 节目发送记录统计
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void StatProgramSendLog(HttpRequest request, HttpResponse response)
        {
            ResponseModel result = new ResponseModel();
            try
            {
                string data = request.Params.Get("data");
                // An absent data or accounts parameter becomes an empty list instead of null
                // before reaching the service.
                List<string> protaglIds = new List<string>();
                if (!string.IsNullOrWhiteSpace(data))
                {
                    protaglIds = JsonHelper.DeserializeObject<List<string>>(data);
                }
                string data2 = request.Params.Get("accounts");
                List<string> accounts = new List<string>();
                if (!string.IsNullOrWhiteSpace(data2))
                {
                    accounts = JsonHelper.DeserializeObject<List<string>>(data2);
                }
                string statType = request.Params.Get("statType");
                // This handler reads the dataType parameter; absent or "1" selects the whole month
                // of startDate.
                string dataType = request.Params.Get("dataType");
                DateTime startDate = DateTime.Now;
                if (!string.IsNullOrWhiteSpace(request.Params.Get("startDate")))
                {
                    startDate = DateTime.Parse(request.Params.Get("startDate"));
                }
                DateTime endDate = DateTime.Now;
                if (!string.IsNullOrWhiteSpace(request.Params.Get("endDate")))
                {
                    endDate = DateTime.Parse(request.Params.Get("endDate"));
                }
                if (string.IsNullOrWhiteSpace(dataType) || dataType == "1")
                {
                    startDate = new DateTime(startDate.Year, startDate.Month, 1);
                    endDate = startDate.AddMonths(1).AddDays(-1);
                }
                if (string.IsNullOrWhiteSpace(statType))
                {
                    statType = "ProgramSendStat";
                }
                startDate = new DateTime(startDate.Year, startDate.Month, startDate.Day, 0, 0, 0);
                endDate = new DateTime(endDate.Year, endDate.Month, endDate.Day, 23, 59, 59);
                if (startDate > endDate)
                {
                    result.First = false;
                    result.Fourth = tr("The start time must not be greater than the end time");
                }
                else
                {
                    DBStatisticService service = ServiceManager.GetByType(typeof(DBStatisticService)) as DBStatisticService;
                    if (statType == "ProgramSendStat")
                    {
                        result.First = true;
                        // Both modes return the full list; only the "0" or "1" mode value passed
                        // to the service differs.
                        result.Second = service.StatProgramSendLog(protaglIds, startDate, endDate, "0", accounts);
                    }
                    if (statType == "ProgramSendDetails")
                    {
                        result.First = true;
                        result.Second = service.StatProgramSendLog(protaglIds, startDate, endDate, "1", accounts);
                    }
                }
            }
            catch (Exception ex)
            {
                result.First = false;
                result.Fourth = ex.Message;
            }
            ResponseWrite(result);
        }

        /// <summary>
        /// 执行统计
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void StatisticDB(HttpRequest request, HttpResponse response)
        {
            ResponseModel result = new ResponseModel();
            try
            {
                string begin = request.Params.Get("begin");
                string end = request.Params.Get("end");
                DateTime[] date = new DateTime[2];
                // Defaults to yesterday at midnight through today at midnight; a begin or end that
                // fails to parse keeps its default.
                date[0] = DateTime.Now.Date.AddDays(-1); date[1] = DateTime.Now.Date;
                DateTime parsed;
                if (DateTime.TryParse(begin, out parsed)) date[0] = parsed;
                if (DateTime.TryParse(end, out parsed)) date[1] = parsed;
                DBStatisticService service = new DBStatisticService();
                // The array is passed as task state, so the continuation reads the same two dates
                // from the antecedent's AsyncState.
                Task.Factory.StartNew(o =>
                {
                    var d = o as DateTime[];
                    service.Statistic_Hour(d[0], d[1]);
                }, date).ContinueWith(tk =>
                {
                    var d = tk.AsyncState as DateTime[];
                    service.Statistic_Day(d[0], d[1]);
                });

                // Success here only means the work was queued; exceptions inside the tasks never
                // reach this catch or the response.
                result.First = true;
                result.Second = tr("Log statistics") + DateTime.Now.ToString();

            }
            catch (Exception e)
            {
                nlog.Error(e);
                result.First = false;
                result.Fourth = e.Message;
            }
            ResponseWrite(result);
        }

        /// <summary>
        /// 将双引号用两个双引号转义成普通双引号，并在字段开头结尾加双引号区分。
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private string ReplaceCharacter(string value)
        {
            // Quotes are doubled first, then the field is wrapped in quotes if it holds a comma,
            // quote or line break: a"b becomes "a""b", while plain text stays bare.
            value = value.Replace("\"", "\"\"");
            if (value.Contains(",") || value.Contains("\"") || value.Contains("\r") || value.Contains("\n"))
            {
                value = string.Format("\"{0}\"", value);
            }
            return value;
        }

        /// <summary>
        /// 从旧版文件读取统计
        /// </summary>
        /// <param name="destFile"></param>
        /// <param name="stat"></param>
        private void ReadStatFromFileF(string destFile, Hashtable stat)
        {
            try
            {
                // A missing file leaves stat unchanged.
                if (!File.Exists(destFile))
                    return;
                using (StreamReader strm = File.OpenText(destFile))
                {
                    string line = string.Empty;
                    // Reading stops at the end of the file or at the first blank line, so lines
                    // after a blank one are never read.
                    while (!string.IsNullOrWhiteSpace(line = strm.ReadLine()))
                    {
                        string[] tmp = line.Split(new string[] { "\t\t" }, StringSplitOptions.None);
                        // Only lines with exactly four or six fields count; others are skipped.
                        if (tmp == null || (tmp.Length != 4 && tmp.Length != 6))
                            continue;
                        string season = tmp[0];
                        string item = tmp[1];
                        long times = 0;
                        long len = 0;
                        string adListId = string.Empty;
                        string adListName = string.Empty;
                        try
                        {
                            // A field that does not parse as a whole number counts as 0 rather
                            // than dropping the line.
                            times = Convert.ToInt64(tmp[2]);
                        }
                        catch { }
                        try
                        {
                            len = Convert.ToInt64(tmp[3]);
                        }
                        catch { }
                        // Lines with the same first two fields merge: 3 plays of 60 and 2 plays of
                        // 40 for one key give 5 plays totalling 100.
                        string key = string.Format("{0}\t\t{1}", season, item);
                        ValueItem it = null;
                        if (tmp.Length == 6)
                        {
                            adListId = tmp[4];
                            adListName = tmp[5];
                        }
                        // The Hashtable indexer yields null for a missing key, which marks the
                        // first time a key is seen.
                        if (stat[key] == null)
                        {
                            it = new ValueItem(len, times);
                            it.adListName = adListName;
                            it.adListId = adListId;
                            stat[key] = it;
                        }
                        else
                        {
                            it = stat[key] as ValueItem;
                            it.len += len;
                            it.times += times;
                            // The ad-list fields take the latest line's values, so a later
                            // four-field line blanks them.
                            it.adListName = adListName;
                            it.adListId = adListId;
                        }
                    }
                }
            }
            catch
            {
            }
        }

        #region 统计结果值类
        /// <summary>
        /// 统计结果值类
        /// </summary>
        private class ValueItem
        {
            public long len = 0;
            public long times = 0;
            public string adListId = string.Empty;
            public string adListName = string.Empty;
            /// <summary>
            /// The constructor takes the length before the play count.
            /// </summary>
            public ValueItem(long len, long times)
            {
                this.len = len;
                this.times = times;
            }
        }

        #endregion
    }
}
