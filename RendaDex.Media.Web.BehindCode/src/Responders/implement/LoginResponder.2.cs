/*
 * Handles sign-in and the data the desktop client loads after it. Process lower-cases the "action"
 * parameter and dispatches. "do" checks the verification code issued by GetAuthCode, validates
 * against SystemUserConfiguration or LoginService, keeps a per-account failure count with a
 * two-hour lock, and stores the UserModel under session "USER". "login" creates or updates a user
 * with the submitted roles and then hands over to DoAutoLogin. Check, SWU, SWP and SWS read that
 * session entry; the last three emit JavaScript assignments to window.SWU, window.SWP and
 * window.SWS, built from module configuration filtered by the user's permissions and system.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Web;
using System.Web.SessionState;
using Newtonsoft.Json.Linq;

using RendaDex.Media.Model.Web;
using RendaDex.Media.Serialization;
using RendaDex.Media.Service;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Web.BehindCode.Utility;
using RendaDex.Media.Web.BehindCode.Models;
using System.Collections.Generic;
using System.Configuration;
using RendaDex.Media.Model.File;


namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    public class LoginResponder : BaseResponder, IResponder
    {
        public string ID
        {
            get
            {
                return "login";
            }
        }
        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            HttpSessionState session = HttpContext.Current.Session;

            string action = request.Params.Get("action");
            // A missing action stays null and matches no case, so nothing is written.
            if (action != null) action = action.Trim().ToLower();
            switch (action)
            {
                case "do":
                    Do(request, response);
                    break;
                case "login":
                    // The roles are the outside user system's: taken only as Action.aspx hands them on, decrypted with LoginSecretKey.
                    if (HttpContext.Current.Handler is RendaDex.Media.Web.Action)
                        this.Login(request, response);
                    break;
                case "check":
                    Check(request, response);
                    break;
                case "swu": // SouthWing User
                    SWU(request, response);
                    break;
                case "swp": // SouthWing Permission
                    SWP(request, response);
                    break;
                case "sws": // SouthWing System // 获取系统的数据
                    SWS(request, response);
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
                case "getsystem":
                    GetSystem(request, response);
                    break;
                case "customname":
                    CustomName(request, response);
                    break;
            }
        }

        /// <summary>
        /// CodeHelper.GetVerifyCode returns the image bytes and fills code through ref. The
        /// lower-cased code is encrypted and stored both in a one-day cookie and in the session,
        /// and Do checks the session copy. The image bytes are written straight to the output as
        /// PNG.
        /// </summary>
        private void GetAuthCode(HttpRequest request, HttpResponse response)
        {
            string code = "";
            byte[] byCode = CodeHelper.GetVerifyCode(ref code);
            // Drops any cookie of this name already queued on the response before the new one is
            // set.
            response.Cookies.Remove("southwing_cookie_key_code");
            HttpCookie cookie = new HttpCookie("southwing_cookie_key_code", EncryptHelper.Encrypt(code.ToLower()));
            cookie.Expires = DateTime.Now.AddDays(1);
            response.SetCookie(cookie);
            HttpContext.Current.Session["southwing_cookie_key_code"] = cookie.Value;
            response.ContentType = "image/png";
            response.OutputStream.Write(byCode, 0, byCode.Length);
        }
        /// <summary>
        /// Starts from every system and narrows the list for the given account. Super admins keep
        /// all of them. Other system accounts keep the systems named by
        /// ModuleConfiguration.GetSystemsByAllModules. Everyone else keeps only the systems their
        /// stored permissions reach.
        /// </summary>
        private void GetSystem(HttpRequest request, HttpResponse response)
        {
            string account = request.Params.Get("account");

            ResponseModel model = new ResponseModel();
            try
            {
                UserService userService = ServiceManager.GetByType(typeof(UserService)) as UserService;
                List<SystemModel> sysList = userService.GetAllSystems();
                
                if (SystemUserConfiguration.isSuperAdmin(account))
                {
                    
                }
                else if (SystemUserConfiguration.HasAccount(account))
                {
                    List<string> modulesList = ModuleConfiguration.GetSystemsByAllModules();
                    // The loop walks backwards so that removing sysList[i] does not shift items
                    // that have not yet been checked.
                    for (int i = sysList.Count - 1; i >= 0; i--)
                    {
                        if (!modulesList.Contains(sysList[i].key))
                        {
                            sysList.Remove(sysList[i]);
                        }
                    }
                }
                else
                {
                    // GetUserPermissionsList is called with null where Do passes the chosen
                    // system.
                    List<string> permissionList = userService.FindPermissionByAccount(account);
                    List<string> permissionsList = ModuleConfiguration.GetUserPermissionsList(null, permissionList);
                    List<string> systemList = ModuleConfiguration.GetSystemsByPermissions(permissionsList);
                    for (int i = sysList.Count - 1; i >= 0; i--)
                    {
                        if (!systemList.Contains(sysList[i].key))
                        {
                            sysList.Remove(sysList[i]);
                        }
                    }
                }
                
                model.First = true;
                model.Second = sysList;
            }
            catch (Exception e)
            {
                nlog.Error(e);
                model.First = false;
                model.Fourth = e.Message;
            }

            // Errors are logged and reported as First = false with the message in Fourth; on
            // success Second holds the remaining systems.
            ResponseWrite(model, false);
        }

        /// <summary>
        /// Full interactive sign-in. It checks the code, validates the user, checks that the user
        /// may enter the requested system, applies the failure count and lock, writes a login log
        /// entry, and sets or clears the remember-me cookies. The answer is always JSON, with
        /// Fourth carrying a status code on failure.
        /// </summary>
        private void Do(HttpRequest request, HttpResponse response)
        {
            string account = request.Params.Get("account");
            string password = request.Params.Get("password");
            string language = request.Params.Get("language");
            string system = request.Params.Get("system");
            string autoLogin = request.Params.Get("autoLogin");
            string remember = request.Params.Get("remember");
            string code = request.Params.Get("code");

            ResponseModel model = new ResponseModel();
            UserModel user = null;
            HttpSessionState session = HttpContext.Current.Session;
            // The chosen language is stored in the session before anything else, so it is set even
            // when sign-in fails.
            session["SELECTED_LANGUAGE"] = language;

            LoginService loginService = ServiceManager.GetByType(typeof(LoginService)) as LoginService;
            UserService userService = ServiceManager.GetByType(typeof(UserService)) as UserService;
            // The full system list stays whole for system accounts and is cut down below for
            // ordinary users.
            List<SystemModel> sysList = userService.GetAllSystems();
            LoginLogModel log = new LoginLogModel();
            log.Time = DateTime.Now;
            log.Ip = ClientTool.GetIpAddress();
            log.Actions = Translate("Login");
            log.Type = "loginLog";
            log.Account = account;
            bool hasSystemPermission = false;
            bool IsCode = true;//是否验证失败
            // The code is checked once, against the session's copy: a cookie sent again can't pass it.
            string cookie = session["southwing_cookie_key_code"] as string;
            session.Remove("southwing_cookie_key_code");
            // IsCode is true, meaning failure, when either side is missing or the decrypted stored
            // code differs. The stored code was lower-cased when issued, so the comparison ignores
            // the case of what was typed.
            IsCode = (cookie == null || code == null || EncryptHelper.Decrypt(cookie) != code.ToLower());
            UserLoginInfoModel info = new UserLoginInfoModel();
            info.Account = account;
            // The stored login info is read before validation; its PasswordErrorNumber and
            // ModifyTime drive the lock logic below.
            IList<UserLoginInfoModel> infolist = userService.FindUserLoginInfo(info);

            // A wrong code skips password validation and leaves the failure count untouched.
            if (IsCode)
            {
                model.First = false;
                model.Fourth = "code error";
                log.Success = false;
                log.Reason = "failed to login.code error";
            }
            else
            {
                if (SystemUserConfiguration.HasAccount(account))
                {
                    // System accounts are marked IsAdmin and get the code of every ward.
                    user = SystemUserConfiguration.Validate(account, password);
                    if (user != null)
                    {
                        user.Name = Translate(user.Name);
                        user.IsAdmin = true;
                        user.IsSuperAdmin = SystemUserConfiguration.isSuperAdmin(account);
                        var wardList = userService.FindAllWard();
                        user.WardCodeList = new List<string>();
                        if (wardList!=null && wardList.Count>0)
                        {
                            foreach (var item in wardList)
                            {
                                user.WardCodeList.Add(item.WardCode);   
                            }
                        }
                         // "all" is put first in the ward list even when no ward exists, so a
                         // system account's list always has at least that entry.
                         user.WardCodeList.Insert(0, "all");
                    }
                }
                else
                {
                    // Ordinary users get only their own wards, with no "all" entry, and the system
                    // list is cut down to what their permissions for the chosen system allow.
                    user = loginService.Validate(account, password);
                    if (user != null)
                    {
                        user.IsAdmin = false;
                        var wardList = userService.FindWard(user.Id);
                        user.WardCodeList = new List<string>();
                        if (wardList != null && wardList.Count > 0)
                        {
                            foreach (var item in wardList)
                            {
                                user.WardCodeList.Add(item.WardCode);
                            }
                        }
                        List<string> permissionList = userService.FindPermission(user.Id);
                        List<string> permissionsList = ModuleConfiguration.GetUserPermissionsList(system, permissionList);
                        List<string> systemList = ModuleConfiguration.GetSystemsByPermissions(permissionsList);
                        for (int i = sysList.Count - 1; i >= 0; i--)
                        {
                            if (!systemList.Contains(sysList[i].key))
                            {
                                sysList.Remove(sysList[i]);
                            }
                        }
                    }
                }

                // hasSystemPermission becomes true only if the requested system key is still in
                // sysList; a null system never matches.
                foreach (SystemModel systemModel in sysList)
                {
                    if (system != null && system.Equals(systemModel.key))
                    {
                        hasSystemPermission = true;
                        break;
                    }
                }

                // The session entry is set here, before the lock check, and is removed again below
                // if the account turns out to be locked.
                if (user != null && hasSystemPermission)
                {
                    user._System = system;
                    model.First = true;
                    session["USER"] = user;
                    log.Account = user.Id;
                    log.Success = true;
                    log.UserName = Translate(user.Name);
                    if (infolist != null && infolist.Count != 0)
                    {
                        // errorNum is the stored count of consecutive failures. Below 5, a good
                        // sign-in resets it to 0; for example, a stored 4 becomes 0 and the user
                        // is in.
                        int errorNum = string.IsNullOrEmpty(infolist[0].PasswordErrorNumber.ToString()) ? 0 : infolist[0].PasswordErrorNumber;
                        if (errorNum < 5)//小于五次登录成功直接将密码输入次数改为0
                        {
                            info.PasswordErrorNumber = 0;
                            userService.AddOrMotifyUserLoginInfo(info);
                        }
                        else//大于五次
                        {
                            // At 5 or more the account stays locked for two hours after the
                            // record's ModifyTime. For example, with ModifyTime 10:00 a correct
                            // password at 11:00 is refused until 12:00, while at 12:30 the count
                            // resets and sign-in goes ahead.
                            DateTime dt = infolist[0].ModifyTime;
                            DateTime dateTime = dt.AddHours(2);

                            if(dateTime < DateTime.Now)//登陆锁2个小时
                            {
                                info.PasswordErrorNumber = 0;
                                userService.AddOrMotifyUserLoginInfo(info);
                            }
                            else//该账户已被锁定
                            {
                                // A locked account loses the session user again and gets status
                                // "3", with the unlock time in Second.
                                session.Remove("USER");
                                model.First = false;
                                model.Fourth = "3";//statue “3” 账户被锁定
                                model.Second = "密码连续错误超过5次,请" + dateTime.ToString() + "后重试";
                                log.Success = false;
                                log.Reason = "密码连续错误超过5次,请" + dateTime.ToString() + "后重试";
                            }
                        }
                    }
                    else
                    {
                        // An account without a stored record gets one created with a count of 0.
                        info.PasswordErrorNumber = 0;
                        userService.AddOrMotifyUserLoginInfo(info);
                    }
                }
                else if (user != null && !hasSystemPermission)
                {
                    // Valid credentials without access to the chosen system put no user in the
                    // session and leave the failure count unchanged.
                    model.First = false;
                    log.Success = false;
                    log.Reason = "failed to login";
                    model.Fourth = "2";//statue “2” 是无该系统权限的意思
                }
                else
                {
                    model.First = false;
                    log.Success = false;
                    log.Reason = "failed to login";
                    model.Fourth = "1";//statue “1” 是登录失败的意思
                    // Failed validation raises the count; since the lock branch checks for 5 or
                    // more, the fifth failure in a row locks the account on the next attempt.
                    int num = 0;
                    if (infolist != null && infolist.Count != 0)
                    {
                        int errorNum = string.IsNullOrEmpty(infolist[0].PasswordErrorNumber.ToString()) ? 0 : infolist[0].PasswordErrorNumber;
                        if (errorNum < 5)
                        {
                            // The new count is the stored one plus 1; for example, 2 becomes 3 and
                            // 4 becomes 5.
                            num = string.IsNullOrEmpty(infolist[0].PasswordErrorNumber.ToString()) ? 1 : infolist[0].PasswordErrorNumber + 1;
                            info.PasswordErrorNumber = num;
                            userService.AddOrMotifyUserLoginInfo(info);
                        }
                        else
                        {
                            DateTime dt = infolist[0].ModifyTime;
                            DateTime dateTime = dt.AddHours(2);
                            // Once the two-hour window has passed, a failure starts the count
                            // again at 1 instead of raising it.
                            if (dateTime < DateTime.Now)
                            {
                                info.PasswordErrorNumber = 1;
                                userService.AddOrMotifyUserLoginInfo(info);
                            }
                            else
                            {
                                // While still locked, the count is not changed, and status "1" is
                                // replaced by "3" with the unlock time in Second.
                                model.Fourth = "3";
                                model.Second = "密码连续错误超过5次,请" + dateTime.ToString() + "后重试";
                            }
                        }
                    }
                    else
                    {
                        num = 1;
                        info.PasswordErrorNumber = num;
                        userService.AddOrMotifyUserLoginInfo(info);
                    }

                }
            }


            // A log entry is written for every outcome, including a wrong code.
            loginService.AddLoginLog(log);
            // The remember-me cookies are set or cleared whatever the outcome; "remember" must
            // parse as a boolean for cookies to be kept.
            if (!string.IsNullOrEmpty(remember) && Convert.ToBoolean(remember))
            {
                LoginHelper.SetCookies(account, password, system, language, autoLogin);
            }
            else
            {
                LoginHelper.ClearCookies();
            }

            string jsonString = JsonHelper.SerializeObject(model);
            response.Write(jsonString);
        }
        /// <summary>
        /// Signs in with account and password only: there is no verification code, no failure count
        /// and no system check. Success puts the user in the session and redirects to the site
        /// root; failure writes JSON and leaves the cookies alone. Login calls it after roles have
        /// been applied.
        /// </summary>
        private void DoAutoLogin(HttpRequest request, HttpResponse response)
        {
            string account = request.Params.Get("account");
            string password = request.Params.Get("password");
            string system = request.Params.Get("system");
            string language = request.Params.Get("language");
            string autoLogin = request.Params.Get("autoLogin");
            string remember = request.Params.Get("remember");

            ResponseModel model = new ResponseModel();
            UserModel user = null;
            HttpSessionState session = HttpContext.Current.Session;
            session["SELECTED_LANGUAGE"] = language;

            LoginService loginService = ServiceManager.GetByType(typeof(LoginService)) as LoginService;
            if (SystemUserConfiguration.HasAccount(account))
            {
                user = SystemUserConfiguration.Validate(account, password);
                // Only system-account names are translated here, as Do also does.
                if (user != null) user.Name = Translate(user.Name);
            }
            else
            {
                user = loginService.Validate(account, password);
            }

            LoginLogModel log = new LoginLogModel();
            log.Time = DateTime.Now;
            log.Ip = ClientTool.GetIpAddress();
            log.Actions = Translate("Login");
            log.Type = "loginLog";
            log.Account = account;
            if (user != null)
            {
                model.First = true;
                session["USER"] = user;
                log.Account = user.Id;
                log.Success = true;
                log.UserName = Translate(user.Name);
            }
            else
            {
                model.First = false;
                log.Success = false;
                log.Reason = "failed to login";
            }
            loginService.AddLoginLog(log);

            // First was set on both branches above, so this is true exactly when validation
            // failed.
            if (model.First != null && (bool)model.First == false)
            {
                string jsonString = JsonHelper.SerializeObject(model);
                response.Write(jsonString);
                return;
            }
            if (!string.IsNullOrEmpty(remember) && Convert.ToBoolean(remember))
            {
                LoginHelper.SetCookies(account, password, system, language, autoLogin);
            }
            else
            {
                LoginHelper.ClearCookies();
            }

            // Response.Redirect ends the response here, so nothing after it is written.
            response.Redirect("/");
        }

        /// <summary>
        /// Sign-in for users handed over from Action.aspx. System accounts go straight to
        /// DoAutoLogin. Others must bring at least one role. A user whose password validates has
        /// their roles updated; a known account whose password does not validate takes the
        /// submitted password and roles; an unknown account is created. Each path that succeeds
        /// ends in DoAutoLogin, and the rest fall through to a First = false JSON reply.
        /// </summary>
        private void Login(HttpRequest request, HttpResponse response)
        {
            string account = request.Params.Get("account");
            string password = request.Params.Get("password");
            string strRoles = request.Params.Get("roles");

            List<string> roles = new List<string>();// 要预先加上的角色。

            if (strRoles != null)
            {
                // Empty pieces are dropped; for example "a,,b" yields the roles a and b.
                foreach (string role in strRoles.Split(','))
                {
                    if (!string.IsNullOrEmpty(role))
                        roles.Add(role);
                }
            }

            ResponseModel model = new ResponseModel();
            UserModel user = null;
            LoginService loginService = ServiceManager.GetByType(typeof(LoginService)) as LoginService;
            UserService userService = ServiceManager.GetByType(typeof(UserService)) as UserService;

            // model is written only on the failure paths; the paths that succeed answer through
            // DoAutoLogin.
            model.First = true;
            if (SystemUserConfiguration.HasAccount(account))
            {
                this.DoAutoLogin(request, response);
            }
            else
            {
                if (roles.Count < 1)
                {
                    model.First = false;
                    model.Fourth = "未提交用户组！";
                    response.Write(JsonHelper.SerializeObject(model));
                    return;
                }

                user = loginService.Validate(account, password);
                if (user != null)
                {
                    if (userService.Modify(user, roles))
                    {
                        this.DoAutoLogin(request, response);
                        return;
                    }                    
                }
                else
                {
                    // An existing account whose password did not validate is given the submitted
                    // password along with the roles.
                    user = userService.FindByLoginId(account);
                    if (user != null)
                    {
                        user.Password = password;
                        if (userService.Modify(user, roles))
                        {
                            this.DoAutoLogin(request, response);
                            return;
                        }                        
                    }
                    else
                    {
                        // A new user is created with the account as both login and display name.
                        user = new UserModel();

                        user.Account = account;
                        user.Password = password;
                        user.Name = account;
                        user.ModifyTime = DateTime.Now;
                        user.CreateTime = DateTime.Now;

                        // Add returns a string, and any non-empty result counts as success.
                        bool bln = !string.IsNullOrEmpty(userService.Add(user, roles));
                        model.First = bln;
                        if (bln)
                        {
                            // Creating a user is also recorded as a "userLog" action-log entry
                            // before sign-in continues.
                            userService.AddActionLog(new ActionLogModel() { Actions = string.Format("{0}:\"{1}\"", Translate("Add User"), user.Name), Ip = ClientTool.GetIpAddress(), Time = DateTime.Now, Type = "userLog" });
                            this.DoAutoLogin(request, response);
                            return;
                        }            
                    }
                }

                // Reached when Modify or Add failed, so the client gets First = false.
                model.First = false;
                string jsonString = JsonHelper.SerializeObject(model);
                response.Write(jsonString);
            }
        }

        /// <summary>
        /// Reports in First whether the session holds a signed-in user; nothing else is checked.
        /// </summary>
        private void Check(HttpRequest request, HttpResponse response)
        {
            HttpSessionState session = HttpContext.Current.Session;
            ResponseModel model = new ResponseModel();
            UserModel user = session["USER"] as UserModel;
            if (user != null)
            {
                model.First = true;
            }
            else
            {
                model.First = false;
            }

            string jsonString = JsonHelper.SerializeObject(model);
            response.Write(jsonString);
        }

        /// <summary>
        /// Writes a JavaScript statement, not plain JSON, so the client can load it as a script
        /// that sets window.SWU.
        /// </summary>
        private void SWU(HttpRequest request, HttpResponse response)
        {
            HttpSessionState session = HttpContext.Current.Session;
            UserModel user = session["USER"] as UserModel;

            string text = "window.SWU=" + this.GetUserDataJson(user) + ";";
            response.Write(text);
        }

        /// <summary>
        /// 获得用户数据。
        /// </summary>
        /// <returns>字符串。</returns>
        private string GetUserDataJson(UserModel user)
        {
            // Each Get* call adds one key to the same object: shortcuts, wallpaper, quickStart,
            // startMenu, modules, animate, userInfo and userAllShortcuts.
            JObject userData = new JObject();
            this.GetShortcuts(userData, user);
            this.GetWallpaper(userData, user);
            this.GetQuickStart(userData, user);
            this.GetStartMenu(userData, user);
            this.GetModules(userData, user);
            this.GetAnimation(userData, user);
            this.GetUserInfo(userData, user);
            this.GetUserAllShortcuts(userData, user);
            return userData.ToString();
        }
        /// <summary>
        /// 获得桌面快捷工具图标。
        /// </summary>
        /// <returns>JSON 对象。</returns>
        private void GetShortcuts(JObject jobject, UserModel user)
        {
            ShortcutItem[] allShortcuts = null;
            // Users whose Id SystemUserConfiguration knows get every shortcut of their current
            // system; others get those their permissions for that system allow.
            if (SystemUserConfiguration.HasId(user.Id))
            {
                allShortcuts = ModuleConfiguration.GetAllShortcuts(user._System);
            }
            else
            {
                UserService userService = ServiceManager.GetByType(typeof(UserService)) as UserService;
                List<string> permissionList = userService.FindPermission(user.Id);
                List<string> systemPermissions = ModuleConfiguration.GetUserPermissionsList(user._System, permissionList);
                allShortcuts = ModuleConfiguration.GetShortcutsByPermission(systemPermissions);
            }
            UserAttrService userAttrService = ServiceManager.GetByType(typeof(UserAttrService)) as UserAttrService;
            // Saved "shortcutIcon" attributes hold module ids and decide which allowed shortcuts
            // show on the desktop.
            List<UserAttrModel> userAttrList = userAttrService.Find(user.Id, "shortcutIcon");
            JArray shortcutIcons = new JArray();
            foreach (var item in allShortcuts)
            {
                // With nothing saved, only shortcuts marked IsCommon are shown; the output order
                // follows allShortcuts, not the attributes.
                if (userAttrList.Count>0)
                {
                    foreach (UserAttrModel attrModel in userAttrList)
                    {
                        if (item.Module==attrModel.Value)
                        {
                            JObject shortcut = new JObject();
                            shortcut["name"] = Translate(item.Name);
                            shortcut["iconCls"] = item.IconCls;
                            shortcut["module"] = item.Module;
                            shortcutIcons.Add(shortcut);
                            // break adds each shortcut at most once, even if several saved
                            // attributes match it.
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
                        shortcutIcons.Add(shortcut);
                    }
                }
            }
            jobject["shortcuts"] = shortcutIcons;
        }
        /// <summary>
        /// Same source as GetShortcuts, but with no attribute or IsCommon filter, written under
        /// "userAllShortcuts".
        /// </summary>
        private void GetUserAllShortcuts(JObject jobject, UserModel user)
        {
            ShortcutItem[] allShortcuts = null;
            if (SystemUserConfiguration.HasId(user.Id))
            {
                allShortcuts = ModuleConfiguration.GetAllShortcuts(user._System);
            }
            else
            {
                UserService userService = ServiceManager.GetByType(typeof(UserService)) as UserService;
                List<string> permissionList = userService.FindPermission(user.Id); 
                List<string> systemPermissions = ModuleConfiguration.GetUserPermissionsList(user._System, permissionList);
                allShortcuts = ModuleConfiguration.GetShortcutsByPermission(systemPermissions);
            }
            JArray shortcutIcons = new JArray();
            foreach (var item in allShortcuts)
            {
                JObject shortcut = new JObject();
                shortcut["name"] = Translate(item.Name);
                shortcut["iconCls"] = item.IconCls;
                shortcut["module"] = item.Module;
                shortcutIcons.Add(shortcut);
            }
            jobject["userAllShortcuts"] = shortcutIcons;
        }
        /// <summary>
        /// 获得壁纸配置。
        /// </summary>
        /// <returns>JSON 对象。</returns>
        private void GetWallpaper(JObject jobject, UserModel user)
        {
            JObject wallpaper = new JObject();
            UserAttrService userAttrService = new UserAttrService();
            // With no saved "wallpaper" attribute the url is an empty string.
            List<UserAttrModel> userAttrList = userAttrService.Find(user.Id, "wallpaper");
            if (userAttrList.Count > 0)
                wallpaper["url"] = userAttrList[0].Value;
            else wallpaper["url"] = "";
            userAttrList = userAttrService.Find(user.Id, "stretchWallpaper");
            if (userAttrList.Count > 0)
                wallpaper["stretch"] = (userAttrList[0].Value.ToString() == "true");
            else wallpaper["stretch"] = true;
            jobject["wallpaper"] = wallpaper;
        }
        /// <summary>
        /// 获得快速启动图标。
        /// </summary>
        /// <returns>JSON 对象。</returns>
        private void GetQuickStart(JObject jobject, UserModel user)
        {
            // quickStart is always an empty array.
            JArray iconsCfg = new JArray();
            jobject["quickStart"] = iconsCfg;
        }

        /// <summary>
        /// 获得开始菜单配置。
        /// </summary>
        /// <returns>JSON 对象。</returns>
        private void GetStartMenu(JObject jobject, UserModel user)
        {
            #region Testing
            // The module ids and the "admin" user are fixed values; only the user is replaced
            // below.
            JObject menuCfg = new JObject();

            JArray moduleIDs = new JArray();
            moduleIDs.Add("notepad");
            moduleIDs.Add("grid-win");
            menuCfg["moduleIDs"] = moduleIDs;
            menuCfg["user"] = "admin";
            jobject["startMenu"] = menuCfg;
            #endregion
            // The account comes from the session user, not from the user parameter; without one,
            // "admin" stays.
            UserModel suser = HttpContext.Current.Session["USER"] as UserModel;
            if (suser != null) menuCfg["user"] = suser.Account;
        }

        /// <summary>
        /// 获得模块配置。
        /// </summary>
        /// <returns>JSON 对象。</returns>
        private void GetModules(JObject jobject, UserModel user)
        {
            string[] modulesList = null;
            // System accounts get every module of their system; others get the modules their
            // permissions for that system reach.
            if (SystemUserConfiguration.HasId(user.Id))
            {
                modulesList = ModuleConfiguration.GetAllModules(user._System);
            }
            else
            {
                UserService userService = ServiceManager.GetByType(typeof(UserService)) as UserService;
                List<string> permissionList = userService.FindPermission(user.Id);
                List<string> systemPermissions = ModuleConfiguration.GetUserPermissionsList(user._System, permissionList);
                modulesList = ModuleConfiguration.GetModulesByPermissions(systemPermissions);
            }
            
            JArray modulesId = new JArray();
            foreach (string item in modulesList)
                modulesId.Add(item);

            jobject["modules"] = modulesId;
        }

        /// <summary>
        /// 获得动画配置。
        /// </summary>
        /// <returns>JSON 对象。</returns>
        private void GetAnimation(JObject jobject, UserModel user)
        {
            // Animation is always switched off.
            jobject["animate"] = false;
        }

        /// <summary>
        /// 获得用户数据。
        /// </summary>
        /// <returns>JSON 对象。</returns>
        private void GetUserInfo(JObject jobject, UserModel user)
        {
            JObject info = new JObject();
            info["id"] = user.Id;
            info["account"] = user.Account;
            info["name"] = user.Name;
            info["system"] = user._System;
            // isAdmin follows SystemUserConfiguration.HasId, not the IsAdmin flag set in Do;
            // isSuperAdmin is looked up by account.
            info["isAdmin"] = SystemUserConfiguration.HasId(user.Id);
            info["isSuperAdmin"] = SystemUserConfiguration.isSuperAdmin(user.Account);

            jobject["userInfo"] = info;
        }
        
        /// <summary>
        /// 获得用户权限。
        /// </summary>
        /// <param name="request">HTTP 请求。</param>
        /// <param name="response">HTTP 响应。</param>
        private void SWP(HttpRequest request, HttpResponse response)
        {
            HttpSessionState session = HttpContext.Current.Session;
            UserModel user = session["USER"] as UserModel;

            // Written as a JavaScript assignment to window.SWP, like SWU.
            string text = "window.SWP=" + this.GetUserPermissionJson(user) + ";";
            response.Write(text);
        }

        /// <summary>
        /// 获得用户模块权限。
        /// </summary>
        /// <returns>字符串。</returns>
        private string GetUserPermissionJson(UserModel user)
        {
            JObject userPermission = new JObject();
            // allPermissions is looked up only when there is a user; with no user the result is
            // the empty object "{}".
            PermissionModel[] allPermissions = user == null ? null : ModuleConfiguration.GetAllPermissions(user._System);
            if (user == null) return "{}";
            else
            {
                if (SystemUserConfiguration.HasId(user.Id))
                {
                    // System accounts get every permission defined for their system, each set to
                    // true.
                    foreach (PermissionModel permission in allPermissions)
                    {
                        userPermission[permission.Id] = true;
                    }    
                }
                else
                {
                    UserService userService = ServiceManager.GetByType(typeof(UserService)) as UserService;
                    List<string> permissionList = userService.FindPermission(user.Id); 
                    List<string> systemPermissions = ModuleConfiguration.GetUserPermissionsList(user._System, permissionList);
                    foreach (string permission in systemPermissions)
                    {
                        // Only ids that the system also defines are kept; for example, held
                        // permissions a and x against a system defining a and b give {"a":true}.
                        bool isExits = Array.Exists(allPermissions, p => p.Id == permission);
                        if(isExits) userPermission[permission] = true;
                    }
                }

                return userPermission.ToString();
            }
        }

        /// <summary>
        /// 获得系统数据。
        /// </summary>
        /// <param name="request">HTTP 请求。</param>
        /// <param name="response">HTTP 响应。</param>
        private void SWS(HttpRequest request, HttpResponse response)
        {
            HttpSessionState session = HttpContext.Current.Session;
            UserModel user = session["USER"] as UserModel;

            // Written as a JavaScript assignment to window.SWS.
            string text = "window.SWS=" + this.GetSystemDataJson(user) + ";";
            response.Write(text);
        }

        /// <summary>
        /// 获得系统配置。
        /// </summary>
        /// <returns>字符串。</returns>
        private string GetSystemDataJson(UserModel user)
        {
            JObject userData = new JObject();
            // The system data carries the web version and the visible program element types.
            userData["version"] = WebConfiguration.Version;
            this.GetProgramElementType(userData, user);

            return userData.ToString();
        }

        private void GetProgramElementType(JObject jobject, UserModel user)
        {
            // Only visible element types are listed, each with its title translated.
            List<ProgramElementTypeModel> types = ProgramElementTypeConfiguration.GetVisibleElementType();
            JArray jTypes = new JArray();
            foreach (ProgramElementTypeModel i in types)
            {
                JObject jType = new JObject();
                jType["id"] = i.Id;
                jType["type"] = i.Type;
                jType["image"] = i.Image;
                jType["title"] = Translate(i.Title);
                jTypes.Add(jType);
            }

            jobject["elementTypes"] = jTypes;
        }
        
        private void GetServerDateTime(HttpRequest request, HttpResponse response)
        {
            DateTime dt = DateTime.Now;
            // The parts are joined with commas and not zero-padded; Month is 1-based and
            // Millisecond runs from 0 to 999, so five past nine comes out as "...,9,5,...".
            string j = string.Format("{0},{1},{2},{3},{4},{5},{6}", dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second, dt.Millisecond);
            response.Write(j);
        }
        private void GetConfigData(HttpRequest request, HttpResponse response)
        {
            ResponseModel model = new ResponseModel();

            try
            {
                // bool.Parse throws when the setting is missing or not a boolean, which ends in
                // the catch. Both branches return the same settings, so First only reports the
                // isGenericVersion flag.
                bool isGenericVersion = bool.Parse(ConfigurationManager.AppSettings["isGenericVersion"]);
                if (isGenericVersion)
                {
                    model.First = true;
                    model.Second = new
                    {
                        filingNumber = ConfigurationManager.AppSettings["filingNumber"],
                        companyName = ConfigurationManager.AppSettings["companyName"],
                        filingNumberLink = ConfigurationManager.AppSettings["filingNumberLink"],
                        copyrightString = ConfigurationManager.AppSettings["copyrightString"],
                        hiddenRemainingTime = ConfigurationManager.AppSettings["hiddenRemainingTime"]
                    };
                }
                else 
                {
                    model.First = false;
                    model.Second = new
                    {
                        filingNumber = ConfigurationManager.AppSettings["filingNumber"],
                        companyName = ConfigurationManager.AppSettings["companyName"],
                        filingNumberLink = ConfigurationManager.AppSettings["filingNumberLink"],
                        copyrightString = ConfigurationManager.AppSettings["copyrightString"],
                        hiddenRemainingTime = ConfigurationManager.AppSettings["hiddenRemainingTime"]
                    };
                }
            }
            catch (Exception e)
            {
                model.First = false;
                model.Fourth = e.Message;
            }

            ResponseWrite(model, false);
        }

        private void CustomName(HttpRequest request, HttpResponse response)
        {
            // The script text from Localization is written unchanged, with no ResponseModel around
            // it.
            string jsonString = Localization.GetCustomNameScript();
            response.Write(jsonString);
        }
    }
}
