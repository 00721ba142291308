// Stand-in (see Db.cs): HWG data access. A terminal (DeviceId) shows the rooms it is bound to
// (hwg_mterminal, ordered by room name; "n" picks the n-th, from 1) and their queues
// (hwg_queue, StateID as QueueState, done rows left out).
using System;
using System.Collections.Generic;
using System.Linq;
using WIT120.HWG.Model;
using WIT120.HWG.Server.Common;

namespace WIT120.HWG.Server.DAL
{
    internal static class Views
    {
        public const string Queue = "select q.`ID`, q.`QueueNo`, q.`PrintQueueNo`, q.`PatiInfoID`, q.`PatiInfoName`, q.`Sex`, q.`StateID`, q.`ShiftNo`, q.`QueueType`, q.`DepartmentID`, d.`DepartmentName`, q.`RoomID`, r.`RoomName`, r.`RoomNameEn`, r.`RoomNo`, ifnull(q.`DoctorID`, r.`DoctorID`) `DoctorID`, ifnull(e.`EmployeeName`, '') `DoctorName`, q.`RegDate`, q.`Priority`, q.`RsrctypeId` "
            + "from `hwg_queue` q left join `hwg_department` d on d.`DepartmentID` = q.`DepartmentID` left join `hwg_room` r on r.`RoomID` = q.`RoomID` left join `hwg_employee` e on e.`EmployeeID` = ifnull(q.`DoctorID`, r.`DoctorID`) "
            + "where q.`StateID` <> 3 ";
        public const string Order = " order by q.`Priority` desc, q.`QueueNo`";

        public static List<Room> Rooms(string deviceId)
        {
            return Db.Query<Room>("select r.`RoomID`, r.`RoomName`, r.`RoomNameEn`, r.`RoomNo`, r.`DepartmentID`, r.`DoctorID`, 1 `IsCheck` from `hwg_mterminal` m join `hwg_room` r on r.`RoomID` = m.`AddressID` where m.`DeviceId` = @p0 order by m.`AddressName`", deviceId);
        }

        public static Room Room(string deviceId, int n)
        {
            return Rooms(deviceId).Skip(Math.Max(n, 1) - 1).FirstOrDefault();
        }

        public static List<ViewQueue> OfRooms(IEnumerable<string> roomIds, string more = "", params object[] values)
        {
            var parms = new List<object>(values);
            return Db.Query<ViewQueue>(Queue + "and q.`RoomID` in " + Db.In(roomIds, parms) + more + Order, parms.ToArray());
        }

        public static List<string> DeviceDepartments(string deviceId)
        {
            return Db.Query<MTerminal>("select distinct `DepartmentID` from `hwg_mterminal` where `DeviceId` = @p0", deviceId).Select(m => m.DepartmentID).ToList();
        }

        /// <summary>Each room's queue in one row: calling patient, waiting patients and count.</summary>
        public static List<ViewQueueData> Summed(IEnumerable<ViewQueue> rows, Func<ViewQueue, string> key)
        {
            return rows.GroupBy(key).Select(g =>
            {
                ViewQueue f = g.First();
                var waiting = g.Where(q => q.StateID == 1).ToList();
                return new ViewQueueData
                {
                    DeptId = f.DepartmentID, DeptName = f.DepartmentName, RoomID = f.RoomID, RoomName = f.RoomName, RoomNameEn = f.RoomNameEn, RoomNo = f.RoomNo,
                    DoctorID = f.DoctorID, DocName = f.DoctorName,
                    CallingPati = string.Join(",", g.Where(q => q.StateID == 5).Select(q => q.PrintQueueNo + " " + q.PatiInfoName)),
                    WaitingPatis = string.Join(",", waiting.Select(q => q.PrintQueueNo + " " + q.PatiInfoName)),
                    WaitingCnt = waiting.Count, Priority = g.Max(q => q.Priority)
                };
            }).ToList();
        }
    }

