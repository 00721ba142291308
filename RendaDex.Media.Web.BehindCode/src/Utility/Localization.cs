/*
 * Loads the site's translations from XML files under the web root once per application domain and
 * serves them both as server-side lookups and as ready-made JavaScript object literals.
 * Localization's static constructor reads the declared languages, then each item's per-language
 * attribute, filling a script builder and a key table per language id. It then adds a
 * "wm_custom_name" entry built from dictionary rows and finally closes every script with "};".
 * LoginLocalization repeats the parse for the login page but keeps scripts only.
 */
using NLog;
using RendaDex.Media.Model.DB.WM;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Service;
using RendaDex.Media.Web.BehindCode.Responders;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Xml;

namespace RendaDex.Media.Web.BehindCode.Utility {
    public static class Localization {
        static NLog.Logger nlog = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Kept in XML declaration order; GetLanguages hands out this same list instance, not a
        /// copy.
        /// </summary>
        static List<TextValueComboItemModel> languages = new List<TextValueComboItemModel>();
        /// <summary>
        /// Values are StringBuilders keyed by language id plus "wm_custom_name"; they are finished
        /// by the end of the static constructor, and readers only call ToString.
        /// </summary>
        static Hashtable scripts = Hashtable.Synchronized(new Hashtable());
        static Hashtable languageResource = Hashtable.Synchronized(new Hashtable());
        static Localization() {
            // MapPath goes through HttpContext.Current, so the first use of this class must happen
            // during a request; a constructor failure leaves the type unusable for the application
            // domain.
            string path = HttpContext.Current.Server.MapPath("/Localization.xml");
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            XmlNodeList nodes = doc.SelectNodes("/resources/languages/language");
            List<string> languageIds = new List<string>();
            foreach (XmlNode item in nodes) {
                string id = item.Attributes["id"].Value;
                string name = item.Attributes["name"].Value;
                languageIds.Add(id);
                TextValueComboItemModel j = new TextValueComboItemModel();
                j.Text = name;
                j.Value = id;
                languages.Add(j);
                // Each language script starts as an open object literal; entries are appended
                // below and the brace is closed at the end.
                scripts[id] = new StringBuilder("window.SWL={");
                languageResource[id] = new Hashtable();
            }
            nodes = doc.SelectNodes("/resources/items/item");
            foreach (XmlNode item in nodes) {
                string key = item.Attributes["key"].Value;
                foreach (string id in languageIds) {
                    // A missing translation leaves the key out of both the script and the table,
                    // so Translate returns the key itself.
                    if (item.Attributes[id] == null) continue;
                    StringBuilder j = scripts[id] as StringBuilder;
                    if (j != null) {
                        // Both parts are JavaScript-escaped, so key ok with value OK appends
                        // "ok":"OK", to the literal.
                        j.AppendFormat("\"{0}\":\"{1}\",", HttpUtility.JavaScriptStringEncode(key), HttpUtility.JavaScriptStringEncode(item.Attributes[id].Value));
                    }
                    Hashtable table = languageResource[id] as Hashtable;
                    if (table != null) {
                        // A duplicate key overwrites the earlier value here, while the script
                        // keeps both pairs.
                        table[key] = item.Attributes[id].Value;
                    }
                }
            }
            //wm_custom_name
            scripts["wm_custom_name"] = new StringBuilder("window.SWCN={");
            // Unlike the language tables, this one maps dicCode to the whole WmDictionaryModel, so
            // Translate with this id finds no string and returns the key.
            languageResource["wm_custom_name"] = new Hashtable();
            Hashtable wcTable = languageResource["wm_custom_name"] as Hashtable;
            WmDictionaryService dictionaryService = ServiceManager.GetByType(typeof(WmDictionaryService)) as WmDictionaryService;
            List<WmDictionaryModel> dictionaries = dictionaryService.GetDictionaryByCode("wm_custom_name");
            if (dictionaries != null) {
                foreach (WmDictionaryModel item in dictionaries) {
                    string ccname = item.dicCode;
                    StringBuilder j = scripts["wm_custom_name"] as StringBuilder;
                    if (j != null) {
                        string dic = item.dicValue;
                        // An empty dicValue falls back to the code, so the script shows the code
                        // as the name.
                        if (string.IsNullOrEmpty(dic)) dic = item.dicCode;
                        j.AppendFormat("\"{0}\":\"{1}\",", HttpUtility.JavaScriptStringEncode(ccname), HttpUtility.JavaScriptStringEncode(dic));
                        wcTable[ccname] = item;
                    }
                }
            }
           
            foreach (DictionaryEntry item in scripts) {
                StringBuilder sb = item.Value as StringBuilder;
                //remove last comma
                if (sb[sb.Length - 1] == ',') sb.Remove(sb.Length - 1, 1);
                sb.Append("};");
            }
        }
        public static string GetLanguageScript(string language) {
            // The language must be one declared in Localization.xml or "wm_custom_name"; any other
            // id yields null here before ToString is called.
            return scripts[language].ToString();
        }
        public static List<TextValueComboItemModel> GetLanguages() {
            return languages;
        }
        public static string Translate(string language, string key) {
            if (string.IsNullOrEmpty(language)) {
                // No language given means the zh-Hans table is used.
                language = "zh-Hans";
            }
            Hashtable table = languageResource[language] as Hashtable;
            // An unknown language or key falls through to the key, so callers always get a
            // displayable string.
            if (table == null)
                return key;
            string ret = table[key] as string;
            if (ret == null)
                return key;
            return ret;
        }

        public static string GetCustomNameScript() {
            return scripts["wm_custom_name"].ToString();
        }

        public static Hashtable GetCustomNameMap() {
            // Returns the shared table itself; its values are WmDictionaryModel rows keyed by
            // dicCode.
            return languageResource["wm_custom_name"] as Hashtable;
        }
    }

    /// <summary>
    /// Builds only window.SWLL scripts from LoginLocalization.xml and keeps no server-side lookup
    /// table.
    /// </summary>
    public static class LoginLocalization {
        static Hashtable scripts = Hashtable.Synchronized(new Hashtable());
        static LoginLocalization() {
            string path = HttpContext.Current.Server.MapPath("/LoginLocalization.xml");
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            XmlNodeList nodes = doc.SelectNodes("/resources/languages/language");
            List<string> languageIds = new List<string>();
            foreach (XmlNode item in nodes) {
                string id = item.Attributes["id"].Value;
                string name = item.Attributes["name"].Value;
                languageIds.Add(id);
                scripts[id] = new StringBuilder("window.SWLL={");
            }
            nodes = doc.SelectNodes("/resources/items/item");
            foreach (XmlNode item in nodes) {
                string key = item.Attributes["key"].Value;
                foreach (string id in languageIds) {
                    if (item.Attributes[id] == null) continue;
                    StringBuilder j = scripts[id] as StringBuilder;
                    if (j == null) continue;
                    j.AppendFormat("\"{0}\":\"{1}\",", HttpUtility.JavaScriptStringEncode(key), HttpUtility.JavaScriptStringEncode(item.Attributes[id].Value));
                }
            }
            foreach (DictionaryEntry item in scripts) {
                StringBuilder sb = item.Value as StringBuilder;
                //remove last comma
                if (sb[sb.Length - 1] == ',') sb.Remove(sb.Length - 1, 1);
                sb.Append("};");
            }
        }
         

        /// <summary>
        /// The language must be an id declared in LoginLocalization.xml; no default applies here.
        /// </summary>
        public static string GetLoginLanguageScript(string language) {
            return scripts[language].ToString();
        }
       
    }
}
