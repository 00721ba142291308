/*
 * Provides the live-broadcast operations on channel groups, categories, servers, channels and
 * group-to-channel links, each method delegating to one DAO that the constructor resolves by name.
 * Every method takes a connection from GetConnection, opens it if needed, passes it to the DAO and
 * disposes it when its using block ends, so whatever the DAO returns must no longer need that
 * connection. Group add and the category and server writes go straight to the DAO. Group delete,
 * the group-channel save and the channel writes run inside a transaction begun on that same
 * connection and call Commit only on success. Paged reads pass start and limit through and hand
 * back the total through count.
 */
using RendaDex.Media.IDAO;
using RendaDex.Media.Model;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.DB.WM;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System;

namespace RendaDex.Media.Service
{
    /// <summary>
    /// 直播信息服务
    /// </summary>
    public class LiveService : BaseService
    {
        /// <summary>
        /// Set once by the constructor and shared by every method; each DAO call receives the
        /// connection as an argument.
        /// </summary>
        private ILiveServiceDAO DAO;
        public LiveService()
        {
            // The DAO is looked up by the name LiveServiceDAO and cast. An object that does not
            // implement ILiveServiceDAO throws InvalidCastException here, so construction fails. A
            // null result casts to null, and every later method call then throws
            // NullReferenceException.
            DAO = (ILiveServiceDAO)GetDAO("LiveServiceDAO");
        }

        /// <summary>
        /// 获取所有直播组信息
        /// </summary>
        /// <param name="start"></param>
        /// <param name="limit"></param>
        /// <param name="count">输出：总数</param>
        /// <param name="groupName">搜索名称</param>
        /// <param name="user"></param>
        /// <returns></returns>
        public List<ChannelGroupModel> GetAllGroup(int start, int limit, out int count, string groupName, UserModel user)
        {
            // The return value is computed before the using block disposes the connection, so the
            // returned list has to be complete by the time the DAO hands it back.
            using (DbConnection sconn = GetConnection())
            { 
                // GetConnection may return a connection that is already open, and calling Open on
                // an open DbConnection throws InvalidOperationException, so Open runs only when
                // needed. Every method in these services repeats this guard.
                if (sconn.State != ConnectionState.Open)
                {
                    sconn.Open();
                }
                // count is assigned by the DAO through the out parameter; groupName and user are
                // passed through unchanged.
                return DAO.GetAllGroup(start, limit, out count, groupName, sconn, user);
            }
        }

        /// <summary>
        /// 删除直播组
        /// </summary>
        /// <param name="groupIds"></param>
        /// <returns></returns>
        public bool DeleteGroup(List<string> groupIds)
        {
            using (DbConnection sconn = GetConnection())
            { 
                if (sconn.State != ConnectionState.Open)
                {
                    sconn.Open();
                }
                // RepeatableRead keeps rows read inside the transaction from being changed by
                // others until commit or rollback.
                using (DbTransaction tran = sconn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    try
                    {
                        // The group's relation rows are deleted before the group rows themselves.
                        // Both calls use sconn and both run before Commit.
                        DAO.DeleteGroupChannelRel(groupIds, sconn);
                        DAO.DeleteGroup(groupIds, sconn);
                        tran.Commit();
                        // This is the only return, so the method never returns false: it either
                        // returns true or throws.
                        return true;
                    }
                    catch (Exception ex)
                    {
                        // On any failure the error is logged, the transaction is rolled back, and
                        // the same exception is thrown on to the caller.
                        nlog.Error(ex);
                        tran.Rollback();
                        throw ex;
                    }
                }
            }
        }

        /// <summary>
        /// 添加直播组
        /// </summary>
        /// <param name="model"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public bool AddGroup(ChannelGroupModel model, string userId)
        {
            using (DbConnection sconn = GetConnection())
            {
                if (sconn.State != ConnectionState.Open)
                {
                    sconn.Open();
                }
                // No transaction here; the DAO's boolean is the whole result.
                return DAO.AddGroup(model, userId, sconn);
            }
        }

        /// <summary>
        /// 获取直播组可选的直播通道
        /// </summary>
        /// <param name="groupId"></param>
        /// <returns></returns>
        public List<ChannelInfoModel> GetCanSelectedChannel(string groupId)
        {
            using (DbConnection sconn = GetConnection())
            {
                if (sconn.State != ConnectionState.Open)
                {
                    sconn.Open();
                }
                // groupId is the only filter passed through; compare GetAlreadySelectedChannel,
                // which takes the same argument.
                return DAO.GetCanSelectedChannel(groupId, sconn);
            }
        }

