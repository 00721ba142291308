/*
 * Answers evaluation statistics queries: paged detail rows, business and staff statistics in a
 * paged table form and an unpaged chart form, and the business-type and staff lists used as search
 * filters. Every public method follows the same pattern. It takes a connection from
 * BaseService.GetConnection, opens it if it is not open yet, and passes all its arguments
 * unchanged, plus that connection, to the single DAO built in the constructor. It then returns the
 * DAO's result. No method here filters, validates or changes data, so any rule on dates, paging,
 * sort direction or group scoping lives in the DAO.
 */
using System;
using System.Collections.Generic;

using RendaDex.Media.Model.DB;
using RendaDex.Media.IDAO;
using System.Data.Common;

namespace RendaDex.Media.Service
{
    /// <summary>
    /// 评价统计
    /// </summary>
    public class EvaluateStatisticService : BaseService
    {
        /// <summary>
        /// Shared by every method of the instance and assigned only in the constructor, while each
        /// connection lives for a single call.
        /// </summary>
        private IEvaluateStatisticDAO dao = null;

        public EvaluateStatisticService()
        {
            // Looked up by string key. Because of the as cast, an entry of another type leaves dao
            // null, and the error appears later as a NullReferenceException on first use rather
            // than here.
            dao = GetDAO("EvaluateStatisticDAO") as IEvaluateStatisticDAO;
        }

        /// <summary>
        /// 查询对象方法
        /// </summary>
        /// <param name="start"></param>
        /// <param name="limit"></param>
        /// <param name="sort"></param>
        /// <param name="dir"></param>
        /// <param name="totalCount"></param>
        /// <returns></returns>
        public List<DetailSearchModel> DetailSearch(
            List<string> groupIds,
            DateTime beginDate,
            DateTime endDate,
            string businessType,
            string staff,
            string window,
            int start,
            int limit,
            string sort,
            string dir,
            out int totalCount)
        {
            // The using block disposes the connection on every exit path, including the return
            // inside it and any exception the DAO throws, so no connection outlives its call.
            using (DbConnection conn = this.GetConnection())
            {
                // Open is called only when the connection is not already open, since Open on an
                // already open DbConnection throws InvalidOperationException.
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }
                // totalCount is the DAO's out value passed straight back to the caller. start,
                // limit, sort and dir are forwarded without any checks or defaults.
                return dao.DetailSearch(groupIds, beginDate, endDate, businessType, staff, window, 
                    start, limit, sort, dir, out totalCount, conn);
            }
        }

        /// <summary>
        /// 统计查询（业务统计）
        /// </summary>
        /// <param name="beginDate"></param>
        /// <param name="endDate"></param>
        /// <param name="start"></param>
        /// <param name="limit"></param>
        /// <param name="sort"></param>
        /// <param name="dir"></param>
        /// <param name="totalCount"></param>
        /// <returns></returns>
        public List<BusinessStatisticModel> BusinessStatistic(
            List<string> groupIds,
            DateTime beginDate,
            DateTime endDate,
            string businessType,
            string staff,
            string window,
            int start,
            int limit,
            string sort,
            string dir,
            out int totalCount)
        {
            using (DbConnection conn = this.GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }
                // Takes the same filter and paging arguments as DetailSearch. FindBusinessChart
                // returns the same BusinessStatisticModel type without start, limit, sort and dir.
                return dao.BusinessStatistic(groupIds, beginDate, endDate, businessType, staff, window, start, limit, sort, dir, out totalCount, conn);
            }
        }

        /// <summary>
        /// 统计-业务统计-图表显示
        /// </summary>
        /// <param name="groupIds"></param>
        /// <param name="beginDate"></param>
        /// <param name="endDate"></param>
        /// <param name="businessType"></param>
        /// <param name="staff"></param>
        /// <param name="window"></param>
        /// <param name="totalCount"></param>
        /// <returns></returns>
        public List<BusinessStatisticModel> FindBusinessChart(
            List<string> groupIds,
            DateTime beginDate,
            DateTime endDate,
            string businessType,
            string staff,
            string window,
            out int totalCount)
        {
            using (DbConnection conn = this.GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }
                // No paging or sort arguments reach the DAO here, yet totalCount is still reported
                // through the out parameter.
                return dao.FindBusinessChart(groupIds, beginDate, endDate, businessType, staff, window, out totalCount, conn);
            }
        }

        /// <summary>
        /// 统计分析-员工统计
        /// </summary>
        /// <param name="beginDate"></param>
        /// <param name="endDate"></param>
        /// <param name="start"></param>
        /// <param name="limit"></param>
        /// <param name="sort"></param>
        /// <param name="dir"></param>
        /// <param name="totalCount"></param>
        /// <returns></returns>
        public List<StaffStatisticModel> FindStaff(
            List<string> groupIds,
            DateTime beginDate,
            DateTime endDate,
            string businessType,
            string staff,
            string window,
            int start,
            int limit,
            string sort,
            string dir,
            out int totalCount)
        {
            using (DbConnection conn = this.GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }
                // Staff counterpart of BusinessStatistic, with the same filters and paging
                // arguments, returning StaffStatisticModel rows.
                return dao.FindStaff(groupIds, beginDate, endDate, businessType, staff, window, start, limit, sort, dir, out totalCount, conn);
            }
        }

        /// <summary>
        /// 员工统计图表
        /// </summary>
        /// <param name="groupIds"></param>
        /// <param name="beginDate"></param>
        /// <param name="endDate"></param>
        /// <param name="businessType"></param>
        /// <param name="staff"></param>
        /// <param name="window"></param>
        /// <param name="totalCount"></param>
        /// <returns></returns>
        public List<StaffStatisticModel> FindStaffChart(
            List<string> groupIds,
            DateTime beginDate,
            DateTime endDate,
            string businessType,
            string staff,
            string window,
            out int totalCount)
        {
            using (DbConnection conn = this.GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }
                // Unpaged counterpart of FindStaff, returning the same StaffStatisticModel type.
                return dao.FindStaffChart(groupIds, beginDate, endDate, businessType, staff, window, out totalCount, conn);
            }
        }

        /// <summary>
        /// 查询业务类型
        /// </summary>
        /// <param name="groupIds"></param>
        /// <returns></returns>
        public List<BusinessTypeModel> FindSearchBusinessType(List<string> groupIds)
        {
            using (DbConnection conn = this.GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }
                // Only the group ids are passed, so the business types offered as filters do not
                // depend on dates or the other filters.
                return dao.FindSearchBusinessType(groupIds, conn);
            }
        }

        /// <summary>
        /// 查询员工
        /// </summary>
        /// <param name="groupIds"></param>
        /// <returns></returns>
        public List<StaffModel> FindSearchStaff(List<string> groupIds)
        {
            using (DbConnection conn = this.GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }
                // Like FindSearchBusinessType, the staff list depends only on the group ids.
                return dao.FindSearchStaff(groupIds, conn);
            }
        }
    }
}
