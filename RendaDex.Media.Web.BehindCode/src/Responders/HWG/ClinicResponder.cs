/*
 * Serves the clinic queue screens. Process reads the action parameter and routes it to one of
 * three handlers. Each handler reads the device and filter parameters, queries the queue data
 * layer or the self-service business layer, turns the rows into a display model and writes it with
 * ResponseWrite. Both data-access objects are created once per responder instance and shared by
 * every handler. LoadStyleE builds the called-patient list and can filter it by shift, WaitPatis
 * splits rows into waiting and passed lists by state, and ClinicRoom passes the screen result
 * through unchanged.
 */
using RendaDex.Media.Model.Web;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using WIT120.HWG.Server.DAL;
using WIT120.HWG.Model;
using WIT120.HWG.Server.Common.Enums;
using WIT120.HWG.Server.Common;
using WIT120.HWG.Server.BLL;
using System.Data;

namespace RendaDex.Media.Web.BehindCode.Responders.HWG
{
    public class ClinicResponder : BaseResponder, IResponder
    {
        public string ID
        {
            get
            {
                return "Clinic";
            }
        }

        #region IResponder 成员

        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;

            string action = request.Params.Get("action");
            // The action match is case-sensitive and the value is not trimmed. A missing or
            // unknown action falls through to LoadStyleE. "waitPatis" and "Waits" both reach the
            // same handler.
            switch (action)
            {
                case "styleE":
                    LoadStyleE(request, response);
                    break;
                case "waitPatis":
                    WaitPatis(request, response);
                    break;
                case "Waits":
                    WaitPatis(request, response);
                    break;
                case "ClinicRoomLogin":
                    ClinicRoom(request, response);
                    break;
                default:
                    LoadStyleE(request, response);
                    break;
            }
        }
        /// <summary>
        /// These fields are initialised per responder instance and reused by every handler, so no
        /// handler creates its own data-access object.
        /// </summary>
        QueueDAL OQuDal = new QueueDAL();
        SelfBLL oSelfBLL = new SelfBLL();
        #endregion
        #region 私有方法

        /// <summary>
        /// 门诊样式E数据
        /// </summary>
        public void LoadStyleE(HttpRequest request, HttpResponse response)
        {
            string deviceId = request.Params.Get("DeviceId");
            string type = request.Params.Get("Type");//叫号左右屏
            ResponseModel data = new ResponseModel();
            
            //门诊样式E参数实体类
            ClinicStyleE model = new ClinicStyleE();
            try
            {
                // The display takes its room name from the first returned row. Each row becomes
                // one PatientModel built from its queue number, name, state text and shift.
                List<ViewQueue> oList = OQuDal.GetViewDocCallQueueByDeviceId(deviceId, type, 1);
                if (oList != null && oList.Count > 0)
                {
                    List<PatientModel> list = new List<PatientModel>();
                    model.setClinicRoomName(oList[0].RoomName);
                    PatientModel patients = null;
                    foreach (var item in oList)
                    {

                            patients = new PatientModel(item.PrintQueueNo.ToString(), item.PatiInfoName, item.sStateID,item.ShiftNo);
                            list.Add(patients);
                        

                    }
                    // When GetIsEnabledShift returns 0, only patients whose shift number equals
                    // the current shift for the first row's department are kept. For example, rows
                    // with shifts 1, 1 and 2 and a current shift of 1 leave two patients. Any
                    // other return value shows every patient.
                    if (WIT120.HWG.Server.Common.Config.GetIsEnabledShift("") == 0)//关闭班次
                    {
                        model.setWaitPatients(list.Where(x => x.shiftNo == WIT120.HWG.Server.Common.Config.GetShiftNo(oList[0].DepartmentID)).ToList());
                    }
                    else
                    {
                        model.setWaitPatients(list);
                    }
                }
            }
            catch (Exception e)
            {
                data.Fourth = e.Message;
                data.First = false;
                throw e;

            }
            // When the query returns null or no rows, the model is still written, with neither the
            // room name nor the patient list set.
            ResponseWrite(model);
        }

        public void WaitPatis(HttpRequest request, HttpResponse response)
        {
            string deviceId = request.Params.Get("DeviceId");
            string type = request.Params.Get("type");
            string deptId = request.Params.Get("deptId");
            string roomId = request.Params.Get("roomId");
            string docId = request.Params.Get("docId");
            ResponseModel data = new ResponseModel();
           ClinicViewWaitsModel model = new ClinicViewWaitsModel();

            try
            {
                // Rows are filtered by device, department, room, doctor and type, and the room
                // name again comes from the first row.
                List<ViewQueue> oList = OQuDal.GetViewWaitsByDeviceId(deviceId, deptId, roomId, docId, type);
                if (oList.Count != 0)
                {
                    // States 0 and 1 make up the waiting list and state 2 makes up the passed
                    // list. Rows in any other state appear in neither. For example, rows in states
                    // 0, 1, 2 and 3 give two waiting patients, one passed patient and one dropped
                    // row.
                    List<ViewQueue> newoList = oList.Where(a => a.StateID == 0 || a.StateID == 1).ToList();
                    List<PatientModel> list = new List<PatientModel>();
              
                    model.setClinicRoomName(oList[0].RoomName);
                    PatientModel patients = null;
                    foreach (var item in newoList)
                    {
                        patients = new PatientModel(item.PrintQueueNo.ToString(), item.PatiInfoName, item.sStateID,item.ShiftNo);
                        list.Add(patients);
                        
                     
                    }
                    model.setWaitPatients(list);
                    var listpass = oList.Where(a => a.StateID == 2).ToList();
                    List<PatientModel> listp = new List<PatientModel>();
                    PatientModel patient = null; 
                   
                    foreach (var item in listpass)
                    {
                        patient = new PatientModel(item.PrintQueueNo.ToString(), item.PatiInfoName, item.sStateID,item.ShiftNo);
                        listp.Add(patient);                    

                    }   
                    
                     model.setPassPatients(listp);
                }
                else
                {
                    // An empty result still gives the screen an empty waiting list. The passed
                    // list is left unset.
                    model.setWaitPatients(new List<PatientModel>());
                }
            }
            catch (Exception e)
            {
                data.Fourth = e.Message;
                data.First = false;
                throw e;

            }
            ResponseWrite(model);
        }
        public void ClinicRoom(HttpRequest request, HttpResponse response)
        {
            string deviceId = request.Params.Get("DeviceId");
            // Only the device ID is read, and upperScreen's result is serialized exactly as
            // returned.
            ResponseWrite(oSelfBLL.upperScreen(deviceId));
        }
        #endregion
    }
}
