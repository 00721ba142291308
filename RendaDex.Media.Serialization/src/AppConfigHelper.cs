/*
 * Writes one key/value pair into the running executable's appSettings configuration file. An
 * existing entry is updated and a new key is added. The file is then saved and the section
 * refreshed, so later ConfigurationManager.AppSettings reads see the new value. Any exception is
 * logged through NTrace under "Adapter" and goes no further.
 */
using System;
using System.Linq;
using RendaDex.Media.Constant;
using System.Configuration;

namespace RendaDex.Media.Serialization
{
    public class AppConfigHelper
    {
        public static void ModifyAppSettings(string key, string value)
        {
            try
            {
                Configuration libraryConfiguration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                if (libraryConfiguration.AppSettings.Settings.AllKeys.Contains(key))
                {
                    libraryConfiguration.AppSettings.Settings[key].Value = value;
                }
                else
                {
                    libraryConfiguration.AppSettings.Settings.Add(key, value);
                }
                libraryConfiguration.Save();
                ConfigurationManager.RefreshSection("appSettings");
            }
            catch (Exception ex)
            {
                NTrace.LogAppError("Adapter", ex);
            }
        }
    }
}
