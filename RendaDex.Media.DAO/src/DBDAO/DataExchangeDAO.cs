/*
 * Keeps data exchange records, and a log of them, in MySQL. Records get a new id on Add and move
 * between numeric states through SetState. They are read by state, oldest first, and removed one
 * at a time or in bulk once older than a timeout. Log rows are only ever inserted.
 */
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.DBDAO
{
    /// <summary>
    /// Data exchange records (table dataexchange) and their log (table dataexchangelog). Add gives
    /// the record a new id.
    /// </summary>
    public class DataExchangeDAO : BaseDAO, IDataExchangeDAO
    {
        private static readonly string[] Columns = { "Id", "TargetId", "Type", "Category", "State", "InTime", "OutTime", "Content" };

        public string Add(DataExchangeModel model, DbConnection conn)
        {
            // The new id reaches the table because Columns includes Id.
            model.Id = NewID();
            Insert(conn, "dataexchange", model, Columns);
            return model.Id;
        }

        public void AddLog(DataExchangeLogModel model, DbConnection conn)
        {
            // The log row is written with the model's Id and LogTime as they stand; none is
            // generated.
            Insert(conn, "dataexchangelog", model, "Id", "TargetId", "Type", "Category", "State", "InTime", "OutTime", "Content", "LogTime");
        }

        /// <summary>
        /// Deletes the records that came in more than timeoutSeconds ago.
        /// </summary>
        public void ClearTimeout(int timeoutSeconds, DbConnection conn)
        {
            // The cutoff uses the database server's clock. With 300, records that came in more
            // than five minutes before now are deleted; their log rows stay.
            Execute(conn, "delete from `dataexchange` where `InTime` < date_sub(now(), interval @seconds second)", P("@seconds", timeoutSeconds));
        }

        public void DeleteById(string id, DbConnection conn)
        {
            Execute(conn, "delete from `dataexchange` where `Id` = @id", P("@id", id));
        }

        public DataExchangeModel FindById(string id, DbConnection conn)
        {
            return QueryOne<DataExchangeModel>(conn, "select * from `dataexchange` where `Id` = @id", P("@id", id));
        }

        public List<DataExchangeModel> FindByState(int state, DbConnection conn)
        {
            // Oldest InTime first, so the earliest arrivals are handled first.
            return Query<DataExchangeModel>(conn, "select * from `dataexchange` where `State` = @state order by `InTime`", P("@state", state));
        }

        public void SetState(string id, int state, DbConnection conn)
        {
            Execute(conn, "update `dataexchange` set `State` = @state where `Id` = @id", P("@state", state), P("@id", id));
        }
    }
}
