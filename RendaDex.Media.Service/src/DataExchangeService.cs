/*
 * Stores data exchange records and their logs through IDataExchangeDAO, opening a fresh connection
 * for each call. Every write (add, state change, delete, timeout cleanup, log entry) runs in its
 * own repeatable-read transaction that is committed right after the single DAO call, while the two
 * finders read without a transaction.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data;
using RendaDex.Media.Model.DB;
using RendaDex.Media.IDAO;

namespace RendaDex.Media.Service
{
    public class DataExchangeService : BaseService
    {
        private IDataExchangeDAO dao;

        public DataExchangeService()
        {
            // The `as` cast leaves dao null if GetDAO returns an object of another type.
            dao = GetDAO("DataExchangeDAO") as IDataExchangeDAO;
        }

        /// <summary>
        /// 保存数据交换记录
        /// </summary>
        public string Add(DataExchangeModel model)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }

                using (DbTransaction transaction = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // The ID is the one the DAO produces for the new record and is returned only
                    // after Commit succeeds.
                    String id = dao.Add(model, conn);
                    transaction.Commit();
                    return id;
                }
            }
        }

        public void SetState(String id, int state)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }

                using (DbTransaction transaction = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    try
                    {
                        // A failure is logged through nlog and rethrown with its original stack,
                        // so Commit is skipped and the using block disposes the uncommitted
                        // transaction.
                        dao.SetState(id, state, conn);
                    }
                    catch (Exception ex)
                    {
                        nlog.Error(ex);
                        throw;
                    }
                    transaction.Commit();
                }
            }
        }

        public DataExchangeModel FindById(String id)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }

                // Read without a transaction.
                return dao.FindById(id,conn);
            }
        }

        public List<DataExchangeModel> FindByState(int state)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }

                return dao.FindByState(state, conn);
            }
        }

        public void DeleteById(String id)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }

                using (DbTransaction transaction = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // The method returns nothing, so callers get no count of deleted rows.
                    dao.DeleteById(id, conn);
                    transaction.Commit();
                }
            }
        }

        public void ClearTimeout(int timeoutSeconds)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }

                using (DbTransaction transaction = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // timeoutSeconds goes to the DAO unchanged, together with the connection.
                    dao.ClearTimeout(timeoutSeconds, conn);
                    transaction.Commit();
                }
            }
        }

        public void AddLog(DataExchangeLogModel model)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }

                using (DbTransaction transaction = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    dao.AddLog(model, conn);
                    transaction.Commit();
                }
            }
        }
    }
}
