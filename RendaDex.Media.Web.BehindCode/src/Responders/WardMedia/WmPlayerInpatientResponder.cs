/*
 * Answers ward media player requests about rooms, beds and inpatients, each looked up for the
 * requesting DeviceId. Process lower-cases the action and routes it to five handlers. Each handler
 * gets WmPlayerInpatientService from ServiceManager, calls one read method and sends a
 * ResponseModel through the two-argument ResponseWrite with true. Paged calls parse start and
 * limit as integers, and inpatient lookups also pass a fixed path string to the service. On any
 * exception a handler logs it and returns First=false with the message in Fourth; Success is never
 * set in this responder.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.SessionState;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Model.DB.WM.Player.avc.room;
using RendaDex.Media.Model.DB.WM.Player.avc.bed;
using RendaDex.Media.Model.DB.WM.Player.avc.inpatient;
using RendaDex.Media.Serialization;
using RendaDex.Media.Service;

namespace RendaDex.Media.Web.BehindCode.Responders.WardMedia
{
    public class WmPlayerInpatientResponder : BaseResponder, IResponder
    {
        public string ID
        {
            get { return "WardMediaInpatient"; }
        }

        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            // Two of these action names, getbedmacs and getinpatientsby, also exist in
            // WmInpatientResponder, but there they call a different service with different
            // parameters.
            string method = request.Params.Get("action").ToLower();
            switch (method)
            {
                case "getroommacs":
                    GetRoomMacs(request, response);
                    break;
                case "getbedmacs":
                    GetBedMacs(request, response);
                    break;
                case "getinpatientsby":
                    GetInpatientsBy(request, response);
                    break;
                case "getbedinpatients":
                    GetBedInpatients(request, response);
                    break;
                case "getinpatientbyinhospitalid":
                    GetInpatientByInHospitalId(request, response);
                    break;
            }
        }

        #region

        private void GetBedInpatients(HttpRequest request, HttpResponse response)
        {
            ResponseModel res = new ResponseModel();
            try
            {
                // A bed is picked by device, ward, room and bed together; each value is a raw
                // string and is null when absent.
                string deviceId = request.Params["DeviceId"];
                string wardCode = request.Params["wardCode"];
                string room = request.Params["room"];
                string bed = request.Params["bed"];

                var service = ServiceManager.GetByType(typeof(WmPlayerInpatientService)) as WmPlayerInpatientService;
                // The service already returns an InterfaceBedMacs wrapper, so it goes into Second
                // without the extra wrapping that GetInpatientsBy adds.
                InterfaceBedMacs interfaceBedMacs = service.GetBedInpatients(deviceId, wardCode, room, bed, "/opt/resources/doctor");

                res.First = true;
                res.Second = interfaceBedMacs;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                res.First = false;
                res.Fourth = ex.Message;
            }
            ResponseWrite(res, true);
        }

        #endregion
        #region 根据条件获取病床信息
        /// <summary>
        /// 根据条件获取病床信息
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void GetInpatientsBy(HttpRequest request, HttpResponse response)
        {
            InterfaceInpatients interfaceInpatients = new InterfaceInpatients();
            ResponseModel res = new ResponseModel();
            try
            {
                string deviceId = request.Params["DeviceId"];
                string inHospitalId = request.Params["inHospitalId"];
                string wardCode = request.Params["wardCode"];
                string room = request.Params["room"];
                string bed = request.Params["bed"];

                var service = ServiceManager.GetByType(typeof(WmPlayerInpatientService)) as WmPlayerInpatientService;
                // Takes the same filters as the back-office GetInpatientsBy but is resolved by
                // WmPlayerInpatientService; the list goes into the inpatients member of
                // InterfaceInpatients.
                List<Inpatient> inpatients = service.GetInpatientsBy(deviceId, inHospitalId, wardCode, room, bed, "/opt/resources/doctor");

                interfaceInpatients.inpatients = inpatients;
                res.First = true;
                res.Second = interfaceInpatients;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                res.First = false;
                res.Fourth = ex.Message;
            }
            ResponseWrite(res, true);
        }

        /// <summary>
        /// 根据病历号获取病人信息
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void GetInpatientByInHospitalId(HttpRequest request, HttpResponse response)
        {
            InterfaceInpatient interfaceInpatient = new InterfaceInpatient();
            ResponseModel res = new ResponseModel();
            try
            {
                string deviceId = request.Params["DeviceId"];
                string inHospitalId = request.Params["inHospitalId"];

                var service = ServiceManager.GetByType(typeof(WmPlayerInpatientService)) as WmPlayerInpatientService;
                // A single Inpatient is looked up for the given inHospitalId. If the service
                // returns null, the wrapper's inpatient member is null while First stays true.
                Inpatient inpatient = service.GetInpatientByInHospitalId(deviceId, inHospitalId, "/opt/resources/doctor");

                interfaceInpatient.inpatient = inpatient;
                res.First = true;
                res.Second = interfaceInpatient;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                res.First = false;
                res.Fourth = ex.Message;
            }
            ResponseWrite(res, true);
        }
        #endregion

        #region 获取病床列表
        /// <summary>
        /// 获取病床列表,统一后再用
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void GetBedMacs(HttpRequest request, HttpResponse response)
        {
            ResponseModel res = new ResponseModel();
            try
            {
                string deviceId = request.Params["DeviceId"];
                // int.Parse throws for a missing or non-numeric start or limit, for example
                // start="", and the catch then replies First=false.
                int start = int.Parse(request.Params["start"]);
                int limit = int.Parse(request.Params["limit"]);

                var service = ServiceManager.GetByType(typeof(WmPlayerInpatientService)) as WmPlayerInpatientService;
                // Paging values go only to the service; this handler does not echo start and limit
                // back the way GetRoomMacs does.
                InterfaceBedMacs interfaceBedMacs = service.GetBedMacs(deviceId, start, limit);

                res.First = true;
                res.Second = interfaceBedMacs;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                res.First = false;
                res.Fourth = ex.Message;
            }
            ResponseWrite(res, true);
        }
        #endregion

        #region 获取病房卡片列表
        /// <summary>
        /// 获取病房卡片列表
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void GetRoomMacs(HttpRequest request, HttpResponse response)
        {
            InterfaceRoomMacs interfaceRoomMacs = new InterfaceRoomMacs();
            ResponseModel res = new ResponseModel();
            try
            {
                string deviceId = request.Params["DeviceId"];
                int start = int.Parse(request.Params["start"]);
                int limit = int.Parse(request.Params["limit"]);

                //step1
                int totalCount = 0;
                // totalCount must be definitely assigned before it can be passed by ref; the value
                // the service leaves in it is what the reply reports.
                var service = ServiceManager.GetByType(typeof(WmPlayerInpatientService)) as WmPlayerInpatientService;
                List<RoomMac> RoomMacs = service.GetRoomMacs(deviceId, start, limit, ref totalCount);

                // start and limit are echoed back next to the total so the page can be located.
                // For example, start=0, limit=8 and totalCount=20 show that rows from index 8
                // onward were not in this reply.
                interfaceRoomMacs.start = start;
                interfaceRoomMacs.limit = limit;
                interfaceRoomMacs.totalCount = totalCount;
                interfaceRoomMacs.roomMacs = RoomMacs;

                res.First = true;
                res.Second = interfaceRoomMacs;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                res.First = false;
                res.Fourth = ex.Message;
            }
            ResponseWrite(res, true);
        }
        #endregion

    }
}
