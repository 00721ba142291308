// Stand-in for the queue engine's data types (Queue.Helper), an outside product: the members its
// callers use. Each row type is one table of the engine's (schema.sql), one column a property.
using System;
using System.Collections.Generic;

namespace Queue.Helper
{
    public static class IDHelper
    {
        public static Guid NewID() { return Guid.NewGuid(); }
    }

    public class SearchPageInfo
    {
        public SearchPageInfo(int pageIndex, int pageSize) { PageIndex = pageIndex; PageSize = pageSize; }
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
        public string OrderBy { get; set; }
    }

    public class SearchModel<T>
    {
        public List<T> Objs { get; set; }
        public int Total { get; set; }
    }

    public class queueconfig
    {
        public string ID { get; set; }
        public string SysName { get; set; }
        public string MoreInfo { get; set; }
        public string Flag { get; set; }
    }

    public class queueprintconfig
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string Content { get; set; }
        public int N1 { get; set; }
        public DateTime T1 { get; set; }
    }

    public class queueservergroup
    {
        public string ID { get; set; }
        public string GroupName { get; set; }
        public string ParentID { get; set; }
        public string Remark { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime ModifiedTime { get; set; }
    }

    public class queueservertype
    {
        public string TypeID { get; set; }
        public string TypeName { get; set; }
        public string GroupID { get; set; }
        public string GroupName { get; set; }
        public string Prefix { get; set; }
        public string C1 { get; set; }
    }

    public class queueuser
    {
        public string UserID { get; set; }
        public string Account { get; set; }
        public string Password { get; set; }
        public string UserName { get; set; }
        public string Sex { get; set; }
        public string Job { get; set; }
        public int Level { get; set; }
        public byte[] Photo { get; set; }
        public string PhotoHash { get; set; }
        public string C1 { get; set; }
    }

    public class queuewin
    {
        public string WinID { get; set; }
        public string WinNumber { get; set; }
        public string WinName { get; set; }
        public string CallID { get; set; }
        public string LEDID { get; set; }
        public string ShowNumID { get; set; }
        public string EvaluatingID { get; set; }
        public string DeviceId { get; set; }
    }

    public class queuewin2servertype
    {
        public string WinID { get; set; }
        public string TypeID { get; set; }
    }

    public class queuewin2user
    {
        public string WinID { get; set; }
        public string UserID { get; set; }
    }

    /// <summary>A ticket of today: State is waiting, calling, finished (or timeout, abandon).</summary>
    public class queuerecord
    {
        public string ID { get; set; }
        public string Queue { get; set; }
        public string TypeID { get; set; }
        public string TypeName { get; set; }
        public string State { get; set; }
        public DateTime CreateTime { get; set; }
        public DateTime? CallTime { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? FinishTime { get; set; }
        public string ProcessWindowID { get; set; }
        public string ProcessWindowNumber { get; set; }
        public string UserID { get; set; }
        public string UserName { get; set; }
        public string IDCardNo { get; set; }
        public string CardName { get; set; }
    }

    /// <summary>The history copy of a finished ticket, with its rating.</summary>
    public class queuerecordhis : queuerecord
    {
        public string Evaluation { get; set; }
        public DateTime? EvaluationTime { get; set; }
        public int Sorce { get; set; }
    }

    public class Search_queueconfig { public string Flag { get; set; } public string SysName { get; set; } }
    public class Search_queueprintconfig { public int N1From { get; set; } public int N1To { get; set; } }
    public class Search_queueservertype { public SearchPageInfo Info { get; set; } public string TypeName { get; set; } public string GroupID { get; set; } }
    public class Search_queueuser { public SearchPageInfo Info { get; set; } public string Account { get; set; } public string UserName { get; set; } }
    public class Search_queuewin { public SearchPageInfo Info { get; set; } public string WinName { get; set; } public string WinNumber { get; set; } }

    public class QueueMonitoringModel : queuerecord { }

    public class WindowMonitoringModel
    {
        public string WinID { get; set; }
        public string WinNumber { get; set; }
        public string WinName { get; set; }
        /// <summary>work while a ticket is being served at the window, else free.</summary>
        public string State { get; set; }
        public string Queue { get; set; }
        public int WaitingCount { get; set; }
    }

    public class QueueRecordHisModel
    {
        public string ID { get; set; }
        public string Queue { get; set; }
        public string TypeName { get; set; }
        public string State { get; set; }
        public DateTime CreateTime { get; set; }
        public DateTime CallTime { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime FinishTime { get; set; }
        public string ProcessWindowNumber { get; set; }
        public string UserName { get; set; }
        public string Evaluation { get; set; }
    }

    /// <summary>Customers (tickets) in one period: Data is the period, a year, or the name of a
    /// column of the Server...Model of its kind (January, BeginOfMonth, Monday, Time8_10).</summary>
    public class CommonStatisticModel
    {
        public string Data { get; set; }
        public int Count { get; set; }
    }

    /// <summary>Tickets of one business type (Data) in one period (Time).</summary>
    public class ServerStatisticModel
    {
        public string Data { get; set; }
        public string Time { get; set; }
        public int Count { get; set; }
    }

    /// <summary>One window (Data): tickets, finished, abandoned; serving and waiting seconds.</summary>
    public class WindowStatisticModel
    {
        public string Data { get; set; }
        public int Total { get; set; }
        public int Processed { get; set; }
        public int abandoned { get; set; }
        public int TotalProcessTime { get; set; }
        public int totalWaitTime { get; set; }
        public int AvgProcessTime { get; set; }
        public int AvgWaitTime { get; set; }
    }

    // The statistics as the site's pages lay them out (one column a period) and send back to be
    // exported.
    public class CustomerStatisticModel { public string Data { get; set; } public int Count { get; set; } }

    public class WindowStatisticCountModel
    {
        public string Data { get; set; }
        public int Total { get; set; }
        public int Processed { get; set; }
        public int abandoned { get; set; }
    }

    public class WindowStatisticTimeModel
    {
        public string Data { get; set; }
        public int TotalProcessTime { get; set; }
        public int totalWaitTime { get; set; }
        public int AvgProcessTime { get; set; }
        public int AvgWaitTime { get; set; }
    }

    public class ServerStatisticMonthModel
    {
        public string Data { get; set; }
        public int January { get; set; }
        public int February { get; set; }
        public int March { get; set; }
        public int April { get; set; }
        public int May { get; set; }
        public int June { get; set; }
        public int July { get; set; }
        public int Aguest { get; set; }
        public int September { get; set; }
        public int October { get; set; }
        public int November { get; set; }
        public int December { get; set; }
    }

    public class ServerStatisticDayModel
    {
        public string Data { get; set; }
        public int BeginOfMonth { get; set; }
        public int MiddleOfMonth { get; set; }
        public int EndOfMonth { get; set; }
    }

    public class ServerStatisticWeekdayModel
    {
        public string Data { get; set; }
        public int Monday { get; set; }
        public int Tuesday { get; set; }
        public int Wendesday { get; set; }
        public int Thursday { get; set; }
        public int Friday { get; set; }
        public int Saturday { get; set; }
        public int Sunday { get; set; }
    }

    public class ServerStatisticTimeModel
    {
        public string Data { get; set; }
        public int Time8_10 { get; set; }
        public int Time10_12 { get; set; }
        public int Time12_14 { get; set; }
        public int Time14_16 { get; set; }
        public int Time16_18 { get; set; }
        public int Other { get; set; }
    }
}
