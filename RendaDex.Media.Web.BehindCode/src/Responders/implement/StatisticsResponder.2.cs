/*
 * Serves the statistics HTTP endpoint: Process reads the "action" parameter from the current
 * request and sends it to one handler per action. Query handlers parse player ids (a JSON array in
 * "data"), a date range and optional paging values, call a statistics, log or runtime service, and
 * write a ResponseModel. In that model First is the success flag, Second the payload, Third the
 * total row count and Fourth an error message. Export handlers fetch unpaged data instead, write
 * it through a Save*CSV helper as a GB2312 CSV in a fresh GUID folder, and return the file's
 * virtual path; every helper escapes text cells through ReplaceCharacter. StatisticDB starts a
 * background recount and answers immediately.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Serialization;
using RendaDex.Media.Service;
using RendaDex.Media.Utility.Tool;
using RendaDex.Media.Web.BehindCode.Utility.Web;
using System.Threading.Tasks;
using HWG.Server.Model;
using WIT120.HWG.Server.Common;
using RendaDex.Media.Model;
using RendaDex.Media.Utility;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    /// <summary>
    /// 播放次数统计的接口
    /// </summary>
    public class StatisticsResponder : BaseResponder, IResponder
    {
        /// <summary>
        /// Fixed key "statistics" that this responder reports through IResponder.ID.
        /// </summary>
        public string ID
        {
            get
            {
                return "statistics";
            }
        }

        /// <summary>
        /// 处理请求
        /// </summary>
        public void Process()
        {
            // Request and response come from the ambient HttpContext rather than from parameters,
            // so Process only works on a thread that is serving an ASP.NET request.
            HttpRequest request = System.Web.HttpContext.Current.Request;
            HttpResponse response = System.Web.HttpContext.Current.Response;

            string action = request.Params.Get("action");
            nlog.Info(string.Format("statistics.action={0}", action));
            // An unknown or missing action matches no case, so nothing is written to the response
            // at all.
            switch (action)
            {
                case "stat":
                    this.Stat(request, response);
                    break;
                case "exportstat":
                    this.ExportStat(request, response);
                    break;
                case "findstatistics":
                    this.FindDBStatistics(request, response);
                    break;
                case "exportstatistics":
                    this.ExportStatistics(request, response);
                    break;
                case "detail":
                    this.FindDBDetails(request, response);
                    break;
                case "exportdetail":
                    this.ExportDetails(request, response);
                    break;
                case "runtime":
                    this.FindRuntime(request, response);
                    break;
                case "exportruntime":
                    this.ExportRuntimes(request, response);
                    break;
                
                case "statisticdb":
                    this.StatisticDB(request, response);
                    break;
                case "statitemtype":
                    this.StatItemType(request, response);
                    break;
            }
          
        }

        /* 统计播放素材资源数量 */
        private void Stat(HttpRequest request, HttpResponse response)
        {
            // Paged play-count statistics per player and resource; any parse or service exception
            // becomes First=false with the exception message in Fourth.
            ResponseModel model = new ResponseModel();
            try
            {
                string players = request.Params.Get("data");
                string resources = request.Params.Get("resources");
                // DateTime.Parse throws on a missing or malformed date, and that exception lands
                // in the catch below.
                DateTime startDate = DateTime.Parse(request.Params.Get("startDate"));
                DateTime endDate = DateTime.Parse(request.Params.Get("endDate"));
                string type = request.Params.Get("type");
                // Both id lists arrive as JSON string arrays, for example ["p1","p2"].
                List<string> playerIdList = JsonHelper.DeserializeObject<List<string>>(players);
                List<string> resourceIdList = JsonHelper.DeserializeObject<List<string>>(resources);
                string strInfo = string.Empty;
                // Paging defaults to start 0 and limit 1 when the parameters are absent or empty;
                // a non-numeric value makes Convert.ToInt32 throw and fails the whole request.
                int start = 0;
                strInfo = request.Params.Get("start");
                if (!string.IsNullOrEmpty(strInfo))
                    start = Convert.ToInt32(strInfo);

                int limit = 1;
                strInfo = request.Params.Get("limit");
                if (!string.IsNullOrEmpty(strInfo))
                    limit = Convert.ToInt32(strInfo);

                int total = 0;
                DBStatisticService service = new DBStatisticService();
                // StatPage returns only the requested slice and fills total with the full match
                // count through its out parameter, so the client can page.
                List<LogStatModel> list = service.StatPage(playerIdList, resourceIdList, startDate, endDate, start, limit,out total) ;
                model.First = true;
                model.Second = list;
                model.Third = total;
            }
            catch (Exception e)
            {
                model.First = false;
                model.Fourth = e.Message;
            }
            // Single write point shared by the success and failure paths.
            this.ResponseWrite(model);
        }

        private void StatItemType(HttpRequest request, HttpResponse response)
        {
            ResponseModel model = new ResponseModel();
            try
            {
                string players = request.Params.Get("data");
                DateTime startDate = DateTime.Parse(request.Params.Get("startDate"));
                DateTime endDate = DateTime.Parse(request.Params.Get("endDate"));
                List<string> playerIdList = JsonHelper.DeserializeObject<List<string>>(players);


                // The service comes from ServiceManager by type instead of being constructed; the
                // as-cast yields null if the manager returns another type, and the next call would
                // then throw into the catch.
                DBStatisticService service = ServiceManager.GetByType(typeof(DBStatisticService)) as DBStatisticService;

                // Unpaged item-type breakdown for the chosen players and date range, so Third is
                // never set here.
                List<StatModel> list = service.StatItemType(playerIdList, startDate, endDate);
                model.First = true;
                model.Second = list;
      
            }
            catch (Exception e)
            {
                model.First = false;
                model.Fourth = e.Message;
            }
            this.ResponseWrite(model);
        }
        private void ExportStat(HttpRequest request, HttpResponse response)
        {
            ResponseModel model = new ResponseModel();
            try
            {
                string players = request.Params.Get("data");
                string resources = request.Params.Get("resources");
                DateTime startDate = DateTime.Parse(request.Params.Get("startDate"));
                DateTime endDate = DateTime.Parse(request.Params.Get("endDate"));
                string type = request.Params.Get("type");
                List<string> playerIdList = JsonHelper.DeserializeObject<List<string>>(players);
                List<string> resourceIdList = JsonHelper.DeserializeObject<List<string>>(resources);
               
               
                // Each export gets its own GUID folder, so exports with the same date range never
                // overwrite each other's file; the file name is the start and end dates as
                // yyyy-MM-dd joined by " ~ " and ending in .csv.
                string strFolder = @"/opt/temp/export/statistics/" + Guid.NewGuid().ToString("D") + "/";              
                strFolder = strFolder + startDate.ToString( "yyyy-MM-dd").Replace("/","-") + " ~ " + endDate.ToString("yyyy-MM-dd").Replace("/", "-") + ".csv";
             
                DBStatisticService service = new DBStatisticService();
                // The unpaged Stat is used instead of StatPage, so the file holds every matching
                // row.
                List<LogStatModel> list = service.Stat(playerIdList, resourceIdList, startDate, endDate);



                // MapPath turns the virtual path into a physical one for writing, while the
                // virtual path itself goes back in Second for the client.
                this.SaveStatCSV(list, request.MapPath(strFolder));
                model.First = true;
                model.Second = strFolder;
            }
            catch (Exception e)
            {
                model.First = false;
                model.Fourth = e.Message;
                nlog.Error(e);
            }
            this.ResponseWrite(model);
        }

        /// <summary>
        /// 写入一个csv文件的内容
        /// </summary>
        /// <param name="data">文件的内容</param>
        /// <param name="fileName">文件名</param>
        public void SaveStatCSV(List<LogStatModel> data, string fileName)
        {
            // Creates the GUID folder on first use; CreateDirectory also builds any missing parent
            // folders.
            if (!Directory.Exists(Path.GetDirectoryName(fileName)))
                Directory.CreateDirectory(Path.GetDirectoryName(fileName));

            // append=false overwrites an existing file of the same name, and the GB2312 encoding
            // governs how the Chinese header and names are stored.
            using (StreamWriter writer = new StreamWriter(fileName, false, Encoding.GetEncoding("GB2312")))
            {              
                writer.WriteLine(string.Format("终端名称,节目名称,资源,播放次数,播放总时长"));
                foreach (LogStatModel item in data)
                {
                    // Text fields pass through ReplaceCharacter, and prefixing "" turns a null
                    // name into an empty cell instead of a null reference; Times and Len are
                    // numbers and are written as they are.
                    writer.WriteLine(string.Format("{0},{1},{2},{3},{4}",
                        ReplaceCharacter("" + item.PlayerName),
                        ReplaceCharacter("" + item.ProgramName),
                        ReplaceCharacter("" + item.Item),
                        item.Times,
                        item.Len));
                }
            }
        }


        private void FindDBStatistics(HttpRequest request, HttpResponse response)
        {
            ResponseModel model = new ResponseModel();
            try
            {
                // Paged daily statistics filtered by type, with the same paging defaults and error
                // handling as Stat.
                string players = request.Params.Get("data");              
                DateTime startDate = DateTime.Parse(request.Params.Get("startDate"));
                DateTime endDate = DateTime.Parse(request.Params.Get("endDate"));              
                string type = request.Params.Get("type");
                List<string> playerIdList = JsonHelper.DeserializeObject<List<string>>(players);               
               
                string strInfo = string.Empty;
                int start = 0;
                strInfo = request.Params.Get("start");
                if (!string.IsNullOrEmpty(strInfo))
                    start = Convert.ToInt32(strInfo);

                int limit = 1;
                strInfo = request.Params.Get("limit");
                if (!string.IsNullOrEmpty(strInfo))
                    limit = Convert.ToInt32(strInfo);
              
                int total = 0;
                DBStatisticService service = new DBStatisticService();
                ResourceService resService = new ResourceService();
                // Find_DayPage returns one page of rows and sets total to the full row count.
                List<StatisticsModel> list = service.Find_DayPage(playerIdList, startDate, endDate, type, start, limit,out total);
                model.First = true;
                model.Second = list;
                model.Third = total;
            }
            catch (Exception e)
            {
                model.First = false;
                model.Fourth = e.Message;
            }
            this.ResponseWrite(model);

        }

        private void ExportStatistics(HttpRequest request, HttpResponse response)
        {
            ResponseModel model = new ResponseModel();
            try
            {
                string players = request.Params.Get("data");              
                DateTime startDate = DateTime.Parse(request.Params.Get("startDate"));
                DateTime endDate = DateTime.Parse(request.Params.Get("endDate"));               
                string type = request.Params.Get("type");
                List<string> playerIdList = JsonHelper.DeserializeObject<List<string>>(players);
             
                string strFolder = @"/opt/temp/export/statistics/" + Guid.NewGuid().ToString("D") + "/";
                strFolder = strFolder + startDate.ToString("yyyy-MM-dd").Replace("/", "-") + " ~ " + endDate.ToString("yyyy-MM-dd").Replace("/", "-") + ".csv";
             
                DBStatisticService service = new DBStatisticService();
                // Export counterpart of FindDBStatistics: the same filters, but the unpaged
                // Find_Day supplies every row.
                List<StatisticsModel> list = service.Find_Day(playerIdList, startDate, endDate, type);

                this.SaveStatisticsCSV(list, request.MapPath(strFolder));
                model.First = true;
                model.Second = strFolder;
            }
            catch (Exception e)
            {
                model.First = false;
                model.Fourth = e.Message;
                nlog.Error(e);
            }
            this.ResponseWrite(model);
        }

        /// <summary>
        /// 写入一个csv文件的内容
        /// </summary>
        /// <param name="data">文件的内容</param>
        /// <param name="fileName">文件名</param>
        public void SaveStatisticsCSV(List<StatisticsModel> data, string fileName)
        {          
            // Same directory creation and overwrite behaviour as SaveStatCSV.
            if (!Directory.Exists(Path.GetDirectoryName(fileName)))
                Directory.CreateDirectory(Path.GetDirectoryName(fileName));

            using (StreamWriter writer = new StreamWriter(fileName, false, Encoding.GetEncoding("GB2312")))
            {              
                writer.WriteLine(string.Format("日期,资源,类型,播放次数,播放总时长"));
                foreach (StatisticsModel item in data)
                {
                    // Only Url is escaped; the other cells are written through their default
                    // string conversion.
                    writer.WriteLine(string.Format("{0},{1},{2},{3},{4}",
                        item.LogDate,
                        ReplaceCharacter("" + item.Url),
                        item.Type,                       
                        item.Times,
                        item.Len));
                }
            }
        }
     

        private void FindDBDetails(HttpRequest request, HttpResponse response)
        {
            ResponseModel model = new ResponseModel();
            try
            {
                string players = request.Params.Get("data");
                DateTime startDate = DateTime.Parse(request.Params.Get("startDate"));
                DateTime endDate = DateTime.Parse(request.Params.Get("endDate"));

                // Ranges longer than seven days are rejected: start day 1 00:00 with end day 8
                // 00:00 is allowed because AddDays(7) equals endDate, while end day 8 00:01 is
                // refused.
                int check = 0;
                if (startDate.AddDays(7) < endDate)
                {
                    check = 2;
                }

                // On rejection the response is written here and the method returns, which skips
                // the final ResponseWrite so only one response is sent.
                if (check != 0)
                {
                    model.First = false;
                    model.Fourth = "详细查询不支持超过一周的查询!";
                    ResponseWrite(model);
                    return;
                }

                string type = request.Params.Get("type");

                // A missing data parameter becomes a user-facing message instead of reaching
                // deserialization.
                if (players == null)
                {
                    model.First = false;
                    model.Fourth = "请选择终端进行查询！";
                    this.ResponseWrite(model);
                    return;
                }

                List<string> listId = JsonHelper.DeserializeObject<List<string>>(players);

                string strInfo = string.Empty;
                int start = 0;
                strInfo = request.Params.Get("start");
                if (!string.IsNullOrEmpty(strInfo))
                    start = Convert.ToInt32(strInfo);

                int limit = 1;
                strInfo = request.Params.Get("limit");
                if (!string.IsNullOrEmpty(strInfo))
                    limit = Convert.ToInt32(strInfo);
                
                LogsService service = new LogsService();
                ResourceService resService = new ResourceService();
              
                int total = 0;
                // FindPage and FindPage1 both run with the same arguments and each is timed for
                // the log; the returned rows come from FindPage, while total holds the value set
                // by the later FindPage1 call.
                DateTime tmStart = DateTime.Now;
                List<LogModel> list = service.FindPage(listId, type, startDate, endDate, start, limit, out total);
                DateTime tmEnd = DateTime.Now;

                DateTime tmStart1 = DateTime.Now;
                List<LogModel> list1 = service.FindPage1(listId, type, startDate, endDate, start, limit, out total);
                DateTime tmEnd1 = DateTime.Now;

                nlog.InfoFormat("execute LogsService.FindPage1 time:{0}ms", tmEnd1.Subtract(tmStart1).TotalMilliseconds);

                nlog.InfoFormat("execute LogsService.FindPage time:{0}ms", tmEnd.Subtract(tmStart).TotalMilliseconds);
                model.First = true;
                model.Second = list;
                model.Third = total;
            }
            catch (Exception e)
            {
                // Only the failure flag is sent; the exception goes to the log, and Fourth stays
                // unset.
                model.First = false;
                nlog.Error(e);
            }
            this.ResponseWrite(model);
        }

        private void ExportDetails(HttpRequest request, HttpResponse response)
        {
            ResponseModel model = new ResponseModel();
            try
            {
                string players = request.Params.Get("data");
                DateTime startDate = DateTime.Parse(request.Params.Get("startDate"));
                DateTime endDate = DateTime.Parse(request.Params.Get("endDate"));

                int check = 0;
                // Same seven-day limit as FindDBDetails, applied before any file is created.
                if (startDate.AddDays(7) < endDate)
                {
                    check = 2;
                }

                if (check != 0)
                {
                    model.First = false;
                    model.Fourth = "详细导出不支持超过一周的查询!";
                    ResponseWrite(model);
                    return;
                }                

                string type = request.Params.Get("type");

                if (players == null)
                {
                    model.First = false;
                    model.Fourth = "请选择终端进行详细日志导出！";
                    this.ResponseWrite(model);
                    return;
                }


                // Same GUID-folder and date-range naming as the other statistics exports.
                string strFolder = @"/opt/temp/export/statistics/" + Guid.NewGuid().ToString("D") + "/";
                strFolder = strFolder + startDate.ToString("yyyy-MM-dd").Replace("/", "-") + " ~ " + endDate.ToString("yyyy-MM-dd").Replace("/", "-") + ".csv";
             

                List<string> listId = JsonHelper.DeserializeObject<List<string>>(players);
 
                LogsService service = new LogsService();
                ResourceService resService = new ResourceService();

                // Find is the unpaged form, so every detail row for the whole range is loaded into
                // memory before writing.
                List<LogModel> list = service.Find(listId, type, startDate, endDate);

                this.SaveDetailCSV(list, request.MapPath(strFolder));
                model.First = true;
                model.Second = strFolder;
            }
            catch (Exception e)
            {
                model.First = false;
                model.Fourth = e.Message;
            }
            this.ResponseWrite(model);
        }

        /// <summary>
        /// 写入一个csv文件的内容
        /// </summary>
        /// <param name="data">详细日志</param>
        /// <param name="fileName">文件名</param>       
        public void SaveDetailCSV(List<LogModel> data, string fileName)
        {
            // Same directory creation and overwrite behaviour as the other CSV writers.
            if (!Directory.Exists(Path.GetDirectoryName(fileName)))
                Directory.CreateDirectory(Path.GetDirectoryName(fileName));

            using (StreamWriter writer = new StreamWriter(fileName, false, Encoding.GetEncoding("GB2312")))
            {
                // Seven columns: player, program and Url are escaped, and the rest are written as
                // they are.
                writer.WriteLine(string.Format("终端名称,节目名称,日期,类别,资源,类型,时长"));
                foreach (LogModel item in data)
                {
                    writer.WriteLine(string.Format("{0},{1},{2},{3},{4},{5},{6}",
                        ReplaceCharacter("" + item.PlayerName),
                        ReplaceCharacter("" + item.ProgramName),
                        item.LogDate,
                        item.Category,
                        ReplaceCharacter("" + item.Url),
                        item.Type,
                        item.Len));
                }
            }
        }

        /* 运行时长的解析 */
        private void FindRuntime(HttpRequest request, HttpResponse response)
        {
            ResponseModel model = new ResponseModel();
            try
            {
                string players = request.Params.Get("data");
                DateTime startDate = DateTime.Parse(request.Params.Get("startDate"));
                DateTime endDate = DateTime.Parse(request.Params.Get("endDate"));
               
                int check = 0;
                // Runtime queries must stay within one calendar month because both Year and Month
                // must match, so a range from the 30th of one month to the 2nd of the next is
                // rejected even though it spans only a few days.
                if (startDate.Year != endDate.Year || startDate.Month != endDate.Month)
                {
                    check = 1;
     
                }
                if (check != 0)
                {
                    model.First = false;
                    model.Fourth = check == 1 ? "运行时长查询不能跨月操作!" : "运行时长不支持超过一周的查询!";
                    ResponseWrite(model);
                    return;
                }

                if (players == null)
                {
                    model.First = false;
                    model.Fourth = "请选择终端进行查询！";
                    this.ResponseWrite(model);
                    return;
                }

                List<string> listId = JsonHelper.DeserializeObject<List<string>>(players);
                PlayerRuntimeService service = new PlayerRuntimeService();
                // Statistics returns runtime rows for the listed players over the range without
                // paging, so Third is not set.
                List<PlayerRuntimeResultModel> list = service.Statistics(listId, startDate, endDate);
      
                model.First = true;
                model.Second = list;


            }
            catch (Exception e)
            {

                model.First = false;
                // As in FindDBDetails, the exception is logged and Fourth stays unset.
                nlog.Error(e);

            }
            ResponseWrite(model);
        }

        private void ExportRuntimes(HttpRequest request, HttpResponse response)
        {
            ResponseModel model = new ResponseModel();
            try
            {
                string players = request.Params.Get("data");
                DateTime startDate = DateTime.Parse(request.Params.Get("startDate"));
                DateTime endDate = DateTime.Parse(request.Params.Get("endDate"));

                int check = 0;
                // Same single-month rule as FindRuntime, checked before any file is created.
                if (startDate.Year != endDate.Year || startDate.Month != endDate.Month)
                {
                    check = 1;

                }
                if (check != 0)
                {
                    model.First = false;
                    model.Fourth = check == 1 ? "运行时长导出不能跨月操作!" : "运行时长不支持超过一个月的导出!";
                    ResponseWrite(model);
                    return;
                }

                if (players == null)
                {
                    model.First = false;
                    model.Fourth = "请选择终端进行详细日志导出！";
                    this.ResponseWrite(model);
                    return;
                }


                PlayerRuntimeService service = new PlayerRuntimeService();
                // Runtime exports go under a separate runtimes folder but follow the same GUID and
                // date-range naming.
                string strFolder = @"/opt/temp/export/runtimes/" + Guid.NewGuid().ToString("D") + "/";
                strFolder = strFolder + startDate.ToString("yyyy-MM-dd").Replace("/", "-") + " ~ " + endDate.ToString("yyyy-MM-dd").Replace("/", "-") + ".csv";

                List<string> listId = JsonHelper.DeserializeObject<List<string>>(players);


                // Same Statistics call as FindRuntime, written to CSV instead of returned.
                List<PlayerRuntimeResultModel> list = service.Statistics(listId, startDate, endDate);

                this.SaveRuntimeCSV(list, request.MapPath(strFolder));
                model.First = true;
                model.Second = strFolder;
            }
            catch (Exception e)
            {
                model.First = false;
                model.Fourth = e.Message;
            }
            this.ResponseWrite(model);
        }

        /// <summary>
        /// 写入一个csv文件的内容(运行时长)
        /// </summary>
        /// <param name="data">详细日志</param>
        /// <param name="fileName">文件名</param>       
        public void SaveRuntimeCSV(List<PlayerRuntimeResultModel> data, string fileName)
        {
            if (!Directory.Exists(Path.GetDirectoryName(fileName)))
                Directory.CreateDirectory(Path.GetDirectoryName(fileName));

            using (StreamWriter writer = new StreamWriter(fileName, false, Encoding.GetEncoding("GB2312")))
            {
                // Three columns: LogDate and Runtime are written as they are, and PlayerName is
                // escaped.
                writer.WriteLine(string.Format("日期,终端名称,运行时长"));
                foreach (PlayerRuntimeResultModel item in data)
                {
                    writer.WriteLine(string.Format("{0},{1},{2}",
                        item.LogDate,
                        ReplaceCharacter("" + item.PlayerName),
                        item.Runtime
                        ));
                }
            }
        }

        /*重新统计素材明细*/
        private void StatisticDB(HttpRequest request, HttpResponse response)
        {
            ResponseModel model = new ResponseModel();
            try
            {
                // Optional begin and end override a default window of yesterday midnight to today
                // midnight; a missing or unparsable value keeps the default instead of failing the
                // request.
                string begin = request.Params.Get("begin");
                string end = request.Params.Get("end");

                DateTime[] parameters = new DateTime[2];
                parameters[0] = DateTime.Now.Date.AddDays(-1);
                parameters[1] = DateTime.Now.Date;
                DateTime parsed;
                if (DateTime.TryParse(begin, out parsed))
                    parameters[0] = parsed;
                if (DateTime.TryParse(end, out parsed))
                    parameters[1] = parsed;

                DBStatisticService service = new DBStatisticService();

                // The work runs as a thread-pool task and the response below is sent without
                // waiting, so Second reports only when the recount started. Exceptions thrown
                // inside the tasks happen after this try block has exited and are not caught by
                // it.
                Task.Factory
                    .StartNew(new Action<object>((dt) =>
                    {
                        // The window is passed as task state rather than captured, and the
                        // continuation reads the same array back through the antecedent's
                        // AsyncState.
                        DateTime[] paramters = dt as DateTime[];
                        service.Statistic_Hour(paramters[0], paramters[1]);
                    }),parameters)
                    .ContinueWith(new Action<Task>((tk)=>{
                            DateTime[] paramters = tk.AsyncState as DateTime[];
                            service.Statistic_Day(paramters[0], paramters[1]);
                    }));
                
                model.First = true;
                model.Second = "日志统计" + DateTime.Now.ToString();

            }
            catch (Exception e)
            {
                nlog.Error(e);

                model.First = false;
                model.Fourth = e.Message;

            }
            ResponseWrite(model);
        }


        /// <summary>
        /// 转化csv文件中的字符
        /// </summary>
        /// <param name="value">单元格中的内容</param>
        /// <returns>转化后的内容</returns>
        private string ReplaceCharacter(string value)
        {
            // Quotes are doubled first, then the whole cell is wrapped in quotes if it holds a
            // comma, quote or line break: a,"b becomes "a,""b", and plain text comes back
            // unchanged. A null value would throw here, which is why callers prepend "".
            value = value.Replace("\"", "\"\"");
            if (value.Contains(",") || value.Contains("\"") || value.Contains("\r") || value.Contains("\n"))
            {
                value = string.Format("\"{0}\"", value);
            }
            return value;
        }

        /// <summary>
        /// Merges a stat file into the hashtable, keyed by timestamp and item; a missing file is
        /// ignored, and any I/O error is swallowed, keeping whatever was merged before it.
        /// </summary>
        private void ReadStatFromFileF(string destFile, Hashtable stat)
        {
            try
            {
                if (!File.Exists(destFile))
                    return;

                using (StreamReader reader = File.OpenText(destFile))
                {
                    string line = string.Empty;
                    // Reading stops at end of file or at the first blank or whitespace-only line,
                    // so later lines are never read.
                    while (!string.IsNullOrWhiteSpace(line = reader.ReadLine()))
                    {
                        // Fields are separated by two tabs; only lines with 4 fields (time, item,
                        // times, len) or 6 fields (the same plus ad list id and name) are used,
                        // and others are skipped.
                        string[] items = line.Split(new string[] { "\t\t" }, StringSplitOptions.None);
                        if (items == null || (items.Length != 4 && items.Length != 6))
                            continue;

                        string datetime = items[0];
                        string item = items[1];

                        // An unparsable count falls back to 0 instead of discarding the line.
                        long times = 0;
                        long len = 0;
                        string adListId = string.Empty;
                        string adListName = string.Empty;
                        try
                        {
                            times = Convert.ToInt64(items[2]);
                        }
                        catch { }

                        try
                        {
                            len = Convert.ToInt64(items[3]);
                        }
                        catch { }

                        // The key rejoins time and item with the same separator, so lines sharing
                        // that pair are merged.
                        string key = string.Format("{0}\t\t{1}", datetime, item);
                        ValueItem vitem = null;

                        if (items.Length == 6)
                        {
                            adListId = items[4];
                            adListName = items[5];
                        }

                        // Two lines for one key with times/len of 3/10 and 2/5 end as times 5 and
                        // len 15; the ad list id and name come from the last line read, and a
                        // 4-field line resets them to empty.
                        if (stat[key] == null)
                        {
                            vitem = new ValueItem(len, times);
                            vitem.adListName = adListName;
                            vitem.adListId = adListId;
                            stat[key] = vitem;
                        }
                        else
                        {
                            vitem = stat[key] as ValueItem;
                            vitem.len += len;
                            vitem.times += times;
                            vitem.adListName = adListName;
                            vitem.adListId = adListId;
                        }

                    }
                }
            }
            catch { }
        }


        /// <summary>
        /// Mutable accumulator holding the summed length and play count for one key, plus the last
        /// ad list id and name seen for it.
        /// </summary>
        private class ValueItem
        {
            public long len = 0;

            public long times = 0;

            public string adListId = string.Empty;

            public string adListName = string.Empty;

            public ValueItem(long len, long times)
            {
                this.len = len;
                this.times = times;
            }
        }

    }
}
