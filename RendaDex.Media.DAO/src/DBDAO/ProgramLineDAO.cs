/*
 * Stores program lines, a program's dates, week days and devices. Add always gives a new ID, and
 * ModifyProgramData rewrites every column by ID. ModifyProgramName keeps the ProgramName copy in
 * step when its program is renamed.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.DBDAO
{
    /// <summary>
    /// Program lines (table programline: a program's date range, week days and devices; their
    /// time lines are the time line DAO's).
    /// </summary>
    public class ProgramLineDAO : BaseDAO, IProgramLineDAO
    {
        /// <summary>
        /// Everything but the key ID; ProgramName is a copy of the program's name that
        /// ModifyProgramName keeps current.
        /// </summary>
        private static readonly string[] Columns = { "ProgramId", "ProgramName", "BeginTime", "EndTime", "Weeks", "DeviceIds", "PlayerIds" };

        public string Add(ProgramLineModel model, DbConnection conn)
        {
            // Always overwrites model.ID, even one the caller set, and returns the new value.
            model.ID = NewID();
            Insert(conn, "programline", model, new[] { "ID" }.Concat(Columns).ToArray());
            return model.ID;
        }

        public void Delete(ProgramLineModel model, DbConnection conn)
        {
            Execute(conn, "delete from `programline` where `ID` = @id", P("@id", model.ID));
        }

        public List<ProgramLineModel> FindAll(DbConnection conn)
        {
            return Query<ProgramLineModel>(conn, "select * from `programline` order by `ProgramName`");
        }

        public ProgramLineModel FindById(string id, DbConnection conn)
        {
            return QueryOne<ProgramLineModel>(conn, "select * from `programline` where `ID` = @id", P("@id", id));
        }

        public ProgramLineModel FindByProgramId(string programId, DbConnection conn)
        {
            // Looks up one line by program, with no order by in the query.
            return QueryOne<ProgramLineModel>(conn, "select * from `programline` where `ProgramId` = @programId", P("@programId", programId));
        }

        public void ModifyProgramData(ProgramLineModel model, DbConnection conn)
        {
            Update(conn, "programline", model, "ID", Columns);
        }

        /// <summary>
        /// The lines of program id take its new name.
        /// </summary>
        public void ModifyProgramName(string programId, string name, DbConnection conn)
        {
            Execute(conn, "update `programline` set `ProgramName` = @name where `ProgramId` = @programId", P("@name", name), P("@programId", programId));
        }
    }
}
