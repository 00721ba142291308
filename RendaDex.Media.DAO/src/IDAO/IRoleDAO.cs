/*
 * Declares the data access for roles: adding, changing and deleting them, reading them by id, name
 * or page, and linking them to permissions and users.
 */
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.IDAO
{
    public interface IRoleDAO
    {
        string Add(RoleModel roleModel, DbConnection conn);
        bool AssignPermissions(string roleId, string permissionId, DbConnection conn);
        void Delete(string id, DbConnection conn);
        /// <summary>
        /// DeletePermissionsByRoleId and DeleteUserRefByRoleId clear a role's links separately from
        /// Delete, which takes the same id.
        /// </summary>
        void DeletePermissionsByRoleId(string id, DbConnection conn);
        void DeleteUserRefByRoleId(string id, DbConnection conn);
        List<string> FindPermissionsByRoleId(string roleId, DbConnection conn);
        List<string> FindUserIdsByGroupIds(List<string> groupIds, DbConnection conn);
        List<RoleModel> GetAllRoleModel(DbConnection conn);
        /// <summary>
        /// GetCount has overloads with and without a filter. The filtered overload takes the same
        /// filter string as GetPage.
        /// </summary>
        int GetCount(DbConnection conn, string filter);
        int GetCount(DbConnection conn);
        List<RoleModel> GetPage(int start, int limit, string sort, string direction, string filter, DbConnection conn);
        RoleModel GetRoleById(string id, DbConnection conn);
        List<RoleModel> GetRoleByName(string roleName, DbConnection connection);
        void Modify(RoleModel roleModel, DbConnection conn);
    }
}
