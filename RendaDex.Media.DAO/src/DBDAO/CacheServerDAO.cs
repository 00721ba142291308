/*
 * Keeps cache server entries in MySQL, keyed by the numeric dbID. Insert and Update write the same
 * Columns, and Insert also writes the dbID taken from the model. FindAll treats each empty filter
 * as no filter.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.DBDAO
{
    /// <summary>
    /// Cache servers (table cacheserver, keyed by dbID). FindAll filters by the parts of ip, port
    /// and name that are given.
    /// </summary>
    public class CacheServerDAO : BaseDAO, ICacheServerDAO
    {
        private static readonly string[] Columns = { "Name", "Ip", "Port", "LastModifiedUser", "LastModifiedTime" };

        public void DeleteByIDs(List<long> ids, DbConnection conn)
        {
            var parms = new List<DbParameter>();
            // The long ids are turned into strings for InList.
            Execute(conn, "delete from `cacheserver` where `dbID` in (" + InList(ids.Select(i => i.ToString()), parms) + ")", parms.ToArray());
        }

        public List<CacheServerModel> FindAll(string ip, string port, string name, DbConnection conn)
        {
            // Nulls become empty strings, because "@ip = ''" with a null would be unknown and drop
            // every row. Ip and name match anywhere in the text, while port must match whole, so
            // the name "edge" finds "edge-2".
            return Query<CacheServerModel>(conn, "select * from `cacheserver` where (@ip = '' or `Ip` like concat('%',@ip,'%'))"
                + " and (@port = '' or `Port` = @port) and (@name = '' or `Name` like concat('%',@name,'%')) order by `Name`",
                P("@ip", ip ?? ""), P("@port", port ?? ""), P("@name", name ?? ""));
        }

        public int Insert(CacheServerModel cacheServerModel, DbConnection conn)
        {
            return Insert(conn, "cacheserver", cacheServerModel, new[] { "dbID" }.Concat(Columns).ToArray());
        }

        public CacheServerModel TryGetByID(long id, DbConnection conn)
        {
            return QueryOne<CacheServerModel>(conn, "select * from `cacheserver` where `dbID` = @id", P("@id", id));
        }

        public int Update(CacheServerModel cacheServerModel, DbConnection conn)
        {
            return Update(conn, "cacheserver", cacheServerModel, "dbID", Columns);
        }
    }
}
