/*
 * Keeps recipe items and their parent recipe in step: each method that changes items also calls
 * UpdateModifyTime on the owning recipe, inside the same RepeatableRead transaction on one
 * connection, before Commit. The recipe id comes from the model's RecipeId, from FindRecipeId per
 * item, or from reading back the first item with FindByIds. FindByIds and FindByRecipeId only
 * read, on a plain opened connection. Each call gets and disposes its own connection, so nothing
 * is shared between calls apart from the two DAO fields.
 */
using System;
using System.Collections.Generic;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB;
using System.Data.Common;
using System.Data;

namespace RendaDex.Media.Service
{
    public class ResourceRecipeItemService : BaseService
    {
        IResourceRecipeItemDAO itemDAO;
        IResourceRecipeDAO recipeDAO;

        public ResourceRecipeItemService()
        {
            // Both DAOs come from GetDAO by name; the as-casts leave a field null when the
            // returned object is of another type.
            itemDAO = this.GetDAO("ResourceRecipeItemDAO") as IResourceRecipeItemDAO;
            recipeDAO = this.GetDAO("ResourceRecipeDAO") as IResourceRecipeDAO;
        }


        public string Add(ResourceRecipeItemModel model)
        {
            using (DbConnection connection = this.GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }

                using (DbTransaction tran = connection.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    string id = itemDAO.Add(model, connection);
                    // The recipe is stamped with DateTime.Now after the item is stored; if either
                    // call throws, Commit is skipped.
                    recipeDAO.UpdateModifyTime(model.RecipeId, DateTime.Now, connection);
                    tran.Commit();
                    return id;
                }
            }
        }

        public bool Check(List<string> itemIds, string userId)
        {
            using (DbConnection connection = this.GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }

                using (DbTransaction tran = connection.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    itemDAO.CheckByIDSet(itemIds, userId, DateTime.Now, connection);
                    // itemIds must hold at least one id, since itemIds[0] and items[0] are indexed
                    // directly; only the recipe of the first item is stamped, so for ids spanning
                    // several recipes just one of them gets a new modify time.
                    var items = itemDAO.FindByIds(new List<string>() { itemIds[0] }, connection);
                    string recipeId = items[0].RecipeId;
                    recipeDAO.UpdateModifyTime(recipeId, DateTime.Now, connection);
                    tran.Commit();
                    return true;
                }
            }
        }


        public bool Delete(List<string> ids)
        {
            using (DbConnection connection = this.GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }

                using (DbTransaction tran = connection.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    string recipeId = string.Empty;
                    foreach (string id in ids)
                    {
                        // The recipe is looked up before the item is deleted, while the item row
                        // still exists; each id stamps its own recipe, so ids from different
                        // recipes each update theirs. An empty list commits an empty transaction
                        // and returns true.
                        recipeId = itemDAO.FindRecipeId(id, connection);
                        itemDAO.Delete(id, connection);
                        recipeDAO.UpdateModifyTime(recipeId, DateTime.Now, connection);
                    }

                    tran.Commit();
                    return true;
                }
            }
        }

        public List<ResourceRecipeItemModel> FindByIds(List<string> ids)
        {
            using (DbConnection connection = this.GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }

                return itemDAO.FindByIds(ids, connection);

            }
        }

        public List<ResourceRecipeItemModel> FindByRecipeId(string rid)
        {
            using (DbConnection connection = this.GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }

                // The trailing clause is passed to the DAO as text, so items come back sorted by
                // ascending priority.
                return itemDAO.FindByRecipeId(rid, connection, " order by priority asc");

            }
        }

        public bool Modify(ResourceRecipeItemModel model)
        {
            using (DbConnection connection = this.GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }
                using (DbTransaction tran = connection.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    itemDAO.Modify(model, connection);
                    recipeDAO.UpdateModifyTime(model.RecipeId, DateTime.Now, connection);
                    tran.Commit();
                    return true;
                }
            }

        }

        public bool Resubmit(List<string> ids, string userId)
        {
            using (DbConnection connection = this.GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }

                using (DbTransaction tran = connection.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // Same shape as Check: the state change for all ids comes first, then the
                    // recipe of ids[0] is read back and stamped; with an empty list, indexing
                    // ids[0] throws and Commit is never reached.
                    itemDAO.ResubmitIDSet(ids, userId, DateTime.Now, connection);
                    var items = itemDAO.FindByIds(new List<string>() { ids[0] }, connection);
                    string recipeId = items[0].RecipeId;
                    recipeDAO.UpdateModifyTime(recipeId, DateTime.Now, connection);
                    tran.Commit();
                    return true;
                }
            }
        }


        public bool Save(List<ResourceRecipeItemModel> models)
        {
            using (DbConnection connection = this.GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }
                using (DbTransaction tran = connection.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    foreach (var model in models)
                    {
                        // An empty Id marks a new item; any other model is updated and its state
                        // reset to "unchecked", so an edited item has to be checked again.
                        if (string.IsNullOrEmpty(model.Id))
                        {
                            itemDAO.Add(model, connection);
                        }
                        else
                        {
                            itemDAO.Modify(model, connection); 
                            itemDAO.UpdateState(model.Id, "unchecked", connection);
                        }
                    }
                    // models must be non-empty, and only the first model's recipe is stamped, e.g.
                    // saving items of two recipes updates the modify time of the first model's
                    // recipe alone.
                    recipeDAO.UpdateModifyTime(models[0].RecipeId, DateTime.Now, connection);
                    tran.Commit();

                    return true;
                }
            }

        }

        public bool UnCheck(List<string> adIds, string userId)
        {
            using (DbConnection connection = this.GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }

                using (DbTransaction tran = connection.BeginTransaction(IsolationLevel.RepeatableRead))
                {

                    // Mirrors Check with UnCheckByIDSet; adIds must be non-empty for adIds[0] and
                    // items[0] to exist.
                    itemDAO.UnCheckByIDSet(adIds, userId, DateTime.Now, connection);
                    var items = itemDAO.FindByIds(new List<string>() { adIds[0] }, connection);
                    string recipeId = items[0].RecipeId;
                    recipeDAO.UpdateModifyTime(recipeId, DateTime.Now, connection);
                    tran.Commit();
                    return true;
                }
            }
        }
    }
}
