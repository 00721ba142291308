/*
 * Declares the data access for the items in a resource recipe: adding, changing and deleting
 * items, reading them by ids or by recipe, and moving sets of items through check, uncheck and
 * resubmit steps.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.IDAO
{
    public interface IResourceRecipeItemDAO
    {
        string Add(ResourceRecipeItemModel model, DbConnection connection);
        void CheckByIDSet(List<string> itemIds, string userId, DateTime time, DbConnection connection);
        void Delete(string id, DbConnection connection);
        void DeleteByRecipeId(string rid, DbConnection conn);
        List<ResourceRecipeItemModel> FindByIds(List<string> ids, DbConnection connection);
        /// <summary>
        /// Takes an orderBy string after the connection, which sets the order of the items
        /// returned.
        /// </summary>
        List<ResourceRecipeItemModel> FindByRecipeId(string rid, DbConnection connection, string orderBy);
        string FindRecipeId(string id, DbConnection connection);
        void Modify(ResourceRecipeItemModel model, DbConnection connection);
        void ResubmitIDSet(List<string> ids, string userId, DateTime time, DbConnection connection);
        void UnCheckByIDSet(List<string> ids, string userId, DateTime time, DbConnection connection);
        void UpdateState(string id, string state, DbConnection connection);
        /// <summary>
        /// Sets one state string on every item of a recipe in a single call.
        /// </summary>
        void UpdateStateByRecipeId(string rid, string state, DbConnection conn);
    }
}
