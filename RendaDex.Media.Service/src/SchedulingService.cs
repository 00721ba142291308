/*
 * Manages scheduling plans, their content rows and the program-send log. Each public method opens
 * its own connection, and each write runs in a repeatable-read transaction that is committed only
 * after every DAO call returns. Deleting a plan removes its content first and then the plan
 * itself. SendScheduling checks the whole send log to mark each outgoing program as already sent
 * or not, then writes the entries in batches of 100. Read methods return the DAO results directly,
 * and content is paged through start, limit and an out total.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Common;
using System.Data;
using RendaDex.Media.Model.DB;
using RendaDex.Media.IDAO;


namespace RendaDex.Media.Service
{
    public class SchedulingService : BaseService
    {
        /// <summary>
        /// The three DAOs are looked up by name in the constructor, and each one receives the
        /// connection opened by the calling method.
        /// </summary>
        private ISchedulingDAO schedulingDAO;
        private ISchedulingContentDAO schedulingContentDAO;
        private IProgramSendDAO programSendDAO;

        public SchedulingService()
        {
            schedulingDAO = GetDAO("SchedulingDAO") as ISchedulingDAO;
            schedulingContentDAO = GetDAO("SchedulingContentDAO") as ISchedulingContentDAO;
            programSendDAO = GetDAO("ProgramSendDAO") as IProgramSendDAO;
        }

        public string Add(SchedulingModel schedulingModel)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                using (DbTransaction transaction = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // The id comes from the DAO and is returned to the caller unchanged after the
                    // commit.
                    string moduleId = schedulingDAO.Add(schedulingModel, conn);

                    transaction.Commit();
                    return moduleId;
                }
            }
        }

        public bool Delete(string id)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                using (DbTransaction transaction = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // Content rows are removed before the plan row, on the same connection. If
                    // either call throws, Commit is never reached and the transaction is disposed
                    // uncommitted.
                    schedulingContentDAO.DeleteBySchedulingId(id, conn);
                    schedulingDAO.Delete(id, conn);

                    transaction.Commit();
                    return true;
                }
            }
        }

        public bool Delete(List<string> ids)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                using (DbTransaction transaction = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // All ids go through one transaction, so one failing delete leaves none of
                    // them committed. An empty list commits nothing and still returns true.
                    foreach (string id in ids)
                    {
                        schedulingContentDAO.DeleteBySchedulingId(id, conn);
                        schedulingDAO.Delete(id, conn);
                    }
                    transaction.Commit();
                    return true;
                }
            }
        }

        public List<SchedulingModel> FindAll()
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                return schedulingDAO.FindAll(conn);
            }
        }

        //从数据库获取属于拥有userIds中ID的或其组的调度计划。
        public List<SchedulingModel> FindAllGroup(List<string> userIds)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                return schedulingDAO.FindAllGroup(userIds, conn);
            }
        }

        public SchedulingModel FindById(string id)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                return schedulingDAO.FindById(id, conn);
            }
        }

        /// <summary>
        /// start and limit are passed unchanged to the DAO, which fills total; this method adds no
        /// bounds check of its own.
        /// </summary>
        public List<SchedulingContentModel> FindContent(string schedulingId, int start, int limit, out int total)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                return schedulingContentDAO.FindBySchedulingId(schedulingId, start, limit, out total, conn);
            }
        }

        public bool UpdateSchedulingContent(List<SchedulingContentModel> schedulingContentModels)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                using (DbTransaction transaction = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    foreach (SchedulingContentModel model in schedulingContentModels)
                    {
                        // A null or empty Id marks a new row to insert, and any other Id is
                        // treated as an existing row to update, so one call can mix inserts and
                        // updates.
                        if (string.IsNullOrEmpty(model.Id))
                        {
                            string moduleId = schedulingContentDAO.Add(model, conn);
                        }
                        else
                        {
                            schedulingContentDAO.Modify(model, conn);
                        }
                    }
                    transaction.Commit();
                    return true;
                }
            }
        }

        public bool Modify(SchedulingModel schedulingModel)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                using (DbTransaction transaction = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // Only the plan row is updated; content rows are changed through
                    // UpdateSchedulingContent and DeleteContent.
                    schedulingDAO.Modify(schedulingModel, conn);
                    transaction.Commit();
                    return true;
                }
            }
        }

        public bool DeleteContent(List<string> contentIds)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                using (DbTransaction transaction = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // The whole id list goes to the DAO in one call inside one transaction.
                    schedulingContentDAO.Delete(contentIds, conn);
                    transaction.Commit();
                    return true;
                }
            }
        }

        public bool SendScheduling(List<ProgramSendModel> sendModels, List<string> deviceIds)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                using (DbTransaction transaction = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // The sent program ids are read once, before any new log rows are inserted, so
                    // entries added by this call do not mark each other as already sent.
                    List<string> allSendedProgramIds = programSendDAO.GetAllProgramSendLogProgramId(conn);
                    foreach (var sendModel in sendModels)
                    {
                        // The flag is "y" when ProgramId matches any logged id and "n" otherwise.
                        // Two models with the same new ProgramId both get "n".
                        if (allSendedProgramIds.Exists(x => sendModel.ProgramId == x))
                        {
                            sendModel.isProgramAlreadySend = "y";
                        }
                        else
                        {
                            sendModel.isProgramAlreadySend = "n";
                        }
                    }

                    // Rows are written 100 at a time. For 250 models, i takes the values 0, 100
                    // and 200, giving batches of 100, 100 and 50; an empty list writes nothing.
                    for (int i = 0; i < sendModels.Count(); i += 100)
                    {
                        programSendDAO.AddS(sendModels.Skip(i).Take(100).ToList(), conn);
                    }
                    transaction.Commit();
                    return true;
                }
            }
        }

        public void DeleteAllProgramSendLog()
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                using (DbTransaction transaction = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // This clears the entire send log, so the next SendScheduling marks every
                    // program "n".
                    programSendDAO.DeleteAllProgramSendLog(conn);
                    transaction.Commit();
                }
            }
        }
    }
}
