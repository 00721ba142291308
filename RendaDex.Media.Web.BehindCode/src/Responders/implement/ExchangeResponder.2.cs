/*
 * Serves data exchange records under the responder key "exchange". Process normalizes the "action"
 * parameter and routes "fetch", which returns a record's Content, and "setstate", which changes a
 * record's state, both through the DataExchangeService that ServiceManager provides. Each handler
 * rejects a missing id with an early failure ResponseModel; otherwise it reports success in First
 * or the exception message in Fourth.
 */
using System;
using System.Web;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Service;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    public class ExchangeResponder : BaseResponder, IResponder
    {
        #region IResponder Members

        public string ID
        {
            get { return "exchange"; }
        }

        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            string action = request.Params.Get("action");
            if (action != null)
            {
                // Trimming and lower-casing let " Fetch " or "SETSTATE" match; a null action skips
                // this step and matches no case.
                action = action.Trim().ToLower();
            }
            // There is no default branch, so an unknown or missing action writes nothing at all.
            switch (action)
            {
                case "fetch":
                    Fetch(request, response);
                    break;
                case "setstate":
                    SetState(request, response);
                    break;
            }
        }
        #endregion

        private void Fetch(HttpRequest request, HttpResponse response)
        {
            ResponseModel result = new ResponseModel();

            string id = request.Params.Get("id");
            if (string.IsNullOrEmpty(id))
            {
                result.First = false;
                result.Fourth = "请指定参数ID！";
                ResponseWrite(result, false);
                // Returning here keeps a request without an id from reaching the service lookup.
                return;
            }

            try
            {
                // If the lookup returns something that is not a DataExchangeService, the as-cast
                // yields null and the next call throws, which the catch turns into a failure
                // response.
                DataExchangeService service = ServiceManager.GetByType(typeof(DataExchangeService)) as DataExchangeService;
                result.Second = service.FindById(id).Content;
                result.First = true;
            }
            catch (Exception ex)
            {
                result.First = false;
                result.Fourth = ex.Message;
            }
            ResponseWrite(result, false);
        }

        private void SetState(HttpRequest request, HttpResponse response)
        {
            ResponseModel result = new ResponseModel();

            string id = request.Params.Get("id");
            string state = request.Params.Get("state");
            if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(state))
            {
                result.First = false;
                result.Fourth = "请指定参数ID！";
                ResponseWrite(result, false);
                return;
            }

            try
            {
                DataExchangeService service = ServiceManager.GetByType(typeof(DataExchangeService)) as DataExchangeService;
                // int.Parse runs inside the try, so a non-numeric state becomes a failure response
                // carrying the parse message.
                service.SetState(id, int.Parse(state));
                result.First = true;
            }
            catch (Exception ex)
            {
                result.First = false;
                result.Fourth = ex.Message;
            }
            ResponseWrite(result, false);
        }
    }
}
