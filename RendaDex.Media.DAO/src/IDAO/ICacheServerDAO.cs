/*
 * Declares storage of cache servers: delete by ids, find with ip, port and name filters, insert,
 * read one by id, and update.
 */
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.IDAO
{
    public interface ICacheServerDAO
    {
        void DeleteByIDs(List<long> ids, DbConnection conn);
        List<CacheServerModel> FindAll(string ip, string port, string name, DbConnection conn);
        int Insert(CacheServerModel cacheServerModel, DbConnection conn);
        CacheServerModel TryGetByID(long id, DbConnection conn);
        int Update(CacheServerModel cacheServerModel, DbConnection conn);
    }
}
