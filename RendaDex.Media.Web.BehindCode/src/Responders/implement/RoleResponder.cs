/*
 * Serves role administration requests. Process reads the "action" parameter and routes it to one
 * handler per operation. Each handler reads its own request parameters, calls either a RoleService
 * fetched from ServiceManager or the static ModuleConfiguration, and writes a ResponseModel back.
 * In that reply First is the success flag, which starts false and is raised only after the service
 * call returns. Second carries the payload or an error message, Third a total count for paging,
 * and Fourth a duplicate-name or error message. Successful add, modify and delete calls also
 * record a "roleLog" action entry with the session "USER", the client IP and the current time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using RendaDex.Media.Web.BehindCode.Utility;
using RendaDex.Media.Web.BehindCode.Models;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Service;
using RendaDex.Media.Serialization;
using RendaDex.Media.Model.Web;
using Newtonsoft.Json.Linq;
using RendaDex.Media.Model.File;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    public class RoleResponder : BaseResponder, IResponder
    {
        #region Responders
        /// <summary>
        /// Fixed key "role" that identifies this responder through IResponder.
        /// </summary>
        public string ID
        {
            get { return "role"; }
        }

        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;

            // The action is lower-cased and trimmed, so "GetPage " and "getpage" hit the same
            // case. A missing action stays null, matches no case, and Process writes nothing.
            string action = request.Params.Get("action");
            if (action != null)
                action = action.ToLower().Trim();

            switch (action)
            {
                case "getpage":
                    this.GetPage(request, response);
                    break;
                case "add":
                    this.AddRole(request, response);
                    break;
                case "modify":
                    this.Modify(request, response);
                    break;
                case "modifybaseinfo":
                    this.ModifyBaseInfo(request, response);
                    break;
                case "delete":
                    this.DeleteRole(request, response);
                    break;
                case "allpermissions":
                    this.AllPermissions(request, response);
                    break;
                case "findpermissions":
                    this.FindPermissions(request, response);
                    break;
                case "allmodules":
                    this.AllModules(request, response);
                    break;
                case "openorclosemodules":
                    this.OpenOrCloseModules(request, response);
                    break;
            }
        }
        #endregion

        #region 处理方法
        /// <summary>
        /// "role" is the JSON of a RoleModel and "permissions" is a JSON array of permission ids.
        /// The name is checked with IsExist first, so a duplicate returns First=false with a
        /// message in Fourth and never reaches Add.
        /// </summary>
        private void AddRole(HttpRequest request, HttpResponse resoponse)
        {
            string role = request.Params.Get("role");
            string permissions = request.Params.Get("permissions");

            // Both values are parsed outside the try block, so malformed JSON throws out of the
            // handler before any ResponseModel is written.
            RoleModel model = JsonHelper.DeserializeObject<RoleModel>(role);
            List<string> permissionSet = JsonHelper.DeserializeObject<List<string>>(permissions);

            ResponseModel rm = new ResponseModel();
            rm.First = false;

            try
            {
                RoleService service = ServiceManager.GetByType(typeof(RoleService)) as RoleService;
                if (!service.IsExist(model.Name))
                {
                    string roleId = service.Add(model, permissionSet);

                    // Add signals success by returning the new role id. A null or empty id leaves
                    // First false with no message and no log entry.
                    if (!string.IsNullOrEmpty(roleId))
                    {
                        rm.First = true;
                        UserModel user = HttpContext.Current.Session["USER"] as UserModel;

                        //记录用户操作
                        service.AddActionLog(new ActionLogModel()
                        {
                            Actions = string.Format("{0}:\"{1}\"", Translate("Add Role"), model.Name),
                            Ip = ClientTool.GetIpAddress(),
                            Time = DateTime.Now,
                            Type = "roleLog",
                            Account = user.Account,
                            UserName = user.Name
                        });
                    }
                }
                else
                {
                    rm.First = false;
                    rm.Fourth = "The role name already exists";
                }


            }
            catch (Exception ex)
            {
                // The exception is logged and its message returned in Second, while First stays
                // false.
                nlog.Error(ex);
                rm.Second = ex.Message;
            }

            ResponseWrite(rm, false);
        }

        private void ListRole(HttpRequest requst, HttpResponse response)
        {
            ResponseModel model = new ResponseModel();
            model.First = false;
            try
            {
                RoleService service = ServiceManager.GetByType(typeof(RoleService)) as RoleService;
                model.Second = service.FindAll();
                model.First = true;
            }
            catch (Exception ex)
            {
                model.Second = ex.Message;
            }
            ResponseWrite(model, false);
        }

        /// <summary>
        /// "data" is a JSON array of role ids. Their names are looked up before Delete runs so that
        /// the log entry can list them; ids with no matching role are skipped.
        /// </summary>
        private void DeleteRole(HttpRequest request, HttpResponse response)
        {
            string data = request.Params.Get("data");

            ResponseModel model = new ResponseModel();
            model.First = false;
            try
            {
                List<string> ids = JsonHelper.DeserializeObject<List<string>>(data);
                RoleService service = ServiceManager.GetByType(typeof(RoleService)) as RoleService;
                StringBuilder idInfos = new StringBuilder();
                foreach (string id in ids)
                {
                    RoleModel role = service.FindByID(id);
                    if (role != null)
                        idInfos.AppendFormat("{0},", role.Name);
                }
                // Drops the trailing comma: roles "A" and "B" build "A,B," and this turns it into
                // "A,B". An empty builder is left alone, so Remove is never given index -1.
                if (idInfos.Length > 0)
                    idInfos.Remove(idInfos.Length - 1, 1);

                bool success = service.Delete(ids);
                model.First = success;

                if (success)
                {
                    UserModel user = HttpContext.Current.Session["USER"] as UserModel;

                    //记录用户操作
                    service.AddActionLog(new ActionLogModel()
                    {
                        Actions = string.Format("{0}:\"{1}\"", Translate("Delete Role"), idInfos.ToString()),
                        Ip = ClientTool.GetIpAddress(),
                        Time = DateTime.Now,
                        Type = "roleLog",
                        Account = user.Account,
                        UserName = user.Name
                    });
                }
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                model.Second = ex.Message;
            }
            ResponseWrite(model, false);
        }

        /// <summary>
        /// Saves a role's fields and its permission set together. The checks run in order:
        /// conflicting permission pairs first, then the name, then the save.
        /// </summary>
        private void Modify(HttpRequest request, HttpResponse response)
        {
            string role = request.Params.Get("role");
            string permissions = request.Params.Get("permissions");

            RoleModel model = JsonHelper.DeserializeObject<RoleModel>(role);
            List<string> permissionSet = JsonHelper.DeserializeObject<List<string>>(permissions);
            ResponseModel rm = new ResponseModel();
            rm.First = false;

            // When both resource visibility scopes are selected, the request is refused before any
            // service call. For example, a set holding resource_UserGroupResource and
            // resource_ViewOthers returns First=false with the translated conflict text in Second.
            if (permissionSet.Contains("resource_UserGroupResource") &&
                permissionSet.Contains("resource_ViewOthers"))
            {
                rm.Second = "(" + Translate("View Others Resource") + ")与（" + Translate("View current user's group all user's resource") + ")不能共存";
                ResponseWrite(rm, false);
                return;
            }

            // The same exclusion applies to the two program visibility scopes.
            if (permissionSet.Contains("program_ViewOthers") &&
                permissionSet.Contains("program_ViewCurrentUserGroupProgram"))
            {
                rm.Second = "(" + Translate("View Others Programs") + ")与（" + Translate("View current user's group all user's program") + ")不能共存";
                ResponseWrite(rm, false);
                return;
            }

            try
            {

                RoleService service = ServiceManager.GetByType(typeof(RoleService)) as RoleService;
                // Uniqueness is checked only when the name has changed, so saving a role under its
                // current name is not rejected by IsExist finding the role itself.
                if (model.Name != service.FindByID(model.Id).Name)
                {
                    if (service.IsExist(model.Name))
                    {
                        rm.First = false;
                        rm.Fourth = "The role name already exists";
                        ResponseWrite(rm, false);
                        return;
                    }

                }

                // This is the two-argument Modify, which receives the permission list as well.
                // ModifyBaseInfo uses the single-argument overload.
                bool success = service.Modify(model, permissionSet);
                rm.First = success;

                if (success)
                {
                    UserModel user = HttpContext.Current.Session["USER"] as UserModel;

                    //记录用户操作
                    service.AddActionLog(new ActionLogModel()
                    {
                        Actions = string.Format("{0}:\"{1}\"", Translate("Modify Role"), model.Name),
                        Ip = ClientTool.GetIpAddress(),
                        Time = DateTime.Now,
                        Type = "roleLog",
                        Account = user.Account,
                        UserName = user.Name
                    });
                }
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                rm.Second = ex.Message;
            }

            ResponseWrite(rm, false);
        }

        /// <summary>
        /// Builds one page of roles. Non-numeric paging values throw from Convert.ToInt32 before
        /// the try block.
        /// </summary>
        private void GetPage(HttpRequest request, HttpResponse response)
        {
            string parameter = string.Empty;

            int page = 1;
            parameter = request.Params.Get("page");
            if (!string.IsNullOrEmpty(parameter))
                page = Convert.ToInt32(parameter);

            // With start and limit absent they default to 0 and 1, so FindPage is asked for the
            // first row only.
            int start = 0;
            parameter = request.Params.Get("start");
            if (!string.IsNullOrEmpty(parameter))
                start = Convert.ToInt32(parameter);

            int limit = 1;
            parameter = request.Params.Get("limit");
            if (!string.IsNullOrEmpty(parameter))
                limit = Convert.ToInt32(parameter);

            string sorter = string.Empty;
            string order = string.Empty;

            // The "sort" parameter supplies the column and direction handed to FindPage.
            FindSorter(request.Params.Get("sort"), out sorter, out order);

            string where = request.Params.Get("filter");
            string condition = string.Empty;

            // "filter" is a JSON array of {property, value} objects. Only an entry whose property
            // is "state" (any case) and whose value is not blank becomes a condition, with single
            // quotes doubled. For example, {"property":"State","value":"it's"} gives
            // State='it''s'. Entries with other properties or missing keys are ignored.
            if (!string.IsNullOrEmpty(where))
            {
                JArray jpropertyValues = JsonHelper.DeserializeObject(where) as JArray;
                foreach (JToken jpropertyValue in jpropertyValues)
                {
                    if (jpropertyValue["property"] == null || jpropertyValue["value"] == null)
                        continue;

                    if (jpropertyValue["property"].ToString().ToLower() != "state".ToLower())
                        continue;
                    else if (jpropertyValue["value"].ToString().Trim() == string.Empty)
                        continue;

                    condition += jpropertyValue["property"].ToString() + "='" + jpropertyValue["value"].ToString().Replace("'", "''") + "'";
                }
            }

            ResponseModel model = new ResponseModel();
            try
            {
                int count = 0;
                RoleService service = ServiceManager.GetByType(typeof(RoleService)) as RoleService;

                // FindPage returns the page of roles and passes the total row count back through
                // count. The page goes to Second and the count to Third.
                List<RoleModel> models = service.FindPage(start, limit, sorter, order, condition, out count);

                model.First = true;
                model.Second = models;
                model.Third = count;
            }
            catch (Exception ex)
            {
                // Unlike most handlers here, this one puts the error message in Fourth.
                nlog.Error(ex);
                model.First = false;
                model.Fourth = ex.Message;
            }

            ResponseWrite(model, false);
        }

        /// <summary>
        /// Returns the permissions for the "system" parameter, translating each ModuleDisplayName
        /// before serializing. First is always true, and the JSON is written directly with
        /// response.Write rather than ResponseWrite.
        /// </summary>
        private void AllPermissions(HttpRequest request, HttpResponse response)
        {
            ResponseModel model = new ResponseModel();
            model.First = true;

            string system = request.Params.Get("system"); ;
            PermissionModel[] models = ModuleConfiguration.GetAllPermissions(system);

            for(int i=0;i<models.Length;i++)
            {
               models[i].ModuleDisplayName = Translate(models[i].ModuleDisplayName);
            }

            model.Second = models;

            string json = JsonHelper.SerializeObject(model);
            response.Write(json);

        }

        /// <summary>
        /// Follows the same pattern as AllPermissions for every module, translating DisplayName in
        /// place before the array is serialized.
        /// </summary>
        private void AllModules(HttpRequest request, HttpResponse response)
        {
            ResponseModel model = new ResponseModel();
            model.First = true;

            Module[] modules = ModuleConfiguration.GetAllModuleModels();

            for (int i = 0; i < modules.Length; i++)
            {
                modules[i].DisplayName = Translate(modules[i].DisplayName);
            }

            model.Second = modules;
            string json = JsonHelper.SerializeObject(model);
            response.Write(json);
        }

        /// <summary>
        /// Returns the permission ids stored for "roleId" in Second. On failure Second holds the
        /// error message instead and First stays false.
        /// </summary>
        private void FindPermissions(HttpRequest request, HttpResponse response)
        {
            ResponseModel model = new ResponseModel();
            string roleId = request.Params.Get("roleId");

            model.First = false;

            try
            {
                RoleService service = ServiceManager.GetByType(typeof(RoleService)) as RoleService;
                model.Second = service.FindPermissionIds(roleId);
                model.First = true;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                model.Second = ex.Message;
            }

            ResponseWrite(model, false);
        }

        /// <summary>
        /// "data" is the JSON of a RoleModel. Unlike Modify, no name-uniqueness or
        /// permission-conflict checks run before saving, and errors set First false and go to
        /// Fourth.
        /// </summary>
        private void ModifyBaseInfo(HttpRequest request, HttpResponse response)
        {
            string data = request.Params.Get("data");
            RoleModel model = JsonHelper.DeserializeObject<RoleModel>(data);

            ResponseModel rm = new ResponseModel();
            try
            {
                RoleService service = ServiceManager.GetByType(typeof(RoleService)) as RoleService;
                bool success = service.Modify(model);
                rm.First = success;

                if (success)
                {
                    UserModel user = HttpContext.Current.Session["USER"] as UserModel;

                    //记录用户操作
                    service.AddActionLog(new ActionLogModel()
                    {
                        Actions = string.Format("{0}:\"{1}\"", Translate("Modify Role"), model.Name),
                        Ip = ClientTool.GetIpAddress(),
                        Time = DateTime.Now,
                        Type = "roleLog",
                        Account = user.Account,
                        UserName = user.Name
                    });
                }
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                rm.First = false;
                rm.Fourth = ex.Message;
            }

            ResponseWrite(rm, false);
        }

        /// <summary>
        /// "modules" is a JSON array that is passed whole to ModuleConfiguration.EnableModules.
        /// First becomes true only if that call returns without throwing; parsing happens before
        /// the try block.
        /// </summary>
        private void OpenOrCloseModules(HttpRequest request, HttpResponse response)
        {
            string modules = request.Params.Get("modules");
            List<string> moduleSet = JsonHelper.DeserializeObject<List<string>>(modules);

            ResponseModel rm = new ResponseModel();
            rm.First = false;

            try
            {
                ModuleConfiguration.EnableModules(moduleSet);

                rm.First = true;

            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                rm.Second = ex.Message;
            }

            ResponseWrite(rm, false);
        }
        #endregion
    }
}
