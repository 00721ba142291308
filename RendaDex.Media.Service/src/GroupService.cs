/*
 * Wraps the group DAO, and for one insert the user DAO, so callers can look up and edit groups
 * without handling connections. Every public method gets a new connection from GetConnection,
 * opens it if it is not already open, and passes it to one DAO call or a short sequence of them.
 * The connection is disposed when the using block ends. Writes run inside a RepeatableRead
 * transaction that is committed only after every DAO call has returned, so an exception leaves the
 * work uncommitted. The only state shared between calls is the two DAO references set in the
 * constructor.
 */
using System;
using RendaDex.Media.IDAO;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.Service
{
    /// <summary>
    /// 组服务类
    /// </summary>
    public class GroupService : BaseService
    {
        /// <summary>
        /// 组dao
        /// </summary>
        private IGroupDAO groupDAO;


        /// <summary>
        /// 用户dao
        /// </summary>
        private IUserDAO userDAO;


        /// <summary>
        /// 一个初始化GroupService类的新实例
        /// </summary>
        public GroupService()
        {
            // GetDAO resolves a DAO by name. The cast throws InvalidCastException if the returned
            // object does not implement IGroupDAO, so a misconfigured name fails when the service
            // is built rather than on first use.
            groupDAO = (IGroupDAO)GetDAO("GroupDAO");
            userDAO = (IUserDAO)GetDAO("UserDAO");
        }
        /// <summary>
        /// 通過父节点ID查找孩子節點
        /// </summary>
        /// <param name="parentId">父ID</param>
        /// <returns>节点列表</returns>
        public List<GroupModel> GetChildrenByParentId(string parentId)
        {
            // The connection is disposed when this block exits, even after the return, so the list
            // the DAO returns must already be fully built by then.
            using (DbConnection connection = GetConnection())
            {
                // The state check keeps Open from being called on a connection that is already
                // open, which DbConnection rejects with InvalidOperationException.
                if (connection.State != System.Data.ConnectionState.Open)
                {
                    connection.Open();
                }
                return groupDAO.GetChildrenByParentId(parentId, connection);
            }
        }

        /// <summary>
        /// 增加
        /// </summary>
        /// <param name="groupModel">分组模型</param>
        /// <returns>分组主键</returns>
        public string Add(GroupModel groupModel)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != System.Data.ConnectionState.Open)
                {
                    connection.Open();
                }

                // If groupDAO.Add throws, Commit is skipped and disposing the uncommitted
                // transaction discards the insert.
                using (DbTransaction transaction = connection.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    string key = groupDAO.Add(groupModel, connection);
                    transaction.Commit();
                    // The key produced by groupDAO.Add reaches the caller only after Commit has
                    // succeeded.
                    return key;
                }
            }
        }

        /// <summary>
        /// 增加
        /// </summary>
        /// <param name="groupModel">分组模型</param>
        /// <param name="userId">用户ID</param>
        /// <returns>分组主键</returns>
        public string Add(GroupModel groupModel, string userId)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != System.Data.ConnectionState.Open)
                {
                    connection.Open();
                }

                using (DbTransaction transaction = connection.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    string key = groupDAO.Add(groupModel, connection);
                    // The new key is wrapped in a one-element list so the new group is allocated
                    // to userId in the same transaction. If the allocation throws, the group
                    // insert is not committed either.
                    userDAO.AllocateGroupToUser(userId, new List<string>() { key }, connection);
                    transaction.Commit();
                    return key;
                }
            }
        }
        /// <summary>
        /// 修改
        /// </summary>
        /// <param name="groupModel">分组模型</param>
        /// <returns>修改结果</returns>
        public bool Modify(GroupModel groupModel)
        {
            using (DbConnection connection = GetConnection())
            {
                if (System.Data.ConnectionState.Open != connection.State)
                {
                    connection.Open();
                }
                using (DbTransaction transaction = connection.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    groupDAO.Modify(groupModel, connection);
                    transaction.Commit();
                    // True means only that no exception occurred, because the DAO's own outcome is
                    // not inspected. Failures reach the caller only as exceptions.
                    return true;
                }
            }
        }
        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="id">分组主键</param>
        /// <returns>删除结果</returns>
        public bool Delete(string id)
        {
            using (DbConnection connection = GetConnection())
            {
                if (System.Data.ConnectionState.Open != connection.State)
                {
                    connection.Open();
                }
                using (DbTransaction transaction = connection.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // As in Modify, success is reported as true and any error surfaces only as an
                    // exception before Commit.
                    groupDAO.Delete(id, connection);
                    transaction.Commit();
                    return true;
                }
            }
        }
        /// <summary>
        /// 通过分组主键查找分组
        /// </summary>
        /// <param name="id">分组主键</param>
        /// <returns>分组模型</returns>
        public GroupModel FindByID(string id)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != System.Data.ConnectionState.Open)
                {
                    connection.Open();
                }
                // Whatever the DAO yields for an unknown id is returned as it is, because the
                // service adds no null handling of its own.
                return groupDAO.FindByID(id, connection);
            }
        }

        /// <summary>
        /// 查找分组的孩子个数
        /// </summary>
        /// <param name="parentId">父ID</param>
        /// <returns>个数</returns>
        public int GetChildrenCount(String parentId)
        {
            using (DbConnection connection = GetConnection())
            {
                if (System.Data.ConnectionState.Open != connection.State)
                {
                    connection.Open();
                }
                // The count comes straight from the DAO on the same connection pattern, with no
                // caching between calls.
                return groupDAO.GetChildrenCount(parentId, connection);
            }
        }

        /// <summary>
        /// 查找分组
        /// </summary>
        /// <param name="name">分组名称</param>
        /// <returns>分组模型列表</returns>
        public IList<GroupModel> FindByName(string name)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != System.Data.ConnectionState.Open)
                {
                    connection.Open();
                }
                // Matching by name is done entirely in the DAO. IsExist builds on this result.
                return groupDAO.FindByName(name, connection);
            }

        }
        /// <summary>
        /// 查找分组
        /// </summary>
        /// <param name="code">分组代码</param>
        /// <returns>分组模型列表</returns>
        public IList<GroupModel> FindByCode(string code)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != System.Data.ConnectionState.Open)
                {
                    connection.Open();
                }
                return groupDAO.FindByCode(code, connection);
            }

        }

        /// <summary>
        /// 查找分配的分组
        /// </summary>
        /// <param name="userId">用户ID</param>
        /// <returns>分组模型列表</returns>
        public IList<GroupModel> FindGroupByUserId(string userId)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != System.Data.ConnectionState.Open)
                {
                    connection.Open();
                }
                // Returns the groups the DAO links to userId, as assigned through
                // AllocateGroupToUser in Add.
                return groupDAO.FindGroupByUserId(userId, connection);
            }
        }
        /// <summary>
        /// 查找子分组
        /// </summary>
        /// <param name="parentId">父ID</param>
        /// <returns>分组模型列表</returns>
        public IList<GroupModel> FindGroupByParentId(string parentId)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != System.Data.ConnectionState.Open)
                {
                    connection.Open();
                }
                // Makes the same DAO call as GetChildrenByParentId, exposed with an IList return
                // type.
                return groupDAO.GetChildrenByParentId(parentId, connection);
            }
        }


        /// <summary>
        /// 查找所有分配的分组（包含父）
        /// </summary>
        /// <param name="groups">分组模型列表</param>
        /// <param name="userId">用户ID</param>
        /// <returns>分组模型列表</returns>
        public IList<GroupModel> FindAllGroupByUserIds(IList<GroupModel> groups, string userId)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != System.Data.ConnectionState.Open)
                {
                    connection.Open();
                }
                // The DAO takes a list of user ids, so the single userId is wrapped in a
                // one-element list. The groups argument is passed through unchanged.
                List<string> userIds = new List<string>();
                userIds.Add(userId);
                return groupDAO.FindAllGroupByUserIds(groups, userIds, connection);
            }
        }

        /// <summary>
        /// 检测分组是否存在
        /// </summary>
        /// <param name="parentId">父ID</param>
        /// <param name="name">分组名称</param>
        /// <returns>检测结果</returns>
        public bool IsExist(string parentId, string name)
        {
            // FindByName opens and closes its own connection, so this method runs no query of its
            // own. Every group with the given name is scanned, and the first one under parentId
            // makes the answer true.
            foreach (GroupModel groupModel in FindByName(name))
            {
                // The string == operator compares by value, and a null parentId matches only
                // groups whose ParentId is also null. Example: with groups named "A" under parents
                // "1" and "2", IsExist("2","A") is true and IsExist("3","A") is false.
                if (groupModel.ParentId == parentId)
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// 查找所有
        /// </summary>
        /// <returns>分组列表</returns>
        public List<GroupModel> FindAll()
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != System.Data.ConnectionState.Open)
                {
                    connection.Open();
                }
                // Loads every group in one DAO call, so the full list is held in memory.
                return groupDAO.FindAll(connection);
            }
        }

        /// <summary>
        /// 查询分组总数
        /// </summary>
        /// <returns>分组总数</returns>
        public int GetCount()
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != System.Data.ConnectionState.Open)
                {
                    connection.Open();
                }
                // Counts all groups, independent of any name, code or parent.
                return groupDAO.GetCount(connection);
            }
        }


        /// <summary>
        /// 通过播放器主键查找播放器组
        /// </summary>
        /// <param name="deviceId">播放器主键</param>
        /// <returns>播放器组模型</returns>
        public GroupModel FindGroupByDeviceId(string deviceId)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != System.Data.ConnectionState.Open)
                {
                    connection.Open();
                }
                // Resolves the group a player belongs to in one DAO call. An unknown device id
                // yields whatever the DAO returns for no match.
                return groupDAO.FindGroupByDeviceId(deviceId, connection);
            }
        }
    }
}
