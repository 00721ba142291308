/*
 * Maintains records that link a cache server (csID) to a resource (rsID) through
 * Icacheserver_resourceDAO, with one fresh connection per call. Save inserts or updates a link
 * depending on whether one already exists. Update and the two Delete methods each run one DAO call
 * in a repeatable-read transaction and return the DAO's row count. The Find methods read by
 * server, by resource or by both without a transaction.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Data;
using RendaDex.Media.Model.DB;
using RendaDex.Media.IDAO;

namespace RendaDex.Media.Service
{
    public class cacheserver_resourceService:BaseService
    {
        private Icacheserver_resourceDAO cacheserver_resourceDAO;

        public cacheserver_resourceService()
        {
            // The `as` cast leaves the DAO field null if GetDAO returns an object of another type.
            cacheserver_resourceDAO = GetDAO("cacheserver_resourceDAO") as Icacheserver_resourceDAO;
        }

        /// <summary>
        /// 保存缓存服务器资源数据
        /// </summary>
        public int Save(cacheserver_resource model)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }

                int count = 0;

                // The lookup passes rsID first and csID second, the same order Find_csID_rsID
                // uses, and runs before the transaction begins.
                cacheserver_resource find = cacheserver_resourceDAO.TryGetBycsID_rsID(model.rsID, model.csID, conn);

                using (DbTransaction transaction = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // No match inserts, a match updates; count is the DAO's result for whichever
                    // call ran.
                    if (find == null)
                    {
                        count = cacheserver_resourceDAO.Insert(model, conn);
                    }
                    else
                    {
                        count = cacheserver_resourceDAO.Update(model, conn);
                    }

                    transaction.Commit();
                    return count;
                }
            }
        }

        /// <summary>
        /// 修改缓存服务器资源数据
        /// </summary>
        public int Update(cacheserver_resource model)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }


                using (DbTransaction transaction = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // No lookup comes first, so the DAO's count is the only sign of whether a row
                    // matched.
                    int count = cacheserver_resourceDAO.Update(model, conn);

                    transaction.Commit();
                    return count;
                }
            }
        }

        /// <summary>
        /// 按资源ID删除缓存服务器资源数据
        /// </summary>
        public int Delete_rsID(long rsID)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }

                using (DbTransaction transaction = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // Removes the links of one resource across all servers and returns the DAO's
                    // count.
                    int count = cacheserver_resourceDAO.Delete_rsID(rsID, conn);

                    transaction.Commit();
                    return count;
                }
            }
        }

        /// <summary>
        /// 按服务器ID删除缓存服务器资源数据
        /// </summary>
        public int Delete_csID(long csID)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }

                using (DbTransaction transaction = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // Removes every link of one server and returns the DAO's count.
                    int count = cacheserver_resourceDAO.Delete_csID(csID, conn);

                    transaction.Commit();
                    return count;
                }
            }
        }

        /// <summary>
        /// 按资源ID查询缓存服务器资源数据
        /// </summary>
        public List<cacheserver_resource> Find_rsID(long rsID)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }

                // Read without a transaction; returns the DAO's list for the resource.
                return cacheserver_resourceDAO.Find_rsID(rsID, conn);
            }
        }

        /// <summary>
        /// 按服务器ID查询缓存服务器资源数据
        /// </summary>
        public List<cacheserver_resource> Find_csID(long csID)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }

                return cacheserver_resourceDAO.Find_csID(csID, conn);
            }
        }

        /// <summary>
        /// 按服务器ID和资源ID查询缓存服务器资源数据
        /// </summary>
        public cacheserver_resource Find_csID_rsID(long csID,long rsID)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }

                // Arguments are passed as rsID then csID, the reverse of this method's own
                // parameter order, matching the call in Save.
                return cacheserver_resourceDAO.TryGetBycsID_rsID(rsID, csID, conn);
            }
        }
    }
}
