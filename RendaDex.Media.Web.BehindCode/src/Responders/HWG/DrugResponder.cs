/*
 * Serves pharmacy queue display data for one device. Process reads the action parameter and hands
 * off to one loader. Each loader reads DeviceId and related parameters from the request, queries
 * the data-access classes, fills a view model and passes it to ResponseWrite. The style loaders
 * build a window name plus a patient list, and LoadStyleD groups patients per bound room. The
 * Register, Ready and Pass loaders share one room lookup and differ only in the state code given
 * to the queue query. OverTimePatients selects waiting entries registered more than a given number
 * of seconds ago, and any exception is rethrown so a failed request writes nothing here.
 */
using Newtonsoft.Json;
using RendaDex.Media.Model.Web;
using System;
using System.Web;
using WIT120.HWG.Model;
using WIT120.HWG.Server.DAL;
using System.Collections.Generic;
using System.Linq;
namespace RendaDex.Media.Web.BehindCode.Responders.HWG
{
    /// <summary>
    /// 药房叫号控制器
    /// </summary>
    public class DrugResponder : BaseResponder, IResponder
    {
        /// <summary>
        /// Data-access objects are created with each responder instance and shared by its methods.
        /// PassPatients, ReadyPatients and RegisterPatients instead create their own RoomDAL and
        /// QueueDAL locally.
        /// </summary>
        QueueDAL OQuDal = new WIT120.HWG.Server.DAL.QueueDAL();
        ViewShowDAL OVsDal = new ViewShowDAL();
        ViewQueueDAL OVqDal = new ViewQueueDAL();
        MTerminalDAL OMtDal = new MTerminalDAL();

        /// <summary>
        /// Fixed identifier "Drug" exposed through IResponder.
        /// </summary>
        public string ID { get { return "Drug"; } }

        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            // action selects the loader. styleA, styleB and styleF all produce the style A model,
            // and an unknown or missing action falls to default, which writes no response from
            // this method.
            string action = request.Params.Get("action");
            switch (action)
            {
                case "styleA":
                    this.LoadStyleA(request, response);
                    break;
                case "styleB"://暂定动态样式A

                    this.LoadStyleA(request, response);
                    break;
                case "styleD":
                    this.LoadStyleD(request, response);
                    break;
                case "styleF":
                    this.LoadStyleA(request, response);

                    break;
                case "RegisterPatients":
                    this.RegisterPatients(request, response);
                    break;
                case "ReadyPatients":
                    this.ReadyPatients(request, response);
                    break;
                case "PassPatients":
                    this.PassPatients(request, response);
                    break;
                case "OverTimePatients"://超区患者
                    this.OverTimePatients(request, response);
                    break;
                default:
                    break;
            }
        }



        /// <summary>
        /// Builds the style A view for a device from its queue rows, with StateID 2 filtered out.
        /// Rows become patients in query order, and the window name comes from the first row.
        /// </summary>
        public void LoadStyleA(HttpRequest request, HttpResponse response)
        {
            string deviceid = request.Params.Get("DeviceId");
            string labelnum = request.Params.Get("labelNum");
            // labelNum defaults to 1 when missing or empty. Any other text goes through int.Parse
            // before the try block, so a non-numeric value throws straight out of the method.
            int showquenum = string.IsNullOrEmpty(labelnum) ? 1 : int.Parse(labelnum);

            ResponseModel model = new ResponseModel();
            PharmacyViewModelA sA = new PharmacyViewModelA();
            try
            {

                // The fixed code "E" and showquenum select the device's rows. When the filtered
                // list is empty, sA is still written with windowName and waitPatients left at
                // their defaults.
                List<ViewQueue> objLstQueueview = OQuDal.GetViewDocCallQueueByDeviceId(deviceid, "E", showquenum).Where(q => q.StateID != 2).ToList();

                if (objLstQueueview != null && objLstQueueview.Count > 0)
                {
                    List<PatientModel> lstpatientmodel = new List<PatientModel>();

                    // The window name is taken from the first row only, even if later rows carry
                    // another RoomName.
                    sA.windowName = objLstQueueview[0].RoomName;

                    PatientModel patient = null;
                    foreach (var queueview in objLstQueueview)
                    {
                        // Each row becomes a PatientModel holding the queue number, the name, a
                        // state marker and an empty reason.
                        patient = new PatientModel(
                            queueview.QueueNo.ToString(), //numberId, 
                            queueview.PatiInfoName, // name, 
                            queueview.StateID == 2 ? "过" : "",   //stateId,
                            ""); // reason
                        lstpatientmodel.Add(patient);
                    }
                    sA.waitPatients = lstpatientmodel;
                }

            }
            catch (Exception e)
            {
                // On failure the model is marked and the exception rethrown. ResponseWrite below
                // is then skipped and the exception reaches the caller of Process.
                model.First = false;
                model.Fourth = e.Message;
                throw e;
            }
            this.ResponseWrite(sA);
        }
        //药房样式D

