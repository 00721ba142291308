/*
 * Adds, edits, deletes and pages the program entries of a schedule. Modify passes every name in
 * Columns to Update, SchedulingId included, and FindBySchedulingId returns one page plus the total
 * for the pager.
 */
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.DBDAO
{
    /// <summary>
    /// The programs of a schedule (table schedulingcontent), each on a date between two times.
    /// </summary>
    public class SchedulingContentDAO : BaseDAO, ISchedulingContentDAO
    {
        private static readonly string[] Columns = { "Name", "ProgramId", "SchedulingId", "BeginTime", "EndTime", "Date" };

        public string Add(SchedulingContentModel model, DbConnection conn)
        {
            if (string.IsNullOrEmpty(model.Id)) model.Id = NewID();
            Insert(conn, "schedulingcontent", model, "Id", "Name", "ProgramId", "SchedulingId", "BeginTime", "EndTime", "Date");
            return model.Id;
        }

        public void Delete(List<string> contentIds, DbConnection conn)
        {
            var parms = new List<DbParameter>();
            Execute(conn, "delete from `schedulingcontent` where `Id` in (" + InList(contentIds, parms) + ")", parms.ToArray());
        }

        public void DeleteBySchedulingId(string id, DbConnection conn)
        {
            Execute(conn, "delete from `schedulingcontent` where `SchedulingId` = @id", P("@id", id));
        }

        public List<SchedulingContentModel> FindBySchedulingId(string schedulingId, int start, int limit, out int total, DbConnection conn)
        {
            // The count and the page use the same condition, so total counts every entry of the
            // schedule, not just this page: 45 entries with start 0 and limit 20 give 20 rows and
            // a total of 45. Rows come by Date, then by BeginTime.
            total = Count(conn, "select count(1) from `schedulingcontent` where `SchedulingId` = @id", P("@id", schedulingId));
            return Query<SchedulingContentModel>(conn, "select * from `schedulingcontent` where `SchedulingId` = @id order by `Date`, `BeginTime` limit @start, @limit",
                P("@id", schedulingId), P("@start", start), P("@limit", limit));
        }

        public void Modify(SchedulingContentModel model, DbConnection conn)
        {
            Update(conn, "schedulingcontent", model, "Id", Columns);
        }
    }
}
