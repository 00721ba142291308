/*
 * Reads and writes the group table and expands a user's groups to the whole subtree below them.
 * Most methods are single parameterised statements. FindAllGroupByUserIds instead loads every
 * group once and walks the ParentId links in memory, so its cost grows with the table's size
 * rather than with the tree's depth.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.DBDAO
{
    /// <summary>
    /// Groups (table group, a tree by ParentId); users belong to groups through groupuserref,
    /// players through groupplayerref.
    /// </summary>
    public class GroupDAO : BaseDAO, IGroupDAO
    {
        /// <summary>
        /// The columns Add writes; Modify names the same ones in its own call.
        /// </summary>
        private static readonly string[] Columns = { "Id", "Name", "Code", "Desc", "ParentId", "Remark" };

        public string Add(GroupModel groupModel, DbConnection connection)
        {
            // A caller-supplied Id is kept, so an id can be chosen up front; the value returned is
            // the Id written either way.
            if (string.IsNullOrEmpty(groupModel.Id)) groupModel.Id = NewID();
            Insert(connection, "group", groupModel, Columns);
            return groupModel.Id;
        }

        public void Delete(string id, DbConnection connection)
        {
            // The group's user links are deleted before the group row itself.
            Execute(connection, "delete from `groupuserref` where `GroupId` = @id", P("@id", id));
            Execute(connection, "delete from `group` where `Id` = @id", P("@id", id));
        }

        public List<GroupModel> FindAll(DbConnection connection)
        {
            return Query<GroupModel>(connection, "select * from `group` order by `Name`");
        }

        /// <summary>
        /// groups, plus the groups of the users and every group below them.
        /// </summary>
        public IList<GroupModel> FindAllGroupByUserIds(IList<GroupModel> groups, List<string> userIds, DbConnection connection)
        {
            var parms = new List<DbParameter>();
            // The groups the users belong to directly, which are the starting points of the walk.
            var own = Query<GroupModel>(connection, "select g.* from `group` g join `groupuserref` r on r.`GroupId` = g.`Id` where r.`UserId` in (" + InList(userIds, parms) + ")", parms.ToArray());
            // Every group is loaded once so that children can be found in memory without a query
            // per level.
            var all = FindAll(connection);
            // The input is copied, so the caller's list is not changed; a null groups starts from
            // empty.
            var result = new List<GroupModel>(groups ?? new List<GroupModel>());
            var pending = new Queue<GroupModel>(own);
            while (pending.Count > 0)
            {
                GroupModel group = pending.Dequeue();
                // An Id already in the result ends the walk there, whether it came from groups or
                // was reached earlier, so a group passed in groups is not expanded and a ParentId
                // cycle cannot loop. Example: a user in A, with A's child B and B's child C, gives
                // the queue A, B, C, and all three are appended.
                if (result.Any(g => g.Id == group.Id)) continue;
                result.Add(group);
                foreach (GroupModel child in all.Where(g => g.ParentId == group.Id)) pending.Enqueue(child);
            }
            return result;
        }

        public IList<GroupModel> FindByCode(string code, DbConnection connection)
        {
            return Query<GroupModel>(connection, "select * from `group` where `Code` = @code", P("@code", code));
        }

        public GroupModel FindByID(string id, DbConnection connection)
        {
            return QueryOne<GroupModel>(connection, "select * from `group` where `Id` = @id", P("@id", id));
        }

        public IList<GroupModel> FindByName(string name, DbConnection connection)
        {
            return Query<GroupModel>(connection, "select * from `group` where `Name` = @name", P("@name", name));
        }

        public GroupModel FindGroupByDeviceId(string deviceId, DbConnection connection)
        {
            // Finds the player by DeviceId, then its group through groupplayerref.
            return QueryOne<GroupModel>(connection, "select g.* from `group` g join `groupplayerref` r on r.`GroupId` = g.`Id` join `player` p on p.`Id` = r.`PlayerId` where p.`DeviceId` = @deviceId", P("@deviceId", deviceId));
        }

        public IList<GroupModel> FindGroupByUserId(string userId, DbConnection connection)
        {
            return Query<GroupModel>(connection, "select g.* from `group` g join `groupuserref` r on r.`GroupId` = g.`Id` where r.`UserId` = @userId", P("@userId", userId));
        }

        public List<GroupModel> GetChildrenByParentId(string parentId, DbConnection connection)
        {
            return Query<GroupModel>(connection, "select * from `group` where `ParentId` = @parentId order by `Name`", P("@parentId", parentId));
        }

        public int GetChildrenCount(string parentId, DbConnection connection)
        {
            return Count(connection, "select count(1) from `group` where `ParentId` = @parentId", P("@parentId", parentId));
        }

        public int GetCount(DbConnection connection)
        {
            return Count(connection, "select count(1) from `group`");
        }

        public void Modify(GroupModel groupModel, DbConnection connection)
        {
            Update(connection, "group", groupModel, "Id", "Name", "Code", "Desc", "ParentId", "Remark");
        }
    }
}
