// Stand-in (see Db.cs): HWG business logic: the base data and queues the hospital's information
// system (HIS) sends, and the calls of the calling terminals. Each interface method takes its text
// and gives back {"data":..,"code":"00","message":""} ("00" when it worked) in its out parameter.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WIT120.HWG.Model;
using WIT120.HWG.Server.Common;
using WIT120.HWG.Server.DAL;

namespace WIT120.HWG.Server.BLL
{
    public class SelfBLL
    {
        /// <summary>The clinic room screen: the terminal's rooms and the doctors logged in there.</summary>
        public List<ClinicRoomModel> upperScreen(string deviceId)
        {
            return Db.Query<ClinicRoomModel>("select r.`RoomName` `roomName`, d.`DepartmentName` `departmentName`, e.`EmployeeName` `doctorName`, e.`DoctorTitle` `doctorTitle` from `hwg_mterminal` m join `hwg_room` r on r.`RoomID` = m.`AddressID` left join `hwg_department` d on d.`DepartmentID` = r.`DepartmentID` left join `hwg_employee` e on e.`EmployeeID` = r.`DoctorID` where m.`DeviceId` = @p0 order by m.`AddressName`", deviceId);
        }
    }

    /// <summary>The shared work of the interfaces.</summary>
    public static class HwgInterface
    {
        public static string Reply(object data, string code = "00", string message = "")
        {
            return JsonConvert.SerializeObject(new { data = data, code = code, message = message });
        }

        /// <summary>Runs work; an error becomes code "01" with its message.</summary>
        public static string Run(Func<object> work)
        {
            try
            {
                return Reply(work());
            }
            catch (Exception ex)
            {
                Log.Debug("HWG interface: " + ex.Message);
                return Reply(null, "01", ex.Message);
            }
        }

        /// <summary>The items of a JSON object or array (an object may hold its array under any key).</summary>
        public static List<JObject> Items(string json)
        {
            JToken t = JToken.Parse(json);
            if (t is JObject && ((JObject)t).Properties().Count() == 1 && ((JObject)t).Properties().First().Value is JArray) t = ((JObject)t).Properties().First().Value;
            return t is JArray ? t.Children<JObject>().ToList() : new List<JObject> { (JObject)t };
        }

        /// <summary>The elements of an XML text that carry a code attribute.</summary>
        public static List<XElement> Elements(string xml)
        {
            return XDocument.Parse(xml).Descendants().Where(e => e.Attribute("code") != null).ToList();
        }

        public static string Attr(XElement e, string name)
        {
            XAttribute a = e.Attributes().FirstOrDefault(x => string.Equals(x.Name.LocalName, name, StringComparison.OrdinalIgnoreCase));
            return a == null ? null : a.Value;
        }

        public static string Str(JObject o, string name)
        {
            JToken t = o.GetValue(name, StringComparison.OrdinalIgnoreCase);
            return t == null || t.Type == JTokenType.Null ? null : t.ToString();
        }

        /// <summary>The department of a code (or id); an unknown one is an error.</summary>
        public static string DepartmentOf(string code)
        {
            object id = Db.Scalar("select `DepartmentID` from `hwg_department` where `DepartmentCode` = @p0 or `DepartmentID` = @p0 limit 1", code ?? "");
            if (id == null) throw new ArgumentException("unknown department code: " + code);
            return id.ToString();
        }

        public static int SaveDepartments(string xml)
        {
            int n = 0;
            foreach (XElement e in Elements(xml))
            {
                string code = Attr(e, "code");
                n += Attr(e, "operation") == "delete"
                    ? Db.Execute("delete from `hwg_department` where `DepartmentID` = @p0", code)
                    : Db.Execute("replace into `hwg_department` (`DepartmentID`, `DepartmentCode`, `DepartmentName`, `DepartmentType`) values (@p0, @p0, @p1, @p2)", code, Attr(e, "name"), Attr(e, "type") ?? "1");
            }
            return n;
        }

        public static int SaveEmployees(string xml)
        {
            var elements = Elements(xml);
            var list = new List<Employee>();
            int n = 0;
            foreach (XElement e in elements)
            {
                string code = Attr(e, "code");
                if (Attr(e, "operation") == "delete")
                {
                    n += Db.Execute("delete from `hwg_employee` where `EmployeeID` = @p0", code);
                    continue;
                }
                list.Add(new Employee { EmployeeID = code, EmployeeCode = code, EmployeeName = Attr(e, "name"), Status = Attr(e, "status"), RoleCode = Attr(e, "roleCode"),
                    DepartmentID = DepartmentOf(Attr(e, "departmentCode")), DoctorTitle = Attr(e, "title"), DocType = Attr(e, "docType") ?? "GeneralDoctor" });
            }
            return n + (EmployeeDal.Write("replace", list) ? list.Count : 0);
        }

