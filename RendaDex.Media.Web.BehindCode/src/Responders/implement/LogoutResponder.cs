/*
 * Logs the user out and sends them on: the session is abandoned and login cookies are cleared,
 * then the browser is redirected. It goes to the "backurl" request value only when IsLocalUrl
 * accepts it, otherwise to the site root. IsLocalUrl accepts app-relative paths, root-relative
 * paths that don't start a host name, relative paths, and absolute http or https URLs on the
 * current host.
 */
using System;
using System.Web;
using System.Web.SessionState;
using RendaDex.Media.Web;
namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    /// <summary>
    /// 退出接口
    /// </summary>
    public class LogoutResponder : BaseResponder, IResponder
    {
        #region IResponder 成员

        public string ID { get { return "logout"; } }
        /// <summary>
        /// 执行退出功能
        /// </summary>
        public void Process()
        {
            HttpResponse response = HttpContext.Current.Response;
            HttpRequest request = HttpContext.Current.Request;
            HttpSessionState session = HttpContext.Current.Session;
            // Session and cookies are cleared before either redirect, since Response.Redirect ends
            // the response.
            session.Abandon();
            LoginHelper.ClearCookies();

            String tourl = "";
            // Params also searches form, cookies and server variables; a missing key leaves tourl
            // empty, which falls back to the root.
            if (request.Params["backurl"] != null)
            {
                tourl = request.Params["backurl"].ToString();
            }
            // For example, backurl "//host" redirects to "/", while "/news" redirects to "/news".
            if (string.IsNullOrEmpty(tourl) || !IsLocalUrl(request, tourl))
            {
                response.Redirect("/");
            }
            else
            {
                response.Redirect(tourl);
            }
        }

        #endregion

        /// <summary>
        /// Rejects control and whitespace characters first, since browsers may strip them and turn
        /// a harmless-looking value into another target.
        /// </summary>
        private static bool IsLocalUrl(HttpRequest request, string url)
        {
            foreach (char c in url)
            {
                if (char.IsControl(c) || char.IsWhiteSpace(c)) { return false; }
            }
            if (url.StartsWith("~/"))
            {
                return true;
            }
            if (url.StartsWith("/"))
            {
                // "//host" and "/\host" are read by browsers as scheme-relative, leaving the site;
                // a lone "/" is the root.
                return url.Length == 1 || (url[1] != '/' && url[1] != '\\');
            }
            // A leading backslash is rejected, since browsers can read it as a slash.
            if (url.StartsWith("\\"))
            {
                return false;
            }
            Uri uri;
            if (Uri.TryCreate(url, UriKind.Absolute, out uri))
            {
                // Absolute URLs pass only for http or https on the host of the current request,
                // compared case-insensitively.
                return (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                    && string.Equals(uri.Host, request.Url.Host, StringComparison.OrdinalIgnoreCase);
            }
            // Any other value passes only if it parses as a relative URI, such as
            // "page.aspx?id=1".
            return Uri.TryCreate(url, UriKind.Relative, out uri);
        }
    }
}
