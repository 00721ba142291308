/*
 * Manages cache server records and the binding of players to a cache server, opening a fresh
 * connection for each call and passing it to DAOs obtained from the base service. Server records
 * go through cacheServerDAO. Bindings are stored through playerAttributeDAO as a player attribute
 * named "cacheserver" whose value is the server ID as text. Writes run inside a repeatable-read
 * transaction that commits only after the DAO calls return; an exception skips the commit, and the
 * using block disposes the uncommitted transaction.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Data;

using RendaDex.Media.Model.DB;
using RendaDex.Media.IDAO;

namespace RendaDex.Media.Service
{
    public class CacheServerService : BaseService
    {
        private ICacheServerDAO cacheServerDAO;
        private IPlayerAttributeDAO playerAttributeDAO;

        public CacheServerService()
        {
            // The `as` casts leave a field null when GetDAO returns an object of another type, so
            // a later call on that field would throw NullReferenceException.
            cacheServerDAO = GetDAO("CacheServerDAO") as ICacheServerDAO;
            playerAttributeDAO = GetDAO("PlayerAttributeDAO") as IPlayerAttributeDAO;
        }

        /// <summary>
        /// 按ID查询缓存服务器
        /// </summary>
        public CacheServerModel TryGetByID(long id)
        {
            CacheServerModel item = null;
            using (DbConnection conn = GetConnection())
            {
                // Open is called only when the connection is not already open, so a connection
                // GetConnection returns already open is used as is.
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }

                // Returns whatever the DAO gives; Save reads a null from this same DAO call as "no
                // such record".
                item = cacheServerDAO.TryGetByID(id, conn);
            }
            
            return item;
        }

        /// <summary>
        /// 保存缓存服务器数据
        /// </summary>
        public int Save(CacheServerModel cacheServerModel)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }

                int count = 0;
                using (DbTransaction transaction = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // Save is an upsert keyed on dbID: a null lookup leads to Insert, anything
                    // else to Update, and count is the row count the chosen DAO call reports.
                    if (cacheServerDAO.TryGetByID(cacheServerModel.dbID, conn) == null)
                    {//新建
                        count += cacheServerDAO.Insert(cacheServerModel, conn);
                    }
                    else
                    {//修改
                        count += cacheServerDAO.Update(cacheServerModel, conn);
                    }

                    transaction.Commit();
                    return count;
                }
            }
        }

        /// <summary>
        /// 按ID删除缓存服务器数据
        /// </summary>
        public bool Delete(List<long> ids)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }

                using (DbTransaction transaction = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // Returns true whenever DeleteByIDs and Commit finish without throwing,
                    // whatever number of rows matched; an empty ids list goes to the DAO as is.
                    cacheServerDAO.DeleteByIDs(ids, conn);

                    transaction.Commit();
                    return true;
                }
            }
        }

        /// <summary>
        /// 查询所有缓存服务器
        /// </summary>
        public List<CacheServerModel> FindAll(string ip, string port, string name)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }

                return cacheServerDAO.FindAll(ip,port,name,conn);
            }
        }

        /// <summary>
        /// 绑定缓存服务器
        /// </summary>
        public int Binding(List<string> playerIds, long cacheServerId)
        {
            DbTransaction transaction = null;
            int count = 0;
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }
                using (transaction = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    foreach (var playerId in playerIds)
                    {
                        // Finds the player's existing "cacheserver" attribute; null means none
                        // exists, so a new one is created, otherwise its value is rewritten.
                        PlayerAttributeModel playerAttri = playerAttributeDAO.FindByPlayerIdAndName(playerId, "cacheserver", conn);
                        if (playerAttri == null)
                        {
                            playerAttri = new PlayerAttributeModel();
                            playerAttri.Id = this.NewID();
                            playerAttri.PlayerId = playerId;
                            playerAttri.Name = "cacheserver";
                            // The server ID is stored as decimal text, e.g. 42 becomes "42", and
                            // the same ToString form is used for the comparison below.
                            playerAttri.Value = cacheServerId.ToString();
                            // Add counts as a success only when it returns a non-empty ID.
                            string pAttriId = playerAttributeDAO.Add(playerAttri, conn);
                            if (!string.IsNullOrEmpty(pAttriId))
                            {
                                count++;
                            }
                        }
                        else
                        { 
                            // A player already bound to this server is counted without a write:
                            // for cacheServerId 42 with player A unbound, B at "42" and C at "7",
                            // count is 3 if Add and Modify both succeed.
                            if(playerAttri.Value == cacheServerId.ToString())
                            {
                                count++;
                                continue;
                            }
                            playerAttri.Value = cacheServerId.ToString();
                            bool state = playerAttributeDAO.Modify(playerAttri, conn);
                            if (state)
                            {
                                count++;
                            }
                        }
                    }

                    // Commit runs only after the whole loop; an exception for any player skips it.
                    transaction.Commit();
                }
            }
            return count;
        }

        /// <summary>
        /// 解除缓存服务器绑定
        /// </summary>
        public int Unbinding(List<string> playerIds)
        {
            DbTransaction transaction = null;
            int count = 0;
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }
                using (transaction = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    foreach (var playerId in playerIds)
                    {
                        // Only players whose attribute the DAO reports as deleted are counted, so
                        // players with no binding add nothing.
                        bool b = playerAttributeDAO.DeleteByPlayerIdAndName(playerId, "cacheserver", conn);
                        if (b)
                        {
                            count++;
                        }
                    }
                    transaction.Commit();
                }
            }
            return count;
        }

        /// <summary>
        /// 获取播放端的已绑定的缓存服务器ID
        /// </summary>
        public PlayerAttributeModel GetBindingCacheServersByPlayerId(string playerId)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }
                // Callers read the bound server ID from the attribute's Value text; with no
                // binding this returns what the DAO gives for a missing row, which Binding treats
                // as null.
                PlayerAttributeModel playerAttri = playerAttributeDAO.FindByPlayerIdAndName(playerId, "cacheserver", conn);

                return playerAttri;
            }
        }

    }
}
