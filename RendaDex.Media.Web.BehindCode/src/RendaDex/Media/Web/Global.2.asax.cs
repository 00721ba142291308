/*
 * Sets up the web application at start and runs two jobs that span requests. Application_Start
 * reads the upload size limit and the debug switch from appSettings, sets a date format on the
 * starting thread and starts a 30 second timer. Each OnTimer tick checks whether
 * PlayerPasswordPeriod minutes have passed since Last_Password. If so, it starts a task that
 * creates a new password for every device and stores a notice for each one through
 * NotifyPasswordChanged. Application_BeginRequest copies session and forms-auth values, sent in
 * the form or query string of file upload requests, into request cookies before later pipeline
 * stages read them.
 */
using NLog;
using RendaDex.Media.Web.BehindCode.Constant;
using RendaDex.Media.Web.BehindCode.Utility;
using System;
using System.Globalization;
using System.Timers;
using System.Configuration;
using WIT120.HWG.Server.CallInterface;
using WIT120.HWG.Server.Common;
using WIT120.HWG.Server.BLL;

using RendaDex.Media.Service;
using RendaDex.Media.Web.BehindCode.Responders;
using System.Collections.Generic;
using RendaDex.Media.Model.DB;
using System.Threading.Tasks;
using RendaDex.Media.Model.Constant;

namespace RendaDex.Media.Web
{
    public static class GlobalParam
    {
        /// <summary>
        /// Set once in Application_Start from the isdebug setting. When true, cookie setup errors
        /// in Application_BeginRequest are written to the debug log.
        /// </summary>
        public static bool IsDebug { get; set; }
    }

    public class Global : System.Web.HttpApplication
    {
        /// <summary>
        /// 写日志文件对象
        /// </summary>
        public static Logger log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Static so that Application_End can stop the timer created in Application_Start.
        /// </summary>
        static Timer myTimer = null;
        /// <summary>
        /// True from the start of a password round until OnTimer sees that at least a minute has
        /// passed. While it is set, no new round starts.
        /// </summary>
        private static bool Flag_Password = false;
        /// <summary>
        /// Start time of the last password round. Application_Start resets it, so the first round
        /// comes one full period after start-up.
        /// </summary>
        private static DateTime Last_Password = DateTime.Now;

        /// <summary>
        /// In minutes, and zero or less turns password rounds off. A missing or non-numeric setting
        /// makes int.Parse throw while the class is first initialized.
        /// </summary>
        private static int PlayerPasswordPeriod = int.Parse(ConfigurationManager.AppSettings["PlayerPasswordPeriod"]);
        /// <summary>
        /// The services are looked up once, at class initialization, and are shared by every timer
        /// tick and task.
        /// </summary>
        private static PlayerService pservice = ServiceManager.GetByName("PlayerService") as PlayerService;
        private static PlayerPasswordService wservice = ServiceManager.GetByType(typeof(PlayerPasswordService)) as PlayerPasswordService;
        private static MessageService msgService = ServiceManager.GetByType(typeof(MessageService)) as MessageService;

        protected void Application_Start(object sender, EventArgs e)
        {
            ApplicationInitializer.Initialize();
            string strMaxUploadLength = System.Configuration.ConfigurationManager.AppSettings["maxUploadLength"];
            string isdebug = System.Configuration.ConfigurationManager.AppSettings["isdebug"];
            // Default of 100 MB (1024 * 1024 * 100 = 104857600 bytes). It is kept when
            // maxUploadLength is absent or not a whole number.
            long maxUploadLength = 1024 * 1024 * 100;
            bool g_isdebug = false;
            long parsedUploadLength;
            if (long.TryParse(strMaxUploadLength, out parsedUploadLength))
            {
                maxUploadLength = parsedUploadLength;
            }
            // A missing or unparsable isdebug leaves g_isdebug false.
            bool.TryParse(isdebug, out g_isdebug);
            FileConst.MaxUploadLength = maxUploadLength;
            GlobalParam.IsDebug = g_isdebug;
            Last_Password = DateTime.Now;

            // With a 30000 ms interval and AutoReset, OnTimer runs every 30 seconds on a thread
            // pool thread until Application_End closes the timer.
            myTimer = new System.Timers.Timer();
            myTimer.Elapsed += new ElapsedEventHandler(OnTimer);
            myTimer.Interval = 30000;
            myTimer.AutoReset = true;
            myTimer.Enabled = true;

            // The current culture may be read-only, so a clone is made to take the new date
            // patterns.
            CultureInfo info = (CultureInfo)CultureInfo.CurrentCulture.Clone();
            // General date-time formatting joins the short date and long time patterns. With these
            // values, the date and the 24-hour time both come from the short date pattern.
            info.DateTimeFormat.ShortDatePattern = "yyyy-MM-dd HH:mm:ss";
            info.DateTimeFormat.LongTimePattern = "";

            // Setting CurrentCulture affects only the thread that runs Application_Start.
            System.Threading.Thread.CurrentThread.CurrentCulture = info;
            DefaultCulture.SetDefaultCulture(info);

            CallSocket.InitNetMQPublisher("", -1);
            QueueHistoryBLL.InitQueueHistory();
        }

