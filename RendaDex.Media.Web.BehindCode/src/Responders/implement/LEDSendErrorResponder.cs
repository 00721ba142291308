/*
 * Answers HTTP requests for LED send error records: Process reads the "action" parameter, checks
 * permission and passes the request to one of two loaders. Both loaders read date text from the
 * "data" parameter, fetch records through LEDSendErrorService and write a ResponseModel in which
 * First marks success, Second holds the list and Fourth holds an exception message.
 */
using System;
using System.Collections.Generic;
using System.Web;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Service;
using RendaDex.Media.Model.DB;


namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    /// <summary>
    /// 获取LED发送错误记录
    /// </summary>
    public class LEDSendErrorResponder : BaseResponder, IResponder
    {
        public string ID
        {
            get { return "LEDSendErrorResponder"; }
        }

        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;

            string action = request.Params.Get("action");
            // Trimming and lowercasing lets " LoadAll " match "loadall". A missing or unknown
            // action matches no case, so nothing is written.
            if (null != action) { action = action.Trim().ToLower(); }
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
            string id = request.Params.Get("data");
            ResponseModel result = new ResponseModel();
            try
            {
                LEDSendErrorService service = ServiceManager.GetByType(typeof(LEDSendErrorService)) as LEDSendErrorService;
                IList<LedSendErrorModel> models = null;
                // An empty or absent "data" value returns every record; any other value is read as
                // a date.
                if (string.IsNullOrEmpty(id))
                {
                    models = service.Find();
                }
                else
                {
                    DateTime temp = DateTime.Now.Date;
                    // If the text does not parse, TryParse sets temp to DateTime.MinValue, and
                    // FindByDate receives that value.
                    DateTime.TryParse(id, out temp);
                    models = service.FindByDate(temp);
                }
                result.First = true;
                result.Second = models;
            }
            catch (Exception e)
            {
                // Any exception, including one from a null service after the cast, is reported
                // with First false and is not rethrown.
                result.First = false;
                result.Fourth = e.Message;
            }
            // This runs on both paths, so the client always gets a ResponseModel.
            ResponseWrite(result);
        }
        /// <summary>
        /// Works like the date branch of LoadAll, except that an empty "data" value also goes
        /// through TryParse and does not return all records.
        /// </summary>
        private void LoadByDate(HttpRequest request, HttpResponse response)
        {
            string id = request.Params.Get("data");
            ResponseModel result = new ResponseModel();
            try
            {
                LEDSendErrorService service = ServiceManager.GetByType(typeof(LEDSendErrorService)) as LEDSendErrorService;
                DateTime temp = DateTime.Now.Date;
                DateTime.TryParse(id, out temp);
                IList<LedSendErrorModel> models = service.FindByDate(temp);
                result.First = true;
                result.Second = models;
            }
            catch (Exception e)
            {
                result.First = false;
                result.Fourth = e.Message;
            }
            ResponseWrite(result);
        }
    }
}