        /// <summary>Queues patients (type A clinic, B medical technology, E pharmacy, ...): one row a
        /// patient and department, written in place of an earlier one.</summary>
        public static int SaveQueue(string json, string queueType)
        {
            var rows = Items(json).Select(o => new { o, dept = DepartmentOf(Str(o, "DepartmentCode") ?? Str(o, "DepartmentID")) }).ToList();
            foreach (var r in rows)
            {
                string type = Str(r.o, "QueueType") ?? queueType;
                int no;
                if (!int.TryParse(Str(r.o, "QueueNo"), out no))
                {
                    no = Convert.ToInt32(Db.Scalar("select ifnull(max(`QueueNo`), 0) + 1 from `hwg_queue` where `DepartmentID` = @p0 and `QueueType` = @p1", r.dept, type));
                }
                DateTime reg;
                if (!DateTime.TryParse(Str(r.o, "RegDate"), out reg)) reg = DateTime.Now;
                Db.Execute("replace into `hwg_queue` (`ID`, `QueueNo`, `PrintQueueNo`, `PatiInfoID`, `PatiInfoName`, `Sex`, `StateID`, `QueueType`, `DepartmentID`, `RoomID`, `DoctorID`, `RegDate`, `ShiftNo`, `Priority`, `RsrctypeId`) values (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, @p12, @p13, @p14)",
                    Db.NewID(), no, Str(r.o, "PrintQueueNo") ?? type + no.ToString("000"), Str(r.o, "PatiInfoID"), Str(r.o, "PatiInfoName"), Str(r.o, "Sex"),
                    Str(r.o, "StateID") ?? "1", type, r.dept, Str(r.o, "RoomID"), Str(r.o, "DoctorID"), reg, Str(r.o, "ShiftNo") ?? Config.GetShiftNo(r.dept), Str(r.o, "Priority") ?? "0", Str(r.o, "RsrctypeId"));
            }
            return rows.Count;
        }

        /// <summary>A calling terminal's command for a room: login/logout of its doctor, call (the
        /// one being called is done, the next waiting is called), pass (the one being called
        /// missed his turn), recall (a passed patient waits again), finish.</summary>
        public static object Call(string json, string queueType)
        {
            JObject o = Items(json).First();
            string action = (Str(o, "Action") ?? "call").ToLower(), roomId = Str(o, "RoomID"), doctorId = Str(o, "DoctorID");
            Room room = new RoomDAL().GetByRoomId(roomId);
            if (room == null) throw new ArgumentException("unknown room: " + roomId);
            const string mine = " and (`RoomID` = @p0 or (ifnull(`RoomID`, '') = '' and `DepartmentID` = @p1)) and (@p2 is null or `QueueType` = @p2)";
            object[] p = { roomId, room.DepartmentID, queueType };
            switch (action)
            {
                case "login":
                case "logout":
                    Db.Execute("update `hwg_room` set `DoctorID` = @p1 where `RoomID` = @p0", roomId, action == "login" ? doctorId : null);
                    return new RoomDAL().GetByRoomId(roomId);
                case "pass":
                case "finish":
                    return Db.Execute("update `hwg_queue` set `StateID` = @p3 where `StateID` = 5" + mine, p[0], p[1], p[2], action == "pass" ? 2 : 3);
                case "recall":
                    return Db.Execute("update `hwg_queue` set `StateID` = 1 where `StateID` = 2 and `PatiInfoID` = @p3" + mine, p[0], p[1], p[2], Str(o, "PatiInfoID"));
                case "call":
                    Db.Execute("update `hwg_queue` set `StateID` = 3 where `StateID` = 5" + mine, p);
                    Queue next = Db.Query<Queue>("select * from `hwg_queue` where `StateID` = 1" + mine + " order by `Priority` desc, `QueueNo` limit 1", p).FirstOrDefault();
                    if (next == null) throw new InvalidOperationException("no patient waiting");
                    Db.Execute("update `hwg_queue` set `StateID` = 5, `RoomID` = @p1, `DoctorID` = ifnull(@p2, `DoctorID`) where `ID` = @p0", next.ID, roomId, doctorId ?? room.DoctorID);
                    next.StateID = 5;
                    next.RoomID = roomId;
                    next.DoctorID = doctorId ?? room.DoctorID ?? next.DoctorID;
                    return next;
                default:
                    throw new ArgumentException("unknown action: " + action);
            }
        }

        /// <summary>A registered patient arrives: his rows of the department (all when none is
        /// named) wait from now on.</summary>
        public static int CheckIn(string patiInfoId, string departmentCode)
        {
            string dept = string.IsNullOrEmpty(departmentCode) ? null : DepartmentOf(departmentCode);
            int n = Db.Execute("update `hwg_queue` set `StateID` = 1 where `StateID` = 0 and `PatiInfoID` = @p0 and (@p1 is null or `DepartmentID` = @p1)", patiInfoId, dept);
            if (n == 0) throw new InvalidOperationException("no registered queue of patient " + patiInfoId);
            return n;
        }

