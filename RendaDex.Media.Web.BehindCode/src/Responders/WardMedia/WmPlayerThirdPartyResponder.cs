/*
 * Answers a third-party data request for one inpatient without any action dispatch. GetDataInfo
 * checks that inHospitalId names a known inpatient, and ConnectRpcThirftServer forwards the query
 * string to a Thrift service on the local host. The patient record is then merged into the reply's
 * second object, and the JSON is written straight to the response. A failure at any step is logged
 * and answered with a ResponseModel through ResponseWrite.
 */
using System;
using System.Configuration;
using System.Data;
using System.Web;
using System.Web.Services;
using Newtonsoft.Json.Linq;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Serialization;
using RendaDex.Media.Service;
using ThriftCommon.ThriftCase;
using Thrift.Protocol;
using Thrift.Transport;

namespace RendaDex.Media.Web.BehindCode.Responders.WardMedia
{
    /// <summary>
    /// 三方定位系统相关服务
    /// </summary>
    public class WmPlayerThirdPartyResponder : BaseResponder, IResponder
    {
        public string ID
        {
            get { return "WardMediaThirdPartyResponder"; }
        }

        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            // Every request goes to GetDataInfo; no action parameter is read.
            GetDataInfo(request, response);
        }

        /// <summary>
        /// 通过rpc服务调用三方服务
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public string ConnectRpcThirftServer(HttpRequest request)
        {
            string strReturn = "{}";
            //通过遍历接受request中的所有参数并序列化，封装为一个datatable的键值对，序列化后传到第三方服务端
            DataTable dataTable = new DataTable();
            dataTable.Columns.Add("param", typeof(string));
            dataTable.Columns.Add("value", typeof(string));
            // Only query-string pairs are forwarded, not form fields, e.g. ?inHospitalId=123&x=1
            // becomes the rows (inHospitalId, 123) and (x, 1), serialized as JSON.
            for (int i = 0; i < request.QueryString.Count; i++)
            {
                DataRow dataRow = dataTable.NewRow();
                dataRow["param"] = request.QueryString.AllKeys[i];
                dataRow["value"] = request.QueryString[i];
                dataTable.Rows.Add(dataRow);
            }
            string jsonString = JsonHelper.SerializeObject(dataTable);
            TTransport transport = null;
            try
            {
                // The port comes from the ThirdPartyRPCServerPort app setting; a missing setting
                // converts to 0 and a non-numeric one throws FormatException, which propagates
                // like every other error here.
                transport = new TSocket("127.0.0.1", Convert.ToInt32(ConfigurationManager.AppSettings["ThirdPartyRPCServerPort"]));
                TProtocol protocol = new TBinaryProtocol(transport);
                Client client = new Client(protocol);
                transport.Open();
                // The first argument is always an empty string and the second carries the
                // serialized parameter table; the reply string is returned unchanged.
                strReturn = client.GetInstantServer(string.Empty, jsonString);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // The transport is closed after success or failure, but only when it was created
                // and opened.
                if (transport != null && transport.IsOpen)
                {
                    transport.Close();
                }
            }
            return strReturn;
        }

        /// <summary>
        /// 获取三方数据API接口
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void GetDataInfo(HttpRequest request, HttpResponse response)
        {
            ResponseModel model = new ResponseModel();
            try
            {
                string inHospitalId = request.Params["inHospitalId"];
                if (string.IsNullOrWhiteSpace(inHospitalId))
                {
                    throw new Exception("住院号不能为空");
                }
                //通过住院号查询相关患者信息
                WmPlayerInpatientService bedService = ServiceManager.GetByType(typeof(WmPlayerInpatientService)) as WmPlayerInpatientService;
                Model.DB.WM.Player.avc.inpatient.Inpatient inpatient = bedService.GetInpatientsByInHospitalId(inHospitalId);
                if (inpatient == null || string.IsNullOrWhiteSpace(inpatient.inHospitalId))
                {
                    throw new Exception("未查询到相关患者数据");
                }
                // The RPC reply must be a JSON object whose second member is an object without an
                // inpatient property; otherwise parsing, the cast or Add throws and the catch
                // answers with an error model.
                string responseString = ConnectRpcThirftServer(request);
                JObject jObject = JObject.Parse(responseString);
                JObject secondObject = (JObject)jObject["second"];
                // The inpatient is serialized with the same helper used for the final output, then
                // reparsed so it can be added as a JSON property.
                JObject patientJObject = JObject.Parse(JsonHelper.SerializeObjectIosDateTime(inpatient));
                secondObject.Add("inpatient", patientJObject);
                response.Write(JsonHelper.SerializeObjectIosDateTime(jObject));
                // Returning here skips ResponseWrite, so a successful reply is the merged
                // third-party JSON rather than a ResponseModel.
                return;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                model.First = false;
                model.Fourth = ex.Message;
            }
            ResponseWrite(model, true);
        }
    }
}
