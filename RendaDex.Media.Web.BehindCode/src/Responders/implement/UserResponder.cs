/*
 * Serves the user-management requests of a web back end. Process reads the "action" parameter,
 * checks the permission that action needs, and sends the request to one private handler. Most
 * handlers get UserService, or WmWardService, from ServiceManager and fill a ResponseModel. In it
 * First is the success flag, Second the payload, Third a total count and Fourth an error message,
 * and ResponseWrite sends it. The signed-in user lives in Session["USER"]: handlers read it for
 * audit fields and ownership checks, and the update and password handlers replace it. Successful
 * writes add an action log, and the existence checks write a bare true or false instead.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.SessionState;
using RendaDex.DBUtility;
using RendaDex.Media.Constant;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.File;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Serialization;
using RendaDex.Media.Service;
using static RendaDex.Media.Validate.UserPasswordVerification;
using RendaDex.Media.Web.BehindCode.Utility;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    /// <summary>
    /// A stateless dispatcher: every call to Process works only from the current HttpContext, the
    /// session and the services, so the instance itself holds no data between requests.
    /// </summary>
    public class UserResponder : BaseResponder, IResponder
    {
        /// <summary>
        /// Returns the fixed identifier "user" that IResponder requires of each responder.
        /// </summary>
        public string ID
        {
            get { return "user"; }
        }

        #region define

        /// <summary>
        /// Entry point for each request. The action name picks the handler, and nothing is written
        /// back if the action is missing or unknown.
        /// </summary>
        public void Process()
        {
            var request = HttpContext.Current.Request;
            var response = HttpContext.Current.Response;
            // Request.Params merges query string, form, cookie and server variables, so "action"
            // can come from a GET or a POST.
            var action = request.Params.Get("action");
            if (null != action)
            {
                // Trimming and lower-casing make "Read", " read " and "READ" all reach the "read"
                // case. A null action stays null and matches no case, so the switch does nothing.
                action = action.Trim().ToLower();
            }

            // Each case runs its handler only when CheckPermission passes for the named
            // permission. Lookup-style actions use CommonPermission, and data-changing ones use
            // the specific usermanage_* keys.
            switch (action)
            {
                case "read":
                    if (CheckPermission("usermanage_QueryUser", true))
                        Read(request, response);
                    break;
                case "create":
                    if (CheckPermission("usermanage_AddUser", true))
                        Create(request, response);
                    break;
                case "delete":
                    if (CheckPermission("usermanage_DeleteUser", true))
                        Delete(request, response);
                    break;
                case "deletebyname":
                    if (CheckPermission("usermanage_DeleteUser", true))
                        DeleteByName(request, response);
                    break;
                case "update":
                    if (CheckPermission("usermanage_ModifyUser", true))
                        Update(request, response);
                    break;
                case "modifybaseinfo":
                    if (CheckPermission("usermanage_ModifyUser", true))
                        ModifyBaseInfo(request, response);
                    break;
                case "getpage":
                    if (CheckPermission("usermanage_QueryUser", true))
                        GetPage(request, response);
                    break;
                case "getrole":
                    if (CheckPermission(CommonPermission, true))
                        GetRole(request, response);
                    break;
                case "getgroup":
                    if (CheckPermission(CommonPermission, true))
                        getGroup(request, response);
                    break;
                // The only action with no permission check. The handler works only on the account
                // held in the session, never on one named in the request.
                case "modifymypassword":
                    ModifyMyPassword(request, response);
                    break;
                case "modifypassword":
                    if (CheckPermission("usermanage_ModifyUser", true))
                        ModifyPassword(request, response);
                    break;
                case "isaccountexist":
                    if (CheckPermission(CommonPermission, true))
                        IsUserAccountExist(request, response);
                    break;
                case "isnametexist":
                    if (CheckPermission(CommonPermission, true))
                        IsUserNameExist(request, response);
                    break;
                case "auth":
                    if (CheckPermission(CommonPermission, true))
                        AuthUser(request, response);
                    break;
                case "loadwithempty":
                    if (CheckPermission(CommonPermission, true))
                        LoadWithEmpty(request, response);
                    break;
                case "combo":
                    if (CheckPermission(CommonPermission, true))
                        UserCombo(request, response);
                    break;
                case "getward":
                    if (CheckPermission("usermanage_QueryUser", true))
                        GetWard(request, response);
                    break;
            }
        }

        /// <summary>
        /// Returns the wards linked to one user. A missing userId is passed to FindWards as an
        /// empty string, not as null.
        /// </summary>
        private void GetWard(HttpRequest request, HttpResponse response)
        {
            var responseModel = new ResponseModel();
            try
            {
                var service = ServiceManager.GetByType(typeof(WmWardService)) as WmWardService;
                responseModel.Second = service.FindWards(request.Params.Get("userId") ?? "");
                responseModel.First = true;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                responseModel.First = false;
                responseModel.Fourth = ex.Message;
            }
            ResponseWrite(responseModel);
        }

        /// <summary>
        /// Returns every user in Second, unpaged. Any service exception is logged, and its message
        /// goes back in Fourth with First false.
        /// </summary>
        private void Read(HttpRequest request, HttpResponse response)
        {
            var responseModel = new ResponseModel();
            try
            {
                var service =
                    ServiceManager.GetByType(typeof (UserService)) as UserService;
                var users = service.FindAll();
                responseModel.First = true;
                responseModel.Second = users;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                responseModel.First = false;
                responseModel.Fourth = ex.Message;
            }
            ResponseWrite(responseModel);
        }

        // 带空白项的加载
        private void LoadWithEmpty(HttpRequest request, HttpResponse response)
        {
            var responseModel = new ResponseModel();
            IList<UserModel> groups = new List<UserModel>();
            try
            {
                var service =
                    ServiceManager.GetByType(typeof(UserService)) as UserService;
                groups = service.FindAll();
                // Inserting at index 0 keeps the placeholder first whatever order FindAll uses. It
                // relies on the returned list supporting Insert.
                groups.Insert(0, new UserModel{ Id = string.Empty, Name = "none" });
                responseModel.First = true;
                responseModel.Second = groups;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                responseModel.First = false;
                responseModel.Fourth = ex.Message;
            }
            ResponseWrite(responseModel);
        }

        /// <summary>
        /// Creates a user from the JSON in "baseInformation", with optional JSON string arrays for
        /// group ids, role ids and ward codes. A missing or empty array parameter is passed to Add
        /// as null.
        /// </summary>
        private void Create(HttpRequest request, HttpResponse response)
        {
            var responseModel = new ResponseModel();
            var data = request.Params.Get("baseInformation");
            // Deserialization runs before the try block, so a parse exception here is not caught
            // by this method's handler, and no ResponseModel is written from this method.
            var model = JsonHelper.DeserializeObject<UserModel>(data);
            List<string> grpIds = null;
            List<string> roleIds = null;
            data = request.Params.Get("groupIds");
            if (!string.IsNullOrEmpty(data))
                grpIds = JsonHelper.DeserializeObject<List<string>>(data);
            data = request.Params.Get("roleIds");
            if (!string.IsNullOrEmpty(data))
                roleIds = JsonHelper.DeserializeObject<List<string>>(data);
            List<string> wardCodes = null;
            data = request.Params.Get("wardCodes");
            if (!string.IsNullOrEmpty(data))
                wardCodes = JsonHelper.DeserializeObject<List<string>>(data);
            try
            {
                // Both the creation and modification audit fields get the same moment and the
                // session user's Id, so a new record starts with matching create and modify
                // stamps.
                model.CreateTime = DateTime.Now;
                var user = HttpContext.Current.Session["USER"] as UserModel;
                model.CreateUserId = user.Id;
                model.ModifyTime = DateTime.Now;
                model.ModifyUserId = user.Id;
                var service = ServiceManager.GetByType(typeof (UserService)) as UserService;
                // Add returns a string, and any non-empty value counts as success. Only then is an
                // action log written, so a failed add leaves no log entry.
                var result = !string.IsNullOrEmpty(service.Add(model, grpIds, roleIds, wardCodes));
                responseModel.First = result;

                if (result) service.AddActionLog(new ActionLogModel { Actions = string.Format("{0}:\"{1}\"", Translate("Add User"), model.Name), Ip = Utility.ClientTool.GetIpAddress(), Time = DateTime.Now, Type = "userLog", Account = user.Account, UserName = user.Name });
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                responseModel.First = false;
                responseModel.Fourth = ex.Message;
            }
            ResponseWrite(responseModel);
        }

        /// <summary>
        /// Updates a user from the same parameters as Create. The creation stamps are kept from the
        /// stored record, and the session is refreshed if the signed-in user edited their own
        /// account.
        /// </summary>
        private void Update(HttpRequest request, HttpResponse response)
        {
            var responseModel = new ResponseModel();
            var data = request.Params.Get("baseInformation");
            var model = JsonHelper.DeserializeObject<UserModel>(data);
            List<string> grpIds = null;
            List<string> roleIds = null;
            data = request.Params.Get("groupIds");
            if (!string.IsNullOrEmpty(data))
                grpIds = JsonHelper.DeserializeObject<List<string>>(data);
            data = request.Params.Get("roleIds");
            if (!string.IsNullOrEmpty(data))
                roleIds = JsonHelper.DeserializeObject<List<string>>(data);
            List<string> wardCodes = null;
            data = request.Params.Get("wardCodes");
            if (!string.IsNullOrEmpty(data))
                wardCodes = JsonHelper.DeserializeObject<List<string>>(data);
            try
            {
                var user = HttpContext.Current.Session["USER"] as UserModel;
                model.ModifyTime = DateTime.Now;
                model.ModifyUserId = user.Id;
                var service =
                    ServiceManager.GetByType(typeof (UserService)) as UserService;
                // Re-reading the stored record and copying CreateTime and CreateUserId means
                // whatever the client sent for those fields is replaced. Only the modification
                // stamps change on an update.
                var userModel = service.FindById(model.Id);
                model.CreateTime = userModel.CreateTime;
                model.CreateUserId = userModel.CreateUserId;
                var result = service.Modify(model, grpIds, roleIds, wardCodes);
                var currentUser = HttpContext.Current.Session["USER"] as UserModel;
                // When the edited account is the signed-in one, the session copy is replaced by
                // the submitted model so later requests see the new values without logging in
                // again.
                if (model.Id == currentUser.Id)
                {
                    HttpContext.Current.Session["USER"] = model;
                }
                responseModel.First = result;
                if (result) service.AddActionLog(new ActionLogModel { Actions = string.Format("{0}:\"{1}\"", Translate("Modify User Information"), model.Name), Ip = Utility.ClientTool.GetIpAddress(), Time = DateTime.Now, Type = "schedulingLog", Account = user.Id, UserName = user.Name });
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                responseModel.First = false;
                responseModel.Fourth = ex.Message;
            }
            ResponseWrite(responseModel);
        }

        /// <summary>
        /// Lets the signed-in user change their own basic information through the JSON in "data". A
        /// model whose Id differs from the session user's Id is refused.
        /// </summary>
        private void ModifyBaseInfo(HttpRequest request, HttpResponse response)
        {
            var data = request.Params.Get("data");
            var user = JsonHelper.DeserializeObject<UserModel>(data);
            var responseModel = new ResponseModel();
            try
            {
                var service =
                    ServiceManager.GetByType(typeof (UserService)) as UserService;
                var curUser = HttpContext.Current.Session["USER"] as UserModel;
                // The && short-circuits: Modify is called only when the Ids match. Otherwise
                // result is false, nothing is saved and no log is written.
                var result = user.Id == curUser.Id && service.Modify(user);
                
                responseModel.First = result;
                if (result) service.AddActionLog(new ActionLogModel { Actions = string.Format("{0}:\"{1}\"", Translate("Modify User Information"), user.Name), Ip = Utility.ClientTool.GetIpAddress(), Time = DateTime.Now, Type = "schedulingLog", Account = curUser.Id, UserName = curUser.Name });
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                responseModel.Second = false;
                responseModel.Fourth = ex.Message;
            }
            ResponseWrite(responseModel);
        }

        /// <summary>
        /// Deletes the users whose ids are in the JSON array "data" and logs their names as one
        /// comma-joined string.
        /// </summary>
        private void Delete(HttpRequest request, HttpResponse response)
        {
            var responseModel = new ResponseModel();
            var data = request.Params.Get("data");
            var ids = JsonHelper.DeserializeObject<List<string>>(data);
            try
            {
                var service =
                    ServiceManager.GetByType(typeof (UserService)) as UserService;
                var sbName = new StringBuilder();
                // Names are gathered before DeleteById runs, because afterwards FindById would no
                // longer find the rows. Ids with no record are skipped in the name list but still
                // passed to the delete.
                foreach (var id in ids)
                {
                    var userModel = service.FindById(id);
                    if (userModel != null)
                        sbName.AppendFormat("{0},", userModel.Name); 
                }
                // Drops the trailing comma. For example, ids for Ann and Bob build "Ann,Bob," and
                // leave "Ann,Bob". With no names found the builder stays empty and nothing is
                // removed.
                if (sbName.Length > 0)
                    sbName.Remove(sbName.Length - 1, 1);
                // The log entry is added only after a successful delete, and it uses the session
                // user for Account and UserName.
                var result = service.DeleteById(ids);
                responseModel.First = result;
                var curUser = HttpContext.Current.Session["USER"] as UserModel;
                if (result) service.AddActionLog(new ActionLogModel { Actions = string.Format("{0}:\"{1}\"", Translate("Delete User"), sbName.ToString()), Ip = Utility.ClientTool.GetIpAddress(), Time = DateTime.Now, Type = "schedulingLog", Account = curUser.Id, UserName = curUser.Name });
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                responseModel.First = false;
            }
            ResponseWrite(responseModel);
        }

        /// <summary>
        /// Deletes users by account name, taken from the comma-separated "accounts" parameter
        /// instead of JSON. For example, "u1,u2" becomes the list ["u1","u2"].
        /// </summary>
        private void DeleteByName(HttpRequest request, HttpResponse response)
        {
            var responseModel = new ResponseModel();
            var data = request.Params.Get("accounts");
            var ids = new List<string>();
            // Split keeps empty pieces, so "u1,,u2" gives three entries, one of them empty, and
            // all are passed to DeleteByAccounts.
            ids.AddRange(data.Split(','));
            try
            {
                var service =
                    ServiceManager.GetByType(typeof (UserService)) as UserService;
                var sbName = new StringBuilder();
                // Each account gets a comma appended. For example, ["u1","u2"] produces "u1,u2,"
                // in the log text.
                foreach (var id in ids)
                {
                    sbName.AppendFormat("{0},", id);
                }
                var result = service.DeleteByAccounts(ids);
                responseModel.First = result;
                // This log entry sets no Account or UserName, unlike the other handlers, so it
                // records only the action text, IP, time and type.
                if (result) service.AddActionLog(new ActionLogModel { Actions = string.Format("{0}:\"{1}\"", Translate("Delete User"), sbName.ToString()), Ip = Utility.ClientTool.GetIpAddress(), Time = DateTime.Now, Type = "schedulingLog" });
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                responseModel.First = false;
            }

            ResponseWrite(responseModel);
        }

        /// <summary>
        /// Returns one page of users for a paged grid. "start" is the row offset, "limit" the page
        /// size, "sort" the ordering, and "state" and "name" optional filters. Third carries the
        /// total number of matching rows.
        /// </summary>
        private void GetPage(HttpRequest request, HttpResponse response)
        {
            var sdata = string.Empty;
            // Defaults apply when a parameter is absent or empty: offset 0 and page size 1. A
            // non-numeric value makes Convert.ToInt32 throw before the try block.
            var pagnum = 1;
            sdata = request.Params.Get("page");
            if (!string.IsNullOrEmpty(sdata))
                pagnum = Convert.ToInt32(sdata);
            var pagnuml = 0;
            sdata = request.Params.Get("start");
            if (!string.IsNullOrEmpty(sdata))
                pagnuml = Convert.ToInt32(sdata);
            var pagsize = 1;
            sdata = request.Params.Get("limit");
            if (!string.IsNullOrEmpty(sdata))
                pagsize = Convert.ToInt32(sdata);
            var orderfield = string.Empty;
            var ordertype = string.Empty;
            // FindSorter splits the "sort" parameter into a field and a direction, which are
            // passed on to FindUserPage.
            FindSorter(request.Params.Get("sort"), out orderfield, out ordertype);
            var where = new StringBuilder();
            var state = -1;
            // A missing or non-integer "state" becomes -1, which means no state filter. Because of
            // TryParse, only an integer is ever formatted into the SQL text.
            if (!int.TryParse(request.Params.Get("state"), out state)) state = -1;
            if (state != -1)
                where.AppendFormat("state ='{0}' and ", state);
            var name = request.Params.Get("name");
            if (!string.IsNullOrEmpty(name))
                where.Append("(name like concat('%',@name,'%') OR account like concat('%',@name,'%')) and ");
            // Every clause ends in "and ", so the last four characters are cut. For example,
            // "state ='1' and (name ...) and " becomes "state ='1' and (name ...) ". An empty
            // builder is left empty, which means no filter.
            if (where.Length > 4)
                where.Remove(where.Length - 4, 4);
            // All three parameters are always built, even when the name filter is not in the
            // clause. In that case @name simply goes unused by the query.
            var dbParameters = new[]
                {
                    DbHelper.MakeInParameter("@name", DbType.String, 50, name),
                    DbHelper.MakeInParameter("@start", DbType.Int32, 20, pagnuml),
                    DbHelper.MakeInParameter("@limit", DbType.Int32, 20, pagsize)
                };
            var responseModel = new ResponseModel();
            try
            {
                var recordcount = 0;
                var service =
                    ServiceManager.GetByType(typeof(UserService)) as UserService;
                // FindUserPage takes the offset and size directly, and it returns the unpaged
                // match count through recordcount for the grid's pager.
                var users = service.FindUserPage(pagnuml, pagsize, orderfield,
                                                         ordertype, where.ToString(), dbParameters,
                                                         out recordcount);
                responseModel.First = true;
                responseModel.Second = users;
                responseModel.Third = recordcount;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                responseModel.First = false;
                responseModel.Fourth = ex.Message;
            }
            ResponseWrite(responseModel);
        }

        /// <summary>
        /// Returns the roles of the user named by "userId", passed as-is and possibly null. Unlike
        /// the other handlers, an exception here is returned in Fourth but not logged.
        /// </summary>
        private void GetRole(HttpRequest request, HttpResponse response)
        {
            var userid = request.Params.Get("userId");
            var responseModel = new ResponseModel();
            try
            {
                var service =
                    ServiceManager.GetByType(typeof (UserService)) as UserService;
                responseModel.Second = service.FindRole(userid);
                responseModel.First = true;
            }
            catch (Exception ex)
            {
                responseModel.First = false;
                responseModel.Fourth = ex.Message;
            }
            ResponseWrite(responseModel);
        }

        /// <summary>
        /// Returns the groups of the user named by "userId". Error handling follows the other read
        /// handlers.
        /// </summary>
        private void getGroup(HttpRequest request, HttpResponse response)
        {
            var userid = request.Params.Get("userId");
            var responseModel = new ResponseModel();
            try
            {
                var service =
                    ServiceManager.GetByType(typeof (UserService)) as UserService;
                responseModel.Second = service.FindGroup(userid);
                responseModel.First = true;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                responseModel.First = false;
                responseModel.Fourth = ex.Message;
            }
            ResponseWrite(responseModel);
        }

        /// <summary>
        /// Changes the signed-in user's own password after checking the new password's strength and
        /// the old password. The session is refreshed on success.
        /// </summary>
        private void ModifyMyPassword(HttpRequest request, HttpResponse response)
        {
            var oldPassword = request.Params.Get("oldPassword");
            var newPassword = request.Params.Get("newPassword");
            var userModel = HttpContext.Current.Session["USER"] as UserModel;
            var userAccount = userModel.Account;
            var responseModel = new ResponseModel();
            // The strength check runs first and seeds First and Fourth with its result and
            // message. A weak password skips the rest and returns that message.
            var checkPwdRsl = UserPasswordVerifyAdapter.PasswordStrength(this, newPassword);
            responseModel.Fourth = checkPwdRsl.MSG;
            responseModel.First = checkPwdRsl.RSL;
            if (checkPwdRsl.RSL)
            {
                try
                {
                    //首先判断是否使用的是系统用户
                    if (SystemUserConfiguration.HasAccount(userAccount))
                    {
                        var user = SystemUserConfiguration.Validate(userAccount, oldPassword);
                        if (user != null)
                        {
                            bool rs = SystemUserConfiguration.ChangePasswordByAccount(userAccount, newPassword);
                            if (rs)
                            {
                                //重新赋值session
                                HttpContext.Current.Session["USER"] = SystemUserConfiguration.Validate(userAccount, newPassword);
                            }
                            responseModel.First = rs;
                        }
                        else
                        {
                            responseModel.Fourth = "Original password is incorrect";
                            responseModel.First = false;
                        }
                    }
                    else
                    {
                        var service =
                       ServiceManager.GetByType(typeof (UserService)) as UserService;
                        var user = service.FindByLoginId(userAccount);
                        // The old password is compared with the stored Password property as-is. A
                        // mismatch returns "Original password is incorrect" and changes nothing.
                        if (user.Password == oldPassword)
                        {
                            var result = service.ModifyPassword(userAccount, newPassword);
                            responseModel.First = result;
                            if (result)//如果修改成功 则修改session
                            {
                                // The session copy gets the new password passed through
                                // EncryptHelper.Encrypt before it replaces the old session entry,
                                // so it matches what a fresh load would hold.
                                user.Password = EncryptHelper.Encrypt(newPassword);
                                HttpContext.Current.Session.Remove("USER");
                                HttpContext.Current.Session.Add("USER",user);
                            }
                        }
                        else
                        {
                            responseModel.Fourth = "Original password is incorrect";
                            responseModel.First = false;
                        }
                    }

                }
                catch (Exception ex)
                {
                    nlog.Error(ex);
                    responseModel.First = false;
                    responseModel.Fourth = ex.Message;
                }
            }
            ResponseWrite(responseModel);
        }

        /// <summary>
        /// An administrator version of the password change: the account comes from the "account"
        /// parameter instead of the session. It still requires the correct old password, and it
        /// never touches the session.
        /// </summary>
        private void ModifyPassword(HttpRequest request, HttpResponse response)
        {
            var oldPassword = request.Params.Get("oldPassword");
            var newPassword = request.Params.Get("newPassword");
            var userAccount = request.Params.Get("account");
            var responseModel = new ResponseModel();
            var checkPwdRsl = UserPasswordVerifyAdapter.PasswordStrength(this, newPassword);
            responseModel.Fourth = checkPwdRsl.MSG;
            responseModel.First = checkPwdRsl.RSL;
            if (checkPwdRsl.RSL)
            {
                try
                {
                    // The same split as in ModifyMyPassword: accounts known to
                    // SystemUserConfiguration are validated and changed there, and others through
                    // UserService.
                    if (SystemUserConfiguration.HasAccount(userAccount))
                    {
                        var user = SystemUserConfiguration.Validate(userAccount, oldPassword);
                        if (user != null)
                            responseModel.First = SystemUserConfiguration.ChangePasswordByAccount(userAccount,newPassword);
                        else
                        {
                            responseModel.Fourth = "Original password is incorrect";
                            responseModel.First = false;
                        }
                    }
                    else
                    {
                        var service =
                       ServiceManager.GetByType(typeof(UserService)) as UserService;
                        var user = service.FindByLoginId(userAccount);
                        if (user.Password == oldPassword)
                            responseModel.First = service.ModifyPassword(userAccount, newPassword);
                        else
                        {
                            responseModel.Fourth = "Original password is incorrect";
                            responseModel.First = false;
                        }
                    }

                }
                catch (Exception ex)
                {
                    nlog.Error(ex);
                    responseModel.First = false;
                    responseModel.Fourth = ex.Message;
                }
            }
            ResponseWrite(responseModel);
        }

        /// <summary>
        /// Writes a bare true or false to say whether "account" is already in use, checking the
        /// system users first and then the database.
        /// </summary>
        private void IsUserAccountExist(HttpRequest request, HttpResponse response)
        {
            var account = request.Params.Get("account");
            bool isExist = true;
            try
            {
                // A system account answers true at once, without a database lookup.
                isExist = SystemUserConfiguration.HasAccount(account);
                if (isExist)
                { 
                    response.Write(true);
                    return; 
                }
                var service =
                    ServiceManager.GetByType(typeof(UserService)) as UserService;
                var user = service.FindByLoginId(account);
                if (user != null)
                    response.Write(true);
                else
                    response.Write(false);
            }
            catch(Exception ex)
            {
                nlog.Error(ex);
                // On any error the answer is also true, the same as for an existing account, so a
                // failed check never reports the account as free.
                response.Write(true);
            }
        }

        /// <summary>
        /// Writes a bare true or false to say whether the display name "name" is already taken. It
        /// follows the same order and error rule as IsUserAccountExist: system users first, then
        /// the database, and true on error.
        /// </summary>
        private void IsUserNameExist(HttpRequest request, HttpResponse response)
        {
            var name = request.Params.Get("name");
            var isExist = true;
            try
            {
                //验证系统用户名称
                isExist = SystemUserConfiguration.HasName(name);
                if (isExist)
                {
                    response.Write(true);
                    return;
                }
                var service =
                    ServiceManager.GetByType(typeof(UserService)) as UserService;
                var user = service.FindByName(name);
                if (user != null)
                    response.Write(true);
                else
                    response.Write(false);
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                response.Write(true);
            }
        }

        /// <summary>
        /// Reports in First whether the signed-in user's account is a system account. For any other
        /// account First is not assigned here, and a missing session user ends in the catch with
        /// First false.
        /// </summary>
        private void AuthUser(HttpRequest request, HttpResponse response)
        {
            var responseModel = new ResponseModel();
            try
            {
                var model = HttpContext.Current.Session["USER"] as UserModel;
                if (SystemUserConfiguration.HasAccount(model.Account))
                {
                    responseModel.First = true;
                }
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                responseModel.First = false;
                responseModel.Fourth = ex.Message;
            }
            ResponseWrite(responseModel);
        }

        /// <summary>
        /// Builds a text/value list of users for a drop-down, and wraps it in a JSONP callback when
        /// asked. Which users appear depends on who is signed in.
        /// </summary>
        private void UserCombo(HttpRequest request, HttpResponse response)
        {
            IList<UserModel> list = new List<UserModel>();
            try
            {
                var service =ServiceManager.GetByType(typeof(UserService)) as UserService;
                var curUser = HttpContext.Current.Session["USER"] as UserModel;
                // A system account sees every user plus a leading "none" entry with an empty Id. A
                // user with PermissionAdViewOthers sees every user without it. Anyone else sees
                // only themself.
                if (SystemUserConfiguration.HasAccount(curUser.Account))
                {
                    list = service.FindAll();
                    list.Insert(0, new UserModel { Id = string.Empty, Name = "none" });
                }
                else if (PermissionAdViewOthers(curUser))
                {
                    list = service.FindAll();
                }
                else
                {
                    list.Add(curUser);
                }
            }
            catch
            {

            }
            var comboList = new List<TextValueComboItemModel>();
            // Each user becomes one item, with Name as the shown Text and Id as the Value.
            foreach (var item in list)
            {
                var comboItem = new TextValueComboItemModel();
                comboItem.Text = item.Name;
                comboItem.Value = item.Id;
                comboList.Add(comboItem);
            }
            var responseModel = new ResponseModel();
            responseModel.First = true;
            responseModel.Second = comboList;
            var data = JsonHelper.SerializeObject(responseModel);
            var callback = request.Params.Get("callback");
            // The callback wraps the JSON only when it passes IsCallbackName. For example,
            // "cb.done" gives "cb.done({...})", while a name that fails the pattern gets plain
            // JSON.
            if (!string.IsNullOrEmpty(callback) && IsCallbackName(callback))
                data = callback + "(" + data + ")";
            response.Write(data);
        }

        /// <summary>
        /// Accepts dotted identifier chains only. Each segment starts with a letter, "_" or "$" and
        /// then holds letters, digits, "_" or "$". So "jQuery1_2" and "a.b" match, but "a.b()",
        /// "1cb" or an empty string do not.
        /// </summary>
        private static bool IsCallbackName(string callback)
        {
            return Regex.IsMatch(callback, @"^[A-Za-z_$][A-Za-z0-9_$]*(\.[A-Za-z_$][A-Za-z0-9_$]*)*$");
        }

        #endregion
    }
}
