/*
 * Reads client details from the current HTTP request. The UI language is reduced to en, zh-Hans or
 * zh-Hant from the Accept-Language list. The client IP address is taken from the first non-empty
 * proxy or connection source.
 */
using System.Web;

namespace RendaDex.Media.Web.BehindCode.Utility
{
    public static class ClientTool
    {
        public static string GetUserLanguage()
        {
            string[] languages = HttpContext.Current.Request.UserLanguages;
            string language = "en";
            if (languages != null && languages.Length > 0)
            {
                // Walks the list from last to first and stops at the first Chinese entry it finds,
                // so any zh entry beats every en entry. Example: ["zh-CN", "en;q=0.5"] sets en
                // first, then zh-cn gives zh-Hans. ["en-US", "zh-TW;q=0.8"] gives zh-Hant.
                for (int i = languages.Length - 1; i >= 0; i--)
                {
                    string userLanguage = languages[i].ToLower().Trim();
                    if (userLanguage.StartsWith("zh"))
                    {
                        language = "zh-Hant";
                        // Simplified is chosen for tags starting with zh-cn or zh-hans, and for a
                        // bare zh with or without a quality suffix such as "zh;q=0.8". Every other
                        // zh tag, such as zh-tw or zh-hk, stays zh-Hant.
                        if (userLanguage.StartsWith("zh-cn") || userLanguage.StartsWith("zh-hans")
                            || userLanguage.Split(';')[0].Trim() == "zh" || userLanguage.StartsWith("zh-hans-cn"))
                            language = "zh-Hans";
                        break;
                    }
                    else if (userLanguage.StartsWith("en"))
                        language = "en";
                }
            }
            return language;
        }
        public static string GetIpAddress()
        {
            // Sources are tried in a fixed order and the first non-empty one wins: the real-IP and
            // forwarded server variables, then the matching raw headers, then REMOTE_ADDR,
            // REMOTE_HOST and finally UserHostAddress. A forwarded value is returned whole, so it
            // can be a comma-separated list.
            string ipAddress = string.Empty;
            if (string.IsNullOrEmpty(ipAddress) && (HttpContext.Current.Request.ServerVariables["HTTP_X_REAL_IP"] != null))
                ipAddress = HttpContext.Current.Request.ServerVariables["HTTP_X_REAL_IP"].ToString();
            if (string.IsNullOrEmpty(ipAddress) && (HttpContext.Current.Request.ServerVariables["HTTP_REMOTE_ADDR"] != null))
                ipAddress = HttpContext.Current.Request.ServerVariables["HTTP_REMOTE_ADDR"].ToString();
            if (string.IsNullOrEmpty(ipAddress) && (HttpContext.Current.Request.ServerVariables["HTTP_X_FORWARDED_FOR"] != null))
                ipAddress = HttpContext.Current.Request.ServerVariables["HTTP_X_FORWARDED_FOR"].ToString();
            if (string.IsNullOrEmpty(ipAddress) && (HttpContext.Current.Request.Headers["X-Real-IP"] != null))
                ipAddress = HttpContext.Current.Request.Headers["X-Real-IP"].ToString();
            if (string.IsNullOrEmpty(ipAddress) && (HttpContext.Current.Request.Headers["X-Forwarded-For"] != null))
                ipAddress = HttpContext.Current.Request.Headers["X-Forwarded-For"].ToString();
            if (string.IsNullOrEmpty(ipAddress) && (HttpContext.Current.Request.ServerVariables["REMOTE_ADDR"] != null))
                ipAddress = HttpContext.Current.Request.ServerVariables["REMOTE_ADDR"].ToString();
            if (string.IsNullOrEmpty(ipAddress) && (HttpContext.Current.Request.ServerVariables["REMOTE_HOST"] != null))
                ipAddress = HttpContext.Current.Request.ServerVariables["REMOTE_HOST"].ToString();
            if (string.IsNullOrEmpty(ipAddress))
                ipAddress = HttpContext.Current.Request.UserHostAddress;
            return ipAddress;
        }
    }
}
