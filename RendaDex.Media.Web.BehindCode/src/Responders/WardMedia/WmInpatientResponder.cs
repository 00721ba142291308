/*
 * Serves back-office requests about ward inpatients. Process reads the action parameter,
 * lower-cases it and hands the current request to one private handler. Each handler reads request
 * values, gets WmInpatientService from ServiceManager, calls one service method and packs the
 * outcome into a ResponseModel that ResponseWrite sends back. The add, modify, discharge and
 * bed-switch handlers deserialize a JSON Inpatient from the "data" parameter and pass the session
 * "USER" along with it. A handler logs any failure and returns it instead of throwing, so every
 * known action gets a ResponseModel.
 */
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Model.DB.WM.Player.avc.inpatient;
using RendaDex.Media.Serialization;
using RendaDex.Media.Service;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.SessionState;

namespace RendaDex.Media.Web.BehindCode.Responders.WardMedia
{
    /// <summary>
    /// 后台病床终端数据获取
    /// </summary>
    public class WmInpatientResponder : BaseResponder, IResponder
    {
        /// <summary>
        /// 不是用cookie来获取session
        /// 暂时处理
        /// </summary>
        /// <returns></returns>
        public override bool CheckLoginOrNot()
        {
            // Answers true for every request without looking at cookies or the session, so any
            // login check that relies on this override never rejects a call to this responder.
            return true;//为了调用session 使用后台，前台统一 
        }

        public string ID
        {
            get { return "WmInpatientResponder"; }
        }

        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            HttpSessionState session = HttpContext.Current.Session;

            // Action names are matched without regard to case, so "SwitchWardBed" and
            // "switchwardbed" both reach SwitchWardBed. If the action parameter is absent, Get
            // returns null and ToLower throws here, outside every handler's try block. An unknown
            // action matches no case, and nothing is written.
            string method = request.Params.Get("action").ToLower();
            switch (method)
            {
                case "getinpatientsby"://根据精准条件查询病人信息 DeviceId inHospitalId wardCode bed
                    GetInpatientsBy(request, response);
                    break;
                case "getbedmacs"://科室病区科室患者卡片列表
                    GetBedMacs(request, response);
                    break;
                case "switchwardbed"://换床
                    SwitchWardBed(request, response);
                    break;
                case "outhospital"://出院
                    OutHospital(request, response);
                    break;
                case "modifyinpatientinfo"://修改患者信息,修改后直接影响床位安排，不必额外换床
                    ModifyInpatientInfo(request, response);
                    break;
                case "addinpatientinfo"://添加住院病人
                    AddInpatientInfo(request, response);
                    break;
            }

        }

        #region 添加住院病人
        /// <summary>
        /// 添加住院病人
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void AddInpatientInfo(HttpRequest request, HttpResponse response)
        {
            ResponseModel res = new ResponseModel();
            try
            {
                // The session entry is read with as, so a missing or differently typed "USER"
                // value becomes null and is passed to the service unchanged.
                var user = HttpContext.Current.Session["USER"] as UserModel;
                Inpatient inPatienInfo = JsonHelper.DeserializeObject<Inpatient>(request.Params["data"]);

                var service = ServiceManager.GetByType(typeof(WmInpatientService)) as WmInpatientService;
                // First carries the service's own yes/no answer, while Success only records that
                // no exception occurred. For example, a false from the service gives First=false,
                // Success=true and no Fourth text.
                bool sussess = service.addInpatientInfo(inPatienInfo, user);

                res.First = sussess;
                res.Success = true;
            }
            catch (Exception ex)
            {
                // Any exception from deserializing or from the service is logged and reported as
                // First=false with the message in Fourth. Success is not set here, so it keeps the
                // value the ResponseModel started with.
                nlog.Error(ex);
                res.First = false;
                res.Fourth = ex.Message;
            }
            ResponseWrite(res);
        }
        #endregion

