/*
 * Declares one query that computes online statistics for the given devices between start and end,
 * returned as result models.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.IDAO
{
    public interface IPlayerOnlineDAO
    {
        List<PlayerOnlineResultModel> Statistics(List<string> deviceIds, DateTime start, DateTime end, DbConnection cn);
    }
}
