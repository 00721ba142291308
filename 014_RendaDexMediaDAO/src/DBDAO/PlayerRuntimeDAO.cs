using System;
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.DBDAO
{
    /// <summary>
    /// The players' run times a day (table playerruntime, Runtime in seconds).
    /// </summary>
    public class PlayerRuntimeDAO : BaseDAO, IPlayerRuntimeDAO
    {
        public void Add(PlayerRuntimeModel model, DbConnection cn)
        {
            if (string.IsNullOrEmpty(model.Id)) model.Id = NewID();
            Insert(cn, "playerruntime", model, "Id", "DeviceId", "LogDate", "Runtime");
        }

        public void Add(List<PlayerRuntimeModel> models, DbConnection cn)
        {
            foreach (PlayerRuntimeModel model in models)
            {
                Add(model, cn);
            }
        }

        public List<PlayerRuntimeResultModel> Statistics(List<string> deviceIds, DateTime start, DateTime end, DbConnection cn)
        {
            return Query<PlayerRuntimeResultModel>(cn, Sum("Runtime", deviceIds, start, end, out DbParameter[] parms), parms);
        }

        /// <summary>
        /// Per player and day: the player's name, the day and the sum of its run times.
        /// </summary>
        internal static string Sum(string alias, List<string> deviceIds, DateTime start, DateTime end, out DbParameter[] parameters)
        {
            var parms = new List<DbParameter> { P("@start", start.Date), P("@end", end) };
            string sql = "select ifnull(p.`Name`, r.`DeviceId`) as PlayerName, date_format(r.`LogDate`, '%Y-%m-%d') as LogDate, cast(sum(r.`Runtime`) as char) as " + alias +
                " from `playerruntime` r left join `player` p on p.`DeviceId` = r.`DeviceId` where r.`LogDate` >= @start and r.`LogDate` <= @end and r.`DeviceId` in (" +
                InList(deviceIds, parms) + ") group by r.`DeviceId`, p.`Name`, date_format(r.`LogDate`, '%Y-%m-%d') order by LogDate";
            parameters = parms.ToArray();
            return sql;
        }
    }
}
