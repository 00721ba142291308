/*
 * Code-behind for the login page: each load runs LoginHelper.Login and then
 * ResponderManager.Process. The ThreadAbortException from ended or transferred responses is
 * ignored, and other exceptions are logged with NLog.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Threading;
using NLog;
using RendaDex.Media.Web.BehindCode.Responders;

namespace RendaDex.Media.Web
{
    public partial class Login : System.Web.UI.Page
    {
        private static Logger nlog = LogManager.GetCurrentClassLogger();
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                LoginHelper.Login();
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