    public class QueueDAL
    {
        public List<ViewQueue> GetViewDocCallQueueByDeviceId(string deviceId, string type, int n)
        {
            Room room = Views.Room(deviceId, n);
            return room == null ? new List<ViewQueue>() : Views.OfRooms(new[] { room.RoomID });
        }

        public List<ViewQueue> GetViewWaitsByDeviceId(string deviceId, string deptId, string roomId, string docId, string type)
        {
            return Views.OfRooms(Views.Rooms(deviceId).Select(r => r.RoomID))
                .Where(q => (string.IsNullOrEmpty(deptId) || q.DepartmentID == deptId) && (string.IsNullOrEmpty(roomId) || q.RoomID == roomId) && (string.IsNullOrEmpty(docId) || q.DoctorID == docId)).ToList();
        }

        /// <summary>The patients of one state in the room (or all rooms of the terminal).</summary>
        public List<PatientModel> GetDrugQueueInfoByDeviceId(string deviceId, bool isAll, int stateId, string roomId)
        {
            IEnumerable<string> rooms = isAll ? Views.Rooms(deviceId).Select(r => r.RoomID) : new[] { roomId };
            return Views.OfRooms(rooms, " and q.`StateID` = @p0", stateId).Select(q => new PatientModel(q.PrintQueueNo, q.PatiInfoName, q.sStateID, q.ShiftNo)).ToList();
        }

        public List<ViewQueueData> GetQueueInfoByDeviceId(string deviceId)
        {
            return Views.Summed(Views.OfRooms(Views.Rooms(deviceId).Select(r => r.RoomID)), q => q.RoomID);
        }

        /// <summary>Emergency queues (type C) of the terminal's rooms, by department.</summary>
        public List<ViewQueueData> GetEmergencyInfoByDeviceId(string deviceId)
        {
            return Views.Summed(Views.OfRooms(Views.Rooms(deviceId).Select(r => r.RoomID), " and q.`QueueType` = 'C'"), q => q.DepartmentID);
        }

        public List<ViewQueueData> GetEmergencyRoomInfoByDeviceId(string deviceId)
        {
            return Views.Summed(Views.OfRooms(Views.Rooms(deviceId).Select(r => r.RoomID), " and q.`QueueType` = 'C'"), q => q.RoomID);
        }

        /// <summary>Emergency rooms with a doctor logged in.</summary>
        public List<ViewQueueData> GetEmergencyLoginInfoByDeviceId(string deviceId)
        {
            return Views.Summed(Views.OfRooms(Views.Rooms(deviceId).Where(r => !string.IsNullOrEmpty(r.DoctorID)).Select(r => r.RoomID), " and q.`QueueType` = 'C'"), q => q.RoomID);
        }

        /// <summary>Waiting ordinary (priority 0) patients of one sex in the terminal's departments.</summary>
        public List<Queue> GetOrdinaryQueueByDepIdAndSex(string deviceId, string sex)
        {
            var parms = new List<object> { sex };
            return Db.Query<Queue>("select * from `hwg_queue` where `Sex` = @p0 and `StateID` = 1 and `Priority` = 0 and `DepartmentID` in " + Db.In(Views.DeviceDepartments(deviceId), parms) + " order by `QueueNo`", parms.ToArray());
        }

        /// <summary>Passed numbers of each room of the terminal: the room (Bak1) and its numbers (Name).</summary>
        public List<ViewShow> GetPassQueueInfoByDeviceId(string deviceId)
        {
            return Views.OfRooms(Views.Rooms(deviceId).Select(r => r.RoomID), " and q.`StateID` = 2").GroupBy(q => q.RoomID)
                .Select(g => new ViewShow { colID = g.Key, Bak1 = g.First().RoomName, Name = string.Join(",", g.Select(q => q.PrintQueueNo)) }).ToList();
        }

        public List<PatientModel> GetPassQueueInfoByDeviceIByType(string deviceId, string type)
        {
            return Views.OfRooms(Views.Rooms(deviceId).Select(r => r.RoomID), " and q.`StateID` = 2").Select(q => new PatientModel(q.PrintQueueNo, q.PatiInfoName, q.StateName, q.ShiftNo)).ToList();
        }

