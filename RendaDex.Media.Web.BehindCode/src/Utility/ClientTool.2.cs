/*
 * Reads two facts from the current HTTP request. The first is the UI language the browser prefers,
 * reduced to en, zh-Hans or zh-Hant. The second is the client's IP address, taken from the first
 * of several proxy headers or server variables that has a value.
 */
using System;
using System.Web;

namespace RendaDex.Media.Web.BehindCode.Utility
{
    /// <summary>
    /// 客户端信息。
    /// </summary>
    public static class ClientTool
    {
        /// <summary>
        /// 识别用户请求的语言
        /// “zh-cn”为中文
        /// “en”为英文
        /// “zh-tw”为繁体
        /// 默认为英文
        /// </summary>
        /// <returns>中文，英文，繁体</returns>
        public static string GetUserLanguage()
        {
            // UserLanguages is null when the request has no Accept-Language header, and the result
            // then stays en.
            string[] languages = HttpContext.Current.Request.UserLanguages;
            string language = "en";
            if (languages != null && languages.Length > 0)
            {
                // The loop walks the list from last to first and stops at the first Chinese entry
                // it meets, so a zh entry wins over English wherever it sits; for example, the
                // list zh-CN then en sets en at index 1, then reaches zh-cn and returns zh-Hans.
                for (int i = languages.Length - 1; i >= 0; i--)
                {
                    string lang = languages[i].ToLower().Trim();
                    if (lang.StartsWith("zh"))
                    {
                        language = "zh-Hant";
                        // Any zh entry defaults to Traditional, and only a zh-cn or zh-hans prefix
                        // or a bare zh switches it to Simplified, so zh-sg or zh-hk give zh-Hant.
                        if (lang.StartsWith("zh-cn") || lang.StartsWith("zh-hans") || lang == "zh" || lang.StartsWith("zh-hans-cn"))
                            language = "zh-Hans";
                        break;
                    }
                    else if (lang.StartsWith("en"))
                        language = "en";
                }
            }
            return language;
        }

        /// <summary>
        /// 获取请求客户的真实IP。
        /// </summary>
        /// <returns>返回IP地址。</returns>
        public static string GetIpAddress()
        {
            // Each check runs only while nothing has been found, so the first source with a
            // non-empty value decides; the order goes from the X-Real-IP server variable through
            // the forwarded headers to REMOTE_ADDR, REMOTE_HOST and finally UserHostAddress.
            string ipAddress = string.Empty;
            //if HTTP_X_FORWARDED_FOR不为空
            //否则返回REMOTE_ADDR
            //反代理才需要REMOTE_ADDR
            if (string.IsNullOrEmpty(ipAddress) && HttpContext.Current.Request.ServerVariables["HTTP_X_REAL_IP"] != null)
                ipAddress = HttpContext.Current.Request.ServerVariables["HTTP_X_REAL_IP"].ToString();
            if (string.IsNullOrEmpty(ipAddress) && HttpContext.Current.Request.ServerVariables["HTTP_REMOTE_ADDR"] != null)
                ipAddress = HttpContext.Current.Request.ServerVariables["HTTP_REMOTE_ADDR"].ToString();
            // Forwarded-for values are returned as sent, without splitting, so a header listing
            // several addresses comes back as the whole comma-separated string.
            if (string.IsNullOrEmpty(ipAddress) && HttpContext.Current.Request.ServerVariables["HTTP_X_FORWARDED_FOR"] != null)
                ipAddress = HttpContext.Current.Request.ServerVariables["HTTP_X_FORWARDED_FOR"].ToString();
            if (string.IsNullOrEmpty(ipAddress) && HttpContext.Current.Request.Headers["X-Real-IP"] != null)
                ipAddress = HttpContext.Current.Request.Headers["X-Real-IP"].ToString();
            if (string.IsNullOrEmpty(ipAddress) && HttpContext.Current.Request.Headers["X-Forwarded-For"] != null)
                ipAddress = HttpContext.Current.Request.Headers["X-Forwarded-For"].ToString();
            //进要最后尝试REMOTE_ADDR字段，一般情况下，这个字段不会存在IIIS服务器级联的情况
            if (string.IsNullOrEmpty(ipAddress) && HttpContext.Current.Request.ServerVariables["REMOTE_ADDR"] != null)
                ipAddress = HttpContext.Current.Request.ServerVariables["REMOTE_ADDR"].ToString();
            if (string.IsNullOrEmpty(ipAddress) && HttpContext.Current.Request.ServerVariables["REMOTE_HOST"] != null)
                ipAddress = HttpContext.Current.Request.ServerVariables["REMOTE_HOST"].ToString();
            // This is the last fallback, and UserHostAddress comes from the connection itself
            // rather than from any header.
            if (string.IsNullOrEmpty(ipAddress))
                ipAddress = HttpContext.Current.Request.UserHostAddress;
            return ipAddress;
        }
    }
}
