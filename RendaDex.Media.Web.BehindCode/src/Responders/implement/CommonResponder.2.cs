/*
 * Calls a public instance method on a service chosen by name, using reflection. The "class"
 * parameter selects the service from ServiceManager, "method" selects candidate methods by name,
 * and "arguments" holds a JSON array of call arguments. Candidates are tried in order until one
 * whose parameter count matches is invoked. JSON object and array arguments are deserialized again
 * into the declared parameter type. A non-null result is written as JSON and a null result as an
 * empty body.
 */
using System;
using System.Reflection;
using System.Web;
using NLog;
using RendaDex.Media.Serialization;
using RendaDex.Media.Service;
using RendaDex.Media.Model.Web;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    public class CommonResponder:BaseResponder, IResponder
    {
        public string ID
        {
            get
            {
                return "common";
            }
        }

        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;

            string className = request.Params.Get("class");
            string method = request.Params.Get("method");
            string argument = request.Params.Get("arguments");


            object service = ServiceManager.GetByName(className);
            if (service == null)
            {
                throw new NotSupportedException("class=" + className);
            }

            Type serviceType = service.GetType();
            MethodInfo[] methods = serviceType.GetMethods(BindingFlags.Public | BindingFlags.Instance);
            // Only the name is compared, so every overload with that name remains a candidate. For
            // example, Find(string) and Find(string, int) both pass, and the argument count picks
            // between them below.
            methods = Array.FindAll<MethodInfo>(methods, info => { return info.Name == method; });
            if (methods == null || methods.Length == 0)
            {
                throw new NotSupportedException("class=" + className + "&method=" + method);
            }

            // args is used below without a check, so "arguments" must deserialize to an array. An
            // overload is called only when its parameter count equals args.Length.
            object[] args = JsonHelper.DeserializeObject<object[]>(argument);
            if (GlobalParam.IsDebug)
            {
                nlog.Debug(string.Format("{0}\t\t{1}\t\t{2}\t\t{3}\r\n", DateTime.Now.ToString(), className, method, argument));
            }

            foreach (MethodInfo met in methods)
            {
                bool invoking = false;
                try
                {
                    ParameterInfo[] paras = met.GetParameters();
                    if (paras.Length == args.Length)
                    {
                        object[] realArgs = new object[paras.Length];
                        for (int i = 0; i < paras.Length; i++)
                        {
                            // Nested JSON arrives as JObject or JArray, which would not bind to a
                            // typed parameter. Its text is deserialized again through
                            // JsonHelper.DeserializeObject<T>, closed over the parameter's type.
                            // Scalar values pass through unchanged.
                            if (args[i] is Newtonsoft.Json.Linq.JObject || args[i] is Newtonsoft.Json.Linq.JArray)
                            {
                                MethodInfo objMethod = typeof(JsonHelper).GetMethod("DeserializeObject", BindingFlags.Static | BindingFlags.Public);
                                objMethod = objMethod.MakeGenericMethod(paras[i].ParameterType);

                                realArgs[i] = objMethod.Invoke(null, new object[] { args[i].ToString() });
                            }
                            else
                            {
                                realArgs[i] = args[i];
                            }
                        }
                        // Set just before the call, so the catch can tell a failure inside the
                        // service method from a failure while converting arguments.
                        invoking = true;
                        object obj = met.Invoke(service, realArgs);
                        if (obj == null)
                        {
                            response.Write(String.Empty);//如果返回为空null，那么输出为空字符""
                        }
                        else
                        {
                            string result=JsonHelper.SerializeObject(obj, false);
                            response.Write(result);
                        }
                        // Stops at the first overload that was invoked, so at most one method runs
                        // and at most one body is written.
                        break;
                    }
                }
                catch(Exception ex)
                {
                    nlog.Error(ex);
                    // Exceptions from the service method arrive wrapped in
                    // TargetInvocationException and are rethrown. Conversion errors are only
                    // logged, and the loop moves on to the next overload. If no overload matches,
                    // nothing is written.
                    if (invoking && ex is TargetInvocationException)
                    {
                        throw;
                    }
                }
            }
        }
    }
}
