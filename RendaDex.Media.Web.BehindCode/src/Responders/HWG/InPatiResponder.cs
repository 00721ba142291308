/*
 * Serves inpatient display data for a device. Process reads the action parameter and sends styleA
 * to LoadAll, which lists the device's queue entries, and Ward to Ward, which lists the beds of
 * the device's ward with their doctor and nurse. Each method builds a model from a data-access
 * field and passes it to ResponseWrite. Exceptions are rethrown, so a failed request writes
 * nothing here.
 */
using RendaDex.Media.Model.Web;
using System;
using System.Web;
using WIT120.HWG.Model;
using WIT120.HWG.Server.DAL;
using System.Collections.Generic;
using System.Linq;
using System.Web.Services;
using WIT120.HWG.Server.Common;

namespace RendaDex.Media.Web.BehindCode.Responders.HWG
{
    /// <summary>
    /// 住院叫号控制器
    /// </summary>
    public class InPatiResponder : BaseResponder, IResponder
    {
        /// <summary>
        /// Data-access objects shared by the methods; OCfDal supplies the prefix for staff image
        /// URLs.
        /// </summary>
        ViewInPatiQueueDAL OViDal = new ViewInPatiQueueDAL();
        ViewWardDAL OVwDal = new ViewWardDAL();
        ConfigsDal OCfDal = new ConfigsDal();
        public string ID { get { return "InPati"; } }

        public void Process()
        {

            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            // An unknown or missing action writes no response from this method.
            string action = request.Params.Get("action");
            switch (action)
            {
                case "styleA":
                    this.LoadAll(request, response);
                    break;
                case "Ward":
                    this.Ward(request, response);
                    break;
                default:
                    break;
            }
        }



        public void LoadAll(HttpRequest request, HttpResponse response)
        {
            string deviceid = request.Params.Get("DeviceId");
            ResponseModel model = new ResponseModel();
            InpatientModelA sA = new InpatientModelA();
            List<PatientModel> patientlist = new List<PatientModel>();
            try
            {

                // Rows become patients in query order, and windowName comes from the first row.
                // patients is assigned even when the query returns nothing, giving an empty list.
                List<ViewInPatiQueue> objLstInPatView = OViDal.GetViewInPatiQueuebyDeviceId(deviceid).ToList();

                if (objLstInPatView != null && objLstInPatView.Count > 0)
                {

                    sA.windowName = objLstInPatView[0].RoomName;


                    PatientModel patient = null;
                    foreach (var inpatiview in objLstInPatView)
                    {
                        // PrintNum serves as the displayed number and Contents as the name;
                        // StateId 2 is marked "过".
                        patient = new PatientModel(
                            inpatiview.PrintNum, //numberId, 
                            inpatiview.Contents, // name, 
                            inpatiview.StateId == 2 ? "过" : "",   //stateId,
                            ""); // reason
                        patientlist.Add(patient);
                    }
                }
                sA.patients = patientlist;
            }
            catch (Exception e)
            {
                model.First = false;
                model.Fourth = e.Message;
                throw e;
            }

            this.ResponseWrite(sA);
        }
        public void Ward(HttpRequest request, HttpResponse response)
        {
            string deviceid = request.Params.Get("DeviceId");
            ResponseModel model = new ResponseModel();
            Ward ward = new Ward();
            List<Bed> bedlist = new List<Bed>();
            try
            {


                List<ViewWard> objWardViewLst = OVwDal.GetViewWard(deviceid).ToList();

                Bed bed = null;
                if (objWardViewLst != null && objWardViewLst.Count > 0)
                {
                    foreach (var wardview in objWardViewLst)
                    {
                        bed = new Bed();
                        bed.BedName = wardview.BedName;
                        bed.PatiName = wardview.PatiName;
                        bed.ChargeDocName = wardview.DocName;
                        // The URL is the configured value for code "0100002", then
                        // "/opt/resources/doctor/", the id and ".png", so value V and DocId D01
                        // give "V/opt/resources/doctor/D01.png". An empty id gives "", and a null
                        // config value leaves the URL starting at "/opt" because null concatenates
                        // as empty. The configuration is read again for every URL built.
                        bed.ChargeDocImgUrl = (string.IsNullOrEmpty(wardview.DocId) ? "" :
                            OCfDal.oGetConfigByParamCode("0100002")?.ToString()
                            + "/opt/resources/doctor/" + wardview.DocId + ".png"); //医生图片URL
                        bed.ChargeNrsName = wardview.NrsName;
                        // Nurse images follow the same rule and folder, keyed by NrsId.
                        bed.ChargeNrsImgUrl = (string.IsNullOrEmpty(wardview.NrsId) ? "" :
                            OCfDal.oGetConfigByParamCode("0100002")?.ToString()
                            + "/opt/resources/doctor/" + wardview.NrsId + ".png"); //护士图片URL

                        bedlist.Add(bed);
                    }
                }
                // BedList is assigned even when no rows were found, giving an empty list.
                ward.BedList = bedlist;

            }
            catch (Exception e)
            {
                model.First = false;
                model.Fourth = e.Message;
                throw e;
            }
            this.ResponseWrite(ward);
        }
    }
}