        /// <summary>One row a patient: ModelID 2 for a doctor's queue, 1 for a room's, -1 for the
        /// department's registration queue.</summary>
        public List<ViewQueueData> GetQueueInfoByDeviceIdZH(string deviceId)
        {
            var parms = new List<object>();
            return Db.Query<ViewQueue>(Views.Queue + "and q.`DepartmentID` in " + Db.In(Views.DeviceDepartments(deviceId), parms) + Views.Order, parms.ToArray()).Select(q => new ViewQueueData
            {
                DeptId = q.DepartmentID, DeptName = q.DepartmentName, RoomID = q.RoomID ?? "", RoomName = q.RoomName, RoomNameEn = q.RoomNameEn, RoomNo = q.RoomNo,
                DoctorID = q.DoctorID ?? "", DocName = q.DoctorName, StateID = q.StateID, PatiInfoID = q.PatiInfoID, PatiInfoName = q.PatiInfoName,
                PrintQueueNO = q.PrintQueueNo, QueueNO = q.QueueNo, SourceID = q.sStateID, Priority = q.Priority,
                ModelID = !string.IsNullOrEmpty(q.DoctorID) ? "2" : !string.IsNullOrEmpty(q.RoomID) ? "1" : "-1", IsOrdinary = q.Priority == 0 ? "1" : "0"
            }).ToList();
        }
    }

    public class ViewQueueDAL
    {
        public List<ViewQueue> GetViewDocCallQueueForPharmacyStyleD(string deptId, string roomId)
        {
            return Views.OfRooms(new[] { roomId }, " and q.`DepartmentID` = @p0", deptId);
        }

        public List<ViewQueue> PharmacyViewRedayPatiModelisall(string deviceId, string type)
        {
            return Views.OfRooms(Views.Rooms(deviceId).Select(r => r.RoomID));
        }

        public List<ViewQueue> PharmacyViewRedayPatiModelisnotall(string deviceId, string type)
        {
            return Views.OfRooms(Views.Rooms(deviceId).Take(1).Select(r => r.RoomID));
        }

        public List<ViewQueue> GetViewDocCallQueue(string roomId, string deptId)
        {
            return Views.OfRooms(new[] { roomId });
        }

        /// <summary>The room's queue, of one doctor or "All".</summary>
        public List<ViewQueue> GetViewDocQueueByRoomOrDoc(string roomId, string flag, string doctorId)
        {
            return Views.OfRooms(new[] { roomId }).Where(q => doctorId == "All" || q.DoctorID == doctorId).ToList();
        }
    }

    public class ViewShowDAL
    {
        public IEnumerable<ViewShow> GetBindRoomByDeviceIdFromRoomId(string deviceId, int n)
        {
            Room r = Views.Room(deviceId, n);
            return r == null ? new List<ViewShow>() : new List<ViewShow> { new ViewShow { colID = r.RoomID, Bak1 = r.DepartmentID, Name = r.RoomName } };
        }

        public IEnumerable<ViewShow> GetBindRoomByDeviceId(string deviceId)
        {
            return Views.Rooms(deviceId).Select(r => new ViewShow { colID = r.RoomID, Bak1 = r.DepartmentID, Name = r.RoomName }).ToList();
        }
    }

    public class MTerminalDAL
    {
        public IEnumerable<MTerminal> GetMTerminalByDeviceId(string deviceId, int n)
        {
            return Db.Query<MTerminal>("select * from `hwg_mterminal` where `DeviceId` = @p0 order by `AddressName`", deviceId);
        }

        /// <summary>The terminals bound to rooms of the department (a ward).</summary>
        public IEnumerable<MTerminal> GetMTerminalByDepID(string deviceType, string departmentId)
        {
            return Db.Query<MTerminal>("select * from `hwg_mterminal` where `DepartmentID` = @p0 order by `DeviceId`", departmentId);
        }

