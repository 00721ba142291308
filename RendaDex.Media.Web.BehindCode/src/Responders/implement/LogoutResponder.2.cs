/*
 * Ends the user's login session and sends the browser elsewhere: to the caller-supplied backurl
 * when it passes a local-URL check, otherwise to the site root. Process abandons the session and
 * clears cookies through LoginHelper before it reads backurl, and IsLocalUrl decides whether that
 * value may be followed.
 */
using RendaDex.Media.Web.BehindCode.Responders;
using System;
using System.Web;
using System.Web.SessionState;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    public class LogoutResponder : BaseResponder,IResponder
    {
        public string ID
        {
            get { return "logout"; }
        }

        public void Process()
        {
            HttpResponse prevHttpRsp = HttpContext.Current.Response;
            HttpRequest prevHttpReq = HttpContext.Current.Request;
            HttpSessionState session = HttpContext.Current.Session;
            session.Abandon();
            LoginHelper.ClearCookies();
            string backurl = "";
            if (prevHttpReq.Params["backurl"] != null)
            {
                backurl = prevHttpReq.Params["backurl"].ToString();
            }
            // A missing, empty or rejected backurl falls back to "/", so only values accepted by
            // IsLocalUrl are used as redirect targets.
            if (string.IsNullOrEmpty(backurl) || !IsLocalUrl(prevHttpReq, backurl))
            {
                prevHttpRsp.Redirect("/");
            }
            else
            {
                prevHttpRsp.Redirect(backurl);
            }
        }

        /// <summary>
        /// Any control or whitespace character rejects the URL. After that it accepts "~/" paths,
        /// rooted paths whose second character is not a slash or backslash, absolute http/https
        /// URLs on the request's own host, and other strings that parse as relative URIs. For
        /// example, "/news" passes, but "//host" and "/\host" fail.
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
                return url.Length == 1 || (url[1] != '/' && url[1] != '\\');
            }
            if (url.StartsWith("\\"))
            {
                return false;
            }
            Uri uri;
            if (Uri.TryCreate(url, UriKind.Absolute, out uri))
            {
                return (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                    && string.Equals(uri.Host, request.Url.Host, StringComparison.OrdinalIgnoreCase);
            }
            return Uri.TryCreate(url, UriKind.Relative, out uri);
        }
    }
}
