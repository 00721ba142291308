using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.DBDAO
{
    /// <summary>
    /// The media of a resource recipe (table resourcerecipeitem) and their check state.
    /// </summary>
    public class ResourceRecipeItemDAO : BaseDAO, IResourceRecipeItemDAO
    {
        private static readonly string[] Columns = { "RecipeId", "Name", "Path", "Type", "Length", "Priority", "Volume", "State", "CheckUserId", "CheckTime", "UserName", "ResourceDate", "Size" };

        public string Add(ResourceRecipeItemModel model, DbConnection connection)
        {
            if (string.IsNullOrEmpty(model.Id)) model.Id = NewID();
            Insert(connection, "resourcerecipeitem", model, new[] { "Id" }.Concat(Columns).ToArray());
            return model.Id;
        }

        private static void SetState(List<string> ids, string state, string userId, DateTime now, DbConnection connection)
        {
            var parms = new List<DbParameter> { P("@state", state), P("@userId", userId), P("@now", now) };
            Execute(connection, "update `resourcerecipeitem` set `State` = @state, `CheckUserId` = @userId, `CheckTime` = @now where `Id` in (" + InList(ids, parms) + ")", parms.ToArray());
        }

        public void CheckByIDSet(List<string> itemIds, string userId, DateTime now, DbConnection connection)
        {
            SetState(itemIds, ResourceRecipeItemState.Checked, userId, now, connection);
        }

        public void UnCheckByIDSet(List<string> itemIds, string userId, DateTime now, DbConnection connection)
        {
            SetState(itemIds, ResourceRecipeItemState.Rejected, userId, now, connection);
        }

        public void ResubmitIDSet(List<string> ids, string userId, DateTime now, DbConnection connection)
        {
            SetState(ids, ResourceRecipeItemState.Unchecked, userId, now, connection);
        }

        public void Delete(string id, DbConnection connection)
        {
            Execute(connection, "delete from `resourcerecipeitem` where `Id` = @id", P("@id", id));
        }

        public void DeleteByRecipeId(string rid, DbConnection conn)
        {
            Execute(conn, "delete from `resourcerecipeitem` where `RecipeId` = @rid", P("@rid", rid));
        }

        public List<ResourceRecipeItemModel> FindByIds(List<string> ids, DbConnection connection)
        {
            var parms = new List<DbParameter>();
            return Query<ResourceRecipeItemModel>(connection, "select * from `resourcerecipeitem` where `Id` in (" + InList(ids, parms) + ")", parms.ToArray());
        }

        /// <summary>
        /// orderBy: the order clause the caller gives (e.g. " order by priority asc").
        /// </summary>
        public List<ResourceRecipeItemModel> FindByRecipeId(string rid, DbConnection connection, string orderBy)
        {
            return Query<ResourceRecipeItemModel>(connection, "select * from `resourcerecipeitem` where `RecipeId` = @rid" + orderBy, P("@rid", rid));
        }

        public string FindRecipeId(string id, DbConnection connection)
        {
            return Convert.ToString(Scalar(connection, "select `RecipeId` from `resourcerecipeitem` where `Id` = @id", P("@id", id)));
        }

        public void Modify(ResourceRecipeItemModel model, DbConnection connection)
        {
            Update(connection, "resourcerecipeitem", model, "Id", "Name", "Path", "Type", "Length", "Priority", "Volume", "ResourceDate", "Size");
        }

        public void UpdateState(string id, string state, DbConnection connection)
        {
            Execute(connection, "update `resourcerecipeitem` set `State` = @state where `Id` = @id", P("@state", state), P("@id", id));
        }

        public void UpdateStateByRecipeId(string rid, string state, DbConnection conn)
        {
            Execute(conn, "update `resourcerecipeitem` set `State` = @state where `RecipeId` = @rid", P("@state", state), P("@rid", rid));
        }
    }
}
