/*
 * SOAP header carrying UserID and Password as public fields for web service calls.
 */
using System;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;

namespace RendaDex.Media.Web.Services
{
    public class SecurityHeader : SoapHeader
    {
        public String UserID;
        public String Password;
    }
}