        public void LoadStyleD(HttpRequest request, HttpResponse response)
        {
            // DeviceId and labelNum pick the bound rooms; labelNum follows the same default-to-1
            // rule as LoadStyleA.
            string deviceid = request.Params.Get("DeviceId");
            string type = request.Params.Get("Type");
            string labelnum = request.Params.Get("labelNum");
            int showquenum = string.IsNullOrEmpty(labelnum) ? 1 : int.Parse(labelnum);
            ResponseModel model = new ResponseModel();
            PharmacyViewModelD sD = new PharmacyViewModelD();
            List<PharmacyStyleDModel> sDList = new List<PharmacyStyleDModel>();
            PharmacyStyleDModel sddata = new PharmacyStyleDModel();
            try
            {
                List<ViewShow> objLstViewShow = new List<ViewShow>();

                // Each ViewShow row describes a bound room; its Bak1 and colID become the keys for
                // that room's queue query.
                objLstViewShow.AddRange(OVsDal.GetBindRoomByDeviceIdFromRoomId(deviceid, showquenum).ToList());
                List<ViewQueue> objLstQueue = null;
                foreach (var view in objLstViewShow)
                {
                    // A fresh PharmacyStyleDModel is made for each room, so patients of one room
                    // never land in another room's entry.
                    sddata = new PharmacyStyleDModel();
                    // Rooms whose colID is All are skipped.
                    if (view.colID != "All")
                    {
                        // Only rows with StateID 1 or 5 are kept. A room with none of them is
                        // skipped, so no empty window is added to the list.
                        objLstQueue = OVqDal.GetViewDocCallQueueForPharmacyStyleD(view.Bak1, view.colID).Where(q => (q.StateID == 1 || q.StateID == 5)).ToList();

                        if (objLstQueue.Count() == 0)
                        { continue; }
                    }
                    else
                    { continue; }
                    List<WIT120.Model.Exchange.QueueData.StyleF.Patient> patientlist = new List<WIT120.Model.Exchange.QueueData.StyleF.Patient>();

                    WIT120.Model.Exchange.QueueData.StyleF.Patient patient;
                    for (int i = 0, j = objLstQueue.Count(); i < j; i++)
                    {
                        patient = new WIT120.Model.Exchange.QueueData.StyleF.Patient();
                        // The window name is set again for every patient, so the RoomName of the
                        // last row in the room is the one kept.
                        sddata.setwindowName(objLstQueue[i].RoomName);
                        string numid = "0000";
                        string pid = "000X000";
                        // Numbers longer than 8 characters are cut into an order part and an id
                        // part. For "XX1234Y56" (length 9), numid is Substring(2,4) = "1234" and
                        // pid is Substring(7, min(7, 2)) = "56". Math.Min keeps pid within the
                        // string and at most 7 characters long, and at 8 characters or fewer the
                        // placeholders "0000" and "000X000" stay.
                        if (objLstQueue[i].PrintQueueNo.Length > 8)
                        {
                            numid = objLstQueue[i].PrintQueueNo.Substring(2, 4);
                            pid = objLstQueue[i].PrintQueueNo.Substring(7, Math.Min(7, objLstQueue[i].PrintQueueNo.Length - 7));
                        }
                        patient.setpId(pid);
                        // State 5 is sent as status 1 and state 1 as status 2; the filter above
                        // lets no other state reach this point.
                        patient.setPaitentStatus(objLstQueue[i].StateID == 5 ? 1 : 2);
                        patient.setPatientName(objLstQueue[i].PatiInfoName);
                        patient.setPatientOrder(numid);
                        patientlist.Add(patient);

                    }

                    sddata.setPatients(patientlist);
                    sDList.Add(sddata);
                }

                // Rooms appear in the order GetBindRoomByDeviceIdFromRoomId returned them. When
                // every room was skipped, the list is empty but still written.
                sD.setwindowNames(sDList);
            }
            catch (Exception e)
            {
                model.First = false;
                model.Fourth = e.Message;
                throw e;
            }
            this.ResponseWrite(sD);
        }
        /// <summary>
        ///过号信息
        /// </summary>
        public void PassPatients(HttpRequest request, HttpResponse response)
        {
            // Reads the same parameters as ReadyPatients and RegisterPatients. The three differ
            // only in the state code given to GetDrugQueueInfoByDeviceId, which is 5 here.
            string deviceid = request.Params.Get("DeviceId");
            string isall = request.Params.Get("isAll");
            string labelnum = request.Params.Get("labelNum");
            int showquenum = string.IsNullOrEmpty(labelnum) ? 1 : int.Parse(labelnum);
            ResponseModel model = new ResponseModel();
            PharmacyViewPassPatiModelA sA = new PharmacyViewPassPatiModelA();
            try
            {
                RoomDAL objroomdal = new RoomDAL();
                // The room found for the device and label number supplies both the window name and
                // the RoomID for the queue query. With no room, sA is written with both fields
                // unset.
                WIT120.HWG.Model.Room objroom = objroomdal.GetByRoomByDeviceid(deviceid, showquenum);
                if (objroom != null)
                {
                    sA.windowName = objroom.RoomName;
                }
                QueueDAL objqueuedal = new QueueDAL();
                // isAll "0" gives false; any other value, including a missing parameter, gives
                // true.
                if (objroom != null)
                    sA.passPatis = objqueuedal.GetDrugQueueInfoByDeviceId(deviceid, isall == "0" ? false : true, 5, objroom.RoomID);
               
            }
            catch (Exception e)
            {
                model.First = false;
                model.Fourth = e.Message;
                throw e;
            }
           
            this.ResponseWrite(sA);
        }
        /// <summary>
        /// Same flow as PassPatients, but with state code 1, filling readyPatis.
        /// </summary>
        public void ReadyPatients(HttpRequest request, HttpResponse response)
        {
            string deviceid = request.Params.Get("DeviceId");
            string isall = request.Params.Get("isAll");
             string labelnum = request.Params.Get("labelNum");
            int showquenum = string.IsNullOrEmpty(labelnum) ? 1 : int.Parse(labelnum);
            ResponseModel model = new ResponseModel();
            PharmacyViewReadyPatiModel sA = new PharmacyViewReadyPatiModel();
            try
            {
                RoomDAL objroomdal = new RoomDAL();
                WIT120.HWG.Model.Room objroom = objroomdal.GetByRoomByDeviceid(deviceid, showquenum);
                if (objroom != null)
                {
                    sA.windowName = objroom.RoomName;
                }
                
                QueueDAL objqueuedal = new QueueDAL();
                if (objroom != null)
                    sA.readyPatis = objqueuedal.GetDrugQueueInfoByDeviceId(deviceid, isall == "0" ? false : true, 1, objroom.RoomID);

            }
            catch (Exception e)
            {
                model.First = false;
                model.Fourth = e.Message;
                throw e;
            }
            this.ResponseWrite(sA);
        }
        /// <summary>
        /// Same flow again with state code 0, filling registerPatis.
        /// </summary>
        public void RegisterPatients(HttpRequest request, HttpResponse response)
        {
            string deviceid = request.Params.Get("DeviceId");
            string isall = request.Params.Get("isAll");
            string labelnum = request.Params.Get("labelNum");
            int showquenum = string.IsNullOrEmpty(labelnum) ? 1 : int.Parse(labelnum);
            ResponseModel model = new ResponseModel();
            PharmacyViewRegisterPatiModel sA = new PharmacyViewRegisterPatiModel();
            try
            {
                RoomDAL objroomdal = new RoomDAL();
                WIT120.HWG.Model.Room objroom = objroomdal.GetByRoomByDeviceid(deviceid, showquenum);
                if (objroom != null)
                {
                    sA.windowName = objroom.RoomName;
                }
                
                QueueDAL objqueuedal = new QueueDAL();
                if (objroom != null)
                    sA.registerPatis = objqueuedal.GetDrugQueueInfoByDeviceId(deviceid, isall == "0" ? false : true, 0, objroom.RoomID);

               
            }
            catch (Exception e)
            {
                model.First = false;
                model.Fourth = e.Message;
                throw e;
            }

            this.ResponseWrite(sA);
        }
        /// <summary>
        /// 超区患者
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        public void OverTimePatients(HttpRequest request, HttpResponse response)
        {
            string deviceid = request.Params.Get("DeviceId");
            string isall = request.Params.Get("isAll");
            // overTime is a count of seconds. A missing parameter reaches Convert.ToInt32 as a
            // null string, which yields 0, so every waiting entry registered before now qualifies.
            int overTime = Convert.ToInt32(Convert.IsDBNull(request.Params.Get("overTime")) ? "0": request.Params.Get("overTime"));
            ResponseModel model = new ResponseModel();
            PharmacyViewOverTimePatiModel sA = new PharmacyViewOverTimePatiModel();
            try
            {
                // isAll "1" uses the isall query; any other value, including a missing one, uses
                // the isnotall query. Both branches then keep only StateID 1 rows registered more
                // than overTime seconds ago.
                if (isall == "1")
                {
                    // With overTime 600, a row registered at 10:00 qualifies once the clock passes
                    // 10:10, because RegDate plus 600 seconds must be earlier than now. A RegDate
                    // that Convert.ToDateTime cannot parse throws and fails the whole request.
                    List<ViewQueue> objLstQueue = OVqDal.PharmacyViewRedayPatiModelisall(deviceid, "E").Where(q => (q.StateID == 1) && (Convert.ToDateTime(q.RegDate).AddSeconds(overTime) < DateTime.Now)).ToList();
                    if (objLstQueue != null && objLstQueue.Count > 0)
                    {
                        List<PatientModel> patientlist = new List<PatientModel>();

                        // The window name comes from the first terminal returned for the device
                        // with code 1, not from the queue rows.
                        var mts = OMtDal.GetMTerminalByDeviceId(deviceid, 1);
                        if (mts != null && mts.Count() > 0)
                            sA.windowName = mts.ToList()[0].AddressName.ToString();


                        // When the name contains "(", it is cut to the text before its first "C".
                        // If that throws, for example because no "C" is present or the name is
                        // null, the exception is swallowed and the name stays as it was.
                        try
                        {
                            if (sA.windowName.Contains("("))
                            {
                                int index = sA.windowName.IndexOf("C");
                                sA.windowName = sA.windowName.Substring(0, index);
                            }
                        }
                        catch { }

                        
                        PatientModel patient = null;
                        // Overdue patients keep the query order and are built the same way as in
                        // LoadStyleA.
                        foreach (var queueview in objLstQueue)
                        {
                            patient = new PatientModel(
                                queueview.QueueNo.ToString(), //numberId, 
                                queueview.PatiInfoName, // name, 
                                queueview.StateID == 2 ? "过" : "",   //stateId,
                                ""); // reason
                            patientlist.Add(patient);
                        }
                        sA.overTimePatis = patientlist;
                    }
                }

                else
                {
                    List<ViewQueue> objLstQueue = OVqDal.PharmacyViewRedayPatiModelisnotall(deviceid, "E").Where(q => (q.StateID == 1) && (Convert.ToDateTime(q.RegDate).AddSeconds(overTime) < DateTime.Now)).ToList();
                    if (objLstQueue != null && objLstQueue.Count > 0)
                    {
                        List<PatientModel> patientlist = new List<PatientModel>();

                        var mts = OMtDal.GetMTerminalByDeviceId(deviceid, 1);
                        if (mts != null && mts.Count() > 0)
                            sA.windowName = mts.ToList()[0].AddressName.ToString();

                        try
                        {
                            if (sA.windowName.Contains("("))
                            {
                                int index = sA.windowName.IndexOf("C");
                                sA.windowName = sA.windowName.Substring(0, index);
                            }
                        }
                        catch { }
                        // Applies the same cut a second time, this time checking for null first.
                        if (sA.windowName != null && sA.windowName.Contains("("))
                        {
                            try
                            {
                                int index = sA.windowName.IndexOf("C");
                                sA.windowName = sA.windowName.Substring(0, index);
                            }
                            catch { }
                        }

                        PatientModel patient = null;

                        foreach (var queueview in objLstQueue)
                        {
                            patient = new PatientModel(
                                queueview.QueueNo.ToString(), //numberId, 
                                queueview.PatiInfoName, // name, 
                                queueview.StateID == 2 ? "过" : "",   //stateId,
                                ""); // reason
                            patientlist.Add(patient);
                        }

                        sA.overTimePatis = patientlist;
                    }

                    else
                    {
                         // With no overdue rows, this branch still looks up and trims the window
                         // name, so the name is sent with overTimePatis unset. The isAll "1"
                         // branch leaves the name unset when nothing is overdue.
                         var mts = OMtDal.GetMTerminalByDeviceId(deviceid, 1);
                        if (mts != null && mts.Count() > 0)
                            sA.windowName = mts.ToList()[0].AddressName.ToString();
                        
                        try
                        {
                            if (sA.windowName.Contains("("))
                            {
                                int index = sA.windowName.IndexOf("C");
                                sA.windowName = sA.windowName.Substring(0, index);
                            }
                        }
                        catch { }
                        //日志记录
                        nlog.Debug("sA.windowName(), sA.windowName={0}", sA.windowName);
                    }
                }
            }
            catch (Exception e)
            {
                model.First = false;
                model.Fourth = e.Message;
                throw e;
            }


            this.ResponseWrite(sA);
        }
    }
}
