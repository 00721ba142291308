/*
 * Serves LED send-error records over HTTP. Process reads the action parameter and, after a
 * permission check, hands off to one of two loaders. Each loader gets the service from
 * ServiceManager and queries records, either all of them or those for a date parsed from the data
 * parameter. It then writes the outcome as a ResponseModel.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.SessionState;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Service;
using RendaDex.Media.Serialization;
using  RendaDex.Media.Constant;
using System.Net.NetworkInformation;
using RendaDex.Media.Net;
using RendaDex.Media.Model.File;
using RendaDex.Media.Web.BehindCode.Utility;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    public class LEDSendErrorResponder  : BaseResponder, IResponder
    {
         #region IResponder 成员
        public string ID
        {
            get { return "LEDSendErrorResponder"; }
        }
        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            string action = request.Params.Get("action");
            // Trimming and lowercasing make the match case-insensitive. A missing action stays
            // null, matches no case, and nothing is written here.
            if (action != null) action = action.Trim().ToLower();
            switch (action)
            {
                case "loadall":
                    // The loader runs only when CheckPermission returns true.
                    if (CheckPermission(CommonPermission, true)) LoadAll(request, response);
                    break;
                case "loadbydate":
                    if (CheckPermission(CommonPermission, true)) LoadByDate(request, response);
                    break;
             
            }
        }

        private void LoadAll(HttpRequest request, HttpResponse response)
        {
            string data = request.Params.Get("data");
            ResponseModel res = new ResponseModel();
            try
            {
                LEDSendErrorService service = ServiceManager.GetByType(typeof(LEDSendErrorService)) as LEDSendErrorService;
                IList<LedSendErrorModel> list = null;
                // Empty or missing data returns every record from Find. Any other value is parsed
                // as a date for FindByDate, so loadall with data acts like loadbydate.
                if (String.IsNullOrEmpty(data))
                {
                    list = service.Find();
                }
                else {
                    DateTime d = DateTime.Now.Date;
                    DateTime.TryParse(data, out d);
                    list=service.FindByDate(d);
                }
                // First marks success and Second carries the list. On an exception, First is false
                // and Fourth holds the message.
                res.First = true;
                res.Second = list;
            }
            catch (Exception ex)
            {
                res.First = false;
                res.Fourth = ex.Message;
            }
            // This sits after the try block so the client gets a response either way.
            this.ResponseWrite(res, false);
        }
        private void LoadByDate(HttpRequest request, HttpResponse response)
        {
            string data = request.Params.Get("data");
            ResponseModel res = new ResponseModel();
            try
            {
                LEDSendErrorService service = ServiceManager.GetByType(typeof(LEDSendErrorService)) as LEDSendErrorService;
                // Unlike LoadAll, a missing data value still goes to FindByDate rather than Find.
                DateTime d = DateTime.Now.Date;
                DateTime.TryParse(data, out d);
                IList<LedSendErrorModel> list = service.FindByDate(d);
                res.First = true;
                res.Second = list;
            }
            catch (Exception ex)
            {
                res.First = false;
                res.Fourth = ex.Message;
            }
            this.ResponseWrite(res, false);
        }
        #endregion
    }
}
