/*
 * Serves area requests by switching on the "action" parameter and running a permission check
 * before each handler, which is skipped when the check fails. Every handler fetches AreaService
 * from ServiceManager, fills a ResponseModel and passes it to ResponseWrite. When a handler's try
 * block throws, the message goes into Fourth and the success flag is set false. A missing or
 * unmatched action runs no handler and writes nothing.
 */
using System;
using System.Collections.Generic;
using System.Web;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.File;
using RendaDex.Media.Model.SecondaryDB;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Serialization;
using RendaDex.Media.Service;
using RendaDex.Media.Web.BehindCode.Utility;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    public class AreaResponder : BaseResponder, IResponder
    {
        public string ID
        {
            get { return "area"; }
        }

        public void Process()
        {
            var request = HttpContext.Current.Request;
            var response = HttpContext.Current.Response;

            // The action value is matched case-sensitively against lowercase names, so a null or
            // differently cased value matches no case.
            string action = request.Params.Get("action");
            switch (action)
            {
                case "loadtree":
                    // Both tree loads require "weather_Collect" and saving collect state requires
                    // "weather_Save"; every other action uses CommonPermission.
                    if (CheckPermission("weather_Collect", true)) LoadTree(request, response);
                    break;
                case "loadcollectareatree":
                    if (CheckPermission("weather_Collect", true)) LoadCollectedAreaTree(request, response);
                    break;
                case "add":
                    if (CheckPermission(CommonPermission, false)) Add(request, response);
                    break;
                case "findcollected":
                    if (CheckPermission(CommonPermission, false)) FindCollected(request, response);
                    break;
                case "findbyids":
                    if (CheckPermission(CommonPermission, false)) FindByIds(request, response);
                    break;
                case "savecollectstate":
                    if (CheckPermission("weather_Save", true)) SaveCollectState(request, response);
                    break;
                case "hasrecord":
                    if (CheckPermission(CommonPermission, true)) HasRecord(request, response);
                    break;
                case "collect":
                    if (CheckPermission(CommonPermission, false)) Collect(request, response);
                    break;
            }
        }

        private void Collect(HttpRequest request, HttpResponse response)
        {
            var collectResult = new ResponseModel();
            try
            {
                // CollectArea's boolean becomes First directly, and an action log is written only
                // when it is true, so a refused start leaves no log entry.
                bool started = MediaServerTool.CollectArea();
                collectResult.First = started;
                if (started)
                {
                    // The service is looked up only after a successful start, so nothing is
                    // resolved when collection is refused.
                    var areaService = ServiceManager.GetByType(typeof(AreaService)) as AreaService;
                    var user = HttpContext.Current.Session["USER"] as UserModel;
                    // The entry records the translated action text, client IP, current local time,
                    // type "weatherLog", and the account and name of the UserModel stored in
                    // session under "USER".
                    areaService.AddActionLog(new ActionLogModel()
                    {
                        Actions = Translate("start collect area data"),
                        Ip = ClientTool.GetIpAddress(),
                        Time = DateTime.Now,
                        Type = "weatherLog",
                        Account = user.Account,
                        UserName = user.Name
                    });
                }
            }
            catch (Exception ex)
            {
                // Any exception, whether from starting collection or from writing the log, ends
                // here with First false and the message in Fourth.
                collectResult.First = false;
                collectResult.Fourth = ex.Message;
            }
            ResponseWrite(collectResult);
        }

        private void HasRecord(HttpRequest request, HttpResponse response)
        {
            var hasRecordResult = new ResponseModel();
            try
            {
                var areaService = ServiceManager.GetByType(typeof(AreaService)) as AreaService;
                // First carries HasRecord's answer but is also false on failure, so only Fourth
                // distinguishes an error from an empty result.
                hasRecordResult.First = areaService.HasRecord();
            }
            catch (Exception ex)
            {
                hasRecordResult.First = false;
                hasRecordResult.Fourth = ex.Message;
            }
            ResponseWrite(hasRecordResult);
        }

        private void FindCollected(HttpRequest request, HttpResponse response)
        {
            var findResult = new ResponseModel();
            try
            {
                var areaService = ServiceManager.GetByType(typeof(AreaService)) as AreaService;
                // Only areas flagged for collection are returned; the list goes in Second and
                // First marks the lookup as successful.
                List<AreaModel> areas = areaService.FindByShouldCollect(true);
                findResult.First = true;
                findResult.Second = areas;
            }
            catch (Exception ex)
            {
                findResult.First = false;
                findResult.Fourth = ex.Message;
            }
            ResponseWrite(findResult);
        }

        private void FindByIds(HttpRequest request, HttpResponse response)
        {
            var findResult = new ResponseModel();
            // data must be a JSON array of id strings, for example ["11","12"]; because parsing
            // happens inside the try, malformed JSON is reported through Fourth instead of
            // escaping.
            var data = request.Params.Get("data");
            try
            {
                List<string> ids = JsonHelper.DeserializeObject<List<string>>(data);
                var areaService = ServiceManager.GetByType(typeof(AreaService)) as AreaService;
                List<AreaModel> areas = areaService.FindById(ids);
                findResult.First = true;
                findResult.Second = areas;
            }
            catch (Exception ex)
            {
                findResult.First = false;
                findResult.Fourth = ex.Message;
            }
            ResponseWrite(findResult);
        }

        private void LoadTree(HttpRequest request, HttpResponse response)
        {
            var loadTreeResult = new ResponseModel();
            try
            {
                // A synthetic root with id "root", text "/", empty ParentId and level 0 wraps the
                // service's top-level nodes, so the client tree has a single top node.
                var root = new ExtAreaTreeNodeModel();
                var areaService = ServiceManager.GetByType(typeof(AreaService)) as AreaService;
                root.Children = areaService.BuildTree();
                root.Id = "root";
                root.Text = "/";
                root.ParentId = "";
                root.Checked = false;
                root.Level = 0;
                loadTreeResult.Second = root;
                loadTreeResult.First = true;
            }
            catch (Exception ex)
            {
                loadTreeResult.Fourth = ex.Message;
                loadTreeResult.First = false;
            }
            ResponseWrite(loadTreeResult);
        }

        private void LoadCollectedAreaTree(HttpRequest request, HttpResponse response)
        {
            var loadTreeResult = new ResponseModel();
            try
            {
                var root = new ExtAreaTreeNodeModel();
                var areaService = ServiceManager.GetByType(typeof(AreaService)) as AreaService;
                // Mirrors LoadTree but takes its children from BuildCollectTree and leaves the
                // root's Checked at its default instead of setting it false.
                root.Children = areaService.BuildCollectTree();
                root.Id = "root";
                root.Text = "/";
                root.ParentId = "";
                root.Level = 0;
                loadTreeResult.Second = root;
                loadTreeResult.First = true;
            }
            catch (Exception ex)
            {
                loadTreeResult.Fourth = ex.Message;
                loadTreeResult.First = false;
            }
            ResponseWrite(loadTreeResult);
        }

        private void Add(HttpRequest request, HttpResponse response)
        {
            var data = request.Params.Get("data");
            var addResult = new ResponseModel();
            try
            {
                // data holds one AreaModel in JSON, which is handed to Build; unlike the other
                // handlers, the outcome is reported in Fifth and First is never set.
                AreaModel area = JsonHelper.DeserializeObject<AreaModel>(data);
                var areaService = ServiceManager.GetByType(typeof(AreaService)) as AreaService;
                addResult.Fifth = areaService.Build(area);
            }
            catch (Exception ex)
            {
                addResult.Fifth = false;
                addResult.Fourth = ex.Message;
            }
            ResponseWrite(addResult);
        }

        private void SaveCollectState(HttpRequest request, HttpResponse response)
        {
            var saveResult = new ResponseModel();
            var checkedIds = request.Params.Get("checkedIds");
            // checkedIds is a JSON array of area ids given to SaveCollectState as one list, and
            // the service's boolean result becomes First.
            List<string> ids = JsonHelper.DeserializeObject<List<string>>(checkedIds);
            try
            {
                var areaService = ServiceManager.GetByType(typeof(AreaService)) as AreaService;
                bool saved = areaService.SaveCollectState(ids);
                saveResult.First = saved;
            }
            catch (Exception ex)
            {
                saveResult.First = false;
                saveResult.Fourth = ex.Message;
            }
            ResponseWrite(saveResult);
        }
    }
}
