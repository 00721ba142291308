/*
 * Declares storage for TV module groups, which are linked both to modules and to televisions.
 * Paged listings report totals through an out count, and the Add and Modify methods take the
 * acting user's id.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.DB.WM;

namespace RendaDex.Media.IDAO
{
    public interface IModuleServiceDAO
    {
        /// <summary>
        /// i and p1 are passed through under those names to link a module to the group.
        /// </summary>
        void AddGroupModuleRel(int i, string p1, string groupId, string userId, DbConnection connection);
        bool AddModuleGroup(WmTvModuleGroupModel model, string userId, DbConnection connection);
        /// <summary>
        /// Links one television, p0, to a group and returns a bool.
        /// </summary>
        bool AddModuleGroupTelevisionRel(string p0, string groupId, string userId, DbConnection connection);
        void DeleteGroupModuleRel(List<string> groupIds, DbConnection connection);
        void DeleteModuleGroup(List<string> groupIds, DbConnection connection);
        bool DeleteModuleGroupTelevisionRel(string groupId, DbConnection connection);
        /// <summary>
        /// Removes television links by television id, whereas DeleteModuleGroupTelevisionRel
        /// removes them by group.
        /// </summary>
        bool DeleteModuleGroupTelevisionRelByTelevisionId(List<string> televisionIds, DbConnection connection);
        bool DeleteTelevisionModuleGroupRel(List<string> dataIds, DbConnection connection);
        List<WmTvModuleGroupModel> GetAllModuleGroup(int start, int limit, out int count, string groupName, DbConnection connection, UserModel user);
        List<WmTvModuleModel> GetAllModuleInfo(int start, int limit, out int count, string moduleName, DbConnection connection);
        List<ModuleInfoModel> GetModuleAlreadySelectedChannel(string groupId, DbConnection connection);
        /// <summary>
        /// Returns the televisions, as player models, already linked to the group.
        /// </summary>
        List<PlayerModel> GetModuleAlreadySelectedTelevision(string groupId, DbConnection connection);
        List<ModuleInfoModel> GetModuleCanSelectedChannel(string groupId, DbConnection connection);
        /// <summary>
        /// Takes no group id, so the televisions open for selection are found without reference to
        /// a group.
        /// </summary>
        List<PlayerModel> GetModuleCanSelectedTelevision(DbConnection connection);
        bool ModifyModuleGroup(WmTvModuleGroupModel model, string userId, DbConnection connection);
        bool ModifyModuleInfo(WmTvModuleModel model, string userId, DbConnection connection);
        List<WmWardModel> SelectWardByModule(DbConnection connection, UserModel user);
    }
}
