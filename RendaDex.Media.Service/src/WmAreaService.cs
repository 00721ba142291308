/*
 * Manages wards, departments, rooms and beds, the links between wards and departments, and the
 * bindings of player terminals to wards, rooms, beds and host terminals. Every method takes a
 * fresh connection from GetConnection, passes it to IWmAreaDAO and disposes it on return.
 * Multi-step writes run inside a transaction. Some commit only when each step reports true; others
 * roll back on any exception and rethrow it. The group tree used to filter terminals is walked
 * through IPlayerDAO. The overloads taking a UserModel forward to the userId versions with
 * user.Account, so both kinds of caller share the same DAO paths.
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
    /// 病区服务
    /// </summary>
    public class WmAreaService : BaseService
    {
        /// <summary>
        /// Obtained with an as-cast, so a wrong type from GetDAO leaves it null instead of
        /// throwing; the first method that uses it then throws NullReferenceException.
        /// </summary>
        IWmAreaDAO DAO = null;
        /// <summary>
        /// Used only to read child groups while expanding a group into its subtree.
        /// </summary>
        IPlayerDAO playerDAO = null;
        public WmAreaService()
        {
            DAO = GetDAO("WmAreaDAO") as IWmAreaDAO;
            // Unlike DAO above, this is a direct cast, so a wrong type throws InvalidCastException
            // during construction.
            playerDAO = (IPlayerDAO)GetDAO("PlayerDAO");
        }

        #region 病区管理

        /// <summary>
        /// 获取所有病区信息
        /// </summary>
        /// <param name="start">分页起始位置</param>
        /// <param name="limit">每页行数</param>
        /// <param name="count">总数</param>
        /// <param name="moduleName">模块名称</param>
        /// <returns>所有病区信息</returns>
        public List<WmWardModel> GetAllWmWardInfo(int start, int limit, out int count, string moduleName, List<string> WardCode)
        {
            // An out parameter must be assigned on every path; the DAO call below overwrites this
            // 0.
            count = 0;
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }
                // WardCode narrows the result to the given ward codes; how a null or empty list is
                // treated is up to the DAO.
                return DAO.GetAllWmWardInfo(start, limit, out count, moduleName, WardCode, connection);
            }
        }
        /// <summary>
        /// 保存病区关系
        /// </summary>
        /// <param name="WmWardId">病区ID</param>
        /// <param name="WmDeptIds">科室ID列表</param>
        /// <param name="userId">用户ID</param>
        /// <returns>修改病区科室关系是否成功</returns>
        public bool SaveWmWardRel(string WmWardId, List<string> WmDeptIds, string userId)
        {

            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                using (DbTransaction tran = connection.BeginTransaction())
                {
                    // Existing links of the ward are removed before the new list is written, so
                    // WmDeptIds is the complete new set.
                    bool result = DAO.DeleteWmWardRel(WmWardId, connection);

                    bool addResult = true;
                    for (int i = 0; i < WmDeptIds.Count; i++)
                    {
                        // i is stored as the order of each link; for ["d1","d2","d3"] the orders
                        // are 0, 1 and 2.
                        bool result1 = DAO.AddWmWardRel(i, WmDeptIds[i], WmWardId, userId, connection);
                        if (!result1)
                        {
                            addResult = false;
                            break;
                        }
                    }
                    // Commit needs the delete and every add to report true. The first false add
                    // breaks the loop, and everything written in this transaction is rolled back.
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
        /// 保存科室病区关系
        /// </summary>
        /// <param name="WmDeptId">科室ID</param>
        /// <param name="WmDeptIds">病区ID列表</param>
        /// <param name="userId">用户ID</param>
        /// <returns>修改科室病区关系是否成功</returns>
        public bool SaveWmDeptRel(string WmDeptId, List<string> WmDeptIds, string userId)
        {

            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                using (DbTransaction tran = connection.BeginTransaction())
                {
                    // Same rebuild as SaveWmWardRel, keyed by WmDeptId. Its links are cleared and
                    // the listed IDs are added in order with their index.
                    bool result = DAO.DeleteWmDeptRel(WmDeptId, connection);

                    bool addResult = true;
                    for (int i = 0; i < WmDeptIds.Count; i++)
                    {
                        bool result1 = DAO.AddWmDeptRel(i, WmDeptIds[i], WmDeptId, userId, connection);
                        if (!result1)
                        {
                            addResult = false;
                            break;
                        }
                    }
                    // Any false step discards the delete as well, so the old links survive a
                    // failed save.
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
        /// 查找病区下可选科室
        /// </summary>
        /// <param name="WardCodeId">病区ID</param>
        /// <returns>病区下可选科室列表</returns>
        public List<PlayerModel> GetCanSelectedDept(string WardCodeId)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                // Read-only lookup with no transaction; the ward ID goes straight to the DAO.
                return DAO.GetCanSelectedDept(WardCodeId, connection);
            }
        }

        /// <summary>
        /// 获取病区的最大序号
        /// </summary>
        public int GetWardRefInfoMaxOrderNO()
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                // Read-only; the DAO computes the value, and nothing here reserves it for a later
                // insert.
                return DAO.GetWardRefInfoMaxOrderNO(connection);
            }
        }

        /// <summary>
        /// 获取科室的最大序号
        /// </summary>
        public int GetDeptInfoMaxOrderNO()
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                return DAO.GetDeptInfoMaxOrderNO(connection);
            }
        }

        /// <summary> 
        /// 查找病区下已选科室
        /// </summary>
        /// <param name="WardCodeId">病区ID</param>
        /// <returns>病区下已选科室列表</returns>
        public List<PlayerModel> GetAlreadySelectedDept(string WardCodeId)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                return DAO.GetAlreadySelectedDept(WardCodeId, connection);
            }
        }

        /// <summary>
        /// 查找科室下可选病区
        /// </summary>
        /// <param name="DeptCodeId">科室ID</param>
        /// <returns>科室下可选病区列表</returns>
        public List<PlayerModel> GetCanSelectedWard(string DeptCodeId)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                return DAO.GetCanSelectedWard(DeptCodeId, connection);
            }
        }

        /// <summary>
        /// 查找科室下已选病区
        /// </summary>
        /// <param name="DeptCodeId">科室ID</param>
        /// <returns>科室下已选病区列表</returns>
        public List<PlayerModel> GetAlreadySelectedWard(string DeptCodeId)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                return DAO.GetAlreadySelectedWard(DeptCodeId, connection);
            }
        }

        /// <summary>
        /// 删除病区信息
        /// </summary>
        /// <param name="WmWardIds">病区ID列表</param>
        /// <returns>删除病区信息是否成功</returns>
        public bool DeleteWmWardInfo(List<string> WmWardIds)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                // Single-step delete inside a RepeatableRead transaction: committed on true,
                // rolled back on false, and disposed uncommitted if the DAO throws.
                using (DbTransaction tran = connection.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    bool result = DAO.DeleteWmWardInfo(WmWardIds, connection);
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
        /// 删除科室信息
        /// </summary>
        /// <param name="WmWardIds">科室ID列表</param>
        /// <returns>删除科室信息是否成功</returns>
        public bool DeleteWmDeptInfo(List<string> WmWardIds)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                using (DbTransaction tran = connection.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // Same commit-on-true pattern as DeleteWmWardInfo, applied to departments.
                    bool result = DAO.DeleteWmDeptInfo(WmWardIds, connection);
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
        /// 删除病区病房信息
        /// </summary>
        /// <param name="WmWardRoomIds">病区病房ID列表</param>
        /// <returns>删除病区病房信息是否成功</returns>
        public bool DeleteWmWardRoomInfo(List<string> WmWardRoomIds)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                using (DbTransaction tran = connection.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // Same commit-on-true pattern, applied to rooms.
                    bool result = DAO.DeleteWmWardRoomInfo(WmWardRoomIds, connection);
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
        /// 删除病区病床信息
        /// </summary>
        /// <param name="WmWardBedIds">病区病床ID列表</param>
        /// <returns>删除病区病床信息是否成功</returns>
        public bool DeleteWmWardBedInfo(List<string> WmWardBedIds)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                using (DbTransaction tran = connection.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // Same commit-on-true pattern, applied to beds.
                    bool result = DAO.DeleteWmWardBedInfo(WmWardBedIds, connection);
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
        #endregion

        #region 科室管理
        /// <summary>
        /// 获取所有科室信息
        /// </summary>
        /// <param name="start">分页起始位置</param>
        /// <param name="limit">每页行数</param>
        /// <param name="count">总数</param>
        /// <param name="categoryName">栏目名称</param>
        /// <returns>科室信息列表</returns>
        public List<WmDeptModel> GetAllWmDeptInfo(int start, int limit, out int count, string categoryName)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                // categoryName is passed as the filter text, and count receives the DAO's total.
                return DAO.GetAllWmDeptInfo(start, limit, out count, categoryName, connection);
            }
        }
        #endregion

        #region 病区病房管理
        /// <summary>
        /// 获取所有病区病房信息
        /// </summary>
        /// <param name="start">分页起始位置</param>
        /// <param name="limit">每页行数</param>
        /// <param name="count">总数</param>
        /// <param name="categoryName">栏目名称</param>
        /// <returns>病区病房信息列表</returns>
        public List<WmWardRoomModel> GetAllWmWardRoomInfo(int start, int limit, out int count, string categoryName, string WardCode)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                // WardCode limits the rooms to one ward, alongside the name filter.
                return DAO.GetAllWmWardRoomInfo(start, limit, out count, categoryName, WardCode, connection);
            }
        }
        #endregion

        #region 病区病床管理
        /// <summary>
        /// 获取所有病区病床信息
        /// </summary>
        /// <param name="start">分页起始位置</param>
        /// <param name="limit">每页行数</param>
        /// <param name="count">总数</param>
        /// <param name="wardCode">病区编码</param>
        /// <returns>病区病床信息列表</returns>
        public List<WmWardBedModel> GetAllWmWardBedInfo(int start, int limit, out int count, string wardCode)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                // Beds are filtered by ward code only; count receives the DAO's total.
                return DAO.GetAllWmWardBedInfo(start, limit, out count, wardCode, connection);
            }
        }
        #endregion

        #region 综合参数管理
        /// <summary>
        /// 获取所有病区参数关联信息
        /// </summary>
        /// <param name="start">分页起始位置</param>
        /// <param name="limit">每页行数</param>
        /// <param name="count">总数</param>
        /// <returns>病区参数关联信息列表</returns>
        public List<WmTvWardRefModel> GetAllWmPlayerWardRefInfo(int start, int limit, out int count, List<string> codeList, bool isAdmin, string wardcode, string groupId, List<string> groupIdList, string TvName, UserModel usermodel)
        {
            count = 0;
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }
                // When groupId is blank, groupIdList reaches the DAO as the caller passed it.
                if (!String.IsNullOrWhiteSpace(groupId))
                {
                    // Expands groupId into its whole subtree so that terminals in child groups are
                    // included. groupIdList must not be null on this path.
                    GetAllChildGroup(groupId, ref groupIdList, connection);
                    // GetAllChildGroup already appends groupId last, so after this line groupId is
                    // the final two entries of the list.
                    groupIdList.Add(groupId);
                }
                return DAO.GetAllWmTvWardRefInfo(start, limit, out count, codeList, wardcode, groupIdList, TvName, connection);
            }
        }

        /// <summary>
        /// Depth-first walk that appends each group after all of its descendants. For A with
        /// children B and C, and D under B, groupIds grows as D, B, C, A. The group tree must have
        /// no cycles, or the recursion never ends.
        /// </summary>
        private void GetAllChildGroup(string groupId, ref List<string> groupIds, DbConnection connection)
        {
            List<string> childGroupIds = new List<string>();
            // One query per group visited, all on the same open connection.
            childGroupIds = playerDAO.GetChildGroupsByGroupId(groupId, connection);
            foreach (var childId in childGroupIds)
            {
                GetAllChildGroup(childId, ref groupIds, connection);
            }
            // Appended after the loop, so children always come before their parent in the list.
            groupIds.Add(groupId);
        }
        #endregion

        #region 多功能病区设置
        /// <summary>
        /// 添加病区信息
        /// </summary>
        /// <param name="model">病区信息</param>
        /// <param name="userId">用户ID</param>
        /// <returns>添加病区信息是否成功</returns>
        public bool AddWmWardInfo(WmWardModel model, string userId)
        {

            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                using (DbTransaction tran = connection.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // Same commit-on-true pattern as the deletes above, applied to adding a ward.
                    bool result = DAO.AddWmWardInfo(model, userId, connection);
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
        /// 修改病区信息
        /// </summary>
        /// <param name="model">病区信息</param>
        /// <param name="userId">用户ID</param>
        /// <returns>修改病区信息是否成功</returns>
        public bool ModifyWmWardInfo(WmWardModel model, string userId)
        {

            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                using (DbTransaction tran = connection.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    bool result = DAO.ModifyWmWardInfo(model, userId, connection);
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
        /// 添加病区病房信息
        /// </summary>
        /// <param name="model">病区病房信息</param>
        /// <param name="BedIds">床位编码列表</param>
        /// <param name="userId">用户ID</param>
        /// <returns>添加病区病房信息是否成功</returns>
        public bool AddWmWardRoomInfo(WmWardRoomModel model, List<string> BedIds, string userId)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                using (DbTransaction tran = connection.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // An empty string from the DAO means the room was not added.
                    string ids = DAO.AddWmWardRoomInfo(model, userId, connection);
                    // Beds are tied to model.Id, not to the returned string. BedIds is null when
                    // this is reached through the UserModel overload.
                    bool BedResult = DAO.ModifyWmWardBedByBedId(model.Id, BedIds, connection);
                    // Both the room insert and the bed update must succeed before the transaction
                    // commits.
                    if (ids != "" && BedResult)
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
        /// 添加病区床位信息
        /// </summary>
        /// <param name="model">病区床位信息</param>
        /// <param name="userId">用户ID</param>
        /// <returns>添加病区床位信息是否成功</returns>
        public bool AddWmWardBedInfo(WmWardBedModel model, string userId)
        {

            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                // Single insert without a transaction; its result is returned as is.
                return DAO.AddWmWardBedInfo(model, userId, connection);
            }
        }
        /// <summary>
        /// 修改病区病房信息
        /// </summary>
        /// <param name="model">病区病房信息</param>
        /// <param name="userId">用户ID</param>
        /// <returns>修改病区病房信息是否成功</returns>
        public bool ModifyWmWardRoomInfo(WmWardRoomModel model, List<string> BedIds, string userId)
        {

            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                using (DbTransaction tran = connection.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // The room fields are written first, then the room-wide bed update, then the
                    // listed beds get model.Id. Running the per-bed update last makes it the final
                    // write for those beds.
                    bool result = DAO.ModifyWmWardRoomInfo(model, userId, connection);
                    bool result1 = DAO.ModifyWmWardBedByRoomId(model.Id, connection);
                    bool BedResult = DAO.ModifyWmWardBedByBedId(model.Id, BedIds, connection);
                    // Any of the three steps reporting false rolls back all three.
                    if (result && result1 && BedResult)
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
        /// 修改病区床位信息
        /// </summary>
        /// <param name="model">病区床位信息</param>
        /// <param name="userId">用户ID</param>
        /// <returns>修改病区床位信息是否成功</returns>
        public bool ModifyWmWardBedInfo(WmWardBedModel model, string userId)
        {

            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                using (DbTransaction tran = connection.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    bool result = DAO.ModifyWmWardBedInfo(model, userId, connection);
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
        /// 添加播放终端关联病区
        /// </summary>
        /// <param name="deviceIds">设备Id列表</param>
        /// <param name="WardCode">病区Code</param>
        /// <param name="userId">用户Id</param>
        /// <returns>添加播放终端关联病区是否成功</returns>
        public bool AddWmWardRefInfo(List<string> deviceIds, string WardCode, string userId)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                using (DbTransaction tran = connection.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    try
                    {
                        // Runs before the adds, so the rows added next are not removed by it; an
                        // exception in either step rolls both back.
                        DAO.DeleteWmTvWardRefInfo(deviceIds, WardCode, connection); //删除设备与病区的旧对应关系
                        for (var i = 0; i < deviceIds.Count; i++)
                        {
                            // Room, call number and enable are written as empty strings, so each
                            // row binds the device to the ward alone.
                            DAO.AddWmTvWardRefInfo(deviceIds[i], WardCode, userId, "", "", "", connection);
                        }
                        tran.Commit();
                        return true;
                    }
                    catch (Exception ex)
                    {
                        tran.Rollback();
                        throw ex;
                    }
                }
            }
        }

        /// <summary>
        /// 添加病区床位母子机关联
        /// </summary>
        /// <param name="deviceId">播放器ID</param>
        /// <param name="wardCode">病区Code</param>
        /// <param name="beds">病床名称列表</param>
        /// <param name="bedIdsList">病床ID列表</param>
        /// <param name="userId">用户Id</param>
        /// <param name="callNumber">呼叫器号</param>
        /// <param name="enable">监控开关</param>
        /// <returns>添加病区床位母子机关联是否成功</returns>
        public bool AddWmWardBedRefInfo(string deviceId, string wardCode, List<string> beds, List<string> bedIdsList, string userId, string roomId, string callNumber, string enable)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                using (DbTransaction tran = connection.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    try
                    {
                        DAO.DeleteWmTvWardRefInfo(deviceId, connection); //删除设备与病床的旧对应关系
                        // With beds, the device gets one row per bed. Without beds, it gets a
                        // single ward-level row carrying roomId, callNumber and enable.
                        if (beds != null && beds.Count > 0)
                        {
                            for (var i = 0; i < beds.Count; i++)
                            {
                                // beds and bedIdsList are read at the same index, so bedIdsList
                                // needs at least as many items as beds. Otherwise indexing throws
                                // ArgumentOutOfRangeException and the whole binding rolls back.
                                DAO.AddWmTvWardBedRefInfo(deviceId, wardCode, beds[i], bedIdsList[i], userId, roomId, callNumber, enable, connection);
                            }
                        }
                        else
                        {
                            DAO.AddWmTvWardRefInfo(deviceId, wardCode, userId, roomId, callNumber, enable, connection);
                        }
                        tran.Commit();
                        return true;
                    }
                    catch (Exception ex)
                    {
                        // The rollback also undoes the delete, so a failed add leaves the device's
                        // old binding in place.
                        tran.Rollback();
                        throw ex;
                    }
                }
            }
        }



        /// <summary>
        /// 添加科室信息
        /// </summary>
        /// <param name="model">科室信息</param>
        /// <param name="userId">用户ID</param>
        /// <returns>添加科室信息是否成功</returns>
        public bool AddWmDeptInfo(WmDeptModel model, string userId)
        {

            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                using (DbTransaction tran = connection.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // Same commit-on-true pattern, applied to adding a department.
                    bool result = DAO.AddWmDeptInfo(model, userId, connection);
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
        /// 修改科室信息
        /// </summary>
        /// <param name="model">科室信息</param>
        /// <param name="userId">用户ID</param>
        /// <returns>修改科室信息是否成功</returns>
        public bool ModifyWmDeptInfo(WmDeptModel model, string userId)
        {

            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                using (DbTransaction tran = connection.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    bool result = DAO.ModifyWmDeptInfo(model, userId, connection);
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
        /// 删除播放器关联信息
        /// </summary>
        /// <param name="deviceIds">设备ID列表</param>
        /// <param name="userId">操作人</param>
        /// <returns>删除播放器关联信息是否成功</returns>
        public bool DelWmPlayerWardRef(List<string> deviceIds, string userId)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                // Removes the bindings of all listed devices in one DAO call, without a
                // transaction.
                return DAO.DelWmTvWardRef(deviceIds, connection);
            }
        }

        /// <summary>
        /// 获取终端的病区code列表
        /// </summary>
        /// <param name="deviceId">终端ID</param>
        /// <returns>终端的病区code列表</returns>
        public List<string> GetWardCodeByPlayer(string deviceId)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                // A terminal may map to several ward codes, and the DAO returns all of them.
                return DAO.GetWardCodeByPlayer(deviceId, connection);
            }
        }

                /// <summary>
        /// Adds the room with no beds.
        /// </summary>
        public bool AddWmWardRoomInfo(WmWardRoomModel model, UserModel user)
        {
            // Forwards a null bed list with user.Account as the user ID; how the null list is
            // handled is decided by ModifyWmWardBedByBedId.
            return AddWmWardRoomInfo(model, null, user.Account);
        }

        /// <summary>
        /// Writes the room, its beds left as they are.
        /// </summary>
        public bool ModifyWmWardRoomInfo(WmWardRoomModel model, UserModel user)
        {
            using (DbConnection connection = GetConnection())
            {
                // Opened unconditionally and used without a transaction, so only the room row is
                // written and its beds are not touched.
                connection.Open();
                return DAO.ModifyWmWardRoomInfo(model, user.Account, connection);
            }
        }

        /// <summary>
        /// The room's beds become bedIds.
        /// </summary>
        public bool ModifyWmWardRoomBedRef(string wardCode, WmWardRoomModel model, List<string> bedIds, UserModel user)
        {
            using (DbConnection connection = GetConnection())
            {
                connection.Open();
                using (DbTransaction tran = connection.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // Runs before the per-bed update, so the beds in bedIds are written last for
                    // this room. The DAO results are ignored, so true means only that neither call
                    // threw.
                    DAO.ModifyWmWardBedByRoomId(model.Id, connection);
                    DAO.ModifyWmWardBedByBedId(model.Id, bedIds, connection);
                    tran.Commit();
                    return true;
                }
            }
        }

        /// <summary>
        /// Adapter that takes the user ID from user.Account.
        /// </summary>
        public bool ModifyWmWardBedInfo(WmWardBedModel model, UserModel user)
        {
            return ModifyWmWardBedInfo(model, user.Account);
        }

        /// <summary>
        /// Binds the terminal to the bed (and its room) of the ward, in place of its binding.
        /// </summary>
        public bool AddWmPlayerWardBedRefInfo(string deviceId, string wardCode, string bedId, UserModel user)
        {
            // The single bedId is passed as both the bed name and the bed ID, with no room or call
            // number and enable set to "1". AddWmWardBedRefInfo deletes the device's old binding
            // first.
            return AddWmWardBedRefInfo(deviceId, wardCode, new List<string> { bedId }, new List<string> { bedId }, user.Account, null, null, "1");
        }

        /// <summary>
        /// Binds the terminal to the room of the ward, in place of its binding.
        /// </summary>
        public bool AddWmPlayerWardRoomRefInfo(string deviceId, string wardCode, string roomId, UserModel user)
        {
            // Null bed lists send AddWmWardBedRefInfo down its ward-level branch, which stores
            // roomId with enable "1".
            return AddWmWardBedRefInfo(deviceId, wardCode, null, null, user.Account, roomId, null, "1");
        }

        /// <summary>
        /// Makes hostDeviceId the host terminal the terminal calls in the ward.
        /// </summary>
        public bool AddWmPlayerWardHostRefInfo(string deviceId, string wardCode, string hostDeviceId, UserModel user)
        {
            using (DbConnection connection = GetConnection())
            {
                connection.Open();
                using (DbTransaction tran = connection.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // Returning false here skips Commit, and disposing the transaction at the end
                    // of the using discards the change.
                    if (!DAO.SetWmTvWardHost(deviceId, wardCode, hostDeviceId, user.Account, connection)) return false;
                    tran.Commit();
                    return true;
                }
            }
        }

        public List<WmTvWardRefModel> GetAllWmWardHostInfo(int start, int limit, out int count, string wardCode)
        {
            using (DbConnection connection = GetConnection())
            {
                // Paged list of host bindings for one ward, read without a transaction; count
                // comes from the DAO.
                return DAO.GetAllWmWardHostInfo(start, limit, out count, wardCode, connection);
            }
        }
        #endregion
    }
}
