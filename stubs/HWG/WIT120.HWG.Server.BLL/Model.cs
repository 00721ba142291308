// Stand-in (see Db.cs): the HWG models the web's guidance screens read and write; rows of the
// hwg_* tables and the screens' view models.
using System;
using System.Collections.Generic;

namespace WIT120.HWG.Model
{
    /// <summary>A setting: whole-hospital when DepartmentID is empty, else a department's.</summary>
    public class Configs
    {
        public string ID { get; set; }
        public string Module { get; set; }
        public string InputStr { get; set; }
        public string ParamCode { get; set; }
        public string ParamName { get; set; }
        public string ParamValue { get; set; }
        public string StopFlag { get; set; }
        public string DepartmentID { get; set; }
        public string DepartmentName { get; set; }
        public override string ToString() { return ParamValue; }
    }

    public class Department
    {
        public string DepartmentID { get; set; }
        public string DepartmentCode { get; set; }
        public string DepartmentName { get; set; }
        public string DepartmentType { get; set; }
    }

    public class Employee
    {
        public string EmployeeID { get; set; }
        public string EmployeeCode { get; set; }
        public string EmployeeName { get; set; }
        public string DepartmentID { get; set; }
        public string RoleCode { get; set; }
        public string Status { get; set; }
        public string DoctorTitle { get; set; }
        public string DoctorIntroduction { get; set; }
        public string DocType { get; set; }
    }

    public class ValueName<TValue, TName>
    {
        public ValueName(TValue value, TName name) { Value = value; Name = name; }
        public TValue Value { get; set; }
        public TName Name { get; set; }
    }

    public class Room
    {
        public string RoomID { get; set; }
        public string RoomName { get; set; }
        public string RoomNameEn { get; set; }
        public string RoomNo { get; set; }
        public string DepartmentID { get; set; }
        public string DoctorID { get; set; }
        /// <summary>Bound to the terminal asked about.</summary>
        public bool IsCheck { get; set; }
    }

    /// <summary>A display terminal of the media system, known to HWG.</summary>
    public class Terminal
    {
        public string TDID { get; set; }
        public string DeviceId { get; set; }
        public string DeviceName { get; set; }
        public string DeviceCode { get; set; }
        public string Bak1 { get; set; }
    }

    /// <summary>A terminal bound to a room (AddressID) of a department.</summary>
    public class MTerminal
    {
        public string MterID { get; set; }
        public string DeviceId { get; set; }
        public string AddressID { get; set; }
        public string AddressName { get; set; }
        public string DepartmentID { get; set; }
        public string DeviceCode { get; set; }
        public string DeviceType { get; set; }
    }

    /// <summary>A patient's place in a queue (table hwg_queue). StateID: see QueueState.</summary>
    public class Queue
    {
        public string ID { get; set; }
        public int QueueNo { get; set; }
        public string PrintQueueNO { get; set; }
        public string PatiInfoID { get; set; }
        public string PatiInfoName { get; set; }
        public string Sex { get; set; }
        public int StateID { get; set; }
        public string QueueType { get; set; }
        public string DepartmentID { get; set; }
        public string RoomID { get; set; }
        public string DoctorID { get; set; }
        public DateTime RegDate { get; set; }
        public string ShiftNo { get; set; }
        public int Priority { get; set; }
    }

    public class ViewQueue
    {
        private static readonly Dictionary<int, string> StateNames = new Dictionary<int, string> { { 0, "登记" }, { 1, "候诊" }, { 2, "过号" }, { 3, "已就诊" }, { 5, "就诊中" } };
        public string ID { get; set; }
        public int QueueNo { get; set; }
        public string PrintQueueNo { get; set; }
        public string PatiInfoID { get; set; }
        public string PatiInfoName { get; set; }
        public int StateID { get; set; }
        public string sStateID { get { return StateID.ToString(); } }
        public string StateName { get { string s; return StateNames.TryGetValue(StateID, out s) ? s : ""; } }
        public string ShiftNo { get; set; }
        public string QueueType { get; set; }
        public string DepartmentID { get; set; }
        public string DepartmentName { get; set; }
        public string RoomID { get; set; }
        public string RoomName { get; set; }
        public string RoomNameEn { get; set; }
        public string RoomNo { get; set; }
        public string DoctorID { get; set; }
        public string DoctorName { get; set; }
        public DateTime RegDate { get; set; }
        public int Priority { get; set; }
        public string RsrctypeId { get; set; }
        public string Sex { get; set; }
    }

