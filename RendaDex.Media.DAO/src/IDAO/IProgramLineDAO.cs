/*
 * Declares the data access for program lines: adding a line, deleting it, finding all lines or one
 * by id or program id, and changing a line's data or its program name. Each method runs on the
 * caller's DbConnection.
 */
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.IDAO
{
    public interface IProgramLineDAO
    {
        string Add(ProgramLineModel model, DbConnection conn);
        void Delete(ProgramLineModel model, DbConnection conn);
        List<ProgramLineModel> FindAll(DbConnection conn);
        ProgramLineModel FindById(string id, DbConnection conn);
        ProgramLineModel FindByProgramId(string programId, DbConnection conn);
        void ModifyProgramData(ProgramLineModel model, DbConnection conn);
        void ModifyProgramName(string programId, string name, DbConnection conn);
    }
}
