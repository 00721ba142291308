/*
 * Serves data-exchange records through two actions chosen by the trimmed, lower-cased "action"
 * parameter: "fetch" returns a record's Content, and "setstate" stores an integer state for a
 * record. Both need the common permission and use DataExchangeService from ServiceManager, and
 * results go back as a ResponseModel through ResponseWrite with First as the success flag, Second
 * as the payload and Fourth as the error text.
 */
using System;
using System.Web;
using sysEnv = System.Environment;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Service;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    public class ExchangeResponder : BaseResponder, IResponder
    {
        #region IResponder 成员

        /// <summary>
        /// 响应器 ID。
        /// </summary>
        public string ID
        {
            get { return "exchange"; }
        }

        /// <summary>
        /// 响应器处理过程。
        /// </summary>
        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            string action = request.Params["action"];
            if (null != action)
            {
                // Trimming lets padded values such as " Fetch " match a case; any other or missing
                // action writes no response.
                action = action.Trim().ToLower();
            }

            switch (action)
            {
                case "fetch":
                    // These checks pass false to CheckPermission, unlike the ad-list actions; when
                    // it returns false the handler is skipped and the method returns.
                    if (this.CheckPermission(CommonPermission, false))
                    {
                        this.Fetch(request, response);
                    }
                    return;

                case "setstate":
                    if (this.CheckPermission(CommonPermission, false))
                    {
                        this.SetState(request, response);
                    }
                    return;
            }
        }

        #endregion

        /// <summary>
        /// 获取数据。
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void Fetch(HttpRequest request, HttpResponse response)
        {
            ResponseModel resp = new ResponseModel();
            string id = request.Params["id"];

            // A missing or empty id is answered at once with the translated "pleasespecifyid"
            // message, without calling the service.
            if (string.IsNullOrEmpty(id))
            {
                resp.First = false;
                resp.Fourth = tr("pleasespecifyid");
                this.ResponseWrite(resp);
                return;
            }

            try
            {
                DataExchangeService service = ServiceManager.GetByType(typeof(DataExchangeService)) as DataExchangeService;
                // Only the record's Content is returned in Second; any exception from the lookup
                // is caught below and its message sent in Fourth.
                resp.Second = service.FindById(id).Content;
                resp.First = true;
            }
            catch (Exception e)
            {
                resp.First = false;
                resp.Fourth = e.Message;
            }

            this.ResponseWrite(resp);
        }

        /// <summary>
        /// 修改数据的状态。
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void SetState(HttpRequest request, HttpResponse response)
        {
            ResponseModel resp = new ResponseModel();
            string id = request.Params["id"];
            string state = request.Params["state"];

            // Both id and state are required, and a missing state gets the same "pleasespecifyid"
            // message as a missing id.
            if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(state))
            {
                resp.First = false;
                resp.Fourth = tr("pleasespecifyid");
                this.ResponseWrite(resp);
                return;
            }

            try
            {
                DataExchangeService service = ServiceManager.GetByType(typeof(DataExchangeService)) as DataExchangeService;
                // state must be an integer string such as "2"; text like "done" makes int.Parse
                // throw, which the catch turns into First false with the message in Fourth.
                service.SetState(id, int.Parse(state));
                resp.First = true;
            }
            catch (Exception e)
            {
                resp.First = false;
                resp.Fourth = e.Message;
            }

            this.ResponseWrite(resp);
        }
    }
}
