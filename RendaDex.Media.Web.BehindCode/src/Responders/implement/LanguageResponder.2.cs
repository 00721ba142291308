/*
 * Serves localized text resources to the browser. Process trims and lower-cases the "key"
 * parameter, picks the combo, login, app or ext branch, and answers 404 for anything else. The
 * combo branch writes a JSON language list with the user's language moved to the front, optionally
 * wrapped in a checked JSONP callback. The login and app branches write language scripts: login
 * takes a posted value or the client's language, and app takes the session's SELECTED_LANGUAGE.
 * The ext branch serves the matching Ext JS locale file, falling back to English.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.SessionState;

using RendaDex.Media.Constant;
using RendaDex.Media.Web.BehindCode.Utility;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Serialization;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    /// <summary>
    /// Handles end user initiated actions for the JavaScript application.
    /// </summary>
    public class LanguageResponder : BaseResponder, IResponder
    {
        /// <summary>
        /// Matches only a plain JavaScript identifier or a dotted path of them. "cb" and
        /// "app.handlers.onLang" pass, while "a(b)" and "1x" fail.
        /// </summary>
        private static readonly Regex CallbackNamePattern = new Regex(@"^[A-Za-z_$][\w$]*(\.[A-Za-z_$][\w$]*)*$");

        #region IResponder 成员

        public string ID
        {
            get { return "language"; }
        }

        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            string key = request.Params.Get("key");
            // A missing key skips trimming, stays null and lands in the default 404 case.
            if (key != null)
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

        #endregion

        /// <summary>
        /// Write combobox data to http response.
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void LanguageCombo(HttpRequest request, HttpResponse response)
        {
            HttpSessionState session = HttpContext.Current.Session;
            string currentlanguages = ClientTool.GetUserLanguage();

            List<TextValueComboItemModel> values = Localization.GetLanguages();
            if (!string.IsNullOrEmpty(currentlanguages))
            {
                // Finds the entry whose Value, as a string, equals the user's language. Moving it
                // to index 0 makes it the first combo item, so [en, zh, fr] with user language
                // "fr" becomes [fr, en, zh].
                TextValueComboItemModel locationLanguage = values.Find(delegate (TextValueComboItemModel item) { return currentlanguages == item.Value.ToString(); });
                if (locationLanguage != null)
                {
                    values.Remove(locationLanguage);
                    values.Insert(0, locationLanguage);
                }
            }


            ResponseModel resp = new ResponseModel();
            resp.First=(true);
            resp.Second=(values);

            string s = JsonHelper.SerializeObject(resp);

            string callback = request.Params.Get("callback");
            if (!string.IsNullOrEmpty(callback))
            {
                if (!CallbackNamePattern.IsMatch(callback))
                {
                    // A callback that fails the pattern gets status 400 and no body.
                    response.StatusCode = 400;
                    return;
                }
                // For example, callback "cb" yields cb({...}) around the serialized model.
                s = callback + "(" + s + ")";
            }

            response.Write(s);
        }

        /// <summary>
        /// Write login page text resource to http response.
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void LanguageLogin(HttpRequest request, HttpResponse response)
        {
            string lan = "";


            // 获取登陆传入的语言设置
            string currentlanguages = request.Form.Get("languages");
            // A "languages" value posted with the login form takes precedence over the language
            // ClientTool reports for the client.
            if (!string.IsNullOrEmpty(currentlanguages))
            {
                lan = currentlanguages;
            }
            else
            {
                lan = ClientTool.GetUserLanguage();
            }



            string lanResource = LoginLocalization.GetLoginLanguageScript(lan);
            response.Write(lanResource);
        }

        /// <summary>
        /// Write application page text resource to http response.
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void LanguageApp(HttpRequest request, HttpResponse response)
        {
            HttpSessionState session = HttpContext.Current.Session;
            string lan = session["SELECTED_LANGUAGE"] as string;
            // Without a session language no script can be chosen, so the request fails with an
            // exception instead of writing a default.
            if (string.IsNullOrEmpty(lan))
            {
                //For log error
                throw new Exception("Web程序启动异常！请检查Web环境配置！");
            }
            string lanResource = Localization.GetLanguageScript(lan);
            response.Write(lanResource);
        }

        /// <summary>
        /// Write extjs framework text resource to http response.
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void LanguageExt(HttpRequest request, HttpResponse response)
        {
            HttpSessionState session = HttpContext.Current.Session;
            string lan = session["SELECTED_LANGUAGE"] as string;

            // For example, session language "de" maps to /ext4/locale/de.js under the application
            // root.
            string virtualPath = string.Format("/ext4/locale/{0}.js", lan);
            string path = request.MapPath(virtualPath);

            // A language with no locale file on disk is served en.js instead.
            if (!File.Exists(path))
            {
                path = request.MapPath("/ext4/locale/en.js");
            }
            // ServerTool writes the file using both the request and the response, with the
            // JavaScript content type.
            ServerTool.ProcessCachedFile(path, request, response, "application/x-javascript");
        }
    }
}
