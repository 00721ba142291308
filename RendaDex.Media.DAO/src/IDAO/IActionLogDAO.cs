/*
 * Declares storage of action-log entries: adding one, and finding or deleting entries by business
 * types, date range and user name. The second Find searches by keyword and, unlike the rest, takes
 * no connection.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.Model.File;

namespace RendaDex.Media.IDAO
{
    public interface IActionLogDAO
    {
        string Add(DbConnection con, ActionLogModel model);
        List<ActionLogModel> Find(DbConnection con, string businessTypes, DateTime beginDate, DateTime endDate, string uname);
        List<ActionLogModel> Find(string keyWord, DateTime beginDate, DateTime endDate, string uname);
        bool delete(DbConnection con, string businessTypes, DateTime beginDate, DateTime endDate, string uname);
    }
}
