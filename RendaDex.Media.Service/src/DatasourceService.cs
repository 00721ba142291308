/*
 * Wraps the datasource DAO in connection and transaction handling: each public method gets a
 * connection from the base class, opens it if needed and hands it to a single DAO call. Add, both
 * Delete overloads and Modify run between BeginTransaction at RepeatableRead and Commit, so Commit
 * is reached only when the DAO call returned; if it throws, the using blocks dispose the
 * uncommitted transaction and then the connection. FindById, FindPage and List read on the opened
 * connection without a transaction. Between calls the only state kept is the pair of DAO
 * references set in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model;
using System.Data;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.Service
{
    public class DatasourceService : BaseService
    {
        /// <summary>
        /// Resolved by name through GetDAO; the as-cast leaves the field null if the returned
        /// object does not implement the interface, and the failure then shows up at the first call
        /// that uses it.
        /// </summary>
        IDatasourceDAO datasourceDAO;
        IProgramDAO programDAO;

        public DatasourceService()
        {
            this.datasourceDAO = this.GetDAO("DatasourceDAO") as IDatasourceDAO;
            this.programDAO = this.GetDAO("ProgramDAO") as IProgramDAO;
        }

        public string Add(DatasourceModel model)
        {
            using (DbConnection connection = this.GetConnection())
            {
                // Opening only when not already open keeps the call valid whether GetConnection
                // returns a closed or an open connection.
                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }
                using (DbTransaction tran = connection.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // Defaults are filled only for a new record, so a caller-supplied Id keeps its
                    // Time and Status as given. Time is DateTime.Now.ToString(), so its text
                    // follows the current culture's default format.
                    if (string.IsNullOrEmpty(model.Id))
                    {
                        model.Id = this.NewID();
                        model.Time = DateTime.Now.ToString();
                        model.Status = "0";
                    }
                    // The method returns whatever id this DAO call yields.
                    string id = this.datasourceDAO.Add(model, connection);
                    tran.Commit();
                    return id;
                }
            }

        }

        public bool Delete(string id, string type)
        {
            using (DbConnection connection = this.GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }

                using (DbTransaction tran = connection.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    this.datasourceDAO.Delete(id, connection);
                    tran.Commit();
                    // Returns true whenever the delete does not throw; there is no false result.
                    return true;
                }
            }
        }

        public bool Delete(List<string> ids, string type)
        {
            using (DbConnection connection = this.GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }

                using (DbTransaction tran = connection.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    this.datasourceDAO.Delete(ids, connection);
                    tran.Commit();
                    return true;
                }
            }
           
        }

        public DatasourceModel FindById(string id)
        {
            using (DbConnection connection = this.GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }
                return this.datasourceDAO.FindById(id, connection);
            }
        }

        public bool Modify(DatasourceModel model)
        {

            using (DbConnection connection = this.GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }

                using (DbTransaction tran = connection.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    this.datasourceDAO.Modify(model, connection);
                    tran.Commit();
                    return true;
                }
            }
        }

        public IList<DatasourceModel> FindPage(int start, int limit, string sort, string direction, string filter, DbParameter[] parameters, out int count)
        {
            using (DbConnection connection = this.GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }
                // The count comes from its own query with the same filter and parameters, run
                // before the page query on the same connection.
                count = this.datasourceDAO.GetCount(connection, filter, parameters);
                return this.datasourceDAO.GetPage(start, limit, sort, direction, filter, parameters, connection);
            }
        }

        public IList<DatasourceModel> List()
        {
            using (DbConnection connection = this.GetConnection())
            {
                if (System.Data.ConnectionState.Open != connection.State)
                {
                    connection.Open();
                }

                return this.datasourceDAO.List(connection);
            }
        }

    }
}
