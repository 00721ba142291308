/*
 * Runs SQL upgrade statements one after another on a single connection.
 */
using System.Data;
using System.Data.Common;
using RendaDex.DBUtility;

namespace RendaDex.Media.Service
{
    public class UpgradeService : BaseService
    {

        public void ExecSql(string[] upgradeSqlArray)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                foreach (string sql in upgradeSqlArray)
                {
                    // Each statement runs on its own, outside any transaction. An exception is
                    // swallowed and the next statement still runs, so the caller is not told which
                    // statements failed.
                    try
                    {
                        DbHelper.ExecuteNonQuery(conn, CommandType.Text, sql);
                    }
                    catch
                    {
                    }
                }
            }
        }
    }

}
