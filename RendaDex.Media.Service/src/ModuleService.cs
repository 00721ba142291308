/*
 * Manages TV modules and module groups: paged listing, editing, and the links from a group to its
 * modules, channels and televisions. Each public method gets a connection from GetConnection,
 * opens it if it is not open, hands it to the one IModuleServiceDAO and lets the using block
 * dispose it when the method returns or throws. Writes that touch several rows open a transaction
 * on that connection and commit only when the DAO reports success. Reads and the simple insert run
 * without one. Apart from the DAO fetched once in the constructor, no state is kept between calls.
 */
using System;
using System.Collections.Generic;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB;
using System.Data.Common;
using System.Data;
using RendaDex.Media.Model.DB.WM;

namespace RendaDex.Media.Service
{
    /// <summary>
    /// 模块服务类
    /// </summary>
    public class ModuleService : BaseService
    {

        #region 内部变量

        /// <summary>
        /// Fetched once per instance and shared by every method, while each call still gets its own
        /// connection.
        /// </summary>
        private IModuleServiceDAO DAO;
        #endregion

        #region 构造函数
        /// <summary>
        /// 初始化模块服务
        /// </summary>
        public ModuleService()
        {
            // The object from GetDAO is cast directly, so one that does not implement
            // IModuleServiceDAO makes the constructor throw InvalidCastException.
            DAO = (IModuleServiceDAO)GetDAO("ModuleServiceDAO");
        }
        #endregion

        #region 共用部分
        /// <summary>
        /// 得到所有模块信息
        /// </summary>
        /// <param name="start">分页起始位置</param>
        /// <param name="limit">每页行数</param>
        /// <param name="count">总数</param>
        /// <param name="moduleName">模块名称</param>
        /// <returns>模块信息列表</returns>
        public List<WmTvModuleModel> GetAllModuleInfo(int start, int limit, out int count, string moduleName)
        {
            using (DbConnection connection = GetConnection())
            {
                // Opening only when not open lets GetConnection hand back a connection in either
                // state; the same guard recurs in each method below.
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                // The DAO fills count. Returning from inside the using still disposes the
                // connection after the list is built.
                return DAO.GetAllModuleInfo(start, limit, out count, moduleName, connection);
            }
        }

        /// <summary>
        /// 获取模块组可选通道列表
        /// </summary>
        /// <param name="groupId">模块组ID</param>
        /// <returns>可选通道列表</returns>
        public List<ModuleInfoModel> GetModuleCanSelectedChannel(string groupId)
        {

            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                return DAO.GetModuleCanSelectedChannel(groupId, connection);
            }
        }

