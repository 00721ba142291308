/*
 * Keeps name/value attributes per user. Every method opens its own connection and wraps writes in
 * a repeatable-read transaction. Add inserts a row only when the same user, name and value are not
 * already stored. Update and SaveShortcut first delete every value stored under a user and name,
 * then insert. IsExist counts matching rows and is used by both Add overloads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RendaDex.Media.IDAO;
using System.Data.Common;
using System.Data;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.Service
{
    public class UserAttrService : BaseService
    {
        private IUserAttr userAttrDAO;

        public UserAttrService()
        {
            userAttrDAO = GetDAO("UserAttrDAO") as IUserAttr;
        }

        public bool Add(UserAttrModel model)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                using (DbTransaction transaction = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // A new id is assigned even when the row is then skipped as a duplicate, so
                    // the caller's model is changed either way.
                    model.Id = this.NewID();
                    // IsExist opens a separate connection through GetConnection instead of using
                    // conn. The method returns true whether or not a row was inserted.
                    if (!this.IsExist(model.UserId, model.Name, model.Value))
                    {
                        userAttrDAO.Add(model, conn);
                    }
                    transaction.Commit();
                    return true;
                }
            }
        }

        public bool Add(List<UserAttrModel> models)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                using (DbTransaction transaction = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // Each model gets its own id and its own existence check, and all inserts
                    // commit together.
                    foreach (UserAttrModel model in models)
                    {
                        model.Id = this.NewID();
                        if (!this.IsExist(model.UserId, model.Name, model.Value))
                        {
                            userAttrDAO.Add(model, conn);
                        }
                    }
                    transaction.Commit();
                    return true;
                }
            }
        }

        public bool Delete(string userId, string name)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                using (DbTransaction transaction = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    userAttrDAO.Delete(userId, name, conn);
                    transaction.Commit();
                    return true;
                }
            }
        }

        public List<UserAttrModel> Find(string userId, string name)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                return userAttrDAO.Find(userId, name, conn);
            }
        }

        public bool Update(UserAttrModel model)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }

                using (DbTransaction transaction = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // Every row for this user and name is removed before the single model is
                    // added, so several stored values collapse into one. The model's Id is used as
                    // passed, because no new id is assigned here.
                    userAttrDAO.Delete(model.UserId, model.Name, conn);
                    userAttrDAO.Add(model, conn);
                    transaction.Commit();
                    return true;
                }
            }
        }

        public bool IsExist(string userId, string name, string value)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                // True when the DAO counts at least one row matching all three of user id, name
                // and value.
                return userAttrDAO.Count(userId, name, value, conn) > 0;
            }
        }

        public bool SaveShortcut(List<UserAttrModel> models)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }

                using (DbTransaction transaction = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // The user and name to clear are taken from the first model only, so the list
                    // is expected to share them. An empty list makes models[0] throw before
                    // anything is deleted.
                    userAttrDAO.Delete(models[0].UserId, models[0].Name, conn);
                    foreach (var userAttr in models)
                    {
                        // Models are inserted as given, with no new ids and no duplicate check.
                        userAttrDAO.Add(userAttr, conn);
                    }
                    transaction.Commit();
                    return true;
                }
            }
        }
    }

}
