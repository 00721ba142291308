/*
 * Declares the statistics queries: two that aggregate over an hour or day range, and reads that
 * filter by lists of device ids, resources, actions or accounts over a date range. Several reads
 * come in sets: a count and a page that take the same filters, where only the page adds start and
 * limit, plus a full list without paging.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.Model;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.IDAO
{
    public interface IStatisticDAO
    {
        int Statistic_Hour(DateTime start, DateTime end, DbConnection conn);
        int Statistic_Day(DateTime start, DateTime end, DbConnection conn);
        /// <summary>
        /// GetFindDayCount takes the same device ids, dates and type as FindDayPage, so its count
        /// can go with that page.
        /// </summary>
        int GetFindDayCount(List<string> deviceIds, DateTime startDate, DateTime endDate, string type, DbConnection conn);
        List<StatisticsModel> FindDayPage(List<string> deviceIds, DateTime startDate, DateTime endDate, string type, int start, int limit, DbConnection conn);
        List<StatisticsModel> FindDay(List<string> deviceIds, DateTime start, DateTime end, string type, DbConnection conn);
        List<StatisticsModel> FindHour(List<string> deviceIds, DateTime start, DateTime end, string type, DbConnection conn);
        /// <summary>
        /// GetStatCount, StatPage and Stat share the device ids, resources and date range, and only
        /// StatPage takes start and limit.
        /// </summary>
        int GetStatCount(List<string> deviceIds, List<string> resources, DateTime startDate, DateTime endDate, DbConnection conn);
        List<LogStatModel> StatPage(List<string> deviceIds, List<string> resources, DateTime startDate, DateTime endDate, int start, int limit, DbConnection conn);
        List<LogStatModel> Stat(List<string> deviceIds, List<string> resources, DateTime startDate, DateTime endDate, DbConnection conn);
        List<StatModel> StatItemType(List<string> deviceIds, DateTime startDate, DateTime endDate, DbConnection conn);
        List<StatModel> GetOnlineOffLineBaseData(List<string> deviceIds, DateTime day, DbConnection conn);
        List<StatModel> StatPlayerAction(List<string> deviceIds, DateTime startDate, DateTime endDate, string dataType, List<string> actionContents, string likeActionContent, DbConnection conn);
        List<StatModel> StatProgramSendLog(List<string> deviceIds, DateTime startDate, DateTime endDate, string dataType, List<string> accountList, DbConnection conn);
        /// <summary>
        /// Unlike the other reads, this one takes a single account and no device list.
        /// </summary>
        List<StatModel> StatActionlog(DateTime startDate, DateTime endDate, string dataType, string account, string likeUserName, DbConnection conn);
        List<ExtPlayerStatTreeNodeModel> GetStatPlayerGroup(DbConnection conn);
        List<StatModel> GetStatPlayerGroup2(DbConnection conn);
    }
}
