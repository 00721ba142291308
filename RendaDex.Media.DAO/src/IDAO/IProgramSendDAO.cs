/*
 * Declares the data access for program send records: adding one record or a list, finding records
 * by id, batch, device, date range or filter, paging, and counting. It also moves sets of records
 * through check, uncheck, cancel and dismiss steps. Those set-changing methods each take a list of
 * ids, the acting user id and a DateTime, so one call covers a whole set.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.IDAO
{
    public interface IProgramSendDAO
    {
        string Add(ProgramSendModel model, DbConnection connection);
        void AddS(List<ProgramSendModel> models, DbConnection conn);
        void CancelByIDSet(List<string> idSet, string userID, DateTime now, DbConnection connection);
        void CheckByIDSet(List<string> idSet, string userID, DateTime now, DbConnection connection);
        int Count(DbConnection connection);
        void DeleteAllProgramSendLog(DbConnection conn);
        bool DeleteByDeviceId(string deviceId, DbConnection connection);
        int DeleteByIDSet(List<string> idSet, DbConnection connection);
        void DismissByIDSet(List<string> idSet, string userID, DateTime now, DbConnection connection);
        /// <summary>
        /// Takes a params DbParameter array after the connection, so callers can list parameter
        /// values for the filter string directly or pass none.
        /// </summary>
        IList<ProgramSendModel> Find(string sort, string direction, string filter, DbConnection connection, params DbParameter[] parms);
        IList<ProgramSendModel> FindByBatch(List<string> batchSet, DbConnection connection);
        List<ProgramSendModel> FindByBatchAndProgram(string batch, string programId, DbConnection connection);
        /// <summary>
        /// Takes a begin and end DateTime with a device id, which narrows the records to one device
        /// over a period.
        /// </summary>
        List<ProgramSendModel> FindByDateAndDeviceId(DateTime beginTime, DateTime endTime, string deviceId, DbConnection connection);
        ProgramSendModel FindById(string id, DbConnection connection);
        List<ProgramSendModel> FindReservedByDeviceId(string deviceId, DbConnection connection);
        List<string> FindRetryDeviceIds(DbConnection connection);
        List<string> GetAllProgramSendLogProgramId(DbConnection conn);
        ProgramSendModel GetCurrentProgram(DbConnection connection, string deviceId);
        IList<ProgramSendModel> PageFind(int start, int limit, string sort, string direction, string filter, DbConnection connection);
        void UncheckByIDSet(List<string> idSet, string userID, DateTime now, DbConnection connection);
        /// <summary>
        /// UpdateDownLoadStatus takes the connection before the device id and value, as
        /// GetCurrentProgram does.
        /// </summary>
        void UpdateDownLoadStatus(DbConnection connection, string deviceId, string value);
        void UpdateSendState(string id, string sendState, DbConnection connection);
    }
}
