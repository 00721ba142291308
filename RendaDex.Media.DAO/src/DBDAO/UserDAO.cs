/*
 * Keeps user rows and the link rows that put a user in groups, roles and wards, and answers the
 * lookups built on them: by id, account, name, group, role and permission. The link writers either
 * append (groups, roles) or replace the whole set (wards), so replacing a user's groups or roles
 * takes the matching Delete...FromUser call first. Lists of ids become in-lists through InList,
 * which is handed a parameter list that then goes with the same statement. Paging passes an offset
 * and a row count to MySQL's limit.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using RendaDex.Media.CommonLibrary.Page;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.DBDAO
{
    /// <summary>
    /// Users (table user; Account is the login id), their groups (groupuserref) and roles
    /// (userroleref). Modify leaves the password and the expiry alone; an empty expiredTime reads
    /// as no expiry.
    /// </summary>
    public class UserDAO : BaseDAO, IUserDAO
    {
        /// <summary>
        /// The columns Modify writes, and those Add writes after Id and Password; a column left out
        /// here is never written by Modify.
        /// </summary>
        private static readonly string[] Columns = { "Account", "Code", "Name", "State", "CreateTime", "ModifyTime", "CreateUserId", "ModifyUserId",
            "Bak0", "Bak1", "Bak2", "Bak3", "Bak4", "Bak5", "Bak6", "Bak7", "Bak8", "Bak9", "Remark", "GroupId" };

        public string Add(UserModel userModel, DbConnection connection)
        {
            // An Id the caller set is kept; only a missing one is generated, and either way it is
            // returned.
            if (string.IsNullOrEmpty(userModel.Id)) userModel.Id = NewID();
            Insert(connection, "user", userModel, new[] { "Id", "Password" }.Concat(Columns).ToArray());
            return userModel.Id;
        }

        public void AllocateGroupToUser(string userId, List<string> groupIds, DbConnection connection)
        {
            // Appends one link row per group, each with a new id, and leaves the existing links in
            // place.
            foreach (string groupId in groupIds)
            {
                Execute(connection, "insert into `groupuserref` (`Id`,`UserId`,`GroupId`) values (@id,@userId,@groupId)",
                    P("@id", NewID()), P("@userId", userId), P("@groupId", groupId));
            }
        }

        /// <summary>
        /// The user's wards (wmwarduserref) become the wards named.
        /// </summary>
        public void AllocateWardToUser(string userId, List<string> wardCodes, DbConnection connection)
        {
            // Clearing first makes the list the whole new set; an empty list leaves the user with
            // no wards.
            Execute(connection, "delete from `wmwarduserref` where `UserId` = @userId", P("@userId", userId));
            foreach (string wardCode in wardCodes)
            {
                Execute(connection, "insert into `wmwarduserref` (`Id`,`UserId`,`WardCode`) values (@id,@userId,@wardCode)",
                    P("@id", NewID()), P("@userId", userId), P("@wardCode", wardCode));
            }
        }

        public void AllocateRoleToUser(string id, List<string> roleIds, DbConnection connection)
        {
            foreach (string roleId in roleIds)
            {
                Execute(connection, "insert into `userroleref` (`Id`,`UserId`,`RoleId`) values (@id,@userId,@roleId)",
                    P("@id", NewID()), P("@userId", id), P("@roleId", roleId));
            }
        }

        public void DeleteById(string id, DbConnection connection)
        {
            Execute(connection, "delete from `user` where `Id` = @id", P("@id", id));
        }

        public void DeleteById(IList<string> ids, DbConnection connection)
        {
            var parms = new List<DbParameter>();
            // InList is given parms to fill, and the same parms go with the statement, so the
            // in-list and its values travel together.
            Execute(connection, "delete from `user` where `Id` in (" + InList(ids, parms) + ")", parms.ToArray());
        }

        public void DeleteGroupFromUser(string Id, DbConnection connection)
        {
            Execute(connection, "delete from `groupuserref` where `UserId` = @id", P("@id", Id));
        }

        public void DeleteRoleFromUser(string Id, DbConnection connection)
        {
            Execute(connection, "delete from `userroleref` where `UserId` = @id", P("@id", Id));
        }

        public void DeleteWeChatById(IList<string> ids, DbConnection connection)
        {
            var parms = new List<DbParameter>();
            Execute(connection, "delete from `userwechat` where `UserId` in (" + InList(ids, parms) + ")", parms.ToArray());
        }

        public bool ExistAccount(string account, DbConnection connection)
        {
            // Counts every user with that account; true at one or more.
            return Count(connection, "select count(1) from `user` where `Account` = @account", P("@account", account)) > 0;
        }

        public IList<UserModel> FindAll(DbConnection connection)
        {
            return Query<UserModel>(connection, "select * from `user` order by `Account`");
        }

        public List<GroupModel> FindAllGroup(DbConnection connection)
        {
            return Query<GroupModel>(connection, "select * from `group` order by `Name`");
        }

        public List<string> FindAllUserIds(DbConnection connection)
        {
            return Strings(connection, "select `Id` from `user`");
        }

        public IList<UserModel> FindByGroups(IList<GroupModel> groups, DbConnection connection)
        {
            var parms = new List<DbParameter>();
            // A user in several of the groups comes back once, since the groups are tested in a
            // subquery rather than joined.
            return Query<UserModel>(connection, "select * from `user` where `Id` in (select `UserId` from `groupuserref` where `GroupId` in (" + InList(groups.Select(g => g.Id), parms) + "))", parms.ToArray());
        }

        public UserModel FindById(string userId, DbConnection conn)
        {
            return QueryOne<UserModel>(conn, "select * from `user` where `Id` = @id", P("@id", userId));
        }

        public List<UserModel> FindByIds(List<string> userIds, DbConnection connection)
        {
            var parms = new List<DbParameter>();
            return Query<UserModel>(connection, "select * from `user` where `Id` in (" + InList(userIds, parms) + ")", parms.ToArray());
        }

        public UserModel FindByLoginId(string loginID, DbConnection connection)
        {
            return QueryOne<UserModel>(connection, "select * from `user` where `Account` = @account", P("@account", loginID));
        }

        public UserModel FindByName(string name, DbConnection connection)
        {
            return QueryOne<UserModel>(connection, "select * from `user` where `Name` = @name", P("@name", name));
        }

        public IList<UserModel> FindByRoles(IList<RoleModel> roles, DbConnection connection)
        {
            var parms = new List<DbParameter>();
            return Query<UserModel>(connection, "select * from `user` where `Id` in (select `UserId` from `userroleref` where `RoleId` in (" + InList(roles.Select(r => r.Id), parms) + "))", parms.ToArray());
        }

        public List<GroupModel> FindGroup(string userId, DbConnection connection)
        {
            // Goes through groupuserref, so a group linked twice to the user appears twice.
            return Query<GroupModel>(connection, "select g.* from `group` g join `groupuserref` r on r.`GroupId` = g.`Id` where r.`UserId` = @userId", P("@userId", userId));
        }

        /// <summary>
        /// The permissions of all the user's roles, each once.
        /// </summary>
        public List<string> FindPermissionId(string userId, DbConnection connection)
        {
            // distinct folds a permission granted through more than one of the user's roles into
            // one entry.
            return Strings(connection, "select distinct p.`PermissionId` from `rolepermissionref` p join `userroleref` r on r.`RoleId` = p.`RoleId` where r.`UserId` = @userId", P("@userId", userId));
        }

        public List<RoleModel> FindRole(string userId, bool distinct, DbConnection connection)
        {
            // With distinct false, a role linked to the user by two userroleref rows comes back
            // twice.
            return Query<RoleModel>(connection, "select " + (distinct ? "distinct " : "") + "o.* from `role` o join `userroleref` r on r.`RoleId` = o.`Id` where r.`UserId` = @userId", P("@userId", userId));
        }

        public int GetCount(DbConnection connection, string filter, DbParameter[] parameters)
        {
            // Uses the same Where(filter) as GetPage, so the count describes the users a page is
            // taken from.
            return Count(connection, "select count(1) from `user`" + Where(filter), parameters);
        }

        public int GetCount(DbConnection connection)
        {
            return Count(connection, "select count(1) from `user`");
        }

        public IList<UserModel> GetPage(int start, int limit, string sort, string direction, string filter, DbParameter[] parameters, DbConnection connection)
        {
            // Caller parameters named @pageStart or @pageLimit are dropped so the paging values
            // are not bound twice; null parameters count as none. start is the row offset: start
            // 20 with limit 10 gives rows 21 to 30.
            var parms = (parameters ?? new DbParameter[0]).Where(p => p.ParameterName != "@pageStart" && p.ParameterName != "@pageLimit").ToList();
            parms.Add(P("@pageStart", start));
            parms.Add(P("@pageLimit", limit));
            // PageHelper.OrderBy gets sort and direction, with Account as the fallback column.
            return Query<UserModel>(connection, "select * from `user`" + Where(filter) + PageHelper.OrderBy(sort, direction, "Account") + " limit @pageStart, @pageLimit", parms.ToArray());
        }

        public void Modify(UserModel userModel, DbConnection connection)
        {
            Update(connection, "user", userModel, "Id", Columns);
        }

        public void ModifyPassword(string account, string password, DbConnection connection)
        {
            // Matches on Account, not Id; the password is stored exactly as passed in.
            Execute(connection, "update `user` set `Password` = @password where `Account` = @account", P("@password", password), P("@account", account));
        }
    }
}
