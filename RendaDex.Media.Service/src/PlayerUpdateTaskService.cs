/*
 * Wraps a DAO for player update task records so that each public call gets its own connection from
 * GetConnection, opens it when needed, and disposes it when the call returns. Reads hand the
 * connection straight to the DAO. Writes open a transaction, call the DAO, commit, and return the
 * DAO's result. The only state kept between calls is the DAO field. An exception from the DAO
 * skips the commit, and the using blocks then dispose the transaction and the connection.
 */
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB;
using System.Data;

namespace RendaDex.Media.Service
{
    /// <summary>
    /// Player software update tasks. Status changes and deletions each run in their own
    /// RepeatableRead transaction.
    /// </summary>
    public class PlayerUpdateTaskService : BaseService
    {
        /// <summary>
        /// Assigned once in the constructor and used by every method, so each DAO call goes through
        /// this single instance.
        /// </summary>
        private IPlayerUpdateTaskDAO playerUpdateTaskDAO;

        public PlayerUpdateTaskService()
        {
            // This is a direct cast, unlike the as-casts in the other services. A DAO of the wrong
            // type throws InvalidCastException here instead of leaving the field null.
            playerUpdateTaskDAO = (IPlayerUpdateTaskDAO)GetDAO("PlayerUpdateTaskDAO");
        }

        /// <summary>
        /// A read with no transaction that returns whatever model the DAO finds for this mac value.
        /// </summary>
        public PlayerUpdateTaskModel GetUnfinishedTaskByMac(string mac)
        {
            using (DbConnection conn = GetConnection())
            {
                // The check means the method works whether GetConnection returns a connection that
                // is already open or one that is closed. An open connection is used as it is,
                // because opening it again would throw.
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                return playerUpdateTaskDAO.GetUnfinishedTaskByMac(mac,conn);
            }
        }

        /// <summary>
        /// Each of the three status setters commits, then returns the DAO's integer result
        /// unchanged.
        /// </summary>
        public int SetTaskUnkown(string taskID)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                // The transaction is started before the DAO call, but the DAO receives only the
                // connection and never the transaction object.
                using (DbTransaction transaction = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    int result = playerUpdateTaskDAO.SetTaskUnkown(taskID,conn);
                    // Commit runs only if the DAO call returned without throwing. On an exception,
                    // control leaves the using block and the uncommitted transaction is disposed.
                    transaction.Commit();
                    // The value is captured before the commit and returned only after it, so a
                    // caller never sees a result whose commit failed.
                    return result;
                }
            }
        }

        public int SetTaskFinished(string taskID)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                using (DbTransaction transaction = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    int result = playerUpdateTaskDAO.SetTaskFinished(taskID,conn);
                    transaction.Commit();
                    return result;
                }
            }
        }
        /// <summary>
        /// Same sequence as SetTaskFinished and SetTaskUnkown. Only the DAO method that is called
        /// differs.
        /// </summary>
        public int SetTaskError(string taskID)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                using (DbTransaction transaction = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    int result = playerUpdateTaskDAO.SetTaskError(taskID,conn);
                    transaction.Commit();
                    return result;
                }
            }
        }

        public string Add(PlayerUpdateTaskModel model)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                // Uses the provider's default isolation level, not RepeatableRead as the other
                // writes here do.
                using (DbTransaction transaction = conn.BeginTransaction())
                {
                    // The DAO's string result is held until the commit succeeds and then returned
                    // unchanged.
                    string result = playerUpdateTaskDAO.Add(model,conn);
                    transaction.Commit();
                    return result;
                }
            }
        }

        /// <summary>
        /// A plain lookup with no transaction. Whatever the DAO returns for an unknown id,
        /// including null, reaches the caller unchanged.
        /// </summary>
        public PlayerUpdateTaskModel FindByID(string id)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                return playerUpdateTaskDAO.FindByID(id,conn);
            }
        }

        /// <summary>
        /// Returns a single model, while FindAllByPackageName returns every match as a list.
        /// </summary>
        public PlayerUpdateTaskModel FindByPackageName(string packageName)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                return playerUpdateTaskDAO.FindByPackageName(packageName,conn);
            }
        }

        public IList<PlayerUpdateTaskModel> PageFind(int page, int start, int limit, string sort, string dir, out int totalCount)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                // Only start, limit, sort and dir are passed to the DAO. For example, start 20
                // with limit 10 asks for up to ten rows beginning at offset 20.
                IList<PlayerUpdateTaskModel> playerUpdateTaskModelList = playerUpdateTaskDAO.PageFind(start, limit, sort, dir, conn);
                // The total comes from a separate GetCount call that takes no paging or sort
                // arguments, so it does not depend on start or limit. Both queries run on the same
                // connection with no transaction.
                totalCount = playerUpdateTaskDAO.GetCount(conn);
                return playerUpdateTaskModelList;
            }
        }

        /// <summary>
        /// The whole id set is removed in one transaction.
        /// </summary>
        public bool DeleteByIDSet(List<string> ids)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                using (DbTransaction transaction = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // The DAO's return value, if it has one, is not used.
                    playerUpdateTaskDAO.DeleteByIDSet(ids,conn);
                    transaction.Commit();
                    // This only returns after the DAO call and the commit both succeed, so the
                    // method never returns false. Any failure reaches the caller as an exception.
                    return true;
                }
            }
        }

        /// <summary>
        /// Takes no filter and returns the DAO's list as it is, with no transaction.
        /// </summary>
        public IList<PlayerUpdateTaskModel> GetUpdatePackList()
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                IList<PlayerUpdateTaskModel> playerUpdateTaskModelList = playerUpdateTaskDAO.GetUpdatePackList(conn);
                return playerUpdateTaskModelList;
            }
        }

        public List<PlayerUpdateTaskModel> FindPageByPackPath(string packageName, string filterString, int start, int limit, DbParameter[] parameters, out int totalCount)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }

                // The total comes from a separate count query using the same filterString and
                // parameters. It covers all matching rows, not just the page selected by start and
                // limit.
                totalCount = playerUpdateTaskDAO.GetByPackPathCount(packageName, filterString, parameters, conn);

                // The page query runs after the count query on the same open connection, with the
                // same filterString and parameters, limited by start and limit.
                List<PlayerUpdateTaskModel> result = playerUpdateTaskDAO.FindPageByPackPath(packageName, filterString, start, limit, parameters, conn);
                return result;
            }
        }


        /// <summary>
        /// Unlike FindPageByPackPath, there is no paging or filter, so every row the DAO matches
        /// for this package name is returned.
        /// </summary>
        public List<PlayerUpdateTaskModel> FindAllByPackageName(string packageName)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                List<PlayerUpdateTaskModel> result = playerUpdateTaskDAO.FindAllByPackageName(packageName, conn);
                return result;
            }
        }

        /// <summary>
        /// No transaction is opened here, unlike the other writes. The DAO's integer result is
        /// returned as is.
        /// </summary>
        public int Update(List<PlayerUpdateTaskModel> modes)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                // The whole list goes to the DAO in one call on one connection. Any grouping of
                // the changes is left to the DAO.
                return playerUpdateTaskDAO.Update(modes, conn);
            }
        }
    }
}