        public bool IsBindTerminal(string deviceId, string roomId)
        {
            return Convert.ToInt64(Db.Scalar("select count(1) from `hwg_mterminal` where `DeviceId` = @p0 and `AddressID` = @p1", deviceId, roomId)) > 0;
        }

        public bool InsertMTerminalList(List<MTerminal> list)
        {
            foreach (MTerminal m in list)
            {
                Db.Execute("insert into `hwg_mterminal` (`MterID`, `DeviceId`, `AddressID`, `AddressName`, `DepartmentID`, `DeviceCode`, `DeviceType`) values (@p0, @p1, @p2, @p3, @p4, @p5, @p6)",
                    m.MterID, m.DeviceId, m.AddressID, m.AddressName, m.DepartmentID, m.DeviceCode, m.DeviceType);
            }
            return list.Count > 0;
        }

        public bool Delete(string deviceId, string[] roomIds)
        {
            var parms = new List<object> { deviceId };
            return Db.Execute("delete from `hwg_mterminal` where `DeviceId` = @p0 and `AddressID` in " + Db.In(roomIds, parms), parms.ToArray()) > 0;
        }
    }

    public class RoomDAL
    {
        public Room GetByRoomByDeviceid(string deviceId, int n)
        {
            return Views.Room(deviceId, n);
        }

        public Room GetByRoomId(string roomId)
        {
            return Db.Query<Room>("select * from `hwg_room` where `RoomID` = @p0", roomId).FirstOrDefault();
        }

        /// <summary>All rooms, those bound to the terminal checked.</summary>
        public List<Room> GetAllCheckRoom(string deviceId)
        {
            return Db.Query<Room>("select r.*, exists(select 1 from `hwg_mterminal` m where m.`AddressID` = r.`RoomID` and m.`DeviceId` = @p0) `IsCheck` from `hwg_room` r order by r.`RoomName`", deviceId);
        }

        public List<Room> GetCheckRoomByDepId(string deviceId, string[] departmentIds)
        {
            return GetAllCheckRoom(deviceId).Where(r => departmentIds.Contains(r.DepartmentID)).ToList();
        }
    }

    public class DepartmentDAL
    {
        public List<Department> Get()
        {
            return Db.Query<Department>("select * from `hwg_department` order by `DepartmentName`");
        }

        public List<Department> GetDeptListByDepttype(string type)
        {
            return Db.Query<Department>("select * from `hwg_department` where `DepartmentType` = @p0 order by `DepartmentName`", type);
        }
    }

    public class EmployeeDal
    {
        private static readonly string[] Columns = { "EmployeeID", "EmployeeCode", "EmployeeName", "DepartmentID", "RoleCode", "Status", "DoctorTitle", "DoctorIntroduction", "DocType" };

        public List<Employee> Get()
        {
            return Db.Query<Employee>("select * from `hwg_employee` order by `EmployeeCode`");
        }

        internal static bool Write(string verb, List<Employee> list)
        {
            string sql = verb + " into `hwg_employee` (" + string.Join(",", Columns.Select(c => "`" + c + "`")) + ") values (" + string.Join(",", Columns.Select((c, i) => "@p" + i)) + ")";
            int n = 0;
            foreach (Employee e in list ?? new List<Employee>())
            {
                if (string.IsNullOrEmpty(e.EmployeeID)) e.EmployeeID = string.IsNullOrEmpty(e.EmployeeCode) ? Db.NewID() : e.EmployeeCode;
                n += Db.Execute(sql, Columns.Select(c => typeof(Employee).GetProperty(c).GetValue(e, null)).ToArray());
            }
            return n > 0;
        }

        public bool InsertEmployeeList(List<Employee> list) { return Write("insert", list); }

        public bool UpdateEmployeeList(List<Employee> list) { return Write("replace", list); }

        public bool DeleteEmployeeList(List<Employee> list)
        {
            var parms = new List<object>();
            return Db.Execute("delete from `hwg_employee` where `EmployeeID` in " + Db.In(list.Select(e => e.EmployeeID), parms), parms.ToArray()) > 0;
        }

