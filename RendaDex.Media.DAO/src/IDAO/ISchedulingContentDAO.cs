/*
 * Declares the data access for scheduling contents. FindBySchedulingId returns one page chosen by
 * start and limit, and gives the total count through its out parameter.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.IDAO
{
    public interface ISchedulingContentDAO
    {
        string Add(SchedulingContentModel model, DbConnection conn);
        void Delete(List<string> contentIds, DbConnection conn);
        void DeleteBySchedulingId(string id, DbConnection conn);
        List<SchedulingContentModel> FindBySchedulingId(string schedulingId, int start, int limit, out int total, DbConnection conn);
        void Modify(SchedulingContentModel model, DbConnection conn);
    }
}
