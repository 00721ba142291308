/*
 * Restores a login from cookies whenever it is called. It reads the encrypted account and password
 * cookies along with the language, system and auto-login cookies. Then it either tears down a
 * stale session or validates the credentials and stores the user in the session. Accounts known to
 * SystemUserConfiguration are validated there and all others through LoginService, and every
 * validation attempt writes a login log entry. SetCookies then re-encrypts the values and pushes
 * their expiry 120 days out, while ClearCookies expires them. Translate depends on
 * SELECTED_LANGUAGE already being in the session.
 */
using RendaDex.Media.Web.BehindCode.Utility;
using NLog;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Service;
using System;
using System.Web;
using System.Web.SessionState;
using RendaDex.Media.Model.File;

namespace RendaDex.Media.Web.BehindCode.Responders
{
    public class LoginHelper
    {
        private static Logger nlog = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Cookie names shared by Login, SetCookies and ClearCookies; renaming one means cookies
        /// already stored in browsers under the old name are no longer found.
        /// </summary>
        private const string USER_ACCOUNT_KEY = "evtezo_cookie_key_account";
        private const string USER_PASSWORD_KEY = "evtezo_cookie_key_password";
        private const string USER_LANGUAGE_KEY = "evtezo_cookie_key_language";
        private const string USER_SYSTEM_KEY = "evtezo_cookie_key_system";
        private const string USER_AUTO_LOGIN_KEY = "evtezo_cookie_key_auto_login";
        public const string USER_CODE_KEY = "evtezo_cookie_key_code";
        /// <summary>
        /// Used with AddDays, so each SetCookies call moves the expiry to 120 days from the current
        /// time.
        /// </summary>
        private const int COOKIE_ALIVE = 120;//cookie保质期（单位天）

        /// <summary>
        /// 登录
        /// </summary>
        public static void Login()
        {
            // Either validator below overwrites this model, so after validation a null means the
            // credentials were rejected.
            UserModel user = new UserModel();
            HttpSessionState session = HttpContext.Current.Session;
            HttpRequest req = HttpContext.Current.Request;
            //Cookie里的信息
            HttpCookie accountCookie = req.Cookies.Get(USER_ACCOUNT_KEY);
            HttpCookie passwordCookie = req.Cookies.Get(USER_PASSWORD_KEY);
            HttpCookie languageCookie = req.Cookies.Get(USER_LANGUAGE_KEY);
            HttpCookie systemCookie = req.Cookies.Get(USER_SYSTEM_KEY);
            HttpCookie autoLoginCookie = req.Cookies.Get(USER_AUTO_LOGIN_KEY);
            HttpCookie codeCookie = req.Cookies.Get(USER_AUTO_LOGIN_KEY);

            // A missing cookie becomes an empty string, so the emptiness checks below treat absent
            // and blank cookies alike.
            string account = accountCookie == null ? string.Empty : accountCookie.Value;
            string password = passwordCookie == null ? string.Empty : passwordCookie.Value;
            string language = languageCookie == null ? string.Empty : languageCookie.Value;
            string system = systemCookie == null ? string.Empty : systemCookie.Value;
            string autoLogin = autoLoginCookie == null ? string.Empty : autoLoginCookie.Value;

            // Because of this fallback the system value is never empty, so only account and
            // password decide the emptiness part of the next condition.
            if (string.IsNullOrEmpty(system))
                system = "sw-media-manage-platform";

            // The first branch runs when account or password is empty, or when the decrypted
            // account is a super admin, so a super admin is never logged in from cookies here. The
            // OR short-circuits, so DecryptDES is called here only when all values are present.
            // Example: an account cookie with no password cookie skips decryption and takes the
            // first branch.
            if (!(!string.IsNullOrEmpty(account) && !string.IsNullOrEmpty(password) && !string.IsNullOrEmpty(system)) || SystemUserConfiguration.isSuperAdmin(Encrypt.DecryptDES(account)))
            {
                string responderId = req.Params["responderId"];
                string action = req.Params["action"];
                //当登录页面发起请求时，不清空session
                if (string.IsNullOrEmpty(responderId) ||
                        (!string.IsNullOrEmpty(responderId) && (responderId == "login" || responderId == "language")))
                {
                    //当登录请求发起时，不做判断
                    if ((string.IsNullOrEmpty(action) || action == "do"))
                    {

                        UserModel oldUser = HttpContext.Current.Session["USER"] as UserModel;

                        // Cleanup happens only while a user is still in the session. The session
                        // is abandoned only when action is empty, so "do" expires the cookies but
                        // keeps the session.
                        if (oldUser != null)
                        {
                            if (string.IsNullOrEmpty(action))
                                session.Abandon();

                            LoginHelper.ClearCookies();
                        }
                    }
                }
            }
            else
            {
                //cookie用户解密
                account = Encrypt.DecryptDES(account);//账号
                // The plain values decrypted here are the ones validated and later passed to
                // SetCookies, which encrypts them again.
                password = Encrypt.DecryptDES(password);//密码
                //Session共享信息
                session["SELECTED_LANGUAGE"] = language;
                //登录验证：默认从DB中验证，是否为200用户进行特殊验证
                LoginService service = ServiceManager.GetByType(typeof(LoginService)) as LoginService;
                if (SystemUserConfiguration.HasAccount(account))
                {
                    user = SystemUserConfiguration.Validate(account, password);
                    // Translate reads the language stored in the session just above, so that
                    // assignment must stay before this call and the log text below.
                    if (user != null) user.Name = Translate(user.Name);
                }
                else
                {
                    user = service.Validate(account, password);
                }
               
                //记录登录日志
                LoginLogModel loginLogModel = new LoginLogModel();
                // The log records the decrypted account name, which is replaced by the user Id
                // only on success.
                loginLogModel.Account = account;
                loginLogModel.Time = DateTime.Now;
                loginLogModel.Ip = ClientTool.GetIpAddress();
                loginLogModel.Actions = Translate("Login");
                loginLogModel.Type = "loginLog";

                if (null != user)
                {
                    // The cookie's system value, or its fallback, is kept on the session user.
                    user._System = system;
                    session["USER"] = user;
                    loginLogModel.Account = user.Id;
                    loginLogModel.Success = true;
                    loginLogModel.UserName = Translate(user.Name);
                }
                // The log is written whether validation succeeded or failed, and the cookies are
                // then rewritten in both cases, so a failed attempt still refreshes their expiry.
                service.AddLoginLog(loginLogModel);

                //信息写入cookie
                SetCookies(account, password, system, language, autoLogin);
            }
        }

