/*
 * Stores and reads the media items of resource recipes and moves them between review states. Add
 * writes an item's content columns together with its state and check fields, while Modify rewrites
 * only the content columns, so an edit never changes the review state. State changes go through
 * SetState, which also stamps the reviewer and the time, or through UpdateState and
 * UpdateStateByRecipeId, which change State alone. Reads go by item ids or by recipe, or from an
 * item back to its recipe.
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
    /// Items of the resource recipes (table resourcerecipeitem): one media file each, with its
    /// review state: checked, rejected (unchecked by the reviewer), or unchecked again when it is
    /// edited or resubmitted.
    /// </summary>
    public class ResourceRecipeItemDAO : BaseDAO, IResourceRecipeItemDAO
    {
        /// <summary>
        /// The content columns shared by Add and Modify; Id, RecipeId, State and the check fields
        /// are left out, so Modify keeps them as they are.
        /// </summary>
        private static readonly string[] Columns = { "Name", "Path", "Type", "Length", "Priority", "Volume" };

        public string Add(ResourceRecipeItemModel model, DbConnection connection)
        {
            // An id the caller set is kept; only a null or empty one is replaced.
            if (string.IsNullOrEmpty(model.Id)) model.Id = NewID();
            Insert(connection, "resourcerecipeitem", model, new[] { "Id", "RecipeId", "State", "CheckTime", "CheckUserId" }.Concat(Columns).ToArray());
            return model.Id;
        }

        /// <summary>
        /// One statement stamps every listed item with the same state, user and time. The SQL text,
        /// and with it the InList call, is evaluated before parms.ToArray(), so whatever InList
        /// adds to parms is sent along with the three fixed parameters.
        /// </summary>
        private static void SetState(List<string> ids, string state, string userId, DateTime time, DbConnection connection)
        {
            var parms = new List<DbParameter> { P("@state", state), P("@user", userId), P("@time", time) };
            Execute(connection, "update `resourcerecipeitem` set `State` = @state, `CheckUserId` = @user, `CheckTime` = @time where `Id` in (" + InList(ids, parms) + ")", parms.ToArray());
        }

        public void CheckByIDSet(List<string> itemIds, string userId, DateTime time, DbConnection connection)
        {
            SetState(itemIds, ResourceRecipeItemState.Checked, userId, time, connection);
        }

        public void UnCheckByIDSet(List<string> ids, string userId, DateTime time, DbConnection connection)
        {
            // Writes the Rejected state, not Unchecked; ResubmitIDSet is the one that puts items
            // back to Unchecked.
            SetState(ids, ResourceRecipeItemState.Rejected, userId, time, connection);
        }

        public void ResubmitIDSet(List<string> ids, string userId, DateTime time, DbConnection connection)
        {
            SetState(ids, ResourceRecipeItemState.Unchecked, userId, time, connection);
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
        /// The items of the recipe; orderBy is the caller's clause (" order by priority asc").
        /// </summary>
        public List<ResourceRecipeItemModel> FindByRecipeId(string rid, DbConnection connection, string orderBy)
        {
            // orderBy is appended right after the condition, so it must begin with a space; a null
            // or empty orderBy adds nothing and leaves the row order to the database.
            return Query<ResourceRecipeItemModel>(connection, "select * from `resourcerecipeitem` where `RecipeId` = @rid" + orderBy, P("@rid", rid));
        }

        public string FindRecipeId(string id, DbConnection connection)
        {
            // Null when no item has this id.
            return Strings(connection, "select `RecipeId` from `resourcerecipeitem` where `Id` = @id", P("@id", id)).FirstOrDefault();
        }

        public void Modify(ResourceRecipeItemModel model, DbConnection connection)
        {
            Update(connection, "resourcerecipeitem", model, "Id", Columns);
        }

        public void UpdateState(string id, string state, DbConnection connection)
        {
            // Only State changes here; CheckUserId and CheckTime keep whatever the last SetState
            // wrote.
            Execute(connection, "update `resourcerecipeitem` set `State` = @state where `Id` = @id", P("@state", state), P("@id", id));
        }

        public void UpdateStateByRecipeId(string rid, string state, DbConnection conn)
        {
            Execute(conn, "update `resourcerecipeitem` set `State` = @state where `RecipeId` = @rid", P("@state", state), P("@rid", rid));
        }
    }
}
