/*
 * Builds rating statistics and lists from the queue history records with MySQL queries. Every
 * query reads the same derived table From, narrowed by Filter, which also fills the parameter
 * list. Each method's count and row query share that list, so totals match the pages. Grouped adds
 * up rating counts and average times per business type or per staff member, and its paged and
 * chart callers differ only in the limit clause. The two search lists supply the filter choices
 * from the type, window and user tables.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.DBDAO
{
    /// <summary>
    /// Ratings from the evaluation pads: they stand on the queue engine's history records
    /// (queuerecordhis, alias a, with the ticket time as ticketTime), score in Sorce. The group
    /// ids are the business types' service groups; none means all.
    /// </summary>
    public class EvaluateStatisticDAO : BaseDAO, IEvaluateStatisticDAO
    {
        /// <summary>
        /// History rows get their type's GroupID through a left join, so a record with an unknown
        /// type still counts, unless group ids are given, because its GroupID is then null.
        /// CreateTime is exposed as ticketTime.
        /// </summary>
        private const string From = " from (select h.*, h.CreateTime ticketTime, t.GroupID from `queuerecordhis` h left join `queueservertype` t on t.TypeID = h.TypeID) a";

        private static string Filter(List<string> groupIds, DateTime beginDate, DateTime endDate, string businessType, string staff, string window, List<DbParameter> parms)
        {
            parms.Add(P("@begin", beginDate));
            parms.Add(P("@end", endDate));
            // Empty filters become null, and each "@x is null" test then lets every row through. A
            // given type matches either its id or its name, and staff does the same.
            parms.Add(P("@type", string.IsNullOrEmpty(businessType) ? null : businessType));
            parms.Add(P("@staff", string.IsNullOrEmpty(staff) ? null : staff));
            parms.Add(P("@window", string.IsNullOrEmpty(window) ? null : window));
            // Only rated records count. The ticket time range includes begin and excludes end,
            // with no rounding to whole days.
            string where = " where a.EvaluationTime is not null and a.ticketTime >= @begin and a.ticketTime < @end"
                + " and (@type is null or a.TypeID = @type or a.TypeName = @type)"
                + " and (@staff is null or a.UserID = @staff or a.UserName = @staff)"
                + " and (@window is null or a.ProcessWindowNumber = @window)";
            if (groupIds != null && groupIds.Count > 0)
                where += " and a.GroupID in (" + InList(groupIds, parms) + ")";
            return where;
        }

        private static string Order(string sort, string dir)
        {
            return string.IsNullOrEmpty(sort) ? string.Empty : " order by " + sort + " " + dir;
        }

        /// <summary>
        /// In MySQL a comparison yields 1 or 0, so each sum counts the ratings of one score from 0
        /// to 7. The times are average seconds, rounded and returned as text; e.g. waits of 30 and
        /// 45 seconds give "38".
        /// </summary>
        private const string Counts = ", sum(a.Sorce = 0) E_0, sum(a.Sorce = 1) E_1, sum(a.Sorce = 2) E_2, sum(a.Sorce = 3) E_3, sum(a.Sorce = 4) E_4"
            + ", sum(a.Sorce = 5) E_5, sum(a.Sorce = 6) E_6, sum(a.Sorce = 7) E_7, count(*) E_all"
            + ", cast(round(avg(timestampdiff(second, a.CreateTime, a.CallTime))) as char) WaitTime"
            + ", cast(round(avg(timestampdiff(second, a.StartTime, a.FinishTime))) as char) HandleTime";

        private static List<T> Grouped<T>(string id, string name, List<string> groupIds, DateTime beginDate, DateTime endDate, string businessType, string staff, string window, string page, out int totalCount, DbConnection conn) where T : new()
        {
            List<DbParameter> parms = new List<DbParameter>();
            string where = Filter(groupIds, beginDate, endDate, businessType, staff, window, parms);
            // The total is the number of distinct groups, not records, so it pages over the
            // grouped rows.
            totalCount = Count(conn, "select count(distinct " + id + ")" + From + where, parms.ToArray());
            // max(name) picks one name per group because the name is not in the group by; rows are
            // ordered by that name.
            return Query<T>(conn, "select " + id + " Id, max(" + name + ") Name" + Counts + From + where + " group by " + id + " order by Name" + page, parms.ToArray());
        }

        private static string Page(int start, int limit)
        {
            // For example, start 20 and limit 10 give " limit 20,10", which returns the 21st to
            // 30th rows.
            return string.Format(" limit {0},{1}", start, limit);
        }

        public List<DetailSearchModel> DetailSearch(List<string> groupIds, DateTime beginDate, DateTime endDate, string businessType, string staff, string window, int start, int limit, string sort, string dir, out int totalCount, DbConnection conn)
        {
            List<DbParameter> parms = new List<DbParameter>();
            string where = Filter(groupIds, beginDate, endDate, businessType, staff, window, parms);
            // Here the total counts rated records, one for each row returned.
            totalCount = Count(conn, "select count(*)" + From + where, parms.ToArray());
            // Queue is selected twice, as Queue and as BusinessNumber; Sorce comes back as
            // EvaluateResult and Evaluation as its text.
            return Query<DetailSearchModel>(conn, "select a.ID Id, a.Queue, a.Queue BusinessNumber, a.TypeName BusinessTypeName, a.UserName StaffName, a.ProcessWindowNumber WinNumber,"
                + " a.ticketTime TakeNumberTime, a.StartTime HandleTime, a.FinishTime EndTime, a.EvaluationTime EvaluateTime, a.Sorce EvaluateResult, a.Evaluation EvaluateResultString"
                + From + where + Order(sort, dir) + Page(start, limit), parms.ToArray());
        }

        public List<BusinessStatisticModel> BusinessStatistic(List<string> groupIds, DateTime beginDate, DateTime endDate, string businessType, string staff, string window, int start, int limit, string sort, string dir, out int totalCount, DbConnection conn)
        {
            return Grouped<BusinessStatisticModel>("a.TypeID", "a.TypeName", groupIds, beginDate, endDate, businessType, staff, window, Page(start, limit), out totalCount, conn);
        }

        public List<BusinessStatisticModel> FindBusinessChart(List<string> groupIds, DateTime beginDate, DateTime endDate, string businessType, string staff, string window, out int totalCount, DbConnection conn)
        {
            // Chart variants pass no limit, so every group comes back; totalCount still holds the
            // number of groups.
            return Grouped<BusinessStatisticModel>("a.TypeID", "a.TypeName", groupIds, beginDate, endDate, businessType, staff, window, string.Empty, out totalCount, conn);
        }

        public List<StaffStatisticModel> FindStaff(List<string> groupIds, DateTime beginDate, DateTime endDate, string businessType, string staff, string window, int start, int limit, string sort, string dir, out int totalCount, DbConnection conn)
        {
            return Grouped<StaffStatisticModel>("a.UserID", "a.UserName", groupIds, beginDate, endDate, businessType, staff, window, Page(start, limit), out totalCount, conn);
        }

        public List<StaffStatisticModel> FindStaffChart(List<string> groupIds, DateTime beginDate, DateTime endDate, string businessType, string staff, string window, out int totalCount, DbConnection conn)
        {
            return Grouped<StaffStatisticModel>("a.UserID", "a.UserName", groupIds, beginDate, endDate, businessType, staff, window, string.Empty, out totalCount, conn);
        }

        public List<BusinessTypeModel> FindSearchBusinessType(List<string> groupIds, DbConnection conn)
        {
            List<DbParameter> parms = new List<DbParameter>();
            string where = groupIds != null && groupIds.Count > 0 ? " where `GroupID` in (" + InList(groupIds, parms) + ")" : string.Empty;
            // Code falls back to the type id when C1 is null.
            return Query<BusinessTypeModel>(conn, "select `TypeID` Id, coalesce(`C1`, `TypeID`) Code, `TypeName` Name from `queueservertype`" + where + " order by `TypeName`", parms.ToArray());
        }

        /// <summary>The staff bound to windows that serve the groups' business types; all staff when no group is given.</summary>
        public List<StaffModel> FindSearchStaff(List<string> groupIds, DbConnection conn)
        {
            List<DbParameter> parms = new List<DbParameter>();
            // Users reach groups through their windows: user to window, window to served type,
            // type to group. A user on several such windows still appears once, because the outer
            // query reads queueuser rows.
            string where = groupIds != null && groupIds.Count > 0
                ? " where u.`UserID` in (select wu.`UserID` from `queuewin2user` wu join `queuewin2servertype` wt on wt.`WinID` = wu.`WinID` join `queueservertype` t on t.`TypeID` = wt.`TypeID` where t.`GroupID` in (" + InList(groupIds, parms) + "))"
                : string.Empty;
            return Query<StaffModel>(conn, "select u.`UserID` Id, u.`Account` Code, u.`UserName` Name, u.`Password`, u.`Sex`, u.`Job`, u.`Level` Star from `queueuser` u" + where + " order by u.`Account`", parms.ToArray());
        }
    }
}
