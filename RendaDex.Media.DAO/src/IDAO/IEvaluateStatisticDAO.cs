/*
 * Declares evaluation statistics queries over a date range and group ids. The same business-type,
 * staff and window filters are reused by the detail, business and staff queries, and by the lists
 * that fill the search drop-downs.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.IDAO
{
    public interface IEvaluateStatisticDAO
    {
        /// <summary>
        /// start and limit pick one page, sort and dir choose the ordering, and totalCount reports
        /// the full number of matches so the caller can page.
        /// </summary>
        List<DetailSearchModel> DetailSearch(List<string> groupIds, DateTime beginDate, DateTime endDate, string businessType, string staff, string window, int start, int limit, string sort, string dir, out int totalCount, DbConnection conn);
        List<BusinessStatisticModel> BusinessStatistic(List<string> groupIds, DateTime beginDate, DateTime endDate, string businessType, string staff, string window, int start, int limit, string sort, string dir, out int totalCount, DbConnection conn);
        /// <summary>
        /// Chart variants take no paging or sort arguments, yet still report totalCount through the
        /// out parameter.
        /// </summary>
        List<BusinessStatisticModel> FindBusinessChart(List<string> groupIds, DateTime beginDate, DateTime endDate, string businessType, string staff, string window, out int totalCount, DbConnection conn);
        List<StaffStatisticModel> FindStaff(List<string> groupIds, DateTime beginDate, DateTime endDate, string businessType, string staff, string window, int start, int limit, string sort, string dir, out int totalCount, DbConnection conn);
        List<StaffStatisticModel> FindStaffChart(List<string> groupIds, DateTime beginDate, DateTime endDate, string businessType, string staff, string window, out int totalCount, DbConnection conn);
        /// <summary>
        /// The lists returned here and in FindSearchStaff are limited only by the group ids.
        /// </summary>
        List<BusinessTypeModel> FindSearchBusinessType(List<string> groupIds, DbConnection conn);
        List<StaffModel> FindSearchStaff(List<string> groupIds, DbConnection conn);
    }
}
