/*
 * Serves localization data over HTTP, choosing what to return by the trimmed, lowercased "key"
 * request parameter. It can return a JSON language list for a combo box (optionally wrapped in a
 * JSONP callback), a login-page language script, an application language script, or an Ext locale
 * file. Process only dispatches to the handler for the key. The app and ext handlers read the
 * language from the session value "SELECTED_LANGUAGE", so it must be set before they are called.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.SessionState;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Serialization;
using RendaDex.Media.Web.BehindCode.Utility;
using System.IO;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    public class LanguageResponder : BaseResponder, IResponder
    {
        /// <summary>
        /// Accepts a JSONP callback name made of one or more dot-joined identifiers of letters,
        /// digits, underscores or dollar signs, none starting with a digit; for example "cb_1" and
        /// "app.onLoad" match, while "a(b)" and "1cb" do not.
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex CallbackNamePattern = new System.Text.RegularExpressions.Regex(@"^[A-Za-z_$][\w$]*(\.[A-Za-z_$][\w$]*)*$");

        public string ID
        {
            get
            {
                return "language";
            }
        }

        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;

            // LanguageResponder 必需有 key 参数.
            string key = request.Params.Get("key");
            // Trimming and lowercasing make the key case-insensitive, so " Combo " selects combo;
            // a missing key stays null, which no case matches, so it falls to the 404 branch.
            if (null != key)
                key = key.Trim().ToLower();
            switch (key)
            {
                case "combo":
                    LanguageCombo(request, response);
                    break;
                case "login":
                    LanguageLogin(request, response);
                    break;
                case "app":
                    LanguageApp(request, response);
                    break;
                case "ext":
                    LanguageExt(request, response);
                    break;
                default:
                    response.StatusCode = 404;
                    break;
            }
        }

        /// <summary>
        /// key = combo 直接返回Combo要使用的数据.
        /// </summary>
        /// <param name="request">HTTP Request 类型,用于获取URL中的参数.</param>
        /// <param name="response">HTTP Response 类型,用于输出返回的数据</param>
        private void LanguageCombo(HttpRequest request, HttpResponse response)
        {
            // 只有已登录用户才能触发关于Combo的事件.
            HttpSessionState session = HttpContext.Current.Session;

            //获得用户使用的语言。
            String userLanguage = ClientTool.GetUserLanguage();
            List<TextValueComboItemModel> comboSource = Localization.GetLanguages();
            if (!String.IsNullOrEmpty(userLanguage))
            {
                // Compares against each item's Value as a string, so the user language must equal
                // that text exactly; Find returns null when nothing matches, and the order is then
                // left unchanged.
                TextValueComboItemModel item = comboSource.Find(delegate(TextValueComboItemModel candidate)
                {
                    return userLanguage == candidate.Value.ToString();
                });
                //用户使用的语言排第一
                if (null != item)
                {
                    // Moving the match to index 0 keeps the others in their order: with [en, zh,
                    // ja] and user language zh the list becomes [zh, en, ja].
                    comboSource.Remove(item);
                    comboSource.Insert(0, item);
                }
            }

            // JSON数据.
            ResponseModel result = new ResponseModel();
            result.First = true;
            result.Second = comboSource;

            // 输出JSON.
            string resultJson = JsonHelper.SerializeObject(result);
            string jsoncallback = request.Params.Get("callback");
            if (!string.IsNullOrEmpty(jsoncallback))
            {
                // A callback name that fails the pattern ends the request with status 400 and no
                // body, so the JSON is never written.
                if (!CallbackNamePattern.IsMatch(jsoncallback))
                {
                    response.StatusCode = 400;
                    return;
                }
                resultJson = jsoncallback + "(" + resultJson + ")";
            }

            response.Write(resultJson);
        }

        /// <summary>
        /// key = login 返回Login界面专用的国际化JS脚本, 使用 application/x-javascript 的 MIME 类型返回
        /// </summary>
        /// <param name="request">HTTP Request 类型,用于获取URL中的参数.</param>
        /// <param name="response">HTTP Response 类型,用于输出返回的数据</param>
        private void LanguageLogin(HttpRequest request, HttpResponse response)
        {
            String selectedLanguage = "";

            // A posted languages field takes priority over the language reported by ClientTool.
            String languages = request.Form.Get("languages");
            if (!String.IsNullOrEmpty(languages))
            {
                selectedLanguage = languages;
            }
            else
            {
                selectedLanguage = ClientTool.GetUserLanguage();
            }

            String loginLanguageScript = LoginLocalization.GetLoginLanguageScript(selectedLanguage);
            response.Write(loginLanguageScript);
        }

        /// <summary>
        /// key=ext 返回ext的国际化JS
        /// </summary>
        /// <param name="request">HTTP Request</param>
        /// <param name="response">HTTP Response</param>
        private void LanguageExt(HttpRequest request, HttpResponse response)
        {
            HttpSessionState session = HttpContext.Current.Session;
            String selectedLanguage = session["SELECTED_LANGUAGE"] as String;
            // A null session value formats as an empty name, giving "/ext4/locale/.js", which
            // normally does not exist and so ends in the English fallback below.
            String extJsPath = String.Format("/ext4/locale/{0}.js", selectedLanguage);
            String file = request.MapPath(extJsPath);
            if (!File.Exists(file))
            {
                file = request.MapPath("/ext4/locale/en.js");
            }
            ServerTool.ProcessCachedFile(file, request, response, "application/x-javascript");
        }

        /// <summary>
        /// key = app 返回应用程序界面专用的国际化JS脚本, 使用 application/x-javascript 的 MIME 类型返回
        /// </summary>
        /// <param name="request">HTTP Request 类型,用于获取URL中的参数.</param>
        /// <param name="response">HTTP Response 类型,用于输出返回的数据</param>
        private void LanguageApp(HttpRequest request, HttpResponse response)
        {
            HttpSessionState session = HttpContext.Current.Session;
            String selectedLanguage = session["SELECTED_LANGUAGE"] as String;
            // The app script needs the session language to be set first; without it the request
            // fails with an exception rather than a status code.
            if (String.IsNullOrEmpty(selectedLanguage))
            {
                throw new Exception("Check Web Environment!");
            }

            String appLanguageScript = Localization.GetLanguageScript(selectedLanguage);
            response.Write(appLanguageScript);
        }
    }
}