    /// <summary>A room's (or department's) queue summed up for the calling screens.</summary>
    public class ViewQueueData
    {
        public string DeptId { get; set; }
        public string DeptName { get; set; }
        public string RoomID { get; set; }
        public string RoomName { get; set; }
        public string RoomNameEn { get; set; }
        public string RoomNo { get; set; }
        public string DoctorID { get; set; }
        public string DocName { get; set; }
        public string CallingPati { get; set; }
        public string WaitingPatis { get; set; }
        public int WaitingCnt { get; set; }
        public int Priority { get; set; }
        public string ModelID { get; set; }
        public string IsOrdinary { get; set; }
        public int StateID { get; set; }
        public string PatiInfoID { get; set; }
        public string PatiInfoName { get; set; }
        public string PrintQueueNO { get; set; }
        public int QueueNO { get; set; }
        public string SourceID { get; set; }
    }

    public class ViewShow
    {
        public string colID { get; set; }
        public string Bak1 { get; set; }
        public string Name { get; set; }
    }

    public class PatientModel
    {
        public PatientModel() { }
        public PatientModel(string patientId, string patientName, string status, string shiftNo)
        {
            this.patientId = patientId; this.patientName = patientName; this.status = status; this.shiftNo = shiftNo;
        }
        public string patientId { get; set; }
        public string patientName { get; set; }
        public string status { get; set; }
        public string shiftNo { get; set; }
    }

    public class ClinicStyleE
    {
        public string clinicRoomName { get; set; }
        public List<PatientModel> waitPatients { get; set; }
        public void setClinicRoomName(string name) { clinicRoomName = name; }
        public void setWaitPatients(List<PatientModel> list) { waitPatients = list; }
    }

    public class ClinicViewWaitsModel : ClinicStyleE
    {
        public List<PatientModel> passPatients { get; set; }
        public void setPassPatients(List<PatientModel> list) { passPatients = list; }
    }

    /// <summary>The clinic room screen of a terminal: its room and the doctor logged in there.</summary>
    public class ClinicRoomModel
    {
        public string roomName { get; set; }
        public string departmentName { get; set; }
        public string doctorName { get; set; }
        public string doctorTitle { get; set; }
    }

    public class PharmacyViewModelA
    {
        public string windowName { get; set; }
        public List<PatientModel> waitPatients { get; set; }
    }

    public class PharmacyStyleDModel
    {
        public string windowName { get; set; }
        public List<WIT120.Model.Exchange.QueueData.StyleF.Patient> patients { get; set; }
        public void setwindowName(string name) { windowName = name; }
        public void setPatients(List<WIT120.Model.Exchange.QueueData.StyleF.Patient> list) { patients = list; }
    }

    public class PharmacyViewModelD
    {
        public List<PharmacyStyleDModel> windowNames { get; set; }
        public void setwindowNames(List<PharmacyStyleDModel> list) { windowNames = list; }
    }

    public class PharmacyViewPassPatiModelA
    {
        public string windowName { get; set; }
        public List<PatientModel> passPatis { get; set; }
    }

    public class PharmacyViewReadyPatiModel
    {
        public string windowName { get; set; }
        public List<PatientModel> readyPatis { get; set; }
    }

    public class PharmacyViewRegisterPatiModel
    {
        public string windowName { get; set; }
        public List<PatientModel> registerPatis { get; set; }
    }

    public class PharmacyViewOverTimePatiModel
    {
        public string windowName { get; set; }
        public List<PatientModel> overTimePatis { get; set; }
    }

    public class InpatientModelA
    {
        public string windowName { get; set; }
        public List<PatientModel> patients { get; set; }
    }

    public class ViewInPatiQueue
    {
        public string RoomName { get; set; }
        public string PrintNum { get; set; }
        public string Contents { get; set; }
        public int StateId { get; set; }
    }

    public class Ward
    {
        public List<Bed> BedList { get; set; }
    }

    public class Bed
    {
        public string BedName { get; set; }
        public string PatiName { get; set; }
        public string ChargeDocName { get; set; }
        public string ChargeDocImgUrl { get; set; }
        public string ChargeNrsName { get; set; }
        public string ChargeNrsImgUrl { get; set; }
    }

    public class ViewWard
    {
        public string BedName { get; set; }
        public string PatiName { get; set; }
        public string DocId { get; set; }
        public string DocName { get; set; }
        public string NrsId { get; set; }
        public string NrsName { get; set; }
    }

    public class WardInformationModel
    {
        public WardInformationModel() { }
        public WardInformationModel(string name, string value) { wardInfoName = name; wardInfoValue = value; }
        public string wardInfoName { get; set; }
        public string wardInfoValue { get; set; }
    }

    public class WardInformationViewModel
    {
        public List<WardInformationModel> wardInfoList { get; set; }
        public void setQueueDataList(List<WardInformationModel> list) { wardInfoList = list; }
    }

