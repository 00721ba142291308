using System;
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.DBDAO
{
    /// <summary>
    /// The players' online time a day: the run times they reported (table playerruntime).
    /// </summary>
    public class PlayerOnlineDAO : BaseDAO, IPlayerOnlineDAO
    {
        public List<PlayerOnlineResultModel> Statistics(List<string> deviceIds, DateTime start, DateTime end, DbConnection cn)
        {
            return Query<PlayerOnlineResultModel>(cn, PlayerRuntimeDAO.Sum("OnlineTime", deviceIds, start, end, out DbParameter[] parms), parms);
        }
    }
}
