/*
 * Returns the main function module list for a ward media player. Process accepts only
 * getmodulelist, and GetModuleList asks WmPlayerModuleService for the device's modules using the
 * configured web address and port. The result goes into Second of a ResponseModel; on failure the
 * reply is First=false with the logged exception message in Fourth.
 */
using System;
using System.Web;
using System.Web.SessionState;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Model.DB.WM.Player;
using RendaDex.Media.Serialization;
using RendaDex.Media.Service;
using RendaDex.Media.Web.BehindCode.Utility;

namespace RendaDex.Media.Web.BehindCode.Responders.WardMedia
{
    public class WmPlayerModuleResponder:BaseResponder,IResponder
    {
        public string ID
        {
            get { return "WardMediaModule"; }
        }

        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            // Any other action writes nothing, and a missing one makes ToLower throw before the
            // switch.
            string method = request.Params.Get("action").ToLower();
            switch (method)
            {              
                case "getmodulelist":
                    GetModuleList(request, response);
                    break;
            }
        }

        #region 获取主功能模块列表

        private void GetModuleList(HttpRequest request, HttpResponse response)
        {
            InterfaceModules interfaceModules = new InterfaceModules();
            ResponseModel res = new ResponseModel();
            try
            {
                string deviceId = request.Params["DeviceId"];

                var service = ServiceManager.GetByType(typeof(WmPlayerModuleService)) as WmPlayerModuleService;
                // DeviceId is null when absent and reaches the service unchecked; the returned
                // object replaces the empty one created above.
                InterfaceModules InterfaceModules=service.GetModuleList(deviceId, WebConfiguration.Adress, WebConfiguration.WebPort);

                interfaceModules = InterfaceModules;
                res.First = true;
                res.Second = interfaceModules;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                res.First = false;
                res.Fourth = ex.Message;
            }
            ResponseWrite(res);
        }
        #endregion
    }
}
