/*
 * Routes open-API requests to handler objects. The static constructor scans the executing assembly
 * once for concrete classes that implement IAPI, creates one instance of each and stores it under
 * its lower-cased ID. Process reads the accessToken and apiID request parameters and checks the
 * token against Utility.TokenConfiguration.EnableTokens. It then looks up the handler and calls
 * Prepare and then Process on it. Every other outcome writes a serialized ResponseCode, and the
 * response is ended in every branch.
 */
using System;
using System.Web;
using System.Collections;
using System.Reflection;
using RendaDex.Media.Serialization;

namespace RendaDex.Media.Web.BehindCode.API
{
    /// <summary> 
    /// API管理器
    /// </summary>
    public static class APIManager
    {
        /// <summary>
        /// Holds one instance per handler type, shared by all requests, so any field a handler
        /// keeps is seen by every request that reaches it.
        /// </summary>
        private static Hashtable apis;

        static APIManager()
        {
            // The synchronized wrapper covers the writes made here; after the static constructor
            // the table is only read.
            apis = Hashtable.Synchronized(new Hashtable());

            Assembly asm = Assembly.GetExecutingAssembly();
            // Keeps only non-abstract classes that directly list IAPI among their interfaces,
            // because Activator.CreateInstance needs a concrete type with a public parameterless
            // constructor; a type without one makes this static constructor fail.
            Type[] types = Array.FindAll(asm.GetTypes(),
                             t => t.IsClass && !t.IsAbstract &&
                              Array.Exists(t.GetInterfaces(),
                                             ti => ti == typeof(IAPI)));
            foreach (Type t in types)
            {
                IAPI api = Activator.CreateInstance(t) as IAPI;
                // Keys are lower-cased so lookups ignore case; two handlers whose IDs differ only
                // by case share a key, and the one met later in GetTypes order replaces the
                // earlier.
                apis[api.ID.ToLower()] = api;
            }
        }

        /// <summary>
        /// 处理请求
        /// </summary>
        public static void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;

            try
            {
                string accessToken = request.Params.Get("accessToken");

                // A token counts as valid when the EnableTokens lookup returns non-null; a missing
                // accessToken parameter skips the lookup and goes to the 504 branch.
                if (accessToken!=null && Utility.TokenConfiguration.EnableTokens[accessToken] != null)
                {
                    string apiId = request.Params.Get("apiID");

                    IAPI api = null;
                    if (apiId != null)
                    {
                        // Trimmed and lower-cased to match the stored keys, e.g. " Foo " becomes
                        // "foo".
                        apiId = apiId.Trim().ToLower();
                        if (apis.ContainsKey(apiId))
                            api = apis[apiId.ToLower()] as IAPI;
                    }

                    if (api != null)
                    {
                        // Prepare runs first so settings such as the no-cache header from BaseAPI
                        // are applied before the handler writes its output.
                        api.Prepare();
                        api.Process();
                    }
                    else
                    {
                        Models.ResponseCode rc = new Models.ResponseCode();
                        rc.ErrorCode = "501";
                        rc.ErrorMsg = "api not exsit";

                        string text = JsonHelper.SerializeObject(rc);
                        response.Write(text);
                    }
                }
                else
                {
                    Models.ResponseCode rc = new Models.ResponseCode();
                    rc.ErrorCode = "504";
                    rc.ErrorMsg = "invalid access token";

                    string text = JsonHelper.SerializeObject(rc);
                    response.Write(text);
                }
            }
            catch
            {
                // Any exception lands here, including one from the token lookup or from the
                // handler's Prepare or Process, and is reported as 502.
                Models.ResponseCode rc = new Models.ResponseCode();
                rc.ErrorCode = "502";
                rc.ErrorMsg = "can not find api";

                string text = JsonHelper.SerializeObject(rc);
                response.Write(text);
            }
            finally
            {
                // Runs after success, error replies and exceptions alike, so nothing is appended
                // after the JSON.
                response.End();
            }
        }
    }
}
