/*
 * Serves the program-send records (dispatches of programs to players) on top of several
 * data-access objects. Each public method opens its own connection, and each method that writes
 * runs inside one transaction on that connection. FindByDeviceId builds what a player should
 * receive: it drops older duplicates, attaches the program content, including inner programs, and
 * attaches the stored reset times. Add and RangeAdd store a send and, when the program has a
 * positive duration, replace that program's reset-time config row for that device. Confirming a
 * send, on insert or through CheckByIDSet, cancels the other confirmed sends for the same slot
 * through CancelRedundant.
 */
using System;
using RendaDex.Media.IDAO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.Common;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.ProgramData;

namespace RendaDex.Media.Service
{
    /// <summary>
    /// 下发服务类
    /// </summary>
    public class ProgramSendService : BaseService
    {
        /// <summary>
        /// 下发dao
        /// </summary>
        private IProgramSendDAO programSendDAO;

        /// <summary>
        /// 节目dao
        /// </summary>
        private IProgramDAO programDAO;

        /// <summary>
        /// 节目内容dao
        /// </summary>
        private IProgramContentDAO programContentDAO;

        /// <summary>
        /// 播放器属性dao
        /// </summary>
        private IPlayerAttributeDAO playerAttributeDAO;

        /// <summary>
        /// 配置dao
        /// </summary>
        private ISysConfigDAO sysConfigDAO;


        /// <summary>
        /// 初始化一个下发服务类<see cref="ProgramSendService"/>类的新实例。
        /// </summary>
        public ProgramSendService()
        {
            // Each DAO is fetched by its registered name and cast to its interface, so an object
            // that does not implement that interface makes the constructor throw
            // InvalidCastException.
            programSendDAO = (IProgramSendDAO)GetDAO("ProgramSendDAO");
            programDAO = (IProgramDAO)GetDAO("ProgramDAO");
            programContentDAO = (IProgramContentDAO)GetDAO("ProgramContentDAO");
            playerAttributeDAO = (IPlayerAttributeDAO)GetDAO("PlayerAttributeDAO");
            sysConfigDAO = (ISysConfigDAO)GetDAO("SysConfigDAO");
        }


        /// <summary>
        /// 查找某播放器的预发布任务
        /// </summary>
        /// <param name="deviceId">播放器ID</param>
        /// <returns>预发布节目列表</returns>
        public List<ProgramSendModel> FindByDeviceId(string deviceId)
        {
            // Collects the surviving sends from two queries into one list, reserved sends first
            // and then dated sends; the later enrichment loop only touches entries in this list.
            List<ProgramSendModel> models = new List<ProgramSendModel>();
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != System.Data.ConnectionState.Open)
                {
                    connection.Open();
                }

                // Reserved sends are deduplicated by Name alone, so for each name at most one
                // reserved send reaches the player.
                List<ProgramSendModel> reserveProgramSendModels = programSendDAO.FindReservedByDeviceId(deviceId, connection);
                bool isAdded;

                // Each entry is compared with every other entry that has the same Name, and it is
                // kept only if none of them wins against it. For example, two sends named "A" with
                // CheckTime 09:00 and 10:00 leave only the 10:00 one; the 09:00 one is dropped as
                // soon as the 10:00 one is found.
                foreach (var reserveProgramSendModel in reserveProgramSendModels)
                {
                    isAdded = true;
                    foreach (var reserveProgramSendModel2 in reserveProgramSendModels)
                    {
                        if (reserveProgramSendModel != reserveProgramSendModel2)
                        {
                            if (reserveProgramSendModel.Name == reserveProgramSendModel2.Name)
                            {
                                if (reserveProgramSendModel.CheckTime < reserveProgramSendModel2.CheckTime)
                                {
                                    isAdded = false;
                                }
                                else if (reserveProgramSendModel.CheckTime == reserveProgramSendModel2.CheckTime)
                                {
                                    // When CheckTimes are equal, the entry with the higher list
                                    // index wins, so of several tied duplicates only the last one
                                    // in the query result survives. Any false result breaks out at
                                    // once, so an earlier loss is never overwritten.
                                    isAdded = reserveProgramSendModels.IndexOf(reserveProgramSendModel) > reserveProgramSendModels.IndexOf(reserveProgramSendModel2);
                                }

                                if (!isAdded)
                                {
                                    break;
                                }
                            }
                        }
                    }
                    // Contains keeps an entry that is already in models from being added a second
                    // time.
                    if (isAdded && !models.Contains(reserveProgramSendModel))
                    {
                        models.Add(reserveProgramSendModel);
                    }
                }

