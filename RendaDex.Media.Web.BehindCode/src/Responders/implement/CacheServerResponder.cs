/*
 * Manages cache servers and their binding to players through actions matched by exact,
 * case-sensitive name, each gated by CommonPermission. Handlers read plain request parameters, or
 * JSON for Save. They call CacheServerService from ServiceManager and write a ResponseModel with
 * First set to true. None of them has a try/catch, so exceptions propagate out of Process. Cache
 * server ids use a two-character prefix: Save creates them as "CS" plus a number, while Delete and
 * Binding strip the first two characters and parse the rest as a long.
 */
namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    using RendaDex.Media.Constant;
    using RendaDex.Media.Model.DB;
    using RendaDex.Media.Model.File;
    using RendaDex.Media.Model.Web;
    using RendaDex.Media.Service;
    using RendaDex.Media.Serialization;
    using RendaDex.Media.Web.BehindCode.Utility;
    using System;
    using System.Collections.Generic;
    using System.Web;

    public class CacheServerResponder : BaseResponder, IResponder
    {
        public string ID
        {
            get { return "cacheServer"; }
        }

        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            // There is no lowercasing here, so "findAll" would not match "findall". A null action
            // matches no case.
            switch (request.Params.Get("action"))
            {
                case "testServer":
                    if (CheckPermission(CommonPermission))
                        testServer(request, response);
                    break;
                case "save":
                    if (CheckPermission(CommonPermission))
                        Save(request, response);
                    break;
                case "delete":
                    if (CheckPermission(CommonPermission))
                        Delete(request, response);
                    break;
                case "findall":
                    if (CheckPermission(CommonPermission))
                        FindAll(request, response);
                    break;
                case "binding":
                    if (CheckPermission(CommonPermission))
                        Binding(request, response);
                    break;
                case "unbinding":
                    if (CheckPermission(CommonPermission))
                        Unbinding(request, response);
                    break;
                case "getbindingcacheservers":
                    if (CheckPermission(CommonPermission))
                        GetBindingCacheServers(request, response);
                    break;
            }
        }

        #region testWebServer
        /// <summary>
        /// Replies with First=true and the current Common.Now time in yyyy-MM-dd HH:mm:ss format.
        /// The ip and port parameters do not affect the reply.
        /// </summary>
        private void testServer(HttpRequest request, HttpResponse response)
        {
            string ip = request.Params.Get("ip");
            string port = request.Params.Get("port");
            string url = string.Format("http://{0}:{1}/CacheEngine", ip, port);
            ResponseModel res = new ResponseModel();
            res.First = true;
            res.Second = Common.Now.ToString("yyyy-MM-dd HH:mm:ss");

            ResponseWrite(res);
        }
        #endregion

        /// <summary>
        /// Saves one cache server parsed from JSON and stamps it with the session user's name and
        /// the current time. An Id of "0" marks a new server, which gets "CS" plus a fresh IDHelper
        /// number; for example, a new id of 57 becomes "CS57".
        /// </summary>
        private void Save(HttpRequest request, HttpResponse response)
        {
            ResponseModel res = new ResponseModel();
            string dataString = request.Params.Get("data");
            CacheServerService service = ServiceManager.GetByType(typeof(CacheServerService)) as CacheServerService;
            CacheServerModel cacheServerModel = JsonHelper.DeserializeObject<CacheServerModel>(dataString);
            UserModel userModel = HttpContext.Current.Session["USER"] as UserModel;
            cacheServerModel.LastModifiedUser = userModel.Name;
            cacheServerModel.LastModifiedTime = DateTime.Now;
            if (cacheServerModel.Id == "0")
            {
                cacheServerModel.Id = "CS" + IDHelper.NewID().ToString();
            }
            service.Save(cacheServerModel);
            res.First = true;
            ResponseWrite(res);
        }

        private void Delete(HttpRequest request, HttpResponse response)
        {
            ResponseModel res = new ResponseModel();
            string idsStr = request.Params.Get("ids");
            // Expects comma-separated prefixed ids, so "CS12,CS13" becomes the numbers 12 and 13.
            // A part that is shorter than two characters, or not numeric after the prefix, throws.
            string[] ids = idsStr.Split(',');
            List<long> list = new List<long>();
            foreach (string id in ids)
            {
                list.Add(Convert.ToInt64(id.Substring(2)));
            }
            CacheServerService service = ServiceManager.GetByType(typeof(CacheServerService)) as CacheServerService;
            res.First =service.Delete(list);
            ResponseWrite(res);
        }

        private void FindAll(HttpRequest request, HttpResponse response)
        {
            ResponseModel res = new ResponseModel();
            string ip = request.Params.Get("ip");
            string port = request.Params.Get("port");
            string name = request.Params.Get("name");
            CacheServerService service = ServiceManager.GetByType(typeof(CacheServerService)) as CacheServerService;
            res.First = true;
            res.Second = service.FindAll(ip, port, name);
            // Writes only the service result, not the ResponseModel, so the client receives the
            // list without the First flag.
            ResponseWrite(res.Second);
        }

        private void Binding(HttpRequest request, HttpResponse response)
        {
            ResponseModel res = new ResponseModel();
            string playerIdsStr = request.Params.Get("playerIds");
            // Player ids are split on commas and passed to the service unchanged as strings.
            string[] playerIds = playerIdsStr.Split(',');
            string cacheServerIdsStr = request.Params.Get("cacheServerIds");
            string[] cacheServerIds = cacheServerIdsStr.Split(',');
            //暂时绑定的数量为1个
                List<string> bindings = new List<string>();
                bindings.AddRange(playerIds);
                CacheServerService service = ServiceManager.GetByType(typeof(CacheServerService)) as CacheServerService;
                res.First = true;
                // Only the first cache server id is used, so "CS7,CS8" binds every listed player
                // to server 7.
                res.Second = service.Binding(bindings, Convert.ToInt64(cacheServerIds[0].Substring(2)));
            ResponseWrite(res);
        }

        private void Unbinding(HttpRequest request, HttpResponse response)
        {
            ResponseModel res = new ResponseModel();
            string playerIdsStr = request.Params.Get("playerIds");
            string[] playerIds = playerIdsStr.Split(',');
            List<string> unbindings = new List<string>();
            unbindings.AddRange(playerIds);
            CacheServerService service = ServiceManager.GetByType(typeof(CacheServerService)) as CacheServerService;
            res.First = true;
            // Unbinds each listed player. No cache server id is involved, so a player's binding is
            // removed whichever server it points to.
            res.Second = service.Unbinding(unbindings);
            ResponseWrite(res);
        }

        private void GetBindingCacheServers(HttpRequest request, HttpResponse response)
        {
            ResponseModel res = new ResponseModel();
            string playerId = request.Params.Get("playerId");
            CacheServerService service = ServiceManager.GetByType(typeof(CacheServerService)) as CacheServerService;
            res.First = true;
            // Looks up the bindings for a single playerId and returns the service result in
            // Second.
            res.Second = service.GetBindingCacheServersByPlayerId(playerId);
            ResponseWrite(res);
        }
    }
}
