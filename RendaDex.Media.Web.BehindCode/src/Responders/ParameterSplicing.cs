/*
 * Copies every request parameter into a two-column DataTable (param, value) and returns that table
 * serialized as JSON. Both methods do the same work and keep no state between calls.
 */
using RendaDex.Media.Serialization;
using System;
using System.Web;
using System.Data;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.ServiceModel;
using System.ServiceModel.Channels;
using WIT120.HWG.Server.CallInterface;
using WIT120.HWG.Server.BLL;
using WIT120.HWG.Server.Common;
using Evaluate.Service;
using System.Runtime.Serialization.Json;

namespace RendaDex.Media.Web.BehindCode.Responders
{
    /// <summary>
    /// 参数拼接-转DATATABLE类
    /// </summary>
    public class ParameterSplicing
    {
        /// <summary>
        /// 给请求中的参数装入表格
        /// </summary>
        /// <param name="request">请求的参数 </param>
        /// <returns>请求的响应 </returns>
        public string ConnectRpcThirftServer(HttpRequest request)
        {
            string retData = string.Empty;
            try
            {
                DataTable paraTable = new DataTable();
                paraTable.Columns.Add("param", typeof(string));
                paraTable.Columns.Add("value", typeof(string));
                // Request.Params merges the query string, form, cookies and server variables, so
                // the table holds all of them in that collection's order. A key with several
                // values gets them joined by commas.
                for (int i = 0; i < request.Params.Count; i++)
                {
                    DataRow row = paraTable.NewRow();
                    row["param"] = request.Params.AllKeys[i];
                    row["value"] = request.Params[i];
                    paraTable.Rows.Add(row);
                }
                // The table is serialized before Clear, so the returned string still holds every
                // row.
                retData = JsonHelper.SerializeObject(paraTable);
                EvaluetService service = new EvaluetService();
                paraTable.Clear();
            }
            catch (Exception)
            {
                throw;
            }
            return retData;
        }

        /// <summary>
        /// 给请求中的参数装入表格
        /// </summary>
        /// <param name="request">请求的参数 </param>
        /// <returns>请求的响应 </returns>
        public string ConnectHWGServer(HttpRequest request)
        {
            string retData = string.Empty;
            try
            {
                DataTable paraTable = new DataTable();
                paraTable.Columns.Add("param", typeof(string));
                paraTable.Columns.Add("value", typeof(string));
                // Builds the same table as ConnectRpcThirftServer, with one row per key of Params.
                for (int i = 0; i < request.Params.Count; i++)
                {
                    DataRow row = paraTable.NewRow();
                    row["param"] = request.Params.AllKeys[i];
                    row["value"] = request.Params[i];
                    paraTable.Rows.Add(row);
                }
                retData = JsonHelper.SerializeObject(paraTable);
                EvaluetService service = new EvaluetService();
                paraTable.Clear();
            }
            catch (Exception)
            {
                throw;
            }
            return retData;
        }
    }
}
