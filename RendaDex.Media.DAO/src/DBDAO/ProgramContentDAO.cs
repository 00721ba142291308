/*
 * Keeps each program's XML in a row keyed by ProgramId: Add inserts it, Find reads it back and
 * Delete removes it.
 */
using System.Data.Common;
using RendaDex.Media.IDAO;

namespace RendaDex.Media.DBDAO
{
    /// <summary>
    /// The Xml of each program (table programcontent, one row a program).
    /// </summary>
    public class ProgramContentDAO : BaseDAO, IProgramContentDAO
    {
        public void Add(string programId, string xml, DbConnection conn)
        {
            // A plain insert, so it does not replace XML already stored for the program.
            Execute(conn, "insert into `programcontent` (`ProgramId`,`Xml`) values (@programId,@xml)", P("@programId", programId), P("@xml", xml));
        }

        public void Delete(string id, DbConnection conn)
        {
            Execute(conn, "delete from `programcontent` where `ProgramId` = @programId", P("@programId", id));
        }

        public string Find(string id, DbConnection conn)
        {
            // The as cast turns any non-string result, DBNull included, into null.
            return Scalar(conn, "select `Xml` from `programcontent` where `ProgramId` = @programId", P("@programId", id)) as string;
        }
    }
}
