/*
 * Starts the web application's background work and adjusts incoming requests. Application_Start
 * reads the upload size limit and the debug switch and starts a 30 second timer. Its OnTimer
 * handler periodically starts a task that gives every device a new password and queues a notice
 * through NotifyPasswordChanged. Application_Start also launches the UploadHandler polling loop on
 * its own thread and then calls Upgrade.ExecSql. Application_BeginRequest copies session and
 * forms-auth values from the form or query string of file upload requests into request cookies,
 * and Global_BeginRequest redirects plain HTTP requests to HTTPS.
 */
using NLog;
using RendaDex.Media.Model;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Constant;
using RendaDex.Media.Service;
using RendaDex.Media.Web.BehindCode.Constant;
using RendaDex.Media.Web.BehindCode.Handlers;
using RendaDex.Media.Web.BehindCode.Responders;
using RendaDex.Media.Web.BehindCode.Utility;
using System;
using System.Configuration;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Web;

namespace RendaDex.Media.Web
{
    public class Global : System.Web.HttpApplication
    {

        public static NLog.Logger log = LogManager.GetCurrentClassLogger();
        private static System.Timers.Timer myTimer = null;

        private static Action jh;

        /// <summary>
        /// Set while a password round is recent. OnTimer clears it once a minute has passed since
        /// Last_Password, and no round starts while it is set.
        /// </summary>
        private static bool Flag_Password = false;
        private static DateTime Last_Password = DateTime.Now;
        /// <summary>
        /// Minutes between password rounds; zero or less disables them. int.Parse throws during
        /// class initialization if the setting is missing or not a number.
        /// </summary>
        private static int PlayerPasswordPeriod = int.Parse(ConfigurationManager.AppSettings["PlayerPasswordPeriod"]);
        private static PlayerService pservice = ServiceManager.GetByName("PlayerService") as PlayerService;
        private static PlayerPasswordService wservice = ServiceManager.GetByType(typeof(PlayerPasswordService)) as PlayerPasswordService;
        ///消息中心
        private static MessageService msgService = ServiceManager.GetByType(typeof(MessageService)) as MessageService;

        protected void Application_Start(object sender, EventArgs e)
        {
            ApplicationInitializer.Initialize();

            string maxUploadLength_str = System.Configuration.ConfigurationManager.AppSettings["maxUploadLength"];

            string isdebug_str = System.Configuration.ConfigurationManager.AppSettings["isdebug"];

            long maxUploadLength = 104857600;

            bool isdebug = false;

            // TryParse sets its out value to 0 when it fails, so the default must be assigned
            // again. For example, an absent setting or "100MB" gives 0 and then 104857600 (100
            // MB).
            if (!long.TryParse(maxUploadLength_str, out maxUploadLength)) maxUploadLength = 104857600;

            // An absent or invalid isdebug leaves isdebug false.
            bool.TryParse(isdebug_str, out isdebug);

            FileConst.MaxUploadLength = maxUploadLength;

            GlobalParam.IsDebug = isdebug;

            // Counting starts at start-up, so the first password round comes one full period
            // later.
            Last_Password = DateTime.Now;

            myTimer = new System.Timers.Timer();

            // Ticks every 30 seconds on a pool thread, and AutoReset keeps the timer firing until
            // Application_End closes it.
            myTimer.Elapsed += OnTimer;

            myTimer.Interval = 30000; // 30 secs

            myTimer.AutoReset = true;

            myTimer.Enabled = true;

            // Start itself creates the thread that runs the endless polling loop, so this thread
            // lives only long enough to launch it.
            var t = new UploadHandler();

            var th = new Thread(t.Start);

            th.Start();

            // Runs only after the timer and the upload loop have been started.
            Upgrade.ExecSql();
        }


        private void Global_BeginRequest(object sender, EventArgs e)
        {

            if (!Request.IsSecureConnection)
            {//ssl判断
                if (!Request.Url.GetLeftPart(UriPartial.Authority).Contains("www"))
                {
                    HttpContext.Current.Response.Redirect(
                        Request.Url.GetLeftPart(UriPartial.Authority).Replace("http://", "https://www."), true);
                }
                else
                {
                    HttpContext.Current.Response.Redirect(
                        Request.Url.GetLeftPart(UriPartial.Authority).Replace("http://", "https://"), true);
                }
            }

        }

