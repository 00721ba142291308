/*
 * Page whose load passes the request to ResponderManager.Process and writes other exceptions to
 * the static NLog logger.
 */
using System;
using System.Threading;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;

using NLog;
using RendaDex.Media.Web.BehindCode.Responders;

namespace RendaDex.Media.Web
{
    public partial class sw : System.Web.UI.Page
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        private static Logger nlog = NLog.LogManager.GetCurrentClassLogger();

        protected void Page_Load(object sender, EventArgs e)
        {
            // ThreadAbortException, raised when a response ends early, is caught separately so
            // only real failures reach the log.
            try
            {
                ResponderManager.Process();
            }
            catch (ThreadAbortException)
            {
                // do nothing
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }
        }
    }
}
