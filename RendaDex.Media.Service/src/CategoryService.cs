/*
 * Category records are added, changed, deleted and queried here. Each call opens its own
 * connection and delegates to the category DAO, and the single-id delete also calls the program
 * DAO in the same transaction. Write methods open a RepeatableRead transaction, commit after the
 * DAO calls, and return either a fixed result or the DAO's id, so a failure reaches the caller
 * only as an exception.
 */
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.Service
{
    public class CategoryService : BaseService
    {
        /// <summary>
        /// Both DAOs are looked up by name in the constructor with "as". A lookup that returns
        /// another type leaves the field null, and the first call that uses it throws
        /// NullReferenceException.
        /// </summary>
        ICategoryDAO categoryDAO;
        IProgramDAO programDAO;

        public CategoryService()
        {
            this.categoryDAO = GetDAO("CategoryDAO") as ICategoryDAO;
            this.programDAO = GetDAO("ProgramDAO") as IProgramDAO;
        }

        /// <summary>
        /// 添加分类
        /// </summary>
        public string Add(CategoryModel model)
        {
            // If the DAO throws, the transaction is disposed without Commit and the exception
            // propagates to the caller.
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open) { conn.Open(); }

                using (DbTransaction transaction = conn.BeginTransaction(System.Data.IsolationLevel.RepeatableRead))
                {
                    // A blank id is replaced by NewID() on the passed model itself, so the
                    // caller's object carries the id after the call. The returned string is
                    // whatever categoryDAO.Add gives back.
                    if(string.IsNullOrEmpty(model.Id)){
                        model.Id = NewID();
                    }
                    string id = categoryDAO.Add(model, conn);
                    transaction.Commit();
                    return id;
                }
            }
        }

        /// <summary>
        /// 修改分类
        /// </summary>
        public bool Modify(CategoryModel model)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open) { conn.Open(); }

                using (DbTransaction transaction = conn.BeginTransaction(System.Data.IsolationLevel.RepeatableRead))
                {
                    categoryDAO.Modify(model, conn);
                    transaction.Commit();
                    // Returns true whenever no exception is thrown; the DAO's own result is not
                    // checked.
                    return true;
                }
            }
        }

        /// <summary>
        /// 删除分类
        /// </summary>
        public bool Delete(string id, string type)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open) { conn.Open(); }

                using (DbTransaction transaction = conn.BeginTransaction(System.Data.IsolationLevel.RepeatableRead))
                {
                    categoryDAO.Delete(id, conn);
                    // After the category row is removed, ModifyCategory is called with an empty
                    // string and the deleted id, on the same connection and before the single
                    // Commit.
                    programDAO.ModifyCategory(string.Empty, id, conn);
                    transaction.Commit();
                    return true;
                }
            }
        }

        public bool Delete(List<string> ids, string type)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open) { conn.Open(); }

                using (DbTransaction transaction = conn.BeginTransaction(System.Data.IsolationLevel.RepeatableRead))
                {
                    // Unlike the single-id overload, this one calls no program DAO method, and the
                    // list is passed to the DAO as is.
                    categoryDAO.Delete(ids, conn);
                    transaction.Commit();
                    return true;
                }
            }
        }

        public List<CategoryModel> FindByType(string type)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open) { conn.Open(); }

                // Reads run without a transaction, and the connection is closed when the using
                // block ends, after the DAO has returned the list.
                return categoryDAO.FindByType(type, conn);
            }
        }

        public List<CategoryModel> FindByTypeUserId(string type, string userId)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open) { conn.Open(); }

                return categoryDAO.FindByTypeUserId(type, userId, conn);
            }
        }

        public CategoryModel FindById(string id)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open) { conn.Open(); }

                return categoryDAO.FindById(id, conn);
            }
        }
    }
}
