/*
 * Base class for open-API handlers that provides shared helpers. ResponseWrite serializes a
 * ResponseCode as JSON to the current response, and Prepare turns off caching. CommandNotExist
 * sends a fixed 503 reply, and Translate returns its key unchanged.
 */
using System.Web;
using NLog;
using RendaDex.Media.Serialization;
using RendaDex.Media.Service;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Web.BehindCode.Models;


namespace RendaDex.Media.Web.BehindCode.API
{
    /// <summary>
    /// 开放API
    /// API公共类
    /// </summary>
    public class BaseAPI
    {
        /// <summary>
        /// Static, so every subclass instance logs through this single logger, which
        /// GetCurrentClassLogger names after BaseAPI.
        /// </summary>
        protected static NLog.Logger nlog = NLog.LogManager.GetCurrentClassLogger();


        /// <summary>
        /// 响应状态码
        /// 以JSON格式进行响应
        /// </summary>
        /// <param name="rc"></param>
        protected void ResponseWrite(ResponseCode rc)
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            // A null argument becomes a 500 reply, so the client still receives a JSON object.
            if (rc == null)
            {
                rc = new ResponseCode();
                rc.ErrorCode = "500";
                rc.ErrorMsg = "responseCode is null";
            }
            string text = JsonHelper.SerializeObject(rc);
            response.Write(text);
        }

        /// <summary>
        /// 预处理
        /// 这里首先将CacheControl设为no-cache
        /// 不要让响应缓存住，否则不会走到这里。
        /// 对于某些请求，子类可能重写改函数
        /// </summary>
        public virtual void Prepare() 
        {
            HttpResponse response = HttpContext.Current.Response;

            // Marks the reply as not cacheable, so each call reaches the server and runs the
            // handler again.
            response.CacheControl = "no-cache";
        }


        /// <summary>
        /// 请求的指令不存在
        /// </summary>
        protected void CommandNotExist()
        {
            // The code 503 sits beside the 501, 502 and 504 that APIManager writes, so a client
            // can tell an unknown command inside a known API from an unknown API.
            ResponseCode rc = new ResponseCode();
            rc.ErrorCode = "503";
            rc.ErrorMsg = "command not exist";

            ResponseWrite(rc);
        }

        /// <summary>
        /// 翻译
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        protected string Translate(string key)
        {
            // Identity mapping: the key is returned as the text.
            return key;
        }
    }
}
