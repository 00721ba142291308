/*
 * Answers the queue statistics requests of the web front end and writes CSV export files. Process
 * reads the "action" parameter and hands the current request to one handler. Each handler reads
 * and checks its parameters, asks QueueStatisticsService for the data, and fills a ResponseModel.
 * In that model First is the success flag, Second is the payload, Third is a total count and
 * Fourth is an error message. ResponseWrite then sends the model back. The export handlers save a
 * GB2312-encoded CSV under the application's opt\export folder and return its site-relative URL in
 * Second.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using RendaDex.Media.Service;
using System.IO;
using Queue.Helper;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RendaDex.Media.Model.Web;

namespace RendaDex.Media.Web.BehindCode.Responders.implement.Queue
{
    /// <summary>
    /// Handles the "queuestatistics" responder ID. It holds no fields, so all state lives in locals
    /// of a single request, taken from HttpContext.Current. Every handler except GetQueueRecordHis
    /// in export mode writes exactly one response, on every path it can take.
    /// </summary>
    public class QueueStatisticsResponder : BaseResponder, IResponder
    {
        #region IResponder 成员

        /// <summary>
        /// Key under which this responder is registered. Requests whose responder ID equals
        /// "queuestatistics" are routed to Process.
        /// </summary>
        public string ID
        {
            get { return "queuestatistics"; }
        }

        /// <summary>
        /// Dispatches on the "action" request parameter. An action that matches no case falls
        /// through the switch, and nothing is written to the response.
        /// </summary>
        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;

            // The value is lower-cased first, so "CustomerYear" and "customeryear" both select the
            // same handler.
            string action = request.Params.Get("action").ToLower();

            switch (action)
            {
                // The out model is filled and then ignored here, because GetQueueRecordHis writes
                // the response itself when isExport is false.
                case "getqueuerecordhis":
                    ResponseModel resModel;
                    GetQueueRecordHis(request, response, out resModel);
                    break;
                case "customeryear":
                    //获得客流统计年数据
                    CustomerYear(request, response);
                    break;
                case "customermonth":
                    //获得客流统计月数据
                    CustomerMonth(request, response);
                    break;
                case "customerday":
                    //获得客流统计日数据
                    CustomerDay(request, response);
                    break;
                case "customerweekday":
                    //获得客流统计星期数据
                    CustomerWeekday(request, response);
                    break;
                case "customertime":
                    //获得客流统计时段数据
                    CustomerTime(request, response);
                    break;
                case "serveryear":
                    //获得业务统计年数据
                    ServerYear(request, response);
                    break;
                case "servermonth":
                    //获得业务统计月数据
                    ServerMonth(request, response);
                    break;
                case "serverday":
                    //获得业务统计日数据
                    ServerDay(request, response);
                    break;
                case "serverweekday":
                    //获得业务统计周数据
                    ServerWeekday(request, response);
                    break;
                case "servertime":
                    //获得业务统计时数据
                    ServerTime(request, response);
                    break;
                case "windowcount":
                    //获得窗口统计票数数据
                    WindowCount(request, response);
                    break;
                case "windowtime":
                    //获得窗口统计时间数据
                    WindowTime(request, response);
                    break;
                // The four export actions write a CSV file on the server and reply with its URL
                // instead of returning the data itself.
                case "exportrecordhisinfo":
                    //导出队列记录数据
                    ExportRecordHisInfo(request, response);
                    break;
                case "exportwinstatisticinfo":
                    //导出窗口统计数据
                    ExportWinStatisticInfo(request, response);
                    break;
                case "exportserverstatisticinfo":
                    //导出业务统计数据
                    ExportServerStatisticInfo(request, response);
                    break;
                case "exportcustomerstatisticinfo":
                    //导出客流统计数据
                    ExportCustomerStatisticInfo(request, response);
                    break;
            }
        }
         

        #endregion
        #region 队列统计分析子菜单

        private void GetQueueRecordHis(HttpRequest request, HttpResponse response, out ResponseModel resModel,bool isExport=false)
        {
            // The new model is assigned to the out parameter at once, so the caller gets a model
            // even if an exception is thrown before any field is set.
            ResponseModel resModel2 = new ResponseModel();
            resModel = resModel2;
            try
            {
                // Every free-text filter is escaped before it is inserted between single quotes in
                // the WHERE fragment. The '*' wildcard character is left untouched by escaping, so
                // the Substring calls below still see it at the ends.
                string queue = EscapeSqlValue(request.Params.Get("queue"));
                string typeName = EscapeSqlValue(request.Params.Get("typeName"));
                string state = EscapeSqlValue(request.Params.Get("state"));
                string processWindowNumber = EscapeSqlValue(request.Params.Get("processWindowNumber"));
                string createTime = EscapeSqlValue(request.Params.Get("createTime"));
                string beginStr = string.Empty;
                // Paging defaults. A missing "start" gives offset 0 and a missing "limit" gives
                // int.MaxValue, so a request without paging, such as the export, gets every
                // matching row. A value that is not numeric makes Convert.ToInt32 throw, and the
                // catch turns that into an error reply.
                int begin = 0;
                beginStr = request.Params.Get("start");
                if (!string.IsNullOrEmpty(beginStr))
                    begin = Convert.ToInt32(beginStr);
                int limit = int.MaxValue;
                beginStr = request.Params.Get("limit");
                if (!string.IsNullOrEmpty(beginStr))
                    limit = Convert.ToInt32(beginStr);


                // Each condition is appended with a leading " and ", so the fragment must follow
                // an existing condition in the service's WHERE clause. An empty builder means no
                // filtering.
                StringBuilder whereSql = new StringBuilder();
                //排队号
                if (!string.IsNullOrEmpty(queue))
                {
                    // A leading and/or trailing '*' becomes a SQL LIKE pattern. "*12" gives like
                    // '%12', "12*" gives like '12%' and "*12*" gives like '%12%'. A bare "*" or
                    // "**" is excluded, so it falls to the else branch and is matched literally as
                    // Queue = '*'. Any value without stars is an exact match.
                    if ((queue.StartsWith("*") || queue.EndsWith("*")) && queue != "*" && queue != "**")
                    {
                        if (queue.StartsWith("*") && queue.EndsWith("*"))
                        {
                            // Substring(1, Length - 2) strips one star from each end. For "*A1*"
                            // (length 4) that is Substring(1, 2) = "A1".
                            whereSql.AppendFormat(" and Queue like '%{0}%' ", queue.Substring(1, queue.Length - 2));
                        }
                        else if (queue.StartsWith("*"))
                        {
                            whereSql.AppendFormat(" and Queue like '%{0}' ", queue.Substring(1));
                        }
                        else if (queue.EndsWith("*"))
                        {
                            whereSql.AppendFormat(" and Queue like '{0}%' ", queue.Substring(0,queue.Length-1));
                        }
                    }
                    else
                    {
                        whereSql.AppendFormat(" and Queue = '{0}' ", queue);
                    }
                }
                //业务类型
                if (!string.IsNullOrEmpty(typeName))
                {
                    // The business type name follows the same star-to-LIKE rule as the queue
                    // number.
                    if ((typeName.StartsWith("*") || typeName.EndsWith("*")) && typeName != "*" && typeName != "**")
                    {
                        if (typeName.StartsWith("*") && typeName.EndsWith("*"))
                        {
                            whereSql.AppendFormat(" and TypeName like '%{0}%' ", typeName.Substring(1, typeName.Length - 2));
                        }
                        else if (typeName.StartsWith("*"))
                        {
                            whereSql.AppendFormat(" and TypeName like '%{0}' ", typeName.Substring(1));
                        }
                        else if (typeName.EndsWith("*"))
                        {
                            whereSql.AppendFormat(" and TypeName like '{0}%' ", typeName.Substring(0, typeName.Length - 1));
                        }
                    }
                    else
                    {
                        whereSql.AppendFormat(" and TypeName = '{0}' ", typeName);
                    }
                }
                //状态
                if (!string.IsNullOrEmpty(state))
                {
                    // State is always an exact match; stars are not treated as wildcards here.
                    whereSql.AppendFormat(" and State='{0}' ",state);
                }
                //办理窗口
                if (!string.IsNullOrEmpty(processWindowNumber))
                {
                    // The processing window number uses the same star-to-LIKE rule as the queue
                    // number and type name.
                    if ((processWindowNumber.StartsWith("*") || processWindowNumber.EndsWith("*")) && processWindowNumber != "*" && processWindowNumber != "**")
                    {
                        if (processWindowNumber.StartsWith("*") && processWindowNumber.EndsWith("*"))
                        {
                            whereSql.AppendFormat(" and ProcessWindowNumber like '%{0}%' ", processWindowNumber.Substring(1, processWindowNumber.Length - 2));
                        }
                        else if (processWindowNumber.StartsWith("*"))
                        {
                            whereSql.AppendFormat(" and ProcessWindowNumber like '%{0}' ", processWindowNumber.Substring(1));
                        }
                        else if (processWindowNumber.EndsWith("*"))
                        {
                            whereSql.AppendFormat(" and ProcessWindowNumber like '{0}%' ", processWindowNumber.Substring(0,processWindowNumber.Length - 1));
                        }
                    }
                    else
                    {
                        whereSql.AppendFormat(" and ProcessWindowNumber = '{0}' ", processWindowNumber);
                    }
                }
                //取号时间 
                if (!string.IsNullOrEmpty(createTime))
                {
                    // Both sides are reduced to a year-month-day string with MySQL's DATE_FORMAT.
                    // So a createTime of "2020-03-05 14:00" matches every record taken anywhere on
                    // that calendar day.
                    whereSql.AppendFormat(" and DATE_FORMAT(`CreateTime`,'%Y-%m-%d') = DATE_FORMAT('{0}','%Y-%m-%d') ", createTime);
                }

                QueueStatisticsService service = ServiceManager.GetByType(typeof(QueueStatisticsService)) as QueueStatisticsService;
                // The total count and the page use the same WHERE fragment, so Third is the size
                // of the whole filtered set while Second holds only the rows from begin to
                // begin+limit. Rows are ordered by Id descending.
                int count = service.GetQueueRecordHisCount(whereSql.ToString());
                List<QueueRecordHisModel> lists = service.GetQueueRecordHis(begin, limit, "Id", "desc", whereSql.ToString());
                // On success First is true, Second is the page of QueueRecordHisModel rows and
                // Third is the total count. The export path reads Second back as that list type.
                resModel.First = true;
                resModel.Second = lists;
                resModel.Third = count;
            }
            catch (Exception ex)
            {
                // Any failure, such as a bad number or a database error, leaves Second and Third
                // unset and carries only the exception message in Fourth.
                resModel.First = false;
                resModel.Fourth = ex.Message;
            }
            // In export mode the caller owns the response. Returning here prevents a second JSON
            // body from being written before the caller's own reply.
            if (isExport) return;

            //输出到客户端
            ResponseWrite(resModel);
        }

        /// <summary>
        /// 转义SQL字符串值
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            // Null and empty strings are returned unchanged, so the caller's IsNullOrEmpty checks
            // still skip absent filters.
            if (string.IsNullOrEmpty(value))
                return value;
            // Each backslash and each single quote is doubled so the value stays inside its quoted
            // SQL literal. For example, a\'b becomes a\\''b.
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }

        #endregion

        #region 客流统计年月日

        /// <summary>
        /// 客流统计-年
        /// </summary>
        private void CustomerYear(HttpRequest request, HttpResponse response)
        {
            // Passenger-flow statistics per year between two dates. The four sibling handlers
            // below follow the same steps, validating startTime and endTime before calling the
            // service.
            ResponseModel resModel = new ResponseModel();
            try
            {
                //数据输出
                string startTime = request.Params.Get("startTime");
                string endTime = request.Params.Get("endTime");

                // Both bounds are required. On failure the handler writes the error reply and
                // returns at once; because that return leaves the method, the ResponseWrite at the
                // end is not reached, and exactly one reply is sent.
                if (string.IsNullOrWhiteSpace(startTime) || string.IsNullOrWhiteSpace(endTime))
                {
                    resModel.First = false;
                    resModel.Fourth = "startTime or endTime is empty";
                    ResponseWrite(resModel);
                    return;
                }

                DateTime st;
                DateTime et;
                // DateTime.TryParse uses the server's current culture, so accepted formats depend
                // on that setting. Ordinary ISO-style values such as "2020-01-01" are safe.
                if (!DateTime.TryParse(startTime, out st) || !DateTime.TryParse(endTime, out et))
                {
                    resModel.First = false;
                    resModel.Fourth = "startTime or endTime error";
                    ResponseWrite(resModel);
                    return;
                }

                QueueStatisticsService service = ServiceManager.GetByType(typeof(QueueStatisticsService)) as QueueStatisticsService;
                // The service returns a list of CommonStatisticModel for the range, which is
                // placed in Second. Third is not used by the statistic handlers.
                List<CommonStatisticModel> lists = service.CustomerYear(st, et);
                resModel.First = true;
                resModel.Second = lists;
            }
            catch (Exception ex)
            {
                resModel.First = false;
                resModel.Fourth = ex.Message;
            }

            //输出到客户端
            ResponseWrite(resModel);
        }

        /// <summary>
        /// 客流统计-月
        /// </summary>
        private void CustomerMonth(HttpRequest request, HttpResponse response)
        {
            // Passenger-flow statistics per month. Validation and reply shape are identical to
            // CustomerYear; only the service method differs.
            ResponseModel resModel = new ResponseModel();
            try
            {
                //数据输出
                string startTime = request.Params.Get("startTime");
                string endTime = request.Params.Get("endTime");

                if (string.IsNullOrWhiteSpace(startTime) || string.IsNullOrWhiteSpace(endTime))
                {
                    resModel.First = false;
                    resModel.Fourth = "startTime or endTime is empty";
                    ResponseWrite(resModel);
                    return;
                }

                DateTime st;
                DateTime et;
                if (!DateTime.TryParse(startTime, out st) || !DateTime.TryParse(endTime, out et))
                {
                    resModel.First = false;
                    resModel.Fourth = "startTime or endTime error";
                    ResponseWrite(resModel);
                    return;
                }

                QueueStatisticsService service = ServiceManager.GetByType(typeof(QueueStatisticsService)) as QueueStatisticsService;
                List<CommonStatisticModel> lists = service.CustomerMonth(st, et);
                resModel.First = true;
                resModel.Second = lists;
            }
            catch (Exception ex)
            {
                resModel.First = false;
                resModel.Fourth = ex.Message;
            }

            //输出到客户端
            ResponseWrite(resModel);
        }

        /// <summary>
        /// 客流统计-日
        /// </summary>
        private void CustomerDay(HttpRequest request, HttpResponse response)
        {
            // Passenger-flow statistics per day. It checks and parses the dates the same way as
            // the other customer handlers.
            ResponseModel resModel = new ResponseModel();
            try
            {
                //数据输出
                string startTime = request.Params.Get("startTime");
                string endTime = request.Params.Get("endTime");

                if (string.IsNullOrWhiteSpace(startTime) || string.IsNullOrWhiteSpace(endTime))
                {
                    resModel.First = false;
                    resModel.Fourth = "startTime or endTime is empty";
                    ResponseWrite(resModel);
                    return;
                }

                DateTime st;
                DateTime et;
                if (!DateTime.TryParse(startTime, out st) || !DateTime.TryParse(endTime, out et))
                {
                    resModel.First = false;
                    resModel.Fourth = "startTime or endTime error";
                    ResponseWrite(resModel);
                    return;
                }

                QueueStatisticsService service = ServiceManager.GetByType(typeof(QueueStatisticsService)) as QueueStatisticsService;
                List<CommonStatisticModel> lists = service.CustomerDay(st, et);
                resModel.First = true;
                resModel.Second = lists;
            }
            catch (Exception ex)
            {
                resModel.First = false;
                resModel.Fourth = ex.Message;
            }

            //输出到客户端
            ResponseWrite(resModel);
        }

        /// <summary>
        /// 客流统计-星期
        /// </summary>
        private void CustomerWeekday(HttpRequest request, HttpResponse response)
        {
            // Passenger-flow statistics per weekday. Same validation and reply as the other
            // customer handlers.
            ResponseModel resModel = new ResponseModel();
            try
            {
                //数据输出
                string startTime = request.Params.Get("startTime");
                string endTime = request.Params.Get("endTime");

                if (string.IsNullOrWhiteSpace(startTime) || string.IsNullOrWhiteSpace(endTime))
                {
                    resModel.First = false;
                    resModel.Fourth = "startTime or endTime is empty";
                    ResponseWrite(resModel);
                    return;
                }

                DateTime st;
                DateTime et;
                if (!DateTime.TryParse(startTime, out st) || !DateTime.TryParse(endTime, out et))
                {
                    resModel.First = false;
                    resModel.Fourth = "startTime or endTime error";
                    ResponseWrite(resModel);
                    return;
                }

                QueueStatisticsService service = ServiceManager.GetByType(typeof(QueueStatisticsService)) as QueueStatisticsService;
                List<CommonStatisticModel> lists = service.CustomerWeekday(st, et);
                resModel.First = true;
                resModel.Second = lists;
            }
            catch (Exception ex)
            {
                resModel.First = false;
                resModel.Fourth = ex.Message;
            }

            //输出到客户端
            ResponseWrite(resModel);
        }

        /// <summary>
        /// 客流统计-时间
        /// </summary>
        private void CustomerTime(HttpRequest request, HttpResponse response)
        {
            // Passenger-flow statistics per time slot. Same validation and reply as the other
            // customer handlers.
            ResponseModel resModel = new ResponseModel();
            try
            {
                //数据输出
                string startTime = request.Params.Get("startTime");
                string endTime = request.Params.Get("endTime");

                if (string.IsNullOrWhiteSpace(startTime) || string.IsNullOrWhiteSpace(endTime))
                {
                    resModel.First = false;
                    resModel.Fourth = "startTime or endTime is empty";
                    ResponseWrite(resModel);
                    return;
                }

                DateTime st;
                DateTime et;
                if (!DateTime.TryParse(startTime, out st) || !DateTime.TryParse(endTime, out et))
                {
                    resModel.First = false;
                    resModel.Fourth = "startTime or endTime error";
                    ResponseWrite(resModel);
                    return;
                }

                QueueStatisticsService service = ServiceManager.GetByType(typeof(QueueStatisticsService)) as QueueStatisticsService;
                List<CommonStatisticModel> lists = service.CustomerTime(st, et);
                resModel.First = true;
                resModel.Second = lists;
            }
            catch (Exception ex)
            {
                resModel.First = false;
                resModel.Fourth = ex.Message;
            }

            //输出到客户端
            ResponseWrite(resModel);
        }

        #endregion

        #region 业务统计年月日


        /// <summary>
        /// 业务统计 - 年
        /// </summary>
        private void ServerYear(HttpRequest request, HttpResponse response)
        {
            // Business statistics per year for a chosen set of business types. Like the other
            // server handlers, it needs startTime, endTime and a "servers" list.
            ResponseModel resModel = new ResponseModel();
            try
            {
                //数据输出
                string startTime = request.Params.Get("startTime");
                string endTime = request.Params.Get("endTime");
                string servers = request.Params.Get("servers");

                if (string.IsNullOrWhiteSpace(startTime) || string.IsNullOrWhiteSpace(endTime))
                {
                    resModel.First = false;
                    resModel.Fourth = "startTime or endTime is empty";
                    ResponseWrite(resModel);
                    return;
                }

                DateTime st;
                DateTime et;
                if (!DateTime.TryParse(startTime, out st) || !DateTime.TryParse(endTime, out et))
                {
                    resModel.First = false;
                    resModel.Fourth = "startTime or endTime error";
                    ResponseWrite(resModel);
                    return;
                }

                // The checks run in a fixed order: missing dates first, then unparseable dates,
                // then a missing servers list. A request with several problems reports only the
                // first.
                if (string.IsNullOrWhiteSpace(servers))
                {
                    resModel.First = false;
                    resModel.Fourth = "serverType is empty";
                    ResponseWrite(resModel);
                    return;
                }

                // "servers" must be a JSON array of strings, such as ["A","B"]. Malformed JSON
                // makes the deserializer throw, and the catch reports the message in Fourth.
                List<string> serverList = JsonHelper.DeserializeObject<List<string>>(servers);

                QueueStatisticsService service = ServiceManager.GetByType(typeof(QueueStatisticsService)) as QueueStatisticsService;
                // The service returns one ServerStatisticModel per business for the date range,
                // placed in Second.
                List<ServerStatisticModel> lists = service.ServerYear(st, et, serverList);
                resModel.First = true;
                resModel.Second = lists;
            }
            catch (Exception ex)
            {
                resModel.First = false;
                resModel.Fourth = ex.Message;
            }

            //输出到客户端
            ResponseWrite(resModel);
        }

        /// <summary>
        /// 业务统计 - 月
        /// </summary>
        private void ServerMonth(HttpRequest request, HttpResponse response)
        {
            // Business statistics per month. Same parameter checks and JSON servers list as
            // ServerYear.
            ResponseModel resModel = new ResponseModel();
            try
            {
                //数据输出
                string startTime = request.Params.Get("startTime");
                string endTime = request.Params.Get("endTime");
                string servers = request.Params.Get("servers");

                if (string.IsNullOrWhiteSpace(startTime) || string.IsNullOrWhiteSpace(endTime))
                {
                    resModel.First = false;
                    resModel.Fourth = "startTime or endTime is empty";
                    ResponseWrite(resModel);
                    return;
                }

                DateTime st;
                DateTime et;
                if (!DateTime.TryParse(startTime, out st) || !DateTime.TryParse(endTime, out et))
                {
                    resModel.First = false;
                    resModel.Fourth = "startTime or endTime error";
                    ResponseWrite(resModel);
                    return;
                }

                if (string.IsNullOrWhiteSpace(servers))
                {
                    resModel.First = false;
                    resModel.Fourth = "serverType is empty";
                    ResponseWrite(resModel);
                    return;
                }

                List<string> serverList = JsonHelper.DeserializeObject<List<string>>(servers);

                QueueStatisticsService service = ServiceManager.GetByType(typeof(QueueStatisticsService)) as QueueStatisticsService;
                List<ServerStatisticModel> lists = service.ServerMonth(st, et, serverList);
                resModel.First = true;
                resModel.Second = lists;
            }
            catch (Exception ex)
            {
                resModel.First = false;
                resModel.Fourth = ex.Message;
            }

            //输出到客户端
            ResponseWrite(resModel);
        }

        /// <summary>
        /// 业务统计 - 日
        /// </summary>
        private void ServerDay(HttpRequest request, HttpResponse response)
        {
            // Business statistics per day period. Same parameter checks and JSON servers list as
            // ServerYear.
            ResponseModel resModel = new ResponseModel();
            try
            {
                //数据输出
                string startTime = request.Params.Get("startTime");
                string endTime = request.Params.Get("endTime");
                string servers = request.Params.Get("servers");

                if (string.IsNullOrWhiteSpace(startTime) || string.IsNullOrWhiteSpace(endTime))
                {
                    resModel.First = false;
                    resModel.Fourth = "startTime or endTime is empty";
                    ResponseWrite(resModel);
                    return;
                }

                DateTime st;
                DateTime et;
                if (!DateTime.TryParse(startTime, out st) || !DateTime.TryParse(endTime, out et))
                {
                    resModel.First = false;
                    resModel.Fourth = "startTime or endTime error";
                    ResponseWrite(resModel);
                    return;
                }

                if (string.IsNullOrWhiteSpace(servers))
                {
                    resModel.First = false;
                    resModel.Fourth = "serverType is empty";
                    ResponseWrite(resModel);
                    return;
                }

                List<string> serverList = JsonHelper.DeserializeObject<List<string>>(servers);

                QueueStatisticsService service = ServiceManager.GetByType(typeof(QueueStatisticsService)) as QueueStatisticsService;
                List<ServerStatisticModel> lists = service.ServerDay(st, et, serverList);
                resModel.First = true;
                resModel.Second = lists;
            }
            catch (Exception ex)
            {
                resModel.First = false;
                resModel.Fourth = ex.Message;
            }

            //输出到客户端
            ResponseWrite(resModel);
        }

        /// <summary>
        /// 业务统计 - 星期
        /// </summary>
        private void ServerWeekday(HttpRequest request, HttpResponse response)
        {
            // Business statistics per weekday. Same parameter checks and JSON servers list as
            // ServerYear.
            ResponseModel resModel = new ResponseModel();
            try
            {
                //数据输出
                string startTime = request.Params.Get("startTime");
                string endTime = request.Params.Get("endTime");
                string servers = request.Params.Get("servers");

                if (string.IsNullOrWhiteSpace(startTime) || string.IsNullOrWhiteSpace(endTime))
                {
                    resModel.First = false;
                    resModel.Fourth = "startTime or endTime is empty";
                    ResponseWrite(resModel);
                    return;
                }

                DateTime st;
                DateTime et;
                if (!DateTime.TryParse(startTime, out st) || !DateTime.TryParse(endTime, out et))
                {
                    resModel.First = false;
                    resModel.Fourth = "startTime or endTime error";
                    ResponseWrite(resModel);
                    return;
                }

                if (string.IsNullOrWhiteSpace(servers))
                {
                    resModel.First = false;
                    resModel.Fourth = "serverType is empty";
                    ResponseWrite(resModel);
                    return;
                }

                List<string> serverList = JsonHelper.DeserializeObject<List<string>>(servers);

                QueueStatisticsService service = ServiceManager.GetByType(typeof(QueueStatisticsService)) as QueueStatisticsService;
                List<ServerStatisticModel> lists = service.ServerWeekday(st, et, serverList);
                resModel.First = true;
                resModel.Second = lists;
            }
            catch (Exception ex)
            {
                resModel.First = false;
                resModel.Fourth = ex.Message;
            }

            //输出到客户端
            ResponseWrite(resModel);
        }

        /// <summary>
        /// 业务统计 - 时间
        /// </summary>
        private void ServerTime(HttpRequest request, HttpResponse response)
        {
            // Business statistics per time slot. Same parameter checks and JSON servers list as
            // ServerYear.
            ResponseModel resModel = new ResponseModel();
            try
            {
                //数据输出
                string startTime = request.Params.Get("startTime");
                string endTime = request.Params.Get("endTime");
                string servers = request.Params.Get("servers");

                if (string.IsNullOrWhiteSpace(startTime) || string.IsNullOrWhiteSpace(endTime))
                {
                    resModel.First = false;
                    resModel.Fourth = "startTime or endTime is empty";
                    ResponseWrite(resModel);
                    return;
                }

                DateTime st;
                DateTime et;
                if (!DateTime.TryParse(startTime, out st) || !DateTime.TryParse(endTime, out et))
                {
                    resModel.First = false;
                    resModel.Fourth = "startTime or endTime error";
                    ResponseWrite(resModel);
                    return;
                }

                if (string.IsNullOrWhiteSpace(servers))
                {
                    resModel.First = false;
                    resModel.Fourth = "serverType is empty";
                    ResponseWrite(resModel);
                    return;
                }

                List<string> serverList = JsonHelper.DeserializeObject<List<string>>(servers);

                QueueStatisticsService service = ServiceManager.GetByType(typeof(QueueStatisticsService)) as QueueStatisticsService;
                List<ServerStatisticModel> lists = service.ServerTime(st, et, serverList);
                resModel.First = true;
                resModel.Second = lists;
            }
            catch (Exception ex)
            {
                resModel.First = false;
                resModel.Fourth = ex.Message;
            }

            //输出到客户端
            ResponseWrite(resModel);
        }

        #endregion

        #region 窗口统计

        /// <summary>
        /// 窗口统计 -- 票数
        /// </summary>
        private void WindowCount(HttpRequest request, HttpResponse response)
        {
            // Window statistics by ticket count. It takes startTime, endTime and a "windows" list,
            // validated in that order.
            ResponseModel resModel = new ResponseModel();
            try
            {
                //数据输出
                string startTime = request.Params.Get("startTime");
                string endTime = request.Params.Get("endTime");
                string windows = request.Params.Get("windows");

                if (string.IsNullOrWhiteSpace(startTime) || string.IsNullOrWhiteSpace(endTime))
                {
                    resModel.First = false;
                    resModel.Fourth = "startTime or endTime is empty";
                    ResponseWrite(resModel);
                    return;
                }

                DateTime st;
                DateTime et;
                if (!DateTime.TryParse(startTime, out st) || !DateTime.TryParse(endTime, out et))
                {
                    resModel.First = false;
                    resModel.Fourth = "startTime or endTime error";
                    ResponseWrite(resModel);
                    return;
                }

                if (string.IsNullOrWhiteSpace(windows))
                {
                    resModel.First = false;
                    resModel.Fourth = "windows is empty";
                    ResponseWrite(resModel);
                    return;
                }

                // "windows" is a JSON array of window identifiers as strings; the service returns
                // one WindowStatisticModel per entry.
                List<string> windowList = JsonHelper.DeserializeObject<List<string>>(windows);

                QueueStatisticsService service = ServiceManager.GetByType(typeof(QueueStatisticsService)) as QueueStatisticsService;
                List<WindowStatisticModel> lists = service.WindowCount(st, et, windowList);
                resModel.First = true;
                resModel.Second = lists;
            }
            catch (Exception ex)
            {
                resModel.First = false;
                resModel.Fourth = ex.Message;
            }

            //输出到客户端
            ResponseWrite(resModel);
        }

        /// <summary>
        /// 窗口统计 -- 时间
        /// </summary>
        private void WindowTime(HttpRequest request, HttpResponse response)
        {
            // Window statistics by processing and waiting time. Validation and reply match
            // WindowCount; only the service method differs.
            ResponseModel resModel = new ResponseModel();
            try
            {
                //数据输出
                string startTime = request.Params.Get("startTime");
                string endTime = request.Params.Get("endTime");
                string windows = request.Params.Get("windows");

                if (string.IsNullOrWhiteSpace(startTime) || string.IsNullOrWhiteSpace(endTime))
                {
                    resModel.First = false;
                    resModel.Fourth = "startTime or endTime is empty";
                    ResponseWrite(resModel);
                    return;
                }

                DateTime st;
                DateTime et;
                if (!DateTime.TryParse(startTime, out st) || !DateTime.TryParse(endTime, out et))
                {
                    resModel.First = false;
                    resModel.Fourth = "startTime or endTime error";
                    ResponseWrite(resModel);
                    return;
                }

                if (string.IsNullOrWhiteSpace(windows))
                {
                    resModel.First = false;
                    resModel.Fourth = "windows is empty";
                    ResponseWrite(resModel);
                    return;
                }

                List<string> windowList = JsonHelper.DeserializeObject<List<string>>(windows);

                QueueStatisticsService service = ServiceManager.GetByType(typeof(QueueStatisticsService)) as QueueStatisticsService;
                List<WindowStatisticModel> lists = service.WindowTime(st, et, windowList);
                resModel.First = true;
                resModel.Second = lists;
            }
            catch (Exception ex)
            {
                resModel.First = false;
                resModel.Fourth = ex.Message;
            }

            //输出到客户端
            ResponseWrite(resModel);
        }

        #endregion

        #region 导出
        /// <summary>
        /// 队列记录导出
        /// </summary>
        private void ExportRecordHisInfo(HttpRequest request, HttpResponse response)
        {
            // Exports the queue record history. It reuses GetQueueRecordHis in export mode, which
            // replaces this local model with the filled one through the out parameter.
            ResponseModel resModel = new ResponseModel();
            try
            {
                //获得队列记录数据
                GetQueueRecordHis(request, response, out resModel, true);

                // The export time, to the second, forms the file name. Two exports of the same
                // kind in the same second share a name, and the later one replaces the earlier
                // file, since the writer opens with append false.
                string time = DateTime.Now.ToString("yyyyMMddHHmmss");
                // The physical file goes under the application base directory, for example
                // ...\opt\export\20200101120000队列记录.csv. The URL returned below points at the same
                // relative location.
                string exportPath = AppDomain.CurrentDomain.BaseDirectory + "opt\\export\\" + time + "队列记录.csv";

                //保存CSV文件
                SaveRecordHisInfoCSV(resModel.Second as List<QueueRecordHisModel>, exportPath);

                resModel.First = true;
                // Second is overwritten: it held the record list and now holds the download URL
                // the client should open.
                resModel.Second = "/opt/export/" + time + "队列记录.csv";
            }
            catch (Exception ex)
            {
                // Export failures are logged as well as returned to the client, unlike the query
                // handlers, which only return the message.
                nlog.Error(ex);
                resModel.First = false;
                resModel.Fourth = ex.Message;
            }

            ResponseWrite(resModel);
        }

        /// <summary>
        /// 窗口统计导出
        /// </summary>
        private void ExportWinStatisticInfo(HttpRequest request, HttpResponse response)
        {
            // Exports window statistics that the client sends back as JSON in "finalDatas". The
            // "type" parameter, "count" or "time", selects both the model type used for
            // deserializing and the CSV layout.
            ResponseModel resModel = new ResponseModel();
            try
            {
                //数据输出
                string type = request.Params["type"];
                List<WindowStatisticCountModel> countList = null;
                List<WindowStatisticTimeModel> timeList = null;
                if (type == "count")
                {
                    // The same "type" check is repeated when saving, so the list passed on always
                    // matches the type string SaveWinStatisticInfoCSV tests.
                    countList = JsonHelper.DeserializeObject<List<WindowStatisticCountModel>>(request.Params["finalDatas"]);
                }
                else if (type == "time")
                {
                    timeList = JsonHelper.DeserializeObject<List<WindowStatisticTimeModel>>(request.Params["finalDatas"]);
                }


                string time = DateTime.Now.ToString("yyyyMMddHHmmss");
                string exportPath = AppDomain.CurrentDomain.BaseDirectory + "opt\\export\\" + time + "窗口统计.csv";
                //保存CSV文件
                if (type == "count")
                {
                    SaveWinStatisticInfoCSV(countList, exportPath, type);
                }
                else if (type == "time")
                {
                    SaveWinStatisticInfoCSV(timeList, exportPath, type);
                }

                resModel.First = true;
                resModel.Second = "/opt/export/" + time + "窗口统计.csv";
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                resModel.First = false;
                resModel.Fourth = ex.Message;
            }

            ResponseWrite(resModel);
        }

        /// <summary>
        /// 业务统计导出
        /// </summary>
        private void ExportServerStatisticInfo(HttpRequest request, HttpResponse response)
        {
            // Exports business statistics that the client sends back as JSON in "finalDatas". The
            // "year" layout is built dynamically from JSON property names, while month, day,
            // weekday and time use fixed model classes.
            ResponseModel resModel = new ResponseModel();
            try
            {
                //数据输出
                string type = request.Params["type"];
                string finalDatas = request.Params["finalDatas"];

                string time = DateTime.Now.ToString("yyyyMMddHHmmss");
                string exportPath = AppDomain.CurrentDomain.BaseDirectory + "opt\\export\\" + time + "业务统计.csv";

                if (type == "year")
                {
                    // For yearly data each JSON object holds a "data" name plus one property per
                    // year. Only the first object is inspected to learn the year columns, so every
                    // row is written with that same column set.
                    List<int> propertyNames = new List<int>();
                    JArray ja = JArray.Parse(finalDatas) as JArray;
                    JObject jo = ja[0] as JObject;
                    List<JToken> tokens = jo.Children().ToList();
                    foreach (JToken result in tokens)
                    {
                        JProperty jproperty = (JProperty)result;
                        string pName = jproperty.Name;
                        if (pName != "data")
                        {
                            // Every property except "data" must be a year number. A name that
                            // int.Parse cannot read throws, and the export fails with that
                            // message.
                            propertyNames.Add(int.Parse(pName));
                        }
                    }
                    // Years are sorted numerically so the columns run oldest to newest whatever
                    // order the client's JSON used. For example, keys "2019","2018" become columns
                    // 2018, 2019.
                    propertyNames.Sort();
                    SaveServerStatisticInfoCSV(ja, propertyNames, exportPath);
                }
                if (type == "month")
                {
                    // Each remaining type is deserialized into its own model list and passed with
                    // the type string, which picks the header and the fields
                    // SaveServerStatisticAnotherInfoCSV writes.
                    List<ServerStatisticMonthModel> monthList = JsonHelper.DeserializeObject<List<ServerStatisticMonthModel>>(finalDatas);
                    SaveServerStatisticAnotherInfoCSV(monthList, type, exportPath);
                }
                if (type == "day")
                {
                    List<ServerStatisticDayModel> dayList = JsonHelper.DeserializeObject<List<ServerStatisticDayModel>>(finalDatas);
                    SaveServerStatisticAnotherInfoCSV(dayList, type, exportPath);
                }
                if (type == "weekday")
                {
                    List<ServerStatisticWeekdayModel> weekdayList = JsonHelper.DeserializeObject<List<ServerStatisticWeekdayModel>>(finalDatas);
                    SaveServerStatisticAnotherInfoCSV(weekdayList, type, exportPath);
                }
                if (type == "time")
                {
                    List<ServerStatisticTimeModel> timeList = JsonHelper.DeserializeObject<List<ServerStatisticTimeModel>>(finalDatas);
                    SaveServerStatisticAnotherInfoCSV(timeList, type, exportPath);
                }

                resModel.First = true;
                resModel.Second = "/opt/export/" + time + "业务统计.csv";
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                resModel.First = false;
                resModel.Fourth = ex.Message;
            }

            ResponseWrite(resModel);
        }

        /// <summary>
        /// 客流统计导出
        /// </summary>
        private void ExportCustomerStatisticInfo(HttpRequest request, HttpResponse response)
        {
            // Exports passenger-flow statistics sent back by the client. Every type uses the same
            // two-field model; "type" only selects the header line.
            ResponseModel resModel = new ResponseModel();
            try
            {
                //数据输出
                string type = request.Params["type"];
                // "finalDatas" is a JSON array of CustomerStatisticModel objects, each with a Data
                // label and a Count.
                List<CustomerStatisticModel> list = JsonHelper.DeserializeObject<List<CustomerStatisticModel>>(request.Params["finalDatas"]);

                string time = DateTime.Now.ToString("yyyyMMddHHmmss");
                string exportPath = AppDomain.CurrentDomain.BaseDirectory + "opt\\export\\" + time + "客流统计.csv";

                SaveCustomerStatisticInfoCSV(list, exportPath, type);

                resModel.First = true;
                resModel.Second = "/opt/export/" + time + "客流统计.csv";
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                resModel.First = false;
                resModel.Fourth = ex.Message;
            }

            ResponseWrite(resModel);
        }
        #endregion

        #region 方法
        /// <summary>
        /// 保存队列记录CSV文件
        /// </summary>
        private void SaveRecordHisInfoCSV(List<QueueRecordHisModel> data, string fileName)
        {

            // Creates the export folder on first use, so the StreamWriter below can open a new
            // file there.
            if (!Directory.Exists(Path.GetDirectoryName(fileName)))
                Directory.CreateDirectory(Path.GetDirectoryName(fileName));

            // The file is written in GB2312 so the Chinese header and state names read correctly
            // in tools that expect that code page. Append is false, so an existing file of the
            // same name is replaced.
            using (StreamWriter outputFile = new StreamWriter(fileName, false, Encoding.GetEncoding("GB2312")))
            {
                outputFile.WriteLine("排队号,业务名称,取号时间,状态,呼叫时间,办理窗口,开始办理时间,完成时间");
                foreach (var result in data)
                {
                    // Maps the stored English state codes to Chinese labels; any other code,
                    // "none" included, becomes the unknown label. The model objects are changed in
                    // place, so the list no longer holds the original codes afterwards.
                    switch (result.State)
                    {
                        case "calling":
                            result.State = "呼叫中";
                            break;
                        case "processing":
                            result.State = "办理中";
                            break;
                        case "finished":
                            result.State = "已完成";
                            break;
                        case "timeout":
                            result.State = "呼叫超时";
                            break;
                        case "abandon":
                            result.State = "弃票";
                            break;
                        case "none":
                            result.State = "未知";
                            break;
                        default:
                            result.State = "未知";
                            break;
                    }
                    // Times in or before 1970 are written as empty cells, so unset times show as
                    // blanks. For example, DateTime.MinValue (year 1) and a 1970 epoch value both
                    // give "".
                    var createTime = result.CreateTime.Year <= 1970 ? "" : result.CreateTime.ToString("yyyy-MM-dd HH:mm:ss");
                    var callTime = result.CallTime.Year <= 1970 ? "" : result.CallTime.ToString("yyyy-MM-dd HH:mm:ss");
                    var startTime = result.StartTime.Year <= 1970 ? "" : result.StartTime.ToString("yyyy-MM-dd HH:mm:ss");
                    var finishTime = result.FinishTime.Year <= 1970 ? "" : result.FinishTime.ToString("yyyy-MM-dd HH:mm:ss");
                    // Column order follows the header above: queue number, business name, time
                    // taken, state, call time, window, start time, finish time.
                    outputFile.WriteLine("{0},{1},{2},{3},{4},{5},{6},{7}", result.Queue, result.TypeName, createTime, result.State, callTime, result.ProcessWindowNumber, startTime, finishTime);
                }
            }

        }

        /// <summary>
        /// 保存窗口统计CSV文件
        /// </summary>
        private void SaveWinStatisticInfoCSV(object data, string fileName, string type)
        {

            // Receives the list as object and recovers its element type with "as" according to
            // type. The caller must pass a WindowStatisticCountModel list with "count" and a
            // WindowStatisticTimeModel list with "time".
            if (!Directory.Exists(Path.GetDirectoryName(fileName)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            }

            using (StreamWriter outputFile = new StreamWriter(fileName, false, Encoding.GetEncoding("GB2312")))
            {
                if (type == "count")
                {
                    List<WindowStatisticCountModel> list = data as List<WindowStatisticCountModel>;
                    outputFile.WriteLine("窗口名称,总票数,总处理数,弃票数");
                    foreach (var result in list)
                    {
                        // Each row holds the window label, total tickets, processed tickets and
                        // abandoned tickets, in the header's order.
                        outputFile.WriteLine("{0},{1},{2},{3}", result.Data, result.Total, result.Processed, result.abandoned);
                    }
                }
                else if (type == "time")
                {
                    List<WindowStatisticTimeModel> list = data as List<WindowStatisticTimeModel>;
                    // All time columns are in seconds, as the header states. The values are
                    // written exactly as received from the client, without conversion.
                    outputFile.WriteLine("窗口名称,总处理时间(秒),总等待时间(秒),平均处理时间(秒),平均等待时间(秒)");
                    foreach (var result in list)
                    {
                        var totalProccessTime = result.TotalProcessTime;
                        var totalWaitTime = result.totalWaitTime;
                        var avgProccessTime = result.AvgProcessTime;
                        var avgWaitTime = result.AvgWaitTime;
                        outputFile.WriteLine("{0},{1},{2},{3},{4}", result.Data, totalProccessTime, totalWaitTime, avgProccessTime, avgWaitTime);
                    }
                }

            }

        }

        /// <summary>
        /// 保存业务统计CSV文件
        /// </summary>
        private void SaveServerStatisticInfoCSV(JArray ja, List<int> propertyNames, string fileName)
        {
            // Writes the yearly business statistics straight from the JSON array, using the sorted
            // year list as the column order.
            if (!Directory.Exists(Path.GetDirectoryName(fileName)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            }

            using (StreamWriter outputFile = new StreamWriter(fileName, false, Encoding.GetEncoding("GB2312")))
            {
                // Header is the business-name column followed by the years, for example
                // "业务名称,2018,2019".
                outputFile.WriteLine("业务名称," + string.Join(",", propertyNames.ToArray()));
                for (int i = 0; i < ja.Count; i++)
                {
                    // Each row starts with the "data" value. Then it looks up each year key in the
                    // row's object; a missing key yields null through ?. and leaves an empty cell.
                    // For {"data":"A","2019":3} with years [2018,2019], the row is "A,,3".
                    string str = ja[i]["data"]?.ToString()+",";
                    for (int j = 0; j < propertyNames.Count; j++)
                    {
                        // The comma goes only after the non-final columns, so rows have no
                        // trailing comma and line up with the header's column count.
                        if (j != propertyNames.Count - 1)
                        {
                            str = str + ja[i][propertyNames[j].ToString()]?.ToString() + ",";
                        }
                        else
                        {
                            str = str + ja[i][propertyNames[j].ToString()]?.ToString();
                        }

                    }
                    outputFile.WriteLine(str);
                }
            }
        }

        /// <summary>
        /// 保存业务统计CSV文件 月日周时
        /// </summary>
        private void SaveServerStatisticAnotherInfoCSV(object data, string type, string fileName)
        {

            // Writes month, day-period, weekday or time-slot business statistics. The type string
            // picks the header and the cast, so it must agree with the list type the caller
            // deserialized.
            if (!Directory.Exists(Path.GetDirectoryName(fileName)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            }

            using (StreamWriter outputFile = new StreamWriter(fileName, false, Encoding.GetEncoding("GB2312")))
            {
                if (type == "month")
                {
                    // Twelve month columns follow the business name, written from the model's
                    // month properties in calendar order.
                    outputFile.WriteLine("业务名称,一月,二月,三月,四月,五月,六月,七月,八月,九月,十月,十一月,十二月");
                    List<ServerStatisticMonthModel> list = data as List<ServerStatisticMonthModel>;
                    foreach (var result in list)
                    {
                        outputFile.WriteLine("{0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10},{11},{12}", result.Data, result.January, result.February, result.March, result.April, result.May, result.June, result.July, result.Aguest, result.September, result.October, result.November, result.December);
                    }
                }
                if (type == "day")
                {
                    // Each month is split into three ten-day periods, written from BeginOfMonth,
                    // MiddleOfMonth and EndOfMonth.
                    outputFile.WriteLine("业务名称,上旬,中旬,下旬");
                    List<ServerStatisticDayModel> list = data as List<ServerStatisticDayModel>;
                    foreach (var result in list)
                    {
                        outputFile.WriteLine("{0},{1},{2},{3}", result.Data, result.BeginOfMonth, result.MiddleOfMonth, result.EndOfMonth);
                    }
                }
                if (type == "weekday")
                {
                    // Columns run Monday to Sunday, matching the order of the weekday properties
                    // written below.
                    outputFile.WriteLine("业务名称,星期一,星期二,星期三,星期四,星期五,星期六,星期日");
                    List<ServerStatisticWeekdayModel> list = data as List<ServerStatisticWeekdayModel>;
                    foreach (var result in list)
                    {
                        outputFile.WriteLine("{0},{1},{2},{3},{4},{5},{6},{7}", result.Data, result.Monday, result.Tuesday, result.Wendesday, result.Thursday, result.Friday, result.Saturday, result.Sunday);
                    }
                }
                if (type == "time")
                {
                    // Five two-hour slots from 08:00 to 18:00 plus one column for all other times,
                    // taken from Time8_10 through Time16_18 and Other.
                    outputFile.WriteLine("业务名称,08:00-10:00,10:00-12:00,12:00-14:00,14:00-16:00,16:00-18:00,其他时间");
                    List<ServerStatisticTimeModel> list = data as List<ServerStatisticTimeModel>;
                    foreach (var result in list)
                    {
                        outputFile.WriteLine("{0},{1},{2},{3},{4},{5},{6}", result.Data, result.Time8_10, result.Time10_12, result.Time12_14, result.Time14_16, result.Time16_18, result.Other);
                    }
                }
            }
        }

        /// <summary>
        /// 客流统计csv文件导出
        /// </summary>
        private void SaveCustomerStatisticInfoCSV(List<CustomerStatisticModel> models, string fileName, string type)
        {

            // Writes passenger-flow statistics as two columns, label and head count. An
            // unrecognised type writes no lines, so the file is left empty.
            if (!Directory.Exists(Path.GetDirectoryName(fileName)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            }

            using (StreamWriter outputFile = new StreamWriter(fileName, false, Encoding.GetEncoding("GB2312")))
            {
                // Every branch writes the same Data,Count rows; only the first header cell
                // changes: year, month, date range, weekday or time slot.
                if (type == "year")
                {
                    outputFile.WriteLine("年份,人数");
                    foreach (var result in models)
                    {
                        outputFile.WriteLine("{0},{1}", result.Data, result.Count);
                    }
                }
                else if (type == "month")
                {
                    outputFile.WriteLine("月份,人数");
                    foreach (var result in models)
                    {
                        outputFile.WriteLine("{0},{1}", result.Data, result.Count);
                    }
                }
                else if (type == "day")
                {
                    outputFile.WriteLine("日期区间,人数");
                    foreach (var result in models)
                    {
                        outputFile.WriteLine("{0},{1}", result.Data, result.Count);
                    }
                }
                else if (type == "weekday")
                {
                    outputFile.WriteLine("星期,人数");
                    foreach (var result in models)
                    {
                        outputFile.WriteLine("{0},{1}", result.Data, result.Count);
                    }
                }
                else if (type == "time")
                {
                    outputFile.WriteLine("时段区间,人数");
                    foreach (var result in models)
                    {
                        outputFile.WriteLine("{0},{1}", result.Data, result.Count);
                    }
                }

            }

        }

        #endregion
    }
}
