/*
 * Supplies hospital information categories, and the items in a category, to ward media players.
 * Process lower-cases the action and dispatches to one of two handlers. Both take DeviceId and ask
 * WmPlayerHospitalService for an interface object built with the configured web address and port,
 * then return it in Second of a ResponseModel. Errors are logged and sent back as First=false with
 * the message in Fourth.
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
    public class WmPlayerHospitalResponder:BaseResponder,IResponder
    {
        public string ID
        {
            get { return "WardMediaHospital"; }
        }

        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            // Only two actions match; any other value leaves the method without writing, and a
            // missing action throws at ToLower before the switch.
            string method = request.Params.Get("action").ToLower();
            switch (method)
            {              
                case "gethospitalinfocatelist":
                    GetHospitalInfoCateList(request, response);
                    break;
                case "gethospitalinfoitemlist":
                    GetHospitalInfoItemList(request, response);
                    break;
            }
        }

        #region 获取精彩资讯分类列表

        private void GetHospitalInfoCateList(HttpRequest request, HttpResponse response)
        {
            InterfaceInfoCates interfaceInfoCates = new InterfaceInfoCates();
            ResponseModel res = new ResponseModel();
            try
            {
               
                string deviceId = request.Params["DeviceId"];
                var service = ServiceManager.GetByType(typeof(WmPlayerHospitalService)) as WmPlayerHospitalService;
                // The local whose name differs only in case holds the service result, and it
                // replaces the empty object created above before going into Second.
                InterfaceInfoCates InterfaceInfoCates = service.GetHospitalInfoCateList(deviceId,  WebConfiguration.Adress, WebConfiguration.WebPort);

                interfaceInfoCates = InterfaceInfoCates;
                res.First = true;
                // Success is not set by these handlers; First alone signals whether the lookup
                // completed.
                res.Second = interfaceInfoCates;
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

        #region 获取精彩资讯条目列表

        private void GetHospitalInfoItemList(HttpRequest request, HttpResponse response)
        {
            ResponseModel res = new ResponseModel();
            InterfaceInfoItems interfaceInfoItems = new InterfaceInfoItems();
            try
            {
                // cateId selects which category's items are listed; it is passed as a raw string
                // and is null when absent.
                string cateId = request.Params["cateId"];
                string deviceId = request.Params["DeviceId"];   

                var service = ServiceManager.GetByType(typeof(WmPlayerHospitalService)) as WmPlayerHospitalService;
                var data = service.GetHospitalInfoItemList(cateId, deviceId,  WebConfiguration.Adress, WebConfiguration.WebPort);

                interfaceInfoItems = data;
                res.First = true;
                res.Second = interfaceInfoItems;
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
