/*
 * Returns stored log entries through a single "getwmnlog" action. The "state" parameter is passed
 * as a filter to WmNlogService, which is resolved through ServiceManager. Failures are logged and
 * reported through First and Fourth.
 */
using System;
using System.Web;
using System.Web.SessionState;
using RendaDex.Media.Serialization;
using RendaDex.Media.Service;
using RendaDex.Media.Model.DB.WM;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Web.BehindCode.Utility;

namespace RendaDex.Media.Web.BehindCode.Responders.WardMedia
{
    public class WmNlogResponder : BaseResponder, IResponder
    {

        #region BaseRespnder
        public override bool CheckLoginOrNot()
        {
            // Returns true for every action of this responder.
            return true;
        }
        #endregion

        #region IResponder 成员

        public string ID
        {
            get { return "WmNlogResponder"; }
        }

        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            // ToLower makes the action case-insensitive. A missing action throws here.
            string act = request.Params.Get("action").ToLower();

            switch (act)
            {
                //获取日志
                case "getwmnlog":
                    GetWmNlog(request, response);
                    break;
                default:
                    break;
            }
        }

        #endregion


        //获取日志
        private void GetWmNlog(HttpRequest request, HttpResponse response)
        {
            ResponseModel res = new ResponseModel();
            try
            {
            string state=request.Params["state"]; 
            WmNlogService _service = (WmNlogService)ServiceManager.GetByType(typeof(WmNlogService));
            // First is set before the query runs. If GetWmNlog throws, the catch sets it back to
            // false.
            res.First = true;
                res.Second = _service.GetWmNlog(state);
                
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                res.First = false;
                res.Fourth = ex.Message;
            }
            ResponseWrite(res, false);
        }


    }
}
