/*
 * Declares the data access for time lines that belong to a program line. Add returns a string, and
 * time lines can be found by id or by program line, or deleted by program line.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.IDAO
{
    public interface ITimeLineDAO
    {
        string Add(TimeLineModel line, DbConnection conn);
        void DeleteByProgramLine(string id, DbConnection conn);
        TimeLineModel FindByID(string lineId, DbConnection conn);
        List<TimeLineModel> FindByProgramLine(string programLine, DbConnection conn);
    }
}
