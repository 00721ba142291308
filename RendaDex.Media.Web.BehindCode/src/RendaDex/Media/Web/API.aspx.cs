/*
 * Page whose load hands the request to APIManager.Process and logs any exception it throws.
 */
using NLog;
using RendaDex.Media.Web.BehindCode.API;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace RendaDex.Media.Web {
    public partial class API : System.Web.UI.Page {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        private static Logger nlog = NLog.LogManager.GetCurrentClassLogger();

        protected void Page_Load( object sender, EventArgs e ) {
            // Ending a response early raises ThreadAbortException in ASP.NET; it is caught apart
            // so those endings are not logged.
            try {
                BehindCode.API.APIManager.Process();
            }
            catch ( System.Threading.ThreadAbortException ) {
                // do nothing
            }
            catch ( Exception ex ) {
                nlog.Error( ex );
            }
        }
    }
}
