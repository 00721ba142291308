/*
 * Answers the "session" responder's single action, getid: after CheckPermission passes, it writes
 * the current ASP.NET session identifier to the response as plain text.
 */
using System;
using System.Web;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Service;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Serialization;
using RendaDex.Media.Web.BehindCode.Utility;
using System.Web.SessionState;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    public class SessionResponder : BaseResponder, IResponder
    {
        public string ID
        {
            get { return "session"; }
        }

        public void Process()
        {
            var request = HttpContext.Current.Request;
            var response = HttpContext.Current.Response;
            HttpSessionState session = HttpContext.Current.Session;
            var action = request.Params.Get("action");
            // The action is trimmed and lowercased, so " GetId " also matches. A missing action
            // stays null, reaches the default branch and writes nothing.
            if (null != action) action = action.Trim().ToLower();

            switch (action)
            {
                case "getid":
                    if (CheckPermission(this.CommonPermission, true))
                        GetId(request, response);
                    break;
                default:
                    break;
            }
        }

        private void GetId(HttpRequest request, HttpResponse response)
        {
            // The id is written raw, not wrapped in the ResponseModel the other responders use.
            string id = HttpContext.Current.Session.SessionID;
            response.Write(id);
        }
    }
}
