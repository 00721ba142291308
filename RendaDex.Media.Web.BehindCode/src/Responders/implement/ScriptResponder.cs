/*
 * Serves JavaScript files through a single endpoint. Process picks a handler by the "key"
 * parameter, and each handler turns the request into an application-relative script path.
 * ResponseCachedFile maps that path to disk and hands it to ServerTool.ProcessCachedFile as
 * application/x-javascript. Unknown keys and rejected paths answer 404.
 */
using System;
using System.Web;
using RendaDex.Media.Web.BehindCode.Utility;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    public class ScriptResponder : BaseResponder, IResponder
    {
        #region Responders

        public string ID
        {
            get { return "script"; }
        }

        /// <summary>
        /// The empty override means the base Prepare logic is not run for script requests.
        /// </summary>
        public override void Prepare()
        {

        }
        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            // Headers already buffered for this response are dropped before either the file or the
            // 404 is written.
            response.ClearHeaders();

            string key = request.Params.Get("key");

            switch (key.ToLower())
            {
                case "ext":
                    this.ProcessExt(request, response);
                    break;
                case "jquery":
                    this.ProcessJQuery(request, response);
                    break;
                case "class":
                    this.ProcessClass(request, response);
                    break;
                default:
                    response.StatusCode = 404;
                    break;
            }
        }

        #endregion

        private void ProcessExt(HttpRequest request,HttpResponse response)
        {
            string version = request.Params.Get("version");
            bool debug = false;
            if (version != null)
                if (version.ToLower() == "debug")
                    debug = true;

            // A "version" of "debug" (any case) selects the commented build,
            // "/ext4/ext-all-debug-w-comments.js". Any other or absent value gives
            // "/ext4/ext-all.js".
            string path = "/ext4/ext-all" + (debug ? "-debug-w-comments" : "") + ".js";

            this.ResponseCachedFile(request, response, path);
        }

        private void ProcessJQuery(HttpRequest request, HttpResponse response)
        {
            string version = request.Params.Get("version");
            bool debug = false;
            if (version != null)
                if (version.ToLower() == "debug")
                    debug = true;

            // Debug maps to the -vsdoc file; otherwise the .min file is served.
            string path = "/JQuery/jquery-1.4.1" + (debug ? "-vsdoc" : ".min") + ".js";

            this.ResponseCachedFile(request, response, path);
        }

        private void ProcessClass(HttpRequest request, HttpResponse response)
        {
            string path = request.Params.Get("path");

            // Only paths ending in ".js" (ignoring case) are served. A missing path or any other
            // extension gets a 404 and no body.
            if (path == null || !path.EndsWith(".js", StringComparison.OrdinalIgnoreCase))
            {
                response.StatusCode = 404;
                return;
            }

            this.ResponseCachedFile(request, response, path);
        }

        private void ResponseCachedFile(HttpRequest request, HttpResponse response,string path)
        {
            // MapPath turns the virtual path into a physical file path under the application.
            string temp = request.MapPath(path);

            ServerTool.ProcessCachedFile(temp, request, response, "application/x-javascript");

        }
    }
}
