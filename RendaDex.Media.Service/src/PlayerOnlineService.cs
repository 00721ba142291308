/*
 * Reports online statistics for a set of devices between two times by passing them to a DAO
 * fetched on each call; the direct cast throws InvalidCastException if the lookup returns another
 * type.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.Service
{
    public class PlayerOnlineService : BaseService
    {
        public List<PlayerOnlineResultModel> Statistics(List<string> deviceIds, DateTime start, DateTime end)
        {
            IPlayerOnlineDAO p = (IPlayerOnlineDAO)GetDAO("PlayerOnlineDAO");
            using (DbConnection cn = GetConnection())
            {
                if (cn.State != ConnectionState.Open)
                {
                    cn.Open();
                }
                return p.Statistics(deviceIds, start, end, cn);
            }
        }
    }
}
