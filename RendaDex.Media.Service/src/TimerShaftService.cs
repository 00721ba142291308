/*
 * Links between users and time slots or time parts are created, changed, ordered, deleted and read
 * through one DAO, with each call on its own connection. Writes run in a RepeatableRead
 * transaction and return true whenever no exception is thrown, without checking the DAO's results.
 * Reads return the DAO's result directly, without a transaction.
 */
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Web.BehindCode.Models;

namespace RendaDex.Media.Service
{
    public class TimerShaftService : BaseService
    {
        /// <summary>
        /// Set with "as" in the constructor, so a lookup of another type leaves it null and the
        /// first call throws NullReferenceException.
        /// </summary>
        ITimerShaftDAO timerShaftDAO;

        public TimerShaftService()
        {
            this.timerShaftDAO = GetDAO("TimerShaftDAO") as ITimerShaftDAO;
        }

        /// <summary>
        /// 关联用户
        /// </summary>
        public bool AssociatedUsers(TimeSlotUserModel tsu)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open) { conn.Open(); }

                using (DbTransaction transaction = conn.BeginTransaction(System.Data.IsolationLevel.RepeatableRead))
                {
                    // If the DAO throws, the transaction is disposed without Commit and the
                    // exception reaches the caller.
                    timerShaftDAO.AssociatedUsers(tsu, conn);
                    transaction.Commit();
                    return true;
                }
            }
        }

        /// <summary>
        /// 删除关联项
        /// </summary>
        public bool DeleteAssociatedUsersByIds(List<string> ids)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open) { conn.Open(); }

                using (DbTransaction transaction = conn.BeginTransaction(System.Data.IsolationLevel.RepeatableRead))
                {
                    // The ids are deleted one at a time before a single Commit. An empty list
                    // commits nothing and still returns true.
                    foreach (string id in ids)
                    {
                        timerShaftDAO.DeleteAssociatedUsersById(id, conn);
                    }
                    transaction.Commit();
                    return true;
                }
            }
        }

        public List<TimeSlotUserModel> FindAssociatedUsersByTimeSlotId(string timeSlotId)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open) { conn.Open(); }

                return timerShaftDAO.FindAssociatedUsersByTimeSlotId(timeSlotId, conn);
            }
        }

        public List<TimeSlotUserGridModel> FindUsersByTimePartId(string timePartId) {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open) { conn.Open(); }

                return timerShaftDAO.FindUsersByTimePartId(timePartId,conn);
            }          
        }

        public bool ModifyAssociatedUsersById(TimeSlotUserModel tsu)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open) { conn.Open(); }

                using (DbTransaction transaction = conn.BeginTransaction(System.Data.IsolationLevel.RepeatableRead))
                {
                    timerShaftDAO.ModifyAssociatedUsersById(tsu, conn);
                    transaction.Commit();
                    return true;
                }
            }
        }

        /// <summary>
        /// 更换顺序
        /// </summary>
        public bool ModifyOrderById(List<Dictionary<string, string>> dics)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open) { conn.Open(); }

                using (DbTransaction transaction = conn.BeginTransaction(System.Data.IsolationLevel.RepeatableRead))
                {
                    // Each dictionary goes to the DAO as is, one call per entry, all before one
                    // Commit. The keys the DAO reads are not checked here.
                    foreach (Dictionary<string, string> dic in dics)
                    {
                        timerShaftDAO.ModifyOrderById(dic, conn);
                    }

                    transaction.Commit();
                    return true;
                }
            }
        }

        public TimeSlotUserModel FindTimeSlotModelByUserId(string userId, string timeSlotId) {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open) { conn.Open(); }

                // Searches by both the user id and the time slot id, and returns the DAO's result
                // without changes.
                return timerShaftDAO.FindTimeSlotModelByUserId(userId, timeSlotId, conn);
            }
        }
    }
}
