/*
 * Answers the activeSession request with a JSON ResponseModel whose First flag tells the client
 * whether its session already existed before this request.
 */
using System.Web;
using System.Web.SessionState;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Serialization;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    public class ActiveSessionResponder:BaseResponder,IResponder
    {
        public string ID
        {
            get
            {
                return "activeSession";
            }
        }

        public void Process()
        {
            HttpResponse response = HttpContext.Current.Response;
            HttpSessionState session = HttpContext.Current.Session;

            ResponseModel resultModel = new ResponseModel();
            // IsNewSession is true on the request that starts the session, so First is false only
            // then.
            resultModel.First = !session.IsNewSession;
            string result = JsonHelper.SerializeObject(resultModel);
            response.Write(result);
           
        }
    }
}
