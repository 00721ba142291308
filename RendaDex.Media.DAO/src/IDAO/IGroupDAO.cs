/*
 * Declares group storage: adding, changing and deleting groups, lookups by id, code, name, device
 * or user, and walking the hierarchy through parent ids.
 */
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.IDAO
{
    public interface IGroupDAO
    {
        /// <summary>
        /// Returns the new group's id as a string.
        /// </summary>
        string Add(GroupModel groupModel, DbConnection connection);
        void Delete(string id, DbConnection connection);
        List<GroupModel> FindAll(DbConnection connection);
        /// <summary>
        /// Takes a group list that already exists and a set of user ids, and returns an IList of
        /// groups.
        /// </summary>
        IList<GroupModel> FindAllGroupByUserIds(IList<GroupModel> groups, List<string> userIds, DbConnection connection);
        /// <summary>
        /// Code and name lookups return lists, so more than one group can share a code or a name.
        /// </summary>
        IList<GroupModel> FindByCode(string code, DbConnection connection);
        GroupModel FindByID(string id, DbConnection connection);
        IList<GroupModel> FindByName(string name, DbConnection connection);
        GroupModel FindGroupByDeviceId(string deviceId, DbConnection connection);
        IList<GroupModel> FindGroupByUserId(string userId, DbConnection connection);
        List<GroupModel> GetChildrenByParentId(string parentId, DbConnection connection);
        int GetChildrenCount(string parentId, DbConnection connection);
        int GetCount(DbConnection connection);
        void Modify(GroupModel groupModel, DbConnection connection);
    }
}
