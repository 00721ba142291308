/*
 * Code-behind for the index page: each load passes the request to ResponderManager.Process. The
 * ThreadAbortException from an ended or transferred response counts as normal completion, and any
 * other exception is logged with NLog.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using RendaDex.Media.Web.BehindCode.Utility;
using RendaDex.Media.Web.BehindCode.Responders;
using System.Threading;
using NLog;

namespace RendaDex.Media.Web
{
    public partial class index : System.Web.UI.Page
    {
        private static Logger nlog = LogManager.GetCurrentClassLogger();
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                ResponderManager.Process();
            }
            catch (ThreadAbortException)
            { }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }
        }
    }
}
