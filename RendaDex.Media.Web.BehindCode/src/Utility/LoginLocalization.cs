/*
 * Builds, once per application domain, a JavaScript snippet for each language listed in
 * /LoginLocalization.xml, and returns the cached snippet by language id. Each snippet assigns
 * window.SWLL an object that maps item keys to that language's text. The static constructor works
 * in three passes in a fixed order: it reads every language, fills each language's builder from
 * the items, then closes each object.
 */
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Web;

namespace RendaDex.Media.Web.BehindCode.Utility
{
    public static class LoginLocalization
    {
        /// <summary>
        /// Maps each language id to its StringBuilder. The constructor fills it, and
        /// GetLoginLanguageScript reads from it.
        /// </summary>
        private static Hashtable scripts;
        static LoginLocalization()
        {
            scripts = Hashtable.Synchronized(new Hashtable());

            // Needs HttpContext.Current, so this class must first be used while a request is being
            // served.
            string filePath = HttpContext.Current.Server.MapPath("/LoginLocalization.xml");
            XmlDocument doc = new XmlDocument();
            doc.Load(filePath);
            XmlNodeList nodes = doc.SelectNodes("/resources/languages/language");
            List<string> languages = new List<string>();
            foreach (XmlNode node in nodes)
            {
                string id = node.Attributes["id"].Value;
                string name = node.Attributes["name"].Value;
                
                languages.Add(id);
                scripts[id] = new StringBuilder("window.SWLL={");
            }

            nodes = doc.SelectNodes("/resources/items/item");
            foreach (XmlNode node in nodes)
            {
                string key = node.Attributes["key"].Value;
                foreach (string lang in languages)
                {
                    string id = lang;
                    // An item without an attribute for this language is left out of that
                    // language's object.
                    if (node.Attributes[id] == null) continue;
                    StringBuilder sb = scripts[id] as StringBuilder;
                    if (null == sb) continue;
                    sb.AppendFormat("\"{0}\":\"{1}\",", HttpUtility.JavaScriptStringEncode(key), HttpUtility.JavaScriptStringEncode(node.Attributes[id].Value));
                }
            }

            foreach (DictionaryEntry e in scripts)
            {
                StringBuilder sb = e.Value as StringBuilder;
                // Removes the comma after the last pair. A language with no items still ends in
                // '{' and becomes window.SWLL={};.
                if (sb[sb.Length - 1] == ',') sb.Remove(sb.Length - 1, 1);
                sb.Append("};");
            }
        }

        /// <summary>
        /// The language must be a loaded id. For example, an 'en' item with key ok and text OK
        /// gives window.SWLL={"ok":"OK"};.
        /// </summary>
        public static string GetLoginLanguageScript(string language)
        {
            return scripts[language].ToString();
        }
    }
}