    /// <summary>A ward's patient (table hwg_wardpati).</summary>
    public class WardPatiInfoModel
    {
        public WardPatiInfoModel() { }
        public WardPatiInfoModel(string patientName, string sex, string age, string inPatientNo, string admissDate, string bedRoomNo, string bedNo, string chargeType, string tendStatus)
        {
            PatientName = patientName; Sex = sex; Age = age; InPatientNo = inPatientNo;
            DateTime d;
            if (DateTime.TryParse(admissDate, out d)) AdmissDate = d;
            BedRoomNo = bedRoomNo; BedNo = bedNo; ChargeType = chargeType; TendStatus = tendStatus;
        }
        public string PatientName { get; set; }
        public string Sex { get; set; }
        public string Age { get; set; }
        public string InPatientNo { get; set; }
        public DateTime AdmissDate { get; set; }
        public string BedRoomNo { get; set; }
        public string BedNo { get; set; }
        public string ChargeType { get; set; }
        public string TendStatus { get; set; }
    }

    public class WardPatiInfoViewModel
    {
        public List<WardPatiInfoModel> wardPatiList { get; set; }
        public void setQueueDataList(List<WardPatiInfoModel> list) { wardPatiList = list; }
    }

    /// <summary>A medical call from a ward's intercom, pushed to the ward's terminals.</summary>
    public class WardPati
    {
        public string msgType { get; set; }
        public string deviceNo { get; set; }
        public string callTime { get; set; }
        public string deviceDes { get; set; }
        public string NotifymsgTypeDes { get; set; }
    }

    public class QueueModel
    {
        public QueueModel(string departmentName, string roomName, string doctorName, string callingPati, string waitingPatis, string waitingCnt, string patiName, string printQueueNo, string stateName, int priority)
        {
            this.departmentName = departmentName; this.roomName = roomName; this.doctorName = doctorName;
            this.callingPati = callingPati; this.waitingPatis = waitingPatis; this.waitingCnt = waitingCnt;
            this.patiName = patiName; this.printQueueNo = printQueueNo; this.stateName = stateName; this.priority = priority;
        }
        public string departmentName { get; set; }
        public string roomName { get; set; }
        public string doctorName { get; set; }
        public string callingPati { get; set; }
        public string waitingPatis { get; set; }
        public string waitingCnt { get; set; }
        public string patiName { get; set; }
        public string printQueueNo { get; set; }
        public string stateName { get; set; }
        public int priority { get; set; }
    }

    public class QueueViewModel
    {
        public List<QueueModel> list { get; set; } = new List<QueueModel>();
        public int totalWaitCount { get; set; }
    }

    public class CallInterfaceHelpModel
    {
        public class OverNumModel
        {
            public List<PatientModel> passPatients { get; set; } = new List<PatientModel>();
        }

        public class PatientModel
        {
            public string patientId { get; set; }
            public string patientName { get; set; }
            public string status { get; set; }
        }
    }

    /// <summary>A doctor's session (row of hwg_schedule joined with the doctor); Row 0 of a page
    /// carries the page count (MaxPage) alone.</summary>
    public class ViewDoctorSchedule
    {
        public int Row { get; set; }
        public int MaxPage { get; set; }
        public string DepartmentID { get; set; }
        public string DepartmentName { get; set; }
        public string DoctorID { get; set; }
        public string DoctorName { get; set; }
        public string DoctorTitle { get; set; }
        public string DoctorIntroduction { get; set; }
        public string IsSpecialist { get; set; }
        public int WeekdayNum { get; set; }
        public string WorkSessionID { get; set; }
        public string WorkSessionName { get; set; }
        public string WorkSession { get; set; }
        public int ResourceAmount { get; set; }
        public int PromptedAmount { get; set; }
        public string Status { get; set; }
    }

    /// <summary>A doctor's card; ID 0 carries the page count (MaxPage) alone.</summary>
    public class ViewDoctorCard
    {
        public int ID { get; set; }
        public int MaxPage { get; set; }
        public string DoctorID { get; set; }
        public string DoctorName { get; set; }
        public string DoctorTitle { get; set; }
        public string DoctorIntroduction { get; set; }
        public string DepartmentName { get; set; }
        public string WorkSessionName { get; set; }
    }

    public class DoctorScheduleModel
    {
        public string title { get; set; }
        public int totalSize { get; set; }
        public int curPage { get; set; }
        public List<Kept> kepts { get; set; }
    }

    public class Kept
    {
        public string keptId { get; set; }
        public string keptName { get; set; }
        public List<Doct> docts { get; set; }
    }

    public class Doct
    {
        public string doctorId { get; set; }
        public string doctorName { get; set; }
        public string doctorTitle { get; set; }
        public string WorkSessionName { get; set; }
        public List<RowDataItem> rowDataItems { get; set; }
    }

    public class RowDataItem
    {
        public List<DataItem> dataItems { get; set; }
    }

