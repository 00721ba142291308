/*
 * Declares player runtime storage: single or batch adds of runtime models, and statistics for
 * devices between start and end.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.IDAO
{
    public interface IPlayerRuntimeDAO
    {
        void Add(PlayerRuntimeModel model, DbConnection cn);
        void Add(List<PlayerRuntimeModel> models, DbConnection cn);
        List<PlayerRuntimeResultModel> Statistics(List<string> deviceIds, DateTime start, DateTime end, DbConnection cn);
    }
}
