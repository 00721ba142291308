/*
 * Synchronized groups of players are stored and queried through one DAO, with each call on its own
 * connection. Rows are SycGroupModel objects whose Name field holds the group id: SaveSycGroup
 * writes it there, and the device lookups read it back to find the rest of the group. Only
 * SaveSycGroup and SetMaster use a transaction and catch exceptions; they log the error, roll back
 * and return false. The other methods return the DAO's result directly and let exceptions
 * propagate.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.Service
{
    public class SycGroupService : BaseService
    {
        /// <summary>
        /// Set once in the constructor with "as", so a lookup of another type leaves it null.
        /// </summary>
        ISycGroupDAO sycGroupDAO;

        public SycGroupService()
        {
            this.sycGroupDAO = GetDAO("SycGroupDAO") as ISycGroupDAO;
        }

        /// <summary>
        /// 查找同步分组
        /// </summary>
        public List<SycGroupModel> FindAllSycGroup()
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open) { conn.Open(); }

                return sycGroupDAO.FindAllSycGroup(conn);
            }
        }

        /// <summary>
        /// 添加
        /// </summary>
        public bool AddSycGroup(SycGroupModel model)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open) { conn.Open(); }

                return sycGroupDAO.AddSycGroup(model, conn);
            }
        }

        /// <summary>
        /// 保存
        /// </summary>
        public bool SaveSycGroup(string groupId, List<SycGroupModel> models)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open) { conn.Open(); }

                using (DbTransaction transaction = conn.BeginTransaction(System.Data.IsolationLevel.RepeatableRead))
                {
                    try
                    {
                        // An empty list commits nothing and returns true. A null list throws
                        // inside the try, so the call rolls back and returns false.
                        for (int i = 0; i < models.Count; i++)
                        {
                            // Each model's Name is overwritten with the group id before it is
                            // saved, which also changes the caller's objects.
                            // FindPlayersByDeviceId reads Name back as the group id.
                            models[i].Name = groupId;
                            sycGroupDAO.SaveSycGroup(models[i], conn);
                        }

                        transaction.Commit();
                        return true;
                    }
                    catch (Exception ex)
                    {
                        // Any exception from any row is logged, and the transaction is rolled back
                        // before false is returned.
                        nlog.Error(ex);
                        transaction.Rollback();
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// 根据分组编号删除
        /// </summary>
        public bool DeleteSycGroupByGroupId(string groupId)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open) { conn.Open(); }

                // Players of the group are removed before the group row. The two deletes are not
                // wrapped in a transaction here, and only the second call's result is returned.
                sycGroupDAO.DeletePlayerByGroupId(groupId, conn);

                return sycGroupDAO.DeleteSycGroupByGroupId(groupId, conn);
            }
        }

        /// <summary>
        /// 根据设备id删除分组
        /// </summary>
        public bool DeletePlayerByDeviceIds(string groupId, List<string> deviceList)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open) { conn.Open(); }

                return sycGroupDAO.DeletePlayerByDeviceIds(groupId, deviceList, conn);
            }
        }

        /// <summary>
        /// 分页查找同步分组下的播放器
        /// </summary>
        public List<SycGroupModel> FindPlayerPageByGroupId(string groupId, int start, int limit, string sort, string direction, string filter, out int totalCount)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open) { conn.Open(); }

                // The count uses the same group id and filter as the page query, so totalCount is
                // the number of matching rows across all pages. The two queries run one after the
                // other on the same connection.
                totalCount = sycGroupDAO.GetCountByGroupId(groupId, filter, conn);

                return sycGroupDAO.FindPlayerPageByGroupId(groupId, start, limit, sort, direction, filter, conn);
            }
        }

        /// <summary>
        /// 根据设备编号查找设备所属的分组的播放器
        /// </summary>
        public List<SycGroupModel> FindPlayersByDeviceId(string deviceId)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open) { conn.Open(); }

                // The device's own row is found first, and its Name supplies the group id for the
                // second query.
                SycGroupModel player = sycGroupDAO.FindPlayerByDeviceId(deviceId, conn);

                // Returns null, not an empty list, when the device has no row or its row has an
                // empty Name, so callers must check for null.
                if (player == null || string.IsNullOrEmpty(player.Name))
                {
                    return null;
                }

                return sycGroupDAO.FindPlayersByGroupId(player.Name, conn);
            }
        }

        /// <summary>
        /// Same two-step lookup as FindPlayersByDeviceId, with the same null result for an
        /// ungrouped device, but the second query is FindSyncMedicalPlayersByGroupId.
        /// </summary>
        public List<SycGroupModel> FindSyncMedicalPlayersByDeviceId(string deviceId)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open) { conn.Open(); }

                SycGroupModel player = sycGroupDAO.FindPlayerByDeviceId(deviceId, conn);

                if (player == null || string.IsNullOrEmpty(player.Name))
                {
                    return null;
                }

                return sycGroupDAO.FindSyncMedicalPlayersByGroupId(player.Name, conn);
            }
        }

        /// <summary>
        /// 根据分组编号查询设备数量
        /// </summary>
        public int GetCountByGroupId(string groupId)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open) { conn.Open(); }

                // An empty filter is passed, so this returns the same count that
                // FindPlayerPageByGroupId reports in totalCount when its filter is "".
                return sycGroupDAO.GetCountByGroupId(groupId, "", conn);
            }
        }

        /// <summary>
        /// 是否已经存在GroupName的分组
        /// </summary>
        public bool IsExistGroupName(string groupName)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open) { conn.Open(); }

                return sycGroupDAO.IsExistGroupName(groupName, conn);
            }
        }

        /// <summary>
        /// 根据设备编号存在的播放器
        /// </summary>
        public List<SycGroupModel> FindExistPlayers(string groupId, List<string> deviceIds)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open) { conn.Open(); }

                return sycGroupDAO.FindExistPlayers(groupId, deviceIds, conn);
            }
        }

        /// <summary>
        /// 根据分组编号设置主机
        /// </summary>
        public bool SetMaster(string groupId, string deviceId)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open) { conn.Open(); }

                using (DbTransaction transaction = conn.BeginTransaction(System.Data.IsolationLevel.RepeatableRead))
                {
                    try
                    {                       
                        // The group's state is first set to "b" with an empty device id, then to
                        // "m" for the given device. The && skips the second call when the first
                        // returns false. Commit happens only when both return true; otherwise the
                        // transaction rolls back and false is returned.
                        if (sycGroupDAO.UpdateSycGroupState(groupId, "", "b", conn) && sycGroupDAO.UpdateSycGroupState(groupId, deviceId, "m", conn))
                        {
                            transaction.Commit();
                            return true;
                        }
                        else
                        {
                            transaction.Rollback();
                            return false;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions are logged, rolled back and turned into false rather than
                        // rethrown.
                        nlog.Error(ex);
                        transaction.Rollback();
                        return false;
                    }
                }
            }
        }
    }
}
