/*
 * Builds and runs MySQL reads over face-recognition logs that are split across month tables. It
 * also provides the in-memory table and month-table creation used for writing them. Every query
 * goes through From, which binds the device, date and optional type, item and age filters into a
 * shared parameter list. From then unions the month tables covering the range under the alias f
 * and left-joins the player by DeviceId as p. The public Find, FindPage and Count methods format
 * that source into a select held in a constant, so a page and its total always filter alike. Each
 * call needs a fresh parameter list, since From and Page append to it in turn.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.DBDAO
{
    /// <summary>
    /// Face-recognition logs, one table a month (facelog + yyyyMM, made like the template table
    /// facelog). Gender 0 counts as a woman, any other code as a man; the age is AgeString's
    /// leading number. type, when given, keeps one item type; resources, when given, those items.
    /// </summary>
    public class FaceLogDAO : BaseDAO, IFaceLogDAO
    {
        private const string Template = "facelog";

        /// <summary>
        /// sum over a MySQL comparison adds 1 per true row, so ManCount counts rows whose Gender is
        /// not 0 and WomanCount those whose Gender is 0. A row with a null Gender counts in Total
        /// only, since both comparisons are null and sum skips nulls.
        /// </summary>
        private const string Counts = "count(1) as Total, sum(f.`Gender` <> 0) as ManCount, sum(f.`Gender` = 0) as WomanCount";

        /// <summary>
        /// The same three counts under the Count1, Count2 and Count3 names that StatModel takes, in
        /// the same all, men, women order.
        /// </summary>
        private const string StatCounts = "count(1) as Count1, sum(f.`Gender` <> 0) as Count2, sum(f.`Gender` = 0) as Count3";

        public string TableName(DateTime logdate)
        {
            return DateTable(Template, logdate);
        }

        /// <summary>
        /// One column per log field, all typed as string except logdate, which is DateTime; Insert
        /// hands such a table, once filled, on to the base insert with the connection.
        /// </summary>
        public DataTable NewMemoryTable(string tableName)
        {
            DataTable table = new DataTable(tableName);
            table.Columns.Add("id", typeof(string));
            table.Columns.Add("logdate", typeof(DateTime));
            table.Columns.Add("category", typeof(string));
            table.Columns.Add("programId", typeof(string));
            table.Columns.Add("itemType", typeof(string));
            table.Columns.Add("item", typeof(string));
            table.Columns.Add("gender", typeof(string));
            table.Columns.Add("ageString", typeof(string));
            table.Columns.Add("batchNo", typeof(string));
            table.Columns.Add("deviceId", typeof(string));
            return table;
        }

        public bool CreateTable(string tableName, DbConnection conn)
        {
            return CreateDateTable(conn, Template, tableName);
        }

        public void Insert(DataTable table, DbConnection conn)
        {
            Insert(conn, table);
        }

        /// <summary>
        /// The rows of the players from startDate to endDate over the month tables, as f, with
        /// their player as p; minAge is null for no age filter.
        /// </summary>
        private static string From(DbConnection conn, List<DbParameter> parms, List<string> deviceIds, DateTime startDate, DateTime endDate,
            string type = null, List<string> resources = null, int? minAge = null, int? maxAge = null)
        {
            // The same where text goes into each month table's select, so every part of the union
            // shares these parameters rather than adding new ones.
            string where = "`DeviceId` in (" + InList(deviceIds, parms) + ") and `LogDate` >= @startDate and `LogDate` <= @endDate";
            parms.Add(P("@startDate", startDate));
            parms.Add(P("@endDate", endDate));
            if (!string.IsNullOrEmpty(type))
            {
                where += " and `ItemType` = @type";
                parms.Add(P("@type", type));
            }
            if (resources != null && resources.Count > 0)
            {
                where += " and `Item` in (" + InList(resources, parms, "@res") + ")";
            }
            // Public callers pass int values, which never convert to null, so their queries always
            // apply the age range; only FaceStat leaves it null. cast as unsigned keeps
            // AgeString's leading digits, so with minAge 20 and maxAge 40 an AgeString of "25-30"
            // reads as 25 and is kept, and between includes both ends.
            if (minAge != null)
            {
                where += " and cast(`AgeString` as unsigned) between @minAge and @maxAge";
                parms.Add(P("@minAge", minAge));
                parms.Add(P("@maxAge", maxAge));
            }
            // Because the player is joined with a left join, logs whose device has no player row
            // are kept, with p's columns null.
            return Union(DateTables(conn, Template, startDate, endDate), "select * from {0} where " + where, "f") + " left join `player` p on p.`DeviceId` = f.`DeviceId`";
        }

        /// <summary>
        /// MySQL's limit takes the offset first, counted from zero, so start 20 and limit 10 return
        /// rows 21 to 30.
        /// </summary>
        private static string Page(List<DbParameter> parms, int start, int limit)
        {
            parms.Add(P("@offset", start));
            parms.Add(P("@limit", limit));
            return " limit @offset, @limit";
        }

        /// <summary>
        /// One row per item and item type with the three counts; {0} takes From's whole output,
        /// joins included.
        /// </summary>
        private const string Statistic = "select f.`Item`, f.`ItemType`, " + Counts + " from {0} group by f.`Item`, f.`ItemType` order by f.`Item`";

        public List<FaceLogStatisticModel> FindStatistic(List<string> deviceIds, string type, DateTime startDate, DateTime endDate, int minAge, int maxAge, DbConnection conn)
        {
            var parms = new List<DbParameter>();
            return Query<FaceLogStatisticModel>(conn, string.Format(Statistic, From(conn, parms, deviceIds, startDate, endDate, type, null, minAge, maxAge)), parms.ToArray());
        }

        public List<FaceLogStatisticModel> FindStatisticPage(List<string> deviceIds, string type, DateTime startDate, DateTime endDate, int minAge, int maxAge, int start, int limit, DbConnection conn)
        {
            var parms = new List<DbParameter>();
            string sql = string.Format(Statistic, From(conn, parms, deviceIds, startDate, endDate, type, null, minAge, maxAge));
            return Query<FaceLogStatisticModel>(conn, sql + Page(parms, start, limit), parms.ToArray());
        }

        public int GetStatisticCount(List<string> deviceIds, string type, DateTime startDate, DateTime endDate, int minAge, int maxAge, DbConnection conn)
        {
            var parms = new List<DbParameter>();
            // Wraps the grouped select as a derived table, so the count is of item groups,
            // matching FindStatisticPage's rows rather than the number of log rows.
            return Count(conn, "select count(1) from (" + string.Format(Statistic, From(conn, parms, deviceIds, startDate, endDate, type, null, minAge, maxAge)) + ") c", parms.ToArray());
        }

        /// <summary>
        /// Groups by device, program and item; max(p.Name) yields one player name per group even if
        /// several player rows share the DeviceId.
        /// </summary>
        private const string Stat = "select f.`DeviceId`, max(p.`Name`) as PlayerName, f.`ProgramId`, f.`Item`, f.`ItemType`, " + Counts
            + " from {0} group by f.`DeviceId`, f.`ProgramId`, f.`Item`, f.`ItemType` order by f.`DeviceId`, f.`Item`";

        public List<FaceLogStatModel> FindStat(List<string> deviceIds, List<string> resources, DateTime startDate, DateTime endDate, int minAge, int maxAge, DbConnection conn)
        {
            var parms = new List<DbParameter>();
            return Query<FaceLogStatModel>(conn, string.Format(Stat, From(conn, parms, deviceIds, startDate, endDate, null, resources, minAge, maxAge)), parms.ToArray());
        }

        public List<FaceLogStatModel> FindStatPage(List<string> deviceIds, List<string> resources, DateTime startDate, DateTime endDate, int minAge, int maxAge, int start, int limit, DbConnection conn)
        {
            var parms = new List<DbParameter>();
            string sql = string.Format(Stat, From(conn, parms, deviceIds, startDate, endDate, null, resources, minAge, maxAge));
            return Query<FaceLogStatModel>(conn, sql + Page(parms, start, limit), parms.ToArray());
        }

        public int GetStatCount(List<string> deviceIds, List<string> resources, DateTime startDate, DateTime endDate, int minAge, int maxAge, DbConnection conn)
        {
            var parms = new List<DbParameter>();
            // Counts device, program and item groups through a derived table, as GetStatisticCount
            // does for its own groups.
            return Count(conn, "select count(1) from (" + string.Format(Stat, From(conn, parms, deviceIds, startDate, endDate, null, resources, minAge, maxAge)) + ") c", parms.ToArray());
        }

        /// <summary>
        /// One row per log with its player's name, oldest first.
        /// </summary>
        private const string Detail = "select f.*, p.`Name` as PlayerName from {0} order by f.`LogDate`";

        public List<FaceLogModel> FindDetail(List<string> deviceIds, string type, DateTime startDate, DateTime endDate, int minAge, int maxAge, DbConnection conn)
        {
            var parms = new List<DbParameter>();
            return Query<FaceLogModel>(conn, string.Format(Detail, From(conn, parms, deviceIds, startDate, endDate, type, null, minAge, maxAge)), parms.ToArray());
        }

        public List<FaceLogModel> FindDetailPage(List<string> deviceIds, string type, DateTime startDate, DateTime endDate, int minAge, int maxAge, int start, int limit, DbConnection conn)
        {
            var parms = new List<DbParameter>();
            string sql = string.Format(Detail, From(conn, parms, deviceIds, startDate, endDate, type, null, minAge, maxAge));
            return Query<FaceLogModel>(conn, sql + Page(parms, start, limit), parms.ToArray());
        }

        public int GetDetailCount(List<string> deviceIds, string type, DateTime startDate, DateTime endDate, int minAge, int maxAge, DbConnection conn)
        {
            var parms = new List<DbParameter>();
            // No grouping here, so this counts the joined log rows, the same rows FindDetail
            // returns.
            return Count(conn, "select count(1) from " + From(conn, parms, deviceIds, startDate, endDate, type, null, minAge, maxAge), parms.ToArray());
        }

        public int GetAllRecordCount(DbConnection conn)
        {
            // DateTime.MinValue to MaxValue spans every month table; selecting only 1 keeps the
            // union narrow, since only the row count is wanted, and no device or age filter
            // applies.
            return Count(conn, "select count(1) from " + Union(DateTables(conn, Template, DateTime.MinValue, DateTime.MaxValue), "select 1 from {0}", "f"));
        }

        /// <summary>
        /// Faces per group (Bk1; FaceStatPlayer adds the player's name as Bk2): Count1 all, Count2
        /// men, Count3 women.
        /// </summary>
        private static List<StatModel> FaceStat(List<string> deviceIds, DateTime startDate, DateTime endDate, string group, DbConnection conn, string extra = "")
        {
            // group is used as text three times, as Bk1, in group by and in order by, so a
            // grouping by day returns that day's text as Bk1; extra lands between Bk1 and the
            // counts. From gets no type, items or ages here, so no age range is applied.
            var parms = new List<DbParameter>();
            return Query<StatModel>(conn, "select " + group + " as Bk1" + extra + ", " + StatCounts + " from "
                + From(conn, parms, deviceIds, startDate, endDate) + " group by " + group + " order by " + group, parms.ToArray());
        }

        public List<StatModel> FaceStatAge(List<string> deviceIds, DateTime startDate, DateTime endDate, DbConnection conn)
        {
            // Each distinct AgeString text is its own group, ordered as text rather than by
            // number.
            return FaceStat(deviceIds, startDate, endDate, "f.`AgeString`", conn);
        }

        public List<StatModel> FaceStatPlayer(List<string> deviceIds, DateTime startDate, DateTime endDate, DbConnection conn)
        {
            // max picks one player name per device.
            return FaceStat(deviceIds, startDate, endDate, "f.`DeviceId`", conn, ", max(p.`Name`) as Bk2");
        }

        public List<StatModel> FaceStatTimeGroup(List<string> deviceIds, DateTime startDate, DateTime endDate, DbConnection conn)
        {
            // date_format makes one group per calendar day as year-month-day text, which also
            // sorts in date order.
            return FaceStat(deviceIds, startDate, endDate, "date_format(f.`LogDate`, '%Y-%m-%d')", conn);
        }

        public List<StatModel> FaceStatItemType(List<string> deviceIds, DateTime startDate, DateTime endDate, DbConnection conn)
        {
            return FaceStat(deviceIds, startDate, endDate, "f.`ItemType`", conn);
        }
    }
}
