/*
 * Restores a login from encrypted account and password cookies. When either cookie is missing, it
 * only expires leftover cookies for a session that still holds a user. Otherwise it decrypts them,
 * validates through SystemUserConfiguration or LoginService, stores the user in the session and
 * writes a typed login log. SetCookies re-encrypts the values and gives all four cookies one
 * expiry from a configurable lifetime, and ClearCookies expires the same four. Translate reads the
 * language Login places in the session, so it has to run after that assignment.
 */
using System;
using System.Web;
using System.Web.SessionState;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.File;
using RendaDex.Media.Service;
using RendaDex.Media.Serialization;
using System.Configuration;
using RendaDex.Media.Web.BehindCode.Utility;

namespace RendaDex.Media.Web.BehindCode.Responders
{
    public class LoginHelper
    {
        private const string USER_ACCOUNT_KEY = "evtezo_cookie_key_account";
        private const string USER_PASSWORD_KEY = "evtezo_cookie_key_password";
        private const string USER_LANGUAGE_KEY = "evtezo_cookie_key_language";
        private const string USER_AUTO_LOGIN_KEY = "evtezo_cookie_key_auto_login";
        private static NLog.Logger nlog = NLog.LogManager.GetCurrentClassLogger();

        public const string USER_CODE_KEY = "evtezo_cookie_key_code";
        public const string USER_CODE_KEY_COOKIE_VERIFY_SUFFIX = "!@$%^*.123456789";

        public static void Login()
        {
            // Both validators overwrite this model, so after validation null means rejected
            // credentials.
            UserModel user = new UserModel();
            HttpSessionState session = HttpContext.Current.Session;
            var request = HttpContext.Current.Request;

            HttpCookie account = request.Cookies.Get(USER_ACCOUNT_KEY);
            HttpCookie password = request.Cookies.Get(USER_PASSWORD_KEY);
            HttpCookie language = request.Cookies.Get(USER_LANGUAGE_KEY);
            HttpCookie autoLogin = request.Cookies.Get(USER_AUTO_LOGIN_KEY);
            // code reads the auto-login key as well, so temp_autologin holds the auto-login cookie
            // value.
            HttpCookie code = request.Cookies.Get(USER_AUTO_LOGIN_KEY);

            string temp_account = account == null ? string.Empty : account.Value;
            string temp_password = password == null ? string.Empty : password.Value;
            string temp_language = language == null ? string.Empty : language.Value;
            string temp_autologin = code == null ? string.Empty : code.Value;

            // Read up front because both the cleanup branch and the final log type depend on it.
            string responder = request.Params["responderId"];

            if (string.IsNullOrEmpty(temp_account) || string.IsNullOrEmpty(temp_password))//登录失败或被退出时
            {
                //登录页面和语言设置不用再判断
                var img = request.Params["action"];
                if (string.IsNullOrEmpty(responder) ||//一个正常应有的参数
                    !string.IsNullOrEmpty(responder) && (responder == "login" || responder == "language"))//这个判断是当正常应有的参数是登陆或语言设置时
                {
                    //判断图片
                    if (string.IsNullOrEmpty(img) || img == "do")
                    {
                        // Here the session is kept; only the cookies are expired.
                        UserModel check_flg = HttpContext.Current.Session["USER"] as UserModel;
                        //已经注销掉了用户信息，但cookies未清除
                        if (check_flg != null)
                        {
                            ClearCookies();
                        }
                    }
                }
                // Every case in this branch returns, so a missing cookie never reaches validation,
                // logging or SetCookies.
                return;
            }

            // Decryption runs only after both cookies are known to be non-empty.
            temp_account = Encrypt.DecryptDES(temp_account);
            temp_password = Encrypt.DecryptDES(temp_password);
            session["SELECTED_LANGUAGE"] = temp_language;
            LoginService loginService = ServiceManager.GetByType(typeof(LoginService)) as LoginService;
            // Accounts listed in SystemUserConfiguration are validated there and get their names
            // translated; all others go to LoginService, whose result is used as is.
            if (SystemUserConfiguration.HasAccount(temp_account))
            {
                user = SystemUserConfiguration.Validate(temp_account, temp_password);
                if (null != user) user.Name = Translate(user.Name);
            }
            else
            {
                user = loginService.Validate(temp_account, temp_password);
            }

            LoginLogModel log = new LoginLogModel();
            // Until success replaces it with user.Account, the logged account is the cookie value
            // as read from the request.
            log.Account = account.Value;
            log.Time = DateTime.Now;
            log.Ip = ClientTool.GetIpAddress();
            log.Actions = Translate("Login");
            // Type starts as the failure type and becomes LoginLog on success. The activeSession
            // check below runs last and overrides either, so a reconnect gets that type while
            // Success still reflects the result.
            log.Type = ActionLogModel.Consts.LogType.LoginLogFalse;
            if (null != user)//登录成功
            {
                // The session user keeps the password re-encrypted with EncryptHelper, not the
                // plain value used for validation.
                user.Password = EncryptHelper.Encrypt(temp_password);
                session["USER"] = user;
                log.Account = user.Account;
                log.Success = true;
                log.UserName = Translate(user.Name);
                log.Type = ActionLogModel.Consts.LogType.LoginLog;
            }
            
            //掉线重连也记录
            if (responder == "activeSession")
            {
                log.Type = ActionLogModel.Consts.LogType.LoginLogActiveSession;
            }

            loginService.AddLoginLog(log);
            
            // Cookies are rewritten after failed validations too, which moves their expiry
            // forward.
            SetCookies(temp_account, temp_password, temp_language, temp_autologin);
        }

