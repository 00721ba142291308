using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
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

        /// <summary>
        /// Writes every row of the memory table into the table of its TableName, one column each,
        /// then empties it, so that a memory table a service keeps starts empty at its next upload.
        /// </summary>
        protected static void Insert(DbConnection conn, DataTable table)
        {
            string[] columns = table.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray();
            string sql = string.Format("insert into `{0}` ({1}) values ({2})", table.TableName,
                string.Join(",", columns.Select(c => "`" + c + "`")), string.Join(",", columns.Select(c => "@" + c)));
            foreach (DataRow row in table.Rows)
            {
                Execute(conn, sql, columns.Select(c => P("@" + c, row[c])).ToArray());
            }
            table.Clear();
        }

        /// <summary>
        /// The name of the table of d's month among the tables made like the template table prefix.
        /// </summary>
        protected static string DateTable(string prefix, DateTime d)
        {
            return prefix + d.ToString("yyyyMM", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Makes table like the template table prefix unless it exists (so an existing table costs
        /// no DDL, which would end the caller's transaction).
        /// </summary>
        protected static bool CreateDateTable(DbConnection conn, string prefix, string table)
        {
            if (Count(conn, "select count(1) from information_schema.tables where table_schema = database() and table_name = @name", P("@name", table)) == 0)
            {
                Execute(conn, string.Format("create table if not exists `{0}` like `{1}`", table, prefix));
            }
            return true;
        }

        /// <summary>
        /// The month tables of prefix from start's month to end's, oldest first; the (empty)
        /// template table when there is none.
        /// </summary>
        protected static List<string> DateTables(DbConnection conn, string prefix, DateTime start, DateTime end)
        {
            string first = DateTable(prefix, start), last = DateTable(prefix, end);
            List<string> tables = Strings(conn, "select table_name from information_schema.tables where table_schema = database() and table_name regexp @pattern order by table_name",
                P("@pattern", "^" + prefix + "[0-9]{6}$")).Where(t => string.CompareOrdinal(t, first) >= 0 && string.CompareOrdinal(t, last) <= 0).ToList();
            return tables.Count == 0 ? new List<string> { prefix } : tables;
        }

        /// <summary>
        /// "(select ... union all select ...) alias": select, with {0} for the table, over each table.
        /// </summary>
        protected static string Union(List<string> tables, string select, string alias)
        {
            return "(" + string.Join(" union all ", tables.Select(t => string.Format(select, "`" + t + "`"))) + ") " + alias;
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
