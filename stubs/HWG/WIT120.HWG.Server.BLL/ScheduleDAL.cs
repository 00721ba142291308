// Stand-in (see Db.cs): doctors' schedules (hwg_schedule: a doctor's session on a weekday, 1
// Monday .. 7 Sunday; WorkSessionID 1 morning, 2 afternoon) of the terminal's departments, a page
// of doctors at a time. The first row of a page (Row 0, card ID 0) carries the page count alone.
using System;
using System.Collections.Generic;
using System.Linq;
using WIT120.HWG.Model;
using WIT120.HWG.Server.Common;

namespace WIT120.HWG.Server.DAL
{
    public class ViewDoctorScheduleDAL
    {
        private const string Select = "select s.`DepartmentID`, d.`DepartmentName`, s.`DoctorID`, e.`EmployeeName` `DoctorName`, e.`DoctorTitle`, e.`DoctorIntroduction`, "
            + "if(e.`DocType` in ('ExpertDoctor', 'SpecialDoctor', 'FamousDoctor'), '专家', '') `IsSpecialist`, s.`WeekdayNum`, s.`WorkSessionID`, s.`WorkSessionName`, s.`ResourceAmount`, s.`PromptedAmount`, s.`Status` "
            + "from `hwg_schedule` s join `hwg_employee` e on e.`EmployeeID` = s.`DoctorID` left join `hwg_department` d on d.`DepartmentID` = s.`DepartmentID` where s.`DepartmentID` in ";

        internal static int Today { get { return DateTime.Today.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)DateTime.Today.DayOfWeek; } }

        internal static List<ViewDoctorSchedule> Rows(string deviceId, string more, params object[] values)
        {
            var parms = new List<object>(values);
            string depts = Db.In(Views.DeviceDepartments(deviceId), parms);
            return Db.Query<ViewDoctorSchedule>(Select + depts + more + " order by s.`DepartmentID`, s.`DoctorID`, s.`WeekdayNum`, s.`WorkSessionID`", parms.ToArray());
        }

        /// <summary>The rows of the page's doctors, after a first row with the page count.</summary>
        internal static List<ViewDoctorSchedule> Page(List<ViewDoctorSchedule> rows, string curPage, string pageSize, string summaryDepartment)
        {
            int size = Math.Max(1, int.Parse(pageSize)), page = Math.Max(1, int.Parse(curPage));
            var doctors = rows.Select(r => r.DepartmentID + "/" + r.DoctorID).Distinct().ToList();
            int maxPage = (doctors.Count + size - 1) / size;
            var shown = new HashSet<string>(doctors.Skip((page - 1) * size).Take(size));
            var result = new List<ViewDoctorSchedule> { new ViewDoctorSchedule { Row = 0, MaxPage = maxPage, DepartmentID = summaryDepartment } };
            int n = 0;
            foreach (var r in rows.Where(r => shown.Contains(r.DepartmentID + "/" + r.DoctorID)))
            {
                r.Row = ++n;
                r.MaxPage = maxPage;
                result.Add(r);
            }
            return result;
        }

        /// <summary>The week's sessions of the doctors of one type (GeneralDoctor, ExpertDoctor, ...).</summary>
        public IEnumerable<ViewDoctorSchedule> GetScheduleByDeviceId(string deviceId, string curPage, string pageSize, string docType, string flag)
        {
            return Page(Rows(deviceId, " and e.`DocType` = @p0", docType), curPage, pageSize, "0");
        }

        /// <summary>Today's sessions with their numbers (experts only when isExport is 1).</summary>
        public IEnumerable<ViewDoctorSchedule> GetViewDoctorResource(string deviceId, string curPage, string pageSize, int isExport)
        {
            var rows = Rows(deviceId, " and s.`WeekdayNum` = @p0", Today).Where(r => isExport != 1 || r.IsSpecialist == "专家").ToList();
            return Page(rows, curPage, pageSize, null);
        }

        public List<ViewDoctorSchedule> GetScheduleStyleG(string deviceId)
        {
            return Rows(deviceId, "");
        }
    }

    public class ViewDoctorCardDAL
    {
        private static List<ViewDoctorCard> Cards(IEnumerable<ViewDoctorSchedule> rows, string pageSize, string curPage)
        {
            var doctors = rows.GroupBy(r => r.DoctorID).Select(g => new ViewDoctorCard
            {
                DoctorID = g.Key, DoctorName = g.First().DoctorName, DoctorTitle = g.First().DoctorTitle, DoctorIntroduction = g.First().DoctorIntroduction,
                DepartmentName = g.First().DepartmentName, WorkSessionName = string.Join(",", g.Select(r => r.WorkSessionName).Distinct())
            }).ToList();
            int size = Math.Max(1, int.Parse(pageSize)), page = Math.Max(1, int.Parse(curPage));
            int maxPage = (doctors.Count + size - 1) / size;
            var result = new List<ViewDoctorCard> { new ViewDoctorCard { ID = 0, MaxPage = maxPage } };
            int n = 0;
            foreach (var c in doctors.Skip((page - 1) * size).Take(size))
            {
                c.ID = ++n;
                c.MaxPage = maxPage;
                result.Add(c);
            }
            return result;
        }

        private static IEnumerable<ViewDoctorSchedule> Experts(IEnumerable<ViewDoctorSchedule> rows, int isExport)
        {
            return rows.Where(r => isExport != 1 || r.IsSpecialist == "专家");
        }

        public IEnumerable<ViewDoctorCard> GetIntroduceByDeviceId(string deviceId, string curPage, string pageSize, string docType, int isShowScheduleTime)
        {
            return Cards(ViewDoctorScheduleDAL.Rows(deviceId, " and e.`DocType` = @p0", docType), pageSize, curPage);
        }

        public IEnumerable<ViewDoctorCard> GetViewDoctorCardTodayByPage(string deviceId, int isShowScheduleTime, string pageSize, string curPage, int isExport)
        {
            return Cards(Experts(ViewDoctorScheduleDAL.Rows(deviceId, " and s.`WeekdayNum` = @p0", ViewDoctorScheduleDAL.Today), isExport), pageSize, curPage);
        }

        public IEnumerable<ViewDoctorCard> GetViewDoctorScheduleStyleE(string deviceId, string pageSize, string curPage, int isExport)
        {
            return Cards(Experts(ViewDoctorScheduleDAL.Rows(deviceId, ""), isExport), pageSize, curPage);
        }

        public IEnumerable<ViewDoctorCard> GetViewDoctorScheduleTodayStyleE(string deviceId, string pageSize, string curPage, int isExport)
        {
            return GetViewDoctorCardTodayByPage(deviceId, 1, pageSize, curPage, isExport);
        }
    }
}