        /// <summary>
        /// Uses the same two-phase check: a round starts once PlayerPasswordPeriod minutes have
        /// passed with Flag_Password clear, and the flag clears one minute later. With a period of
        /// 10, a round starts at the first 30-second tick at or past 10 minutes, and the next about
        /// 10 minutes after that.
        /// </summary>
        private static void OnTimer(Object source, ElapsedEventArgs e)
        {
            try
            {
                if (PlayerPasswordPeriod > 0)
                {
                    if (Flag_Password == false)
                    {
                        if ((DateTime.Now - Last_Password).TotalMinutes >= PlayerPasswordPeriod)
                        {
                            Flag_Password = true;
                            Last_Password = DateTime.Now;
                            // The task runs on a pool thread, so its exceptions escape the catch
                            // below. Last_Password is already updated, so a round that fails still
                            // waits a full period before the next one.
                            Task.Factory.StartNew((() =>
                            {
                                var result = pservice.FindAllDeviceIds();
                                foreach (var deviceId in result)
                                {
                                    string s = wservice.CreatePassword(deviceId);
                                    NotifyPasswordChanged(deviceId);
                                }
                            }));
                        }
                    }
                    else
                    {
                        if ((DateTime.Now - Last_Password).TotalMinutes >= 1)
                        {
                            Flag_Password = false;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                log.Error(ex);
            }

        }


        /// <summary>
        /// Queues a password-change notice for one device through the message service. It carries
        /// no data and expires 60 seconds after creation.
        /// </summary>
        private static void NotifyPasswordChanged(string deviceID)
        {
            MessageModel message = new MessageModel();

            message.MessageId = Guid.NewGuid().ToString();

            message.SourceId = "4E46E1C1-920A-42B1-9069-239B391121D6";

            message.TargetId = deviceID;

            message.Category = (int)MessageCategory.WSRequest;

            message.Type = (int)MessageType.NotifyPasswordFlag;

            message.State = (int)MessageState.New;

            message.CreateTime = DateTime.Now;

            message.ExpiredTime = DateTime.Now.AddSeconds(60);

            message.Data = null;

            message.DataLength = 0;

            message.Priority = 0;

            msgService.StoreMessage(message, true);
        }


        protected void Session_Start(object sender, EventArgs e)
        {
            string sSessionId = Session.SessionID;
        }

        /// <summary>
        /// Session state and forms authentication run later in the pipeline and read the request
        /// cookies changed here. Only requests that carry posted files are changed.
        /// </summary>
        protected void Application_BeginRequest(object sender, EventArgs e)
        {

            // workarounds for Flash Player bug where cookies are not sent: only its file uploads take the session and ticket from their fields
            if (HttpContext.Current.Request.Files.Count == 0) return;
            try
            {
                string aspCookieName = "ASPSESSID";
                string aspSessionId = "ASP.NET_SESSIONID";
                // The form value is tried before the query string. Without either, the cookie the
                // client sent stays as it is.
                if (HttpContext.Current.Request.Form[aspCookieName] != null)
                {
                    UpdateCookie(aspSessionId, HttpContext.Current.Request.Form[aspCookieName]);
                }
                else if (HttpContext.Current.Request.QueryString[aspCookieName] != null)
                {
                    UpdateCookie(aspSessionId, HttpContext.Current.Request.QueryString[aspCookieName]);
                }
            }
            catch (Exception err)
            {
                // Answers with 500 but falls through to the forms-auth copy below.
                Response.StatusCode = 500;
                Response.Write("Error Initializing Session");
                if (GlobalParam.IsDebug)
                    log.Debug(err.ToString());
            }

            try
            {
                string authCookieName = "AUTHID";
                // Cookie name set for forms authentication; the AUTHID value is written under this
                // name.
                string authCookieValue = System.Web.Security.FormsAuthentication.FormsCookieName;
                if (HttpContext.Current.Request.Form[authCookieName] != null)
                {
                    UpdateCookie(authCookieValue, HttpContext.Current.Request.Form[authCookieName]);
                }
                else if (HttpContext.Current.Request.QueryString[authCookieName] != null)
                {
                    UpdateCookie(authCookieValue, HttpContext.Current.Request.QueryString[authCookieName]);
                }
            }
            catch (Exception)
            {
                Response.StatusCode = 500;
                Response.Write("Error Initializing Forms Authentication");
                if (GlobalParam.IsDebug)
                {
                    log.Debug("Error Initializing Forms Authentication");
                }
            }


        }

        /// <summary>
        /// Edits only the incoming request's cookies and creates the cookie when absent. Later
        /// modules see the value, while no cookie is sent back to the client.
        /// </summary>
        private void UpdateCookie(string cookie_name, string cookie_value)
        {
            HttpCookie cookie = HttpContext.Current.Request.Cookies.Get(cookie_name);
            if (cookie == null)
            {
                cookie = new HttpCookie(cookie_name);
                System.Web.HttpContext.Current.Request.Cookies.Add(cookie);
            }
            cookie.Value = cookie_value;
            HttpContext.Current.Request.Cookies.Set(cookie);
        }



        protected void Application_AuthenticateRequest(object sender, EventArgs e)
        {

        }

        protected void Application_Error(object sender, EventArgs e)
        {
            if (sender != null)
            {
                log.Error(sender.ToString());
            }
        }

        protected void Session_End(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Closes the timer so no more password checks run once shutdown begins.
        /// </summary>
        protected void Application_End(object sender, EventArgs e)
        {
            if (myTimer != null)
            {
                myTimer.Close();
                myTimer.Dispose();
            }
        }
    }
}
