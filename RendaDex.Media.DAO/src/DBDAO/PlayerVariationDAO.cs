using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace RendaDex.Media.DBDAO
{
    /// <summary>
    /// The players' online/offline changes (table playervariation, one row a change).
    /// </summary>
    public class PlayerVariationDAO : BaseDAO
    {
        private class Warn
        {
            public string DeviceId { get; set; }
            public string Name { get; set; }
            public int Times { get; set; }
        }

        /// <summary>
        /// The players (device id, name, changes) that changed state at least count times in the
        /// minutes before date.
        /// </summary>
        public List<Tuple<string, string, int>> FindWarn(int minutes, int count, DateTime date, DbConnection conn)
        {
            return Query<Warn>(conn, "select v.`DeviceId`, p.`Name`, count(1) as Times from `playervariation` v left join `player` p on p.`DeviceId` = v.`DeviceId` " +
                "where v.`RefreshTime` > @from and v.`RefreshTime` <= @date group by v.`DeviceId`, p.`Name` having count(1) >= @count",
                P("@from", date.AddMinutes(-minutes)), P("@date", date), P("@count", count))
                .Select(w => Tuple.Create(w.DeviceId, w.Name, w.Times)).ToList();
        }
    }
}
