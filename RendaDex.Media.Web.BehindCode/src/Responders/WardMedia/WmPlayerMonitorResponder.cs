/*
 * Answers player monitor queries. Process trims and lowercases the action, and for
 * getmonitorsbydeviceid it returns the monitors of the device named by DeviceId, wrapped in an
 * InterfaceMonitors object as Second of a ResponseModel.
 */
using System;
using System.Collections.Generic;
using System.Web;
using RendaDex.Media.Model.DB.WM.Player;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Service;
using RendaDex.Media.Model.DB.WM;
namespace RendaDex.Media.Web.BehindCode.Responders.WardMedia
{
    public class WmPlayerMonitorResponder : BaseResponder, IResponder
    {
        public string ID
        {
            get { return "WardMediaMonitor"; }
        }

        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            string method = request.Params.Get("action");
            // Normalizing first lets variants such as " GetMonitorsByDeviceId " match; a null
            // action skips normalizing and matches no case, so nothing is written.
            if (method != null) method = method.Trim().ToLower();
            switch (method)
            {
                case "getmonitorsbydeviceid":
                    GetMonitorsByDeviceId(request, response);
                    break;
            }
        }
        /// <summary>
        /// 获取监控信息
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void GetMonitorsByDeviceId(HttpRequest request, HttpResponse response)
        {
            ResponseModel model = new ResponseModel();
            try
            {
                string deviceId = request.Params["DeviceId"];
                // The service comes from ServiceManager by type; if the lookup yields no
                // WmPlayerMonitorService, the as-cast gives null and the call below throws into
                // the catch.
                WmPlayerMonitorService service = ServiceManager.GetByType(typeof(WmPlayerMonitorService)) as WmPlayerMonitorService;
                InterfaceMonitors interfaceModel= new InterfaceMonitors();
                List<WmMonitorModel> monitors = service.GetMonitorsByDeviceId(deviceId);
                interfaceModel.monitors = monitors;
                model.First = true;
                model.Second = interfaceModel;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                model.First = false;
                model.Fourth = ex.Message;
            }
            // This handler passes true as ResponseWrite's second argument, unlike the module
            // handlers.
            ResponseWrite(model, true);
        }

    }
}
