using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using RendaDex.DBUtility;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.BLL;

namespace RendaDex.Media.DBDAO
{
    /// <summary>
    /// Table maintenance of the connected database (MySQL's CHECK, REPAIR and OPTIMIZE TABLE).
    /// The table lists come already quoted ("`a`,`b`") and the patterns already checked by the caller.
    /// </summary>
    public class DatabaseDAO : BaseDAO, IDatabaseDAO
    {
        public string GetBaseDir(DbConnection conn)
        {
            return Convert.ToString(Scalar(conn, "select @@basedir"));
        }

        public List<string> GetAllTable(DbConnection conn, string database)
        {
            return Strings(conn, "select table_name from information_schema.tables where table_schema = @db and table_type = 'BASE TABLE' order by table_name", P("@db", database));
        }

        /// <summary>
        /// The tables whose check did not end OK.
        /// </summary>
        public List<string> CheckTable(DbConnection conn, string tableNameStr, string pattern)
        {
            if (string.IsNullOrEmpty(tableNameStr)) return new List<string>();
            return Run(conn, "check table " + tableNameStr + " " + pattern).Where(t => !t.OperationResult).Select(t => t.TableName).ToList();
        }

        public List<TableStatusModel> RepairTable(DbConnection conn, string tableNameStr, string pattern)
        {
            return Run(conn, "repair table " + tableNameStr + " " + pattern);
        }

        public List<TableStatusModel> OptimizeTable(DbConnection conn, string tableNameStr)
        {
            return Run(conn, "optimize table " + tableNameStr);
        }

        /// <summary>
        /// One status per table from the rows (Table, Op, Msg_type, Msg_text) of a maintenance
        /// statement: failed when a row is an error or the status is other than OK / up to date.
        /// </summary>
        private static List<TableStatusModel> Run(DbConnection conn, string sql)
        {
            var result = new List<TableStatusModel>();
            using (DbDataReader reader = DbHelper.ExecuteReader(conn, CommandType.Text, sql))
            {
                while (reader.Read())
                {
                    string table = Convert.ToString(reader["Table"]);
                    table = table.Substring(table.IndexOf('.') + 1);
                    string type = Convert.ToString(reader["Msg_type"]), text = Convert.ToString(reader["Msg_text"]);
                    TableStatusModel status = result.FirstOrDefault(t => t.TableName == table);
                    if (status == null)
                    {
                        status = new TableStatusModel { TableName = table, Status = text, OperationResult = true };
                        result.Add(status);
                    }
                    if (type == "error" || (type == "status" && text != "OK" && text != "Table is already up to date"))
                    {
                        status.OperationResult = false;
                    }
                    if (type == "status" || type == "error") status.Status = text;
                }
            }
            return result;
        }
    }
}