        public bool UpdateDoctorIntroduction(string departmentId, string employeeId, string introduction)
        {
            return Db.Execute("update `hwg_employee` set `DoctorIntroduction` = @p2 where `EmployeeID` = @p1 and `DepartmentID` = @p0", departmentId, employeeId, introduction) > 0;
        }
    }

    public class TerminalDAL
    {
        /// <summary>Writes the terminals in place of those of the same id.</summary>
        public bool InsertTerminalList(List<Terminal> list)
        {
            foreach (Terminal t in list)
            {
                Db.Execute("replace into `hwg_terminal` (`TDID`, `DeviceId`, `DeviceName`, `DeviceCode`, `Bak1`) values (@p0, @p1, @p2, @p3, @p4)", t.TDID, t.DeviceId, t.DeviceName, t.DeviceCode, t.Bak1);
            }
            return list.Count > 0;
        }

        /// <summary>Terminals of a type code (-1: all) whose name or id holds the text.</summary>
        public List<Terminal> GetTerminalByDeviceCode(string deviceCode, string searchText)
        {
            return Db.Query<Terminal>("select * from `hwg_terminal` where (ifnull(@p0, '-1') in ('-1', '') or `DeviceCode` = @p0) and concat(ifnull(`DeviceName`, ''), `DeviceId`) like concat('%', ifnull(@p1, ''), '%') order by `DeviceName`", deviceCode, searchText);
        }

        public Terminal GetTerminalByDeviceID(string deviceId)
        {
            return Db.Query<Terminal>("select * from `hwg_terminal` where `DeviceId` = @p0", deviceId).FirstOrDefault();
        }
    }

    public class ViewInPatiQueueDAL
    {
        /// <summary>The inpatient (type I) queues of the terminal's rooms.</summary>
        public IEnumerable<ViewInPatiQueue> GetViewInPatiQueuebyDeviceId(string deviceId)
        {
            return Views.OfRooms(Views.Rooms(deviceId).Select(r => r.RoomID), " and q.`QueueType` = 'I'")
                .Select(q => new ViewInPatiQueue { RoomName = q.RoomName, PrintNum = q.PrintQueueNo, Contents = q.PatiInfoName, StateId = q.StateID }).ToList();
        }
    }

    public class ViewWardDAL
    {
        /// <summary>The beds of the terminal's wards, with their doctor and nurse.</summary>
        public IEnumerable<ViewWard> GetViewWard(string deviceId)
        {
            var parms = new List<object>();
            return Db.Query<ViewWard>("select w.`BedNo` `BedName`, w.`PatientName` `PatiName`, w.`DocId`, d.`EmployeeName` `DocName`, w.`NrsId`, n.`EmployeeName` `NrsName` from `hwg_wardpati` w left join `hwg_employee` d on d.`EmployeeID` = w.`DocId` left join `hwg_employee` n on n.`EmployeeID` = w.`NrsId` where w.`DepartmentID` in "
                + Db.In(Views.DeviceDepartments(deviceId), parms) + " order by w.`BedNo`", parms.ToArray());
        }
    }

    public class WardPatiInfoDAL
    {
        public IEnumerable<WardPatiInfoModel> GetWardPatiInfo(string deviceId)
        {
            var parms = new List<object>();
            return Db.Query<WardPatiInfoModel>("select * from `hwg_wardpati` where `DepartmentID` in " + Db.In(Views.DeviceDepartments(deviceId), parms) + " order by `BedNo`", parms.ToArray());
        }
    }

    public class WardInformationDAL
    {
        public IEnumerable<WardInformationModel> GetWardInformation(string deviceId)
        {
            var parms = new List<object>();
            return Db.Query<WardInformationModel>("select `wardInfoName`, `wardInfoValue` from `hwg_wardinfo` where `DepartmentID` in " + Db.In(Views.DeviceDepartments(deviceId), parms) + " order by `Sort`", parms.ToArray());
        }
    }
}
