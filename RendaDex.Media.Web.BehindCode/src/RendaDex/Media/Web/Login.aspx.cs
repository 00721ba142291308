/*
 * Handles the login page: on every load it runs LoginHelper.Login, then ResponderManager.Process,
 * and logs failures.
 */
using NLog;
using RendaDex.Media.Web.BehindCode.Responders;
using System;
namespace RendaDex.Media.Web
{
    public partial class Login : System.Web.UI.Page
    {
        private static NLog.Logger nlog = LogManager.GetCurrentClassLogger();
        protected void Page_Load(object sender, EventArgs e)
        {
            // ThreadAbortException is swallowed because Response.Redirect or Response.End ends a
            // request by aborting its thread.
            try
            {
                LoginHelper.Login();
                ResponderManager.Process();
            }
            catch (System.Threading.ThreadAbortException)
            {

            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }
        }
    }
}
