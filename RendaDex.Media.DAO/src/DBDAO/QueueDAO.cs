/*
 * Stores queue rows pushed for devices and returns, per device, those not yet sent. The rows can
 * then be marked sent in bulk or one by one. Every read goes through one select that adds the
 * player's name.
 */
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.SecondaryDB;

namespace RendaDex.Media.DBDAO
{
    /// <summary>
    /// Queue data that an outside queue system pushes for players (table queue, alias qs in the
    /// callers' filters), one row a device.
    /// </summary>
    public class QueueDAO : BaseDAO, IQueueDAO
    {
        /// <summary>
        /// The left join keeps queue rows whose DeivceId matches no player; their PlayerName is
        /// null.
        /// </summary>
        private const string Select = "select qs.*, p.`Name` PlayerName from `queue` qs left join `player` p on p.`DeviceId` = qs.`DeivceId`";

        public void Add(QueueModel model, DbConnection conn)
        {
            // Each Add makes a new id, replacing any id the model held.
            model.Id = NewID();
            Insert(conn, "queue", model, "Id", "Number", "Window", "Business", "CreateTime", "BusinessCount", "AllCount", "IsSend", "DeivceId", "Code");
        }

        public void Delete(string id, DbConnection conn)
        {
            Execute(conn, "delete from `queue` where `Id` = @id", P("@id", id));
        }

        public IList<QueueModel> FindUnSend(string deviceId, DbConnection conn)
        {
            // Returns only unsent rows (IsSend 0) of one device, oldest first.
            return Query<QueueModel>(conn, Select + " where qs.`DeivceId` = @deviceId and qs.`IsSend` = 0 order by qs.`CreateTime`", P("@deviceId", deviceId));
        }

        /// <summary>Rows startIndex to lastIndex (from 0, both included), newest first.</summary>
        public List<QueueModel> GetQueueData(int startIndex, int lastIndex, DbConnection conn)
        {
            // The row count is lastIndex - startIndex + 1. For example, startIndex 10 and
            // lastIndex 19 give limit 10,10, which is rows 11 to 20, newest first.
            return Query<QueueModel>(conn, string.Format(Select + " order by qs.`CreateTime` desc limit {0},{1}", startIndex, lastIndex - startIndex + 1));
        }

        public IList<QueueModel> PageFind(int start, int limit, string sort, string dir, string where, DbConnection conn)
        {
            // With no sort column there is no order by, so the database picks the row order.
            string order = string.IsNullOrEmpty(sort) ? string.Empty : " order by " + sort + " " + dir;
            return Query<QueueModel>(conn, string.Format("{0}{1}{2} limit {3},{4}", Select, Where(where), order, start, limit));
        }

        public void SetSendState(List<string> ids, DbConnection conn)
        {
            List<DbParameter> parms = new List<DbParameter>();
            // Every listed row is set to sent in a single statement.
            Execute(conn, "update `queue` set `IsSend` = 1 where `Id` in (" + InList(ids, parms) + ")", parms.ToArray());
        }

        public void UpdateBusinessCount(List<QueueModel> modes, DbConnection conn)
        {
            foreach (QueueModel model in modes)
                Execute(conn, "update `queue` set `BusinessCount` = @count where `Id` = @id", P("@count", model.BusinessCount), P("@id", model.Id));
        }

        /// <summary>
        /// Writes each model's own IsSend value, so unlike SetSendState it can set rows back to
        /// unsent.
        /// </summary>
        public void UpdateSendState(List<QueueModel> modes, DbConnection conn)
        {
            foreach (QueueModel model in modes)
                Execute(conn, "update `queue` set `IsSend` = @isSend where `Id` = @id", P("@isSend", model.IsSend), P("@id", model.Id));
        }
    }
}
