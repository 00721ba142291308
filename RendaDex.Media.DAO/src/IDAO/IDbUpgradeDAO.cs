/*
 * Declares the database upgrade operations: reading the current schema version, creating and
 * dropping a user, and running raw SQL, each on a connection the caller supplies.
 */
using System.Data.Common;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.IDAO
{
    public interface IDbUpgradeDAO
    {
        DbUpgradeModel GetCurrentDbVersion(DbConnection conn);
        string CreateUser(string password, DbConnection conn);
        void DropUser(DbConnection conn);
        void ExecuteScript(string sql, DbConnection conn);
    }
}