        #region 修改患者信息
        /// <summary>
        /// 修改患者信息
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void ModifyInpatientInfo(HttpRequest request, HttpResponse response)
        {
            ResponseModel res = new ResponseModel();
            try
            {
                var user = HttpContext.Current.Session["USER"] as UserModel;
                Inpatient inPatienInfo = JsonHelper.DeserializeObject<Inpatient>(request.Params["data"]);

                var service = ServiceManager.GetByType(typeof(WmInpatientService)) as WmInpatientService;
                // Follows the same request, session and reply pattern as AddInpatientInfo, with
                // the edited Inpatient read from the same "data" parameter.
                bool sussess = service.modifyInpatientInfo(inPatienInfo, user);

                res.First = sussess;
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

        #region 出院
        /// <summary>
        /// 出院
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void OutHospital(HttpRequest request, HttpResponse response)
        {
            ResponseModel res = new ResponseModel();
            try
            {
                var user = HttpContext.Current.Session["USER"] as UserModel;
                Inpatient inPatienInfo = JsonHelper.DeserializeObject<Inpatient>(request.Params["data"]);

                var service = ServiceManager.GetByType(typeof(WmInpatientService)) as WmInpatientService;
                // Discharge reads the same JSON Inpatient shape from "data" as the add and edit
                // calls; the service decides which of its fields matter.
                bool sussess = service.OutHospital(inPatienInfo, user);

                res.First = sussess;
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

        #region 换床
        /// <summary>
        /// 换床
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void SwitchWardBed(HttpRequest request, HttpResponse response)
        {
            ResponseModel res = new ResponseModel();
            try
            {
                var user = HttpContext.Current.Session["USER"] as UserModel;

                Inpatient inPatienInfo = JsonHelper.DeserializeObject<Inpatient>(request.Params["data"]);

                var service = ServiceManager.GetByType(typeof(WmInpatientService)) as WmInpatientService;
                bool sussess = service.SwitchWardBed(inPatienInfo, user);

                res.First = sussess;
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

        #region 根据病历号、床位等获取病人信息
        /// <summary>
        /// 根据病历号、床位等获取病人信息
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void GetInpatientsBy(HttpRequest request, HttpResponse response)
        {
            InterfaceInpatients interfaceInpatients = new InterfaceInpatients();
            ResponseModel res = new ResponseModel();
            try
            {
                // All five filters are read as raw strings and are null when absent; they reach
                // the service as given, with no trimming or validation.
                string deviceId = request.Params["DeviceId"];
                string inHospitalId = request.Params["inHospitalId"];
                string wardCode = request.Params["wardCode"];
                string room = request.Params["room"];
                string bed = request.Params["bed"];

                var service = ServiceManager.GetByType(typeof(WmInpatientService)) as WmInpatientService;
                // The fixed path string is passed through unchanged. The returned list is wrapped
                // in InterfaceInpatients, so Second holds an object with an inpatients member
                // rather than a bare list.
                List<Inpatient> bedMacs = service.GetInpatientsBy(deviceId, inHospitalId, wardCode, room, bed, "/opt/resources/doctor");

                interfaceInpatients.inpatients = bedMacs;
                res.First = true;
                res.Second = interfaceInpatients;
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

        #region 科室病区科室患者卡片列表
        private void GetBedMacs(HttpRequest request, HttpResponse response)
        {
            ResponseModel res = new ResponseModel();
            try
            {
                string wardCode = request.Params["wardCode"];
                string deptCode = request.Params["deptCode"];
                string nurseLevelId = request.Params["nurseLevelId"];
                string inHospitalId = request.Params["inHospitalId"];
                string patientName = request.Params["patientName"];
                // int.Parse throws on a missing or non-numeric start or limit, for example
                // limit="ten". The catch turns that into First=false with the parse message in
                // Fourth.
                int start = int.Parse(request.Params["start"]);
                int limit = int.Parse(request.Params["limit"]);
                 
                //step1.
                int totalCount=0;
                UserModel user = HttpContext.Current.Session["USER"] as UserModel;

                //step2.
                var service = ServiceManager.GetByType(typeof(WmInpatientService)) as WmInpatientService;
                // totalCount is an out parameter filled by the service, apart from the page it
                // returns. With start=20 and limit=10, the service gets both values, and whatever
                // count it leaves in totalCount goes back as Third next to the list in Second.
                List<Model.DB.WM.Player.avc.bed.BedMac> bedMacList = service.GetBedMacs(wardCode, deptCode, nurseLevelId,
                    inHospitalId, patientName, start, limit,out totalCount);

                res.First = true;
                res.Second = bedMacList;
                res.Third = totalCount;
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
