// Stand-in for the queue engine's client (Queue.Engine.API.AppEngineWCF), an outside product:
// the members the project calls, plus the caller device's call and finish (stubs/QueueCaller).
// It works in-process on the engine's tables in the project's MariaDB database; the address it
// is given (BaseService.QueueEngineURL) is that database's connection string.
using System;
using System.Collections.Generic;
using System.Linq;
using Queue.Helper;

namespace Queue.Engine.API
{
    public class AppEngineWCF : IDisposable
    {
        private readonly Store db;

        public AppEngineWCF(string address)
        {
            db = new Store(address);
        }

        public void Dispose() { db.Dispose(); }

        // Save...ByID writes the row of the key, or adds it when there is none; Update... only
        // writes an existing row.
        #region rows by key
        public void Insertqueueconfig(queueconfig item) { db.Insert(item); }
        public void QueueConfigService_DeleteGlobal() { db.Execute("delete from queueconfig where Flag='Global'"); }
        public SearchModel<queueconfig> Searchqueueconfig(Search_queueconfig s)
        {
            return db.Page<queueconfig>(" and (@p0 is null or Flag=@p0) and (@p1 is null or SysName=@p1)", null, s.Flag, s.SysName);
        }

        public List<queueprintconfig> Getqueueprintconfigs() { return db.Query<queueprintconfig>("select * from queueprintconfig order by T1"); }
        public List<queueprintconfig> QueuePrintConfigService_FindAllSimple() { return db.Query<queueprintconfig>("select ID, Name, N1, T1 from queueprintconfig order by T1"); }
        public queueprintconfig GetqueueprintconfigByID(string id) { return db.One<queueprintconfig>("select * from queueprintconfig where ID=@p0", id); }
        public void Insertqueueprintconfig(queueprintconfig model) { db.Insert(model); }
        public void SavequeueprintconfigByID(queueprintconfig model) { db.Save(model, "ID"); }
        public void DeletequeueprintconfigByID(string id) { db.Execute("delete from queueprintconfig where ID=@p0", id); }
        public SearchModel<queueprintconfig> Searchqueueprintconfig(Search_queueprintconfig s)
        {
            return db.Page<queueprintconfig>(" and N1 between @p0 and @p1", null, s.N1From, s.N1To);
        }
        /// <summary>Only one layout is enabled (N1 = 1) at a time.</summary>
        public bool QueuePrintConfigService_Enable(string id)
        {
            if (GetqueueprintconfigByID(id) == null) return false;
            db.Execute("update queueprintconfig set N1=(ID=@p0)", id);
            return true;
        }

        public List<queueservergroup> Getqueueservergroups() { return db.Query<queueservergroup>("select * from queueservergroup order by ID"); }
        public queueservergroup GetqueueservergroupByID(string id) { return db.One<queueservergroup>("select * from queueservergroup where ID=@p0", id); }
        public List<queueservergroup> GetqueueservergroupsByParentID(string id) { return db.Query<queueservergroup>("select * from queueservergroup where ParentID=@p0 order by ID", id); }
        public void Insertqueueservergroup(queueservergroup model) { db.Insert(model); }
        public void SavequeueservergroupByID(queueservergroup model) { db.Save(model, "ID"); }
        public int DeletequeueservergroupByID(string id) { return db.Execute("delete from queueservergroup where ID=@p0", id); }

