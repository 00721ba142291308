/*
 * Serves stylesheet files named by the request's "path" parameter. Process clears any headers
 * already set and hands the path to ResponseCachedFile. That method maps the virtual path to a
 * physical file, answers 404 unless the path is non-empty and ends in .css, and otherwise lets
 * ServerTool.ProcessCachedFile write the file as text/css.
 */
#region Namespace

using System.Web;

using RendaDex.Media.Web.BehindCode.Utility;

#endregion

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    public class CssResponder : BaseResponder, IResponder
    {
        #region IResponder Members

        public string ID
        {
            get { return "css"; }
        }

        #endregion

        #region IResponder Members

        public void Process()
        {
            #region Preparation

            HttpRequest request = HttpContext.Current.Request;

            HttpResponse response = HttpContext.Current.Response;

            response.ClearHeaders();

            #endregion

            string path = request.Params.Get("path");

            ResponseCachedFile(request, response, path);
        }

        #endregion

        private void ResponseCachedFile(HttpRequest request, HttpResponse response, string path)
        {
            string fileName = request.MapPath(path);
            // The extension test ignores case, so "site.CSS" is served while "site.js" or an
            // extensionless path gets a bare 404 with no body.
            if (string.IsNullOrEmpty(path) || !string.Equals(System.IO.Path.GetExtension(fileName), ".css", System.StringComparison.OrdinalIgnoreCase))
            {
                response.StatusCode = 404;
                return;
            }
            ServerTool.ProcessCachedFile(fileName, request, response, "text/css");
        }
    }
}
