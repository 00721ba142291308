/*
 * Declares the data access for schedulings: Add returns a string, and the others delete, find all,
 * find by id and change. FindAllGroup narrows the result by a list of user ids.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.IDAO
{
    public interface ISchedulingDAO
    {
        string Add(SchedulingModel schedulingModel, DbConnection conn);
        void Delete(string id, DbConnection conn);
        List<SchedulingModel> FindAll(DbConnection conn);
        List<SchedulingModel> FindAllGroup(List<string> userIds, DbConnection conn);
        SchedulingModel FindById(string id, DbConnection conn);
        void Modify(SchedulingModel schedulingModel, DbConnection conn);
    }
}