        private const string TypeSql = "select t.TypeID, t.TypeName, t.GroupID, g.GroupName, t.Prefix, t.C1 from queueservertype t left join queueservergroup g on g.ID=t.GroupID";
        public List<queueservertype> Getqueueservertypes() { return db.Query<queueservertype>(TypeSql); }
        public queueservertype GetqueueservertypeByTypeID(string typeID) { return db.One<queueservertype>(TypeSql + " where t.TypeID=@p0", typeID); }
        public queueservertype GetqueueservertypeByTypeName(string name) { return db.One<queueservertype>(TypeSql + " where t.TypeName=@p0", name); }
        public queueservertype TryGetqueueservertypeByTypeName(string name) { return GetqueueservertypeByTypeName(name); }
        public List<queueservertype> GetqueueservertypesByC1(string c1) { return db.Query<queueservertype>(TypeSql + " where t.C1=@p0", c1); }
        public int CountqueueservertypesByC1(string c1) { return db.Scalar("select count(*) from queueservertype where C1=@p0", c1); }
        public List<queueservertype> QueueServerTypeService_GetByWinID(string winID)
        {
            return db.Query<queueservertype>(TypeSql + " join queuewin2servertype w on w.TypeID=t.TypeID where w.WinID=@p0", winID);
        }
        public void Insertqueueservertype(queueservertype item) { db.Insert(Row(item)); }
        public void SavequeueservertypeByTypeID(queueservertype item) { db.Save(Row(item), "TypeID"); }
        public void UpdatequeueservertypeByTypeID(queueservertype item) { db.Update(Row(item), "TypeID"); }
        public int DeletequeueservertypeByTypeID(string id) { return db.Execute("delete from queueservertype where TypeID=@p0", id); }
        public void DeletequeueservertypeByTypeName(string name) { db.Execute("delete from queueservertype where TypeName=@p0", name); }
        public SearchModel<queueservertype> Searchqueueservertype(Search_queueservertype s) { return SearchTypes(s, null); }
        public SearchModel<queueservertype> QueueServerTypeService_SearchCombo(Search_queueservertype s) { return SearchTypes(s, null); }
        public SearchModel<queueservertype> QueueServerTypeService_SearchByGroupIDs(Search_queueservertype s, List<string> groupIDs) { return SearchTypes(s, groupIDs ?? new List<string>()); }

        private SearchModel<queueservertype> SearchTypes(Search_queueservertype s, List<string> groupIDs)
        {
            var args = new List<object> { s.TypeName, s.GroupID };
            string where = " and (@p0 is null or TypeName like concat('%',@p0,'%')) and (@p1 is null or GroupID=@p1)";
            if (groupIDs != null)
                where += " and GroupID in (" + In(args, groupIDs) + ")";
            return db.Page<queueservertype>("(" + TypeSql + ") t", where, s.Info, args.ToArray());
        }

        /// <summary>The table holds the group's id, not its name, which is read by join.</summary>
        private static object Row(queueservertype t)
        {
            return new queueservertypeRow { TypeID = t.TypeID, TypeName = t.TypeName, GroupID = t.GroupID, Prefix = t.Prefix, C1 = t.C1 };
        }
        #endregion

        #region staff and windows
        public List<queueuser> Getqueueusers() { return db.Query<queueuser>("select * from queueuser"); }
        public queueuser GetqueueuserByUserID(string id) { return db.One<queueuser>("select * from queueuser where UserID=@p0", id); }
        public queueuser TryGetqueueuserByUserID(string id) { return GetqueueuserByUserID(id); }
        public queueuser GetqueueuserByAccount(string account) { return db.One<queueuser>("select * from queueuser where Account=@p0", account); }
        public queueuser TryGetqueueuserByAccount(string account) { return GetqueueuserByAccount(account); }
        public List<queueuser> GetqueueusersByC1(string c1) { return db.Query<queueuser>("select * from queueuser where C1=@p0", c1); }
        public int CountqueueusersByC1(string c1) { return db.Scalar("select count(*) from queueuser where C1=@p0", c1); }
        public List<queueuser> QueueUserService_GetByWinID(string winID)
        {
            return db.Query<queueuser>("select u.* from queueuser u join queuewin2user w on w.UserID=u.UserID where w.WinID=@p0", winID);
        }
        public bool QueueUserService_CheckUserLogin(string winID, string account, string password)
        {
            return db.Scalar("select count(*) from queueuser u join queuewin2user w on w.UserID=u.UserID where w.WinID=@p0 and u.Account=@p1 and u.Password=@p2",
                winID, account, password) > 0;
        }
        public SearchModel<queueuser> QueueUserService_SearchSimple(Search_queueuser s) { return SearchUsers(s); }
        public SearchModel<queueuser> QueueUserService_SearchCombo(Search_queueuser s) { return SearchUsers(s); }
        private SearchModel<queueuser> SearchUsers(Search_queueuser s)
        {
            return db.Page<queueuser>(" and (@p0 is null or Account like concat('%',@p0,'%')) and (@p1 is null or UserName like concat('%',@p1,'%'))", s.Info, s.Account, s.UserName);
        }
        public void Insertqueueuser(queueuser model) { db.Insert(model); }
        public void SavequeueuserByUserID(queueuser model) { db.Save(model, "UserID"); }
        public void UpdatequeueuserByUserID(queueuser model) { db.Update(model, "UserID"); }
        public void DeletequeueuserByUserID(string id) { db.Execute("delete from queueuser where UserID=@p0", id); }
        public void DeletequeueuserByAccount(string account) { db.Execute("delete from queueuser where Account=@p0", account); }

