/*
 * Serves evaluation statistics over HTTP under the responder key "evaluateStatistic". Process
 * reads the "action" parameter and routes it to one of seven handlers, and each handler answers
 * with a ResponseModel written through ResponseWrite. Every handler follows the same path: read
 * optional filters from the request, call a new EvaluateStatisticService, then either set First to
 * true with the list in Second and the count in Third, or log the exception and set First to false
 * with its message in Fourth. The two FindSearch handlers load filter options, the list handlers
 * add paging with a fixed ticket-time ascending order, and the chart handlers take the same
 * filters without paging. Handlers share no state and work only from the current request.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Newtonsoft.Json;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Service;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    /// <summary>
    /// 评价统计
    /// </summary>
    public class EvaluateStatisticResponder : BaseResponder, IResponder
    {
        public string ID
        {
            get { return "evaluateStatistic"; }
        }

        /// <summary>
        /// Dispatch matches the raw action value exactly and by case, so "FindStaff" or a value
        /// with surrounding spaces falls through to the default branch.
        /// </summary>
        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;

            // request.Params merges query string, form, cookies and server variables, so the
            // action may arrive through any of them; a missing action gives null, which matches no
            // case.
            string action = request.Params.Get("action");
            switch (action)
            {
                case "findSearchBusinessType":
                    FindSearchBusinessType(request, response);
                    break;
                case "findSearchStaff":
                    FindSearchStaff(request, response);
                    break;
                case "findStaff":
                    FindStaff(request, response);
                    break;
                case "findStaffChart":
                    FindStaffChart(request, response);
                    break;
                case "detailSearch":
                    DetailSearch(request, response);
                    break;
                case "businessStatistic":
                    BusinessStatistic(request, response);
                    break;
                case "findBusinessChart":
                    FindBusinessChart(request, response);
                    break;
                // Unknown or missing actions get a plain text message written directly rather than
                // through ResponseWrite, so this reply lacks the ResponseModel shape that every
                // other branch produces.
                default:
                    response.Write("请求action有误！");
                    break;
            }
        }

        /// <summary>
        /// 返回流程统计对应的查询条件
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void FindSearchBusinessType(HttpRequest request, HttpResponse response)
        {
            // Loads the choices for the business type filter; searchCondition is passed to the
            // service as an empty list, so no request value narrows the result.
            ResponseModel resultModel = new ResponseModel();

            string data = string.Empty;
            data = request.Params.Get("data");

            //查询json对象
            List<string> searchCondition = new List<string>(); 
    
            try
            {
                // total is not handed to the service here, so Third is always 0 for this action
                // and the number of options is only the length of the list in Second.
                int total = 0;
                EvaluateStatisticService service = new EvaluateStatisticService();
                List<BusinessTypeModel> list = service.FindSearchBusinessType(searchCondition);
                resultModel.First = true;
                resultModel.Second = list;
                resultModel.Third = total;
            }
            catch (Exception ex)
            {
                // The exception is logged before only its message is copied into Fourth, so the
                // full stack trace stays in the log while the client sees the message text.
                nlog.Error(ex);
                resultModel.First = false;
                resultModel.Fourth = ex.Message;
            }

            // Runs after both the success and the failure path, so exactly one ResponseModel is
            // written whether the service call returned or threw.
            ResponseWrite(resultModel, false);
        }

        /// <summary>
        /// 返回人员统计对应的查询条件
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void FindSearchStaff(HttpRequest request, HttpResponse response)
        {
            ResponseModel resultModel = new ResponseModel();

            string data = string.Empty;
            data = request.Params.Get("data");

            //查询json对象
            List<string> searchCondition = new List<string>(); 
    
            try
            {
                int total = 0;
                EvaluateStatisticService service = new EvaluateStatisticService();
                // Same flow as the business type options but returns StaffModel entries; Third is
                // likewise always 0.
                List<StaffModel> list = service.FindSearchStaff(searchCondition);
                resultModel.First = true;
                resultModel.Second = list;
                resultModel.Third = total;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                resultModel.First = false;
                resultModel.Fourth = ex.Message;
            }

            ResponseWrite(resultModel, false);
        }

        /// <summary>
        /// 人员统计列表
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void FindStaff(HttpRequest request, HttpResponse response)
        {
            // The defaults make every filter optional: empty strings for business type, staff and
            // window, and MinValue to MaxValue for the dates, so a request with no filter
            // parameters covers the whole range.
            ResponseModel resultModel = new ResponseModel();
            string pageStr = string.Empty;
            string businessType = string.Empty;
            string staff = string.Empty;
            string window = String.Empty;
            DateTime startDate = DateTime.MinValue;
            DateTime endDate = DateTime.MaxValue;

            string data = string.Empty;
            data = request.Params.Get("data");

            //查询json对象
            List<string> searchCondition = new List<string>(); 
            
            //流程类型
            if (!String.IsNullOrEmpty(request.Params.Get("businessType")))
            {
                // The IsNullOrEmpty guard keeps the empty-string default when the parameter is
                // absent, so the service always receives a non-null string.
                businessType = request.Params.Get("businessType");
            }
            //人员
            if (!String.IsNullOrEmpty(request.Params.Get("staff")))
            {
                staff = request.Params.Get("staff");
            }
            //服务窗口
            if (!String.IsNullOrEmpty(request.Params.Get("window")))
            {
                window = request.Params.Get("window");
            }            
            //办理时间开始
            if (!String.IsNullOrEmpty(request.Params.Get("startDate")))
            {
                // DateTime.Parse uses the server's current culture and runs before the try block,
                // so a malformed date throws out of this method instead of becoming a failure
                // ResponseModel.
                startDate = DateTime.Parse(request.Params.Get("startDate"));
            }
            //办理时间结束
            if (!String.IsNullOrEmpty(request.Params.Get("endDate")))
            {
                // One day is added so that an end value given as a plain day, which parses to
                // 00:00, becomes 00:00 of the next day and the chosen end day is covered. The
                // shift applies only to a supplied value, so the MaxValue default is never moved,
                // which would throw.
                endDate = DateTime.Parse(request.Params.Get("endDate")).AddDays(1);
            }

            int page = 1;
            pageStr = request.Params.Get("page");
            if (!string.IsNullOrEmpty(pageStr))
                page = Convert.ToInt32(pageStr);

            // start and limit are passed to the service unchanged; for example start=20 and
            // limit=10 reach it as 20 and 10, and without them the call asks from offset 0 with a
            // limit of 1. Convert.ToInt32 also runs outside the try, so a non-numeric value throws
            // FormatException to the caller.
            int start = 0;
            pageStr = request.Params.Get("start");
            if (!string.IsNullOrEmpty(pageStr))
                start = Convert.ToInt32(pageStr);

            int limit = 1;
            pageStr = request.Params.Get("limit");
            if (!string.IsNullOrEmpty(pageStr))
                limit = Convert.ToInt32(pageStr);

            string orderIndex = string.Empty;
            string orderDirection = string.Empty;
            // Sort column and direction are fixed in code and cannot be set by the request, so
            // every page is ordered by a.ticketTime ascending; the column is handed to the service
            // as a string.
            orderIndex = "a.ticketTime";
            orderDirection = "asc";

            try
            {
                int total = 0;
                EvaluateStatisticService service = new EvaluateStatisticService();
                // total is whatever the service writes to its out parameter, and it goes into
                // Third beside the rows in Second.
                List<StaffStatisticModel> list = service.FindStaff(searchCondition, startDate, endDate, businessType, staff, window,
                                                                 start, limit, orderIndex, orderDirection, out total);
                resultModel.First = true;
                resultModel.Second = list;
                resultModel.Third = total;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                resultModel.First = false;
                resultModel.Fourth = ex.Message;
            }

            ResponseWrite(resultModel, false);
        }

        /// <summary>
        /// 人员统计图表数据
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void FindStaffChart(HttpRequest request, HttpResponse response)
        {
            // Reads the same filters as FindStaff but passes no start, limit or ordering to the
            // service.
            ResponseModel resultModel = new ResponseModel();

            string businessType = string.Empty;
            string staff = string.Empty;
            string window = String.Empty;
            DateTime startDate = DateTime.MinValue;
            DateTime endDate = DateTime.MaxValue;

            string data = string.Empty;
            data = request.Params.Get("data");

            //查询json对象
            List<string> searchCondition = new List<string>(); 
            
            //流程类型
            if (!String.IsNullOrEmpty(request.Params.Get("businessType")))
            {
                businessType = request.Params.Get("businessType");
            }
            //人员
            if (!String.IsNullOrEmpty(request.Params.Get("staff")))
            {
                staff = request.Params.Get("staff");
            }
            //服务窗口
            if (!String.IsNullOrEmpty(request.Params.Get("window")))
            {
                window = request.Params.Get("window");
            }            
            //办理时间开始
            if (!String.IsNullOrEmpty(request.Params.Get("startDate")))
            {
                startDate = DateTime.Parse(request.Params.Get("startDate"));
            }
            //办理时间结束
            if (!String.IsNullOrEmpty(request.Params.Get("endDate")))
            {
                // Same one-day shift as in FindStaff, applied only when an end date was supplied.
                endDate = DateTime.Parse(request.Params.Get("endDate")).AddDays(1);
            }

            try
            {
                int total = 0;
                EvaluateStatisticService service = new EvaluateStatisticService();
                // The out total is reported in Third as in the list handlers.
                List<StaffStatisticModel> list = service.FindStaffChart(searchCondition, startDate, endDate, businessType, staff, window, out total);
                resultModel.First = true;
                resultModel.Second = list;
                resultModel.Third = total;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                resultModel.First = false;
                resultModel.Fourth = ex.Message;
            }

            ResponseWrite(resultModel, false);
        }





        /// <summary>
        /// 详细统计列表
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void DetailSearch(HttpRequest request, HttpResponse response)
        {
            // Request parsing here repeats FindStaff line for line; only the service method and
            // row type differ, so a change to filter or paging parsing has to be repeated in each
            // copy.
            ResponseModel resultModel = new ResponseModel();
            string pageStr = string.Empty;
            string businessType = string.Empty;
            string staff = string.Empty;
            string window = String.Empty;
            DateTime startDate = DateTime.MinValue;
            DateTime endDate = DateTime.MaxValue;

            string data = string.Empty;
            data = request.Params.Get("data");

            //查询json对象
            List<string> searchCondition = new List<string>(); 
            
            //流程类型
            if (!String.IsNullOrEmpty(request.Params.Get("businessType")))
            {
                businessType = request.Params.Get("businessType");
            }
            //人员
            if (!String.IsNullOrEmpty(request.Params.Get("staff")))
            {
                staff = request.Params.Get("staff");
            }
            //服务窗口
            if (!String.IsNullOrEmpty(request.Params.Get("window")))
            {
                window = request.Params.Get("window");
            }            
            //办理时间开始
            if (!String.IsNullOrEmpty(request.Params.Get("startDate")))
            {
                startDate = DateTime.Parse(request.Params.Get("startDate"));
            }
            //办理时间结束
            if (!String.IsNullOrEmpty(request.Params.Get("endDate")))
            {
                // A date-only end value becomes midnight of the following day so the end day
                // itself is covered.
                endDate = DateTime.Parse(request.Params.Get("endDate")).AddDays(1);
            }

            int page = 1;
            pageStr = request.Params.Get("page");
            if (!string.IsNullOrEmpty(pageStr))
                page = Convert.ToInt32(pageStr);

            int start = 0;
            pageStr = request.Params.Get("start");
            if (!string.IsNullOrEmpty(pageStr))
                start = Convert.ToInt32(pageStr);

            int limit = 1;
            pageStr = request.Params.Get("limit");
            if (!string.IsNullOrEmpty(pageStr))
                limit = Convert.ToInt32(pageStr);

            string orderIndex = string.Empty;
            string orderDirection = string.Empty;
            orderIndex = "a.ticketTime";
            orderDirection = "asc";

            try
            {
                int total = 0;
                EvaluateStatisticService service = new EvaluateStatisticService();
                // Rows come back as DetailSearchModel with the fixed ticket-time ascending order.
                List<DetailSearchModel> list = service.DetailSearch(searchCondition, startDate, endDate, businessType, staff, window,
                                                                 start, limit, orderIndex, orderDirection, out total);
                resultModel.First = true;
                resultModel.Second = list;
                resultModel.Third = total;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                resultModel.First = false;
                resultModel.Fourth = ex.Message;
            }

            ResponseWrite(resultModel, false);
        }

        /// <summary>
        /// 流程统计列表
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void BusinessStatistic(HttpRequest request, HttpResponse response)
        {
            // Parses the same filters, paging and fixed order as FindStaff and DetailSearch before
            // calling the service.
            ResponseModel resultModel = new ResponseModel();
            string pageStr = string.Empty;
            string businessType = string.Empty;
            string staff = string.Empty;
            string window = String.Empty;
            DateTime startDate = DateTime.MinValue;
            DateTime endDate = DateTime.MaxValue;

            string data = string.Empty;
            data = request.Params.Get("data");

            //查询json对象
            List<string> searchCondition = new List<string>(); 
            
            //流程类型
            if (!String.IsNullOrEmpty(request.Params.Get("businessType")))
            {
                businessType = request.Params.Get("businessType");
            }
            //人员
            if (!String.IsNullOrEmpty(request.Params.Get("staff")))
            {
                staff = request.Params.Get("staff");
            }
            //服务窗口
            if (!String.IsNullOrEmpty(request.Params.Get("window")))
            {
                window = request.Params.Get("window");
            }            
            //办理时间开始
            if (!String.IsNullOrEmpty(request.Params.Get("startDate")))
            {
                startDate = DateTime.Parse(request.Params.Get("startDate"));
            }
            //办理时间结束
            if (!String.IsNullOrEmpty(request.Params.Get("endDate")))
            {
                // Same end-of-day shift; the MaxValue default is left unshifted.
                endDate = DateTime.Parse(request.Params.Get("endDate")).AddDays(1);
            }

            int page = 1;
            pageStr = request.Params.Get("page");
            if (!string.IsNullOrEmpty(pageStr))
                page = Convert.ToInt32(pageStr);

            int start = 0;
            pageStr = request.Params.Get("start");
            if (!string.IsNullOrEmpty(pageStr))
                start = Convert.ToInt32(pageStr);

            int limit = 1;
            pageStr = request.Params.Get("limit");
            if (!string.IsNullOrEmpty(pageStr))
                limit = Convert.ToInt32(pageStr);

            string orderIndex = string.Empty;
            string orderDirection = string.Empty;
            orderIndex = "a.ticketTime";
            orderDirection = "asc";

            try
            {
                int total = 0;
                EvaluateStatisticService service = new EvaluateStatisticService();
                // Returns BusinessStatisticModel rows for the requested page, with total from the
                // out parameter.
                List<BusinessStatisticModel> list = service.BusinessStatistic(searchCondition, startDate, endDate, businessType, staff, window,
                                                                 start, limit, orderIndex, orderDirection, out total);
                resultModel.First = true;
                resultModel.Second = list;
                resultModel.Third = total;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                resultModel.First = false;
                resultModel.Fourth = ex.Message;
            }

            ResponseWrite(resultModel, false);
        }

        /// <summary>
        /// 流程统计图表数据
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void FindBusinessChart(HttpRequest request, HttpResponse response)
        {
            // Chart counterpart of BusinessStatistic: same filters, no paging or ordering, and the
            // same BusinessStatisticModel row type.
            ResponseModel resultModel = new ResponseModel();

            string businessType = string.Empty;
            string staff = string.Empty;
            string window = String.Empty;
            DateTime startDate = DateTime.MinValue;
            DateTime endDate = DateTime.MaxValue;

            string data = string.Empty;
            data = request.Params.Get("data");

            //查询json对象
            List<string> searchCondition = new List<string>(); 
            
            //流程类型
            if (!String.IsNullOrEmpty(request.Params.Get("businessType")))
            {
                businessType = request.Params.Get("businessType");
            }
            //人员
            if (!String.IsNullOrEmpty(request.Params.Get("staff")))
            {
                staff = request.Params.Get("staff");
            }
            //服务窗口
            if (!String.IsNullOrEmpty(request.Params.Get("window")))
            {
                window = request.Params.Get("window");
            }            
            //办理时间开始
            if (!String.IsNullOrEmpty(request.Params.Get("startDate")))
            {
                startDate = DateTime.Parse(request.Params.Get("startDate"));
            }
            //办理时间结束
            if (!String.IsNullOrEmpty(request.Params.Get("endDate")))
            {
                // The one-day shift makes the supplied end day count as a whole day.
                endDate = DateTime.Parse(request.Params.Get("endDate")).AddDays(1);
            }

            try
            {
                int total = 0;
                EvaluateStatisticService service = new EvaluateStatisticService();
                // The list goes into Second and the out total into Third, as in the other
                // handlers.
                List<BusinessStatisticModel> list = service.FindBusinessChart(searchCondition, startDate, endDate, businessType, staff, window, out total);
                resultModel.First = true;
                resultModel.Second = list;
                resultModel.Third = total;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                resultModel.First = false;
                resultModel.Fourth = ex.Message;
            }

            ResponseWrite(resultModel, false);
        }
    }
}
