/*
 * Serves CSS files: Process clears the response headers, takes the "path" query value and passes
 * it to ResponseCachedFile. That method maps the path to a server file and answers 404 unless the
 * path is non-empty and ends in ".css". Accepted files go to ServerTool.ProcessCachedFile with a
 * text/css content type.
 */
namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    using RendaDex.Media.Web.BehindCode.Utility;
    using System;
    using System.IO;
    using System.Web;

    public class CssResponder : BaseResponder, IResponder
    {
        public string ID
        {
            get
            {
                return "css";
            }
        }

        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            response.ClearHeaders();
            string path = request.Params.Get("path");
            this.ResponseCachedFile(request, response, path);
        }

        private void ResponseCachedFile(HttpRequest request, HttpResponse response, string path)
        {
            // MapPath turns the request-relative path into a physical file path, and the extension
            // test below is made on that mapped path.
            string relativePath = request.MapPath(path);
            // The extension test ignores case, so "site.CSS" is served while "site.js" or an empty
            // path returns 404 with no body.
            if (string.IsNullOrEmpty(path) || !string.Equals(Path.GetExtension(relativePath), ".css", StringComparison.OrdinalIgnoreCase))
            {
                response.StatusCode = 404;
                return;
            }
            ServerTool.ProcessCachedFile(relativePath, request, response, "text/css");
        }
    }
}
