/*
 * Declares the data access for time parts. Add returns a string, the others delete by id or time
 * line and find by id, time line or user, and Modify returns a bool.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.IDAO
{
    public interface ITimePartDAO
    {
        string Add(TimePartModel timepart, DbConnection conn);
        void DeleteById(string id, DbConnection conn);
        void DeleteByTimeLine(string id, DbConnection conn);
        TimePartModel FindByID(string timepartId, DbConnection conn);
        List<TimePartModel> FindByTimeLine(string id, DbConnection conn);
        List<TimePartModel> FindByUser(string userId, DbConnection conn);
        bool Modify(TimePartModel timepart, DbConnection conn);
    }
}
