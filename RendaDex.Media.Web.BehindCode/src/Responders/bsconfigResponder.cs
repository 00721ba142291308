/*
 * Serves "bsconfig" requests by reading the action parameter, lowercasing it, and sending the
 * request to one of two handlers that write a single text result and flush it. "servertime"
 * returns Common.NowWithM formatted by the optional dtformat parameter. "servervalidatetime"
 * returns what ServerValidate reports for the Media.Business.dll file in the folder above the site
 * root. If a handler throws, the exception is logged and its message is written instead of the
 * result.
 */
using System;
using System.Web;
using RendaDex.Media.Service;
using System.IO;
using RendaDex.Media.Serialization;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Web.BehindCode.Utility;
namespace RendaDex.Media.Web.BehindCode.Responders
{
    public class BSConfigResponder : BaseResponder, IResponder
    {
        #region IResponder 成员

        public string ID
        {
            get { return "bsconfig"; }
        }

        public void Process()
        {
            HttpRequest req = HttpContext.Current.Request;
            HttpResponse res = HttpContext.Current.Response;
            // A request without an action parameter cannot be dispatched; an unknown action writes
            // nothing.
            string action = req.Params.Get("action").ToLower();
            switch (action)
            {
                case "servertime":
                    ServerTime(req, res);
                    break;
                case "servervalidatetime":
                    ServervalidateTime(req, res);
                    break;                              
            }
        }

        /// <summary>
        /// The listed formats are matched literally and an unmatched string is used as a custom
        /// format after the switch. An invalid format throws FormatException, and the catch then
        /// returns the default "yyyy-MM-dd HH-mm-ss [zzz].ffffff" text.
        /// </summary>
        private string tryGetServerTime(string dtFormat)
        {
            try
            {
                if (String.IsNullOrEmpty(dtFormat))
                {
                    return RendaDex.Media.Constant.Common.NowWithM.ToString(
                        "yyyy-MM-dd HH-mm-ss [zzz].ffffff");
                }

                switch (dtFormat)
                {
                    case "yyyy/MM/dd":
                        return RendaDex.Media.Constant.Common.NowWithM.ToString(
                        "yyyy/MM/dd");
                    case "yyyy/MM/dd HH:mm:ss":
                        return RendaDex.Media.Constant.Common.NowWithM.ToString(
                        "yyyy/MM/dd HH:mm:ss");
                    case "yyyy-MM-dd HH-mm-ss [zzz].ffffff":
                        return RendaDex.Media.Constant.Common.NowWithM.ToString(
                            "yyyy-MM-dd HH-mm-ss [zzz].ffffff");
                    case "HH:mm:ss":
                        return RendaDex.Media.Constant.Common.NowWithM.ToString(
                            "HH:mm:ss");
                }
                return RendaDex.Media.Constant.Common.NowWithM.ToString(
                    dtFormat);
            }
            catch
            {
                return RendaDex.Media.Constant.Common.NowWithM.ToString(
                    "yyyy-MM-dd HH-mm-ss [zzz].ffffff");
            }
        }


        private void ServerTime(HttpRequest req, HttpResponse res)
        {            
            try
            {                

                // A missing dtformat gives null, which tryGetServerTime treats as a request for
                // the default format.
                string format = req.Params.Get("dtformat");
                res.Write(tryGetServerTime(format));
                // Flush sends the time right away; on error, the exception message replaces the
                // time in the response.
                res.Flush();
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                res.Write(ex.Message);
            }
           
        }

        private void ServervalidateTime(HttpRequest req, HttpResponse res)
        {
            try
            {
                // Parent of the mapped site root is the folder that is expected to hold
                // Media.Business.dll; if there is no parent, the failure is caught and its message
                // is returned.
                DirectoryInfo dir = new DirectoryInfo(HttpContext.Current.Server.MapPath("/"));
                string bussinessPath = System.IO.Path.Combine(dir.Parent.FullName, "Media.Business.dll");
                res.Write(RendaDex.Media.Validate.ServerValidate.Instance().GetTime_webtime(bussinessPath));
                res.Flush();
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                res.Write(ex.Message);
            }            
        }

        #endregion
    }
}
