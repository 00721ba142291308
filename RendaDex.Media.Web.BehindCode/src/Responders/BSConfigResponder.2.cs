/*
 * Answers "bsconfig" requests by dispatching on the lowercased action parameter to one of two
 * handlers, each of which writes a single text value to the response and flushes it. "servertime"
 * formats Common.NowWithM with a caller-chosen format, falling back to a fixed default.
 * "servervalidatetime" passes ServerValidate the path of Media.Business.dll, located one directory
 * above the site root. In both handlers a thrown exception is logged through nlog and its message
 * is written in place of the result, so the caller always gets plain text back.
 */
using RendaDex.Media.Constant;
using RendaDex.Media.Validate;
using System;
using System.Web;
using System.IO;
using System.Web.SessionState;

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
            HttpResponse resp = HttpContext.Current.Response;
            // The action parameter must be present; an action matching neither case leaves the
            // response empty.
            string action = req.Params.Get("action").ToLower();
            switch (action)
            {
                case "servertime":
                    ServerTime(req, resp);
                    break;
                case "servervalidatetime":
                    ServervalidateTime(req, resp);
                    break;
            }
        }

        #endregion

        /// <summary>
        /// The four listed formats are matched literally. Any other non-empty string is used
        /// directly as a custom DateTime format, and one that throws FormatException falls to the
        /// catch, which returns the default format.
        /// </summary>
        private string tryGetServerTime(string dtFormat)
        {
            try
            {
                // Null and empty both give the same default the catch uses.
                if (string.IsNullOrEmpty(dtFormat))
                    return Common.NowWithM.ToString("yyyy-MM-dd HH-mm-ss [zzz].ffffff");

                switch (dtFormat)
                {
                    case "yyyy/MM/dd":
                        return Common.NowWithM.ToString("yyyy/MM/dd");
                    case "yyyy/MM/dd HH:mm:ss":
                        return Common.NowWithM.ToString("yyyy/MM/dd HH:mm:ss");
                    case "yyyy-MM-dd HH-mm-ss [zzz].ffffff":
                        return Common.NowWithM.ToString("yyyy-MM-dd HH-mm-ss [zzz].ffffff");
                    case "HH:mm:ss":
                        return Common.NowWithM.ToString("HH:mm:ss");
                    default:
                        return Common.NowWithM.ToString(dtFormat);
                }
            }
            catch
            {
                return Common.NowWithM.ToString("yyyy-MM-dd HH-mm-ss [zzz].ffffff");
            }

        }

        private void ServerTime(HttpRequest req, HttpResponse res)
        {
            try
            {
                string dtFormat = req.Params.Get("dtformat");
                // Params searches the query string, form, cookies and server variables, so
                // dtformat may arrive by any of them.
                res.Write(tryGetServerTime(dtFormat));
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
                // MapPath("/") is the physical site root and Parent is the folder above it; if the
                // root has no parent, the resulting exception is caught below and its message is
                // returned.
                DirectoryInfo parentDicPath = new DirectoryInfo(HttpContext.Current.Server.MapPath("/"));
                string vPath = Path.Combine(parentDicPath.Parent.FullName, "Media.Business.dll");
                res.Write(ServerValidate.Instance().GetTime_webtime(vPath));
                res.Flush();
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                res.Write(ex.Message);
            }
        }
    }
}
