/*
 * Stores the time slots of a time line and finds them by line or by the user linked to them,
 * ordered by start time. Modify rewrites every column in Columns, LineId included, and reports
 * whether any row was affected. DeleteById leaves the slot's timeslotuser links in place.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.DBDAO
{
    /// <summary>
    /// Time parts (slots) of a time line (table timepart); users are linked to them in timeslotuser.
    /// </summary>
    public class TimePartDAO : BaseDAO, ITimePartDAO
    {
        private static readonly string[] Columns = { "LineId", "Name", "IsTiming", "Begintime", "Length", "Mode", "Remark" };

        public string Add(TimePartModel timepart, DbConnection conn)
        {
            // A new ID is always generated, replacing any the caller set.
            timepart.ID = NewID();
            Insert(conn, "timepart", timepart, new[] { "ID" }.Concat(Columns).ToArray());
            return timepart.ID;
        }

        public void DeleteById(string id, DbConnection conn)
        {
            Execute(conn, "delete from `timepart` where `ID` = @id", P("@id", id));
        }

        public void DeleteByTimeLine(string id, DbConnection conn)
        {
            Execute(conn, "delete from `timepart` where `LineId` = @id", P("@id", id));
        }

        public TimePartModel FindByID(string timepartId, DbConnection conn)
        {
            return QueryOne<TimePartModel>(conn, "select * from `timepart` where `ID` = @id", P("@id", timepartId));
        }

        public List<TimePartModel> FindByTimeLine(string id, DbConnection conn)
        {
            return Query<TimePartModel>(conn, "select * from `timepart` where `LineId` = @id order by `Begintime`", P("@id", id));
        }

        public List<TimePartModel> FindByUser(string userId, DbConnection conn)
        {
            // The join has no distinct, so a slot linked to the same user twice comes back twice.
            return Query<TimePartModel>(conn, "select t.* from `timepart` t join `timeslotuser` u on u.`TimeSlotId` = t.`ID` where u.`UserId` = @userId order by t.`Begintime`", P("@userId", userId));
        }

        public bool Modify(TimePartModel timepart, DbConnection conn)
        {
            return Update(conn, "timepart", timepart, "ID", Columns) > 0;
        }
    }
}
