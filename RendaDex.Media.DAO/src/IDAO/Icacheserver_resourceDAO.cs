/*
 * Declares access to cacheserver_resource rows, keyed by csID and rsID: find or delete by either
 * id, insert, update, and fetch one row by both ids.
 */
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.IDAO
{
    public interface Icacheserver_resourceDAO
    {
        int Delete_csID(long csID, DbConnection conn);
        int Delete_rsID(long rsID, DbConnection conn);
        List<cacheserver_resource> Find_csID(long csID, DbConnection conn);
        List<cacheserver_resource> Find_rsID(long rsID, DbConnection conn);
        int Insert(cacheserver_resource model, DbConnection conn);
        /// <summary>
        /// The arguments come as rsID then csID, the reverse of the order in the name.
        /// </summary>
        cacheserver_resource TryGetBycsID_rsID(long rsID, long csID, DbConnection conn);
        int Update(cacheserver_resource model, DbConnection conn);
    }
}