        /// <summary>
        /// 获取直播组所已经选中的直播通道
        /// </summary>
        /// <param name="groupId"></param>
        /// <returns></returns>
        public List<ChannelInfoModel> GetAlreadySelectedChannel(string groupId)
        {
            using (DbConnection sconn = GetConnection())
            {
                if (sconn.State != ConnectionState.Open)
                {
                    sconn.Open();
                }
                return DAO.GetAlreadySelectedChannel(groupId, sconn);
            }
        }

        /// <summary>
        /// 保存(通道组和通道的关系)
        /// </summary>
        /// <param name="groupId"></param>
        /// <param name="channelIds"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public bool SaveGroupChannelRel(string groupId,List<string> channelIds,string userId)
        {
            using (DbConnection sconn = GetConnection())
            {
                if (sconn.State != ConnectionState.Open)
                {
                    sconn.Open();
                }
                // Uses the provider's default isolation level, unlike the RepeatableRead that the
                // other transactional methods in this class use.
                using (DbTransaction tran = sconn.BeginTransaction())
                {
                    try
                    {
                        // The group's existing relations are removed first, so the saved list
                        // replaces the old set instead of adding to it. An empty channelIds
                        // therefore commits a group with no channels.
                        DAO.DeleteGroupChannelRel(groupId,sconn);
                        // The loop index is the first argument, so each link carries its position
                        // in channelIds: for ["c1","c2"] the calls are (0,"c1") and (1,"c2"). A
                        // null channelIds throws NullReferenceException at Count, which the catch
                        // rolls back and rethrows.
                        for (int i = 0; i < channelIds.Count; i++)
                        {
                            DAO.AddGroupChannelRel(i, channelIds[i], groupId, userId, sconn);
                        }
                        tran.Commit();
                        return true;
                    }
                    catch (Exception e)
                    {
                        // If the delete or any add throws, Commit is never reached; the
                        // transaction is rolled back before the exception goes on to the caller.
                        tran.Rollback();
                        throw e;
                    }
                }
            }
        }

        /// <summary>
        /// 获取所有的直播分类信息
        /// </summary>
        /// <param name="start"></param>
        /// <param name="limit"></param>
        /// <param name="count">输出：总数</param>
        /// <param name="categoryName">搜索名称</param>
        /// <returns></returns>
        public List<ChannelCategoryModel> GetAllCategory(int start, int limit, out int count, string categoryName)
        {
            using (DbConnection sconn = GetConnection())
            { 
                if (sconn.State != ConnectionState.Open)
                {
                    sconn.Open();
                }
                // categoryName is passed through as the search value; count is set by the DAO.
                return DAO.GetAllCategory(start, limit, out count, categoryName, sconn);
            }
        }

        /// <summary>
        /// 删除直播分类信息
        /// </summary>
        /// <param name="categoryIds"></param>
        /// <returns></returns>
        public bool DeleteCategory(List<string> categoryIds)
        {
            using (DbConnection sconn = GetConnection())
            {
                if (sconn.State != ConnectionState.Open)
                {
                    sconn.Open();
                }
                // No transaction wraps the delete; the DAO's boolean is returned as is.
                return DAO.DeleteCategory(categoryIds, sconn);
            }
        }

        /// <summary>
        /// 添加直播分类信息
        /// </summary>
        /// <param name="model"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public bool AddCategory(ChannelCategoryModel model, string userId)
        {
            using (DbConnection sconn = GetConnection())
            {
                if (sconn.State != ConnectionState.Open)
                {
                    sconn.Open();
                }
                return DAO.AddCategory(model, userId, sconn);
            }
        }

        /// <summary>
        /// 修改直播分类信息
        /// </summary>
        /// <param name="model"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public bool ModifyCategory(ChannelCategoryModel model, string userId)
        {
            using (DbConnection sconn = GetConnection())
            {
                if (sconn.State != ConnectionState.Open)
                {
                    sconn.Open();
                }
                // Same pattern as AddCategory: one DAO call with the model and userId, with no
                // transaction.
                return DAO.ModifyCategory(model, userId, sconn);
            }
        }

        /// <summary>
        /// 获取所有的服务器信息
        /// </summary>
        /// <param name="start"></param>
        /// <param name="limit"></param>
        /// <param name="count">输出：总数</param>
        /// <param name="serverName">搜索名称</param>
        /// <param name="serverType">搜索类型</param>
        /// <returns></returns>
        public List<ChannelServerModel> GetAllServerInfo(int start, int limit, out int count, string serverName, string serverType)
        {
            using (DbConnection sconn = GetConnection())
            { 
                if (sconn.State != ConnectionState.Open)
                {
                    sconn.Open();
                }
                // Both serverName and serverType are passed through unchanged along with the
                // paging values.
                return DAO.GetAllServerInfo(start, limit, out count, serverName, serverType, sconn);
            }
        }

