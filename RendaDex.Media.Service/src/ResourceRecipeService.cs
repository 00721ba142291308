/*
 * Manages recipes, which are records tied to one creating user and one time part, together with
 * the item rows that point at a recipe through RecipeId. Each public method opens its own
 * connection from BaseService. Writes wrap their DAO calls in a RepeatableRead transaction, and
 * Commit is reached only after every call returns without throwing. The two DAO fields are set
 * once in the constructor and shared by all methods, while NewRecipeName fetches the user and
 * time-part DAOs on each call. Adding by user and time part builds a name through NewRecipeName,
 * fills a model and hands it to Add(model), which applies the duplicate checks.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Web;
using System.Data;
using RendaDex.Media.Model.DB;
using RendaDex.Media.IDAO;

namespace RendaDex.Media.Service
{
    public class ResourceRecipeService : BaseService
    {
        private IResourceRecipeItemDAO itemDAO;
        private IResourceRecipeDAO recipeDAO;
        public ResourceRecipeService()
            : base()
        {
            // Both DAOs are resolved once by name and cast with as, so a field is null if GetDAO
            // returns an object not implementing the interface; every method reuses them.
            this.recipeDAO = this.GetDAO("ResourceRecipeDAO") as IResourceRecipeDAO;
            this.itemDAO = this.GetDAO("ResourceRecipeItemDAO") as IResourceRecipeItemDAO;
        }

        /// <summary>
        /// 完整的info为  "xxx－YYY 时间段db" ,这里只需要输入xxx-YYY
        /// </summary>
        /// <param name="model"></param>
        /// <returns>返回新增的recipe的id,如果已存在方案,则返回空字符串</returns>
        public string Add(ResourceRecipeModel model)
        {
            using (DbConnection conn = this.GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (DbTransaction trans = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // A name that already exists is not rejected but made distinct: it is cut to
                    // its first 10 characters and given a dot and a new id. For example, an
                    // existing 14-character name keeps characters 0 to 9 and becomes that prefix +
                    // "." + NewID(), while a 6-character name keeps all six.
                    List<ResourceRecipeModel> recipes = recipeDAO.FindByName(model.Name, conn);
                    if (recipes != null && recipes.Count > 0)
                    {
                        if (model.Name.Length > 10)
                        {
                            model.Name = model.Name.Substring(0, 10);
                        }
                        model.Name = model.Name + "." + this.NewID();
                    }

                    // Only one recipe per user and time part is inserted: if this lookup returns
                    // an id, nothing is added and info stays empty, though the caller's model
                    // still carries any name changed above.
                    string suc = this.recipeDAO.FindIdByUidAndPartId(model.CreateUserId, model.TimePartId, conn);
                    string info = string.Empty;
                    if (string.IsNullOrEmpty(suc))
                    {
                        info = this.recipeDAO.Add(model, conn);
                    }

                    // Commit runs in both cases, including when nothing was inserted.
                    trans.Commit();

                    return info;
                }
            }
        }

        public string Add(string userId, string timepartId)
        {
            // An empty name means the user or the time part was not found, so no model is built
            // and the empty string is returned, the same value Add(model) gives when a recipe
            // already exists.
            string name = NewRecipeName(userId, timepartId);
            if (string.IsNullOrEmpty(name))
                return string.Empty;

            //构成新的recipe对象
            ResourceRecipeModel model = new ResourceRecipeModel();
            //使用NewRecipeName方法以及NewID生成新的方案名以及id
            model.Id = NewID();
            model.Name = name;

            // A new recipe starts in state "empty" with type "video".
            model.State = "empty";
            model.Type = "video";

            model.CreateUserId = userId;
            model.TimePartId = timepartId;
            // Creation and modification times both come from the local clock; ModifyUserId and
            // Remark are empty strings rather than null.
            model.CreateTime = DateTime.Now;
            model.ModifyTime = DateTime.Now;
            model.ModifyUserId = "";
            model.Remark = "";

            // Add(model) still applies the duplicate-name rename and the
            // one-recipe-per-user-and-time-part check.
            return Add(model);
        }

        /// <summary>
        /// Inserts the recipe, then each item with its RecipeId overwritten by the id the recipe
        /// insert returns, all on one connection inside one transaction; the items passed in are
        /// changed in place. Unlike Add(model), it does not check for an existing recipe for the
        /// same user and time part, and it returns true whenever no call throws.
        /// </summary>
        public bool Copy(ResourceRecipeModel recipe, List<ResourceRecipeItemModel> items)
        {
            using (DbConnection conn = this.GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (DbTransaction trans = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // Same renaming rule as Add(model): an existing name is cut to 10 characters
                    // and suffixed with a dot and a new id.
                    List<ResourceRecipeModel> recipes = recipeDAO.FindByName(recipe.Name, conn);
                    if (recipes != null && recipes.Count > 0)
                    {
                        if (recipe.Name.Length > 10)
                        {
                            recipe.Name = recipe.Name.Substring(0, 10);
                        }
                        recipe.Name = recipe.Name + "." + this.NewID();
                    }

                    string rid = this.recipeDAO.Add(recipe, conn);
                    // An empty item list adds the recipe alone.
                    foreach (ResourceRecipeItemModel item in items)
                    {
                        item.RecipeId = rid;
                        itemDAO.Add(item, conn);
                    }

                    trans.Commit();

                    return true;
                }
            }
        }

        /// <summary>
        /// Returns true whenever neither DAO call throws, so it does not report whether a recipe
        /// with this id existed.
        /// </summary>
        public bool Delete(string rid)
        {
            using (DbConnection conn = this.GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (DbTransaction trans = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    //删除方案下的所有item
                    itemDAO.DeleteByRecipeId(rid, conn);
                    // The recipe row is deleted after its items, so no item is left referring to a
                    // removed recipe id.
                    recipeDAO.Delete(rid, conn);

                    trans.Commit();
                    return true;
                }
            }
        }

        public bool Delete(List<string> rids)
        {
            using (DbConnection conn = this.GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (DbTransaction trans = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                   
                    // All ids share one transaction, each deleted in the same items-then-recipe
                    // order as Delete(string); an empty list commits without deleting anything.
                    foreach (string rid in rids)
                    {
                         //删除方案下的所有item
                        itemDAO.DeleteByRecipeId(rid, conn);
                        recipeDAO.Delete(rid, conn);
                    }
                    trans.Commit();
                    return true;
                }
            }
        }
        /// <summary>
        /// 查找所有方案
        /// </summary>
        /// <returns></returns>
        public List<ResourceRecipeModel> FindAll()
        {
            using (DbConnection conn = this.GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                return recipeDAO.FindAll(conn);
            }
        }
        /// <summary>
        /// 查找用户所有方案
        /// </summary>
        /// <param name="uid"></param>
        /// <returns></returns>
        public List<ResourceRecipeModel> FindAllByUid(string uid)
        {
            using (DbConnection conn = this.GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                return recipeDAO.FindByUid(uid, conn);
            }
        }
        /// <summary>
        /// 查找某些方案id的方案
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ResourceRecipeModel FindById(string id)
        {
            using (DbConnection conn = this.GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                return recipeDAO.FindById(id, conn);
            }
        }

        public List<ResourceRecipeModel> FindByTimePartId(string pid)
        { 
            using (DbConnection conn = this.GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                return recipeDAO.FindByTimePartId(pid, conn);
            }
        }
        /// <summary>
        /// 用户 方案
        /// </summary>
        /// <param name="uid"></param>
        /// <param name="pid"></param>
        /// <returns></returns>
        public ResourceRecipeModel FindByUserAndTimePart(string uid, string pid)
        {
            using (DbConnection conn = this.GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                return recipeDAO.FindByUserAndTimePart(uid, pid, conn);
            }
        }

        public DateTime FindModifyTime(string rid)
        {
            using (DbConnection conn = this.GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                return recipeDAO.FindModifyTime(rid, conn);
            }
        }

        public string FindState(string rid)
        {
            using (DbConnection conn = this.GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                return recipeDAO.FindState(rid, conn);
            }
        }

        /// <summary>
        /// The user's default is the first recipe FindByUid returns, so it depends on the DAO's row
        /// order; the result is null when that list is empty.
        /// </summary>
        public ResourceRecipeModel FindUserDefault(string uid)
        {
            using (DbConnection conn = this.GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                List<ResourceRecipeModel> rs = recipeDAO.FindByUid(uid, conn);
                return rs.Count > 0 ? rs.First() : null;
            }
        }

        /// <summary>
        /// 不能修改name
        /// 可修改 state
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public bool Modify(ResourceRecipeModel model)
        {
            // The whole model is passed to recipeDAO.Modify, and the DAO decides which columns
            // change.
            using (DbConnection conn = this.GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (DbTransaction trans = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    recipeDAO.Modify(model, conn);

                    trans.Commit();

                    return true;
                }
            }
        }

        /// <summary>
        /// Stores the given time as the recipe's modify time instead of the current time, so the
        /// caller chooses the value.
        /// </summary>
        public bool SetModifyTime(string rid, DateTime adModifyTime)
        {
            using (DbConnection conn = this.GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (DbTransaction trans = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    this.recipeDAO.UpdateModifyTime(rid, adModifyTime, conn);

                    trans.Commit();

                    return true;
                }
            }
        }

        public List<ResourceRecipeItemModel> FindItemsByUidAndPartId(string uid, string pid)
        {
            List<ResourceRecipeItemModel> ls = new List<ResourceRecipeItemModel>();

            using (DbConnection conn = this.GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();

                 // A blank id from this lookup means there is no recipe for this user and time
                 // part, and the method returns the empty list created above rather than null.
                 // Otherwise the clause passed to the item DAO asks for items in ascending
                 // priority.
                 string rid = recipeDAO.FindIdByUidAndPartId(uid, pid, conn);

                 if (rid.Length > 0)
                     ls = itemDAO.FindByRecipeId(rid, conn, " order by priority asc");
            }

            return ls;
        }

        public string NewRecipeName(string userId, string timepartId)
        {
            // These two DAOs are looked up on each call rather than held in fields.
            IUserDAO userDAO = this.GetDAO("UserDAO") as IUserDAO;
            ITimePartDAO timePartDAO = this.GetDAO("TimePartDAO") as ITimePartDAO;

            using (DbConnection conn = this.GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();

                UserModel user = userDAO.FindById(userId, conn);

                TimePartModel tp = timePartDAO.FindByID(timepartId, conn);
                // A missing user or time part yields an empty name, which Add(string, string)
                // treats as failure.
                if (user == null || tp == null)
                    return string.Empty;
                
                // The name is the user name, a dash, the time-part name, a space and the text tr
                // returns for "timePartName". For example, user "u1" and part "AM" give "u1-AM "
                // followed by that text.
                return string.Format("{0}-{1} {2}", user.Name, tp.Name, tr("timePartName"));
            }
        }

        /// <summary>
        /// Sets the given state on the items of every recipe created by the user, one recipe id at
        /// a time within one transaction; the recipe rows themselves are not changed.
        /// </summary>
        public bool CheckByUserId(string userId, string state)
        {
            using (DbConnection conn = this.GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (DbTransaction trans = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    List<string> rids = recipeDAO.FindIdsByUid(userId, conn);
                    foreach (string rid in rids)
                    {
                        itemDAO.UpdateStateByRecipeId(rid, state, conn);
                    }
                    trans.Commit();

                    return true;
                }
            }
        }

        /// <summary>
        /// Same as CheckByUserId, but the recipes are those found for the time part, across all
        /// users.
        /// </summary>
        public bool CheckByTimepartId(string pid, string state)
        {
            using (DbConnection conn = this.GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (DbTransaction trans = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    List<string> rids = recipeDAO.FindIdsByTimepartId(pid, conn);
                    foreach (string rid in rids)
                    {
                        itemDAO.UpdateStateByRecipeId(rid, state, conn);
                    }
                    trans.Commit();

                    return true;
                }
            }

        }

        /// <summary>
        /// Narrows the item-state update to the single recipe id found for this user and time part;
        /// the id goes to the item DAO as the lookup returned it, without a check that it is
        /// non-empty.
        /// </summary>
        public bool CheckByUidAndTptId(string userId, string timepartId, string state)
        {
            using (DbConnection conn = this.GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (DbTransaction trans = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    string rid = recipeDAO.FindIdByUidAndPartId(userId, timepartId, conn);
                    
                    itemDAO.UpdateStateByRecipeId(rid, state, conn);
                   
                    trans.Commit();

                    return true;
                }
            }
        }

    }
}
