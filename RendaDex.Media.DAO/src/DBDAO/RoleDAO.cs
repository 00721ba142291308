/*
 * Keeps roles and their links to permissions and users, and lists the users of groups. Deleting a
 * role takes three separate calls: Delete for the row, and DeletePermissionsByRoleId and
 * DeleteUserRefByRoleId for its links, because none of them touches the other tables. GetCount and
 * GetPage wrap the same filter with Where, so a count and its pages agree.
 */
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.CommonLibrary.Page;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.DBDAO
{
    /// <summary>
    /// Roles (table role), their permissions (rolepermissionref) and users (userroleref).
    /// A filter is a where-clause that the web builds.
    /// </summary>
    public class RoleDAO : BaseDAO, IRoleDAO
    {
        public string Add(RoleModel roleModel, DbConnection conn)
        {
            if (string.IsNullOrEmpty(roleModel.Id)) roleModel.Id = NewID();
            Insert(conn, "role", roleModel, "Id", "Name");
            return roleModel.Id;
        }

        public bool AssignPermissions(string roleId, string permissionId, DbConnection conn)
        {
            // Each call adds a new link row with a fresh id. Nothing here checks for an existing
            // link, and the result is true only when exactly one row was inserted.
            return Execute(conn, "insert into `rolepermissionref` (`Id`,`RoleId`,`PermissionId`) values (@id,@roleId,@permissionId)",
                P("@id", NewID()), P("@roleId", roleId), P("@permissionId", permissionId)) == 1;
        }

        public void Delete(string id, DbConnection conn)
        {
            Execute(conn, "delete from `role` where `Id` = @id", P("@id", id));
        }

        public void DeletePermissionsByRoleId(string id, DbConnection conn)
        {
            Execute(conn, "delete from `rolepermissionref` where `RoleId` = @id", P("@id", id));
        }

        public void DeleteUserRefByRoleId(string id, DbConnection conn)
        {
            Execute(conn, "delete from `userroleref` where `RoleId` = @id", P("@id", id));
        }

        public List<string> FindPermissionsByRoleId(string roleId, DbConnection conn)
        {
            return Strings(conn, "select `PermissionId` from `rolepermissionref` where `RoleId` = @roleId", P("@roleId", roleId));
        }

        public List<string> FindUserIdsByGroupIds(List<string> groupIds, DbConnection conn)
        {
            var parms = new List<DbParameter>();
            // distinct makes a user who is in several of the groups come back once.
            return Strings(conn, "select distinct `UserId` from `groupuserref` where `GroupId` in (" + InList(groupIds, parms) + ")", parms.ToArray());
        }

        public List<RoleModel> GetAllRoleModel(DbConnection conn)
        {
            return Query<RoleModel>(conn, "select * from `role` order by `Name`");
        }

        public int GetCount(DbConnection conn, string filter)
        {
            return Count(conn, "select count(1) from `role`" + Where(filter));
        }

        public int GetCount(DbConnection conn)
        {
            // A null filter is handed to Where for the unfiltered count.
            return GetCount(conn, null);
        }

        public List<RoleModel> GetPage(int start, int limit, string sort, string direction, string filter, DbConnection conn)
        {
            // limit @start, @limit skips start rows and returns at most limit rows: start 20 with
            // limit 10 gives rows 21 to 30 of the sorted result. PageHelper.OrderBy is given Name
            // as the column to use by default.
            return Query<RoleModel>(conn, "select * from `role`" + Where(filter) + PageHelper.OrderBy(sort, direction, "Name") + " limit @start, @limit",
                P("@start", start), P("@limit", limit));
        }

        public RoleModel GetRoleById(string id, DbConnection conn)
        {
            return QueryOne<RoleModel>(conn, "select * from `role` where `Id` = @id", P("@id", id));
        }

        public List<RoleModel> GetRoleByName(string roleName, DbConnection connection)
        {
            // Returns a list because nothing here keeps role names unique; an empty list means no
            // role has the name.
            return Query<RoleModel>(connection, "select * from `role` where `Name` = @name", P("@name", roleName));
        }

        public void Modify(RoleModel roleModel, DbConnection conn)
        {
            Update(conn, "role", roleModel, "Id", "Name");
        }
    }
}