        /// <summary>
        /// Works as a two-phase toggle. With Flag_Password clear, a round starts once
        /// PlayerPasswordPeriod minutes have passed; with the flag set, it is cleared after one
        /// minute. Example with a period of 60: a round starts at the first tick at or past 60
        /// minutes, the flag clears about a minute later, and the next round starts 60 minutes
        /// after the first. Ticks come every 30 seconds, so a round can start up to 30 seconds
        /// late.
        /// </summary>
        private static void OnTimer(object source, ElapsedEventArgs e)
        {
            try
            {
                if (PlayerPasswordPeriod > 0)
                {
                    if (!Flag_Password)
                    {
                        if ((DateTime.Now - Last_Password).TotalMinutes >= PlayerPasswordPeriod)
                        {
                            Flag_Password = true;
                            Last_Password = DateTime.Now;
                            // The work runs on a pool thread so the tick returns at once, and
                            // exceptions thrown inside the task are not seen by the catch below.
                            // Last_Password is set before the task starts, so the period counts
                            // from the start of a round, not its end.
                            Task.Factory.StartNew(() =>
                                {
                                    // Devices are handled one at a time, and each password is
                                    // created before that device's notice is stored.
                                    List<string> deviceids = pservice.FindAllDeviceIds();
                                    foreach (var deviceID in deviceids)
                                    {
                                        var pwd = wservice.CreatePassword(deviceID);
                                        NotifyPasswordChanged(deviceID);
                                    }
                                }
                            );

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
            catch (Exception other)
            {
                log.Error(other);
            }
        }

        /// <summary>
        /// Stores a message addressed to deviceID with a fixed source id and no payload. It expires
        /// 60 seconds after it is created.
        /// </summary>
        private static void NotifyPasswordChanged(string deviceID)
        {
            MessageModel msg = new MessageModel();
            msg.MessageId = System.Guid.NewGuid().ToString();
            msg.SourceId = "4E46E1C1-920A-42B1-9069-239B391121D6";
            msg.TargetId = deviceID;
            msg.Category = 1;
            msg.Type = 301;
            msg.State = 0;
            msg.CreateTime = DateTime.Now;
            msg.ExpiredTime = DateTime.Now.AddSeconds(60);
            msg.Data = null;
            msg.DataLength = 0;
            msg.Priority = 0;
            msgService.StoreMessage(msg, true);
        }

        protected void Session_Start(object sender, EventArgs e)
        {
            string xx = Session.SessionID;
        }

        /// <summary>
        /// Runs before session state and authentication in the pipeline, so cookies added to the
        /// request here are the ones those stages read. Requests without posted files are left
        /// untouched.
        /// </summary>
        protected void Application_BeginRequest(object sender, EventArgs e)
        {
            // Only a Flash file upload, which sends no cookies, takes the session and ticket from its fields.
            if (System.Web.HttpContext.Current.Request.Files.Count == 0) return;
            try
            {
                string form_sess_name = "ASPSESSID";
                string cookie_sess_name = "ASP.NET_SESSIONID";

                // A form field wins over a query string value of the same name. If neither is
                // present, the cookie stays as the client sent it.
                if (System.Web.HttpContext.Current.Request.Form[form_sess_name] != null)
                {
                    UpdateCookie(cookie_sess_name, System.Web.HttpContext.Current.Request.Form[form_sess_name]);
                }
                else if (System.Web.HttpContext.Current.Request.QueryString[form_sess_name] != null)
                {
                    UpdateCookie(cookie_sess_name, System.Web.HttpContext.Current.Request.QueryString[form_sess_name]);
                }
            }
            catch (Exception ex)
            {
                // Tell everyone that there was a problem and log it
                Response.StatusCode = 500;
                // A failure here answers with 500 but still goes on to the forms-auth step below.
                Response.Write("Error Initializing Session");
                if (GlobalParam.IsDebug) log.Debug(ex.ToString());
            }

            // Does the same copy for the forms authentication ticket, under the cookie name set in
            // the forms authentication configuration.
            try
            {
                string form_auth_name = "AUTHID";
                string cookie_auth_name = System.Web.Security.FormsAuthentication.FormsCookieName;

                if (System.Web.HttpContext.Current.Request.Form[form_auth_name] != null)
                {
                    UpdateCookie(cookie_auth_name, System.Web.HttpContext.Current.Request.Form[form_auth_name]);
                }
                else if (System.Web.HttpContext.Current.Request.QueryString[form_auth_name] != null)
                {
                    UpdateCookie(cookie_auth_name, System.Web.HttpContext.Current.Request.QueryString[form_auth_name]);
                }
            }
            catch (Exception)
            {
                // Tell everyone that there was a problem and log it
                Response.StatusCode = 500;
                Response.Write("Error Initializing Forms Authentication");
                if (GlobalParam.IsDebug)
                {
                    log.Debug("Error Initializing Forms Authentication");
                }
            }
        }

        /// <summary>
        /// Changes the request's cookie collection, not the response, so nothing is sent back to
        /// the client. A missing cookie is created first so that Set has one to update.
        /// </summary>
        void UpdateCookie(string cookie_name, string cookie_value)
        {
            System.Web.HttpCookie cookie = System.Web.HttpContext.Current.Request.Cookies.Get(cookie_name);
            if (cookie == null)
            {
                cookie = new System.Web.HttpCookie(cookie_name);
                System.Web.HttpContext.Current.Request.Cookies.Add(cookie);
            }
            cookie.Value = cookie_value;
            System.Web.HttpContext.Current.Request.Cookies.Set(cookie);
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
        /// Stops the password timer so no further ticks fire while the application shuts down.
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
