/*
 * Passes each load of the sw page to ResponderManager.Process; Action.aspx transfers user and role
 * requests here. ThreadAbortException is ignored and other exceptions are logged.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Threading;
using NLog;
using RendaDex.Media.Web.BehindCode.Responders;

namespace RendaDex.Media.Web
{
    public partial class sw : System.Web.UI.Page
    {
        private static Logger nlog = LogManager.GetCurrentClassLogger();
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                ResponderManager.Process();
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
