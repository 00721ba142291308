/*
 * Stores one duty roster per terminal and week, and pages the rosters for listing. Build inserts
 * the row as given and generates no id, so the caller must set ID first. Modify leaves CreateTime
 * alone, which keeps a roster's place in GetPage's newest-first order after edits.
 */
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.DBDAO
{
    /// <summary>
    /// Duty rosters (table shiftmanager), one per terminal name and week.
    /// </summary>
    public class ShiftManagerDAO : BaseDAO, IShiftManagerDAO
    {
        public void Build(ShiftManagerModel model, DbConnection conn)
        {
            Insert(conn, "shiftmanager", model, "ID", "TerminalName", "Week", "Content", "Photo", "CreateTime");
        }

        public void Modify(ShiftManagerModel model, DbConnection conn)
        {
            Update(conn, "shiftmanager", model, "ID", "TerminalName", "Week", "Content", "Photo");
        }

        public void DeleteById(IList<string> ids, DbConnection conn)
        {
            var parms = new List<DbParameter>();
            Execute(conn, "delete from `shiftmanager` where `ID` in (" + InList(ids, parms) + ")", parms.ToArray());
        }

        public ShiftManagerModel GetByWeekAndTerminalName(DbConnection conn, string terminalName, string week)
        {
            // Both the terminal name and the week must match exactly.
            return QueryOne<ShiftManagerModel>(conn, "select * from `shiftmanager` where `TerminalName` = @terminalName and `Week` = @week",
                P("@terminalName", terminalName), P("@week", week));
        }

        public ShiftManagerModel GetShiftById(DbConnection conn, string id)
        {
            return QueryOne<ShiftManagerModel>(conn, "select * from `shiftmanager` where `ID` = @id", P("@id", id));
        }

        public int GetCount(DbConnection conn)
        {
            return Count(conn, "select count(1) from `shiftmanager`");
        }

        public IList<ShiftManagerModel> GetPage(int start, int limit, DbConnection conn)
        {
            // GetCount counts the same unfiltered table, so it gives the total for these pages;
            // start is the number of rows skipped.
            return Query<ShiftManagerModel>(conn, "select * from `shiftmanager` order by `CreateTime` desc limit @start, @limit", P("@start", start), P("@limit", limit));
        }
    }
}
