/*
 * Serves datasource records. Process normalizes the action, refuses create, delete and update when
 * no session user is found, and calls one handler. Each handler gets DatasourceService through
 * ServiceManager and answers with a ResponseModel: First is the success flag, Second the data,
 * Third a total for paging and Fourth an exception message, which is also sent to nlog. Successful
 * create, delete and update calls add a categoryLog action entry naming the affected datasources,
 * while list and getpage run without the session check.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using RendaDex.Media.Service;
using System.Drawing.Imaging;
using NLog;
using RendaDex.Media.Model.Web;
using System.Collections;
using RendaDex.Media.Model.Constant;
using System.Drawing.Drawing2D;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.File;
using RendaDex.Media.Web.BehindCode.Utility;
using RendaDex.Media.Serialization;
using RendaDex.Media.Web.BehindCode.Caches;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    public class DatasourceResponder : BaseResponder, IResponder
    {
        public string ID
        {
            get
            {
                return "datasource";
            }
        }

        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;

            string action = request.Params.Get("action");
            if (action != null)
            {
                // A missing action stays null, so it matches no case and nothing is written;
                // otherwise whitespace and letter case are ignored.
                action = action.Trim().ToLower();
            }
            // Session can itself be null, so it is tested before USER is read.
            UserModel currentUser = HttpContext.Current.Session == null ? null : HttpContext.Current.Session["USER"] as UserModel;
            // Only the mutating actions need a user. For them, a missing user gets First = false
            // with no message in Fourth.
            if (currentUser == null && (action == "create" || action == "delete" || action == "update"))
            {
                ResponseModel deniedModel = new ResponseModel();
                deniedModel.First = false;
                ResponseWrite(deniedModel);
                return;
            }
            switch (action)
            {
                case "create":
                    Add(request, response);
                    break;
                case "delete":
                    Delete(request, response);
                    break;
                case "update":
                    Modify(request, response);
                    break;
                case "getpage":
                    GetPage(request, response);
                    break;
                case "list":
                    List(request, response);
                    break;

            }

        }

        /// <summary>
        /// Returns every datasource from the service in Second.
        /// </summary>
        private void List(HttpRequest request, HttpResponse response)
        {
            ResponseModel responseMode = new ResponseModel();
            try
            {
                var service = ServiceManager.GetByType(typeof(DatasourceService)) as DatasourceService;
                IList<DatasourceModel> programs = service.List();

                responseMode.First = true;
                responseMode.Second = programs;

            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                responseMode.First = false;
                responseMode.Fourth = ex.Message;
            }
            ResponseWrite(responseMode);
        }

        /// <summary>
        /// Builds a paged, sorted and filtered query from the request. page, start and limit
        /// default to 1, 0 and 1 when absent. A non-numeric value makes Convert.ToInt32 throw
        /// before the try block, so no ResponseModel is written.
        /// </summary>
        private void GetPage(HttpRequest request, HttpResponse response)
        {

            string paramStr = string.Empty;
            //Page 当前页
            int page = 1;
            paramStr = request.Params.Get("page");
            if (!string.IsNullOrEmpty(paramStr))
                page = Convert.ToInt32(paramStr);
            //Start 起始索引
            int start = 0;

            paramStr = request.Params.Get("start");
            if (!string.IsNullOrEmpty(paramStr))
                start = Convert.ToInt32(paramStr);

            //Limit 每页最大数
            int limit = 1;

            paramStr = request.Params.Get("limit");
            if (!string.IsNullOrEmpty(paramStr))
                limit = Convert.ToInt32(paramStr);
            string sortField = string.Empty;
            string sortDirection = string.Empty;
            // FindSorter splits the sort parameter into a field and a direction, which are passed
            // to FindPage.
            FindSorter(request.Params.Get("sort"), out sortField, out sortDirection);


            //查询条件
            StringBuilder condition = new StringBuilder();

            paramStr = request.Params.Get("name");
            if (!string.IsNullOrEmpty(paramStr))
                condition.Append("name like concat('%',@name,'%') and ");
            // The name value is kept here because paramStr is reused for type next. After this
            // block paramStr holds the type value, which becomes @type below.
            string name = paramStr;
            paramStr = request.Params.Get("type");
            if (!string.IsNullOrEmpty(paramStr))
                condition.Append("type= @type and ");

            // Removes the trailing "and " (four characters). With only a name filter the text
            // becomes "name like concat('%',@name,'%') "; with no filters it stays empty.
            if (condition.Length > 4)
                condition.Remove(condition.Length - 4, 4);


            ResponseModel responseMode = new ResponseModel();
            try
            {
                int totalRecords = 0;
                var service = ServiceManager.GetByType(typeof(DatasourceService)) as DatasourceService;
                // All four parameters are always passed, even when a filter clause is absent, in
                // which case @name or @type is not referenced by the condition.
                System.Data.Common.DbParameter[] parameters =
                {
                    RendaDex.DBUtility.DbHelper.MakeInParameter("@name", System.Data.DbType.String, 50, name),
                    RendaDex.DBUtility.DbHelper.MakeInParameter("@type", System.Data.DbType.String, 50, paramStr),
                    RendaDex.DBUtility.DbHelper.MakeInParameter("@start", System.Data.DbType.Int32, 20, start),
                    RendaDex.DBUtility.DbHelper.MakeInParameter("@limit", System.Data.DbType.Int32, 20, limit)
                };
                // FindPage gets start and limit both directly and as parameters. It reports a
                // total through totalRecords, which is returned in Third.
                IList<DatasourceModel> datasources = service.FindPage(start,limit, sortField, sortDirection, condition.ToString(), parameters, out totalRecords);

                responseMode.First = true;
                responseMode.Second = datasources;
                responseMode.Third = totalRecords;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                responseMode.First = false;
                responseMode.Fourth = ex.Message;
            }
            ResponseWrite(responseMode);
        }

        /// <summary>
        /// Creates a datasource from the JSON in baseInformation. A non-empty id from Add counts as
        /// success and the deserialized model is echoed in Second; an empty id gives First = false.
        /// </summary>
        private void Add(HttpRequest request, HttpResponse response)
        {
            string data = request.Params.Get("baseInformation");
            ResponseModel responseMode = new ResponseModel();
            try
            {
                DatasourceModel datasource = JsonHelper.DeserializeObject<DatasourceModel>(data);
                var service = ServiceManager.GetByType(typeof(DatasourceService)) as DatasourceService;
                string id = service.Add(datasource);
                if (!string.IsNullOrEmpty(id))
                {
                    if (datasource!=null)
                    {
                        responseMode.First = true;
                        responseMode.Second = datasource;
                        // The log entry uses the session user, whose presence Process has already
                        // required for this action.
                        UserModel user = HttpContext.Current.Session["USER"] as UserModel;
                        service.AddActionLog(new ActionLogModel { Actions = Translate("New Store") + ": " + datasource.Name, Ip = ClientTool.GetIpAddress(), Time = DateTime.Now, Type = "categoryLog", Account = user.Account, UserName = user.Name });
                    }
                }
                else responseMode.First = false;

            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                responseMode.First = false;
                responseMode.Fourth = ex.Message;
            }
            ResponseWrite(responseMode);
        }

        /// <summary>
        /// Deletes the datasources listed as a JSON id array in data. Names are looked up one by
        /// one before deleting so the log can list them. An empty array leaves the builder empty,
        /// so Remove gets -1 and throws into the catch block before Delete runs.
        /// </summary>
        private void Delete(HttpRequest request, HttpResponse response)
        {
            string data = request.Params.Get("data");
            ResponseModel responseMode = new ResponseModel();
            try
            {
                List<string> datasourceIds = JsonHelper.DeserializeObject<List<string>>(data);
                var service = ServiceManager.GetByType(typeof(DatasourceService)) as DatasourceService;
                StringBuilder datasourceNames = new StringBuilder();
                foreach (var programId in datasourceIds)
                {
                    datasourceNames.AppendFormat("{0},", service.FindById(programId).Name); 
                }
                datasourceNames.Remove(datasourceNames.Length - 1, 1);

                bool result = service.Delete(datasourceIds, "program");
                responseMode.First = result;
                UserModel user = HttpContext.Current.Session["USER"] as UserModel;
                if (result)
                {

                     // datasourceNames is a StringBuilder, so the concatenation uses its text,
                     // giving the translated label followed by ": A,B".
                     service.AddActionLog(new ActionLogModel { Actions = Translate("Delete Store") + ": " + datasourceNames, Ip = ClientTool.GetIpAddress(), Time = DateTime.Now, Type = "categoryLog", Account = user.Account, UserName = user.Name });
                }
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                responseMode.First = false;
                responseMode.Fourth = ex.Message;
            }
            ResponseWrite(responseMode);
        }

        /// <summary>
        /// Updates a datasource from the JSON in baseInformation. First is the service result, and
        /// a log entry is added only when it is true.
        /// </summary>
        private void Modify(HttpRequest request, HttpResponse response)
        {
            string data = request.Params.Get("baseInformation");
            ResponseModel responseMode = new ResponseModel();
            try
            {
                DatasourceModel datasource = JsonHelper.DeserializeObject<DatasourceModel>(data);

                var service = ServiceManager.GetByType(typeof(DatasourceService)) as DatasourceService;
                UserModel user = HttpContext.Current.Session["USER"] as UserModel;

                bool result = service.Modify(datasource);
                responseMode.First = result;
                if (result)
                {
                    service.AddActionLog(new ActionLogModel { Actions = Translate("Modify Store") + ": " + datasource.Name, Ip = ClientTool.GetIpAddress(), Time = DateTime.Now, Type = "categoryLog", Account = user.Account, UserName = user.Name });
                }
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                responseMode.First = false;
                responseMode.Fourth = ex.Message;
            }
            ResponseWrite(responseMode);
        }
    }
}