        /// <summary>
        /// 获取模块组已选通道列表
        /// </summary>
        /// <param name="groupId">模块组ID</param>
        /// <returns>已选通道列表</returns>
        public List<ModuleInfoModel> GetModuleAlreadySelectedChannel(string groupId)
        {

            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                return DAO.GetModuleAlreadySelectedChannel(groupId, connection);
            }
        }

        /// <summary>
        /// 修改模块信息
        /// </summary>
        /// <param name="model">模块信息</param>
        /// <param name="userId">用户ID</param>
        /// <returns>是否修改成功</returns>
        public bool ModifyModuleInfo(WmTvModuleModel model, string userId)
        {

            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                // RepeatableRead keeps rows read in this transaction from being changed by others
                // until it ends. If the DAO throws, neither Commit nor Rollback runs here, and the
                // transaction is disposed uncommitted along with the connection.
                using (DbTransaction tran = connection.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    bool result = DAO.ModifyModuleInfo(model, userId, connection);
                    if (result)
                    {
                        tran.Commit();
                        return true;
                    }

                    // A false result undoes whatever the DAO wrote before it reported failure.
                    tran.Rollback();
                    return false;
                }
            }
        }

        /// <summary>
        /// 得到所有模块组信息
        /// </summary>
        /// <param name="start">分页起始位置</param>
        /// <param name="limit">每页行数</param>
        /// <param name="count">总数</param>
        /// <param name="groupName">组名称</param>
        /// <returns>模块组信息列表</returns>
        public List<WmTvModuleGroupModel> GetAllModuleGroup(int start, int limit, out int count, string groupName, UserModel user)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                // The user is handed to the DAO, which applies it to the query.
                return DAO.GetAllModuleGroup(start, limit, out count, groupName, connection, user);
            }
        }

        /// <summary>
        /// 保存模块组模块关系
        /// </summary>
        /// <param name="groupId">模块组ID</param>
        /// <param name="moduleIds">模块ID列表</param>
        /// <param name="userId">用户ID</param>
        /// <returns>修改模块组模块关系是否成功</returns>
        public bool SaveGroupModuleRel(string groupId, List<string> moduleIds, string userId)
        {

            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                using (DbTransaction tran = connection.BeginTransaction())
                {
                    try
                    {
                        // All links of the group are removed first and rebuilt from moduleIds, so
                        // the list is the complete new set. An empty list leaves the group with no
                        // modules.
                        DAO.DeleteGroupModuleRel(new List<string> { groupId }, connection);

                        for (int i = 0; i < moduleIds.Count; i++)
                        {
                            // The index i is stored with each link, so for ["m1","m2"] m1 gets 0
                            // and m2 gets 1, keeping the caller's order.
                            DAO.AddGroupModuleRel(i, moduleIds[i], groupId, userId, connection);
                        }
                        tran.Commit();
                        return true;
                    }
                    catch (Exception ex)
                    {
                        // An exception from the delete or any add undoes the whole rebuild before
                        // it is thrown on to the caller.
                        tran.Rollback();
                        throw ex;
                    }
                }
            }
        }

        /// <summary>
        /// 添加模块组信息
        /// </summary>
        /// <param name="model">模块组信息</param>
        /// <param name="userId">用户ID</param>
        /// <returns>添加模块组信息是否成功</returns>
        public bool AddModuleGroup(WmTvModuleGroupModel model, string userId)
        {

            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                return DAO.AddModuleGroup(model, userId, connection);
            }
        }

        /// <summary>
        /// 修改模块组信息
        /// </summary>
        /// <param name="model">模块组信息</param>
        /// <param name="userId">用户ID</param>
        /// <returns>修改模块组信息是否成功</returns>
        public bool ModifyModuleGroup(WmTvModuleGroupModel model, string userId)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                using (DbTransaction tran = connection.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    bool result = DAO.ModifyModuleGroup(model, userId, connection);
                    if (result)
                    {
                        tran.Commit();
                        return true;
                    }

                    tran.Rollback();
                    return false;
                }
            }
        }

        /// <summary>
        /// 删除模块组信息
        /// </summary>
        /// <param name="groupIds">模块组ID列表</param>
        /// <returns>删除模块组信息是否成功</returns>
        public bool DeleteModuleGroup(List<string> groupIds)
        {

            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                // Links go before the groups they point to. The DAO results are not checked, so
                // true means only that neither call threw.
                DAO.DeleteGroupModuleRel(groupIds, connection);
                DAO.DeleteModuleGroup(groupIds, connection);
                return true;
            }
        }

        /// <summary>
        /// 保存模块组电视机关系
        /// </summary>
        /// <param name="groupId">模块组ID</param>
        /// <param name="televisionIds">电视机ID列表</param>
        /// <param name="userId">用户ID</param>
        /// <returns>修改模块组电视机关系是否成功</returns>
        public bool SaveModuleGroupTelevisionRel(string groupId, List<string> televisionIds, string userId)
        {

            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                using (DbTransaction tran = connection.BeginTransaction())
                {
                    // Both deletes run before any add, so no row written below is removed in the
                    // same call.
                    bool result = DAO.DeleteModuleGroupTelevisionRel(groupId, connection);
                    bool deleteResult = DAO.DeleteModuleGroupTelevisionRelByTelevisionId(televisionIds, connection);
                    bool addResult = true;
                    // The loop stops at the first add that reports false; links already added are
                    // then undone by the rollback below.
                    for (int i = 0; i < televisionIds.Count; i++)
                    {
                        bool result1 = DAO.AddModuleGroupTelevisionRel(televisionIds[i], groupId, userId, connection);
                        if (!result1)
                        {
                            addResult = false;
                            break;
                        }
                    }
                    // Commit needs both the group-side delete and every add to report true.
                    if (result && addResult)
                    {
                        tran.Commit();
                        return true;
                    }
                    else
                    {
                        tran.Rollback();
                        return false;
                    }

                }

            }
        }


        /// <summary>
        /// 删除电视机模块组关系
        /// </summary>
        /// <param name="dataIds">关系ID列表</param>
        /// <returns>删除电视机模块组关系是否成功</returns>
        public bool DeleteTelevisionModuleGroupRel(List<string> dataIds)
        {

            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                // Removes by relation row IDs, not by group or television IDs, and runs without a
                // transaction.
                return DAO.DeleteTelevisionModuleGroupRel(dataIds, connection);
            }
        }

        /// <summary>
        /// 获取模块组可选电视机列表
        /// </summary>
        /// <returns>可选电视机列表</returns>
        public List<PlayerModel> GetModuleCanSelectedTelevision()
        {

            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                // Takes no group ID, so the same list comes back whatever group is being edited.
                return DAO.GetModuleCanSelectedTelevision(connection);
            }
        }

        /// <summary>
        /// 获取模块组已选电视机列表
        /// </summary>
        /// <param name="groupId">模块组ID</param>
        /// <returns>已选电视机列表</returns>
        public List<PlayerModel> GetModuleAlreadySelectedTelevision(string groupId)
        {

            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                return DAO.GetModuleAlreadySelectedTelevision(groupId, connection);
            }
        }

        /// <summary>
        /// The user is passed through to the DAO, which decides which wards tied to modules are
        /// returned.
        /// </summary>
        public List<Model.DB.WM.WmWardModel> SelectWardByModule(Model.DB.UserModel user)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                return DAO.SelectWardByModule(connection, user);
            }
        }
        #endregion
    }
}
