/*
 * Reports, as JSON, whether the caller's ASP.NET session existed before this request.
 */
using System.Web;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Serialization;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    public class ActiveSessionResponder : BaseResponder, IResponder
    {
        public string ID
        {
            get { return "activeSession"; }
        }

        public void Process()
        {
            var response = HttpContext.Current.Response;
            var session = HttpContext.Current.Session;

            var result = new ResponseModel();
            // IsNewSession is true when this request created the session, so First is false on a
            // first visit and true afterwards.
            result.First = !session.IsNewSession;
            string json = JsonHelper.SerializeObject(result);
            response.Write(json);
        }
    }
}
