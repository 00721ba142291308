/*
 * Reads and writes duty-roster entries through one IShiftManagerDAO. It offers lookups by id or by
 * terminal name and week, a paged listing with a total count, and building, modifying or deleting
 * entries. Every method opens its own connection. Writes run inside a RepeatableRead transaction
 * and return true once the DAO call returns, while reads use no transaction.
 */
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB;
using System.Data;

namespace RendaDex.Media.Service
{
    public class ShiftManagerService:BaseService
    {
        /// <summary>
        /// 值班表数据Dao
        /// </summary>
        private IShiftManagerDAO shiftManagerDAO;
        public ShiftManagerService():base()
        {
            shiftManagerDAO = GetDAO("ShiftManagerDAO") as IShiftManagerDAO;
        }

        /// <summary>
        /// 通过终端名和周别查找值班表信息
        /// </summary>
        /// <param name="terminalName"></param>
        /// <param name="week"></param>
        /// <returns></returns>
        public ShiftManagerModel GetByWeekAndTerminalName(string terminalName, string week)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                    conn.Open();

                // The DAO takes the connection first, then the terminal name and week in this
                // method's parameter order.
                return shiftManagerDAO.GetByWeekAndTerminalName(conn,terminalName, week);
            }
        }

        /// <summary>
        /// 查询值班列表
        /// </summary>
        /// <param name="start"></param>
        /// <param name="limit"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public IList<ShiftManagerModel> FindPage(int start, int limit,out int count)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open) conn.Open();
                // count is the full row total from a separate query and does not depend on start
                // or limit; both queries share one connection.
                count = shiftManagerDAO.GetCount(conn);
                return shiftManagerDAO.GetPage(start, limit, conn);
            }
        }
        /// <summary>
        /// 值班表信息新增
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public bool Build(ShiftManagerModel model)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open) conn.Open();
                using (DbTransaction trans = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    shiftManagerDAO.Build(model, conn);

                    trans.Commit();

                    return true;
                }
            }
        }

        /// <summary>
        /// 值班表信息修改
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public bool Modify(ShiftManagerModel model)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open) conn.Open();
                using (DbTransaction trans = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    shiftManagerDAO.Modify(model, conn);

                    trans.Commit();

                    return true;
                }
            }
        }

        /// <summary>
        /// 值班表信息删除
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public bool DeleteById(IList<string> ids)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open) conn.Open();
                using (DbTransaction trans = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // All ids go to the DAO in one call, under a single commit.
                    shiftManagerDAO.DeleteById(ids, conn);

                    trans.Commit();

                    return true;
                }
            }
        }

        /// <summary>
        /// 通过ID查找值班信息
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ShiftManagerModel GetShiftById(string id)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                    conn.Open();
                // As in GetByWeekAndTerminalName, the connection is the first DAO argument.
                return shiftManagerDAO.GetShiftById(conn, id);
            }
        }
    }
}
