using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using RendaDex.DBUtility;

namespace RendaDex.Media.DBDAO
{
    /// <summary>
    /// Base of the DAOs: each call runs on the connection the service passes (and so inside the
    /// service's transaction). Rows map to a model's properties by column name.
    /// </summary>
    public class BaseDAO
    {
        /// <summary>
        /// One value from table: select p1 (e.g. "count(1)") where key = value.
        /// </summary>
        public object Field(string table, string p1, string key, string value, DbConnection conn)
        {
            string sql = string.Format("select {0} from `{1}` where `{2}` = @value", p1, table, key);
            return DbHelper.ExecuteScalar(conn, CommandType.Text, sql, P("@value", value));
        }

        protected static DbParameter P(string name, object value)
        {
            return DbHelper.MakeInParameter(name, value);
        }

        protected static int Execute(DbConnection conn, string sql, params DbParameter[] parms)
        {
            return DbHelper.ExecuteNonQuery(conn, CommandType.Text, sql, parms);
        }

        protected static object Scalar(DbConnection conn, string sql, params DbParameter[] parms)
        {
            return DbHelper.ExecuteScalar(conn, CommandType.Text, sql, parms);
        }

        protected static int Count(DbConnection conn, string sql, params DbParameter[] parms)
        {
            return Convert.ToInt32(Scalar(conn, sql, parms));
        }

        protected static List<string> Strings(DbConnection conn, string sql, params DbParameter[] parms)
        {
            List<string> result = new List<string>();
            using (DbDataReader reader = DbHelper.ExecuteReader(conn, CommandType.Text, sql, parms))
            {
                while (reader.Read())
                {
                    if (!reader.IsDBNull(0)) result.Add(Convert.ToString(reader.GetValue(0)));
                }
            }
            return result;
        }

        protected static List<T> Query<T>(DbConnection conn, string sql, params DbParameter[] parms) where T : new()
        {
            List<T> result = new List<T>();
            using (DbDataReader reader = DbHelper.ExecuteReader(conn, CommandType.Text, sql, parms))
            {
                PropertyInfo[] columns = new PropertyInfo[reader.FieldCount];
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    columns[i] = typeof(T).GetProperty(reader.GetName(i), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                }
                while (reader.Read())
                {
                    T item = new T();
                    for (int i = 0; i < columns.Length; i++)
                    {
                        PropertyInfo prop = columns[i];
                        if (prop == null || !prop.CanWrite || reader.IsDBNull(i)) continue;
                        Type type = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;
                        object value = reader.GetValue(i);
                        prop.SetValue(item, type.IsInstanceOfType(value) ? value : Convert.ChangeType(value, type), null);
                    }
                    result.Add(item);
                }
            }
            return result;
        }

        protected static T QueryOne<T>(DbConnection conn, string sql, params DbParameter[] parms) where T : new()
        {
            return Query<T>(conn, sql, parms).FirstOrDefault();
        }

        /// <summary>
        /// Inserts the named properties of model into table, one column each.
        /// </summary>
        protected static int Insert(DbConnection conn, string table, object model, params string[] columns)
        {
            string sql = string.Format("insert into `{0}` ({1}) values ({2})", table,
                string.Join(",", columns.Select(c => "`" + c + "`")), string.Join(",", columns.Select(c => "@" + c)));
            return Execute(conn, sql, Values(model, columns));
        }

        /// <summary>
        /// Updates the named properties of model in the row whose key column equals its key.
        /// </summary>
        protected static int Update(DbConnection conn, string table, object model, string key, params string[] columns)
        {
            string sql = string.Format("update `{0}` set {1} where `{2}` = @{2}", table,
                string.Join(",", columns.Select(c => "`" + c + "` = @" + c)), key);
            return Execute(conn, sql, Values(model, columns.Concat(new[] { key }).ToArray()));
        }

        private static DbParameter[] Values(object model, string[] columns)
        {
            return columns.Select(c => P("@" + c, model.GetType().GetProperty(c).GetValue(model, null))).ToArray();
        }

        /// <summary>
        /// "@p0,@p1,..." for the values, which are added to parms.
        /// </summary>
        protected static string InList(IEnumerable<string> values, List<DbParameter> parms, string prefix = "@in")
        {
            List<string> names = new List<string>();
            foreach (string value in values)
            {
                string name = prefix + parms.Count;
                parms.Add(P(name, value));
                names.Add(name);
            }
            return names.Count == 0 ? "null" : string.Join(",", names);
        }

        protected static string Where(string filter)
        {
            return string.IsNullOrWhiteSpace(filter) ? string.Empty : " where " + filter;
        }

        protected static string NewID()
        {
            return Guid.NewGuid().ToString("D");
        }
    }
}
