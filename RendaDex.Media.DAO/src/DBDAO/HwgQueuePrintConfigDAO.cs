/*
 * Reads and writes queue ticket print templates. Each call runs one statement on the caller's
 * connection, and Enable is the call that marks the one template in use through N1.
 */
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.DBDAO
{
    /// <summary>
    /// Ticket print templates of the hospital guidance queues (table hwg_queueprintconfig).
    /// </summary>
    public class HwgQueuePrintConfigDAO : BaseDAO, IHwgQueuePrintConfigDAO
    {
        /// <summary>
        /// This lists C1, Content and T1 only, while Insert also writes ID and N1. Update therefore
        /// gets ID as its key and leaves the in-use flag N1 out.
        /// </summary>
        private static readonly string[] Columns = { "C1", "Content", "T1" };

        /// <summary>All templates without their layout.</summary>
        public List<Queueprintconfig> FindAllSimple(DbConnection conn)
        {
            return Query<Queueprintconfig>(conn, "select `ID`, `C1`, `N1`, `T1` from `hwg_queueprintconfig` order by `T1`");
        }

        public Queueprintconfig GetByID(DbConnection conn, string id)
        {
            return QueryOne<Queueprintconfig>(conn, "select * from `hwg_queueprintconfig` where `ID` = @id", P("@id", id));
        }

        public void Insert(DbConnection conn, Queueprintconfig model)
        {
            Insert(conn, "hwg_queueprintconfig", model, "ID", "C1", "Content", "N1", "T1");
        }

        public void Update(DbConnection conn, Queueprintconfig model)
        {
            Update(conn, "hwg_queueprintconfig", model, "ID", Columns);
        }

        public void Delete(DbConnection conn, string id)
        {
            Execute(conn, "delete from `hwg_queueprintconfig` where `ID` = @id", P("@id", id));
        }

        /// <summary>The template becomes the one in use, the others not.</summary>
        public void Enable(DbConnection conn, string id)
        {
            // With no where clause every row is set. N1 takes the result of `ID` = @id, which is 1
            // for the matching row and 0 for the rest. For example, rows A, B and C with id B give
            // 0, 1, 0, and an unknown id leaves them all at 0.
            Execute(conn, "update `hwg_queueprintconfig` set `N1` = (`ID` = @id)", P("@id", id));
        }
    }
}
