/*
 * Serves the locale script for the language held in the session. Process takes the current request
 * and response, and GlobalData builds a path under /js/locale from the session's SELECTED_LANGUAGE
 * value, maps it to a physical file and passes it to ServerTool.ProcessCachedFile as JavaScript.
 */
using RendaDex.Media.Web.BehindCode.Utility;
using System.Web;
using System.Web.SessionState;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    /// <summary>
    ///全局参数响应器
    /// </summary>
    public class GlobalDataResponder : BaseResponder, IResponder
    {
        #region IResponder 成员

        public string ID
        {
            get
            {
                // Fixed key that identifies this responder.
                return "globalData";
            }
        }

        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            GlobalData(request, response);
        }

        /// <summary>
        ///全局参数的处理
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void GlobalData(HttpRequest request, HttpResponse response)
        {
            HttpSessionState session = HttpContext.Current.Session;
            string lanCode = session["SELECTED_LANGUAGE"] as string;
            // For example, a session value of "en" gives "/js/locale/en.js", which MapPath then
            // turns into a disk path.
            string script = string.Format("/js/locale/{0}.js", lanCode);
            string fileName = request.MapPath(script);
            ServerTool.ProcessCachedFile(fileName, request, response, "application/x-javascript");
        }

        #endregion
    }
}
