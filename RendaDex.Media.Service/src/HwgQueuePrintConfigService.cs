/*
 * Reads, saves, deletes and enables queue print templates. Each public method opens its own
 * connection from BaseService, passes it to the DAO resolved in the constructor, and disposes it
 * on return. Save chooses between insert and update by whether the model already has an ID.
 * DeleteByID runs its deletes inside one transaction and commits only after the loop.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.Service
{
    /// <summary>
    /// Ticket print templates of the hospital guidance queues, kept in the database.
    /// </summary>
    public class HwgQueuePrintConfigService : BaseService
    {
        private IHwgQueuePrintConfigDAO printConfigDAO;

        public HwgQueuePrintConfigService() : base()
        {
            // Resolved once by name from BaseService; every method below calls through it.
            printConfigDAO = GetDAO("HwgQueuePrintConfigDAO") as IHwgQueuePrintConfigDAO;
        }

        public List<Queueprintconfig> FindAllSimple()
        {
            using (DbConnection conn = GetConnection())
            {
                conn.Open();
                return printConfigDAO.FindAllSimple(conn);
            }
        }

        public Queueprintconfig GetByID(string id)
        {
            using (DbConnection conn = GetConnection())
            {
                conn.Open();
                return printConfigDAO.GetByID(conn, id);
            }
        }

        /// <summary>
        /// A template without an ID is new: it gets one, handed back in id. T1 is the time saved.
        /// </summary>
        public bool Save(Queueprintconfig model, ref string id)
        {
            using (DbConnection conn = GetConnection())
            {
                conn.Open();
                // Stamped before the branch, so inserts and updates both record the save time.
                model.T1 = DateTime.Now;
                // A null or empty ID marks a new template; any other ID updates the existing row.
                if (string.IsNullOrEmpty(model.ID))
                {
                    model.ID = NewID();
                    printConfigDAO.Insert(conn, model);
                }
                else
                {
                    printConfigDAO.Update(conn, model);
                }
                id = model.ID;
                // Always true; a DAO failure reaches the caller as an exception instead.
                return true;
            }
        }

        public bool DeleteByID(List<string> ids)
        {
            using (DbConnection conn = GetConnection())
            {
                conn.Open();
                using (DbTransaction trans = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    foreach (var id in ids)
                    {
                        printConfigDAO.Delete(conn, id);
                    }
                    // Reached only after every delete has returned; an empty list commits nothing
                    // and still gives true.
                    trans.Commit();
                    return true;
                }
            }
        }

        /// <summary>
        /// The template becomes the one in use (N1 1), the others not.
        /// </summary>
        public bool Enabled(string id)
        {
            using (DbConnection conn = GetConnection())
            {
                conn.Open();
                printConfigDAO.Enable(conn, id);
                return true;
            }
        }
    }
}