        /// <summary>
        /// Encrypts account and password itself, so callers pass plain values; passing encrypted
        /// ones would encrypt them twice. System, language and auto-login are stored as given.
        /// </summary>
        public static void SetCookies(string account, string password, string system, string language, string autoLogin)
        {
            account = Encrypt.EncryptDES(account);
            password = Encrypt.EncryptDES(password);
            HttpResponse resp = HttpContext.Current.Response;
            HttpCookie accountCookie = new HttpCookie(USER_ACCOUNT_KEY, account);
            accountCookie.Expires = DateTime.Now.AddDays(COOKIE_ALIVE); //cookie的有效期
            resp.SetCookie(accountCookie);

            HttpCookie passwordCookie = new HttpCookie(USER_PASSWORD_KEY, password);
            passwordCookie.Expires = DateTime.Now.AddDays(COOKIE_ALIVE); //cookie的有效期
            // Only the password cookie is HttpOnly, which keeps it from page scripts; the other
            // cookies stay readable on the client.
            passwordCookie.HttpOnly = true;
            resp.SetCookie(passwordCookie);

            HttpCookie systemCookie = new HttpCookie(USER_SYSTEM_KEY, system);
            systemCookie.Expires = DateTime.Now.AddDays(COOKIE_ALIVE); //cookie的有效期
            resp.SetCookie(systemCookie);

            //语言选择
            HttpCookie languageCookie = new HttpCookie(USER_LANGUAGE_KEY, language);
            languageCookie.Expires = DateTime.Now.AddDays(COOKIE_ALIVE); //cookie的有效期
            resp.SetCookie(languageCookie);

            HttpCookie autoLoginCookie = new HttpCookie(USER_AUTO_LOGIN_KEY, autoLogin);
            autoLoginCookie.Expires = DateTime.Now.AddDays(COOKIE_ALIVE); //cookie的有效期
            resp.SetCookie(autoLoginCookie);
        }

        /// <summary>
        /// Re-sends each cookie empty with an expiry a year in the past so the browser drops it;
        /// the system cookie is not included and survives.
        /// </summary>
        public static void ClearCookies()
        {
            HttpResponse resp = HttpContext.Current.Response;
            HttpCookie accountCookie = new HttpCookie(USER_ACCOUNT_KEY, "");
            accountCookie.Expires = DateTime.Now.AddYears(-1);
            resp.SetCookie(accountCookie);

            HttpCookie passwordCookie = new HttpCookie(USER_PASSWORD_KEY, "");
            passwordCookie.Expires = DateTime.Now.AddYears(-1);
            resp.SetCookie(passwordCookie);

            //语言选择
            HttpCookie languageCookie = new HttpCookie(USER_LANGUAGE_KEY, "");
            languageCookie.Expires = DateTime.Now.AddYears(-1);
            resp.SetCookie(languageCookie);

            HttpCookie autoLoginCookie = new HttpCookie(USER_AUTO_LOGIN_KEY, "");
            autoLoginCookie.Expires = DateTime.Now.AddYears(-1);
            resp.SetCookie(autoLoginCookie);
        }

        /// <summary>
        /// Reads the language Login puts in the session; before that assignment, or for a
        /// non-string value, the as-cast yields null.
        /// </summary>
        private static string Translate(string key)
        {
            HttpSessionState session = HttpContext.Current.Session;
            string language = session["SELECTED_LANGUAGE"] as string;
            return Localization.Translate(language, key);
        }


    }
}
