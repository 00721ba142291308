/*
 * Loads translated strings from Localization.xml in the application base directory when the class
 * is first used, and serves them by language id and key. Languages come from
 * /resources/languages/language, and texts come from the attributes of /resources/items/item named
 * after each language id. Translate uses the current culture name when no language is given, and
 * returns the key itself when the language or the text is missing.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Collections;
using System.Globalization;
using NLog;
using RendaDex.Media.Model.Web;

namespace RendaDex.Media.Service.Utilities
{
    public static class Localization
    {
        private static Logger nlog;
        private static List<TextValueComboItemModel> languages;
        private static Hashtable languageResource;

        static Localization()
        {
            nlog = LogManager.GetCurrentClassLogger();
            languages = new List<TextValueComboItemModel>();
            // The outer table maps a language id to an inner Hashtable of key to text; only the
            // outer table is wrapped with Hashtable.Synchronized.
            languageResource = Hashtable.Synchronized(new Hashtable());
            Load();
        }

        public static void Load()
        {
            string xmlFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Localization.xml");
            // If the file is not present, no languages are loaded and every Translate call returns
            // its key.
            if (File.Exists(xmlFile))
            {
                XmlDocument xml = new XmlDocument();
                // A null resolver stops the loader from fetching DTDs or other external resources
                // named in the file.
                xml.XmlResolver = null;
                xml.Load(xmlFile);

                XmlNodeList languageNodes = xml.SelectNodes("/resources/languages/language");
                List<string> languageIds = new List<string>();
                foreach (XmlNode languageNode in languageNodes)
                {
                    string id = languageNode.Attributes["id"].Value;
                    string name = languageNode.Attributes["name"].Value;
                    languageIds.Add(id);
                    TextValueComboItemModel comboItemModel = new TextValueComboItemModel();
                    comboItemModel.Text = name;
                    comboItemModel.Value = id;
                    languages.Add(comboItemModel);
                    languageResource[id] = new Hashtable();
                }
                //添加资源
                languageNodes = xml.SelectNodes("/resources/items/item");
                foreach (XmlNode item in languageNodes)
                {
                    string key = item.Attributes["key"].Value;
                    foreach (string langId in languageIds)
                    {
                        // An item with no attribute for a language leaves that key unset for that
                        // language, so Translate returns the key.
                        if (item.Attributes[langId] != null)
                        {
                            var lang = languageResource[langId] as Hashtable;
                            if (lang != null)
                            {
                                lang[key] = item.Attributes[langId].Value;
                            }
                        }
                    }
                }
            }
        }

        public static List<TextValueComboItemModel> GetLanguages()
        {
            return languages;
        }

        public static string Translate(string language, string key)
        {
            if (string.IsNullOrEmpty(language))
            {
                // For example, under the culture "en-US" the lookup uses the language id "en-US";
                // if no language has that id, the key is returned.
                language = CultureInfo.CurrentCulture.Name;
            }
            Hashtable lang = languageResource[language] as Hashtable;
            if (lang == null)
            {
                return key;
            }
            string result = lang[key] as string;
            if (result == null)
            {
                return key;
            }
            return result;
        }
    }
}
