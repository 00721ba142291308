/*
 * Stores player logs in one table per month, each made from the log template, and reads them back
 * across however many month tables a range covers. Writers get a table name from a date, create
 * the table when needed, fill a DataTable shaped like log and insert it in one call. Readers union
 * the month tables under one where clause, join player names, and page the rows or group them in
 * memory.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.DBDAO
{
    /// <summary>
    /// Player logs, one table a month (log + yyyyMM, made like the template table log). Find and
    /// FindPage read the months of their range; type, when given, keeps one item type.
    /// </summary>
    public class LogsDAO : BaseDAO, ILogsDAO
    {
        private const string Template = "log";

        /// <summary>
        /// LogDate comes back as text in yyyy-MM-dd HH:mm:ss form, and item is read into Url.
        /// </summary>
        private const string Columns = "l.`deviceID` as DeviceId, l.`programID` as ProgramId, p.`Name` as PlayerName, date_format(l.`logdate`, '%Y-%m-%d %H:%i:%s') as LogDate, "
            + "l.`category` as Category, l.`item` as Url, l.`itemtype` as Type, l.`len` as Len";

        public string TableName(DateTime d)
        {
            return DateTable(Template, d);
        }

        public DataTable NewMemoryTable(string tableName)
        {
            // Column names and types follow the log table, so the filled table can go straight to
            // Insert.
            DataTable table = new DataTable(tableName);
            table.Columns.Add("logdate", typeof(DateTime));
            table.Columns.Add("category", typeof(string));
            table.Columns.Add("itemtype", typeof(string));
            table.Columns.Add("programID", typeof(string));
            table.Columns.Add("item", typeof(string));
            table.Columns.Add("len", typeof(long));
            table.Columns.Add("deviceID", typeof(string));
            return table;
        }

        public bool CreateTable(string tableName, DbConnection cn)
        {
            return CreateDateTable(cn, Template, tableName);
        }

        public void Insert(DataTable table, DbConnection cn)
        {
            Insert(cn, table);
        }

        /// <summary>
        /// Per player (name, hardware JSON) of its latest hardwareinfo line.
        /// </summary>
        public List<Tuple<string, string>> FindHardwareInfo(List<string> deviceIds, DbConnection cn)
        {
            var parms = new List<DbParameter>();
            // The same where text is used in every month's branch of the union, so one parameter
            // list serves all of them.
            string where = "`category` = 'hardwareinfo' and `deviceID` in (" + InList(deviceIds, parms) + ")";
            // MinValue to MaxValue takes every month table, and the inner join drops devices that
            // have no player row.
            List<LogModel> rows = Query<LogModel>(cn, "select l.`deviceID` as DeviceId, p.`Name` as PlayerName, l.`item` as Url from "
                + Union(DateTables(cn, Template, DateTime.MinValue, DateTime.MaxValue), "select * from {0} where " + where, "l")
                + " join `player` p on p.`DeviceId` = l.`deviceID` order by l.`logdate` desc", parms.ToArray());
            // Rows arrive newest first and GroupBy keeps that order inside each group, so First is
            // the latest line. For example, lines at 09:00 and 10:00 for one player give the 10:00
            // item.
            return rows.GroupBy(r => r.DeviceId).Select(g => Tuple.Create(g.First().PlayerName, g.First().Url)).ToList();
        }

        private static string From(List<string> deviceIds, string type, DateTime start, DateTime end, List<DbParameter> parms, DbConnection cn)
        {
            // Both ends are inclusive, and DateTables is given the same range to pick the month
            // tables.
            string where = "`deviceID` in (" + InList(deviceIds, parms) + ") and `logdate` >= @start and `logdate` <= @end";
            parms.Add(P("@start", start));
            parms.Add(P("@end", end));
            if (!string.IsNullOrEmpty(type))
            {
                where += " and `itemtype` = @type";
                parms.Add(P("@type", type));
            }
            // The left join keeps log lines whose player is gone, with PlayerName null.
            return Union(DateTables(cn, Template, start, end), "select * from {0} where " + where, "l") + " left join `player` p on p.`DeviceId` = l.`deviceID`";
        }

        public List<LogModel> Find(List<string> deviceIds, string type, DateTime start, DateTime end, DbConnection cn)
        {
            var parms = new List<DbParameter>();
            return Query<LogModel>(cn, "select " + Columns + " from " + From(deviceIds, type, start, end, parms, cn) + " order by l.`logdate`", parms.ToArray());
        }

        public List<LogModel> FindPage(List<string> deviceIds, string type, DateTime startDate, DateTime endDate, int start, int limit, out int totalCount, DbConnection cn)
        {
            var parms = new List<DbParameter>();
            string from = From(deviceIds, type, startDate, endDate, parms, cn);
            // The count runs before @offset and @limit are added; the page query then reuses the
            // same from text and parameters.
            totalCount = Count(cn, "select count(1) from " + from, parms.ToArray());
            parms.Add(P("@offset", start));
            parms.Add(P("@limit", limit));
            return Query<LogModel>(cn, "select " + Columns + " from " + from + " order by l.`logdate` limit @offset, @limit", parms.ToArray());
        }

        public int GetAllRecordCount(DbConnection cn)
        {
            return Count(cn, "select count(1) from " + Union(DateTables(cn, Template, DateTime.MinValue, DateTime.MaxValue), "select 1 from {0}", "l"));
        }
    }
}
