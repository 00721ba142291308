// Stand-in for the hospital guidance system (HWG) server libraries: its models, data access (DAL),
// business logic (BLL), call interface and common code. No package serves them. Only the members
// the web calls; the data is kept in the project's MariaDB, in the hwg_* tables of its schema
// (appSetting ConnectionString).
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using MySql.Data.MySqlClient;

namespace WIT120.HWG.Server.Common
{
    internal static class Db
    {
        private static DbConnection Open()
        {
            var conn = new MySqlConnection(ConfigurationManager.AppSettings["ConnectionString"]);
            conn.Open();
            return conn;
        }

        private static DbCommand Command(DbConnection conn, string sql, object[] values)
        {
            DbCommand cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            for (int i = 0; i < values.Length; i++)
            {
                cmd.Parameters.Add(new MySqlParameter("@p" + i, values[i] ?? DBNull.Value));
            }
            return cmd;
        }

        /// <summary>Runs sql with the values as @p0, @p1, ...; the rows affected.</summary>
        public static int Execute(string sql, params object[] values)
        {
            using (DbConnection conn = Open())
            {
                return Command(conn, sql, values).ExecuteNonQuery();
            }
        }

        public static object Scalar(string sql, params object[] values)
        {
            using (DbConnection conn = Open())
            {
                object o = Command(conn, sql, values).ExecuteScalar();
                return o is DBNull ? null : o;
            }
        }

        /// <summary>The rows as T, each column into the property of its name.</summary>
        public static List<T> Query<T>(string sql, params object[] values) where T : new()
        {
            var list = new List<T>();
            using (DbConnection conn = Open())
            using (DbDataReader r = Command(conn, sql, values).ExecuteReader())
            {
                while (r.Read())
                {
                    T item = new T();
                    for (int i = 0; i < r.FieldCount; i++)
                    {
                        var prop = typeof(T).GetProperty(r.GetName(i), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                        if (prop == null || !prop.CanWrite || r.IsDBNull(i)) continue;
                        Type t = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;
                        prop.SetValue(item, Convert.ChangeType(r.GetValue(i), t), null);
                    }
                    list.Add(item);
                }
            }
            return list;
        }

        /// <summary>"(@pN, @pN+1, ...)" for the values, added to parms.</summary>
        public static string In(IEnumerable<string> values, List<object> parms)
        {
            var names = new List<string>();
            foreach (string v in values)
            {
                names.Add("@p" + parms.Count);
                parms.Add(v);
            }
            return names.Count == 0 ? "(null)" : "(" + string.Join(",", names) + ")";
        }

        public static string NewID()
        {
            return Guid.NewGuid().ToString();
        }
    }
}
