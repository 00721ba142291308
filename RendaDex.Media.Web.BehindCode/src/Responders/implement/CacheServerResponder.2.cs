/*
 * Manages cache server records and the binding of players to them. Process routes on the exact,
 * case-sensitive "action" value to handlers that read request parameters, call CacheServerService
 * resolved through ServiceManager, and write the result. These handlers have no try block, so any
 * parse, null or service exception leaves the method before a response is written. Server ids
 * travel to the client as strings with a two-character prefix. "CS" is added when a new server is
 * saved and stripped again before numeric ids are handed to the service.
 */
using RendaDex.Media.Constant;
using RendaDex.Media.DB;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Serialization;
using RendaDex.Media.Service;
using RendaDex.Media.Web.BehindCode.Utility;
using System;
using System.Collections.Generic;
using System.Web;
namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    public class CacheServerResponder : BaseResponder, IResponder
    {
        /// <summary>
        /// 获取responder标识
        /// </summary>
        /// <returns></returns>
        public string ID
        {
            get
            {
                return "cacheServer";
            }
        }
        /// <summary>
        /// 解析请求
        /// </summary>
        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            // The action is compared as sent, not lowercased, so "testServer" must keep its
            // capital S while the other actions are all lowercase. A missing action matches no
            // case, and nothing is written.
            string action = request.Params.Get("action");
            switch (action)
            {
                case "testServer":
                    testServer(request, response);
                    break;
                case "save":
                    this.Save(request, response);
                    break;
                case "delete":
                    this.Delete(request, response);
                    break;
                case "findall":
                    this.FindAll(request, response);
                    break;
                case "binding":
                    this.Binding(request, response);
                    break;
                case "unbinding":
                    this.Unbinding(request, response);
                    break;
                case "getbindingcacheservers":
                    this.GetBindingCacheServers(request, response);
                    break;
            }

        }

        /// <summary>
        /// 测试服务器地址是否正常
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void testServer(HttpRequest request, HttpResponse response)
        {
            string ip = request.Params.Get("ip");
            string port = request.Params.Get("port");
            var url = String.Format("{0}://{1}:{2}/CacheEngine", ConfigurationHelper<ServerConfiguration>.Current.WebProtocol, ip, port);

            ResponseModel rm = new ResponseModel();
            // The reply sets First to true and carries the current time from Common.Now, formatted
            // as "yyyy-MM-dd HH:mm:ss".
            rm.First = true;
            rm.Second = Common.Now.ToString("yyyy-MM-dd HH:mm:ss");
            ResponseWrite(rm, false);
        }
        /// <summary>
        /// 保存记录
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void Save(HttpRequest request, HttpResponse response)
        {
            ResponseModel rm = new ResponseModel();
            string data = request.Params.Get("data");
            CacheServerService service = ServiceManager.GetByType(typeof(CacheServerService)) as CacheServerService;
            // data is the JSON of one CacheServerModel. The session user's name and the current
            // time are stamped as its last modification before saving.
            CacheServerModel model = JsonHelper.DeserializeObject<CacheServerModel>(data);
            UserModel user = HttpContext.Current.Session["USER"] as UserModel;
            model.LastModifiedUser = user.Name;
            model.LastModifiedTime = DateTime.Now;
            // An Id of "0" marks a new record, which gets a generated id with the "CS" prefix that
            // Delete and Binding later strip with Substring(2). Any other Id is saved as given.
            if (model.Id == "0")
            {
                model.Id = "CS" + IDHelper.NewID();
            }
            service.Save(model);
            rm.First = true;
            ResponseWrite(rm, false);
        }

        /// <summary>
        /// 删除记录
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void Delete(HttpRequest request, HttpResponse response)
        {
            ResponseModel rm = new ResponseModel();
            // ids is a comma-separated list such as "CS12,CS15". Each entry loses its first two
            // characters and is parsed as a long, giving 12 and 15. An entry of two characters or
            // fewer, or one with a non-numeric remainder, throws.
            string[] ids = request.Params.Get("ids").Split(',');
            List<long> lst = new List<long>();
            foreach (string id in ids)
            {
                lst.Add(Convert.ToInt64(id.Substring(2)));
            }
            CacheServerService service = ServiceManager.GetByType(typeof(CacheServerService)) as CacheServerService;
            rm.First = service.Delete(lst);
            ResponseWrite(rm, false);
        }
        /// <summary>
        /// 获取记录
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void FindAll(HttpRequest request, HttpResponse response)
        {
            ResponseModel rm = new ResponseModel();
            string ip = request.Params.Get("ip");
            string port = request.Params.Get("port");
            string name = request.Params.Get("name");
            CacheServerService service = ServiceManager.GetByType(typeof(CacheServerService)) as CacheServerService;
            rm.First = true;
            rm.Second = service.FindAll(ip, port, name);
            // Only rm.Second, the filtered list, is passed to ResponseWrite, so the First flag set
            // above is not part of what is written here.
            ResponseWrite(rm.Second);
        }
        /// <summary>
        /// 绑定监播终端到监播服务器上
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void Binding(HttpRequest request, HttpResponse response)
        {
            ResponseModel rm = new ResponseModel();
            // Both parameters are comma-separated. All player ids are bound, but only the first
            // cache server id is used after its prefix is stripped, so "CS7,CS9" binds the players
            // to server 7.
            string[] playerIds = request.Params.Get("playerIds").Split(',');
            string[] cacheServerIds = request.Params.Get("cacheServerIds").Split(',');
            List<string> ids = new List<string>();
            ids.AddRange(playerIds);
            CacheServerService service = ServiceManager.GetByType(typeof(CacheServerService)) as CacheServerService;
            rm.First = true;
            rm.Second = service.Binding(ids, Convert.ToInt64(cacheServerIds[0].Substring(2)));
            ResponseWrite(rm, false);
        }
        /// <summary>
        /// 取消绑定监播终端到监播服务器上
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void Unbinding(HttpRequest request, HttpResponse response)
        {
            ResponseModel rm = new ResponseModel();
            // Unbinding needs only the player ids, passed as strings without prefix stripping, and
            // whatever the service returns is sent back as Second.
            string[] playerIds = request.Params.Get("playerIds").Split(',');
            List<string> ids = new List<string>();
            ids.AddRange(playerIds);
            CacheServerService service = ServiceManager.GetByType(typeof(CacheServerService)) as CacheServerService;
            rm.First = true;
            rm.Second = service.Unbinding(ids);
            ResponseWrite(rm, false);
        }

        private void GetBindingCacheServers(HttpRequest request, HttpResponse response)
        {
            ResponseModel rm = new ResponseModel();
            string playerId = request.Params.Get("playerId");
            CacheServerService service = ServiceManager.GetByType(typeof(CacheServerService)) as CacheServerService;
            rm.First = true;
            // playerId is passed through unchanged, and the servers bound to it come back as
            // Second with First set to true.
            rm.Second = service.GetBindingCacheServersByPlayerId(playerId);
            ResponseWrite(rm, false);

        }
    }
}
