/*
 * Serves scheduler requests chosen by the action parameter: gettasks writes the enabled task list,
 * and execute calls a public method on a named service object. Execute finds the object through
 * ServiceManager, collects every public instance overload with the requested name, and parses the
 * arguments parameter as a JSON array. Overloads are tried in turn, converting each JSON object or
 * array argument to the declared parameter type. The first call that succeeds has its result
 * written as JSON. If none succeeds, it throws NotSupportedException.
 */
namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    using Newtonsoft.Json.Linq;
    using RendaDex.Media.Serialization;
    using RendaDex.Media.Web.BehindCode.Utility;
    using System;
    using System.Reflection;
    using System.Text;
    using System.Web;

    public class SchedulerResponder : BaseResponder, IResponder
    {
        public string ID
        {
            get
            {
                return "scheduler";
            }
        }

        private void Execute(HttpRequest request, HttpResponse response)
        {
            MethodInfo[] methods;
            string name = request.Params.Get("class");
            string method = request.Params.Get("method");
            string json = request.Params.Get("arguments");
            // A missing or empty arguments value becomes an empty array, so only parameterless
            // overloads can match.
            if (string.IsNullOrEmpty(json))
            {
                json = "[]";
            }
            object byName = RendaDex.Media.Service.ServiceManager.GetByName(name);
            if (byName == null)
            {
                throw new NotSupportedException("class=" + name);
            }
            Type type = byName.GetType();
            methods = type.GetMethods(BindingFlags.Public | BindingFlags.Instance);
            // The name match is exact and case-sensitive and keeps every overload with that name.
            methods = Array.FindAll<MethodInfo>(methods, delegate(MethodInfo info)
            {
                return info.Name == method;
            });
            if ((methods == null) || (methods.Length == 0))
            {
                throw new NotSupportedException("class=" + name + "&method=" + method);
            }
            object[] objArray = JsonHelper.DeserializeObject<object[]>(json);
            foreach (MethodInfo info in methods)
            {
                try
                {
                    ParameterInfo[] parameters = info.GetParameters();
                    // Overloads are chosen by argument count alone, in reflection order. For
                    // arguments [5, {"a":1}], only two-parameter overloads are attempted.
                    if (parameters.Length == objArray.Length)
                    {
                        object[] parameters2 = new object[parameters.Length];
                        for (int i = 0; i < parameters.Length; i++)
                        {
                            // Only objects and arrays are re-deserialized into the parameter's
                            // type. Scalars pass through as the array parse produced them, and
                            // Invoke must be able to bind them as they are.
                            if ((objArray[i] is JObject) || (objArray[i] is JArray))
                            {
                                MethodInfo info2 = typeof(JsonHelper).GetMethod("DeserializeObject", BindingFlags.Static | BindingFlags.Public);
                                info2 = info2.MakeGenericMethod(new Type[] { parameters[i].ParameterType });
                                parameters2[i] = info2.Invoke(null, new object[] { objArray[i].ToString() });
                            }
                            else
                            {
                                parameters2[i] = objArray[i];
                            }
                        }
                        object obj3 = info.Invoke(byName, parameters2);
                        // Both a null return and a void method produce an empty body.
                        if (obj3 == null)
                        {
                            response.Write(string.Empty);
                        }
                        else
                        {
                            string str3 = JsonHelper.SerializeObject(obj3, false);
                            response.Write(str3);
                        }
                        return;
                    }
                }
                catch (Exception exception)
                {
                    // A conversion or invocation failure is logged and the next overload is tried.
                    // The caller then sees NotSupportedException rather than the method's own
                    // exception.
                    nlog.Error(exception);
                }
            }
            // Reached when no overload has a matching count or every attempt threw.
            throw new NotSupportedException("class=" + name + "&method=" + method);
        }

        private void GetTask(HttpRequest request, HttpResponse response)
        {
            try
            {
                StringBuilder builder = new StringBuilder();
                foreach (string str in SystemSchedulerConfiguration.GetEnableTasks(request))
                {
                    builder.AppendFormat("{0}\n", str);
                }
                if (builder.Length > 0)
                {
                    // This drops the trailing newline so that tasks are separated, not terminated.
                    // An empty list writes an empty body.
                    builder.Remove(builder.Length - 1, 1);
                }
                response.Write(builder.ToString());
            }
            catch (Exception exception)
            {
                nlog.Error(exception);
                // On error the client gets the same empty body as when there are no tasks.
                response.Write("");
            }
        }

        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            // The action is compared case-insensitively. Any other value writes nothing.
            string str = request.Params.Get("action").ToLower();
            if (!(str == "gettasks"))
            {
                if (str == "execute")
                {
                    this.Execute(request, response);
                }
                return;
            }
            this.GetTask(request, response);
        }
    }
}