        public queuewin TryGetqueuewinByWinID(string id) { return db.One<queuewin>("select * from queuewin where WinID=@p0", id); }
        public queuewin TryGetqueuewinByWinNumber(string number) { return db.One<queuewin>("select * from queuewin where WinNumber=@p0", number); }
        public List<queuewin> GetqueuewinsByCallID(string id) { return db.Query<queuewin>("select * from queuewin where CallID=@p0", id); }
        public List<queuewin> GetqueuewinsByLEDID(string id) { return db.Query<queuewin>("select * from queuewin where LEDID=@p0", id); }
        public List<queuewin> GetqueuewinsByEvaluatingID(string id) { return db.Query<queuewin>("select * from queuewin where EvaluatingID=@p0", id); }
        public List<queuewin> QueueWinService_TryGetWinByDeviceId(string deviceId)
        {
            return db.Query<queuewin>("select * from queuewin where DeviceId=@p0 or CallID=@p0 or LEDID=@p0 or ShowNumID=@p0 or EvaluatingID=@p0", deviceId);
        }
        public SearchModel<queuewin> Searchqueuewin(Search_queuewin s)
        {
            return db.Page<queuewin>(" and (@p0 is null or WinName like concat('%',@p0,'%')) and (@p1 is null or WinNumber=@p1)", s.Info, s.WinName, s.WinNumber);
        }
        public void Insertqueuewin(queuewin win) { db.Insert(win); }
        public void SavequeuewinByWinID(queuewin win) { db.Save(win, "WinID"); }
        public int DeletequeuewinByWinID(string id) { return db.Execute("delete from queuewin where WinID=@p0", id); }
        public List<queuewin2servertype> Getqueuewin2servertypes() { return db.Query<queuewin2servertype>("select * from queuewin2servertype"); }
        public List<queuewin2user> Getqueuewin2users() { return db.Query<queuewin2user>("select * from queuewin2user"); }
        public void Insertqueuewin2servertype(queuewin2servertype item) { db.Insert(item); }
        public void Insertqueuewin2user(queuewin2user item) { db.Insert(item); }
        public void Deletequeuewin2servertypesByWinID(string id) { db.Execute("delete from queuewin2servertype where WinID=@p0", id); }
        public void Deletequeuewin2servertypesByTypeID(string id) { db.Execute("delete from queuewin2servertype where TypeID=@p0", id); }
        public void Deletequeuewin2usersByWinID(string id) { db.Execute("delete from queuewin2user where WinID=@p0", id); }
        public void Deletequeuewin2usersByUserID(string id) { db.Execute("delete from queuewin2user where UserID=@p0", id); }
        public List<string> QueueWinService_GetWaitWinNumberByTypeID(string typeID)
        {
            return db.Query<queuewin>("select w.WinNumber from queuewin w join queuewin2servertype t on t.WinID=w.WinID where t.TypeID=@p0 order by w.WinNumber", typeID)
                .Select(o => o.WinNumber).ToList();
        }
        #endregion

        #region tickets
        /// <summary>A new waiting ticket of the type, numbered by its prefix and the day's count of
        /// the type's tickets; null when the type is unknown.</summary>
        public queuerecord QueueRecordService_TakeTicket(string typeID, string idCardNo, string cardName)
        {
            var record = NewTicket(typeID, DateTime.Now);
            if (record == null) return null;
            record.IDCardNo = idCardNo;
            record.CardName = cardName;
            db.Insert(record);
            return record;
        }

