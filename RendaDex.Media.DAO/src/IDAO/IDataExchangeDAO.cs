/*
 * Declares storage of data exchanges and their logs: add, clear by a timeout in seconds, delete,
 * find by id or state, and set the state.
 */
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.IDAO
{
    public interface IDataExchangeDAO
    {
        string Add(DataExchangeModel model, DbConnection conn);
        void AddLog(DataExchangeLogModel model, DbConnection conn);
        void ClearTimeout(int timeoutSeconds, DbConnection conn);
        void DeleteById(string id, DbConnection conn);
        DataExchangeModel FindById(string id, DbConnection conn);
        List<DataExchangeModel> FindByState(int state, DbConnection conn);
        void SetState(string id, int state, DbConnection conn);
    }
}
