/*
 * Returns the current ASP.NET session id as plain text when the request's "action" is "getid".
 * Process trims and lower-cases the action first, so values such as " GetId " also match, and any
 * other action writes nothing.
 */
using System;
using RendaDex.Media.Model.Web;
using System.Web;
using System.Web.SessionState;
using RendaDex.Media.Model;
using System.Runtime.Remoting.Messaging;
using RendaDex.Media.Web.BehindCode.Utility;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Service;
using RendaDex.Media.Constant;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using RendaDex.Media.Serialization;
using System.Security.Cryptography;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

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
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            HttpSessionState session = HttpContext.Current.Session;

            string action = request.Params.Get("action");
            // A null action stays null and matches no case.
            if (action != null) action = action.Trim().ToLower();

            switch (action)
            {
                case "getid":
                    GetId(request, response);
                    break;
            }
        }

        private void GetId(HttpRequest request, HttpResponse response)
        {
            string id = HttpContext.Current.Session.SessionID;
            // The id is written bare, without the ResponseModel wrapper that the other responders
            // send.
            response.Write(id);
        }
    }
}
