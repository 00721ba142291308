/*
 * Declares the data access for programs stored as ProgramModel: adding them, finding them by id,
 * name, category, state or user, paging, counting, and changing single fields such as name,
 * remark, category or lock. Every method runs on a DbConnection passed by the caller.
 */
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.IDAO
{
    public interface IProgramDAO
    {
        string Add(ProgramModel model, DbConnection conn);
        /// <summary>
        /// AddForSubServer has the same signature as Add, so both take a ProgramModel and return a
        /// string.
        /// </summary>
        string AddForSubServer(ProgramModel model, DbConnection conn);
        int Count(DbConnection conn);
        void Delete(string id, DbConnection conn);
        List<ProgramModel> FindByCategoryId(string id, DbConnection conn);
        ProgramModel FindById(string programId, DbConnection connection);
        IList<ProgramModel> FindByName(string name, DbConnection conn);
        IList<ProgramModel> FindByState(string state, DbConnection conn);
        IList<ProgramModel> FindByStateUserId(string state, string userId, DbConnection conn);
        /// <summary>
        /// This overload of FindByStateUserId takes a list of user ids in place of a single id.
        /// </summary>
        IList<ProgramModel> FindByStateUserId(string state, List<string> userIds, DbConnection conn);
        string GetProgramLockById(string id, DbConnection conn);
        /// <summary>
        /// IsExist takes the connection first, while the other methods here take it last.
        /// </summary>
        bool IsExist(DbConnection conn, string id);
        void Modify(ProgramModel program, DbConnection conn);
        void ModifyCategory(string categoryId, string oldCategoryId, DbConnection conn);
        bool ModifyProgramLock(string id, string lockPassword, DbConnection conn);
        void ModifyProgramName(string id, string name, DbConnection conn);
        bool ModifyProgramRemark(string id, string remark, DbConnection conn);
        IList<ProgramModel> PageFind(int start, int limit, string sort, string dir, DbConnection conn);
        void UpdateCategoryId(string id, string categoryId, DbConnection conn);
    }
}
