/*
 * Answers "path" requests by using the action parameter to pick one of three handlers, each of
 * which writes plain text to the response. Two of them write the entries from
 * SystemPathConfiguration one per line. The third looks up a single path by name and writes its
 * physical location from MapPath. Every handler logs any exception through nlog and writes an
 * empty body instead.
 */
using NLog;
using RendaDex.Media.Web.BehindCode.Responders;
using RendaDex.Media.Web.BehindCode.Utility;
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    public class PathResponder : BaseResponder, IResponder
    {

        public string ID
        {
            get { return "path"; }
        }

        public void Process()
        {
            var request = HttpContext.Current.Request;
            var response = HttpContext.Current.Response;
            string action = request.Params.Get("action");
            // Lowercasing makes the action match case-insensitive. A missing or unknown action
            // matches no case, so nothing is written.
            if (!string.IsNullOrEmpty(action)) { action = action.ToLower(); }
            switch (action)
            {
                case "getall":
                    GetAllPaths(request, response);
                    break;
                case "gettemporary":
                    GetTemporary(request, response);
                    break;
                case "getbyname":
                    GetByName(request, response);
                    break;
            }
        }

        private void GetAllPaths(HttpRequest request, HttpResponse response)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                foreach (var item in SystemPathConfiguration.GetAllPathInfo(request))
                {
                    sb.AppendFormat("{0}\n", item);
                }
                // Removes the trailing newline, so items a and b give "a\nb". With no items the
                // length is zero, Remove throws, and the catch writes an empty body.
                sb.Remove(sb.Length - 1, 1);
                response.Write(sb.ToString());
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                response.Write("");
            }
        }

        private void GetTemporary(HttpRequest request, HttpResponse response)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                foreach (var item in SystemPathConfiguration.GetTemporaryPathsInfo(request))
                {
                    sb.AppendFormat("{0}\n", item);
                }
                // Same trailing-newline trim and empty-list behaviour as in GetAllPaths.
                sb.Remove(sb.Length - 1, 1);
                response.Write(sb.ToString());
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                response.Write("");
            }
        }

        private void GetByName(HttpRequest request, HttpResponse response)
        {
            try
            {
                string name = request.Params.Get("name");
                string path = SystemPathConfiguration.GetByName(name);
                // Turns the configured virtual path into a physical server path. A failure here is
                // logged and answered with an empty body like any other.
                path = request.MapPath(path);
                response.Write(path);
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                response.Write("");
            }
        }
    }
}