        /// <summary>The ticket a customer would get at takeTime; nothing is stored.</summary>
        public queuerecord QueueRecordService_TakeTicketTest(string typeID, DateTime takeTime)
        {
            return NewTicket(typeID, takeTime);
        }

        private queuerecord NewTicket(string typeID, DateTime time)
        {
            var type = GetqueueservertypeByTypeID(typeID);
            if (type == null) return null;
            int n = db.Scalar("select count(*) from queuerecord where TypeID=@p0 and date(CreateTime)=date(@p1)", typeID, time) + 1;
            return new queuerecord
            {
                ID = IDHelper.NewID().ToString(), Queue = (type.Prefix ?? "") + n.ToString("000"), TypeID = typeID,
                TypeName = type.TypeName, State = "waiting", CreateTime = time
            };
        }

        public int QueueRecordService_GetWaitPersionByTypeID(string typeID)
        {
            return db.Scalar("select count(*) from queuerecord where TypeID=@p0 and State='waiting'", typeID);
        }

        public List<queuerecord> QueueRecordService_GetRecordByWinNumber(string winNumber)
        {
            return db.Query<queuerecord>("select * from queuerecord where ProcessWindowNumber=@p0 order by CreateTime, Queue", winNumber);
        }

        public List<queuerecordhis> QueueRecordHisService_GetRecordHisByWinNumber(string winNumber)
        {
            return db.Query<queuerecordhis>("select * from queuerecordhis where ProcessWindowNumber=@p0 order by CreateTime", winNumber);
        }

        public queuerecordhis QueueRecordHisService_TryGetQueueRecordHisByQueue(string queue)
        {
            return db.One<queuerecordhis>("select * from queuerecordhis where Queue=@p0 order by CreateTime desc", queue);
        }

        public void UpdatequeuerecordhisByID(queuerecordhis his) { db.Update(his, "ID"); }

        /// <summary>The caller device's call: the window's earliest waiting ticket of its types is
        /// called to it and served by account (the staff logged on there); null when none waits.</summary>
        public queuerecord QueueRecordService_CallNext(string winNumber, string account)
        {
            var win = TryGetqueuewinByWinNumber(winNumber);
            if (win == null) return null;
            var record = db.One<queuerecord>("select r.* from queuerecord r join queuewin2servertype t on t.TypeID=r.TypeID where t.WinID=@p0 and r.State='waiting' order by r.CreateTime, r.Queue limit 1", win.WinID);
            if (record == null) return null;
            var user = string.IsNullOrEmpty(account) ? null : GetqueueuserByAccount(account);
            record.State = "calling";
            record.CallTime = record.StartTime = DateTime.Now;
            record.ProcessWindowID = win.WinID;
            record.ProcessWindowNumber = win.WinNumber;
            record.UserID = user == null ? null : user.UserID;
            record.UserName = user == null ? null : user.UserName;
            db.Update(record, "ID");
            return record;
        }

        /// <summary>The caller device's finish: the ticket called to the window is finished and its
        /// history record written; null when none is being served.</summary>
        public queuerecord QueueRecordService_Finish(string winNumber)
        {
            var record = db.One<queuerecordhis>("select * from queuerecord where ProcessWindowNumber=@p0 and State in ('calling','processing') order by CallTime, Queue limit 1", winNumber);
            if (record == null) return null;
            record.State = "finished";
            record.FinishTime = DateTime.Now;
            db.Execute("update queuerecord set State=@p0, FinishTime=@p1 where ID=@p2", record.State, record.FinishTime, record.ID);
            db.Insert(record);
            return record;
        }
        #endregion

        #region monitoring
        public List<QueueMonitoringModel> MonitoringService_GetQueueMonitoring(int start, int limit, string sort, string direction, string filter)
        {
            return db.Query<QueueMonitoringModel>(string.Format("select * from queuerecord where 1=1 {0}{1} limit {2},{3}", filter, Order(sort, direction), start, limit));
        }
        public int MonitoringService_GetQueueMonitoringCount(string filter) { return db.Scalar("select count(*) from queuerecord where 1=1 " + filter); }

