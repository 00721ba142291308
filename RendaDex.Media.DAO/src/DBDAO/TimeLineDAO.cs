/*
 * Adds, reads and deletes the time lines of a program line, each line tying one element to its
 * program line. DeleteByProgramLine removes only timeline rows; time parts that point to a line by
 * LineId are cleared through TimePartDAO.DeleteByTimeLine.
 */
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.DBDAO
{
    /// <summary>
    /// Time lines of a program line (table timeline), one per element.
    /// </summary>
    public class TimeLineDAO : BaseDAO, ITimeLineDAO
    {
        public string Add(TimeLineModel line, DbConnection conn)
        {
            // Any ID already on the model is replaced, unlike the Add methods that keep an id the
            // caller set.
            line.ID = NewID();
            Insert(conn, "timeline", line, "ID", "PlineId", "EleId", "EleName");
            return line.ID;
        }

        public void DeleteByProgramLine(string id, DbConnection conn)
        {
            Execute(conn, "delete from `timeline` where `PlineId` = @id", P("@id", id));
        }

        public TimeLineModel FindByID(string lineId, DbConnection conn)
        {
            return QueryOne<TimeLineModel>(conn, "select * from `timeline` where `ID` = @id", P("@id", lineId));
        }

        public List<TimeLineModel> FindByProgramLine(string programLine, DbConnection conn)
        {
            return Query<TimeLineModel>(conn, "select * from `timeline` where `PlineId` = @id", P("@id", programLine));
        }
    }
}
