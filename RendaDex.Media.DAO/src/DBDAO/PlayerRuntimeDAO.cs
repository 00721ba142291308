using System;
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.DBDAO
{
    /// <summary>
    /// The players' running time (table playerruntime, seconds per record).
    /// </summary>
    public class PlayerRuntimeDAO : BaseDAO, IPlayerRuntimeDAO
    {
        private static readonly string[] Columns = { "Id", "DeviceId", "LogDate", "Runtime" };

        public void Add(PlayerRuntimeModel model, DbConnection cn)
        {
            Insert(cn, "playerruntime", model, Columns);
        }

        public void Add(List<PlayerRuntimeModel> models, DbConnection cn)
        {
            foreach (PlayerRuntimeModel model in models) Add(model, cn);
        }

        /// <summary>
        /// Per player and day of [start, end]: the seconds running.
        /// </summary>
        public List<PlayerRuntimeResultModel> Statistics(List<string> deviceIds, DateTime start, DateTime end, DbConnection cn)
        {
            return Query<PlayerRuntimeResultModel>(cn, PlayerOnlineDAO.PerDay("playerruntime", "Runtime", deviceIds, start, end, out DbParameter[] parms), parms);
        }
    }
}
