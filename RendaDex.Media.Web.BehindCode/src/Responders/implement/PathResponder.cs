///+PathResponder.cs
///|
///+-- PathResponder  
       
using System;   
using System.Web;
using System.Text;    
using System.Collections.Generic;

using RendaDex.Media.Model;
using RendaDex.Media.Service;
using RendaDex.Media.Constant;
using RendaDex.Media.Web.BehindCode.Utility;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    /// <summary>
    /// 获得或设置服务器端指定的目录的信息
    /// </summary>
    public class PathResponder : BaseResponder, IResponder 
    {
        /// <summary>
        /// Fixed identifier "path" that this responder reports through its ID property.
        /// </summary>
        public string ID { get { return "path"; } }

        public void Process()
        {
            // 获得请求和响应对象
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;

            // The action is read from request.Params, so it may come from the query string, form
            // fields, cookies or server variables.
            string action = request.Params.Get("action");
            // Lowercasing makes the action match without regard to case. A missing or empty action
            // stays as it is, matches no case and falls to default.
            if (!String.IsNullOrEmpty(action)) { action = action.ToLower(); }
            switch (action)
            {
                // 获取包括系统预定义的所有路径
                case "getall":
                    // Each branch runs its handler only when CheckPermission returns true.
                    // Otherwise Process itself writes nothing.
                    if (CheckPermission(CommonPermission, false))
                    {
                        this.GetAllPaths(request, response);
                    }
                    break;

                // 获取临时数据目录
                case "gettemporary":
                    if (CheckPermission(CommonPermission, false))
                        this.GetTemporary(request, response);
                    break;

                // 获取指定名称的路径
                case "getbyname":
                    if (CheckPermission(CommonPermission, false))
                    {
                        this.GetByName(request, response);
                    }
                    break;

                // Unknown actions are ignored, and this method writes no output for them.
                default:
                    break;
            }
        }

        /// <summary>
        /// 获取包括系统预定义的所有路径
        /// 按照Name,Path,Url的格式组织返回。每一个PathInfo用换行分割
        /// </summary>
        private void GetAllPaths(HttpRequest request, HttpResponse response)
        {
            try
            {
                StringBuilder result = new StringBuilder();
                foreach (string path in SystemPathConfiguration.GetAllPathInfo(request))
                {
                    // Every entry gets a trailing newline, so entries "a" and "b" build "a\nb\n".
                    result.AppendFormat("{0}\n", path);                    
                }
                // Drops the last newline, turning "a\nb\n" into "a\nb". With no entries the length
                // is 0, so Remove throws and the catch writes an empty response instead.
                result.Remove(result.Length - 1, 1);
                response.Write(result.ToString());                
            }
            catch (Exception ex)
            {
                // Failures are logged and answered with an empty body rather than an error status.
                nlog.Error(ex);
                response.Write("");
            }
        }


        /// <summary>
        /// 获取临时数据目录
        /// </summary>
        private void GetTemporary(HttpRequest request, HttpResponse response)
        {
            try
            {
                StringBuilder result = new StringBuilder();
                // Builds the same newline-separated text as GetAllPaths and handles an empty list
                // the same way.
                foreach (string path in SystemPathConfiguration.GetTemporaryPathsInfo(request))
                {
                    result.AppendFormat("{0}\n", path);                    
                }
                result.Remove(result.Length - 1, 1);
                response.Write(result.ToString());                
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                response.Write("");
            }
        }


        /// <summary>
        /// 获取指定名称的路径
        /// </summary>
        private void GetByName(HttpRequest request, HttpResponse response)
        {
            try
            {
                // The name is taken from the request parameters and passed on as it is, so it may
                // be null.
                string name = request.Params.Get("name");

                string path = SystemPathConfiguration.GetByName(name);

                // MapPath turns the configured virtual path into a physical path on the server,
                // and that physical path is what the client receives.
                path = request.MapPath(path);
                response.Write(path);
            }
            catch (Exception ex)
            {
                // Any exception from the lookup or the mapping ends here and produces an empty
                // body.
                nlog.Error(ex);
                response.Write("");
            }
        }
    }
}
