using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.DBDAO
{
    /// <summary>
    /// Resource recipes (table resourcerecipe): a user's playlist for one time part.
    /// </summary>
    public class ResourceRecipeDAO : BaseDAO, IResourceRecipeDAO
    {
        private static readonly string[] Columns = { "Name", "Type", "TimePartId", "CreateUserId", "CreateTime", "ModifyUserId", "ModifyTime", "Remark", "State" };

        public string Add(ResourceRecipeModel model, DbConnection conn)
        {
            if (string.IsNullOrEmpty(model.Id)) model.Id = NewID();
            Insert(conn, "resourcerecipe", model, new[] { "Id" }.Concat(Columns).ToArray());
            return model.Id;
        }

        public void Delete(string rid, DbConnection conn)
        {
            Execute(conn, "delete from `resourcerecipe` where `Id` = @id", P("@id", rid));
        }

        public List<ResourceRecipeModel> FindAll(DbConnection conn)
        {
            return Query<ResourceRecipeModel>(conn, "select * from `resourcerecipe` order by `Name`");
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
            return Query<ResourceRecipeModel>(conn, "select * from `resourcerecipe` where `TimePartId` = @pid", P("@pid", pid));
        }

        public List<ResourceRecipeModel> FindByUid(string uid, DbConnection conn)
        {
            return Query<ResourceRecipeModel>(conn, "select * from `resourcerecipe` where `CreateUserId` = @uid", P("@uid", uid));
        }

        public ResourceRecipeModel FindByUserAndTimePart(string uid, string pid, DbConnection conn)
        {
            return QueryOne<ResourceRecipeModel>(conn, "select * from `resourcerecipe` where `CreateUserId` = @uid and `TimePartId` = @pid", P("@uid", uid), P("@pid", pid));
        }

        public string FindIdByUidAndPartId(string createUserId, string timePartId, DbConnection conn)
        {
            return Convert.ToString(Scalar(conn, "select `Id` from `resourcerecipe` where `CreateUserId` = @uid and `TimePartId` = @pid limit 1", P("@uid", createUserId), P("@pid", timePartId)));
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
            return Convert.ToDateTime(Scalar(conn, "select `ModifyTime` from `resourcerecipe` where `Id` = @id", P("@id", rid)));
        }

        public string FindState(string rid, DbConnection conn)
        {
            return Convert.ToString(Scalar(conn, "select `State` from `resourcerecipe` where `Id` = @id", P("@id", rid)));
        }

        public void Modify(ResourceRecipeModel model, DbConnection conn)
        {
            Update(conn, "resourcerecipe", model, "Id", "Name", "Type", "ModifyUserId", "ModifyTime", "Remark", "State");
        }

        public void UpdateModifyTime(string recipeId, DateTime now, DbConnection connection)
        {
            Execute(connection, "update `resourcerecipe` set `ModifyTime` = @now where `Id` = @id", P("@now", now), P("@id", recipeId));
        }
    }
}