                // Look-ahead window in days. It defaults to 7 and is overridden by the player's
                // "downloadthreshold" attribute when that attribute exists.
                int termOfValidity = 7;
                PlayerAttributeModel attributeModel = playerAttributeDAO
                    .FindByDeviceIdAndName(deviceId, "downloadthreshold", connection);
                if (attributeModel != null)
                {
                    termOfValidity = Convert.ToInt32(attributeModel.Value);
                }
                DateTime beginTime = DateTime.Now;
                // The end is truncated to midnight. With a threshold of 7 and a current time of
                // 14:30 on day D, endTime is 00:00 on D+8, so the window covers the rest of today
                // plus seven full days.
                DateTime endTime = beginTime.AddDays(termOfValidity + 1).Date;
                // Dated sends are queried from now until endTime for this device only.
                List<ProgramSendModel> archivedProgramSendModels= programSendDAO.FindByDateAndDeviceId(beginTime, endTime, deviceId, connection);

                // Dated sends count as duplicates when BeginTime, EndTime, Priority and Type all
                // match, which is the same slot key CancelRedundant uses for text and normal
                // sends. The newest CheckTime wins, and a tie goes to the later index, as in the
                // reserved loop.
                foreach (var archivedProgramSendModel in archivedProgramSendModels)
                {
                    isAdded = true;
                    foreach (var archivedProgramSendModel2 in archivedProgramSendModels)
                    {
                        if (archivedProgramSendModel != archivedProgramSendModel2)
                        {
                            if (archivedProgramSendModel.BeginTime == archivedProgramSendModel2.BeginTime
                                && archivedProgramSendModel.EndTime == archivedProgramSendModel2.EndTime
                                && archivedProgramSendModel.Priority == archivedProgramSendModel2.Priority
                                && archivedProgramSendModel.Type == archivedProgramSendModel2.Type)
                            {
                                if (archivedProgramSendModel.CheckTime < archivedProgramSendModel2.CheckTime)
                                {
                                    isAdded = false;
                                }
                                else if (archivedProgramSendModel.CheckTime == archivedProgramSendModel2.CheckTime)
                                {
                                    isAdded = archivedProgramSendModels
                                        .IndexOf(archivedProgramSendModel) > archivedProgramSendModels.IndexOf(archivedProgramSendModel2);
                                }

                                if (!isAdded)
                                {
                                    break;
                                }
                            }
                        }
                    }
                    if (isAdded && !models.Contains(archivedProgramSendModel))
                    {
                        models.Add(archivedProgramSendModel);
                    }
                }

                //附加节目及重置时间
                foreach (var model in models)
                {
                    // Sends without a ProgramId are returned as they are, with no Program and no
                    // reset times.
                    if (!string.IsNullOrEmpty(model.ProgramId))
                    {
                        // The program row and its XML content are loaded separately; the XML is
                        // needed before inner-program IDs can be read from it.
                        model.Program = programDAO.FindById(model.ProgramId, connection);
                        if (model.Program != null)
                        {
                            model.Program.Xml = programContentDAO.Find(model.Program.Id, connection);
                            // ProgramHelper reads the IDs of programs nested inside this one. Each
                            // ID that resolves is loaded with its own XML and merged into the
                            // outer program by CombineProgram.
                            List<string> programIdSet = Media.Model.ProgramData.ProgramHelper.FindInnerProgramId(model.Program);

                            if (programIdSet != null && programIdSet.Count > 0)
                            {
                                List<ProgramModel> innerPrograms = new List<ProgramModel>();
                                foreach (string s in programIdSet)
                                {
                                    // An inner ID that finds no program is skipped, and the
                                    // remaining inner programs are still combined.
                                    ProgramModel innerP = programDAO.FindById(s, connection);
                                    if (innerP != null)
                                    {
                                        innerP.Xml = programContentDAO.Find(innerP.Id, connection);
                                        innerPrograms.Add(innerP);
                                    }
                                }
                                Media.Model.ProgramData.ProgramHelper.CombineProgram(model.Program, innerPrograms);
                            }

                            //附加重置时间
                            SysConfigModel configModel = sysConfigDAO
                                .FindByTagkeyAndValueAndName(model.Id, model.ProgramId, model.DeviceId, connection);
                            // The reset-time row is looked up by send ID, program ID and device
                            // ID, matching the TagKey, Value and Name fields that Add and RangeAdd
                            // write. Its Remark holds the comma-joined times built by
                            // GetProgramResetTime.
                            if (configModel != null)
                            {
                                model.ResetTimes = configModel.Remark;
                            }
                        }
                    }
                }
            }

