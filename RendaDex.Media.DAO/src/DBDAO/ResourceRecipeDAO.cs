/*
 * Creates, finds, changes and deletes resource recipes, looked up by id, name, user, time slot or
 * user and slot together. Some lookups return only ids or the state as strings. ModifyTime can be
 * read or moved on its own, apart from Modify.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.DBDAO
{
    /// <summary>
    /// Resource recipes (table resourcerecipe): playlists of media, at most one per user
    /// (CreateUserId) and time slot (TimePartId); the name stays as created.
    /// </summary>
    public class ResourceRecipeDAO : BaseDAO, IResourceRecipeDAO
    {
        public string Add(ResourceRecipeModel model, DbConnection conn)
        {
            // An id set by the caller is kept, and a new one is made only when none is set. Either
            // way the id is returned.
            if (string.IsNullOrEmpty(model.Id)) model.Id = NewID();
            Insert(conn, "resourcerecipe", model, "Id", "Name", "State", "Type", "CreateTime", "CreateUserId", "TimePartId", "ModifyTime", "ModifyUserId", "Remark");
            return model.Id;
        }

        public void Delete(string rid, DbConnection conn)
        {
            Execute(conn, "delete from `resourcerecipe` where `Id` = @id", P("@id", rid));
        }

        public List<ResourceRecipeModel> FindAll(DbConnection conn)
        {
            // Returns the whole table, oldest created first.
            return Query<ResourceRecipeModel>(conn, "select * from `resourcerecipe` order by `CreateTime`");
        }

        public ResourceRecipeModel FindById(string id, DbConnection conn)
        {
            return QueryOne<ResourceRecipeModel>(conn, "select * from `resourcerecipe` where `Id` = @id", P("@id", id));
        }

        public List<ResourceRecipeModel> FindByName(string name, DbConnection conn)
        {
            return Query<ResourceRecipeModel>(conn, "select * from `resourcerecipe` where `Name` = @name", P("@name", name));
        }

        public List<ResourceRecipeModel> FindByTimePartId(string pid, DbConnection conn)
        {
            return Query<ResourceRecipeModel>(conn, "select * from `resourcerecipe` where `TimePartId` = @pid order by `CreateTime`", P("@pid", pid));
        }

        public List<ResourceRecipeModel> FindByUid(string uid, DbConnection conn)
        {
            return Query<ResourceRecipeModel>(conn, "select * from `resourcerecipe` where `CreateUserId` = @uid order by `CreateTime`", P("@uid", uid));
        }

        public ResourceRecipeModel FindByUserAndTimePart(string uid, string pid, DbConnection conn)
        {
            // QueryOne fits here because a user has at most one recipe per time slot.
            return QueryOne<ResourceRecipeModel>(conn, "select * from `resourcerecipe` where `CreateUserId` = @uid and `TimePartId` = @pid", P("@uid", uid), P("@pid", pid));
        }

        /// <summary>
        /// The id of the user's recipe for the time slot; the empty string when there is none.
        /// </summary>
        public string FindIdByUidAndPartId(string createUserId, string timePartId, DbConnection conn)
        {
            // With no row FirstOrDefault gives null, and ?? replaces it.
            return Strings(conn, "select `Id` from `resourcerecipe` where `CreateUserId` = @uid and `TimePartId` = @pid", P("@uid", createUserId), P("@pid", timePartId)).FirstOrDefault() ?? string.Empty;
        }

        public List<string> FindIdsByTimepartId(string pid, DbConnection conn)
        {
            return Strings(conn, "select `Id` from `resourcerecipe` where `TimePartId` = @pid", P("@pid", pid));
        }

        public List<string> FindIdsByUid(string userId, DbConnection conn)
        {
            return Strings(conn, "select `Id` from `resourcerecipe` where `CreateUserId` = @uid", P("@uid", userId));
        }

        public DateTime FindModifyTime(string rid, DbConnection conn)
        {
            object value = Scalar(conn, "select `ModifyTime` from `resourcerecipe` where `Id` = @id", P("@id", rid));
            // No row, or a null ModifyTime, gives DateTime.MinValue, which compares earlier than
            // any stored time.
            return value is DateTime ? (DateTime)value : DateTime.MinValue;
        }

        public string FindState(string rid, DbConnection conn)
        {
            // The state comes back as text, or as null when no recipe has that id.
            return Strings(conn, "select `State` from `resourcerecipe` where `Id` = @id", P("@id", rid)).FirstOrDefault();
        }

        public void Modify(ResourceRecipeModel model, DbConnection conn)
        {
            // ModifyTime is set on the model itself, so the caller sees the time that was written.
            model.ModifyTime = DateTime.Now;
            // Only these columns are written; Name, CreateTime, CreateUserId and TimePartId keep
            // their stored values.
            Update(conn, "resourcerecipe", model, "Id", "State", "Type", "Remark", "ModifyTime", "ModifyUserId");
        }

        public void UpdateModifyTime(string recipeId, DateTime time, DbConnection conn)
        {
            // Writes the time it is given, unlike Modify, which always uses now.
            Execute(conn, "update `resourcerecipe` set `ModifyTime` = @time where `Id` = @id", P("@time", time), P("@id", recipeId));
        }
    }
}
