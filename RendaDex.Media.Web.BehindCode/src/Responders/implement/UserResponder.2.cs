/*
 * Serves the "user" responder's HTTP actions for managing accounts and listing users. Process
 * reads the action parameter, trims and lowercases it, and hands the request to a private handler,
 * with create, delete and update gated behind CheckPermission. Most handlers resolve UserService
 * through ServiceManager and fill a ResponseModel: First holds the success flag, Second the
 * payload, Third a total count and Fourth an error or status message. Each such handler then
 * writes it through ResponseWrite. The logged-in user is read from the session key "USER" for
 * audit fields, action-log entries, and for deciding which users a caller may see. Password and
 * existence checks consult SystemUserConfiguration first and fall back to the user service.
 */
using System;
using System.Collections.Generic;

using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using RendaDex.Media.Serialization;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Service;
using RendaDex.Media.Model.File;
using RendaDex.Media.Validate;
using RendaDex.Media.Web.BehindCode.Utility;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    /// <summary>
    /// Responder for user management, with Process as its single entry point; the two existence
    /// checks write a bare boolean and UserCombo serializes its own JSON, while every other handler
    /// answers through ResponseWrite.
    /// </summary>
    public class UserResponder : BaseResponder, IResponder
    {
        /// <summary>
        /// Returns true unconditionally, whatever the action.
        /// </summary>
        public override bool CheckLoginOrNot()
        {
            return true;
        }

        /// <summary>
        /// Fixed identifier of this responder.
        /// </summary>
        public string ID
        {
            get { return "user"; }
        }

        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;

            // A missing action stays null and matches no case, so nothing is written. Trim and
            // lowercase let " Read " match "read".
            string action = request.Params.Get("action");
            if (action != null) action = action.Trim().ToLower();
            switch (action)
            {
                case "read":
                    {
                        Read(request, response);
                        break;
                    }
                case "create":
                    {
                        // When CheckPermission returns false the handler is skipped and this
                        // method writes no response itself.
                        if (CheckPermission("usermanage_AddUser", true))
                            Create(request, response);
                        break;
                    }
                case "delete":
                    {
                        if (CheckPermission("usermanage_DeleteUser", true))
                            Delete(request, response);
                        break;
                    }
                case "deletebyname":
                    {
                        if (CheckPermission("usermanage_DeleteUser", true))
                            DeleteByName(request, response);
                        break;
                    }
                case "update":
                    {
                        if (CheckPermission("usermanage_ModifyUser", true))
                            Update(request, response);
                        break;
                    }
                // This action and the ones below run without a CheckPermission gate here;
                // ModifyBaseInfo instead limits itself to the logged-in user's own record.
                case "modifybaseinfo":
                    {
                        ModifyBaseInfo(request, response);
                        break;
                    }
                case "getpage":
                    {
                        GetPage(request, response);
                        break;
                    }
                case "getrole":
                    {
                        GetRole(request, response);
                        break;
                    }
                case "getgroup":
                    {
                        getGroup(request, response);
                        break;
                    }
                case "modifypassword":
                    {
                        ModifyPassword(request, response);
                        break;
                    }
                case "isaccountexist":
                    {
                        IsUserAccountExist(request, response);
                        break;
                    }
                // The key is matched literally as "isnametexist".
                case "isnametexist":
                    {
                        IsUserNameExist(request, response);
                        break;
                    }
                case "auth":
                    {
                        AuthUser(request, response);
                        break;
                    }
                case "loadwithempty":
                    {
                        LoadWithEmpty(request, response);
                        break;
                    }
                case "combo":
                    {
                        UserCombo(request, response);
                        break;
                    }
                case "getward":
                    {
                        getWard(request, response);
                        break;
                    }
            }
        }

        /// <summary>
        /// Returns every user from FindAll in Second; on any exception it logs it and returns First
        /// false with the exception message in Fourth.
        /// </summary>
        private void Read(HttpRequest request, HttpResponse response)
        {
            ResponseModel responseModel = new ResponseModel();
            try
            {
                UserService service = ServiceManager.GetByType(typeof(UserService)) as UserService;
                IList<UserModel> users = service.FindAll();

                responseModel.First = true;
                responseModel.Second = users;
            }
            catch (Exception e)
            {
                nlog.Error(e);
                responseModel.First = false;
                responseModel.Fourth = e.Message;
            }
            ResponseWrite(responseModel, false);
        }

        /// <summary>
        /// Same list as Read, but with an extra entry at index 0 that has an empty Id, so a picker
        /// can offer a blank choice ahead of the real users.
        /// </summary>
        private void LoadWithEmpty(HttpRequest request, HttpResponse response)
        {
            ResponseModel responseModel = new ResponseModel();
            IList<UserModel> users = new List<UserModel>();
            try
            {
                UserService service = ServiceManager.GetByType(typeof(UserService)) as UserService;
                users = service.FindAll();
                // Inserting at 0 puts the blank entry before every real user, whatever order
                // FindAll returns.
                users.Insert(0, new UserModel { Id = string.Empty, Name = "无" });
                responseModel.First = true;
                responseModel.Second = users;
            }
            catch (Exception e)
            {
                nlog.Error(e);
                responseModel.First = false;
                responseModel.Fourth = e.Message;
            }
            ResponseWrite(responseModel, false);
        }

        /// <summary>
        /// Builds a new user from the JSON in "baseInformation" plus three optional JSON string
        /// arrays. An absent or empty array parameter leaves that list null, and it is passed to
        /// service.Add as null. The parsing runs before the try, so malformed JSON throws out of
        /// this handler instead of yielding a ResponseModel.
        /// </summary>
        private void Create(HttpRequest request, HttpResponse response)
        {
            ResponseModel responseModel = new ResponseModel();
            string context = request.Params.Get("baseInformation");
            UserModel userModel = JsonHelper.DeserializeObject<UserModel>(context);

            List<string> groupIds = null;
            List<string> roleIds = null;
            List<string> wardCodes = null;

            context = request.Params.Get("groupIds");
            if (!string.IsNullOrEmpty(context)) groupIds = JsonHelper.DeserializeObject<List<string>>(context);

            context = request.Params.Get("roleIds");
            if (!string.IsNullOrEmpty(context)) roleIds = JsonHelper.DeserializeObject<List<string>>(context);

            context = request.Params.Get("wardCodes");
            if (!string.IsNullOrEmpty(context)) wardCodes = JsonHelper.DeserializeObject<List<string>>(context);

            try
            {
                // Both the creation and the modification audit fields start as now and as the
                // session user's Id. A missing session user makes loginUser.Id throw, which the
                // catch reports as First false.
                userModel.CreateTime = DateTime.Now;
                UserModel loginUser = HttpContext.Current.Session["USER"] as UserModel;
                userModel.CreateUserId = loginUser.Id;

                userModel.ModifyTime = DateTime.Now;
                userModel.ModifyUserId = loginUser.Id;


                UserService service = ServiceManager.GetByType(typeof(UserService)) as UserService;
                // Add returns a string, and success means it came back neither null nor empty.
                bool success = !string.IsNullOrEmpty(service.Add(loginUser, userModel, groupIds, roleIds, wardCodes));

                responseModel.First = success;
                if (success)
                {
                    // The action log is written only after a successful add, with type "userLog".
                    // For a user named Test the text is the translated "Add User" followed by
                    // :"Test".
                    service.AddActionLog(new ActionLogModel
                    {
                        Actions = string.Format("{0}:\"{1}\"", Translate("Add User"), userModel.Name),
                        Ip = ClientTool.GetIpAddress(),
                        Time = DateTime.Now,
                        Type = "userLog",
                        Account = loginUser.Account,
                        UserName = loginUser.Name
                    });
                }
            }
            catch (Exception e)
            {
                nlog.Error(e);
                responseModel.First = false;
                responseModel.Fourth = e.Message;
            }
            ResponseWrite(responseModel, false);
        }

        /// <summary>
        /// Saves edits to an existing user along with its optional group, role and ward lists,
        /// parsed the same way as in Create.
        /// </summary>
        private void Update(HttpRequest request, HttpResponse response)
        {
            ResponseModel responseModel = new ResponseModel();
            string context = request.Params.Get("baseInformation");
            UserModel userModel = JsonHelper.DeserializeObject<UserModel>(context);

            List<string> groupIds = null;
            List<string> roleIds = null;
            List<string> wardCodes = null;

            context = request.Params.Get("groupIds");
            if (!string.IsNullOrEmpty(context)) groupIds = JsonHelper.DeserializeObject<List<string>>(context);

            context = request.Params.Get("roleIds");
            if (!string.IsNullOrEmpty(context)) roleIds = JsonHelper.DeserializeObject<List<string>>(context);

            context = request.Params.Get("wardCodes");
            if (!string.IsNullOrEmpty(context)) wardCodes = JsonHelper.DeserializeObject<List<string>>(context);

            try
            {
                UserModel loginUser = HttpContext.Current.Session["USER"] as UserModel;
                userModel.ModifyTime = DateTime.Now;
                userModel.ModifyUserId = loginUser.Id;

                UserService service = ServiceManager.GetByType(typeof(UserService)) as UserService;
                // The stored record supplies CreateTime and CreateUserId, so the saved model keeps
                // the original creation values whatever the client posted.
                UserModel entity = service.FindById(userModel.Id);

                userModel.CreateTime = entity.CreateTime;
                userModel.CreateUserId = entity.CreateUserId;

                bool success = service.Modify(loginUser, userModel, groupIds, roleIds, wardCodes);
                //如果修改的是当前登录用户的名字，则同时修改Session里的User
                UserModel loginUserModel = HttpContext.Current.Session["USER"] as UserModel;
                // When the edited user is the logged-in one, the session object is replaced with
                // the submitted model. This runs before success is examined.
                if (userModel.Id == loginUserModel.Id)
                {
                    HttpContext.Current.Session["USER"] = userModel;
                }
                responseModel.First = success;
                if (success)
                {
                    // On success the log entry uses type "schedulingLog" and puts the session
                    // user's Id in Account.
                    service.AddActionLog(new ActionLogModel
                    {
                        Actions = string.Format("{0}:\"{1}\"", Translate("Modify User Information"), userModel.Name),
                        Ip = ClientTool.GetIpAddress(),
                        Time = DateTime.Now,
                        Type = "schedulingLog",
                        Account = loginUser.Id,
                        UserName = loginUser.Name
                    });
                }
            }
            catch (Exception e)
            {
                nlog.Error(e);
                responseModel.First = false;
                responseModel.Fourth = e.Message;
            }
            ResponseWrite(responseModel, false);
        }

        /// <summary>
        /// Lets a user edit their own base information from the JSON in "data", through the
        /// single-argument Modify overload, without touching group, role or ward lists.
        /// </summary>
        private void ModifyBaseInfo(HttpRequest request, HttpResponse response)
        {
            string content = request.Params.Get("data");
            UserModel userModel = JsonHelper.DeserializeObject<UserModel>(content);

            ResponseModel responseModel = new ResponseModel();
            try
            {
                UserService service = ServiceManager.GetByType(typeof(UserService)) as UserService;
                UserModel loginUser = HttpContext.Current.Session["USER"] as UserModel;
                // The && short-circuits: if the posted Id differs from the session user's Id,
                // Modify is never called and First is false.
                bool success = userModel.Id == loginUser.Id && service.Modify(userModel);
                responseModel.First = success;
                if (success)
                {
                    service.AddActionLog(new ActionLogModel
                    {
                        Actions = string.Format("{0}:\"{1}\"", Translate("Modify User Information"), userModel.Name),
                        Ip = ClientTool.GetIpAddress(),
                        Time = DateTime.Now,
                        Type = "schedulingLog",
                        Account = loginUser.Id,
                        UserName = loginUser.Name
                    });
                }
            }
            catch (Exception e)
            {
                nlog.Error(e);
                responseModel.Second = false;
                responseModel.Fourth = e.Message;
            }
            ResponseWrite(responseModel, false);
        }

        /// <summary>
        /// Deletes the users whose ids arrive as a JSON array in "data", and logs their names as
        /// one comma-separated string.
        /// </summary>
        private void Delete(HttpRequest request, HttpResponse response)
        {
            ResponseModel responseModel = new ResponseModel();
            string context = request.Params.Get("baseInformation");
            UserModel loginUser = JsonHelper.DeserializeObject<UserModel>(context);

            context = request.Params.Get("data");
            List<string> ids = JsonHelper.DeserializeObject<List<string>>(context);
            try
            {
                UserService service = ServiceManager.GetByType(typeof(UserService)) as UserService;
                StringBuilder names = new StringBuilder();
                // Ids with no stored user are skipped, so their names are left out of the log text
                // but the ids still go to DeleteById.
                foreach (string id in ids)
                {
                    UserModel user = service.FindById(id);
                    if (user != null)
                        names.AppendFormat("{0},", user.Name);
                }
                // Drops the trailing comma, turning "A,B," into "A,B". If no id matched a user,
                // the builder is empty, Remove(-1, 1) throws, and the catch returns First false.
                names.Remove(names.Length - 1, 1);
                bool success = service.DeleteById(ids);
                responseModel.First = success;
                UserModel userInSession = HttpContext.Current.Session["USER"] as UserModel;
                // The session user supplies the Account and UserName of the log entry.
                if (success)
                {
                    service.AddActionLog(new ActionLogModel
                    {
                        Actions = string.Format("{0}:\"{1}\"", Translate("Delete User"), names.ToString()),
                        Ip = ClientTool.GetIpAddress(),
                        Time = DateTime.Now,
                        Type = "schedulingLog",
                        Account = userInSession.Id,
                        UserName = userInSession.Name
                    });
                }
            }
            catch (Exception e)
            {
                nlog.Error(e);
                responseModel.First = false;
            }
            ResponseWrite(responseModel, false);
        }

        /// <summary>
        /// Deletes users by account name, taken from the comma-separated "accounts" parameter
        /// rather than JSON.
        /// </summary>
        private void DeleteByName(HttpRequest request, HttpResponse response)
        {
            ResponseModel responseModel = new ResponseModel();
            string context = request.Params.Get("accounts");
            List<string> accounts = new List<string>();
            // Split keeps empty items, so "a,,b" yields "a", "" and "b". A missing parameter
            // throws here, outside the try.
            accounts.AddRange(context.Split(','));
            try
            {
                UserService service = ServiceManager.GetByType(typeof(UserService)) as UserService;
                StringBuilder names = new StringBuilder();
                UserModel userInSession = HttpContext.Current.Session["USER"] as UserModel;
                // The log text keeps a trailing comma, so accounts a and b are logged as "a,b,".
                foreach (string id in accounts)
                {
                    names.AppendFormat("{0},", id);
                }
                // The session user is passed along with the accounts to DeleteByAccounts.
                bool success = service.DeleteByAccounts(accounts, userInSession);
                responseModel.First = success;
                if (success)
                {
                    // Unlike the other delete, this log entry sets no Account or UserName.
                    service.AddActionLog(new ActionLogModel
                    {
                        Actions = string.Format("{0}:\"{1}\"", Translate("Delete User"), names.ToString()),
                        Ip = ClientTool.GetIpAddress(),
                        Time = DateTime.Now,
                        Type = "schedulingLog"
                    });
                }
            }
            catch (Exception e)
            {
                nlog.Error(e);
                responseModel.First = false;
            }
            ResponseWrite(responseModel, false);
        }

        /// <summary>
        /// Returns one page of users for a grid, with its total count. Paging defaults to start 0
        /// and limit 1 when the parameters are absent. Convert.ToInt32 on a non-numeric value
        /// throws outside the try.
        /// </summary>
        private void GetPage(HttpRequest request, HttpResponse response)
        {
            string context = string.Empty;
            int pageNo = 1;
            context = request.Params.Get("page");
            if (!string.IsNullOrEmpty(context))
                pageNo = Convert.ToInt32(context);
            int start = 0;
            context = request.Params.Get("start");
            if (!string.IsNullOrEmpty(context))
                start = Convert.ToInt32(context);
            int limit = 1;
            context = request.Params.Get("limit");
            if (!string.IsNullOrEmpty(context))
                limit = Convert.ToInt32(context);

            string sortName = string.Empty;
            string sortType = string.Empty;
            // FindSorter splits the "sort" parameter into the field name and direction passed to
            // FindUserPage.
            FindSorter(request.Params.Get("sort"), out sortName, out sortType);

            // Builds a SQL where fragment in which every condition ends in " and ". Single quotes
            // in the values are doubled, so O'Neil becomes name like '%O''Neil%'.
            StringBuilder whereCoditions = new StringBuilder();
            context = request.Params.Get("state");
            if (!string.IsNullOrEmpty(context))
                whereCoditions.AppendFormat("state ='{0}' and ", context.Replace("'", "''"));

            context = request.Params.Get("name");
            if (!string.IsNullOrEmpty(context))
                whereCoditions.AppendFormat("name like '%{0}%' and ", context.Replace("'", "''"));

            // Strips the last four characters, "and ". With state 1 and name ab, "state ='1' and
            // name like '%ab%' and " becomes "state ='1' and name like '%ab%' ". An empty builder
            // stays empty.
            if (whereCoditions.Length > 4)
                whereCoditions.Remove(whereCoditions.Length - 4, 4); ;

            ResponseModel responseModel = new ResponseModel();
            try
            {
                int totalRecord = 0;
                UserService service = ServiceManager.GetByType(typeof(UserService)) as UserService;
                // totalRecord is filled by the service through ref and goes back in Third, next to
                // the page rows in Second.
                IList<UserModel> result = service.FindUserPage(start, limit, sortName, sortType, whereCoditions.ToString(), ref totalRecord);
                responseModel.First = true;
                responseModel.Second = result;
                responseModel.Third = totalRecord;
            }
            catch (Exception e)
            {
                nlog.Error(e);
                responseModel.First = false;
                responseModel.Fourth = e.Message;
            }
            ResponseWrite(responseModel, false);
        }

        /// <summary>
        /// Returns the roles of the given userId in Second. A missing userId is passed on to
        /// FindRole as null.
        /// </summary>
        private void GetRole(HttpRequest request, HttpResponse response)
        {
            string userId = request.Params.Get("userId");
            ResponseModel responseModel = new ResponseModel();
            try
            {
                UserService service = ServiceManager.GetByType(typeof(UserService)) as UserService;
                responseModel.Second = service.FindRole(userId);
                responseModel.First = true;
            }
            catch (Exception e)
            {
                responseModel.First = false;
                responseModel.Fourth = e.Message;
            }
            ResponseWrite(responseModel, false);
        }

        /// <summary>
        /// Returns the groups of the given userId in Second; failures are logged and reported as
        /// First false with the message in Fourth.
        /// </summary>
        private void getGroup(HttpRequest request, HttpResponse response)
        {
            string userId = request.Params.Get("userId");
            ResponseModel responseModel = new ResponseModel();
            try
            {
                UserService service = ServiceManager.GetByType(typeof(UserService)) as UserService;
                responseModel.Second = service.FindGroup(userId);
                responseModel.First = true;
            }
            catch (Exception e)
            {
                nlog.Error(e);
                responseModel.First = false;
                responseModel.Fourth = e.Message;
            }
            ResponseWrite(responseModel, false);
        }

        /// <summary>
        /// Returns the wards of the given userId in Second, with the same error handling as
        /// getGroup.
        /// </summary>
        private void getWard(HttpRequest request, HttpResponse response)
        {
            string userId = request.Params.Get("userId");
            ResponseModel responseModel = new ResponseModel();
            try
            {
                UserService service = ServiceManager.GetByType(typeof(UserService)) as UserService;
                responseModel.Second = service.FindWard(userId);
                responseModel.First = true;
            }
            catch (Exception e)
            {
                nlog.Error(e);
                responseModel.First = false;
                responseModel.Fourth = e.Message;
            }
            ResponseWrite(responseModel, false);
        }

        /// <summary>
        /// Changes a password after three checks in turn: new and re-entered values must match, the
        /// new one must pass the strength check, and the old one must be correct.
        /// </summary>
        private void ModifyPassword(HttpRequest request, HttpResponse response)
        {
            string oldPassword = request.Params.Get("oldPassword");
            string newPassword = request.Params.Get("newPassword");
            string renterPassword = request.Params.Get("renterPassword");
            string account = request.Params.Get("account");

            ResponseModel responseModel = new ResponseModel();

            // A mismatch is rejected before any strength check or lookup runs.
            if (newPassword != renterPassword)
            {
                responseModel.First = false;
                responseModel.Fourth = "Two Passwords Do Not Match";
            }
            else
            {
                // The strength message is copied into Fourth even when the check passes, and RSL
                // decides First.
                UserPasswordVerification.CheckPassword cp = UserPasswordVerification.PasswordStrength(newPassword);
                responseModel.Fourth = cp.MSG;
                responseModel.First = cp.RSL;

                if (cp.RSL)
                {
                    try
                    {
                        // Accounts known to SystemUserConfiguration are verified and changed
                        // there. Every other account goes through UserService.
                        if (SystemUserConfiguration.HasAccount(account))
                        {
                            UserModel user = SystemUserConfiguration.Validate(account, oldPassword);
                            if (user != null)
                            {
                                responseModel.First = SystemUserConfiguration.ChangePasswordByAccount(account, newPassword);
                                // First is read back through Convert.ToBoolean before it is acted
                                // on.
                                if (Convert.ToBoolean(responseModel.First))
                                {
                                    UserService userService = ServiceManager.GetByType(typeof(UserService)) as UserService;
                                    // After a successful change the account's login info is
                                    // removed through DeteleUserLoginInfo, using a model that
                                    // carries only the account.
                                    userService.DeteleUserLoginInfo(new UserLoginInfoModel
                                    {
                                        Account = account
                                    });
                                }
                            }
                            else
                            {
                                responseModel.Fourth = "Original password is incorrect";
                                responseModel.First = false;
                            }
                        }
                        else
                        {
                            UserService service = ServiceManager.GetByType(typeof(UserService)) as UserService;
                            UserModel user = service.FindByLoginId(account);
                            // Here the old password is compared directly with the stored Password.
                            // An unknown account makes user null, and the resulting exception is
                            // caught and returned as First false with its message.
                            if (user.Password == oldPassword)
                            {
                                responseModel.First = service.ModifyPassword(account, newPassword);
                                if (Convert.ToBoolean(responseModel.First))
                                {
                                    UserService userService = ServiceManager.GetByType(typeof(UserService)) as UserService;
                                    userService.DeteleUserLoginInfo(new UserLoginInfoModel
                                    {
                                        Account = account
                                    });
                                }
                            }
                            else
                            {
                                responseModel.Fourth = "Original password is incorrect";
                                responseModel.First = false;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        nlog.Error(e);
                        responseModel.First = false;
                        responseModel.Fourth = e.Message;
                    }
                }
            }
            ResponseWrite(responseModel, false);
        }

        /// <summary>
        /// Writes a bare true or false instead of a ResponseModel. An account found in
        /// SystemUserConfiguration answers true without a database lookup.
        /// </summary>
        private void IsUserAccountExist(HttpRequest request, HttpResponse response)
        {
            string account = request.Params.Get("account");
            bool isExist = true;
            try
            {
                isExist = SystemUserConfiguration.HasAccount(account);
                if (isExist)
                {
                    response.Write(true);
                    return;
                }

                UserService service = ServiceManager.GetByType(typeof(UserService)) as UserService;
                UserModel model = service.FindByLoginId(account);
                if (model != null)
                    response.Write(true);
                else
                    response.Write(false);
            }
            catch (Exception e)
            {
                nlog.Error(e);
                // Any exception answers true, so a failed check reads as "exists".
                response.Write(true);
            }
        }

        /// <summary>
        /// Mirrors IsUserAccountExist for display names: it checks SystemUserConfiguration.HasName
        /// first, then FindByName, and answers true on any exception.
        /// </summary>
        private void IsUserNameExist(HttpRequest request, HttpResponse response)
        {
            string name = request.Params.Get("name");
            bool isExist = true;
            try
            {
                isExist = SystemUserConfiguration.HasName(name);
                if (isExist)
                {
                    response.Write(true);
                    return;
                }

                UserService service = ServiceManager.GetByType(typeof(UserService)) as UserService;
                UserModel model = service.FindByName(name);
                if (model != null)
                    response.Write(true);
                else
                    response.Write(false);
            }
            catch (Exception e)
            {
                nlog.Error(e);
                response.Write(true);
            }
        }

        /// <summary>
        /// First is true only when the session user's account is known to SystemUserConfiguration;
        /// otherwise First keeps the ResponseModel's default. A missing session user throws and
        /// yields First false.
        /// </summary>
        private void AuthUser(HttpRequest request, HttpResponse response)
        {
            ResponseModel responseModel = new ResponseModel();
            try
            {
                UserModel user = HttpContext.Current.Session["USER"] as UserModel;
                if (SystemUserConfiguration.HasAccount(user.Account))
                {
                    responseModel.First = true;
                }
            }
            catch (Exception e)
            {
                nlog.Error(e);
                responseModel.First = false;
                responseModel.Fourth = e.Message;
            }
            ResponseWrite(responseModel, false);
        }

        /// <summary>
        /// Builds text/value pairs for a user combo box. Which users are listed depends on the
        /// caller.
        /// </summary>
        private void UserCombo(HttpRequest request, HttpResponse response)
        {
            IList<UserModel> users = new List<UserModel>();
            try
            {
                UserService service = ServiceManager.GetByType(typeof(UserService)) as UserService;
                UserModel loginUser = HttpContext.Current.Session["USER"] as UserModel;
                // Accounts in SystemUserConfiguration get every user plus a leading blank entry.
                // Users who pass PermissionAdViewOthers get every user, and anyone else sees only
                // themselves.
                if (SystemUserConfiguration.HasAccount(loginUser.Account))
                {
                    users = service.FindAll();
                    users.Insert(0, new UserModel { Id = string.Empty, Name = "无" });
                }
                else if (PermissionAdViewOthers(loginUser))
                {
                    users = service.FindAll();
                }
                else
                {
                    users.Add(loginUser);
                }
            }
            catch
            {

            }

            // Each user maps to Text = Name and Value = Id.
            List<TextValueComboItemModel> list = new List<TextValueComboItemModel>();
            foreach (UserModel user in users)
            {
                TextValueComboItemModel item = new TextValueComboItemModel();
                item.Text = user.Name;
                item.Value = user.Id;
                list.Add(item);
            }

            ResponseModel responseModel = new ResponseModel();
            responseModel.First = true;
            responseModel.Second = list;

            string json = JsonHelper.SerializeObject(responseModel);
            // A callback that passes IsCallbackName wraps the JSON for JSONP, so "cb.done" yields
            // cb.done({...}). Otherwise plain JSON is written.
            string callback = request.Params.Get("callback");
            if (!string.IsNullOrEmpty(callback) && IsCallbackName(callback))
                json = callback + "(" + json + ")";
            response.Write(json);
        }

        /// <summary>
        /// Accepts dot-separated identifiers whose parts start with a letter, "_" or "$" and
        /// continue with word characters or "$". "a.b1" and "$x" pass; "1a", "a(b)" and "a." fail.
        /// \z anchors the match at the very end, so a trailing newline is rejected too.
        /// </summary>
        private static bool IsCallbackName(string callback)
        {
            return Regex.IsMatch(callback, @"^[A-Za-z_$][\w$]*(\.[A-Za-z_$][\w$]*)*\z");
        }
    }
}
