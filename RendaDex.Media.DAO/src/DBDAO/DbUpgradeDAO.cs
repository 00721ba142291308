using System.Data.Common;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.DBDAO
{
    /// <summary>
    /// The structure version (table dbupgrade, latest row first) and the account the upgrade
    /// scripts run under: all rights on the connected database, from any host.
    /// </summary>
    public class DbUpgradeDAO : BaseDAO, IDbUpgradeDAO
    {
        private const string User = "rdxupgrade";
        // 'localhost' as well, so that an anonymous account of that host does not take its place.
        private const string Account = "'" + User + "'@'%', '" + User + "'@'localhost'";

        public DbUpgradeModel GetCurrentDbVersion(DbConnection conn)
        {
            return QueryOne<DbUpgradeModel>(conn, "select `VersionName` from `dbupgrade` order by `Id` desc limit 1")
                ?? new DbUpgradeModel { VersionName = "0.0.0" };
        }

        /// <summary>
        /// Makes (or makes anew) the account with this password and returns its user name.
        /// </summary>
        public string CreateUser(string password, DbConnection conn)
        {
            Execute(conn, "create or replace user " + Account.Replace(",", " identified by @password,") + " identified by @password", P("@password", password));
            Execute(conn, "grant all on `" + conn.Database.Replace("`", "``") + "`.* to " + Account);
            return User;
        }

        public void DropUser(DbConnection conn)
        {
            Execute(conn, "drop user if exists " + Account);
        }

        public void ExecuteScript(string sql, DbConnection conn)
        {
            Execute(conn, sql);
        }
    }
}