    public class DataItem
    {
        public string itemName { get; set; }
        public string itemDate { get; set; }
        public string itemValue { get; set; }
    }

    public class Doctors
    {
        public string doctorId { get; set; }
        public string departmentName { get; set; }
        public string doctorInfo { get; set; }
        public string doctorName { get; set; }
        public string doctorTitle { get; set; }
        public string doctorImage { get; set; }
        public string schedule { get; set; }
    }

    public class DoctorsE : Doctors
    {
        public string WorkSessionName { get; set; }
    }

    public class ScheduleModel
    {
        public int totalSize { get; set; }
        public int curPage { get; set; }
        public List<Doctors> doctors { get; set; }
        public void setDoctors(List<Doctors> list) { doctors = list; }
    }

    public class ScheduleModelE
    {
        public int totalPage { get; set; }
        public int curPage { get; set; }
        public List<DoctorsE> doctors { get; set; }
        public void setDoctors(List<DoctorsE> list) { doctors = list; }
    }

    public class TimeSection
    {
        public string name { get; set; }
        public List<WIT120.HWG.Model.Exchange.Schedule.StyleG.Doct> doctList { get; set; }
    }

    public class Dept
    {
        public string deptCode { get; set; }
        public string deptName { get; set; }
        public List<TimeSection> timeSections { get; set; }
    }

    public class DoctorScheduleModel1
    {
        public object Tag { get; set; }
        public string checkCode { get; set; }
        public List<Dept> deptList { get; set; }
        public int curPage { get; set; }
        public int totalPage { get; set; }
    }
}

namespace WIT120.HWG.Model.Responder
{
    public class ValueText
    {
        public string Value { get; set; }
        public string Text { get; set; }
    }

    public class BLLRetrunMsg
    {
        public bool IsSuccess { get; set; }
        public string Msg { get; set; }
    }
}

namespace WIT120.HWG.Model.Exchange.QueueData.StyleH
{
    public class PatientModel
    {
        public PatientModel(string patiName, string queueNo, string status) { PatiName = patiName; QueueNo = queueNo; Status = status; }
        public string PatiName { get; set; }
        public string QueueNo { get; set; }
        public string Status { get; set; }
        public string ShiftNo { get; set; }
    }

    public class StyleHQueueTableModelA
    {
        public List<PatientModel> waitPatients { get; set; }
        public void setWaitPatients(List<PatientModel> list) { waitPatients = list; }
    }
}

namespace WIT120.HWG.Model.Exchange.QueueData.StyleA
{
    public class Patient
    {
        public string PatiName { get; set; }
        public string PatiQueueNo { get; set; }
        public string status { get; set; }
    }

    public class StyleJQueueTableModelA
    {
        public List<Patient> patientList { get; set; } = new List<Patient>();
    }
}

namespace WIT120.HWG.Model.Exchange.QueueData.StyleI
{
    public class Patient
    {
        public string patiInfoID { get; set; }
        public string patiInfoName { get; set; }
        public string printQueueNO { get; set; }
        public string queueNO { get; set; }
        public string patiState { get; set; }
    }

    public class QueueListModel
    {
        public string departmentName { get; set; }
        public string roomName { get; set; }
        public string roomNameEn { get; set; }
        public string doctorName { get; set; }
        public List<Patient> calling { get; set; }
        public List<Patient> waiting { get; set; }
        public string waitCount { get; set; }
    }

    public class StyleHQueueTableModelI
    {
        public List<QueueListModel> queueModelList { get; set; } = new List<QueueListModel>();
    }
}

namespace WIT120.HWG.Model.Exchange.Schedule.StyleG
{
    public class Doct
    {
        public string doctorId { get; set; }
        public string doctorName { get; set; }
        public string doctorTitle { get; set; }
    }
}

namespace WIT120.Model.Exchange.QueueData.StyleF
{
    public class Patient
    {
        public string pId { get; set; }
        public int paitentStatus { get; set; }
        public string patientName { get; set; }
        public string patientOrder { get; set; }
        public void setpId(string v) { pId = v; }
        public void setPaitentStatus(int v) { paitentStatus = v; }
        public void setPatientName(string v) { patientName = v; }
        public void setPatientOrder(string v) { patientOrder = v; }
    }

    public class RoomQueue
    {
        public string roomName { get; set; }
        public string doctorName { get; set; }
        public string shiftNo { get; set; }
        public List<Patient> patients { get; set; }
        public void setRoomName(string v) { roomName = v; }
        public void setDoctorName(string v) { doctorName = v; }
        public void setPatients(List<Patient> v) { patients = v; }
    }

    public class StyleFQueueTableModelA
    {
        public List<RoomQueue> roomQueues { get; set; }
        public void setRoomQueues(List<RoomQueue> v) { roomQueues = v; }
    }
}
