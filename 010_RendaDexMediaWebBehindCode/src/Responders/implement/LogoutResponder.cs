using System;
using System.Web;
using System.Web.SessionState;
using RendaDex.Media.Web;
namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    /// <summary>
    /// 退出接口
    /// </summary>
    public class LogoutResponder : BaseResponder, IResponder
    {
        #region IResponder 成员

        public string ID { get { return "logout"; } }
        /// <summary>
        /// 执行退出功能
        /// </summary>
        public void Process()
        {
            HttpResponse response = HttpContext.Current.Response;
            HttpRequest request = HttpContext.Current.Request;
            HttpSessionState session = HttpContext.Current.Session;
            session.Abandon();
            LoginHelper.ClearCookies();

            String tourl = "";
            if (request.Params["backurl"] != null)
            {
                tourl = request.Params["backurl"].ToString();
            }
            if (string.IsNullOrEmpty(tourl))
            {
                response.Redirect("/");
            }
            else
            {
                response.Redirect(tourl);
            }
        }

        #endregion
    }
}
