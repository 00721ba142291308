/*
 * Keeps the link rows between cache servers and resources. It can find or delete them by either
 * side, insert a pair with its status, look up one pair, and change a pair's status.
 */
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.DBDAO
{
    /// <summary>
    /// Resources synchronised to cache servers (table cacheserver_resource, keyed by csID and rsID).
    /// </summary>
    public class cacheserver_resourceDAO : BaseDAO, Icacheserver_resourceDAO
    {
        /// <summary>
        /// Removes every link of the cache server and returns the result of Execute.
        /// </summary>
        public int Delete_csID(long csID, DbConnection conn)
        {
            return Execute(conn, "delete from `cacheserver_resource` where `csID` = @csID", P("@csID", csID));
        }

        public int Delete_rsID(long rsID, DbConnection conn)
        {
            return Execute(conn, "delete from `cacheserver_resource` where `rsID` = @rsID", P("@rsID", rsID));
        }

        public List<cacheserver_resource> Find_csID(long csID, DbConnection conn)
        {
            return Query<cacheserver_resource>(conn, "select * from `cacheserver_resource` where `csID` = @csID", P("@csID", csID));
        }

        public List<cacheserver_resource> Find_rsID(long rsID, DbConnection conn)
        {
            return Query<cacheserver_resource>(conn, "select * from `cacheserver_resource` where `rsID` = @rsID", P("@rsID", rsID));
        }

        public int Insert(cacheserver_resource model, DbConnection conn)
        {
            // Only the csID, rsID and Status columns are written.
            return Insert(conn, "cacheserver_resource", model, "csID", "rsID", "Status");
        }

        /// <summary>
        /// Takes rsID before csID, the reverse of its name, so callers must pass them in this
        /// order.
        /// </summary>
        public cacheserver_resource TryGetBycsID_rsID(long rsID, long csID, DbConnection conn)
        {
            return QueryOne<cacheserver_resource>(conn, "select * from `cacheserver_resource` where `csID` = @csID and `rsID` = @rsID", P("@csID", csID), P("@rsID", rsID));
        }

        public int Update(cacheserver_resource model, DbConnection conn)
        {
            // Only Status changes; the csID and rsID pair picks the row.
            return Execute(conn, "update `cacheserver_resource` set `Status` = @Status where `csID` = @csID and `rsID` = @rsID",
                P("@Status", model.Status), P("@csID", model.csID), P("@rsID", model.rsID));
        }
    }
}
