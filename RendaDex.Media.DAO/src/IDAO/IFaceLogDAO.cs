/*
 * Declares face log storage split into tables named by date. A writer calls TableName for a log
 * date, builds rows with NewMemoryTable under that name, calls CreateTable, then Insert. Most
 * queries come in threes, a full list, a page and a count, all taking the same device, date and
 * age filters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.IDAO
{
    public interface IFaceLogDAO
    {
        /// <summary>
        /// Maps a log date to the table that holds that date's rows, so writers and CreateTable
        /// agree on one name.
        /// </summary>
        string TableName(DateTime logdate);
        DataTable NewMemoryTable(string tableName);
        /// <summary>
        /// Returns a bool, so callers can tell the outcome of creating the named table.
        /// </summary>
        bool CreateTable(string tableName, DbConnection conn);
        void Insert(DataTable table, DbConnection conn);
        List<FaceLogStatisticModel> FindStatistic(List<string> deviceIds, string type, DateTime startDate, DateTime endDate, int minAge, int maxAge, DbConnection conn);
        /// <summary>
        /// Takes the FindStatistic filters plus start and limit. Pair it with GetStatisticCount,
        /// called with the same filters, to get the total.
        /// </summary>
        List<FaceLogStatisticModel> FindStatisticPage(List<string> deviceIds, string type, DateTime startDate, DateTime endDate, int minAge, int maxAge, int start, int limit, DbConnection conn);
        int GetStatisticCount(List<string> deviceIds, string type, DateTime startDate, DateTime endDate, int minAge, int maxAge, DbConnection conn);
        /// <summary>
        /// The FindStat group filters by a list of resources instead of a single type string.
        /// </summary>
        List<FaceLogStatModel> FindStat(List<string> deviceIds, List<string> resources, DateTime startDate, DateTime endDate, int minAge, int maxAge, DbConnection conn);
        List<FaceLogStatModel> FindStatPage(List<string> deviceIds, List<string> resources, DateTime startDate, DateTime endDate, int minAge, int maxAge, int start, int limit, DbConnection conn);
        int GetStatCount(List<string> deviceIds, List<string> resources, DateTime startDate, DateTime endDate, int minAge, int maxAge, DbConnection conn);
        List<FaceLogModel> FindDetail(List<string> deviceIds, string type, DateTime startDate, DateTime endDate, int minAge, int maxAge, DbConnection conn);
        List<FaceLogModel> FindDetailPage(List<string> deviceIds, string type, DateTime startDate, DateTime endDate, int minAge, int maxAge, int start, int limit, DbConnection conn);
        int GetDetailCount(List<string> deviceIds, string type, DateTime startDate, DateTime endDate, int minAge, int maxAge, DbConnection conn);
        /// <summary>
        /// Takes no filters, so it counts across all face log records.
        /// </summary>
        int GetAllRecordCount(DbConnection conn);
        List<StatModel> FaceStatAge(List<string> deviceIds, DateTime startDate, DateTime endDate, DbConnection conn);
        List<StatModel> FaceStatPlayer(List<string> deviceIds, DateTime startDate, DateTime endDate, DbConnection conn);
        List<StatModel> FaceStatTimeGroup(List<string> deviceIds, DateTime startDate, DateTime endDate, DbConnection conn);
        List<StatModel> FaceStatItemType(List<string> deviceIds, DateTime startDate, DateTime endDate, DbConnection conn);
    }
}
