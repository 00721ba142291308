/*
 * Serves the queuesync endpoint in three ways: it returns the stored sync settings, pulls business
 * types and staff from a remote eapi.aspx service into QueueSyncService.ForceSync, and reports a
 * static in-progress flag. For a sync, the remote host and auth code arrive as request parameters.
 * Two GET URLs are built from them and the configured web protocol. The data array of each reply
 * is turned into typed objects after its date literals are rewritten. Every handler answers with a
 * ResponseModel, where First is the success flag and Fourth the exception message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.Web;
using RendaDex.Media.NetWork;
using RendaDex.Media.Serialization;
using RendaDex.Media.Service;
using Queue.Helper;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    public class QueueSyncResponder : BaseResponder, IResponder
    {
        public string ID { get { return "queuesync"; } }

        /// <summary>
        /// Both fields are static, so the lock object and the flag below are shared by every
        /// request in the process, not held per responder instance. GetSyncProgress reports the
        /// flag.
        /// </summary>
        private static object _obj = new object();
        private static bool _isSynchronizing = false;

        public void Process()
        {
            var request = HttpContext.Current.Request;
            var response = HttpContext.Current.Response;

            // Matching is done on the lowercased action; an unknown action writes no response.
            var action = request.Params.Get("action").ToLower();

            switch (action)
            {
                case "loadsyncaddress":
                    LoadSyncAddress(request, response);
                    break;
                case "sync":
                    Sync(request, response);
                    break;
                case "getsyncprogress":
                    GetSyncProgress(request, response);
                    break;
            }
        }

        #region 
        private void LoadSyncAddress(HttpRequest request, HttpResponse response)
        {
            var result = new ResponseModel();

            try
            {
                
                var service = ServiceManager.GetByType(typeof(QueueConfigService)) as QueueConfigService;
                var list = new List<queueconfig>();
                // Keeps only the two global entries that a sync needs. SysName is compared
                // case-sensitively, so an entry named "SyncAddress" would not match. An empty
                // result is still reported as success, with an empty list.
                var syncAddress = service.LoadGlobal().Where(o => o.SysName.Equals("syncAddress") || o.SysName.Equals("authcode")).ToList();
                if (syncAddress.Count > 0)
                {
                    list.AddRange(syncAddress);
                }
                
                result.First = true;
                result.Second = list;
            }
            catch (Exception e)
            {
                result.First = false;
                result.Fourth = e.Message;
            }
            ResponseWrite(result, false);
        }

        private void Sync(HttpRequest request, HttpResponse response)
        {
            var result = new ResponseModel();

            try
            {
                // Both values are lowercased first, so the host and the auth code sent upstream
                // are always lower case.
                var syncAddress = request.Params.Get("syncAddress").ToLower();
                var authcode = request.Params.Get("authcode").ToLower();
                if (string.IsNullOrWhiteSpace(syncAddress))
                {
                    result.First = false;
                    result.Fourth = "syncAddress is empty";
                    ResponseWrite(result, false);
                    return;
                }
                if (string.IsNullOrWhiteSpace(authcode))
                {
                    result.First = false;
                    result.Fourth = "authcode is empty";
                    ResponseWrite(result, false);
                    return;
                }
                var url = string.Format("{0}://{1}/eapi.aspx?apiId=evaluate&command=getbusiness&authcode={2}", ConfigurationHelper<ServerConfiguration>.Current.WebProtocol, syncAddress, authcode);
                var url1 = string.Format("{0}://{1}/eapi.aspx?apiId=evaluate&command=getstaff&authcode={2}", ConfigurationHelper<ServerConfiguration>.Current.WebProtocol, syncAddress, authcode);
               
                // Both lists are fetched, one after the other on the request thread, before
                // ForceSync runs. A failed or malformed reply from either call therefore throws
                // into the catch before anything is synchronised.
                var businessTypeModels = GetDataByHttpClient<BusinessTypeModel>(url);
                var staffModels = GetDataByHttpClient<StaffModel>(url1);
                var service = ServiceManager.GetByType(typeof(QueueSyncService)) as QueueSyncService;
                //业务类型和员工绑定在一起同步
                var success = service.ForceSync(businessTypeModels, staffModels);

                result.First = true;
                // First is true whenever no exception occurred, even if ForceSync reports failure,
                // so callers must read iSuccess. The row counts give how many records each remote
                // call returned.
                result.Second = new { iSuccess = success, BusinessTypeRows = businessTypeModels.Count(), staffRows = staffModels.Count() };
            }
            catch (Exception e)
            {
                result.First = false;
                result.Fourth = e.Message;
            }
            ResponseWrite(result, false);
        }

        private void Sync1(HttpRequest request, HttpResponse response)
        {
            var result = new ResponseModel();

            try
            {
                var syncAddress = request.Params.Get("syncAddress").ToLower();
                var authcode = request.Params.Get("authcode").ToLower();
                if (string.IsNullOrWhiteSpace(syncAddress))
                {
                    result.First = false;
                    result.Fourth = "syncAddress is empty";
                    ResponseWrite(result, false);
                    return;
                }
                if (string.IsNullOrWhiteSpace(authcode))
                {
                    result.First = false;
                    result.Fourth = "authcode is empty";
                    ResponseWrite(result, false);
                    return;
                }
                var url = string.Format("{0}://{1}/eapi.aspx?apiId=evaluate&command=getbusiness&authcode={2}", ConfigurationHelper<ServerConfiguration>.Current.WebProtocol, syncAddress, authcode);
                var url1 = string.Format("{0}://{1}/eapi.aspx?apiId=evaluate&command=getstaff&authcode={2}", ConfigurationHelper<ServerConfiguration>.Current.WebProtocol, syncAddress, authcode);
                lock (_obj)
                {
                    if (!_isSynchronizing)
                    {
                        _isSynchronizing = true;
                        Task.Factory.StartNew(() =>
                        {
                            try
                            {
                                var businessTypeModels = GetDataByHttpClient<BusinessTypeModel>(url);
                                var staffModels = GetDataByHttpClient<StaffModel>(url1);
                                var service = ServiceManager.GetByType(typeof(QueueSyncService)) as QueueSyncService;
                                //业务类型和员工绑定在一起同步
                                service.ForceSync(businessTypeModels, staffModels);
                            }
                            catch (Exception)
                            {

                            }
                            lock (_obj)
                            {
                                _isSynchronizing = false;
                            }
                        });
                    }
                }
                result.First = true;
            }
            catch (Exception e)
            {
                result.First = false;
                result.Fourth = e.Message;
                lock (_obj)
                {
                    _isSynchronizing = false;
                }
            }
            ResponseWrite(result, false);
        }

        private List<T> GetDataByHttpClient<T>(string url, string paramString)
        {
            var list = new List<T>();
            var client  = new HttpClient();
            var json = client.Post(url, paramString);

            var obj = (JObject) JsonConvert.DeserializeObject(json);
            var objData = obj["data"];

            if (objData == null)
                return list;
            var data = objData as JArray;
            if (data.Count < 1) return list;
            foreach (var t in data)
            {
                var jsonData = t.ToString();
                jsonData = Regex.Replace(jsonData, @"\\/Date\((\d+)\)\\/", match =>
                {
                    var date = new DateTime(1970, 1, 1);
                    date = date.AddMilliseconds(long.Parse(match.Groups[1].Value));
                    date = date.ToLocalTime();
                    return date.ToString("yyyy-MM-dd HH:mm:ss");
                });
                var obj1 = JsonConvert.DeserializeObject<T>(jsonData);

                if (obj1 != null)
                {
                    list.Add(obj1);
                }
            }
            return list;
        }
        /// <summary>
        /// Performs a GET and expects a JSON object whose data property is an array, then
        /// deserialises each element to T. A missing or empty data property yields an empty list,
        /// and any element that deserialises to null is dropped. Failures in the request or parsing
        /// propagate to the caller.
        /// </summary>
        private List<T> GetDataByHttpClient<T>(string url)
        {
            var list = new List<T>();
            var client = new HttpClient();
            var json = client.Get(url);

            var obj = (JObject)JsonConvert.DeserializeObject(json);
            var objData = obj["data"];

            if (objData == null)
                return list;
            var data = objData as JArray;
            if (data.Count < 1) return list;
            foreach (var t in data)
            {
                var jsonData = t.ToString();
                // Rewrites each \/Date(ms)\/ literal in the element text to local time in
                // yyyy-MM-dd HH:mm:ss form before T is deserialised. The epoch DateTime has
                // unspecified kind, which ToLocalTime treats as UTC. For example, 86400000 ms is
                // 1970-01-02 00:00:00 UTC and becomes 1970-01-02 08:00:00 on a server in UTC+8.
                jsonData = Regex.Replace(jsonData, @"\\/Date\((\d+)\)\\/", match =>
                {
                    var date = new DateTime(1970, 1, 1);
                    date = date.AddMilliseconds(long.Parse(match.Groups[1].Value));
                    date = date.ToLocalTime();
                    return date.ToString("yyyy-MM-dd HH:mm:ss");
                });
                var obj1 = JsonConvert.DeserializeObject<T>(jsonData);

                if (obj1 != null)
                {
                    list.Add(obj1);
                }
            }
            return list;
        }

        private void GetSyncProgress(HttpRequest request, HttpResponse response)
        {
            var result = new ResponseModel();

            try
            {
                result.First = true;
                // Returns the shared static flag as it stands; no sync work is started or waited
                // on here.
                result.Second = _isSynchronizing;
            }
            catch (Exception e)
            {
                result.First = false;
                result.Fourth = e.Message;
            }
            ResponseWrite(result, false);
        } 
        #endregion
    }
}
