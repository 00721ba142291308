/*
 * Display texts are read from the embedded resource into a dictionary whose keys ignore case, the
 * first time the class is used. After that, Get only looks keys up in memory and never reads the
 * file again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace RendaDex.Media.Localization
{
    /// <summary>
    /// Display texts by key, read once from the embedded file Localization.txt (one "key=value" a
    /// line). An unknown key gives the key itself.
    /// </summary>
    public static class LocalizationManager
    {
        /// <summary>
        /// Load runs once, in the static initializer; if it throws, every later call to Get fails
        /// as well.
        /// </summary>
        private static readonly Dictionary<string, string> texts = Load();

        public static string Get(string key)
        {
            string text;
            return texts.TryGetValue(key, out text) ? text : key;
        }

        private static Dictionary<string, string> Load()
        {
            var dict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Localization.txt"))
            using (StreamReader reader = new StreamReader(stream))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    int i = line.IndexOf('=');
                    // i > 0 skips lines with no '=' and lines like "=x" whose key would be empty;
                    // the value may itself contain '=', since only the first one splits.
                    if (i > 0)
                    {
                        // A later line replaces an earlier one with the same key in any case, e.g.
                        // "title=A" then "Title=B" keeps B.
                        dict[line.Substring(0, i).Trim()] = line.Substring(i + 1).Trim();
                    }
                }
            }
            return dict;
        }
    }
}
