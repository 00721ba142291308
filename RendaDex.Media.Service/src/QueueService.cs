/*
 * Wraps the send queue table, reached through a DAO that the base service looks up by name. Each
 * method opens its own connection. Each method that writes also begins a RepeatableRead
 * transaction, calls the DAO with only the connection, commits and returns true. If the DAO
 * throws, Commit is skipped, disposing the transaction rolls it back, and the exception reaches
 * the caller, so these methods never return false.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using RendaDex.Media.Constant;
using RendaDex.Media.DBDAO;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.SecondaryDB;


namespace RendaDex.Media.Service
{
    public class QueueService : BaseService
    {
        IQueueDAO queueDAO;
        public QueueService()
        {

            // The as operator yields null instead of throwing when the DAO does not implement
            // IQueueDAO, so a mismatch shows up only when a method first uses queueDAO.
            this.queueDAO = this.GetDAO("QueueDAO") as IQueueDAO;
        }


        public IList<QueueModel> Queuery(string deviceId)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                    conn.Open();
                // This is a read, so no transaction is started; the DAO selects the rows not yet
                // sent for this device.
                return this.queueDAO.FindUnSend(deviceId, conn);
            }
        }

        /// <summary>
        /// 设置为已下发
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public bool SetSendState(List<string> ids)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                    conn.Open();
                using (DbTransaction tran = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // The ids go to the DAO as one list, inside a single transaction.
                    this.queueDAO.SetSendState(ids, conn);

                    tran.Commit();
                    return true;
                }
            }
        }

        public List<QueueModel> GetQueueData(int startIndex,int lastIndex)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                    conn.Open();

                // Both bounds go to the DAO unchanged, and the DAO decides how they define the
                // range.
                return this.queueDAO.GetQueueData(startIndex, lastIndex, conn);
            }
        }

        /// <summary>
        /// 依据ID删除记录
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool DeleteByID(string id)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                    conn.Open();
                using (DbTransaction tran = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    this.queueDAO.Delete(id, conn);
                    tran.Commit();
                    return true;
                }
            }
        }

        /// <summary>
        /// 清除指定日期以前的记录
        /// </summary>
        public bool CleareOldData()
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                    conn.Open();
                using (DbTransaction tran = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // The cutoff is yesterday's calendar date. Only the date part is formatted,
                    // and month and day are not zero-padded, so month 3 and day 5 give "-3-5"
                    // after the year. The filter compares qs.createTime with that text.
                    DateTime time = DateTime.Now.AddDays(-1);
                    string where = string.Format("qs.createTime < '{0}-{1}-{2}'", time.Year, time.Month, time.Day);
                    // Fetches every matching row in one page, from 0 up to int.MaxValue, then
                    // deletes the rows one by one by Id inside the same transaction.
                    var models = this.queueDAO.PageFind(0, int.MaxValue, null, null, where, conn);
                    foreach (var model in models)
                    {
                        this.queueDAO.Delete(model.Id, conn);
                    }
                    tran.Commit();
                    return true;
                }
            }
        }

        public bool Send(QueueModel model, List<string> deviceIds)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                    conn.Open();
                using (DbTransaction tran = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // The same model instance is reused: DeivceId is overwritten before each Add,
                    // so one row is inserted per device and the caller's model keeps the last
                    // device id afterwards. An empty list inserts nothing and still returns true.
                    foreach (var deviceId in deviceIds)
                    {
                        model.DeivceId = deviceId;
                        this.queueDAO.Add(model, conn);
                    }
                    tran.Commit();
                    return true;
                }
            }
        }

        /// <summary>
        /// 批量更新下发状态
        /// </summary>
        /// <param name="modes"></param>
        /// <returns></returns>
        public bool UpdateSendState(List<QueueModel> modes)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                    conn.Open();

                using (DbTransaction tran = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // All models are handed to the DAO in one call, so the whole batch commits or
                    // rolls back together.
                    this.queueDAO.UpdateSendState(modes, conn);

                    tran.Commit();
                    return true;
                }
            }
        }

        /// <summary>
        /// 更新下发次数
        /// </summary>
        /// <param name="modes"></param>
        /// <returns></returns>
        public bool UpdateBusinessCount(List<QueueModel> modes)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                    conn.Open();
                using (DbTransaction tran = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // Uses the same single-transaction batch pattern as UpdateSendState, here for
                    // the send count.
                    this.queueDAO.UpdateBusinessCount(modes, conn);
                    tran.Commit();
                    return true;
                }
            }
        }
    }
}
