/*
 * Routes scheduler requests by an "action" parameter to one of two handlers, each run only after
 * the CommonPermission check passes. One handler writes the enabled task names as
 * newline-separated plain text. The other looks up a service instance by name and picks a public
 * instance method whose name and parameter count match a JSON argument array. It converts object
 * and array arguments to the declared parameter types, invokes the method and writes the result as
 * JSON. Any other action writes nothing.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Web;
using RendaDex.Media.Service;
using RendaDex.Media.Serialization;
using Newtonsoft.Json.Linq;
using RendaDex.Media.Web.BehindCode.Utility;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    /// <summary>
    /// 任务计划服务器
    /// </summary>
    public class SchedulerResponder : BaseResponder, IResponder
    {
        #region IResponder members

        public string ID
        {
            get { return "scheduler"; }
        }

        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;

            // The action is lowered before the switch, so matching is case-insensitive; values
            // other than the two cases fall through with no output.
            string action = request.Params.Get("action").ToLower();
            switch (action)
            {
                case "gettasks":
                    {
                        // When CheckPermission returns false the handler is skipped and this
                        // method writes nothing.
                        if (this.CheckPermission(CommonPermission, false))
                            this.GetTask(request, response);
                        break;
                    }
                case "execute":
                    {
                        if (this.CheckPermission(CommonPermission, false))
                            this.Execute(request, response);
                        break;
                    }
            }
        }

        #endregion
        
        #region actions

        /// <summary>
        /// 获取可用任务列表
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void GetTask(HttpRequest request, HttpResponse response)
        {
            try
            {
                var sb = new StringBuilder();
                // Each enabled task becomes one line, e.g. tasks A and B build "A\nB\n" before the
                // trailing newline is stripped to give "A\nB".
                foreach (string item in SystemSchedulerConfiguration.GetEnableTasks(request))
                {
                    sb.AppendFormat("{0}\n", item);
                }
                // The trim runs only when something was appended, so an empty task list yields an
                // empty string instead of calling Remove at index -1.
                if (sb.Length > 0)
                {
                    sb.Remove(sb.Length - 1, 1);
                }

                response.Write(sb.ToString());
            }
            catch (Exception ex)
            {
                // Failures are logged and answered with an empty body, which looks the same to the
                // caller as having no enabled tasks.
                nlog.Error(ex);
                response.Write("");
            }
        }

        /// <summary>
        /// 调用服务的相关方法
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void Execute(HttpRequest request, HttpResponse response)
        {
            string cls = request.Params.Get("class");
            string method = request.Params.Get("method");
            string arguments = request.Params.Get("arguments");
            // A missing or empty value becomes an empty JSON array, so only parameterless
            // overloads can match.
            if (string.IsNullOrEmpty(arguments)) arguments = "[]";                //设置默认的空参数数组

            object service = ServiceManager.GetByName(cls);                         //根据服务类名获取服务实例
            if (null == service)                                                    //服务类未获取到，抛出异常
            {
                throw new NotSupportedException("class=" + cls);
            }
            Type tp = service.GetType();                                            //获取类型
            // Collects every public instance method with exactly the requested name, using a
            // case-sensitive comparison, so all overloads become candidates.
            MethodInfo[] infos = tp.GetMethods(BindingFlags.Public | BindingFlags.Instance);//查找名称相等的所有方法
            infos = Array.FindAll(infos, delegate(MethodInfo info)
            {
                return info.Name == method;
            });
            if (infos == null || infos.Length == 0)                                 //如果该服务中未找到该方法，抛出异常
            {
                throw new NotSupportedException("class=" + cls + "&method=" + method);
            }

            object[] args = JsonHelper.DeserializeObject<object[]>(arguments);      //从参数数组变量中读取方法实参数组

            // Overloads are tried in reflection order, and the first one whose conversion and
            // invocation succeed ends the request.
            foreach (MethodInfo info in infos)                                      //尝试匹配名称相等方法的参数
            {
                try
                {
                    ParameterInfo[] pinfos = info.GetParameters();                  //获取方法的参数类型数组
                    // Only the count is compared, not the types; e.g. arguments [1,"x"] select any
                    // two-parameter overload, and a type mismatch appears as an exception from
                    // Invoke.
                    if (pinfos.Length == args.Length)                               //如果各参数匹配就调用该方法并返回
                    {
                        object[] para = new Object[pinfos.Length];
                        for (int i = 0; i < pinfos.Length; i++)                     //参数匹配处理
                        {
                            // JSON objects and arrays are turned back into text and deserialized
                            // into the parameter's declared type by closing the generic
                            // DeserializeObject over that type; scalar values are passed as
                            // parsed.
                            if (args[i] is JObject || args[i] is JArray)        //复杂类型参数适配，主要是从请求文本中还原成对象
                            {
                                MethodInfo mi = typeof(JsonHelper).GetMethod("DeserializeObject", BindingFlags.Public | BindingFlags.Static);
                                mi = mi.MakeGenericMethod(new Type[] { pinfos[i].ParameterType });
                                para[i] = mi.Invoke(null, new object[] { args[i].ToString() });
                            }
                            else
                            {
                                para[i] = args[i];
                            }
                        }
                        object value = info.Invoke(service, para);                  //调用方法
                        // A null return, including from void methods, is written as an empty body;
                        // anything else is serialized to JSON.
                        if (null == value)                                          //判断是否有返回值，无返回值则返回空字符串
                        {
                            response.Write(string.Empty);
                        }
                        else
                        {
                            string result = JsonHelper.SerializeObject(value, false);      //返回值序列化成Json文本
                            response.Write(result);
                        }
                        return;
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions from conversion or from the invoked method are logged and the
                    // next overload is tried.
                    nlog.Error(ex);
                }
            }
            // Reached when no overload had a matching count or every matching attempt threw.
            throw new NotSupportedException("class=" + cls + "&method=" + method);    //匹配不成功，说明该作业方法必须参数未匹配，抛出异常
        }
        #endregion
    }
}
