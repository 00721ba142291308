using System;
using System.Configuration;
using System.Data;
using System.Data.Common;
using MySql.Data.MySqlClient;

namespace RendaDex.DBUtility
{
    /// <summary>
    /// The database provider: its factory makes connections, commands and parameters.
    /// </summary>
    public class DbProvider
    {
        public DbProviderFactory Factory { get; private set; }

        public DbProvider(DbProviderFactory factory)
        {
            Factory = factory;
        }
    }

    /// <summary>
    /// Database access shared by the services and the DAOs. The connection string is the
    /// appSetting "ConnectionString" of the running program's configuration (Web.config, or the
    /// .exe.config of the media server), e.g.
    /// server=127.0.0.1;port=3306;database=rendadex;user id=rendadex;password=...
    /// </summary>
    public static class DbHelper
    {
        private static readonly DbProvider provider = new DbProvider(MySqlClientFactory.Instance);

        public static DbProvider Provider
        {
            get { return provider; }
        }

        public static string ConnectionString
        {
            get { return ConfigurationManager.AppSettings["ConnectionString"]; }
        }

        private static DbCommand CreateCommand(DbConnection conn, CommandType cmdType, string cmdText, DbParameter[] parms)
        {
            if (conn.State != ConnectionState.Open)
            {
                conn.Open();
            }
            DbCommand cmd = conn.CreateCommand();
            cmd.CommandType = cmdType;
            cmd.CommandText = cmdText;
            if (parms != null)
            {
                foreach (DbParameter p in parms)
                {
                    if (p != null) cmd.Parameters.Add(p);
                }
            }
            return cmd;
        }

        public static int ExecuteNonQuery(DbConnection conn, CommandType cmdType, string cmdText, params DbParameter[] parms)
        {
            using (DbCommand cmd = CreateCommand(conn, cmdType, cmdText, parms))
            {
                int n = cmd.ExecuteNonQuery();
                cmd.Parameters.Clear();
                return n;
            }
        }

        public static object ExecuteScalar(DbConnection conn, CommandType cmdType, string cmdText, params DbParameter[] parms)
        {
            using (DbCommand cmd = CreateCommand(conn, cmdType, cmdText, parms))
            {
                object o = cmd.ExecuteScalar();
                cmd.Parameters.Clear();
                return o;
            }
        }

        public static DbDataReader ExecuteReader(DbConnection conn, CommandType cmdType, string cmdText, params DbParameter[] parms)
        {
            DbCommand cmd = CreateCommand(conn, cmdType, cmdText, parms);
            DbDataReader reader = cmd.ExecuteReader();
            // The values are sent with the command: the parameters may now join another one.
            cmd.Parameters.Clear();
            return reader;
        }

        /// <summary>
        /// An input parameter; a null value is sent as DBNull. The size is a hint only: values
        /// are not cut to it.
        /// </summary>
        public static DbParameter MakeInParameter(string name, DbType type, int size, object value)
        {
            DbParameter p = Provider.Factory.CreateParameter();
            p.ParameterName = name;
            p.DbType = type;
            p.Direction = ParameterDirection.Input;
            p.Value = value ?? DBNull.Value;
            return p;
        }

        /// <summary>
        /// An input parameter whose type follows its value.
        /// </summary>
        public static DbParameter MakeInParameter(string name, object value)
        {
            DbParameter p = Provider.Factory.CreateParameter();
            p.ParameterName = name;
            p.Value = value ?? DBNull.Value;
            return p;
        }
    }
}
