/*
 * Serves category requests. Process trims and lowercases the action, then dispatches to add,
 * delete, modify or the type lookup. Each handler calls CategoryService from ServiceManager and
 * writes one ResponseModel through ResponseWrite. First reports success, Second carries the
 * category or list, and Fourth a message; every handler catches all exceptions, so a response is
 * always written. Successful changes are logged with the session user's account and name under the
 * categoryLog type. The type lookup is narrowed to the caller's own categories unless the caller
 * is a system account or holds the program_ViewOthers permission checked by
 * IfViewAllCategoryPower.
 */
using System;
using System.Collections.Generic;
using System.Web;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.File;
using RendaDex.Media.Serialization;
using RendaDex.Media.Service;
using RendaDex.Media.Web.BehindCode.Utility;
using System.Text;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    public class CategoryResponder : BaseResponder, IResponder
    {
        public string ID
        {
            get { return "category"; }
        }

        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            // The null check lets a request without an action fall through the switch with no
            // handler run. Trim means values with surrounding spaces, such as " Add ", still
            // match.
            string action = request.Params.Get("action");
            if (action != null)
            {
                action = action.Trim().ToLower();
            }
            switch (action)
            {
                case "add":
                    Add(request, response);
                    break;
                case "delete":
                    Delete(request, response);
                    break;
                case "modify":
                    Modify(request, response);
                    break;
                // findbytype is served by FindByTypeUserId, which applies the caller's visibility
                // rules.
                case "findbytype":
                    FindByTypeUserId(request, response);
                    break;
            }
        }

        private void FindByType(HttpRequest request, HttpResponse response)
        {
            string type = request.Params.Get("type");
            ResponseModel responseState = new ResponseModel();
            try
            {
                CategoryService service = ServiceManager.GetByType(typeof(CategoryService)) as CategoryService;
                responseState.Second = service.FindByType(type);
                responseState.First = true;
            }
            catch (Exception e)
            {
                responseState.First = false;
                responseState.Fourth = e.Message;
                nlog.Error("CategoryResponder.cs---" + e.ToString());
            }

            ResponseWrite(responseState, false);
        }

        /// <summary>
        /// Requires a session user. Without one, First is false and Fourth holds a please-log-in
        /// message. First is set to true before the lookup, but if the lookup throws, the catch
        /// resets it to false.
        /// </summary>
        private void FindByTypeUserId(HttpRequest request, HttpResponse response)
        {
            string type = request.Params.Get("type");
            ResponseModel responseState = new ResponseModel();
            try
            {
                CategoryService service = ServiceManager.GetByType(typeof(CategoryService)) as CategoryService;
               

                UserModel user = HttpContext.Current.Session["USER"] as UserModel;
                if (user != null)
                {
                    responseState.First = true;
                    // Worked example: a user whose permissions include program_ViewOthers receives
                    // FindByType(type) for all users. A user without it receives only the
                    // categories FindByTypeUserId returns for their own id.
                    if (Utility.SystemUserConfiguration.HasAccount(user.Account)
                         || IfViewAllCategoryPower(user))
                    {
                        responseState.Second = service.FindByType(type);
                    }
                    else
                    {
                        responseState.Second = service.FindByTypeUserId(type, user.Id);
                    }
                }
                else
                {
                    responseState.First = false;
                    responseState.Fourth = "请登录";
                }
                    
            }
            catch (Exception e)
            {
                responseState.First = false;
                responseState.Fourth = e.Message;
            }

            ResponseWrite(responseState, false);
        }

        /// <summary>
        /// Deserializes data, records the session user's id in Remark, and adds the category. An
        /// empty id from Add is taken to mean the category is a duplicate and is reported with an
        /// already-exists message. On success the category is read back by id, so Second holds the
        /// stored record rather than the submitted one. If that read returns null, no state is set
        /// and no log is written.
        /// </summary>
        private void Add(HttpRequest request, HttpResponse response)
        {
            string parameters = request.Params.Get("data");
            ResponseModel state = new ResponseModel();
            try
            {
                CategoryModel category = JsonHelper.DeserializeObject<CategoryModel>(parameters);
                UserModel user = HttpContext.Current.Session["USER"] as UserModel;
                if (user != null)
                {
                    // Remark holds the creating user's id here. With no session user, it keeps
                    // whatever the client sent.
                    category.Remark = user.Id;
                }
                CategoryService service = ServiceManager.GetByType(typeof(CategoryService)) as CategoryService;
                string id = service.Add(category);
                if (!string.IsNullOrEmpty(id))
                {
                    category = service.FindById(id);
                    if (category != null)
                    {
                        state.First = true;
                        state.Second = category;
                        service.AddActionLog(new ActionLogModel()
                        {
                            Actions = Translate("New Category")+": "+category.Name,
                            Ip = ClientTool.GetIpAddress(),
                            Time = DateTime.Now,
                            Type = "categoryLog",
                            Account = user.Account,
                            UserName = user.Name
                        });
                    }
                }
                else
                {
                    state.First = false;
                    state.Fourth = "该分类已经存在！";
                }
            }
            catch (Exception e)
            {
                state.First = false;
                state.Fourth = e.Message;
            }
            ResponseWrite(state, false);
        }

        /// <summary>
        /// Expects data to be a JSON array of category ids. The names are read before deleting so
        /// the log can still name them. The same trailing-comma trim as for ad lists applies, so an
        /// empty array throws in Remove and is reported as a failure before Delete is called.
        /// </summary>
        private void Delete(HttpRequest request, HttpResponse response)
        {
            string parameters = request.Params.Get("data");
            ResponseModel state = new ResponseModel();
            try
            {
                List<string> ids = JsonHelper.DeserializeObject<List<string>>(parameters);
                CategoryService service = ServiceManager.GetByType(typeof(CategoryService)) as CategoryService;
                StringBuilder sb = new StringBuilder();
                foreach (string id in ids)
                {
                    sb.AppendFormat("{0},", service.FindById(id).Name);
                }
                sb.Remove(sb.Length - 1, 1);
                // The literal program is passed to Delete along with the ids.
                bool result = service.Delete(ids,"program");
                state.First = result;
                UserModel user = HttpContext.Current.Session["USER"] as UserModel;
                if (result)
                {
                    service.AddActionLog(new ActionLogModel()
                    {
                        Actions = Translate("Delete Category") + ": " + sb,
                        Ip = ClientTool.GetIpAddress(),
                        Time = DateTime.Now,
                        Type = "categoryLog",
                        Account = user.Account,
                        UserName = user.Name
                    });
                }
             }
            catch (Exception e)
            {
                state.First = false;
                state.Fourth = e.Message;
            }
            ResponseWrite(state, false);
        }

        /// <summary>
        /// Saves the submitted category as sent. Second is not set, so the client gets only the
        /// success flag or an error message.
        /// </summary>
        private void Modify(HttpRequest request, HttpResponse response)
        {
            string parameters = request.Params.Get("data");
            ResponseModel state = new ResponseModel();
            try
            {
                CategoryModel category = JsonHelper.DeserializeObject<CategoryModel>(parameters);
                CategoryService service = ServiceManager.GetByType(typeof(CategoryService)) as CategoryService;
                UserModel user = HttpContext.Current.Session["USER"] as UserModel;
                bool result = service.Modify(category);
                state.First = result;
                if (result)
                {
                    service.AddActionLog(new ActionLogModel()
                    {
                        Actions = Translate("Modify Category") + ": " + category.Name,
                        Ip = ClientTool.GetIpAddress(),
                        Time = DateTime.Now,
                        Type = "categoryLog",
                        Account = user.Account,
                        UserName = user.Name
                    });
                }
            }
            catch (Exception e)
            {
                state.First = false;
                state.Fourth = e.Message;
            }
            ResponseWrite(state, false);
        }

        /// <summary>
        /// Loads the user's permission ids from UserService and expands them through
        /// ModuleConfiguration for the user's _System. It returns true on the first exact,
        /// case-sensitive match of program_ViewOthers, and false for an empty list. It takes the
        /// user as an argument and does not read the session itself.
        /// </summary>
        public bool IfViewAllCategoryPower(UserModel user)
        {
            bool ifView = false;
            UserService service = ServiceManager.GetByType(typeof(UserService)) as UserService;
            System.Collections.Generic.List<string> listPermission = service.FindPermission(user.Id);
            System.Collections.Generic.List<string> listUserPermission = ModuleConfiguration.GetUserPermissionsList(user._System, listPermission);
            foreach (string strPer in listUserPermission)
            {
                if (strPer == "program_ViewOthers")
                {
                    ifView = true;
                    break;
                }
            }
            return ifView;
        }

    }
}
