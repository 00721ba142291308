/*
 * Handles LED send jobs; each job ties a device to a program and carries a check state and a send
 * state. Jobs are added, checked or unchecked with a user and a time, deleted, and read back.
 * FindByDeviceId picks the job a device should play next and attaches the program and its Xml from
 * the program DAO. Each call opens its own connection, and multi-row writes share one
 * RepeatableRead transaction that is committed after the loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RendaDex.Media.IDAO;
using System.Data.Common;
using System.Data;
using RendaDex.Media.Model.DB;
using RendaDex.Media.DBDAO;

namespace RendaDex.Media.Service
{
    public class LEDSendService : BaseService
    {
        /// <summary>
        /// Both DAOs are fetched by name from GetDAO and are shared by all methods of an instance.
        /// </summary>
        private ILEDSendDAO leadDao;
        private ILEDProgramDAO programDAO;

        public LEDSendService()
        {
            leadDao = GetDAO("LEDSendDAO") as ILEDSendDAO;
            programDAO = GetDAO("LEDProgramDAO") as ILEDProgramDAO;
        }

        /// <summary>
        /// Counts the rows of table whose key column equals value. When the send DAO is a BaseDAO,
        /// its Field helper runs the "count(1)" query; otherwise the SQL text is built here. o
        /// starts at 0, so the result is 0 if neither branch sets it.
        /// </summary>
        public int GetCount(string table, string key, string value)
        {
            BaseDAO baseDAO = leadDao as BaseDAO;
            object o = 0;
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                if (baseDAO != null)
                {
                    o = baseDAO.Field(table, "count(1)", key, value, conn);
                }
                else
                {
                    // Each apostrophe in value is doubled so that it stays inside the quoted
                    // literal: "O'Neil" gives where name = 'O''Neil'. table and key are inserted
                    // as given.
                    string safeValue = value == null ? null : value.Replace("'", "''");
                    string sql = string.Format("select count(1) from {0} where {1} = '{2}'", table, key, safeValue);
                    o = DBUtility.DbHelper.ExecuteScalar(conn, CommandType.Text, sql);
                }
            }
            // Convert.ToInt32 turns a null scalar into 0.
            return Convert.ToInt32(o);
        }

        public bool RangeAdd(List<LEDSendModel> models)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                using (DbTransaction trans = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // All models go into one transaction in list order. An empty list still
                    // commits and returns true.
                    foreach (var model in models)
                    {
                        leadDao.Add(model, conn);
                    }
                    trans.Commit();
                    return true;
                }
            }
        }

        public bool Add(LEDSendModel model)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                using (DbTransaction trans = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    leadDao.Add(model, conn);
                    trans.Commit();
                    return true;
                }
            }
        }

        public List<LEDSendModel> FindByDateAndDeviceId(DateTime beginTime, DateTime endTime, string deviceId)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                return leadDao.FindByDateAndDeviceId(beginTime, endTime, deviceId, conn);
            }
        }

        public IList<LEDSendModel> Find(string sort, string direction, string filter)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                return leadDao.Find(sort, direction, filter, conn);
            }
        }

        /// <summary>
        /// Returns whatever the DAO yields for id, with no program attached, unlike FindByDeviceId.
        /// </summary>
        public LEDSendModel FindById(string id)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                return leadDao.FindById(id, conn);
            }
        }

        public bool UncheckByIds(List<string> ids, string userId, DateTime dateTime)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                using (DbTransaction trans = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // The same userId and dateTime are recorded on every id.
                    foreach (string item in ids)
                    {
                        leadDao.UncheckById(item, userId, dateTime, conn);
                    }
                    trans.Commit();
                    return true;
                }
            }
        }

        public bool CheckByIds(List<string> ids, string userId, DateTime dateTime)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                using (DbTransaction trans = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    foreach (string item in ids)
                    {
                        leadDao.CheckById(item, userId, dateTime, conn);
                    }
                    trans.Commit();
                    return true;
                }
            }
        }

        public bool DeleteByIds(List<string> ids)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                using (DbTransaction trans = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    foreach (string item in ids)
                    {
                        leadDao.DeleteById(item, conn);
                    }
                    trans.Commit();
                    return true;
                }
            }
        }

        /// <summary>
        /// Ids with no stored job are skipped, so the list can be shorter than ids; it keeps the
        /// order of ids.
        /// </summary>
        public List<LEDSendModel> FindById(List<string> ids)
        {
            List<LEDSendModel> models = new List<LEDSendModel>();
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                LEDSendModel model;
                foreach (string item in ids)
                {
                    model = leadDao.FindById(item, conn);
                    if (model != null)
                    {
                        models.Add(model);
                    }
                }
                return models;
            }
        }

        public LEDSendModel FindByDeviceId(string deviceId)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                List<LEDSendModel> models = new List<LEDSendModel>();
                // With no send DAO the list stays empty, and the method returns null.
                if (leadDao != null)
                {
                    models = leadDao.FindByDeviceId(deviceId, conn);
                }
                // Only jobs that are "checked" and still "unsent" qualify, sorted newest CheckTime
                // first. Of two such jobs checked at 09:00 and 10:00, the 10:00 one is returned.
                // If no job qualifies, the result is null.
                models = models.Where(m => m.CheckState == "checked" && m.SendState == "unsent").OrderByDescending(m => m.CheckTime).ToList();
                LEDSendModel send = models.FirstOrDefault();
                if (send != null)
                {
                    send.Program = programDAO.FindById(send.ProgramId, conn);
                    // Xml is fetched only when the program row exists, so a job whose program is
                    // gone comes back with Program null.
                    if (send.Program != null)
                    {
                        send.Program.Xml = programDAO.FindProgramContent(send.ProgramId, conn);
                    }
                }
                return send;
            }
        }

        public bool UpdateSendState(string id, string sendState)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                using (DbTransaction trans = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // sendState is stored as given. FindByDeviceId returns only jobs whose state
                    // is "unsent", so any other value removes the job from the next-to-play
                    // choice.
                    leadDao.UpdateSendState(id, sendState, conn);
                    trans.Commit();
                }
                // Commit happens inside the inner using, and true is returned after it; an
                // exception skips both.
                return true;
            }
        }
    }
}
