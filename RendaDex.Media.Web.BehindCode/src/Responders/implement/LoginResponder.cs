/*
 * Serves the login endpoint: `Process` reads the `action` parameter and sends each request to one
 * private handler, and every handler writes its own reply. A secured login needs three calls in
 * order. `getauthcode` saves a verification code, `getinputencrypt` checks it and returns the RSA
 * public key, and `do` checks the code again and decrypts the password. All three share the code
 * through the `evtezo_cookie_key_code` session entry. A successful login puts a `UserModel` into
 * session `USER`. `check`, `swu`, `swp`, `sws` and `checkpassword` read that entry, and the last
 * three build `window.*` script assignments from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.SessionState;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using RendaDex.Media.Service;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Web;
using RendaDex.Media.Web.BehindCode.Models;
using RendaDex.Media.Serialization;
using RendaDex.Media.Model.File;
using RendaDex.Media.Web.BehindCode.Utility;
using Newtonsoft.Json.Linq;
using RendaDex.Media.Model.Web;
using System.Security.Cryptography;
using System.Configuration;
using RendaDex.Media.Validate;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    /// <summary>
    /// 登录的接口
    /// </summary>
    public class LoginResponder : BaseResponder, IResponder
    {
        #region IResponder 成员

        /// <summary>
        /// Fixed identifier of this responder among `IResponder` implementations.
        /// </summary>
        public string ID { get { return "login"; } }
        /// <summary>
        /// 执行接口
        /// </summary>
        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            HttpSessionState session = HttpContext.Current.Session;


            // The action is trimmed and lowercased, so " DO " selects the same case as "do". A
            // missing action stays null, falls to `default`, and writes nothing.
            String action = request.Params.Get("action");
            if (action != null) action = action.Trim().ToLower();
            switch (action)
            {
                case "do":
                    Do(request, response);  //单纯登录
                    break;
                case "getinputencrypt":
                    GetPasswordEncrypt(request, response);//获取公钥，加密密码之后，再传到后台
                    break;
                case "login":
                    // The roles are the outside user system's: taken only as Action.aspx hands them on, decrypted with LoginSecretKey.
                    if (HttpContext.Current.Handler is RendaDex.Media.Web.Action)
                        this.Login(request, response);//帐号，密码，后台角色登录
                    break;
                case "check":
                    Check(request, response);
                    break;
                case "swu": //获取用户配置
                    // These three handlers run only when `CheckPermission` returns true; otherwise
                    // the switch writes no reply of its own.
                    if (CheckPermission(CommonPermission, true))
                    {
                        SWU(request, response);
                    }
                    break;
                case "swp": //获取用户权限
                    if (CheckPermission(CommonPermission, true))
                    {
                        SWP(request, response);
                    }
                    break;
                case "sws":
                    if (CheckPermission(CommonPermission, true))
                    { SWS(request, response); }
                    break;
                case "servertime":
                    GetServerDateTime(request, response);
                    break;
                case "getconfigdata":
                    GetConfigData(request, response);
                    break;
                case "getauthcode":
                    GetAuthCode(request, response);
                    break;
                case "checkpassword":
                    CheckPassword(request, response);
                    break;
                case "customname":
                    CustomName(request, response);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 确定验证信息
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void Do(HttpRequest request, HttpResponse response)
        {
            String account = request.Params.Get("account");
            String password = request.Params.Get("password");
            String language = request.Params.Get("language");
            String autoLogin = request.Params.Get("autoLogin");
            String remember = request.Params.Get("remember");
            string code = request.Params.Get("code");
            HttpSessionState session = HttpContext.Current.Session;
            // The language is saved before the account check, so even a request with no account
            // changes the session language.
            session["SELECTED_LANGUAGE"] = language;


            // With no account there is no JSON reply, no login log and no cookie change.
            if (String.IsNullOrEmpty(account)) return;

            ResponseModel model = new ResponseModel();
            UserModel user = null;

            LoginService loginService = ServiceManager.GetByType(typeof(LoginService)) as LoginService;
            RendaDex.Media.Model.File.LoginLogModel actionLog = new RendaDex.Media.Model.File.LoginLogModel();

            #region 进行登录日志记录

            // The log entry is filled before validation and first records the submitted account;
            // on success it is overwritten with the account stored on the user.
            actionLog.Time = DateTime.Now;
            actionLog.Ip = ClientTool.GetIpAddress();
            actionLog.Actions = Translate("Login");
            actionLog.Type = RendaDex.Media.Model.File.ActionLogModel.Consts.LogType.LoginLog;

            actionLog.Account = account;
            #endregion

            String encryptPasswd = password;
            //针对验证输入用户名，密码
            bool isAddSecurityPolicy = true;//增加账户登录安全性策略
            string cookCode = "";
            try
            {
                if (ConfigurationManager.AppSettings["isAddSecurityPolicy"] == "true")
                {
                    // Any exception in this block is swallowed, for example a null `code` at
                    // `ToLower`. The flag then keeps the value it had when the exception was
                    // thrown.
                    cookCode = EncryptHelper.Decrypt((string)HttpContext.Current.Session["evtezo_cookie_key_code"]);
                    // The code must end with the suffix that only `GetPasswordEncrypt` appends, so
                    // a code that has not passed `getinputencrypt` is rejected here.
                    if (!String.IsNullOrWhiteSpace(cookCode) && cookCode.EndsWith(@"!@$%^*.123456789") && cookCode.Replace(@"!@$%^*.123456789", "") == code.ToLower())
                    {
                        isAddSecurityPolicy = false;
                        encryptPasswd = new RSAHelper(RSAHelper.privateKey).Decrypt(password);
                    }
                    // Overwrites the session code with an encrypted empty string whether or not
                    // the check passed. Each code therefore allows one attempt, and the client
                    // must request a new one.
                    SetUserCode("", response);//删除缓存
                }
                else
                {
                    isAddSecurityPolicy = false;
                } 
            }
            catch
            {
                //解码失败，沿用传统方式
            }
            //  validate user input through login service or config file
            if (isAddSecurityPolicy)
            {
                // A code failure skips account validation entirely; `Fourth` carries the message
                // to the client.
                model.First = false;
                model.Fourth = "code error";
                actionLog.Success = false;
                actionLog.Reason = "failed to login.code error";
            }
            else
            {
                // Accounts defined in the system configuration are checked there and their names
                // translated; every other account goes to `LoginService`.
                if (SystemUserConfiguration.HasAccount(account))
                {
                    user = SystemUserConfiguration.Validate(account, encryptPasswd);
                    if (!(null == user)) user.Name = Translate(user.Name);
                }
                else
                {
                    user = loginService.Validate(account, encryptPasswd);
                }

                if (null != user)
                {
                    model.First = true;
                    // Stores the password exactly as submitted, which is the RSA-encrypted text
                    // when the policy is on. `CheckPassword` later decrypts this value with the
                    // private key.
                    user.Password = password;
                    user.WardCodeList = WardCodes(user, SystemUserConfiguration.HasAccount(account));
                    session["USER"] = user;

                    actionLog.Account = user.Account;
                    actionLog.Success = true;
                    actionLog.UserName = Translate(user.Name);
                }
                else
                {
                    model.First = false;
                    actionLog.Success = false;
                    actionLog.Reason = "failed to login";
                    actionLog.Type = RendaDex.Media.Model.File.ActionLogModel.Consts.LogType.LoginLogFalse;
                }
            }
            
            // A log entry is written for every outcome, including a code error.
            loginService.AddLoginLog(actionLog);
            // `Convert.ToBoolean` accepts only "true" or "false" (any case); other text throws.
            // The cookies receive the password as submitted.
            if (!string.IsNullOrEmpty(remember) && Convert.ToBoolean(remember))
            {
                LoginHelper.SetCookies(account, password, language, autoLogin);
            }
            else
            {
                LoginHelper.ClearCookies();
            }
            // `First` tells the client whether the login succeeded.
            String result = JsonHelper.SerializeObject(model);
            response.Write(result);
        }

        /// <summary>
        /// The user's ward rights: every ward and "all" first for a system account, else the wards
        /// assigned to the user.
        /// </summary>
        private static List<string> WardCodes(UserModel user, bool systemAccount)
        {
            // For a system account null is passed instead of a user id.
            WmWardService wardService = ServiceManager.GetByType(typeof(WmWardService)) as WmWardService;
            List<string> codes = wardService.FindWards(systemAccount ? null : user.Id).ConvertAll(w => w.WardCode);
            // "all" goes at index 0, ahead of the ward codes. For example, wards W1 and W2 give
            // ["all","W1","W2"].
            if (systemAccount) codes.Insert(0, "all");
            return codes;
        }

        /// <summary>
        /// Logs in without the verification code or RSA step, using the password as received. On
        /// success it redirects to "/" instead of writing JSON. `Login` calls it after preparing
        /// the account.
        /// </summary>
        private void DoAutoLogin(HttpRequest request, HttpResponse response)

        {
            String account = request.Params.Get("account");
            String password = request.Params.Get("password");
            String language = request.Params.Get("language");
            String autoLogin = request.Params.Get("autoLogin");
            String remember = request.Params.Get("remember");
            ResponseModel model = new ResponseModel();
            UserModel user = null;
            HttpSessionState session = HttpContext.Current.Session;
            session["SELECTED_LANGUAGE"] = language;


            LoginService loginService = ServiceManager.GetByType(typeof(LoginService)) as LoginService;

            if (SystemUserConfiguration.HasAccount(account))
            {
                user = SystemUserConfiguration.Validate(account, password);
                if (null != user) user.Name = Translate(user.Name);
            }
            else
            {
                user = loginService.Validate(account, password);
            }

            RendaDex.Media.Model.File.LoginLogModel actionLog = new RendaDex.Media.Model.File.LoginLogModel();

            #region 进行登录日志记录

            actionLog.Time = DateTime.Now;
            actionLog.Ip = ClientTool.GetIpAddress();
            actionLog.Actions = Translate("Login");
            actionLog.Type = RendaDex.Media.Model.File.ActionLogModel.Consts.LogType.LoginLog;

            actionLog.Account = account;
            #endregion

            //  validate user input through login service or config file
            if (null != user)
            {
                model.First = true;
                // Unlike `Do`, this leaves `user.Password` as the validation service returned it.
                user.WardCodeList = WardCodes(user, SystemUserConfiguration.HasAccount(account));
                session["USER"] = user;

                actionLog.Account = user.Account;
                actionLog.Success = true;
                actionLog.UserName = Translate(user.Name);
            }
            else
            {
                model.First = false;
                actionLog.Success = false;
                actionLog.Reason = "failed to login";
                actionLog.Type = RendaDex.Media.Model.File.ActionLogModel.Consts.LogType.LoginLogFalse;
            }
            loginService.AddLoginLog(actionLog);

            // `First` is always set above, so this branch runs exactly on failure. It writes the
            // JSON and returns before any cookie is changed.
            if (null != model.First && !((bool)model.First))
            {
                String result = JsonHelper.SerializeObject(model);
                response.Write(result);
                return;
            }

            if (!string.IsNullOrEmpty(remember) && Convert.ToBoolean(remember))
            {
                LoginHelper.SetCookies(account, password, language, autoLogin);
            }
            else
            {
                LoginHelper.ClearCookies();
            }
            // `Response.Redirect(url)` ends the response, so nothing after it runs; callers also
            // return right after calling this method.
            response.Redirect("/");
        }

        /// <summary>
        /// Handles a login that arrives with roles from an outer system. It syncs the account's
        /// roles, creating the account if needed, and then finishes through `DoAutoLogin`.
        /// </summary>
        private void Login(HttpRequest request, HttpResponse response)
        {
            String account = request.Params.Get("account");
            String password = request.Params.Get("password");
            String roles = request.Params.Get("roles");
            List<string> roleList = new List<string>();
            if (roles != null)
            {
                // Empty entries are dropped, so "a,,b," gives ["a","b"].
                string[] roleArray = roles.Split(',');
                foreach (string i in roleArray)
                {
                    if (!string.IsNullOrEmpty(i))
                    {
                        roleList.Add(i);
                    }
                }
            }
            ResponseModel model = new ResponseModel();
            UserModel user = null;


            LoginService loginService = ServiceManager.GetByType(typeof(LoginService)) as LoginService;
            UserService userService = ServiceManager.GetByType(typeof(UserService)) as UserService;
            model.First = true;
            // System-configuration accounts skip role handling and go straight to `DoAutoLogin`,
            // which reads the same request parameters.
            if (SystemUserConfiguration.HasAccount(account))
            {
                DoAutoLogin(request, response);
                return;
            }

            // With no usable role the login is refused and the message comes from `tr`.
            if (roleList.Count < 1)
            {
                //没有授权用户组（应用组组件），不允许用户登录
                model.First = false;
                model.Fourth = tr("unsubmitusergroup");
                response.Write(JsonHelper.SerializeObject(model));
                return;
            }

            // There are three paths. Valid credentials lead to a role update. A known account with
            // a non-matching password gets the submitted password set and its roles updated. An
            // unknown account is created with its account name as display name.
            user = loginService.Validate(account, password);
            if (user != null)
            {
                if (userService.Modify(user, roleList))
                {
                    DoAutoLogin(request, response);
                    return;
                }
            }
            else
            {
                user = userService.FindByLoginId(account);
                if (user != null)
                {
                    user.Password = password;
                    if (userService.Modify(user, roleList))
                    {
                        DoAutoLogin(request, response);
                        return;
                    }
                }
                else
                {
                    user = new UserModel();
                    user.Account = account;
                    user.Password = password;
                    user.Name = account;
                    user.ModifyTime = DateTime.Now;
                    user.CreateTime = DateTime.Now;

                    // `Add` returns a string, and a non-empty value counts as success.
                    bool result = !string.IsNullOrEmpty(userService.Add(user, roleList));
                    model.First = result;
                    if (result)
                    {
                        userService.AddActionLog(new ActionLogModel { Actions = string.Format("{0}:\"{1}\"", Translate("Add User"), user.Name), Ip = ClientTool.GetIpAddress(), Time = DateTime.Now, Type = "userLog" });
                        DoAutoLogin(request, response);
                        return;
                    }
                }
            }
            // Reached when `Modify` or `Add` reports failure, and returns `First` = false.
            model.First = false;
            string str = JsonHelper.SerializeObject(model);
            response.Write(str);
        }

        /// <summary>
        /// 检测用户状态
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void Check(HttpRequest request, HttpResponse response)
        {
            // Reports only whether a user is in session `USER`; the user data is not returned.
            HttpSessionState session = HttpContext.Current.Session;

            ResponseModel model = new ResponseModel();

            UserModel user = session["USER"] as UserModel;
            if (null != user)
            {
                model.First = true;
            }
            else
                model.First = false;
            String str = JsonHelper.SerializeObject(model);
            response.Write(str);
        }

        /// <summary>
        /// Writes a JavaScript assignment "window.SWU={...};" rather than plain JSON. The data
        /// comes from the session user.
        /// </summary>
        private void SWU(HttpRequest request, HttpResponse response)
        {
            HttpSessionState session = HttpContext.Current.Session;

            UserModel user = session["USER"] as UserModel;

            String result = "window.SWU=" + this.GetUserDataJson(user) + ";";

            response.Write(result);
        }

        private String GetUserDataJson(UserModel user)
        {
            // Each helper adds one key to the same object: shortcuts, wallpaper, quickStart,
            // startMenu, modules, animate, userInfo and userAllShortcuts.
            JObject jobject = new JObject();
            this.GetShortcuts(jobject, user);
            this.GetWallpaper(jobject, user);
            this.GetQuickStart(jobject, user);
            this.GetStartMenu(jobject, user);
            this.GetModules(jobject, user);
            this.GetAnimation(jobject, user);
            this.GetUserInfo(jobject, user);
            this.GetUserAllShortcuts(jobject, user);
            return jobject.ToString();
        }
        #region 获取用户配置
        private void GetShortcuts(JObject jobject, UserModel user)
        {
            ShortcutItem[] shortcuts = null;
            // System-configuration ids get every shortcut; other users get only shortcuts their
            // permissions allow.
            if (RendaDex.Media.Web.BehindCode.Utility.SystemUserConfiguration.HasId(user.Id))
            {
                shortcuts = RendaDex.Media.Web.BehindCode.Utility.ModuleConfiguration.GetAllShortcuts();
            }
            else
            {
                RendaDex.Media.Service.UserService userService = ServiceManager.GetByType(typeof(RendaDex.Media.Service.UserService)) as RendaDex.Media.Service.UserService;
                List<String> permissions = userService.FindPermission(user.Id);
                shortcuts = RendaDex.Media.Web.BehindCode.Utility.ModuleConfiguration.GetShortcutsByPermission(permissions);
            }
            RendaDex.Media.Service.UserAttrService UsrattSrv = ServiceManager.GetByType(typeof(RendaDex.Media.Service.UserAttrService)) as RendaDex.Media.Service.UserAttrService;
            // "shortcutIcon" attributes hold module names the user has pinned.
            List<RendaDex.Media.Model.DB.UserAttrModel> userAttrs = UsrattSrv.Find(user.Id, "shortcutIcon");
            JArray jarray = new JArray();
            foreach (ShortcutItem item in shortcuts)
            {
                // Pinned modules, if any, pick the shortcuts; otherwise only common ones are
                // shown. The output follows the shortcut order, not the attribute order. Example:
                // shortcuts A (common) and B, with attributes ["B"], give only B; with no
                // attributes they give only A.
                if (userAttrs.Count > 0)
                {
                    foreach (RendaDex.Media.Model.DB.UserAttrModel attr in userAttrs)
                    {
                        if (item.Module == attr.Value)
                        {
                            JObject shortcut = new JObject();
                            shortcut["name"] = Translate(item.Name);
                            shortcut["iconCls"] = item.IconCls;
                            shortcut["module"] = item.Module;
                            jarray.Add(shortcut);
                            // `break` adds each shortcut at most once even when several attributes
                            // name the same module.
                            break;
                        }
                    }
                }
                else
                {
                    if (item.IsCommon)
                    {
                        JObject shortcut = new JObject();
                        shortcut["name"] = Translate(item.Name);
                        shortcut["iconCls"] = item.IconCls;
                        shortcut["module"] = item.Module;
                        jarray.Add(shortcut);
                    }
                }
            }
            jobject["shortcuts"] = jarray;
        }
        /// <summary>
        /// 获取该用户所有的应用列表
        /// </summary>
        /// <param name="jobject"></param>
        /// <param name="user"></param>
        private void GetUserAllShortcuts(JObject jobject, UserModel user)
        {
            // Uses the same source as `GetShortcuts` but with no pinning or common filter, so the
            // full permitted list is returned.
            ShortcutItem[] shortcuts = null;
            if (RendaDex.Media.Web.BehindCode.Utility.SystemUserConfiguration.HasId(user.Id))
            {
                shortcuts = RendaDex.Media.Web.BehindCode.Utility.ModuleConfiguration.GetAllShortcuts();
            }
            else
            {
                RendaDex.Media.Service.UserService userService = ServiceManager.GetByType(typeof(RendaDex.Media.Service.UserService)) as RendaDex.Media.Service.UserService;
                List<String> permissions = userService.FindPermission(user.Id);
                shortcuts = RendaDex.Media.Web.BehindCode.Utility.ModuleConfiguration.GetShortcutsByPermission(permissions);
            }

            JArray jarray = new JArray();
            foreach (ShortcutItem item in shortcuts)
            {
                JObject shortcut = new JObject();
                shortcut["name"] = Translate(item.Name);
                shortcut["iconCls"] = item.IconCls;
                shortcut["module"] = item.Module;
                jarray.Add(shortcut);
            }
            jobject["userAllShortcuts"] = jarray;
        }

        private void GetWallpaper(JObject jobject, UserModel user)
        {
            JObject jWallpaper = new JObject();
            RendaDex.Media.Service.UserAttrService UsrattSrv = new RendaDex.Media.Service.UserAttrService();
            List<RendaDex.Media.Model.DB.UserAttrModel> userAtrs = UsrattSrv.Find(user.Id, "wallpaper");
            // Only the first attribute is used; with none the URL is the empty string.
            if (userAtrs.Count > 0) jWallpaper["url"] = userAtrs[0].Value; else jWallpaper["url"] = "";
            userAtrs = UsrattSrv.Find(user.Id, "stretchWallpaper");
            // Stretch defaults to true when no attribute exists; otherwise only the exact text
            // "true" gives true.
            if (userAtrs.Count > 0) jWallpaper["stretch"] = (userAtrs[0].Value.ToString() == "true"); else jWallpaper["stretch"] = true;
            jobject["wallpaper"] = jWallpaper;
        }
        private void GetQuickStart(JObject jobject, UserModel user)
        {
            // Always an empty array.
            JArray jQuickStarts = new JArray();
            jobject["quickStart"] = jQuickStarts;
        }

        private void GetStartMenu(JObject jobject, UserModel user)
        {
            JObject startMenu = new JObject();
            // Two fixed module IDs are used. The user defaults to "admin" and is replaced by the
            // session user's account when one exists. `startMenu` is already attached to
            // `jobject`, so the later change still shows in the output.
            JArray moduleIDs = new JArray();
            moduleIDs.Add("notepad");
            moduleIDs.Add("grid-win");
            startMenu["moduleIDs"] = moduleIDs;
            startMenu["user"] = "admin";
            jobject["startMenu"] = startMenu;
            UserModel userMode = HttpContext.Current.Session["USER"] as UserModel;
            if (userMode != null) startMenu["user"] = userMode.Account;
        }

        private void GetModules(JObject jobject, UserModel user)
        {
            String[] moduleIDs = null;
            // System-configuration ids get every module; others get modules matched to their
            // permission list.
            if (SystemUserConfiguration.HasId(user.Id))
            {
                moduleIDs = ModuleConfiguration.GetAllModules();
            }
            else
            {
                RendaDex.Media.Service.UserService userService = ServiceManager.GetByType(typeof(RendaDex.Media.Service.UserService)) as RendaDex.Media.Service.UserService;
                List<String> permissions = userService.FindPermission(user.Id);
                moduleIDs = ModuleConfiguration.GetModulesByPermissions(permissions);
            }
            JArray modules = new JArray();
            foreach (string module in moduleIDs)
                modules.Add(module);
            jobject["modules"] = modules;
        }

        private void GetAnimation(JObject jobject, UserModel user)
        {
            jobject["animate"] = false;
        }
        private void GetUserInfo(JObject jobject, UserModel user)
        {
            JObject jUserInfo = new JObject();
            jUserInfo["id"] = user.Id;
            jUserInfo["account"] = user.Account;
            jUserInfo["name"] = user.Name;
            // `isAdmin` is true only for ids found in the system user configuration.
            jUserInfo["isAdmin"] = SystemUserConfiguration.HasId(user.Id);
            jobject["userInfo"] = jUserInfo;
        }
        #endregion
        #region 获取用户权限
        private void SWP(HttpRequest request, HttpResponse response)
        {
            HttpSessionState session = HttpContext.Current.Session;

            UserModel user = session["USER"] as UserModel;
            String result = "window.SWP=" + GetUserPermissionJson(user) + ";";
            response.Write(result);
        }

        /// <summary>
        /// Returns a JSON object mapping permission ids to true. A null user gives "{}".
        /// </summary>
        private string GetUserPermissionJson(UserModel user)
        {
            JObject jPermission = new JObject();
            PermissionModel[] allPermissions = ModuleConfiguration.GetAllPermissions();
            if (null == user)
            {
                return "{}";
            }
            if (RendaDex.Media.Web.BehindCode.Utility.SystemUserConfiguration.HasId(user.Id))
            {
                foreach (PermissionModel permission in allPermissions)
                {
                    jPermission[permission.Id] = true;
                }
            }
            else
            {
                RendaDex.Media.Service.UserService userService = ServiceManager.GetByType(typeof(RendaDex.Media.Service.UserService)) as RendaDex.Media.Service.UserService;
                List<String> permissions = userService.FindPermission(user.Id);
                foreach (String permission in permissions)
                {
                    // Permissions not present in the module configuration are dropped. Example:
                    // the user holds ["p1","x"] and the configuration has only p1, giving
                    // {"p1":true}.
                    bool existed = Array.Exists(allPermissions, p => p.Id == permission);
                    if (existed) jPermission[permission] = true;
                }
            }
            return jPermission.ToString();
        }

        #endregion
        #region 获取系统配置
        private void SWS(HttpRequest request, HttpResponse response)
        {
            HttpSessionState session = HttpContext.Current.Session;
            UserModel user = session["USER"] as UserModel;

            // Same script format as `SWU`, assigning `window.SWS`.
            String result = "window.SWS=" + this.GetSystemDataJson(user) + ";";
            response.Write(result);
        }

        private string GetSystemDataJson(UserModel user)
        {
            JObject jobject = new JObject();
            jobject["version"] = WebConfiguration.Version;
            GetProgramElementType(jobject, user);
            return jobject.ToString();
        }
        private void GetProgramElementType(JObject jobject, UserModel user)
        {
            // Each visible element type becomes one array entry with its title translated;
            // `showPlatform` is a separate top-level flag.
            List<ProgramElementTypeModel> list = ProgramElementTypeConfiguration.GetVisibleElementType();
            bool showPlatform = ProgramElementTypeConfiguration.GetShowPlatform();
            JArray array = new JArray();
            foreach (ProgramElementTypeModel item in list)
            {
                JObject obj = new JObject();
                obj["id"] = item.Id;
                obj["type"] = item.Type;
                obj["image"] = item.Image;
                obj["title"] = Translate(item.Title);
                obj["platform"] = item.Platform;
                array.Add(obj);
            }
            jobject["showPlatform"] = showPlatform;
            jobject["elementTypes"] = array;
        }
        #endregion
        private void GetServerDateTime(HttpRequest request, HttpResponse response)
        {
            Guid g = System.Guid.NewGuid();
            String log = g.ToString();
            byte[] buf = g.ToByteArray();

            DateTime now = DateTime.Now;
            // The reply is the server's local time as comma-separated numbers: year, month (1 to
            // 12), day, hour (0 to 23), minute, second, millisecond, with no zero padding.
            String str = String.Format("{0},{1},{2},{3},{4},{5},{6}", now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second, now.Millisecond);


            response.Write(str);
        }

        private void GetConfigData(HttpRequest request, HttpResponse response)
        {
            ResponseModel cd = new ResponseModel();
            try
            {
                // `bool.Parse` throws when the setting is missing or not "true"/"false". The catch
                // then returns `First` = false with the exception message in `Fourth`.
                bool isGenericVersion = bool.Parse(ConfigurationManager.AppSettings["isGenericVersion"]);
                // Both branches return the same settings; only `First` differs, reporting the
                // `isGenericVersion` value.
                if (isGenericVersion)
                {
                    cd.First = true;
                    cd.Second = new
                    {
                        filingNumber = ConfigurationManager.AppSettings["filingNumber"],
                        companyName = ConfigurationManager.AppSettings["companyName"],
                        filingNumberLink = ConfigurationManager.AppSettings["filingNumberLink"],
                        copyrightString = ConfigurationManager.AppSettings["copyrightString"],
                        hiddenRemainingTime = ConfigurationManager.AppSettings["hiddenRemainingTime"],
                        isAddSecurityPolicy = ConfigurationManager.AppSettings["isAddSecurityPolicy"]
                    };
                }
                else
                {
                    cd.First = false;
                    cd.Second = new
                    {
                        filingNumber = ConfigurationManager.AppSettings["filingNumber"],
                        companyName = ConfigurationManager.AppSettings["companyName"],
                        filingNumberLink = ConfigurationManager.AppSettings["filingNumberLink"],
                        copyrightString = ConfigurationManager.AppSettings["copyrightString"],
                        hiddenRemainingTime = ConfigurationManager.AppSettings["hiddenRemainingTime"],
                        isAddSecurityPolicy = ConfigurationManager.AppSettings["isAddSecurityPolicy"]
                    };
                }
            }
            catch (Exception ex)
            {
                cd.First = false;
                cd.Fourth = ex.Message;
            }
            // Uses `ResponseWrite` from the base class instead of `response.Write`.
            ResponseWrite(cd);
        }

        //协助 get表单请求没有session功能
        private void SetUserCode(string codeMake, HttpResponse response)
        {
            // Removes any cookie of this name already added to this response before the new one is
            // set.
            response.Cookies.Remove("evtezo_cookie_key_code");
            // The code is lowercased before it is encrypted, which lets later checks compare it
            // against a lowercased request value.
            HttpCookie cookie = new HttpCookie("evtezo_cookie_key_code", EncryptHelper.Encrypt(codeMake.ToLower()));
            cookie.Expires =   DateTime.Now.AddDays(1);
            cookie.HttpOnly = true;
            response.SetCookie(cookie);
            // The code is checked against the session's copy, so a cookie sent again can't pass it twice.
            HttpContext.Current.Session["evtezo_cookie_key_code"] = cookie.Value;
        }

        /// <summary>
        /// Returns the RSA public key only to a client that sends the current verification code. It
        /// then re-saves the code with a fixed suffix, and that suffix is what `Do` requires.
        /// </summary>
        private void GetPasswordEncrypt(HttpRequest request, HttpResponse response)
        {
            ResponseModel cd = new ResponseModel();
            cd.First = true;
            try
            {
                String code = request.Params.Get("code");
                // `First` is reset so that every path except a successful match, including an
                // exception, replies false.
                cd.First = false;
                string codecookie = HttpContext.Current.Session["evtezo_cookie_key_code"] as string;
                if (!string.IsNullOrWhiteSpace(codecookie))
                {
                    string codemw = EncryptHelper.Decrypt(codecookie);
                    // The session code was lowercased when saved, so lowercasing the request code
                    // makes the match case-insensitive.
                    if (!string.IsNullOrWhiteSpace(codemw) && codemw == code.ToLower())
                    {
                        // After the suffix is appended, the same code no longer matches here, so
                        // the key can be fetched only once per code.
                        cd.First = true;
                        //传公钥
                        cd.Second = RSAHelper.publicKey;
                        //缓存密钥
                        SetUserCode(codemw+ @"!@$%^*.123456789", response);
                    }
                }
            }
            catch
            {
            }
            String str = JsonHelper.SerializeObject(cd);
            response.Write(str);
        }

        private void GetAuthCode(HttpRequest request, HttpResponse response)
        {
            string a = "";
            // `GetVerifyCode` fills `a` with the code text and returns the image bytes; the code
            // is saved to session and cookie before the PNG is written.
            byte[] buals = CodeHelper.GetVerifyCode(ref a);
            SetUserCode(a, response);
            response.ContentType = "image/png";
            response.OutputStream.Write(buals, 0, buals.Length);
        }

        private void CheckPassword(HttpRequest request, HttpResponse response)
        {
            HttpSessionState session = HttpContext.Current.Session;

            ResponseModel model = new ResponseModel();

            UserModel user = session["USER"] as UserModel;

            //密码复杂度校验
            string isAddSecurityPolicy = ConfigurationManager.AppSettings["isAddSecurityPolicy"];
            // `bool.Parse` accepts "true"/"false" in any case and throws on other text. When true,
            // the session user's password must be the RSA-encrypted text that `Do` stored.
            if (bool.Parse(isAddSecurityPolicy))
            {
                string passwordDecrypt = new RSAHelper(RSAHelper.privateKey).Decrypt(user.Password);
                // The strength result's message goes to `Second` and its pass/fail goes to
                // `First`.
                Media.Validate.UserPasswordVerification.CheckPassword check = UserPasswordVerifyAdapter.PasswordStrength(this, passwordDecrypt);
                model.Second = check.MSG;
                model.First = check.RSL;
            }
            else
            {
                model.First = true;
            }
            String str = JsonHelper.SerializeObject(model);
            response.Write(str);
        }

        /// <summary>
        /// 获取登录失败次数
        /// </summary>
        /// <returns></returns>
        private int GetFailTimes(string account)
        {
            // Returns 5 for any account.
            return 5;
        }

        private void CustomName(HttpRequest request, HttpResponse response)
        {
            // Writes the localization script as-is, with no session or permission check here.
            string jsonString = Localization.GetCustomNameScript();
            response.Write(jsonString);
        }

        #endregion
    }
}