        /// <summary>A department's queue (of one type, or all when queueType is null).</summary>
        public static List<ViewQueue> DepartmentQueue(string departmentId, string queueType)
        {
            return Db.Query<ViewQueue>(Views.Queue + "and q.`DepartmentID` = @p0 and (@p1 is null or q.`QueueType` = @p1)" + Views.Order, departmentId, queueType);
        }

        /// <summary>A patient's queues and how many wait before him in each.</summary>
        public static object PatientQueues(string patiInfoId, string patiInfoName)
        {
            return Db.Query<ViewQueue>(Views.Queue + "and q.`PatiInfoID` = @p0 and (@p1 is null or q.`PatiInfoName` = @p1)" + Views.Order, patiInfoId, patiInfoName).Select(q => new
            {
                q.DepartmentName, q.RoomName, q.PrintQueueNo, q.StateID, q.StateName,
                WaitingBefore = Convert.ToInt32(Db.Scalar("select count(1) from `hwg_queue` where `DepartmentID` = @p0 and `QueueType` = @p1 and `StateID` = 1 and (`Priority` > @p2 or (`Priority` = @p2 and `QueueNo` < @p3))", q.DepartmentID, q.QueueType, q.Priority, q.QueueNo))
            }).ToList();
        }

        /// <summary>Surgeries of the day (hwg_operation), written in place of those of the same code.</summary>
        public static int SaveOperations(IEnumerable<Func<string, string>> items)
        {
            int n = 0;
            foreach (var get in items)
            {
                n += Db.Execute("replace into `hwg_operation` (`OperationID`, `DepartmentID`, `PatiName`, `RoomName`, `OperTime`, `State`) values (@p0, @p1, @p2, @p3, @p4, @p5)",
                    get("code"), DepartmentOf(get("departmentCode")), get("patiName"), get("roomName"), get("operTime"), get("state"));
            }
            return n;
        }
    }
}

namespace WIT120.HWG.Server.BLL.CommonBLL
{
    /// <summary>Base data from the HIS (BaseService.asmx).</summary>
    public class BaseInterfaceBLL
    {
        public void GetDepartment(string xml, out string result) { result = HwgInterface.Run(() => HwgInterface.SaveDepartments(xml)); }

        public void GetEmployee(string xml, out string result) { result = HwgInterface.Run(() => HwgInterface.SaveEmployees(xml)); }

        public void GetOperation_xml(string xml, out string result)
        {
            result = HwgInterface.Run(() => HwgInterface.SaveOperations(HwgInterface.Elements(xml).Select(e => (Func<string, string>)(n => HwgInterface.Attr(e, n)))));
        }

        public void GetOperation_json(string json, out string result)
        {
            result = HwgInterface.Run(() => HwgInterface.SaveOperations(HwgInterface.Items(json).Select(o => (Func<string, string>)(n => HwgInterface.Str(o, n)))));
        }
    }

    /// <summary>Base data and queues from a third party's HIS (ThirdBaseService).</summary>
    public class ThirdBaseInterfaceBLL
    {
        public void GetHospital(string xml, out string result)
        {
            result = HwgInterface.Run(() => HwgInterface.Elements(xml).Sum(e => Db.Execute("replace into `hwg_hospital` (`HospitalCode`, `HospitalName`) values (@p0, @p1)", HwgInterface.Attr(e, "code"), HwgInterface.Attr(e, "name"))));
        }

        public void GetQueue(string json, out string result) { result = HwgInterface.Run(() => HwgInterface.SaveQueue(json, "A")); }

        public void GetPharmacyQueue(string json, out string result) { result = HwgInterface.Run(() => HwgInterface.SaveQueue(json, "E")); }

        public void GetMedicalTechnologyQueue(string json, out string result) { result = HwgInterface.Run(() => HwgInterface.SaveQueue(json, "B")); }

        public void GetEmployeeInfo(string xml, out string result) { result = HwgInterface.Run(() => HwgInterface.SaveEmployees(xml)); }

        public void GetDepartmentInfo(string xml, out string result) { result = HwgInterface.Run(() => HwgInterface.SaveDepartments(xml)); }
    }

    /// <summary>A third party's calling terminals (ThirdCallService).</summary>
    public class ThirdCallInterfaceBLL
    {
        public void DoCall(string json, out string result) { result = HwgInterface.Run(() => HwgInterface.Call(json, "A")); }

        public void MedicalTechnologyCall(string json, out string result) { result = HwgInterface.Run(() => HwgInterface.Call(json, "B")); }

        public void DrugCall(string json, out string result) { result = HwgInterface.Run(() => HwgInterface.Call(json, "E")); }
    }
}
