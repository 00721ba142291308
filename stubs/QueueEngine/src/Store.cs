// Stand-in for the queue engine (Queue.Engine.API / Queue.Helper), an outside product: its data
// is kept in the project's MariaDB database, in the engine's own tables (queue* in schema.sql).
// Store maps the engine's row types to those tables: one column per property.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MySql.Data.MySqlClient;

namespace Queue.Engine.API
{
    internal class Store : IDisposable
    {
        private readonly MySqlConnection conn;

        public Store(string connectionString)
        {
            conn = new MySqlConnection(connectionString);
            conn.Open();
        }

        private MySqlCommand Command(string sql, object[] args)
        {
            var cmd = new MySqlCommand(sql, conn);
            for (int i = 0; i < args.Length; i++)
                cmd.Parameters.AddWithValue("@p" + i, args[i] ?? DBNull.Value);
            return cmd;
        }

        private static PropertyInfo[] Props(Type t)
        {
            return t.GetProperties().Where(p => p.CanWrite && p.GetIndexParameters().Length == 0).ToArray();
        }

        /// <summary>Rows of T from sql, whose values are @p0, @p1, ... in args.</summary>
        public List<T> Query<T>(string sql, params object[] args) where T : new()
        {
            var list = new List<T>();
            using (var cmd = Command(sql, args))
            using (var r = cmd.ExecuteReader())
            {
                var props = Props(typeof(T));
                while (r.Read())
                {
                    var item = new T();
                    for (int i = 0; i < r.FieldCount; i++)
                    {
                        var p = props.FirstOrDefault(o => o.Name.Equals(r.GetName(i), StringComparison.OrdinalIgnoreCase));
                        if (p == null || r.IsDBNull(i)) continue;
                        var type = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
                        p.SetValue(item, type == typeof(byte[]) ? r.GetValue(i) : Convert.ChangeType(r.GetValue(i), type));
                    }
                    list.Add(item);
                }
            }
            return list;
        }

        public T One<T>(string sql, params object[] args) where T : class, new()
        {
            return Query<T>(sql, args).FirstOrDefault();
        }

        public int Scalar(string sql, params object[] args)
        {
            using (var cmd = Command(sql, args))
            {
                var o = cmd.ExecuteScalar();
                return o == null || o == DBNull.Value ? 0 : Convert.ToInt32(o);
            }
        }

        public int Execute(string sql, params object[] args)
        {
            using (var cmd = Command(sql, args))
                return cmd.ExecuteNonQuery();
        }

        /// <summary>Tables are named after the row's type; a type named xRow writes table x.</summary>
        private static string Table(object item)
        {
            string name = item.GetType().Name;
            return name.EndsWith("Row") ? name.Substring(0, name.Length - 3) : name;
        }

        public void Insert(object item)
        {
            var props = Props(item.GetType());
            string sql = string.Format("insert into `{0}` ({1}) values ({2})", Table(item),
                string.Join(",", props.Select(p => "`" + p.Name + "`")),
                string.Join(",", props.Select((p, i) => "@p" + i)));
            Execute(sql, props.Select(p => p.GetValue(item)).ToArray());
        }

        /// <summary>Writes every column of the row whose key column holds the item's key.</summary>
        public int Update(object item, string key)
        {
            var props = Props(item.GetType()).Where(p => p.Name != key).ToList();
            var args = props.Select(p => p.GetValue(item)).ToList();
            args.Add(item.GetType().GetProperty(key).GetValue(item));
            string sql = string.Format("update `{0}` set {1} where `{2}`=@p{3}", Table(item),
                string.Join(",", props.Select((p, i) => "`" + p.Name + "`=@p" + i)), key, props.Count);
            return Execute(sql, args.ToArray());
        }

        /// <summary>Updates the row of the item's key, or inserts it when there is none.</summary>
        public void Save(object item, string key)
        {
            if (Update(item, key) == 0) Insert(item);
        }

        /// <summary>One page of T rows matching where (its values @p0...), and the count of all.</summary>
        public Helper.SearchModel<T> Page<T>(string where, Helper.SearchPageInfo info, params object[] args) where T : new()
        {
            return Page<T>("`" + typeof(T).Name + "`", where, info, args);
        }

        /// <summary>The same, of the rows that from (a table or a query in brackets with a name) gives.</summary>
        public Helper.SearchModel<T> Page<T>(string table, string where, Helper.SearchPageInfo info, params object[] args) where T : new()
        {
            var model = new Helper.SearchModel<T>();
            model.Total = Scalar(string.Format("select count(*) from {0} where 1=1 {1}", table, where), args);
            string order = info == null || string.IsNullOrEmpty(info.OrderBy) ? "" : " order by " + info.OrderBy;
            long size = info == null ? int.MaxValue : info.PageSize;
            long start = info == null ? 0 : Math.Max(info.PageIndex - 1, 0) * size; // page 0 and page 1 are both the first page
            model.Objs = Query<T>(string.Format("select * from {0} where 1=1 {1}{2} limit {3},{4}", table, where, order, start, size), args);
            return model;
        }

        public void Dispose()
        {
            conn.Dispose();
        }
    }
}
