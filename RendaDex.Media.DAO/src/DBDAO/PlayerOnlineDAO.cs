using System;
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.DBDAO
{
    /// <summary>
    /// The players' online time (table playeronline, seconds per record).
    /// </summary>
    public class PlayerOnlineDAO : BaseDAO, IPlayerOnlineDAO
    {
        /// <summary>
        /// Per player and day of [start, end]: the seconds online.
        /// </summary>
        public List<PlayerOnlineResultModel> Statistics(List<string> deviceIds, DateTime start, DateTime end, DbConnection cn)
        {
            return Query<PlayerOnlineResultModel>(cn, PerDay("playeronline", "OnlineTime", deviceIds, start, end, out DbParameter[] parms), parms);
        }

        /// <summary>
        /// "select PlayerName, LogDate (day), column (sum)" of table per player and day.
        /// </summary>
        internal static string PerDay(string table, string column, List<string> deviceIds, DateTime start, DateTime end, out DbParameter[] parms)
        {
            var list = new List<DbParameter> { P("@start", start), P("@end", end) };
            string sql = "select ifnull(p.`Name`, t.`DeviceId`) as PlayerName, date_format(t.`LogDate`, '%Y-%m-%d') as LogDate, cast(sum(t.`" + column + "`) as char) as " + column
                + " from `" + table + "` t left join `player` p on p.`DeviceId` = t.`DeviceId` where t.`DeviceId` in (" + InList(deviceIds, list)
                + ") and t.`LogDate` >= @start and t.`LogDate` <= @end group by t.`DeviceId`, p.`Name`, date_format(t.`LogDate`, '%Y-%m-%d') order by LogDate, PlayerName";
            parms = list.ToArray();
            return sql;
        }
    }
}
