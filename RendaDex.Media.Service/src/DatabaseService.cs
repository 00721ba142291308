/*
 * Performs database maintenance: finding the server's base directory, checking, repairing and
 * optimizing tables, each on a fresh connection through IDatabaseDAO. Checking and optimizing
 * first build one comma-separated string of backtick-quoted table names and hand it to the DAO.
 * That list is every table in the database named in the connection string or, for optimizing, a
 * caller-supplied list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Common;

using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.BLL;
using RendaDex.Media.IDAO;
using RendaDex.Media.Constant;
using RendaDex.Media.CommonLibrary;


namespace RendaDex.Media.Service
{
    public class DatabaseService:BaseService
    {
        private IDatabaseDAO dao;

        public DatabaseService()
        {
            dao = GetDAO("DatabaseDAO") as IDatabaseDAO;
        }

        /// <summary>
        /// 获取MySql目录
        /// </summary>
        public string GetBaseDir(out string connStr)
        {
            using (DbConnection conn = GetConnection())
            {
                // The connection string goes back through connStr together with the directory,
                // read before Open, which drops the password from it.
                connStr = conn.ConnectionString;
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }
                return dao.GetBaseDir(conn);
            }
        }

        /// <summary>
        /// 检测数据库中的所有表
        /// </summary>
        public List<string> CheckAllTable(string pattern = "")
        {
            List<string> tables = null;
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }

                // The database name is parsed from this connection's string, so the table list
                // covers only the database this connection targets.
                ConnectionStringModel connstrModel = CommonMethod.ParseConnectionString(conn.ConnectionString);
                List<string> tableNames = dao.GetAllTable(conn, connstrModel.Database);
                string tableNameStr = "";
                foreach (var sb in tableNames)
                {
                    // Names are wrapped in backticks as they come, e.g. tables a and b give
                    // "`a`,`b`," and TrimEnd then drops the final comma; no tables leave an empty
                    // string.
                    tableNameStr += "`" + sb + "`,"; 
                }

                tables = dao.CheckTable(conn, tableNameStr.TrimEnd(','),pattern);
            }
            return tables;
        }

        /// <summary>
        /// 修复数据库中的所有表
        /// </summary>
        public List<TableStatusModel> RepairTable(string tableNameStr, string pattern = "")
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }
                // tableNameStr goes to the DAO exactly as the caller built it; no quoting is added
                // here.
                return dao.RepairTable(conn, tableNameStr, pattern);
            }
        }

        /// <summary>
        /// 优化数据库中的表
        /// </summary>
        public List<TableStatusModel> OptimizeTable(string type, string nameStr)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }

                List<string> tables = new List<string>();

                // type "all" in any letter case selects every table; otherwise nameStr must be
                // non-null, since Split is called on it.
                if (!string.IsNullOrWhiteSpace(type) && type.ToLower() == "all")
                {
                    ConnectionStringModel connstrModel = CommonMethod.ParseConnectionString(conn.ConnectionString);
                    tables = dao.GetAllTable(conn, connstrModel.Database);
                }
                else
                {
                    tables = nameStr.Split(',').ToList();
                }

                string tableNameStr = "";
                foreach (var sb in tables)
                {
                    // Each name is trimmed and any backtick inside it is doubled before quoting,
                    // so " a`b " becomes "`a``b`".
                    tableNameStr += "`" + sb.Trim().Replace("`", "``") + "`,";
                }

                return dao.OptimizeTable(conn, tableNameStr.TrimEnd(','));
            }
        }
    }
}
