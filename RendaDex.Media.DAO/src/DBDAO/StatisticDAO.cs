using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.DBDAO
{
    /// <summary>
    /// Statistics over the players' logs (the month tables log + yyyyMM: play lines of category
    /// "statistic", actions of categories "interactioninfo" and "runapk"), their online time
    /// (playeronline), the program sends (programsend) and the action log (actionlog).
    /// Plays are summed per hour into statistics_hour and per day into statistics_day.
    /// In the StatModel rows, dataType "0" asks for one row per device (or account) with its
    /// count in Count1, "1" for one row per record.
    /// </summary>
    public class StatisticDAO : BaseDAO, IStatisticDAO
    {
        private const string Template = "log";

        /// <summary>
        /// Sums the plays of [start, end) per device, hour, item and type into statistics_hour
        /// (replacing the hours of the range); the number of rows written.
        /// </summary>
        public int Statistic_Hour(DateTime start, DateTime end, DbConnection conn)
        {
            var parms = new List<DbParameter> { P("@start", start), P("@end", end) };
            Execute(conn, "delete from `statistics_hour` where `LogDate` >= @start and `LogDate` < @end", parms.ToArray());
            return Execute(conn, "insert into `statistics_hour` (`DeviceId`, `LogDate`, `Url`, `Type`, `Times`, `Len`) "
                + "select l.`deviceID`, date_format(l.`logdate`, '%Y-%m-%d %H:00:00'), l.`item`, l.`itemtype`, count(1), ifnull(sum(l.`len`), 0) from "
                + Union(DateTables(conn, Template, start, end), "select * from {0} where `category` = 'statistic' and `logdate` >= @start and `logdate` < @end", "l")
                + " group by l.`deviceID`, date_format(l.`logdate`, '%Y-%m-%d %H:00:00'), l.`item`, l.`itemtype`", parms.ToArray());
        }

        /// <summary>
        /// Sums statistics_hour of the days of [start, end) into statistics_day.
        /// </summary>
        public int Statistic_Day(DateTime start, DateTime end, DbConnection conn)
        {
            var parms = new[] { P("@start", start.Date), P("@end", end) };
            Execute(conn, "delete from `statistics_day` where `LogDate` >= @start and `LogDate` < @end", parms);
            return Execute(conn, "insert into `statistics_day` (`DeviceId`, `LogDate`, `Url`, `Type`, `Times`, `Len`) "
                + "select `DeviceId`, date(`LogDate`), `Url`, `Type`, sum(`Times`), sum(`Len`) from `statistics_hour` where `LogDate` >= @start and `LogDate` < @end "
                + "group by `DeviceId`, date(`LogDate`), `Url`, `Type`", parms);
        }

        private static string Sums(string table, string dateFormat, List<string> deviceIds, DateTime start, DateTime end, string type, List<DbParameter> parms)
        {
            string sql = "select date_format(`LogDate`, '" + dateFormat + "') as LogDate, `Url`, `Type`, sum(`Times`) as Times, sum(`Len`) as Len from `" + table
                + "` where `DeviceId` in (" + InList(deviceIds, parms) + ") and `LogDate` >= @start and `LogDate` <= @end";
            parms.Add(P("@start", start));
            parms.Add(P("@end", end));
            if (!string.IsNullOrEmpty(type))
            {
                sql += " and `Type` = @type";
                parms.Add(P("@type", type));
            }
            return sql + " group by date_format(`LogDate`, '" + dateFormat + "'), `Url`, `Type`";
        }

        public int GetFindDayCount(List<string> deviceIds, DateTime startDate, DateTime endDate, string type, DbConnection conn)
        {
            var parms = new List<DbParameter>();
            return Count(conn, "select count(1) from (" + Sums("statistics_day", "%Y-%m-%d", deviceIds, startDate, endDate, type, parms) + ") s", parms.ToArray());
        }

        public List<StatisticsModel> FindDayPage(List<string> deviceIds, DateTime startDate, DateTime endDate, string type, int start, int limit, DbConnection conn)
        {
            var parms = new List<DbParameter>();
            string sql = Sums("statistics_day", "%Y-%m-%d", deviceIds, startDate, endDate, type, parms) + " order by LogDate, `Url` limit @offset, @limit";
            parms.Add(P("@offset", start));
            parms.Add(P("@limit", limit));
            return Query<StatisticsModel>(conn, sql, parms.ToArray());
        }

        public List<StatisticsModel> FindDay(List<string> deviceIds, DateTime start, DateTime end, string type, DbConnection conn)
        {
            var parms = new List<DbParameter>();
            return Query<StatisticsModel>(conn, Sums("statistics_day", "%Y-%m-%d", deviceIds, start, end, type, parms) + " order by LogDate, `Url`", parms.ToArray());
        }

        public List<StatisticsModel> FindHour(List<string> deviceIds, DateTime start, DateTime end, string type, DbConnection conn)
        {
            var parms = new List<DbParameter>();
            return Query<StatisticsModel>(conn, Sums("statistics_hour", "%Y-%m-%d %H:00", deviceIds, start, end, type, parms) + " order by LogDate, `Url`", parms.ToArray());
        }

        /// <summary>
        /// The log lines of the devices in [startDate, endDate] of the categories, optionally of
        /// the items listed, as table l joined with its player p.
        /// </summary>
        private static string Logs(string categories, List<string> deviceIds, List<string> items, DateTime startDate, DateTime endDate, List<DbParameter> parms, DbConnection conn)
        {
            string where = "`category` in (" + categories + ") and `deviceID` in (" + InList(deviceIds, parms) + ") and `logdate` >= @start and `logdate` <= @end";
            parms.Add(P("@start", startDate));
            parms.Add(P("@end", endDate));
            if (items != null && items.Count > 0)
            {
                where += " and `item` in (" + InList(items, parms, "@item") + ")";
            }
            return Union(DateTables(conn, Template, startDate, endDate), "select * from {0} where " + where, "l") + " left join `player` p on p.`DeviceId` = l.`deviceID`";
        }

        private static string PlaySql(List<string> deviceIds, List<string> resources, DateTime startDate, DateTime endDate, List<DbParameter> parms, DbConnection conn)
        {
            return "select l.`deviceID` as DeviceId, p.`Name` as PlayerName, l.`programID` as ProgramId, pr.`Name` as ProgramName, l.`item` as Item, count(1) as Times, ifnull(sum(l.`len`), 0) as Len from "
                + Logs("'statistic'", deviceIds, resources, startDate, endDate, parms, conn) + " left join `program` pr on pr.`Id` = l.`programID`"
                + " group by l.`deviceID`, p.`Name`, l.`programID`, pr.`Name`, l.`item`";
        }

        public int GetStatCount(List<string> deviceIds, List<string> resources, DateTime startDate, DateTime endDate, DbConnection conn)
        {
            var parms = new List<DbParameter>();
            return Count(conn, "select count(1) from (" + PlaySql(deviceIds, resources, startDate, endDate, parms, conn) + ") s", parms.ToArray());
        }

        public List<LogStatModel> StatPage(List<string> deviceIds, List<string> resources, DateTime startDate, DateTime endDate, int start, int limit, DbConnection conn)
        {
            var parms = new List<DbParameter>();
            string sql = PlaySql(deviceIds, resources, startDate, endDate, parms, conn) + " order by PlayerName, Item limit @offset, @limit";
            parms.Add(P("@offset", start));
            parms.Add(P("@limit", limit));
            return Query<LogStatModel>(conn, sql, parms.ToArray());
        }

        public List<LogStatModel> Stat(List<string> deviceIds, List<string> resources, DateTime startDate, DateTime endDate, DbConnection conn)
        {
            var parms = new List<DbParameter>();
            return Query<LogStatModel>(conn, PlaySql(deviceIds, resources, startDate, endDate, parms, conn) + " order by PlayerName, Item", parms.ToArray());
        }

        /// <summary>
        /// Per item type (Bk1): the plays (Count1) and their length (Count2).
        /// </summary>
        public List<StatModel> StatItemType(List<string> deviceIds, DateTime startDate, DateTime endDate, DbConnection conn)
        {
            var parms = new List<DbParameter>();
            return Query<StatModel>(conn, "select l.`itemtype` as Bk1, count(1) as Count1, ifnull(sum(l.`len`), 0) as Count2 from "
                + Logs("'statistic'", deviceIds, null, startDate, endDate, parms, conn) + " group by l.`itemtype` order by l.`itemtype`", parms.ToArray());
        }

        /// <summary>
        /// Per device (Bk1, name Bk2) its online seconds of the day (Count1), "y" in Bk3 when it
        /// was online that day, else "n", and the day (Bk4).
        /// </summary>
        public List<StatModel> GetOnlineOffLineBaseData(List<string> deviceIds, DateTime day, DbConnection conn)
        {
            var parms = new List<DbParameter> { P("@day", day.Date), P("@next", day.Date.AddDays(1)), P("@dayText", day.ToString("yyyy-MM-dd")) };
            return Query<StatModel>(conn, "select p.`DeviceId` as Bk1, p.`Name` as Bk2, ifnull(sum(o.`OnlineTime`), 0) as Count1, "
                + "if(ifnull(sum(o.`OnlineTime`), 0) > 0, 'y', 'n') as Bk3, @dayText as Bk4 from `player` p "
                + "left join `playeronline` o on o.`DeviceId` = p.`DeviceId` and o.`LogDate` >= @day and o.`LogDate` < @next "
                + "where p.`DeviceId` in (" + InList(deviceIds, parms) + ") group by p.`DeviceId`, p.`Name` order by p.`DeviceId`", parms.ToArray());
        }

        /// <summary>
        /// The players' actions: per device (Bk1, name Bk2) their number, or each action (content
        /// Bk3, time Bk4), of the contents listed and/or containing likeActionContent.
        /// </summary>
        public List<StatModel> StatPlayerAction(List<string> deviceIds, DateTime startDate, DateTime endDate, string dataType, List<string> actionContents, string likeActionContent, DbConnection conn)
        {
            var parms = new List<DbParameter>();
            string from = Logs("'interactioninfo','runapk'", deviceIds, actionContents, startDate, endDate, parms, conn);
            if (!string.IsNullOrEmpty(likeActionContent))
            {
                from += " where l.`item` like @like";
                parms.Add(P("@like", "%" + likeActionContent + "%"));
            }
            if (dataType == "0")
            {
                return Query<StatModel>(conn, "select l.`deviceID` as Bk1, p.`Name` as Bk2, count(1) as Count1 from " + from + " group by l.`deviceID`, p.`Name` order by l.`deviceID`", parms.ToArray());
            }
            return Query<StatModel>(conn, "select l.`deviceID` as Bk1, p.`Name` as Bk2, l.`item` as Bk3, date_format(l.`logdate`, '%Y-%m-%d %H:%i:%s') as Bk4 from " + from + " order by l.`logdate`", parms.ToArray());
        }

        /// <summary>
        /// The program sends of [startDate, endDate], to the devices and by the accounts listed
        /// (all when a list is empty): per account (Bk1, user name Bk2) their number, or each send
        /// (program Bk3, time Bk4, device Bk5, player Bk6).
        /// </summary>
        public List<StatModel> StatProgramSendLog(List<string> deviceIds, DateTime startDate, DateTime endDate, string dataType, List<string> accountList, DbConnection conn)
        {
            var parms = new List<DbParameter> { P("@start", startDate), P("@end", endDate) };
            string from = "`programsend` ps left join `user` u on u.`Id` = ps.`SendUserId` left join `player` p on p.`DeviceId` = ps.`DeviceId` where ps.`SendTime` >= @start and ps.`SendTime` <= @end";
            if (deviceIds != null && deviceIds.Count > 0) from += " and ps.`DeviceId` in (" + InList(deviceIds, parms) + ")";
            if (accountList != null && accountList.Count > 0) from += " and u.`Account` in (" + InList(accountList, parms, "@account") + ")";
            if (dataType == "0")
            {
                return Query<StatModel>(conn, "select u.`Account` as Bk1, u.`Name` as Bk2, count(1) as Count1 from " + from + " group by u.`Account`, u.`Name` order by u.`Account`", parms.ToArray());
            }
            return Query<StatModel>(conn, "select u.`Account` as Bk1, u.`Name` as Bk2, ps.`Name` as Bk3, date_format(ps.`SendTime`, '%Y-%m-%d %H:%i:%s') as Bk4, ps.`DeviceId` as Bk5, p.`Name` as Bk6 from "
                + from + " order by ps.`SendTime`", parms.ToArray());
        }

        /// <summary>
        /// The action log of [startDate, endDate], of the account and/or user names containing
        /// likeUserName: per account (Bk1, user name Bk2) its number, or each entry (actions Bk3,
        /// time Bk4, ip Bk5, type Bk6).
        /// </summary>
        public List<StatModel> StatActionlog(DateTime startDate, DateTime endDate, string dataType, string account, string likeUserName, DbConnection conn)
        {
            var parms = new List<DbParameter> { P("@start", startDate), P("@end", endDate) };
            string from = "`actionlog` where `Time` >= @start and `Time` <= @end";
            if (!string.IsNullOrEmpty(account))
            {
                from += " and `Account` = @account";
                parms.Add(P("@account", account));
            }
            if (!string.IsNullOrEmpty(likeUserName))
            {
                from += " and `UserName` like @like";
                parms.Add(P("@like", "%" + likeUserName + "%"));
            }
            if (dataType == "0")
            {
                return Query<StatModel>(conn, "select `Account` as Bk1, `UserName` as Bk2, count(1) as Count1 from " + from + " group by `Account`, `UserName` order by `Account`", parms.ToArray());
            }
            return Query<StatModel>(conn, "select `Account` as Bk1, `UserName` as Bk2, `Actions` as Bk3, date_format(`Time`, '%Y-%m-%d %H:%i:%s') as Bk4, `Ip` as Bk5, `Type` as Bk6 from "
                + from + " order by `Time`", parms.ToArray());
        }

        /// <summary>
        /// The group tree with its players: groups (IsGroup "y"; root groups have ParentId "")
        /// and under each the players in it (IsGroup "n", Id the device id).
        /// </summary>
        public List<ExtPlayerStatTreeNodeModel> GetStatPlayerGroup(DbConnection conn)
        {
            return Query<Node>(conn, "select `Id`, ifnull(`ParentId`, '') as ParentId, `Name`, `Code`, 'y' as IsGroup from `group` "
                + "union all select p.`DeviceId`, r.`GroupId`, p.`Name`, p.`Name`, 'n' from `groupplayerref` r join `player` p on p.`Id` = r.`PlayerId`")
                .Select(n => new ExtPlayerStatTreeNodeModel { Id = n.Id, ParentId = n.ParentId, Name = n.Name, Code = n.Code, IsGroup = n.IsGroup }).ToList();
        }

        /// <summary>
        /// A row of the tree query (the tree node model repeats its base's Id, which a row cannot
        /// be mapped to by name).
        /// </summary>
        private class Node
        {
            public string Id { get; set; }
            public string ParentId { get; set; }
            public string Name { get; set; }
            public string Code { get; set; }
            public string IsGroup { get; set; }
        }

        /// <summary>
        /// Each group (id Bk1, name Bk2, code Bk3, level Bk4: 1 for a root group) with each
        /// player below it (device Bk6, name Bk7); a group without players gives one row.
        /// </summary>
        public List<StatModel> GetStatPlayerGroup2(DbConnection conn)
        {
            List<ExtPlayerStatTreeNodeModel> nodes = GetStatPlayerGroup(conn);
            Dictionary<string, ExtPlayerStatTreeNodeModel> groups = nodes.Where(n => n.IsGroup == "y").ToDictionary(n => n.Id);
            var result = new List<StatModel>();
            foreach (ExtPlayerStatTreeNodeModel group in groups.Values)
            {
                int level = 1;
                for (var g = group; groups.ContainsKey(g.ParentId) && level <= groups.Count; g = groups[g.ParentId]) level++;
                var below = new HashSet<string> { group.Id };
                for (bool grew = true; grew; )
                {
                    grew = false;
                    foreach (ExtPlayerStatTreeNodeModel g in groups.Values)
                    {
                        if (!below.Contains(g.Id) && below.Contains(g.ParentId)) grew = below.Add(g.Id);
                    }
                }
                var players = nodes.Where(n => n.IsGroup == "n" && below.Contains(n.ParentId)).ToList();
                if (players.Count == 0) players.Add(new ExtPlayerStatTreeNodeModel());
                result.AddRange(players.Select(p => new StatModel { Bk1 = group.Id, Bk2 = group.Name, Bk3 = group.Code, Bk4 = level.ToString(), Bk6 = p.Id, Bk7 = p.Name }));
            }
            return result;
        }
    }
}
