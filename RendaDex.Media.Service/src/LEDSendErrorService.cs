/*
 * Records LED send errors and reads or removes them through the LEDSendErrorDAO, opening a fresh
 * connection for each call. Writes run in a RepeatableRead transaction, so DeleteByIds commits
 * only after every id has been passed to DeleteById.
 */
using System;
using System.Collections.Generic;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB;
using System.Data;
using System.Data.Common;

namespace RendaDex.Media.Service
{
    public class LEDSendErrorService : BaseService
    {
        private ILEDSendErrorDAO ledDao;

        public LEDSendErrorService()
        {
            ledDao = GetDAO("LEDSendErrorDAO") as ILEDSendErrorDAO;
        }

        public bool Add(LedSendErrorModel model)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                using( DbTransaction trans = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // Even a single insert is wrapped in a transaction, and the method always
                    // reports true. A failing Add throws before Commit instead of returning false.
                    ledDao.Add(model, conn);
                    trans.Commit();
                    return true;
                }
            }
        }

        public IList<LedSendErrorModel> Find()
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }

                return ledDao.Find(conn);
            }
        }

        /// <summary>
        /// How date is matched against stored rows is left to the DAO's FindByDate.
        /// </summary>
        public IList<LedSendErrorModel> FindByDate(DateTime date)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }

                return ledDao.FindByDate(date, conn);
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
                    // Ids are deleted one at a time in list order. An empty list commits an empty
                    // transaction and still returns true.
                    foreach (var id in ids)
                    {
                        ledDao.DeleteById(id, conn);
                    }
                    trans.Commit();
                    return true;
                }
            }
        }
    }
}
