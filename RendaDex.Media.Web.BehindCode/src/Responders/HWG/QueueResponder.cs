/*
 * Serves queue display data over HTTP for devices identified by a DeviceId request parameter.
 * Process reads the "action" parameter and hands the request to one loader per display style. Each
 * loader reads its parameters, queries the data-access objects held in the instance fields, and
 * maps the rows into an exchange model. Most loaders pass the finished model to the inherited
 * ResponseWrite after their try block, so output is produced only when nothing threw;
 * LoadOverNumber writes a plain string instead. Every catch block rethrows, so failures reach the
 * caller of Process. LoadAllQueue splits one query into three groups and uses GetQueueLists to
 * build one entry per doctor, room or department.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Runtime;
using RendaDex.Media.Serialization;
using System.Web.SessionState;
using RendaDex.Media.Constant;
using RendaDex.Media.Model.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.Services;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using RendaDex.Media.Web.BehindCode.Responders;

using RendaDex.Media.Model.Web;
using NLog;
using RendaDex.Media.Service;

using WIT120.HWG.Model;
using WIT120.HWG.Server.BLL;
using WIT120.HWG.Server.DAL;
using WIT120.HWG.Server.Common;
using WIT120.HWG.Server.CallInterface;
using RendaDex.Media.NetWork;
using Exchange = WIT120.HWG.Model.Exchange;

namespace RendaDex.Media.Web.BehindCode.Responders.HWG
{
    // The guidance system's queue row, not the queue engine's root namespace Queue.
    using Queue = WIT120.HWG.Model.Queue;
    /// <summary>
    /// Responder registered under the ID below. The four data-access objects at the end of the
    /// class are created once per instance and shared by every action that instance handles.
    /// </summary>
    public class QueueResponder : BaseResponder,IResponder
	{
        #region QueueResponder属性

        /// <summary>
        /// Key this responder is known by through IResponder; it is the constant "QueueHelp" for
        /// every instance.
        /// </summary>
        public string ID
		{
			get
			{
				return "QueueHelp";
			}
		}
        #endregion

        #region QueueResponder方法
        #region Process
		/// <summary>
		/// This overload reads the current HttpContext. An unknown or missing action writes
		/// nothing.
		/// </summary>
		public void Process()
		{
            // Filled only inside the catch and never written out, so a failure reaches the caller
            // only through the rethrown exception.
            ResponseModel responseModel = new ResponseModel();
			try
			{
                // HttpContext.Current is null outside a request thread, so this overload needs an
                // active ASP.NET request. Otherwise the dereference throws, and the catch below
                // rethrows that exception.
                HttpRequest request = HttpContext.Current.Request;
                HttpResponse response = HttpContext.Current.Response;
                //操作类型
                string action = request.Params.Get("action");
                // The string switch is an exact, case-sensitive match, so "OverNumber" and
                // "OverNumberExt" are separate keys. A missing parameter gives null, which falls
                // to default and writes no response.
                switch (action)
                {
                    case "LoadAll":
                        LoadAll(request, response);
                        break;
                    case "styleH":
                        LoadStyleH(request, response);
                        break;
                    case "styleF":
                        LoadStyleF(request, response);
                        break;
                    case "styleJ":
                        LoadStyleJ(request, response);
                        break;
                    case "OverNumber":
                        LoadOverNumber(request, response);
                        break;
                    case "OverNumberExt":
                        loadOverNumberExt(request, response);
                        break;
                    case "LoadAllQueue":
                        LoadAllQueue(request, response);
                        break;    
                    default:
                        break;
                }
			}
			catch (Exception ex)
			{
                //记录返回日志
                responseModel.Fourth = ex.Message;
                responseModel.First = false;

				throw ex;
			}
        }
        /// <summary>
        /// Same dispatch table as the parameterless overload but with an explicit request and
        /// response. A new action must be added to both switches or it will be reachable from only
        /// one entry point.
        /// </summary>
        public void Process(HttpRequest request, HttpResponse response)
        {
            ResponseModel responseModel = new ResponseModel();
            try
            {
                //操作类型
                string action = request.Params.Get("action");
                switch (action)
                {
                    case "LoadAll":
                        LoadAll(request, response);
                        break;
                    case "styleH":
                        LoadStyleH(request, response);
                        break;
                    case "styleF":
                        LoadStyleF(request, response);
                        break;
                    case "styleJ":
                        LoadStyleJ(request, response);
                        break;
                    case "OverNumber":
                        LoadOverNumber(request, response);
                        break;
                    case "OverNumberExt":
                        loadOverNumberExt(request, response);
                        break;
                    case "LoadAllQueue":
                        LoadAllQueue(request,response);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                //记录返回日志
                responseModel.Fourth = ex.Message;
                responseModel.First = false;

                throw ex;
            }
        }
        #endregion

        #region LoadAll
        /// <summary>
        /// Builds a QueueViewModel for a device. The bypati flag is checked first, then ismedical,
        /// then isemergency with emergencytype, and the first flag that is "1" picks which query
        /// fills the list.
        /// </summary>
        public void LoadAll(HttpRequest request, HttpResponse response)
        {
            //解析参数
            string DeviceId = request.Params.Get("DeviceId");
            string ismedical = request.Params.Get("ismedical");
            string isemergency = request.Params.Get("isemergency");
            string bypati = request.Params.Get("bypati");

            // Maps the ismedical flag to "B" for "1" and to "A" for anything else, including a
            // missing value. The result is only passed on in the by-patient branch below.
            string treattype = ismedical == "1" ? "B" : "A";

            ResponseModel responseModel = new ResponseModel();
            QueueViewModel QueueVM = new QueueViewModel();
            try
            {
                List<QueueModel> QMList = new List<QueueModel>();
                // bypati == "1" takes precedence, so ismedical and isemergency are ignored
                // whenever it is set.
                if (bypati == "1")
                {
                    //按病人候诊
                    List<ViewQueue> lstViewQueue = oQuDal.GetViewDocCallQueueByDeviceId(DeviceId, treattype, 1);
                    if (lstViewQueue != null && lstViewQueue.Count > 0)
                    {
                        foreach (ViewQueue viewQueue in lstViewQueue)
                        {
                            if (viewQueue == null) { continue; }
                            // By-patient rows fill the patient name, printed number and state
                            // name. The calling, waiting and count fields stay null, which is the
                            // reverse of the room-level rows below.
                            QMList.Add(new QueueModel(viewQueue.DepartmentName, viewQueue.RoomName, viewQueue.DoctorName, null, null, null, viewQueue.PatiInfoName, viewQueue.PrintQueueNo, viewQueue.StateName, viewQueue.Priority));
                        }
                    }
                }
                else
                {
                    if (ismedical == "1")
                    {
                        List<ViewQueueData> lstViewQueue = oQuDal.GetQueueInfoByDeviceId(DeviceId);
                        if (lstViewQueue != null && lstViewQueue.Count > 0)
                        {
                            foreach (ViewQueueData viewQueue in lstViewQueue)
                            {
                                if (viewQueue == null) { continue; }
                                // Room-level rows carry the calling patient, the waiting names and
                                // the waiting count as a string. The per-patient fields are null.
                                QMList.Add(new QueueModel(viewQueue.DeptName, viewQueue.RoomName, viewQueue.DocName, viewQueue.CallingPati, viewQueue.WaitingPatis, viewQueue.WaitingCnt.ToString(), null, null, null, viewQueue.Priority));
                            }
                        }
                    }
                    else
                    {
                        // Emergency handling is reached only when ismedical is not "1". When
                        // isemergency is not "1" either, the plain device query below is used.
                        if (isemergency == "1")
                        {
                            string type = request.Params.Get("emergencytype");
                            // emergencytype picks one of three emergency queries. Any other value,
                            // including a missing one, leaves the list empty and totalWaitCount
                            // untouched.
                            if (type == "1")
                            {
                                List<ViewQueueData> lstViewQueue = oQuDal.GetEmergencyInfoByDeviceId(DeviceId);
                                if (lstViewQueue != null && lstViewQueue.Count > 0)
                                {
                                    // Reset only when the query returned rows. For types "1" and
                                    // "2" the total is then the sum of WaitingCnt with negatives
                                    // clamped to zero; type "3" does not sum at all.
                                    QueueVM.totalWaitCount = 0;
                                    foreach (ViewQueueData viewQueue in lstViewQueue)
                                    {
                                        if (viewQueue == null) { continue; }
                                        QMList.Add(new QueueModel(viewQueue.DeptName, viewQueue.RoomName, viewQueue.DocName, viewQueue.CallingPati, viewQueue.WaitingPatis, viewQueue.WaitingCnt.ToString(), null, null, null, viewQueue.Priority));
                                        // Example: counts 3, -1 and 2 add 3, 0 and 2, giving a
                                        // totalWaitCount of 5.
                                        int waiting = viewQueue.WaitingCnt < 0 ? 0 : viewQueue.WaitingCnt;
                                        QueueVM.totalWaitCount = QueueVM.totalWaitCount + waiting;
                                    }
                                }
                            }
                            else if (type == "2")
                            {
                                List<ViewQueueData> lstViewQueue = oQuDal.GetEmergencyRoomInfoByDeviceId(DeviceId);
                                if (lstViewQueue != null && lstViewQueue.Count > 0)
                                {
                                    QueueVM.totalWaitCount = 0;
                                    foreach (ViewQueueData viewQueue in lstViewQueue)
                                    {
                                        if (viewQueue == null) { continue; }
                                        QMList.Add(new QueueModel(viewQueue.DeptName, viewQueue.RoomName, viewQueue.DocName, viewQueue.CallingPati, viewQueue.WaitingPatis, viewQueue.WaitingCnt.ToString(), null, null, null, viewQueue.Priority));
                                        int waiting = viewQueue.WaitingCnt < 0 ? 0 : viewQueue.WaitingCnt;
                                        QueueVM.totalWaitCount = QueueVM.totalWaitCount + waiting;
                                    }
                                }
                            }
                            else if (type == "3")
                            {
                                List<ViewQueueData> lstViewQueue = oQuDal.GetEmergencyLoginInfoByDeviceId(DeviceId);
                                if (lstViewQueue != null && lstViewQueue.Count > 0)
                                {
                                    foreach (ViewQueueData viewQueue in lstViewQueue)
                                    {
                                        if (viewQueue == null) { continue; }
                                        QMList.Add(new QueueModel(viewQueue.DeptName, viewQueue.RoomName, viewQueue.DocName, viewQueue.CallingPati, viewQueue.WaitingPatis, viewQueue.WaitingCnt.ToString(), null, null, null, viewQueue.Priority));
                                    }
                                }
                            }
                        }
                        else
                        {
                            List<ViewQueueData> lstViewQueue = oQuDal.GetQueueInfoByDeviceId(DeviceId);
                            if (lstViewQueue != null && lstViewQueue.Count > 0)
                            {
                                foreach (ViewQueueData viewQueue in lstViewQueue)
                                {
                                    if (viewQueue == null) { continue; }
                                    QMList.Add(new QueueModel(viewQueue.DeptName, viewQueue.RoomName, viewQueue.DocName, viewQueue.CallingPati, viewQueue.WaitingPatis, viewQueue.WaitingCnt.ToString(), null, null, null, viewQueue.Priority));
                                }
                            }
                        }
                    }
                }
                // Every branch collects into QMList first, so the model receives the rows in one
                // step. When no branch matched, an empty range is added.
                QueueVM.list.AddRange(QMList);
            }
            catch (Exception ex)
            {
                //记录返回日志
                responseModel.Fourth = ex.Message;
                responseModel.First = false;
                throw ex;
            }
            // Reached only when the try completed. An empty list is still written, so the caller
            // can tell "no queue" apart from a failure.
            ResponseWrite(QueueVM);
        }

        #endregion

        #region LoadStyleH
        /// <summary>
        /// Builds the style-H waiting list for a device. It keeps only waiting rows of one
        /// configured resource type and can narrow them to the current shift.
        /// </summary>
        public void LoadStyleH(HttpRequest request, HttpResponse response)
        {
            //解析参数
            string DeviceId = request.Params.Get("DeviceId");
            string Type = request.Params.Get("Type");
            // The resource type that rows must match comes from the config parameter with this
            // code. The call chain dereferences the returned config object before the try block,
            // so a failure here is not routed through the catch.
            string RsrctypeID = oCfgDal.oGetConfigByParamCode("0400004").ParamValue;
            ResponseModel responseModel = new ResponseModel();
            Exchange.QueueData.StyleH.StyleHQueueTableModelA styleHQueue = new Exchange.QueueData.StyleH.StyleHQueueTableModelA();
            try
            {
                List<ViewQueue> lstViewQueue = null;
                // Type is passed straight through as the queue-type argument. Only rows with
                // StateID 1 and the configured RsrctypeId survive the filter.
                lstViewQueue = oQuDal.GetViewDocCallQueueByDeviceId(DeviceId, Type, 1).Where(q =>
                    q.StateID == 1 && q.StateID != 5 && q.RsrctypeId == RsrctypeID).ToList(); ;

                List<Exchange.QueueData.StyleH.PatientModel> lstPati = new List<Exchange.QueueData.StyleH.PatientModel>();

                if (lstViewQueue != null && lstViewQueue.Count > 0)
                {
                    string status = string.Empty;
                    for (int i = 0; i < lstViewQueue.Count; i++)
                    {
                        // The status is taken from the string form sStateID, not from the numeric
                        // StateID used in the filter.
                        status = lstViewQueue[i].sStateID;
                        lstPati.Add(new Exchange.QueueData.StyleH.PatientModel(lstViewQueue[i].PatiInfoName, lstViewQueue[i].PrintQueueNo.ToString(), status));
                    }

                }
                // When GetIsEnabledShift returns 0, only patients whose ShiftNo equals the current
                // GetShiftNo value are kept. Any other return value keeps the whole list.
                if (Config.GetIsEnabledShift("") == 0)
                {
                    styleHQueue.setWaitPatients(lstPati.Where(x => x.ShiftNo == Config.GetShiftNo("")).ToList());
                }
                else
                {
                    styleHQueue.setWaitPatients(lstPati);
                }
            }
            catch (Exception ex)
            {
                //记录返回日志
                responseModel.Fourth = ex.Message;
                responseModel.First = false;
                throw ex;
            }
            // Written after the try, so a thrown query produces no output. An empty filter result
            // still writes a model with no waiting patients.
            ResponseWrite(styleHQueue);
        }
        #endregion

        #region LoadStyleF
        /// <summary>
        /// 排队信息
        /// </summary>
        /// <param name="request">请求</param>
        /// <param name="response">响应</param>
        public void LoadStyleF(HttpRequest request, HttpResponse response)
        {
            //解析参数
            string DeviceId = request.Params.Get("DeviceId");
            // Passed straight through as the queue-type argument of the device-wide query in the
            // "All" branch.
            string Type = request.Params.Get("Type");
            // Convert.ToInt32 turns a missing parameter into 0 but throws FormatException on
            // non-numeric text. Because that throw happens before the try block, it is not routed
            // through the catch.
            int rows = Convert.ToInt32(request.Params.Get("rows"));
            ResponseModel responseModel = new ResponseModel();
            WIT120.Model.Exchange.QueueData.StyleF.StyleFQueueTableModelA stylrFQueue = new WIT120.Model.Exchange.QueueData.StyleF.StyleFQueueTableModelA();
            try
            {
                List<ViewShow> lstViewShow = new List<ViewShow>();
                // Each room bound to the device becomes one RoomQueue, in the order the query
                // returns them.
                lstViewShow.AddRange(oVsDal.GetBindRoomByDeviceId(DeviceId).ToList());                
                if (lstViewShow != null || lstViewShow.Count > 0)
                {
                    List<WIT120.Model.Exchange.QueueData.StyleF.RoomQueue> tempRoomQueue = new List<WIT120.Model.Exchange.QueueData.StyleF.RoomQueue>();
                    foreach (ViewShow view in lstViewShow)
                    {
                        WIT120.Model.Exchange.QueueData.StyleF.RoomQueue roomQueue = new WIT120.Model.Exchange.QueueData.StyleF.RoomQueue();//创建诊室                        
                        // A room with no name is shown under the fixed label "普通诊室".
                        roomQueue.setRoomName(string.IsNullOrEmpty(view.Name) ? "普通诊室" : view.Name);
                        List<ViewQueue> lstViewQueue = null;
                        // A colID of "All" means the row stands for the whole device, so its queue
                        // comes from the device-wide query. Any other colID is looked up as a
                        // single room.
                        if (view.colID != "All")
                        {
                            lstViewQueue = oVqDal.GetViewDocCallQueue(view.colID, view.Bak1).Where(q => q.StateID == 1 || q.StateID == 5).ToList(); //获取当前诊室叫号队列及队列
                            lstViewQueue = oVqDal.GetViewDocQueueByRoomOrDoc(view.colID, "1", "All").Where(q => q.StateID == 1 || q.StateID == 5).ToList(); //获取当前诊室叫号队列及队列 
                            int[] iArr = "6,2,1,5".Split(',').Select(v => Convert.ToInt32(v)).ToArray();
                            // The array 6,2,1,5 reversed is 5,1,2,6, so IndexOf gives StateID 5
                            // the key 0 and StateID 1 the key 1. Calling rows therefore sort ahead
                            // of waiting rows. OrderBy is stable, so each state keeps the query's
                            // order. Example: states [1,5,1] become [5,1,1].
                            lstViewQueue = lstViewQueue.OrderBy(a => Array.IndexOf(iArr.Reverse().ToArray(), a.StateID)).ToList();
                        }
                        else
                        {
                            lstViewQueue = oQuDal.GetViewDocCallQueueByDeviceId(DeviceId, Type, 1).Where(q => q.StateID == 1 || q.StateID == 5).ToList();//获取当前诊室叫号队列及队列
                            int[] iArr = "6,2,1,5".Split(',').Select(v => Convert.ToInt32(v)).ToArray();
                            // Same ordering as the room branch, so both branches present calling
                            // rows first.
                            lstViewQueue = lstViewQueue.OrderBy(a => Array.IndexOf(iArr.Reverse().ToArray(), a.StateID)).ToList();
                        }

                        List<WIT120.Model.Exchange.QueueData.StyleF.Patient> lstPati = new List<WIT120.Model.Exchange.QueueData.StyleF.Patient>();
                        for (int i = 0, count = lstViewQueue.Count; i < count; i++)
                        {
                            // A DoctorName is skipped only when it equals the empty string. Each
                            // other row overwrites the value, so the last such row in the sorted
                            // list sets the room's doctor.
                            if (lstViewQueue[i].DoctorName != "") roomQueue.setDoctorName(lstViewQueue[i].DoctorName);
                            WIT120.Model.Exchange.QueueData.StyleF.Patient pati = new WIT120.Model.Exchange.QueueData.StyleF.Patient();
                            string queueOrder = "0000";
                            string pId = "000X000";
                            // Numbers of 8 characters or fewer keep the placeholders "0000" and
                            // "000X000". From a longer number, characters 2–5 become the order and
                            // characters 7–13 the id; the id slice needs at least 14
                            // characters, otherwise the id placeholder stays.
                            if (lstViewQueue[i].PrintQueueNo.Length > 8)
                            {
                                // Example: "AB1234CDEFGHIJ" (14 characters) gives the order "1234"
                                // and the id "DEFGHIJ". A 10-character number gives an order but
                                // keeps "000X000". A null PrintQueueNo throws on Length and aborts
                                // the whole response.
                                queueOrder = lstViewQueue[i].PrintQueueNo.Substring(2, 4);
                                if (lstViewQueue[i].PrintQueueNo.Length >= 14) pId = lstViewQueue[i].PrintQueueNo.Substring(7, 7);
                            }
                            pati.setpId(pId);
                            // After the filter only states 5 and 1 remain. They map to patient
                            // status 1 (calling) and 2 (waiting).
                            pati.setPaitentStatus(lstViewQueue[i].StateID == 5 ? 1 : 2);
                            pati.setPatientName(lstViewQueue[i].PatiInfoName);
                            pati.setPatientOrder(queueOrder);
                            lstPati.Add(pati);
                        }
                        roomQueue.setPatients(lstPati);
                        tempRoomQueue.Add(roomQueue);
                    }
                    // Same shift switch as style H, but here whole rooms are kept or dropped by
                    // their shiftNo, not single patients.
                    if (Config.GetIsEnabledShift("") == 0)
                    {
                        stylrFQueue.setRoomQueues(tempRoomQueue.Where(x => x.shiftNo == Config.GetShiftNo("")).ToList());
                    }
                    else
                    {
                        stylrFQueue.setRoomQueues(tempRoomQueue);
                    }

               }
            }
            catch (Exception ex)
            {
                //记录返回日志
                responseModel.Fourth = ex.Message;
                responseModel.First = false;
                throw ex;
            }
            // When the device has no bound rooms, the loop never runs and no room list is set on
            // the written model.
            ResponseWrite(stylrFQueue);
        }
        #endregion

        #region LoadStyleJ
        /// <summary>
        /// Builds the style-J list of ordinary queue entries for one sex. Every patient gets an
        /// empty status string.
        /// </summary>
        public void LoadStyleJ(HttpRequest request, HttpResponse response)
        {
            //解析参数
            string DeviceId = request.Params.Get("DeviceId");
            // Translated below to the stored sex text.
            string gender = request.Params.Get("gender");
            ResponseModel responseModel = new ResponseModel();
            Exchange.QueueData.StyleA.StyleJQueueTableModelA styleJQueue = new Exchange.QueueData.StyleA.StyleJQueueTableModelA();

            try
            {
                // gender "1" selects "男". Any other value, including a missing parameter, selects
                // "女". The DeviceId parameter is passed as the method's first argument.
                List<Queue> lstQueue = oQuDal.GetOrdinaryQueueByDepIdAndSex(DeviceId, gender == "1" ? "男" : "女");
                // A null result throws here, and the catch rethrows it. An empty result writes a
                // model with no patients.
                foreach (var model in lstQueue)
                {
                    styleJQueue.patientList.Add(
                        new Exchange.QueueData.StyleA.Patient()
                        {
                            PatiName = model.PatiInfoName,
                            PatiQueueNo = model.PrintQueueNO.ToString(),
                            status = ""
                        });
                }
            }
            catch (Exception ex)
            {
                //记录返回日志
                responseModel.Fourth = ex.Message;
                responseModel.First = false;
                throw ex;
            }
            ResponseWrite(styleJQueue);
        }
        #endregion

        #region LoadOverNumber
        /// <summary>
        /// 获取过号号码
        /// </summary>
        /// <param name="response"></param>
        /// <param name="request"></param>
        public void LoadOverNumber(HttpRequest request, HttpResponse response)
        {
            ResponseModel responseModel = new ResponseModel();
            string overNumberStr = string.Empty;
            try
            {
                string DeviceId = request.Params.Get("DeviceId");
                // Rows describe numbers that were passed over. Name holds the number text and Bak1
                // the label shown before it when several rows exist.
                List<ViewShow> list = oQuDal.GetPassQueueInfoByDeviceId(DeviceId);

                if (list != null && list.Count > 0)
                {
                    // With several rows, each adds four spaces, Bak1, " : " and Name, so the text
                    // starts with spaces. Example: ("R1","A01") and ("R2","B07") give "    R1 :
                    // A01    R2 : B07". A single row writes only its Name, without the Bak1 label.
                    if (list.Count() > 1)
                    {
                        foreach (ViewShow model in list)
                        {
                            overNumberStr = overNumberStr + "    " + model.Bak1 + " : " + model.Name;
                        }
                    }
                    else
                    {
                        overNumberStr = list[0].Name;
                    }
                }
                else
                {
                    overNumberStr = "";
                }
            }
            catch (Exception ex)
            {
                //记录返回日志
                responseModel.Fourth = ex.Message;
                responseModel.First = false;
                throw ex;
            }
            // Plain text written straight to the response rather than through ResponseWrite. An
            // empty or null list writes an empty string.
            response.Write(overNumberStr);
        }
        #endregion

        #region loadOverNumberExt
        /// <summary>
        /// 获取过号号码
        /// </summary>
        /// <param name="request">请求</param>
        /// <param name="response">响应</param>
        public void loadOverNumberExt(HttpRequest request, HttpResponse response)
        {
            ResponseModel responseModel = new ResponseModel();
            CallInterfaceHelpModel.OverNumModel overVM = new CallInterfaceHelpModel.OverNumModel();
            try
            {
                string DeviceId = request.Params.Get("DeviceId");
                string type = request.Params.Get("Type");
                // Type is forwarded unchanged. The result is dereferenced without a null check, so
                // a null list throws in the try block and is rethrown.
                List<PatientModel> list = oQuDal.GetPassQueueInfoByDeviceIByType(DeviceId, type);
                List<CallInterfaceHelpModel.PatientModel> patVModel = new List<CallInterfaceHelpModel.PatientModel>();
                if (list.Count() > 0)
                {
                    for (int i = 0; i < list.Count(); i++)
                    {
                        patVModel.Add(new CallInterfaceHelpModel.PatientModel()
                        {
                            patientId = list[i].patientId,
                            patientName = list[i].patientName,
                            status = list[i].status
                        });
                    }
                }
                // Rows are copied field by field into the interface model, keeping the query
                // order.
                overVM.passPatients.AddRange(patVModel);
            }
            catch (Exception)
            {
                // A bare throw rethrows the original exception with its stack trace. The other
                // loaders rethrow through the caught variable instead.
                throw;
            }
            // Written only on success. With no passed-over patients, the model is written with an
            // empty passPatients list.
            ResponseWrite(overVM);
        }

        #endregion

        #region LoadAllQueue
        /// <summary>
        /// Builds the style-I screen from a single device query, grouped three ways. Registration
        /// entries come first, then doctor entries, then waiting entries.
        /// </summary>
        public void LoadAllQueue(HttpRequest request,HttpResponse response)
        {
            //解析参数
            string DeviceId = request.Params.Get("DeviceId");
            ResponseModel responseModel = new ResponseModel();
            Exchange.QueueData.StyleI.StyleHQueueTableModelI styleHIQueue = new Exchange.QueueData.StyleI.StyleHQueueTableModelI();
            try
            {
                List<QueueModel> QMList = new List<QueueModel>();
                // The whole result is fetched once and split in memory. A null result would throw
                // at the first Where.
                List<ViewQueueData> lstViewQueue = oQuDal.GetQueueInfoByDeviceIdZH(DeviceId);
                // ModelID "-1" rows count as registration rows only when IsOrdinary is "1". Rows
                // with any ModelID other than "-1", "2" or "1" land in no group and are never
                // shown.
                List<ViewQueueData> guahaoQueue = lstViewQueue.Where(v => v.ModelID == "-1" && v.IsOrdinary == "1").ToList();//挂号队列
                List<ViewQueueData> doctorQueue = lstViewQueue.Where(v => v.ModelID == "2").ToList();//医生队列
                List<ViewQueueData> waitQueue = lstViewQueue.Where(v => v.ModelID == "1").ToList();//候诊队列


                // The type codes passed to GetQueueLists choose the grouping: "3" by department,
                // "2" by room and "1" by doctor. An empty group adds nothing.
                if (guahaoQueue.Count > 0) {
                    List<Exchange.QueueData.StyleI.QueueListModel> GuaHaoVieodList = new List<Exchange.QueueData.StyleI.QueueListModel>();
                    GuaHaoVieodList = GetQueueLists(guahaoQueue,"3");
                    styleHIQueue.queueModelList.AddRange(GuaHaoVieodList);
                }
                if (doctorQueue.Count > 0)
                {
                    List<Exchange.QueueData.StyleI.QueueListModel> DoctorVieodList = new List<Exchange.QueueData.StyleI.QueueListModel>();
                    DoctorVieodList = GetQueueLists(doctorQueue,"2");
                    styleHIQueue.queueModelList.AddRange(DoctorVieodList);
                }
                if (waitQueue.Count > 0)
                {
                    List<Exchange.QueueData.StyleI.QueueListModel> WaitVieodList = new List<Exchange.QueueData.StyleI.QueueListModel>();
                    WaitVieodList = GetQueueLists(waitQueue, "1");
                    styleHIQueue.queueModelList.AddRange(WaitVieodList);
                }
            }
            catch (Exception ex)
            {
                //记录返回日志
                responseModel.Fourth = ex.Message;
                responseModel.First = false;
                throw ex;
            }
            ResponseWrite(styleHIQueue);
        }
        /// <summary>
        /// Turns the rows of one group into one QueueListModel per distinct key, with the calling
        /// and waiting patients of that key. The order comes from sorting one representative row
        /// per key.
        /// </summary>
        private List<Exchange.QueueData.StyleI.QueueListModel> GetQueueLists(List<ViewQueueData> viewQueueDatas,string type) {
            List<ViewQueueData> lists = new List<ViewQueueData>();
            switch (type)
            {
                case "1"://候诊队列
                    // FindIndex returns the first row with the same DoctorID, so only that first
                    // row passes the indexed Where. This leaves one representative per doctor,
                    // sorted by DoctorID. Example: DoctorIDs [7,3,7] keep indices 0 and 1 and give
                    // [3,7]. The scan makes this quadratic in the row count.
                    lists = viewQueueDatas.Where((x, i) => viewQueueDatas.FindIndex(z => z.DoctorID == x.DoctorID) == i).OrderBy(x => x.DoctorID).ToList();
                    break;
                case "2":
                    // Rooms are made distinct by RoomID but ordered by RoomNo, so the screen
                    // follows room numbering, not ids.
                    lists = viewQueueDatas.Where((x, i) => viewQueueDatas.FindIndex(z => z.RoomID == x.RoomID) == i).OrderBy(x => x.RoomNo).ToList();
                    break;
                case "3":
                    lists = viewQueueDatas.Where((x, i) => viewQueueDatas.FindIndex(z => z.DeptId == x.DeptId) == i).OrderBy(x => x.DeptId).ToList();
                    break;
                // Any other code leaves the representative list empty, so the method returns an
                // empty list.
                default:
                    break;
            }
            List<Exchange.QueueData.StyleI.QueueListModel> QMList = new List<Exchange.QueueData.StyleI.QueueListModel>();
            foreach (ViewQueueData viewQueue in lists)
            {
                List<ViewQueueData> queueLists = new List<ViewQueueData>();
                if (type == "1") {
                    // Collects every row sharing the representative's doctor, across all states.
                    // The state switch below sorts them into calling and waiting.
                    queueLists = viewQueueDatas.Where(vi => vi.DoctorID.Equals(viewQueue.DoctorID)).ToList();
                }else if (type=="2")
                {
                    queueLists = viewQueueDatas.Where(vi => vi.RoomID.Equals(viewQueue.RoomID)).ToList();
                }
                else
                {
                    // Reached for type "3". Other codes never get here, because their
                    // representative list is empty.
                    queueLists = viewQueueDatas.Where(vi => vi.DeptId.Equals(viewQueue.DeptId)).ToList();
                }
                // The group always contains its representative row, so index 0 exists. Department,
                // room, doctor and English room name are taken from the first row of the group.
                string department = queueLists[0].DeptName;
                string roomName = queueLists[0].RoomName;
                string docName = queueLists[0].DocName;
                string  roomName_en = queueLists[0].RoomNameEn;
                int waitingCnt = 0;
                List<Exchange.QueueData.StyleI.Patient> waitings = new List<Exchange.QueueData.StyleI.Patient>();
                List<Exchange.QueueData.StyleI.Patient> callings = new List<Exchange.QueueData.StyleI.Patient>();
                for (int i = 0; i < queueLists.Count; i++)
                {
                    // StateID 1 rows become waiting patients and are counted. StateID 5 rows
                    // become calling patients and are not counted. Rows in any other state are
                    // left out, but they still give their key an entry.
                    switch (queueLists[i].StateID)
                    {
                        // Both cases map a row the same way; SourceID is carried as the patient
                        // state.
                        case 1:
                            Exchange.QueueData.StyleI.Patient pati = new Exchange.QueueData.StyleI.Patient()
                            {
                                patiInfoID = queueLists[i].PatiInfoID,
                                patiInfoName = queueLists[i].PatiInfoName,
                                printQueueNO = queueLists[i].PrintQueueNO,
                                queueNO = queueLists[i].QueueNO.ToString(),
                                patiState = queueLists[i].SourceID
                            };

                            waitings.Add(pati);
                            waitingCnt++;
                            break;
                        case 5:
                            Exchange.QueueData.StyleI.Patient pati1 = new Exchange.QueueData.StyleI.Patient()
                            {
                                patiInfoID = queueLists[i].PatiInfoID,
                                patiInfoName = queueLists[i].PatiInfoName,
                                printQueueNO = queueLists[i].PrintQueueNO,
                                queueNO = queueLists[i].QueueNO.ToString(),
                                patiState = queueLists[i].SourceID
                            };
                            callings.Add(pati1);
                            break;
                        default:
                            break;
                    }
                }
                // Example: a doctor with rows in states 1, 5, 1 and 2 yields two waiting patients,
                // one calling patient and waitCount "2".
                QMList.Add(new Exchange.QueueData.StyleI.QueueListModel()
                {
                    departmentName = department,
                    roomName = roomName,
                    doctorName = docName,
                    calling = callings,
                    waiting = waitings,
                    waitCount = waitingCnt > 0 ? waitingCnt.ToString() : "0",
                    roomNameEn=roomName_en
                });
                waitingCnt = 0;
            }
            return QMList;
        }

        #endregion
        #endregion
		#region QueueResponder字段
        /// <summary>
        /// Each data-access object is created with the responder and reused for every request that
        /// instance processes.
        /// </summary>
        QueueDAL oQuDal = new QueueDAL();
        ConfigsDal oCfgDal = new ConfigsDal();
        ViewShowDAL oVsDal = new ViewShowDAL();
        ViewQueueDAL oVqDal = new ViewQueueDAL();
		#endregion
    }

}
