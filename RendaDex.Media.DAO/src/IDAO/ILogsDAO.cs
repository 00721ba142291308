/*
 * Declares device log storage split into tables by date. Writers map a date to a table with
 * TableName, build rows with NewMemoryTable, call CreateTable, then Insert. Readers query by
 * device ids, type and time range.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.IDAO
{
    public interface ILogsDAO
    {
        string TableName(DateTime d);
        DataTable NewMemoryTable(string tableName);
        bool CreateTable(string tableName, DbConnection cn);
        void Insert(DataTable table, DbConnection cn);
        /// <summary>
        /// Returns one pair of strings per entry for the given devices.
        /// </summary>
        List<Tuple<string, string>> FindHardwareInfo(List<string> deviceIds, DbConnection cn);
        List<LogModel> Find(List<string> deviceIds, string type, DateTime start, DateTime end, DbConnection cn);
        /// <summary>
        /// start and limit pick a page of the Find results, and totalCount gives the number of all
        /// matches.
        /// </summary>
        List<LogModel> FindPage(List<string> deviceIds, string type, DateTime startDate, DateTime endDate, int start, int limit, out int totalCount, DbConnection cn);
        int GetAllRecordCount(DbConnection cn);
    }
}
