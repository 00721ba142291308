/*
 * Handles program category requests: adding, deleting, modifying and listing categories by type,
 * all under program_CategoryManage. Process trims and lowercases the action and ignores a missing
 * one. Each handler gets CategoryService from ServiceManager and uses the session "USER". It
 * writes a ResponseModel with First as success and Fourth as a message, and adds a "categoryLog"
 * action log entry after a successful change. Listing limits a user to their own categories unless
 * the account is a system account or holds program_ViewOthers. Deletion refuses the whole batch
 * while any listed category still contains programs.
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
    using System.Text;
    using System.Web;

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
            string action = request.Params.Get("action");
            // The null check comes before Trim, and a null action falls through the switch
            // untouched. A value like " Add " still matches "add".
            if (null != action) { action = action.Trim().ToLower(); }
            switch (action)
            {
                case "add":
                    if (CheckPermission("program_CategoryManage"))
                        Add(request, response);
                    break;
                case "delete":
                    if (CheckPermission("program_CategoryManage"))
                        Delete(request, response);
                    break;
                case "modify":
                    if (CheckPermission("program_CategoryManage"))
                        Modify(request, response);
                    break;
                case "findbytype":
                    // The "findbytype" action goes to the user-aware FindByTypeUserId, not to
                    // FindByType.
                    if (CheckPermission("program_CategoryManage"))
                        FindByTypeUserId(request, response);
                    break;
            }
        }

        /// <summary>
        /// Returns every category of the given type without any per-user filter. On failure it also
        /// writes the full exception to nlog.
        /// </summary>
        private void FindByType(HttpRequest request, HttpResponse response)
        {
            string type = request.Params.Get("type");
            ResponseModel res = new ResponseModel();
            try
            {
                CategoryService service = ServiceManager.GetByType(typeof(CategoryService)) as CategoryService;
                res.Second = service.FindByType(type);
                res.First = true;
            }
            catch (Exception ex)
            {
                res.First = false;
                res.Fourth = ex.Message;
                nlog.Error("CategoryResponder.cs---" + ex.ToString());
            }
            ResponseWrite(res);
        }

        /// <summary>
        /// Lists categories of a type for the session user. If there is no session user, it answers
        /// First=false with the translated "pleaselogin" message.
        /// </summary>
        private void FindByTypeUserId(HttpRequest request, HttpResponse response)
        {
            string type = request.Params.Get("type");
            ResponseModel res = new ResponseModel();
            try
            {
                CategoryService service = ServiceManager.GetByType(typeof(CategoryService)) as CategoryService;
                UserModel currentUser = HttpContext.Current.Session["USER"] as UserModel;
                if (null != currentUser)
                {
                    res.First = true;

                    // A system account from SystemUserConfiguration, or the program_ViewOthers
                    // permission, sees every category of the type. Everyone else gets only the
                    // categories the service ties to their Id.
                    if (SystemUserConfiguration.HasAccount(currentUser.Account) || IfViewAllCategoryPower(currentUser))
                    {
                        res.Second = service.FindByType(type);
                    }
                    else
                    {
                        res.Second = service.FindByTypeUserId(type, currentUser.Id);
                    }
                }
                else
                {
                    res.First = false;
                    res.Fourth = Translate("pleaselogin");
                }
            }
            catch (Exception ex)
            {
                res.First = false;
                res.Fourth = ex.Message;
            }
            ResponseWrite(res);
        }

        /// <summary>
        /// Creates a category from JSON. The session user's Id is stored in Remark before Add, when
        /// a user is present.
        /// </summary>
        private void Add(HttpRequest request, HttpResponse response)
        {
            string category = request.Params.Get("data");
            ResponseModel res = new ResponseModel();
            try
            {
                CategoryModel categoryModel = JsonHelper.DeserializeObject<CategoryModel>(category);
                UserModel userModel = HttpContext.Current.Session["USER"] as UserModel;
                if (null != userModel)
                {
                    categoryModel.Remark = userModel.Id;
                }
                CategoryService service = ServiceManager.GetByType(typeof(CategoryService)) as CategoryService;
                //记录操作日志
                string returnID = service.Add(categoryModel);
                // An empty id from Add is reported as "categoryexisted", and nothing is logged.
                if (!string.IsNullOrEmpty(returnID))
                {

                    // The category is read back by its new id, so the response carries the stored
                    // record. If that lookup returns null, First is left unset and no log is
                    // written.
                    categoryModel = service.FindById(returnID);
                    if (categoryModel != null)
                    {
                        res.First = true;
                        res.Second = categoryModel;
                        service.AddActionLog(new ActionLogModel
                        {
                            Actions = Translate("New Category") + ": " + categoryModel.Name,
                            Ip = ClientTool.GetIpAddress(),
                            Time = DateTime.Now,
                            Type = "categoryLog",
                            Account = userModel.Account,
                            UserName = userModel.Name,
                        });
                    }
                }
                else
                {
                    res.First = false;
                    res.Fourth = Translate("categoryexisted");
                }
            }
            catch (Exception ex)
            {
                res.First = false;
                res.Fourth = ex.Message;
            }
            ResponseWrite(res);
        }

        private void Delete(HttpRequest request, HttpResponse response)
        {
            string dataString = request.Params.Get("data");
            ResponseModel res = new ResponseModel();
            try
            {
                List<string> ids = JsonHelper.DeserializeObject<List<string>>(dataString);
                // A missing or empty id list counts as success with a "nothinghappened" message.
                // The handler writes and returns at once, so the final ResponseWrite does not run
                // a second time.
                if (ids == null || ids.Count == 0)
                {
                    res.First = true;
                    res.Fourth = tr("nothinghappened");
                    ResponseWrite(res);
                    return;
                }
                CategoryService service = ServiceManager.GetByType(typeof(CategoryService)) as CategoryService;
                ProgramService programService = ServiceManager.GetByType(typeof(ProgramService)) as ProgramService;
                StringBuilder nonProgramName = new StringBuilder();
                StringBuilder hasprogramName = new StringBuilder();
                // Each id is checked through ProgramService. Category names are split into those
                // with programs, which block the delete, and those without.
                foreach(string id in ids){
                    List<ProgramModel> programModels = programService.FindByCategpryID(id);
                    if (programModels.Count > 0) {
                        hasprogramName.AppendFormat("{0},", service.FindById(id).Name);
                    } else nonProgramName.AppendFormat("{0},", service.FindById(id).Name);

                }
                if (nonProgramName.Length > 0)
                    nonProgramName.Remove(nonProgramName.Length - 1, 1);

                // Deletion is all-or-nothing: if any category still has programs, none of the
                // listed ids are deleted.
                if (hasprogramName.Length == 0)
                {
                    // The "program" argument is passed along with the ids. The log lists the
                    // deleted names without their trailing comma.
                    bool result = service.Delete(ids, "program");                  
                    res.First = result;
                    UserModel userModel=HttpContext.Current.Session["USER"] as UserModel;
                    if (result)
                    {
                        service.AddActionLog(new ActionLogModel
                        {
                            Actions =Translate("Delete Category")+": " + nonProgramName,
                            Ip = ClientTool.GetIpAddress(),
                            Time = DateTime.Now,
                            Type = "categoryLog",
                            Account = userModel.Account,
                            UserName = userModel.Name,
                        });
                    }
                }
                else
                {
                    // The trailing comma becomes a space before the message is appended. For
                    // example, "News,Sports," becomes "News,Sports : " followed by the translated
                    // message.
                    hasprogramName[hasprogramName.Length - 1] = ' ';
                    hasprogramName.AppendFormat(": {0}",tr("Programs exist in the current category, cannot be deleted"));
                    res.Fourth = hasprogramName.ToString();
                }
            }
            catch (Exception ex)
            {
                res.First = false;
                res.Fourth = ex.Message;
            }
            ResponseWrite(res);
        }

        /// <summary>
        /// Applies a category edit parsed from JSON. The log uses the name from the request data,
        /// not a re-read record.
        /// </summary>
        private void Modify(HttpRequest request, HttpResponse response)
        {
            string dataString = request.Params.Get("data");
            ResponseModel res = new ResponseModel();
            try
            {
                CategoryModel categoryModel = JsonHelper.DeserializeObject<CategoryModel>(dataString);
                CategoryService service = ServiceManager.GetByType(typeof(CategoryService)) as CategoryService;
                UserModel userModel = HttpContext.Current.Session["USER"] as UserModel;
                bool result = service.Modify(categoryModel);
                res.First = result;
                if (result)
                {
                    service.AddActionLog(new ActionLogModel
                    {
                        Actions =Translate("Modify Category")+": " + categoryModel.Name,
                        Ip = ClientTool.GetIpAddress(),
                        Time = DateTime.Now,
                        Type = "categoryLog",
                        Account = userModel.Account,
                        UserName = userModel.Name,
                    });
                }
            }
            catch (Exception ex)
            {
                res.First = false;
                res.Fourth = ex.Message;
            }
            ResponseWrite(res);
        }

        /// <summary>
        /// Returns true once the user's permission list from UserService contains
        /// "program_ViewOthers", and stops scanning there. If the list never contains it, the
        /// result stays false.
        /// </summary>
        public bool IfViewAllCategoryPower(UserModel user)
        {
            bool result= false;
            UserService service = ServiceManager.GetByType(typeof(UserService)) as UserService;
            List<string> permissions = service.FindPermission(user.Id);
            foreach (string item in permissions)
            {
                if (item == "program_ViewOthers")
                {
                    result = true; break;
                }
            }
            return result;
        }
    }
}
