/*
 * Defines the responder registered under the ID "userAttr". Its Process takes the current request
 * and response and reads the action parameter, then returns without dispatching anything or
 * writing a response.
 */
using System.Resources;
using System.Web;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.NetWork;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Serialization;
using RendaDex.Media.Service;
using RendaDex.Media.Web.BehindCode.Responders;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    /// <summary>
    /// 用户管理
    /// </summary>
    public class UserAttrResponder : BaseResponder, IResponder
    {
        /// <summary>
        /// 响应者ID
        /// </summary>
        public string ID
        {
            get { return "userAttr"; }
        }

        /// <summary>
        /// 请求处理
        /// </summary>
        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;

            string command = request.Params.Get("action");
        }


    }
}
