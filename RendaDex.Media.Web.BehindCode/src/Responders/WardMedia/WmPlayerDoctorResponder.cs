/*
 * Serves doctor information to ward media players. Process lower-cases the action parameter and
 * dispatches to a department-list, doctor-list or single-doctor handler. Each handler reads its
 * request values, gets WmPlayerDoctorServicer from ServiceManager and places the service's
 * interface object in Second of a ResponseModel, which ResponseWrite sends. The list and detail
 * calls also pass the configured web address and port plus a fixed path string, so the service
 * gets these from this layer rather than from the request. Exceptions are logged and returned as
 * First=false with the message in Fourth.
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
    public class WmPlayerDoctorResponder : BaseResponder, IResponder
    {
        public string ID
        {
            get { return "WardMediaDoctorInfo"; }
        }

        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            // A missing action makes ToLower throw before dispatch, outside any try block; an
            // action not listed below ends the method without writing a reply.
            string method = request.Params.Get("action").ToLower();
            switch (method)
            {
                ///获取科室列表
                case "getdeptlist":
                    GetDeptList(request, response);
                    break;
                ///获取医生列表
                case "getdoctorlist":
                    GetDoctorList(request, response);
                    break;
                ///获取医生简介
                case "getdoctor":
                    GetDoctor(request, response);
                    break;
            }
        }

        #region 获取科室列表

        public void GetDeptList(HttpRequest request, HttpResponse response)
        {
            InterfaceDepts interfaceDepts = new InterfaceDepts();
            ResponseModel res = new ResponseModel();
            try
            {
                string deviceId = request.Params["DeviceId"];

                var service = ServiceManager.GetByType(typeof(WmPlayerDoctorServicer)) as WmPlayerDoctorServicer;
                // The service result replaces the empty InterfaceDepts created above, so if the
                // service returns null, Second is null while First and Success are still true.
                interfaceDepts = service.GetDeptList(deviceId);

                res.First = true;
                res.Second = interfaceDepts;
                res.Success = true;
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

        #region 获取医生列表

        public void GetDoctorList(HttpRequest request, HttpResponse response)
        {
            InterfaceDoctorInfos interfaceDoctorInfos = new InterfaceDoctorInfos();
            ResponseModel res = new ResponseModel();
            try
            {
                // The department code arrives under the parameter name deptId. curPage and
                // pageSize are passed on as unparsed strings, so a non-numeric value does not fail
                // in this method.
                string deptCode = request.Params["deptId"];
                string deviceId = request.Params["DeviceId"];
                string curPage = request.Params["curPage"];          
                string pageSize = request.Params["pageSize"];

                var service = ServiceManager.GetByType(typeof(WmPlayerDoctorServicer)) as WmPlayerDoctorServicer;

                interfaceDoctorInfos = service.GetDoctorList(deptCode, deviceId, curPage, pageSize, WebConfiguration.Adress, WebConfiguration.WebPort, "/opt/resources/doctor");

                res.First = true;
                res.Second = interfaceDoctorInfos;
                res.Success = true;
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

        #region 获取医生简介

        public void GetDoctor(HttpRequest request, HttpResponse response)
        {
            InterfaceDoctor interfaceDoctor = new InterfaceDoctor();
            ResponseModel res = new ResponseModel();
            try
            {
                string doctorCode = request.Params["doctorCode"];
                // The deptId and wardId parameters feed deptCode and wardCode. All four values are
                // null when absent and are passed to the service as they are.
                string deptCode = request.Params["deptId"];
                string wardCode = request.Params["wardId"];
                string deviceId = request.Params["DeviceId"];

                var service = ServiceManager.GetByType(typeof(WmPlayerDoctorServicer)) as WmPlayerDoctorServicer;
                interfaceDoctor = service.GetDoctor(doctorCode, deptCode, wardCode, deviceId, WebConfiguration.Adress, WebConfiguration.WebPort, "/opt/resources/doctor");
              
                res.First = true;
                res.Second = interfaceDoctor;
                res.Success = true;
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
