/*
 * Routes every Ajax request to its handler. The static constructor finds each concrete IResponder
 * in this assembly and keeps one shared instance per ID, so the same object serves all requests.
 * Process tries three routes in order: systemType=evaluate goes to EvaluetService, a responderID
 * found in the HWGResponderID setting goes to HWGResponder, and anything else is looked up by
 * lower-cased ID. Every outcome, errors included, ends the response in the finally block.
 */
using RendaDex.Media.Serialization;
using NLog;
using RendaDex.Media.NetWork;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.Web;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Reflection;
using System.Web;
using System.Web.SessionState;
using System.Configuration;
using WIT120.HWG.Server.Responder.HWG;
using Evaluate.Service;

namespace RendaDex.Media.Web.BehindCode.Responders
{
    public static class ResponderManager
    {
        private static Logger nlog;
        private static Hashtable responders;
        private static ConcurrentDictionary<string, long> ReponderPool;

        static ResponderManager()
        {
            nlog = LogManager.GetCurrentClassLogger();
            responders = Hashtable.Synchronized(new Hashtable());
            ReponderPool = new ConcurrentDictionary<string, long>();
            
            //反射出所有实现了IResponder接口的类型集合，然后为之实例化，缓存到responders里面。
            Assembly assembly = Assembly.GetExecutingAssembly();

            Type[] types = Array.FindAll(assembly.GetTypes(),
                                         (t) =>
                                         t.IsClass && !t.IsAbstract &&
                                         Array.Exists(t.GetInterfaces(), (ti) => ti == typeof(IResponder)));

            foreach (Type t in types)
            {
                // Each responder needs a public parameterless constructor. A type without one
                // makes the static constructor fail, and every later use of ResponderManager then
                // throws TypeInitializationException.
                IResponder responder = Activator.CreateInstance(t) as IResponder;

                // IDs are stored lower-cased, and a later type with the same ID replaces an
                // earlier one.
                responders[responder.ID.ToLower()] = responder;
            }
        }

        public static void Process()
        {
            HttpRequest req = HttpContext.Current.Request;
            HttpResponse resp = HttpContext.Current.Response;
            Stopwatch sw = null;
            if (GlobalParam.IsDebug)
            {
                sw = Stopwatch.StartNew();
            }
            try
            {
                string responderID = req.Params.Get("responderID");
                string systemType = req.Params.Get("systemType");
                // This check runs before responderID is used, so an evaluate request never reaches
                // the responders below.
                if (req.Params.Get("systemType") == "evaluate")
                {
                    EvaluetService ies = new EvaluetService();
                    ies.DoEvaluetMethod(req, resp);
                    return;

                }
                // The setting must exist; if it does not, the exception goes to the catch below
                // and the client receives the error model.
                string[] responds = ConfigurationManager.AppSettings["HWGResponderID"].ToString().Split(',');

                foreach (string respond in responds)
                {
                    // This is a substring match that is case-sensitive: an entry "hwgQuery"
                    // accepts responderID "hwg" or "Query", unlike the exact lower-cased lookup
                    // below.
                    if (respond.Contains(responderID))
                    {
                        HWGResponder hwgRespond = new HWGResponder();
                        hwgRespond.DoHWGMethod(req, resp);
                        return;
                    }
                }
               
                IResponder target = null;
                if (responderID != null)
                {
                    // Trimming and lower-casing let " Login " and "login" reach the same
                    // responder.
                    responderID = responderID.Trim().ToLower();

                    if (responders.ContainsKey(responderID))
                        target = responders[responderID.ToLower()] as IResponder;
                }

                if (target != null)
                {
                    HttpSessionState session = HttpContext.Current.Session;
                    UserModel user = HttpContext.Current.Session["USER"] as UserModel;

                    // Only responders that override CheckLoginOrNot to return true are guarded.
                    // The session is abandoned and cookies are cleared, so the client starts a
                    // fresh login after it reads sw_no_login.
                    if (target.CheckLoginOrNot() && user == null)
                    {
                        session.Abandon();

                        LoginHelper.ClearCookies();

                        ResponseModel rm = new ResponseModel();
                        rm.First = false;
                        rm.Success = "sw_no_login";
                        string content = JsonHelper.SerializeObject(rm);
                        resp.Write(content);
                    }
                    else
                    {
                        // Prepare runs first, so its headers, such as no-cache from BaseResponder,
                        // are set before Process writes the body.
                        target.Prepare();
                        target.Process();
                    }
                }
                else
                {
                    // An unknown or missing responderID gets a model with First=false and no
                    // message.
                    ResponseModel rm = new ResponseModel();
                    rm.First = false;

                    string content = JsonHelper.SerializeObject(rm);
                    resp.Write(content);
                }
            }
            catch (Exception ex)
            {
                ResponseModel rm = new ResponseModel();
                rm.First = false;
                // The exception message goes to the client in Fourth, and the full exception is
                // logged.
                rm.Fourth = ex.Message;

                string content = JsonHelper.SerializeObject(rm);
                resp.Write(content);

                nlog.Error(ex);
            }
            finally
            {
                if (GlobalParam.IsDebug && sw != null)
                {
                    sw.Stop();
                    nlog.Info("Request{0},耗时{1}", HttpExt.FullUrl(req), sw.Elapsed);
                }
                // This also runs after the early returns of the evaluate and HWG routes, so those
                // routes are timed in debug mode and their responses are ended here too.
                resp.End();
            }
        }

    }
}