        private const string Serving = "from queuerecord r where r.ProcessWindowID=w.WinID and r.State in ('calling','processing')";
        private const string WindowStateSql = "select * from (select w.WinID, w.WinNumber, w.WinName, "
            + "(select r.Queue " + Serving + " order by r.CallTime desc limit 1) Queue, "
            + "case when exists(select 1 " + Serving + ") then 'work' else 'free' end State, "
            + "(select count(*) from queuerecord r join queuewin2servertype t on t.TypeID=r.TypeID where t.WinID=w.WinID and r.State='waiting') WaitingCount "
            + "from queuewin w) m where 1=1 ";
        public List<WindowMonitoringModel> MonitoringService_GetWindowMonitoring(int start, int limit, string sort, string direction, string filter)
        {
            return db.Query<WindowMonitoringModel>(string.Format("{0}{1}{2} limit {3},{4}", WindowStateSql, filter, Order(string.IsNullOrEmpty(sort) ? "WinNumber" : sort, direction), start, limit));
        }
        public int MonitoringService_GetWindowMonitoringCount(string filter) { return db.Scalar("select count(*) from (" + WindowStateSql + filter + ") c"); }

        public int MonitoringService_GetTotalCount() { return db.Scalar("select count(*) from queuerecord"); }
        public int MonitoringService_GetWaitingCount() { return CountState("waiting"); }
        public int MonitoringService_GetCallingCount() { return CountState("calling"); }
        public int MonitoringService_GetProcessingCount() { return CountState("processing"); }
        public int MonitoringService_GetFinishedCount() { return CountState("finished"); }
        public int MonitoringService_GetTimeoutCount() { return CountState("timeout"); }
        /// <summary>Seconds from taking the ticket to its call.</summary>
        public int MonitoringService_AvgWaitTime() { return db.Scalar("select round(avg(timestampdiff(second,CreateTime,CallTime))) from queuerecord where CallTime is not null"); }
        public int MonitoringService_MaxWaitTime() { return db.Scalar("select max(timestampdiff(second,CreateTime,CallTime)) from queuerecord where CallTime is not null"); }
        /// <summary>Seconds from the start of serving to the finish.</summary>
        public int MonitoringService_AvgProcessTime() { return db.Scalar("select round(avg(timestampdiff(second,StartTime,FinishTime))) from queuerecord where FinishTime is not null"); }
        public int MonitoringService_MaxProcessTime() { return db.Scalar("select max(timestampdiff(second,StartTime,FinishTime)) from queuerecord where FinishTime is not null"); }
        private int CountState(string state) { return db.Scalar("select count(*) from queuerecord where State=@p0", state); }

        private static string Order(string sort, string direction)
        {
            return string.IsNullOrEmpty(sort) ? "" : " order by " + sort + (string.Equals(direction, "desc", StringComparison.OrdinalIgnoreCase) ? " desc" : " asc");
        }
        #endregion

        #region statistics (history records whose ticket was taken from the start day to the end day)
        public List<QueueRecordHisModel> StatisticsService_QueueRecordHis(int start, int limit, string sort, string direction, string filter)
        {
            return db.Query<QueueRecordHisModel>(string.Format("select * from queuerecordhis where 1=1 {0}{1} limit {2},{3}", filter, Order(sort, direction), start, limit));
        }
        public int StatisticsService_GetQueueRecordHisCount(string filter) { return db.Scalar("select count(*) from queuerecordhis where 1=1 " + filter); }

        private const string Period = " from queuerecordhis where date(CreateTime) between date(@p0) and date(@p1)";
        private List<CommonStatisticModel> Customers(string key, DateTime s, DateTime e)
        {
            return db.Query<CommonStatisticModel>("select " + key + " Data, count(*) Count" + Period + " group by Data order by min(CreateTime)", s, e);
        }
        public List<CommonStatisticModel> StatisticsService_CustomerYear(DateTime s, DateTime e) { return Customers(YearKey, s, e); }
        public List<CommonStatisticModel> StatisticsService_CustomerMonth(DateTime s, DateTime e) { return Customers(MonthKey, s, e); }
        public List<CommonStatisticModel> StatisticsService_CustomerDay(DateTime s, DateTime e) { return Customers(DayKey, s, e); }
        public List<CommonStatisticModel> StatisticsService_CustomerWeekday(DateTime s, DateTime e) { return Customers(WeekdayKey, s, e); }
        public List<CommonStatisticModel> StatisticsService_CustomerTime(DateTime s, DateTime e) { return Customers(HourKey, s, e); }

