/*
 * Handles the datasource requests: listing, paging, creating, updating and deleting stores through
 * DatasourceService, after a CommonPermission check on every action. Each handler builds a
 * ResponseModel and writes it with ResponseWrite. Success goes in First, data in Second, the total
 * count in Third for paging, and an exception message in Fourth. Add, Modify and Delete each write
 * a categoryLog action entry for the session user when the service reports success. The paging
 * handler turns optional name and type filters into a parameterized where clause that it passes to
 * FindPage.
 */
using System;
using System.Data.OleDb;
using System.Text;
using System.Web;
using System.Web.Caching;
using RendaDex.Media.Model;
using RendaDex.Media.Model.File;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Serialization;
using RendaDex.Media.Service;
using System.Data;
using RendaDex.Media.Web.BehindCode.Utility;
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.DBUtility;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    /// <summary>
    /// 数据源处理类
    /// </summary>
    public class DatasourceResponder : BaseResponder, IResponder
    {
        #region IResponder 成员

        /// <summary>
        /// 响应器ID
        /// </summary>
        public string ID
        {
            get { return "datasource"; }
        }


        public void Process()
        {
            // Both come from the current HttpContext, so this must run inside a request.
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            string action = request.Params.Get("action");
            // A null action stays null and matches no case. Other values are trimmed and
            // lowercased, so " List " selects list. An unknown action writes nothing here.
            action = action == null ? action : action.Trim().ToLower();
            switch (action)
            {
                case "create":
                    {
                        // Every action passes through CheckPermission with CommonPermission first.
                        // When it returns false the handler is skipped and this method writes
                        // nothing.
                        if (CheckPermission(CommonPermission))
                            Add(request, response);
                        break;
                    }
                case "delete":
                    {
                        if (CheckPermission(CommonPermission))
                            Delete(request, response);
                        break;
                    }
                case "update":
                    {
                        if (CheckPermission(CommonPermission))
                            Modify(request, response);
                        break;
                    }
                case "getpage":
                    {
                        if (CheckPermission(CommonPermission))
                            GetPage(request, response);
                        break;
                    }
                case "list":
                    {
                        if (CheckPermission(CommonPermission))
                            List(request, response);
                        break;
                    }
            }
        }

        #endregion


        /// <summary>
        /// Returns every datasource from the service as the list in Second. Errors are logged with
        /// NLog and reported in Fourth.
        /// </summary>
        void List(HttpRequest request, HttpResponse response)
        {
            ResponseModel responseObj = new ResponseModel();
            try
            {
                // The service is fetched from ServiceManager by type and cast with as, so each
                // handler looks it up anew on every request.
                DatasourceService service = ServiceManager.GetByType(typeof(DatasourceService)) as DatasourceService;
                IList<DatasourceModel> resultDatasource = service.List();
                
                responseObj.First = true;
                responseObj.Second = resultDatasource;
            }
            catch (Exception exc)
            {
                nlog.Error(exc);
                responseObj.First = false;
                responseObj.Fourth = exc.Message;
            }
            ResponseWrite(responseObj);
        }

        /// <summary>
        /// Reads paging, sorting and filter parameters and returns one page of datasources with the
        /// overall count.
        /// </summary>
        void GetPage(HttpRequest request, HttpResponse response)
        {
            string tempValue = string.Empty;

            //循环显示行数，默认为1
            int page = 1;
            // These conversions sit outside the try below. A non-numeric page, start or limit
            // throws FormatException out of this handler instead of becoming an error response.
            tempValue = request.Params.Get("page");
            // Negative numbers pass through unchanged. Only non-numeric text or values beyond the
            // Int32 range throw.
            if (!string.IsNullOrEmpty(tempValue))
                page = Convert.ToInt32(tempValue);

            //开始显示的行号，默认为0
            int start = 0;
            tempValue = request.Params.Get("start");
            if (!string.IsNullOrEmpty(tempValue))
                start = Convert.ToInt32(tempValue);

            //每页显示的记录数，默认为1
            int limit = 1;
            tempValue = request.Params.Get("limit");
            if (!string.IsNullOrEmpty(tempValue))
                limit = Convert.ToInt32(tempValue);

            //排序字段，默认为空
            string sortField = string.Empty;

            //排序类型，默认为空
            string order = string.Empty;
            // FindSorter fills sortField and order from the sort parameter, and both are passed
            // unchanged to FindPage.
            FindSorter(request.Params.Get("sort"), out sortField, out order);
            // Each appended condition ends with "and ", and the trailing one is cut below.
            StringBuilder sbSqlWhere = new StringBuilder();

            //节目名称
            string name = request.Params.Get("name");
            // The name is matched as a substring: name abc becomes the pattern %abc% inside the
            // query, bound through @name rather than pasted into the text.
            if (!String.IsNullOrEmpty(name))
                sbSqlWhere.Append("name like concat('%',@name,'%') and ");

            //节目类型,enum
            string eTpye = request.Params.Get("type");
            // The type filter is an exact match bound through @type.
            if (!String.IsNullOrEmpty(eTpye))
                sbSqlWhere.Append("type= @type and ");

            // Drops the last four characters, "and ". Example: "type= @type and " becomes "type=
            // @type ". With no filter the builder stays empty and the where text is empty.
            if (sbSqlWhere.Length > 4)
                sbSqlWhere.Remove(sbSqlWhere.Length - 4, 4);

            // Both @name and @type are always supplied, even when their condition was not
            // appended. @start and @limit are supplied alongside the start and limit arguments.
            DbParameter[] dbParams =
            {
               DbHelper.MakeInParameter("@name", System.Data.DbType.String,50,name),
               DbHelper.MakeInParameter("@type", System.Data.DbType.String,50,eTpye),
               DbHelper.MakeInParameter("@start", System.Data.DbType.Int32,20,start),
               DbHelper.MakeInParameter("@limit", System.Data.DbType.Int32,20,limit)
            };

            ResponseModel responseObj = new ResponseModel();
            try
            {
                int totalOutput = 0;
                DatasourceService service = ServiceManager.GetByType(typeof(DatasourceService)) as DatasourceService;
                // Third carries the total count from the out parameter, separate from the page
                // rows in Second.
                IList<DatasourceModel> resultList = service.FindPage(start, limit, sortField, order, sbSqlWhere.ToString(), dbParams, out totalOutput);
                responseObj.First = true;
                responseObj.Second = resultList;
                responseObj.Third = totalOutput;
            }
            catch (Exception exc)
            {
                // A service failure is logged with NLog and its message is returned in Fourth,
                // leaving Second and Third unset.
                nlog.Error(exc);
                responseObj.First = false;
                responseObj.Fourth = exc.Message;
            }
            ResponseWrite(responseObj);
        }

        /// <summary>
        /// Creates a datasource from the JSON in baseInformation and, on success, echoes the model
        /// back in Second.
        /// </summary>
        void Add(HttpRequest request, HttpResponse response)
        {
            string data = request.Params.Get("baseInformation");
            ResponseModel responseObj = new ResponseModel();
            try
            {
                // Malformed JSON throws here, inside the try, so it is logged and reported as a
                // failure.
                DatasourceModel datasource = JsonHelper.DeserializeObject<DatasourceModel>(data);
                DatasourceService service = ServiceManager.GetByType(typeof(DatasourceService)) as DatasourceService;
                // A non-empty string from Add counts as success. A null or empty result sets First
                // to false and writes no log entry.
                string result = service.Add(datasource);
                if (!string.IsNullOrEmpty(result))
                {
                    // A null model skips both the success flags and the log, so First is left as
                    // the ResponseModel had it.
                    if (datasource != null)
                    {
                        responseObj.First = true;
                        responseObj.Second = datasource;
                        // The session user is read only after a successful add, and its account
                        // and name go into the audit entry with the client IP.
                        UserModel user = HttpContext.Current.Session["USER"] as UserModel;
                        // The log entry uses type categoryLog, the translated New Store label and
                        // the store name.
                        service.AddActionLog(new ActionLogModel
                        {
                            Actions = @Translate("New Store") + ": " + datasource.Name,
                            Ip = ClientTool.GetIpAddress(),
                            Time = DateTime.Now,
                            Type = "categoryLog",
                            Account = user.Account,
                            UserName = user.Name
                        });
                    }
                }
                else responseObj.First = false;
            }
            catch (Exception exc)
            {
                // Failures in Add and in the audit write both land here, with First false.
                nlog.Error(exc);
                responseObj.First = false;
                responseObj.Fourth = exc.Message;
            }
            ResponseWrite(responseObj);
        }

        /// <summary>
        /// Deletes the datasources whose ids arrive as a JSON string array in data, and logs their
        /// names when the delete succeeds.
        /// </summary>
        void Delete(HttpRequest request, HttpResponse response)
        {
            string data = request.Params.Get("data");
            ResponseModel responseObj = new ResponseModel();
            try
            {
                // Malformed JSON throws inside the try and is reported as a failure.
                List<String> listGuids = JsonHelper.DeserializeObject<List<string>>(data);
                DatasourceService service = ServiceManager.GetByType(typeof(DatasourceService)) as DatasourceService;


                StringBuilder sbName = new StringBuilder();
                // Names are looked up before the delete so the log can list them. Example: ids [a,
                // b] with names X and Y give "X,Y" once the trailing comma is cut.
                foreach (string id in listGuids)
                {
                    // If a lookup throws, the delete is never reached and the failure is reported
                    // with its message.
                    sbName.AppendFormat("{0},", service.FindById(id).Name);
                }
                // With an empty id list the builder is empty and this Remove throws. The catch
                // reports it as a failure and Delete is never called.
                sbName.Remove(sbName.Length - 1, 1);

                //查找与表有关的数据
                bool reuslt = service.Delete(listGuids, "program");
                responseObj.First = reuslt;
                // The session user is read before the success check, although only the log entry
                // uses it.
                UserModel user = HttpContext.Current.Session["USER"] as UserModel;
                // First is already set, so if AddActionLog throws, the catch overwrites it with
                // false even though Delete returned true.
                if (reuslt)
                {
                    service.AddActionLog(new ActionLogModel
                    {
                        Actions = Translate("Delete Store") + ": " + sbName,
                        Ip = ClientTool.GetIpAddress(),
                        Time = DateTime.Now,
                        Type = "categoryLog",
                        Account = user.Account,
                        UserName = user.Name                       
                    });
                }
            }
            catch (Exception exc)
            {
                nlog.Error(exc);
                responseObj.First = false;
                responseObj.Fourth = exc.Message;
            }
            ResponseWrite(responseObj);
        }

        /// <summary>
        /// Updates a datasource from the JSON in baseInformation, returns the service's boolean in
        /// First and logs the store name on success.
        /// </summary>
        void Modify(HttpRequest request, HttpResponse response)
        {
            string data = request.Params.Get("baseInformation");
            ResponseModel responseObj = new ResponseModel();
            try
            {
                DatasourceModel datasource = JsonHelper.DeserializeObject<DatasourceModel>(data);
                DatasourceService service = ServiceManager.GetByType(typeof(DatasourceService)) as DatasourceService;
                // The user is read before Modify runs. Its account and name are needed only for
                // the log entry.
                UserModel user = HttpContext.Current.Session["USER"] as UserModel;
                bool result = service.Modify(datasource);
                responseObj.First = result;
                // First is set before logging, so if AddActionLog throws, the catch overwrites it
                // with false even though Modify already returned true.
                if (result)
                {
                    // The log records the store name as sent by the client, not as read back from
                    // storage.
                    service.AddActionLog(new ActionLogModel
                    {
                        Actions = Translate("Modify Store") + ": " + datasource.Name,
                        Ip = ClientTool.GetIpAddress(),
                        Time = DateTime.Now,
                        Type = "categoryLog",
                        Account = user.Account,
                        UserName = user.Name
                    });
                }
            }
            catch (Exception exc)
            {
                // Deserialization, Modify and logging errors all end here, where they are logged
                // and reported with First false.
                nlog.Error(exc);
                responseObj.First = false;
                responseObj.Fourth = exc.Message;
            }
            ResponseWrite(responseObj);
        }

    }
}