        /// <summary>
        /// 删除服务器信息
        /// </summary>
        /// <param name="serverIds"></param>
        /// <returns></returns>
        public bool DeleteServerInfo(List<string> serverIds)
        {
            using (DbConnection sconn = GetConnection())
            {
                if (sconn.State != ConnectionState.Open)
                {
                    sconn.Open();
                }
                // Unlike DeleteGroup and DeleteChannelInfo, server deletion is a single DAO call
                // with no transaction.
                return DAO.DeleteServerInfo(serverIds, sconn);
            }
        }

        /// <summary>
        /// 添加
        /// </summary>
        /// <param name="model"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public bool AddServerInfo(ChannelServerModel model, string userId)
        {
            using (DbConnection sconn = GetConnection())
            {
                if (sconn.State != ConnectionState.Open)
                {
                    sconn.Open();
                }
                return DAO.AddServerInfo(model, userId, sconn);
            }
        }

        /// <summary>
        /// 修改
        /// </summary>
        /// <param name="model"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public bool ModifyServerInfo(ChannelServerModel model, string userId)
        {
            using (DbConnection sconn = GetConnection())
            {
                if (sconn.State != ConnectionState.Open)
                {
                    sconn.Open();
                }
                return DAO.ModifyServerInfo(model, userId, sconn);
            }
        }

        /// <summary>
        /// 获取所有的直播通道
        /// </summary>
        /// <param name="start"></param>
        /// <param name="limit"></param>
        /// <param name="count"></param>
        /// <param name="channelName"></param>
        /// <returns></returns>
        public List<ChannelInfoModel> GetAllChannelInfo(int start, int limit, out int count, string channelName)
        {
            using (DbConnection sconn = GetConnection())
            { 
                if (sconn.State != ConnectionState.Open)
                {
                    sconn.Open();
                }
                // channelName is the only filter; count comes back through the out parameter.
                return DAO.GetAllChannelInfo(start, limit, out count, channelName, sconn);
            }
        }

        /// <summary>
        /// 删除直播通道
        /// </summary>
        /// <param name="channelIds"></param>
        /// <returns></returns>
        public bool DeleteChannelInfo(List<string> channelIds)
        {
            using (DbConnection sconn = GetConnection())
            {
                if (sconn.State != ConnectionState.Open)
                {
                    sconn.Open();
                }
                // Both DAO calls always run, even when the first returns false, because each
                // result is stored before either is tested.
                using (DbTransaction tran = sconn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // Channel rows are deleted before their group relations, the reverse of the
                    // order DeleteGroup uses.
                    bool channelDeleted = DAO.DeleteChannelInfo(channelIds, sconn);
                    bool relDeleted = DAO.DeleteChannelGroupRel(channelIds, sconn);
                    // Commit happens only when both calls report true; for example, channelDeleted
                    // true and relDeleted false rolls back and returns false. An exception from
                    // either call is not caught here and leaves the method without a commit.
                    if (channelDeleted && relDeleted)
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
        /// 添加直播通道
        /// </summary>
        /// <param name="model"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public bool AddChannelInfo(ChannelInfoModel model, string userId)
        {
            using (DbConnection sconn = GetConnection())
            {
                if (sconn.State != ConnectionState.Open)
                {
                    sconn.Open();
                }
                using (DbTransaction tran = sconn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // The DAO's boolean alone decides between commit and rollback; exceptions are
                    // not caught and propagate to the caller.
                    bool isSuccess = DAO.AddChannelInfo(model, userId, sconn);
                    if (isSuccess)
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
        /// 修改直播通道
        /// </summary>
        /// <param name="model"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public bool ModifyChannelInfo(ChannelInfoModel model, string userId)
        {
            using (DbConnection sconn = GetConnection())
            {
                if (sconn.State != ConnectionState.Open)
                {
                    sconn.Open();
                }
                using (DbTransaction tran = sconn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // Same shape as AddChannelInfo: commit on true, rollback and false otherwise,
                    // and no catch.
                    bool isSuccess = DAO.ModifyChannelInfo(model, userId, sconn);
                    if (isSuccess)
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
        /// 根据科室 获取病区信息
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public List<WmWardModel> SelectWardByLive(UserModel user)
        {
            using (DbConnection sconn = GetConnection())
            {
                if (sconn.State != ConnectionState.Open)
                {
                    sconn.Open();
                }
                // The user is the only input; it is passed through with the connection, and the
                // ward list comes from the DAO.
                return DAO.SelectWardByLive(sconn, user);
            }
        }
    }
}