        private const string YearKey = "date_format(CreateTime,'%Y')",
            MonthKey = "elt(month(CreateTime),'January','February','March','April','May','June','July','Aguest','September','October','November','December')",
            DayKey = "case when day(CreateTime)<=10 then 'BeginOfMonth' when day(CreateTime)<=20 then 'MiddleOfMonth' else 'EndOfMonth' end",
            WeekdayKey = "elt(weekday(CreateTime)+1,'Monday','Tuesday','Wendesday','Thursday','Friday','Saturday','Sunday')",
            HourKey = "case when hour(CreateTime) between 8 and 17 then concat('Time',hour(CreateTime) div 2 * 2,'_',hour(CreateTime) div 2 * 2 + 2) else 'Other' end";

        private List<ServerStatisticModel> Servers(string key, DateTime s, DateTime e, List<string> servers)
        {
            var args = new List<object> { s, e };
            string inList = In(args, servers ?? new List<string>());
            return db.Query<ServerStatisticModel>("select TypeName Data, " + key + " Time, count(*) Count" + Period
                + " and (TypeID in (" + inList + ") or TypeName in (" + inList + ")) group by Data, Time order by Data, min(CreateTime)", args.ToArray());
        }
        public List<ServerStatisticModel> StatisticsService_ServerYear(DateTime s, DateTime e, List<string> servers) { return Servers(YearKey, s, e, servers); }
        public List<ServerStatisticModel> StatisticsService_ServerMonth(DateTime s, DateTime e, List<string> servers) { return Servers(MonthKey, s, e, servers); }
        public List<ServerStatisticModel> StatisticsService_ServerDay(DateTime s, DateTime e, List<string> servers) { return Servers(DayKey, s, e, servers); }
        public List<ServerStatisticModel> StatisticsService_ServerWeekday(DateTime s, DateTime e, List<string> servers) { return Servers(WeekdayKey, s, e, servers); }
        public List<ServerStatisticModel> StatisticsService_ServerTime(DateTime s, DateTime e, List<string> servers) { return Servers(HourKey, s, e, servers); }

        private List<WindowStatisticModel> Windows(DateTime s, DateTime e, List<string> windows)
        {
            var args = new List<object> { s, e };
            string inList = In(args, windows ?? new List<string>());
            return db.Query<WindowStatisticModel>("select ProcessWindowNumber Data, count(*) Total, sum(State='finished') Processed, sum(State='abandon') abandoned, "
                + "coalesce(sum(timestampdiff(second,StartTime,FinishTime)),0) TotalProcessTime, coalesce(sum(timestampdiff(second,CreateTime,CallTime)),0) totalWaitTime, "
                + "coalesce(round(avg(timestampdiff(second,StartTime,FinishTime))),0) AvgProcessTime, coalesce(round(avg(timestampdiff(second,CreateTime,CallTime))),0) AvgWaitTime"
                + Period + " and (ProcessWindowID in (" + inList + ") or ProcessWindowNumber in (" + inList + ")) group by Data order by Data", args.ToArray());
        }
        public List<WindowStatisticModel> StatisticsService_WindowCount(DateTime s, DateTime e, List<string> windows) { return Windows(s, e, windows); }
        public List<WindowStatisticModel> StatisticsService_WindowTime(DateTime s, DateTime e, List<string> windows) { return Windows(s, e, windows); }
        #endregion

        /// <summary>Adds the values to args and gives their parameter list ("null" for none).</summary>
        private static string In(List<object> args, List<string> values)
        {
            if (values.Count == 0) return "null";
            var names = values.Select((v, i) => "@p" + (args.Count + i)).ToList();
            args.AddRange(values);
            return string.Join(",", names);
        }
    }

    /// <summary>The queueservertype table's columns.</summary>
    internal class queueservertypeRow
    {
        public string TypeID { get; set; }
        public string TypeName { get; set; }
        public string GroupID { get; set; }
        public string Prefix { get; set; }
        public string C1 { get; set; }
    }
}
