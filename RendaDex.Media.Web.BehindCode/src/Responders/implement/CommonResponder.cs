/*
 * Looks up a service by the "class" parameter and collects its public instance methods named by
 * "method". It calls the first one whose parameter count matches the JSON array in "arguments".
 * JSON objects and arrays are read again as the parameter's declared type, and other IConvertible
 * values go through Convert.ChangeType. The result is written as JSON, or as an empty body for
 * null. If every tried overload threw, the last exception is rethrown.
 */
using System;
using System.Xml.Serialization;
using System.Reflection;
using System.Web;
using RendaDex.Media.Serialization;
using RendaDex.Media.Service;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    public class CommonResponder : BaseResponder, IResponder
    {
        public string ID
        {
            get { return "common"; }
        }

        public void Process()
        {
            var request = HttpContext.Current.Request;
            var response = HttpContext.Current.Response;

            string clazz = request.Params.Get("class");
            string method = request.Params.Get("method");
            string arguments_str = request.Params.Get("arguments");

            object service = ServiceManager.GetByName(clazz);
            if (null == service)
            {
                throw new NotSupportedException(@"class=" + clazz);
            }
            Type type = service.GetType();
            MethodInfo[] ms = type.GetMethods(BindingFlags.Instance | BindingFlags.Public);
            // Matching by name keeps all overloads, and the argument count then chooses among
            // them.
            ms = Array.FindAll(ms, info => info.Name == method);
            if (ms == null || ms.Length == 0)
            {
                throw new NotSupportedException(@"class=" + clazz + "&method=" + method);
            }

            object[] arguments = JsonHelper.DeserializeObject<object[]>(arguments_str);
            if (GlobalParam.IsDebug)
            {
                nlog.Debug(string.Format("{0}\t\t{1}\t\t{2}\t\t{3}\r\n", DateTime.Now.ToString(), clazz, method, arguments_str));
            }
            Exception lastError = null;
            foreach (var mi in ms)
            {
                try
                {
                    System.Reflection.ParameterInfo[] p = mi.GetParameters();
                    if (p.Length == arguments.Length)
                    {
                        object[] param = new object[p.Length];
                        for (int i = 0; i < p.Length; i++)
                        {
                            //在ServicePool里的每个方法的参数都是Object
                            if (arguments[i] is Newtonsoft.Json.Linq.JObject || arguments[i] is Newtonsoft.Json.Linq.JArray)
                            {
                                //如果传入的参数是json对象那么先转换成json对象
                                MethodInfo md = Array.Find(typeof(JsonHelper).GetMethods(BindingFlags.Static | BindingFlags.Public), m => m.Name == "DeserializeObject" && m.IsGenericMethodDefinition);
                                // Only a generic method definition named DeserializeObject is
                                // accepted, so MakeGenericMethod can close it over the parameter
                                // type and turn the JSON text into that type.
                                md = md.MakeGenericMethod(new Type[] { p[i].ParameterType });
                                param[i] = md.Invoke(null, new string[]{arguments[i].ToString()});
                            }
                            else
                            {
                                // Json.NET reads integers as Int64, so ChangeType turns 5L into 5
                                // for an int parameter. A value that cannot be converted throws;
                                // the catch records it and the next overload is tried.
                                param[i] = arguments[i] is IConvertible ? Convert.ChangeType(arguments[i], p[i].ParameterType) : arguments[i];
                            }
                        }
                        object result = mi.Invoke(service, param);
                        if (null == result)
                        {
                            response.Write(string.Empty);
                        }
                        else
                        {
                            string json = JsonHelper.SerializeObject(result, false);
                            response.Write(json);
                        }
                        // Returns after the first call that completes, so the rethrow at the end
                        // is reached only when no overload finished.
                        return;
                    }
                }
                catch (Exception ex)
                {
                    nlog.Error(ex);
                    // Keeps only the most recent failure, and an overload that later succeeds
                    // leaves it unused by returning. Failures raised inside the invoked method
                    // arrive wrapped in TargetInvocationException.
                    lastError = ex;
                }
            }
            // When no overload had a matching count, lastError stays null and the request ends
            // with nothing written.
            if (null != lastError)
            {
                throw lastError;
            }
        }
    }
}