        public static void SetCookies(string account, string password, string language, string autoLogin)
        {           
            //加密后才传
            account = Encrypt.EncryptDES(account);
            password = Encrypt.EncryptDES(password);

            var response = HttpContext.Current.Response;
            // 10368000 is 120 × 86400. TryParse sets sec to 0 when the setting is missing or not
            // an integer, so the default has to be assigned again. Example: "86400" gives one day,
            // while "abc" gives 120 days.
            int sec = 10368000;// 这里设置cookie有效期 以秒为单位 120天
            if (!int.TryParse(ConfigurationManager.AppSettings["LoginCookieAlive"], out sec)){
                sec = 10368000;
            }
            
            // All four cookies share this one deadline; a configured 0 or negative value puts it
            // at or before now, so browsers discard them at once.
            DateTime deadLine = DateTime.Now.AddSeconds(sec);
            HttpCookie cookie = new HttpCookie(USER_ACCOUNT_KEY, account);
            cookie.Expires = deadLine;
            response.SetCookie(cookie);
            cookie = new HttpCookie(USER_PASSWORD_KEY, password);
            cookie.Expires = deadLine;
            // Only the password cookie is HttpOnly, so page scripts cannot read it; the other
            // three stay readable on the client.
            cookie.HttpOnly = true;
            response.SetCookie(cookie);
            cookie = new HttpCookie(USER_LANGUAGE_KEY, language);
            cookie.Expires = deadLine;
            response.SetCookie(cookie);
            cookie = new HttpCookie(USER_AUTO_LOGIN_KEY, autoLogin);
            cookie.Expires = deadLine;
            response.SetCookie(cookie);
        }

        public static void ClearCookies()
        {
            var response = HttpContext.Current.Response;
            //清除cookies提交后会跳转到登录页面 这样会只清除自己判断的4个cookies 不会影响其他系统的cookies了
            //将个个cookie给过期了
            HttpCookie cookie = new HttpCookie(USER_ACCOUNT_KEY, "");
            // A past expiry is what makes the browser delete the cookie; the empty value only
            // replaces its content until then.
            cookie.Expires = DateTime.Now.AddYears(-1);
            response.SetCookie(cookie);
            cookie = new HttpCookie(USER_PASSWORD_KEY, "");
            cookie.Expires = DateTime.Now.AddYears(-1);
            response.SetCookie(cookie);
            cookie = new HttpCookie(USER_LANGUAGE_KEY, "");
            cookie.Expires = DateTime.Now.AddYears(-1);
            response.SetCookie(cookie);
            cookie = new HttpCookie(USER_AUTO_LOGIN_KEY, "");
            cookie.Expires = DateTime.Now.AddYears(-1);
            response.SetCookie(cookie);
        }

        /// <summary>
        /// Returns the translation for the language Login stored; before that assignment, or for a
        /// non-string value, language is null.
        /// </summary>
        private static string Translate(string key)
        {
            var session = HttpContext.Current.Session;
            string language = session["SELECTED_LANGUAGE"] as string;
            return Localization.Translate(language, key);
        }
    }

}
