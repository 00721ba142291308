/*
 * Serves the locale script for the current session's language. Process takes the current request
 * and response and passes them to GlobalData. GlobalData builds /js/locale/{language}.js from the
 * session's SELECTED_LANGUAGE value, maps it to a physical path and hands it to
 * ServerTool.ProcessCachedFile with a JavaScript content type.
 */
using System.Web;
using System.Web.SessionState;
using RendaDex.Media.Service;
using RendaDex.Media.Web.BehindCode.Utility;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    public class GlobalDataResponder : BaseResponder, IResponder
    {
        #region IResponder Members

        public string ID
        {
            get { return "globalData"; }
        }

        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            this.GlobalData(request, response);
        }

        #endregion

        #region Private function

        /// <summary>
        /// 获取国际化资源数据文件
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void GlobalData(HttpRequest request, HttpResponse response)
        {
            HttpSessionState session = HttpContext.Current.Session;
            string language = session["SELECTED_LANGUAGE"] as string;
            // If the session holds no language string, the null formats as empty text and the path
            // becomes /js/locale/.js.
            string relativeFilePath = string.Format("/js/locale/{0}.js", language);
            string path = request.MapPath(relativeFilePath);
            ServerTool.ProcessCachedFile(path, request, response, "application/x-javascript");
           
        }

        #endregion
    }
}
