/*
 * Stores program sends, each one program to one device for a time window, and the log of the
 * program ids ever sent. Add inserts sends and AddS logs their programs. SetCheckState moves sets
 * of sends through the check states, recording who acted and when. The finders read by device,
 * batch, window or state through Select, which adds the player's name. UpdateSendState and
 * UpdateDownLoadStatus set the send state.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using RendaDex.Media.CommonLibrary.Page;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB;
using SendState = RendaDex.Media.Model.DB.ProgramSendModel.Consts.SendState;
using CheckState = RendaDex.Media.Model.DB.ProgramSendModel.Consts.CheckState;

namespace RendaDex.Media.DBDAO
{
    /// <summary>
    /// Program sends (table programsend, one program to one device for a time window) and the
    /// log of the programs ever sent (programsendlog). Lists name the send table `ps` and the
    /// player `p` (PlayerName); the caller's filter is a where condition without "where".
    /// </summary>
    public class ProgramSendDAO : BaseDAO, IProgramSendDAO
    {
        /// <summary>
        /// Id is part of the list, so Add inserts the key with the rest instead of putting it in
        /// front.
        /// </summary>
        private static readonly string[] Columns = { "Id", "ProgramId", "Name", "Len", "Priority", "BeginTime", "EndTime", "Order", "DeviceId", "Type",
            "SendState", "CheckState", "SendUserId", "CheckUserId", "UncheckUserId", "CancelUserId", "SendTime", "CheckTime", "UncheckTime", "CancelTime",
            "Data", "Batch", "ResetTimes" };

        /// <summary>
        /// Left join, so a send whose device has no player still appears, with a null PlayerName.
        /// </summary>
        private const string Select = "select ps.*, p.`Name` as PlayerName from `programsend` ps left join `player` p on p.`DeviceId` = ps.`DeviceId`";

        public string Add(ProgramSendModel model, DbConnection connection)
        {
            // Keeps an id the caller already set and makes one only when it is empty.
            if (string.IsNullOrEmpty(model.Id)) model.Id = NewID();
            Insert(connection, "programsend", model, Columns);
            return model.Id;
        }

        /// <summary>
        /// The sends, and their programs in the log.
        /// </summary>
        public void AddS(List<ProgramSendModel> models, DbConnection conn)
        {
            // Each model is inserted, then its program is logged.
            foreach (ProgramSendModel model in models)
            {
                Add(model, conn);
                // The not exists check keeps each program id once in the log, however many sends
                // carry it. The select from dual yields the single row to insert.
                Execute(conn, "insert into `programsendlog` (`ProgramId`) select @programId from dual where not exists (select 1 from `programsendlog` where `ProgramId` = @programId)",
                    P("@programId", model.ProgramId));
            }
        }

        private static void SetCheckState(List<string> idSet, string state, string userColumn, string timeColumn, string userID, DateTime now, DbConnection connection)
        {
            var parms = new List<DbParameter> { P("@state", state), P("@userId", userID), P("@now", now) };
            // string.Format puts the user and time column names and the placeholders into the SQL.
            // parms holds @state, @userId and @now before InList appends the ids.
            Execute(connection, string.Format("update `programsend` set `CheckState` = @state, `{0}` = @userId, `{1}` = @now where `Id` in ({2})", userColumn, timeColumn, InList(idSet, parms)), parms.ToArray());
        }

        public void CancelByIDSet(List<string> idSet, string userID, DateTime now, DbConnection connection)
        {
            SetCheckState(idSet, CheckState.Cancelled, "CancelUserId", "CancelTime", userID, now, connection);
        }

        public void CheckByIDSet(List<string> idSet, string userID, DateTime now, DbConnection connection)
        {
            SetCheckState(idSet, CheckState.Checked, "CheckUserId", "CheckTime", userID, now, connection);
        }

        /// <summary>
        /// Sends a check back: checkfailed.
        /// </summary>
        public void DismissByIDSet(List<string> idSet, string userID, DateTime now, DbConnection connection)
        {
            // Records the dismissal in CheckUserId and CheckTime, replacing any earlier check's
            // user and time.
            SetCheckState(idSet, CheckState.CheckFailed, "CheckUserId", "CheckTime", userID, now, connection);
        }

        public void UncheckByIDSet(List<string> idSet, string userID, DateTime now, DbConnection connection)
        {
            SetCheckState(idSet, CheckState.Unchecked, "UncheckUserId", "UncheckTime", userID, now, connection);
        }

        public int Count(DbConnection connection)
        {
            return Count(connection, "select count(1) from `programsend`");
        }

        public void DeleteAllProgramSendLog(DbConnection conn)
        {
            Execute(conn, "delete from `programsendlog`");
        }

        public bool DeleteByDeviceId(string deviceId, DbConnection connection)
        {
            // The result is compared with >= 0, so deleting no rows still returns true.
            return Execute(connection, "delete from `programsend` where `DeviceId` = @deviceId", P("@deviceId", deviceId)) >= 0;
        }

        public int DeleteByIDSet(List<string> idSet, DbConnection connection)
        {
            var parms = new List<DbParameter>();
            return Execute(connection, "delete from `programsend` where `Id` in (" + InList(idSet, parms) + ")", parms.ToArray());
        }

        public IList<ProgramSendModel> Find(string sort, string direction, string filter, DbConnection connection, params DbParameter[] parms)
        {
            // filter is a condition without "where", and parms are its parameters. SendTime is
            // passed to OrderBy as its third argument.
            return Query<ProgramSendModel>(connection, Select + Where(filter) + PageHelper.OrderBy(sort, direction, "SendTime"), parms);
        }

        public IList<ProgramSendModel> FindByBatch(List<string> batchSet, DbConnection connection)
        {
            var parms = new List<DbParameter>();
            return Query<ProgramSendModel>(connection, Select + " where ps.`Batch` in (" + InList(batchSet, parms) + ")", parms.ToArray());
        }

        public List<ProgramSendModel> FindByBatchAndProgram(string batch, string programId, DbConnection connection)
        {
            return Query<ProgramSendModel>(connection, Select + " where ps.`Batch` = @batch and ps.`ProgramId` = @programId", P("@batch", batch), P("@programId", programId));
        }

        /// <summary>
        /// The device's checked sends, other than reserved ones, whose window meets begin to end.
        /// </summary>
        public List<ProgramSendModel> FindByDateAndDeviceId(DateTime beginTime, DateTime endTime, string deviceId, DbConnection connection)
        {
            // Overlap test. A send from 8:00 to 10:00 meets a range 9:00 to 12:00, since 8:00 <
            // 12:00 and 10:00 > 9:00. A send ending exactly at beginTime does not meet it.
            return Query<ProgramSendModel>(connection, Select + " where ps.`DeviceId` = @deviceId and ps.`CheckState` = @checked and ps.`Type` <> @reserved and ps.`BeginTime` < @end and ps.`EndTime` > @begin order by ps.`BeginTime`",
                P("@deviceId", deviceId), P("@checked", CheckState.Checked), P("@reserved", ProgramSendModel.Consts.Type.Reserved), P("@begin", beginTime), P("@end", endTime));
        }

        public ProgramSendModel FindById(string id, DbConnection connection)
        {
            return QueryOne<ProgramSendModel>(connection, Select + " where ps.`Id` = @id", P("@id", id));
        }

        public List<ProgramSendModel> FindReservedByDeviceId(string deviceId, DbConnection connection)
        {
            // Has no time condition, so checked reserved sends come back whatever their window.
            return Query<ProgramSendModel>(connection, Select + " where ps.`DeviceId` = @deviceId and ps.`CheckState` = @checked and ps.`Type` = @reserved",
                P("@deviceId", deviceId), P("@checked", CheckState.Checked), P("@reserved", ProgramSendModel.Consts.Type.Reserved));
        }

        /// <summary>
        /// The devices with a checked send that failed.
        /// </summary>
        public List<string> FindRetryDeviceIds(DbConnection connection)
        {
            // distinct keeps each device once, however many failed sends it has.
            return Strings(connection, "select distinct `DeviceId` from `programsend` where `CheckState` = @checked and `SendState` = @failed", P("@checked", CheckState.Checked), P("@failed", SendState.Failed));
        }

        public List<string> GetAllProgramSendLogProgramId(DbConnection conn)
        {
            return Strings(conn, "select `ProgramId` from `programsendlog`");
        }

        /// <summary>
        /// The checked send in effect now on the device, highest priority first.
        /// </summary>
        public ProgramSendModel GetCurrentProgram(DbConnection connection, string deviceId)
        {
            // Both ends of the window are inclusive here, unlike FindByDateAndDeviceId. Equal
            // priorities go to the most recently checked send, and now is the server's local time.
            return QueryOne<ProgramSendModel>(connection, Select + " where ps.`DeviceId` = @deviceId and ps.`CheckState` = @checked and ps.`BeginTime` <= @now and ps.`EndTime` >= @now order by ps.`Priority` desc, ps.`CheckTime` desc limit 1",
                P("@deviceId", deviceId), P("@checked", CheckState.Checked), P("@now", DateTime.Now));
        }

        public IList<ProgramSendModel> PageFind(int start, int limit, string sort, string direction, string filter, DbConnection connection)
        {
            // The caller's filter adds no parameters here; only the two paging values are passed.
            return Query<ProgramSendModel>(connection, Select + Where(filter) + PageHelper.OrderBy(sort, direction, "SendTime") + " limit @pageStart, @pageLimit", P("@pageStart", start), P("@pageLimit", limit));
        }

        /// <summary>
        /// The device's download state (PlayerDownloadInfo) ends its sends still sending:
        /// nodownloads is success, downloadfaild failed.
        /// </summary>
        public void UpdateDownLoadStatus(DbConnection connection, string deviceId, string value)
        {
            // Any other value gives null, and the method returns without touching the table.
            string state = value == PlayerAttributeModel.PLAYERDOWNLOADTYPE_NODOWNLOADS ? SendState.Success
                : value == PlayerAttributeModel.PLAYERDOWNLOADTYPE_DOWNLOADFAILD ? SendState.Failed : null;
            if (state == null) return;
            // Only sends still in Sending change, so sends already marked Success or Failed keep
            // their state.
            Execute(connection, "update `programsend` set `SendState` = @state where `DeviceId` = @deviceId and `SendState` = @sending",
                P("@state", state), P("@deviceId", deviceId), P("@sending", SendState.Sending));
        }

        public void UpdateSendState(string id, string sendState, DbConnection connection)
        {
            // Sets one send's state whatever it was before, with no check of the current value.
            Execute(connection, "update `programsend` set `SendState` = @sendState where `Id` = @id", P("@sendState", sendState), P("@id", id));
        }
    }
}