            // The connection has been disposed by this point, but the returned models and their
            // attached programs are already fully loaded.
            return models;
        }


        /// <summary>
        /// 更新发送状态
        /// </summary>
        /// <param name="id">主键</param>
        /// <param name="sendState">发送状态</param>
        /// <returns>执行结果</returns>
        public bool UpdateSendState(string id, string sendState)
        {
            // Same open-then-transaction pattern as the other writers. If the DAO throws, Commit
            // is never reached and the using block disposes the uncommitted transaction.
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != System.Data.ConnectionState.Open)
                {
                    connection.Open();
                }
        
                using (DbTransaction transaction = connection.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // The result of the DAO update is not checked, so the method returns true
                    // whenever no exception occurs.
                    programSendDAO.UpdateSendState(id, sendState, connection);
                    transaction.Commit();
                    return true;
                }
            }
        }


        /// <summary>
        /// 查看批次
        /// </summary>
        /// <param name="batch">批次</param>
        /// <param name="programId">节目ID</param>
        /// <returns>查看结果</returns>
        public bool CheckByBatch(string batch, string programId)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != System.Data.ConnectionState.Open)
                {
                    connection.Open();
                }

                using (DbTransaction transaction = connection.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // Reports whether at least one send exists for this batch and program pair; an
                    // empty result gives false.
                    List<ProgramSendModel> sends = programSendDAO.FindByBatchAndProgram(batch, programId, connection);
                    transaction.Commit();
                    return sends.Count > 0;
                }
            }
        }

        /// <summary>
        /// 增加下发
        /// </summary>
        /// <param name="model">下发模型</param>
        /// <returns>下发主键</returns>
        public string Add(ProgramSendModel model)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != System.Data.ConnectionState.Open)
                {
                    connection.Open();
                }

                using (DbTransaction transaction = connection.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // The send row is inserted first. The reset-time config and the redundancy
                    // cancel that follow run in the same transaction, so they commit together with
                    // it.
                    string programSendId = programSendDAO.Add(model, connection);
                    // A send that carries Data skips reset-time handling entirely; the inline note
                    // marks these as text bars and video bars. Only sends without Data get reset
                    // times.
                    if (string.IsNullOrEmpty(model.Data) || model.Data.Length < 1)//文字条视频条不用重置
                    {
                        ProgramModel programModel = programDAO.FindById(model.ProgramId, connection);
                        if (programModel != null)
                        {
                            int duration;
                            // Bak9 of the program is read as a duration in seconds. A missing,
                            // non-numeric, zero or negative value means no reset-time row is
                            // written.
                            if (!string.IsNullOrEmpty(programModel.Bak9)
                                && int.TryParse(programModel.Bak9, out duration) && duration > 0)
                            {
                                SysConfigModel configModel = new SysConfigModel();
                                // Here the config row is tagged with model.Id, and FindByDeviceId
                                // looks the row up by the send's Id in the same way.
                                configModel.TagKey = model.Id;
                                configModel.Value = model.ProgramId;
                                configModel.Name = model.DeviceId;
                                configModel.CreateUserId = model.SendUserId;
                                configModel.ModifyUserId = model.SendUserId;

                                // Reset times are the multiples of the duration after the begin
                                // time of day, up to the end time of day, stored as one
                                // comma-separated string in Remark.
                                List<string> resetTimes = GetProgramResetTime(model.BeginTime, model.EndTime, duration);
                                configModel.Remark = string.Join(",", resetTimes);
                                List<SysConfigModel> archivedConfigModels = sysConfigDAO
                                    .FindByValueAndName(model.ProgramId, model.DeviceId, connection);
                                // A program on a device keeps a single reset-time row. Any
                                // existing rows for the same program and device are deleted before
                                // the new one is added.
                                if (archivedConfigModels.Count > 0)
                                {
                                    // The new row is added only if the delete reports success;
                                    // otherwise no reset-time row is written for this send.
                                    bool deleted = sysConfigDAO.DeleteByValueAndName(model.ProgramId, model.DeviceId, connection);
                                    if (deleted)
                                    {
                                        sysConfigDAO.Add(configModel, connection);
                                    }
                                }
                                else
                                {
                                    sysConfigDAO.Add(configModel, connection);
                                }
                            }
                        }
                    }
                    // Cancelling redundant sends needs the new row's ID; an empty ID returned by
                    // the DAO skips that step.
                    if (!string.IsNullOrEmpty(programSendId))
                    {
                        // Only a send inserted already in the "checked" state displaces other
                        // sends at insert time. Unchecked sends do that later, through
                        // CheckByIDSet.
                        if (model.CheckState == "checked")
                        {
                            CancelRedundant(programSendId, model.SendUserId, connection);
                        }
                    }
                    transaction.Commit();
                    return programSendId;
                }
            }
        }


        /// <summary>
        /// 批量增加节目下发
        /// </summary>
        /// <param name="sendModels">节目下发模型</param>
        /// <returns>增加结果</returns>
        public bool RangeAdd(List<ProgramSendModel> sendModels)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != System.Data.ConnectionState.Open)
                {
                    connection.Open();
                }

                using (DbTransaction transaction = connection.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // All sends share one transaction, so an exception on any of them leaves the
                    // transaction uncommitted and none of the batch is committed.
                    foreach (var model in sendModels)
                    {
                        // Unlike Add, this loop does not test programSendId for emptiness before
                        // the steps below use it.
                        string programSendId = programSendDAO.Add(model, connection);

                        if (string.IsNullOrEmpty(model.Data) || model.Data.Length < 1)//文字条视频条不用重置
                        {
                            ProgramModel programModel = programDAO.FindById(model.ProgramId, connection);
                            if (programModel != null)
                            {
                                int duration;
                                if (!string.IsNullOrEmpty(programModel.Bak9)
                                    && int.TryParse(programModel.Bak9, out duration) && duration>0)
                                {
                                    SysConfigModel configModel = new SysConfigModel();
                                    // Here the config row is tagged with the ID returned by the
                                    // insert rather than with model.Id.
                                    configModel.TagKey = programSendId;
                                    configModel.Value = model.ProgramId;
                                    configModel.Name = model.DeviceId;
                                    configModel.CreateUserId = model.SendUserId;
                                    configModel.ModifyUserId = model.SendUserId;

                                    List<string> resetTimes = GetProgramResetTime(model.BeginTime, model.EndTime, duration);
                                    configModel.Remark = string.Join(",", resetTimes);
                                    List<SysConfigModel> archivedConfigModels = sysConfigDAO
                                        .FindByValueAndName(model.ProgramId, model.DeviceId, connection);
                                    if (archivedConfigModels.Count > 0)
                                    {
                                        // Rows for the same program and device are replaced on
                                        // each iteration, so when the batch holds several sends of
                                        // one program to one device, the last qualifying send's
                                        // reset times are the ones kept.
                                        bool deleted = sysConfigDAO.DeleteByValueAndName(model.ProgramId, model.DeviceId, connection);
                                        if (deleted)
                                        {
                                            sysConfigDAO.Add(configModel, connection);
                                        }
                                    }
                                    else
                                    {
                                        sysConfigDAO.Add(configModel, connection);
                                    }
                                }
                            }
                        }

                        // Each checked send cancels its competitors right after it is inserted.
                        // Within one batch, a later checked send can therefore cancel an earlier
                        // one that has the same slot key.
                        if (model.CheckState == "checked")
                        {
                            CancelRedundant(programSendId, model.SendUserId, connection);
                        }
                    }

                    transaction.Commit();
                }
                // Returns true after the commit; failures surface as exceptions, never as false.
                return true;
            }
        }
        
        /// <summary>
        /// 查找
        /// </summary>
        /// <param name="sort">排序</param>
        /// <param name="direction">方向</param>
        /// <param name="filter">过滤器</param>
        /// <returns>下发模型列表</returns>
        public IList<ProgramSendModel> Find(string sort, string direction, string filter, params DbParameter[] parms)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != System.Data.ConnectionState.Open)
                {
                    connection.Open();
                }

                // The filter string and any DbParameters are passed straight to the DAO; building
                // the filter is the caller's job.
                return programSendDAO.Find(sort, direction, filter, connection, parms);
            }
        }
        

        /// <summary>
        /// 分页查找
        /// </summary>
        /// <param name="page">当前页</param>
        /// <param name="start">开始</param>
        /// <param name="limit">每页数量</param>
        /// <param name="sort">排序</param>
        /// <param name="direction">方向</param>
        /// <param name="filter">过滤器</param>
        /// <param name="totalCount">总页数</param>
        /// <returns>下发模型列表</returns>
        public IList<ProgramSendModel> PageFind(int page
           , int start
           , int limit
           , string sort
           , string direction
           , string filter
           , out int totalCount)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != System.Data.ConnectionState.Open)
                {
                    connection.Open();
                }

                // totalCount comes from the DAO's Count on the connection, without the filter,
                // sort or paging arguments. It is assigned before the page query runs.
                totalCount = programSendDAO.Count(connection);
                return programSendDAO.PageFind(start, limit, sort, direction, filter, connection);
            }
        }


        /// <summary>
        /// 查找
        /// </summary>
        /// <param name="batchSet">批量集</param>
        /// <returns>下发模型列表</returns>
        public IList<ProgramSendModel> FindByBatch(List<string> batchSet)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != System.Data.ConnectionState.Open)
                {
                    connection.Open();
                }

                // Returns the sends whose batch is in batchSet, read through the DAO on a fresh
                // connection.
                return programSendDAO.FindByBatch(batchSet, connection);
            }
        }


        /// <summary>
        /// 查找
        /// </summary>
        /// <param name="id">主键</param>
        /// <returns>下发模型</returns>
        public ProgramSendModel FindById(string id)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != System.Data.ConnectionState.Open)
                {
                    connection.Open();
                }

                // Returns the raw send row only; unlike FindByDeviceId it does not attach the
                // program or the reset times.
                return programSendDAO.FindById(id, connection);
            }
        }


        /// <summary>
        /// 取消看过
        /// </summary>
        /// <param name="idSet">主键集</param>
        /// <param name="userID">用户ID</param>
        /// <returns>执行结果</returns>
        public bool UncheckByIDSet(List<string> idSet, string userID)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != System.Data.ConnectionState.Open)
                {
                    connection.Open();
                }
        
                using (DbTransaction transaction = connection.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // Reverts the listed sends from checked, stamped with this user and the
                    // current time; other sends that were already cancelled stay cancelled.
                    programSendDAO.UncheckByIDSet(idSet, userID, DateTime.Now, connection);
                    transaction.Commit();
                    return true;
                }
            }
        }


        /// <summary>
        /// 看过
        /// </summary>
        /// <param name="idSet">主键集</param>
        /// <param name="userID">用户ID</param>
        /// <returns>执行结果</returns>
        public bool CheckByIDSet(List<string> idSet, string userID)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != System.Data.ConnectionState.Open)
                {
                    connection.Open();
                }

                using (DbTransaction transaction = connection.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // The check state is written first. CancelRedundant reads each send back and
                    // acts only if its CheckState is now "checked", so this order matters.
                    programSendDAO.CheckByIDSet(idSet, userID, DateTime.Now, connection);
                    foreach (string id in idSet)
                    {
                        // Each confirmed send cancels the other checked sends in its slot. When
                        // two IDs in idSet share a slot, the one processed later cancels the
                        // earlier one.
                        CancelRedundant(id, userID, connection);
                    }
                    transaction.Commit();
                    return true;
                }
            }
        }

        /// <summary>
        /// 打回
        /// </summary>
        /// <param name="idSet">主键集</param>
        /// <param name="userID">用户ID</param>
        /// <returns>执行结果</returns>
        public bool DismissByIDSet(List<string> idSet, string userID)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != System.Data.ConnectionState.Open)
                {
                    connection.Open();
                }

                using (DbTransaction transaction = connection.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // Dismisses the listed sends, recording the user and the current time; no
                    // config rows are touched.
                    programSendDAO.DismissByIDSet(idSet, userID, DateTime.Now, connection);
                    transaction.Commit();
                    return true;
                }
            }
        }


        /// <summary>
        /// 作废
        /// </summary>
        /// <param name="idSet">主键集</param>
        /// <param name="userID">用户ID</param>
        /// <returns>执行结果</returns>
        public bool CancelByIDSet(List<string> idSet, string userID)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != System.Data.ConnectionState.Open)
                {
                    connection.Open();
                }

                using (DbTransaction transaction = connection.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // Cancelling keeps the rows and their reset-time configs, unlike
                    // DeleteByIDSet, which removes both.
                    programSendDAO.CancelByIDSet(idSet, userID, DateTime.Now, connection);
                    transaction.Commit();
                    return true;
                }
            }
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="idSet">主键集</param>
        /// <returns>执行结果</returns>
        public bool DeleteByIDSet(List<string> idSet)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != System.Data.ConnectionState.Open)
                {
                    connection.Open();
                }

                using (DbTransaction transaction = connection.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // Reset-time configs are tagged with send IDs, so they are removed by the same
                    // ID set, and only when the DAO reports at least one deleted send.
                    int result = programSendDAO.DeleteByIDSet(idSet, connection);
                    if (result > 0)
                    {
                        sysConfigDAO.DeleteByTagkeySet(idSet, connection);
                    }
                    transaction.Commit();
                    return true;
                }
            }
        }


        /// <summary>
        /// 删除某播放器的下发
        /// </summary>
        /// <param name="deviceId">播放器ID</param>
        /// <returns>执行结果</returns>
        public bool DelteByDeviceId(String deviceId)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != System.Data.ConnectionState.Open)
                {
                    connection.Open();
                }

                using (DbTransaction transaction = connection.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // Config rows store the device ID in Name, so deleting by Name clears every
                    // reset-time row for this player; this runs only when the send delete reports
                    // success.
                    bool programSendDeleted = programSendDAO.DeleteByDeviceId(deviceId, connection);
                    if (programSendDeleted)
                    {
                        sysConfigDAO.DeleteByName(deviceId, connection);
                    }
                    transaction.Commit();
                    return true;
                }
            }
        }
        
        /// <summary>
        /// 查找重发的播放器ID
        /// </summary>
        /// <returns>播放器ID</returns>
        public List<string> FindRetryDeviceIds()
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != System.Data.ConnectionState.Open)
                {
                    connection.Open();
                }
                // Returns the device IDs of players whose sends are marked for retry, as chosen by
                // the DAO query.
                return programSendDAO.FindRetryDeviceIds(connection);
            }
        }

        /// <summary>
        /// 取消冗余的任务
        /// </summary>
        /// <param name="id">主键</param>
        /// <param name="cancelUserId">操作人主键</param>
        /// <param name="connection">数据库连接</param>
        private void CancelRedundant(string id, string cancelUserId, DbConnection connection)
        {
            // The send is read back inside the caller's transaction, so a check state written
            // earlier in that transaction is visible here; a missing send or one not in "checked"
            // does nothing.
            ProgramSendModel sendModel = programSendDAO.FindById(id, connection);
            if (sendModel == null || sendModel.CheckState != "checked")
            {
                return;
            }

            StringBuilder filterSb = new StringBuilder();
            // For text and normal sends, the competing sends are those on the same device with the
            // same priority, begin, end and type. For example, two checked "normal" sends for one
            // player from 08:00 to 18:00 at priority 1 collide, and the older one is cancelled.
            if (sendModel.Type == "text" || sendModel.Type == "normal")
            {
                filterSb.AppendFormat("priority={0} and ", sendModel.Priority);
                // Dates are written in yyyy-MM-dd HH:mm:ss form inside quotes, so the filter
                // compares them as literal strings against the columns.
                filterSb.AppendFormat("beginTime='{0}' and ", sendModel.BeginTime.ToString("yyyy-MM-dd HH:mm:ss").Replace("/", "-"));
                filterSb.AppendFormat("endTime='{0}' and ", sendModel.EndTime.ToString("yyyy-MM-dd HH:mm:ss").Replace("/", "-"));
                filterSb.AppendFormat("ps.deviceId='{0}' and ", EscapeSql(sendModel.DeviceId));
                filterSb.AppendFormat("ps.id!='{0}' and ", EscapeSql(sendModel.Id));
                filterSb.AppendFormat("checkState='{0}' and ","checked");
                filterSb.AppendFormat("type='{0}'", EscapeSql(sendModel.Type));
            }
            else
            {
                // For every other type, competing sends share the device, the send Name and the
                // type, whatever their times or priority.
                filterSb.AppendFormat("ps.deviceId='{0}' and ", EscapeSql(sendModel.DeviceId));
                filterSb.AppendFormat("ps.name='{0}' and ", EscapeSql(sendModel.Name));
                filterSb.AppendFormat("ps.id!='{0}' and ", EscapeSql(sendModel.Id));
                filterSb.AppendFormat("checkState='{0}' and ", "checked");
                filterSb.AppendFormat("type='{0}'", EscapeSql(sendModel.Type));
            }

            // The filter excludes the send itself through ps.id, so only other checked sends are
            // returned and cancelled.
            IList<ProgramSendModel> existSendModels = programSendDAO.Find("", "", filterSb.ToString(), connection);
            List<string> ids = new List<string>();
            foreach (ProgramSendModel model in existSendModels)
            {
                ids.Add(model.Id);
            }
            if (ids.Count > 0)
            {
                // Competitors are cancelled under the acting user with the current time, using the
                // same DAO call as CancelByIDSet and the same connection.
                programSendDAO.CancelByIDSet(ids, cancelUserId, DateTime.Now, connection);
            }
        }

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        /// <param name="value">原值</param>
        /// <returns>转义后的值</returns>
        private static string EscapeSql(string value)
        {
            // Doubles each single quote so that quoted values in the filter keep their quotes
            // balanced; null stays null.
            return value == null ? null : value.Replace("'", "''");
        }


        /// <summary>
        /// 获取节目重置时间
        /// </summary>
        /// <param name="beginTime">开始时间</param>
        /// <param name="endTime">结束时间</param>
        /// <param name="duration">节目时长</param>
        /// <returns>节目重置时间集</returns>
        public List<string> GetProgramResetTime(DateTime beginTime, DateTime endTime, int duration)
        {
            List<string> resetTimes = new List<string>();
            // Only the time of day is kept: both ends are moved onto the fixed date 2000-01-01, so
            // the calendar dates of the send are ignored.
            DateTime tmpTime =DateTime.ParseExact(string.Format("2000-01-01 {0}:{1}:{2}"
               , beginTime.Hour.ToString().PadLeft(2,'0')
               , beginTime.Minute.ToString().PadLeft(2, '0')
               , beginTime.Second.ToString().PadLeft(2, '0')),
               "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
            DateTime tmpEndTime = DateTime.ParseExact(string.Format("2000-01-01 {0}:{1}:{2}"
                , endTime.Hour.ToString().PadLeft(2, '0')
                , endTime.Minute.ToString().PadLeft(2, '0')
               , endTime.Second.ToString().PadLeft(2, '0')),
                "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
          
            // The first reset comes one duration after the begin time, never at the begin time
            // itself.
            tmpTime= tmpTime.AddSeconds(duration);
            // Times are listed while they are not after the end time of day. For example, begin
            // 08:00:00, end 08:10:00 and a duration of 300 give "08:05:00" and "08:10:00". An end
            // time of day earlier than the begin time gives an empty list, because the fixed date
            // makes that difference negative.
            while ((tmpEndTime - tmpTime).TotalSeconds >= 0)
            {
                resetTimes.Add(string.Format("{0}:{1}:{2}",
                    tmpTime.Hour.ToString().PadLeft(2,'0'),tmpTime.Minute.ToString().PadLeft(2, '0'), tmpTime.Second.ToString().PadLeft(2, '0')));
                // Stepping past midnight moves tmpTime to 2000-01-02, which ends the loop, so the
                // times never wrap into the next day.
                tmpTime = tmpTime.AddSeconds(duration);
                // The list is capped at 440 entries. This cap also bounds the loop when duration
                // is zero or negative, where tmpTime never passes the end.
                if (resetTimes.Count >= 440)
                {
                    break;
                }
            }
            return resetTimes;
        }
    }
}
