/*
 * Declares the data access for user accounts: adding, changing and deleting them, finding them by
 * id, login id, name, groups or roles, paging and counting. Users are linked to groups, wards and
 * roles through allocate methods that take lists, and groups and roles each have a matching
 * delete.
 */
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.IDAO
{
    public interface IUserDAO
    {
        string Add(UserModel userModel, DbConnection connection);
        /// <summary>
        /// Takes a list of group ids to link to one user in a single call. AllocateWardToUser and
        /// AllocateRoleToUser follow the same shape.
        /// </summary>
        void AllocateGroupToUser(string userId, List<string> groupIds, DbConnection connection);
        void AllocateWardToUser(string userId, List<string> wardCodes, DbConnection connection);
        void AllocateRoleToUser(string id, List<string> roleIds, DbConnection connection);
        void DeleteById(string id, DbConnection connection);
        /// <summary>
        /// This overload of DeleteById takes a list of ids.
        /// </summary>
        void DeleteById(IList<string> ids, DbConnection connection);
        void DeleteGroupFromUser(string Id, DbConnection connection);
        void DeleteRoleFromUser(string Id, DbConnection connection);
        void DeleteWeChatById(IList<string> ids, DbConnection connection);
        bool ExistAccount(string account, DbConnection connection);
        IList<UserModel> FindAll(DbConnection connection);
        List<GroupModel> FindAllGroup(DbConnection connection);
        List<string> FindAllUserIds(DbConnection connection);
        IList<UserModel> FindByGroups(IList<GroupModel> groups, DbConnection connection);
        UserModel FindById(string userId, DbConnection conn);
        List<UserModel> FindByIds(List<string> userIds, DbConnection connection);
        UserModel FindByLoginId(string loginID, DbConnection connection);
        UserModel FindByName(string name, DbConnection connection);
        IList<UserModel> FindByRoles(IList<RoleModel> roles, DbConnection connection);
        List<GroupModel> FindGroup(string userId, DbConnection connection);
        List<string> FindPermissionId(string userId, DbConnection connection);
        List<RoleModel> FindRole(string userId, bool distinct, DbConnection connection);
        /// <summary>
        /// The filtered GetCount takes the same filter and DbParameter array as GetPage, so a page
        /// and its total can be built from one filter.
        /// </summary>
        int GetCount(DbConnection connection, string filter, DbParameter[] parameters);
        int GetCount(DbConnection connection);
        IList<UserModel> GetPage(int start, int limit, string sort, string direction, string filter, DbParameter[] parameters, DbConnection connection);
        void Modify(UserModel userModel, DbConnection connection);
        void ModifyPassword(string account, string password, DbConnection connection);
    }
}
