/*
 * Dispatches each request to one IResponder chosen by the responderID request parameter, and
 * writes a JSON ResponseModel itself whenever no responder runs. The static constructor finds
 * every concrete IResponder in the executing assembly once and keeps a single shared instance per
 * lowercased ID. Process looks the ID up, enforces the login check, calls Prepare before Process,
 * and always ends the response.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Web;
using Newtonsoft.Json;
using NLog;
using RendaDex.Media.Model.Web;
using RendaDex.Media.NetWork;
using RendaDex.Media.Serialization;
using System.Collections.Concurrent;
using System.Diagnostics;

namespace RendaDex.Media.Web.BehindCode.Responders
{
    public static class ResponderManager
    {
        #region 初始化

        private static readonly NLog.Logger nlog = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Static field initializers run before this body whatever their textual position, so
        /// responders already exists here. Each responder is built through its parameterless
        /// constructor. When two types have the same ID after ToLower, only the one met last is
        /// kept.
        /// </summary>
        static ResponderManager()
        {
            var assembly = Assembly.GetExecutingAssembly();

            var responderTypes = Array.FindAll(assembly.GetTypes(),
                (t) => t.IsClass && (!t.IsAbstract) &&
                    Array.Exists(t.GetInterfaces(),
                    (ti) => ti == typeof(IResponder)));

            foreach (var t in responderTypes)
            {
                var responder = Activator.CreateInstance(t) as IResponder;
                responders[responder.ID.ToLower()] = responder;
            }
        }

        #endregion
        /// <summary>
        /// Keys are lowercased IDs. Each instance is shared by all requests, so any state a
        /// responder keeps between Prepare and Process is seen by concurrent requests.
        /// </summary>
        private static Hashtable responders = Hashtable.Synchronized(new Hashtable());
        private static ConcurrentDictionary<string ,long> ReponderPool= new ConcurrentDictionary<string, long>() ;
        public static void Process()
        {
            var request = HttpContext.Current.Request;
            var response = HttpContext.Current.Response;

            
            Stopwatch stopWatch =null;
            if (GlobalParam.IsDebug)
            {
                stopWatch = Stopwatch.StartNew();
            }
            string responderID;
            try
            {
                // Params merges the query string, form, cookies and server variables. A missing
                // value leaves the responder null, and the request falls to the default reply.
                // Example: " UserList " becomes "userlist" before the lookup.
                responderID = request.Params.Get("responderID");
                IResponder reponder = null;
                if (null != responderID)
                {
                    responderID = responderID.Trim().ToLower();
                    if (responders.ContainsKey(responderID))
                        reponder = responders[responderID.ToLower()] as IResponder;
                }

                // A responder asks for login through CheckLoginOrNot. When the session has no
                // USER, the session is abandoned, the cookies are cleared and the client gets
                // Success = "sw_no_login"; the responder is not run.
                if (null != reponder && reponder.CheckLoginOrNot() && HttpContext.Current.Session["USER"] == null)
                {
                    HttpContext.Current.Session.Abandon();

                    LoginHelper.ClearCookies();

                    var responseModel = new ResponseModel();
                    responseModel.First = false;
                    responseModel.Success = "sw_no_login";
                    response.Write(JsonHelper.SerializeObject(responseModel));
                }
                else if (null != reponder)
                {
                    reponder.Prepare();

                    reponder.Process();
                }
                else
                {
                    // An unknown or missing ID gets a ResponseModel with only First = false set.
                    var responseModel = new ResponseModel();
                    responseModel.First = false;
                    var str = JsonHelper.SerializeObject(responseModel);
                    response.Write(str);
                }
            }
            catch (Exception ex)
            {
                // Any exception from the responder is logged and reported as First = false, with
                // the message in Fourth. Output the responder wrote before failing stays in the
                // response ahead of this JSON.
                var responseModel = new ResponseModel();
                responseModel.First = false;
                responseModel.Fourth = ex.Message;
                var str = JsonHelper.SerializeObject(responseModel);
                response.Write(str);
                nlog.Error(ex);
            }
            finally
            {
                if (GlobalParam.IsDebug&&stopWatch !=null)
                {
                    stopWatch.Stop();
                    nlog.Info("Request{0},耗时{1}", request.FullUrl(), stopWatch.Elapsed);
                }
                
                // Response.End runs on every path, so nothing can be written to the response after
                // Process returns. Timing is logged only when GlobalParam.IsDebug was set at the
                // start.
                response.End();
            }
        }
    }
}
