/*
 * Code-behind for the API page: each load passes the whole request to APIManager.Process. The
 * ThreadAbortException that ASP.NET raises when a response is ended or transferred is ignored, and
 * any other exception is logged with NLog.
 */
using System;
using System.Threading;
using RendaDex.Media.Serialization;
using RendaDex.Media.Web.BehindCode.API;
using NLog;
using RendaDex.Media.Web.BehindCode.Responders;
using RendaDex.Media.Model;
using RendaDex.Media.Web.BehindCode.Utility;
namespace RendaDex.Media.Web
{
    public partial class API : System.Web.UI.Page
    {
        private static Logger nlog = LogManager.GetCurrentClassLogger();
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                APIManager.Process();
            }
            catch(ThreadAbortException)
            {}
            catch (Exception ex)
            {
                nlog.Error(ex);
            }

        }
       
    }
}
