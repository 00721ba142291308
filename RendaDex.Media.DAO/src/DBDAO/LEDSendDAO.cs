/*
 * Records each sending of a program to a screen, with its send and check states. Every read goes
 * through Select, so each row carries the screen name found by DeviceId, or null when no screen
 * has that device id. Checking and cancelling write the state together with the user and time of
 * that action, while UpdateSendState changes SendState alone.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.DBDAO
{
    /// <summary>
    /// Sends of LED programs to screens (table led_send); LedName is read from the screen.
    /// </summary>
    public class LEDSendDAO : BaseDAO, ILEDSendDAO
    {
        private const string Select = "select led_send.*, led.`Name` as LedName from `led_send` left join `led` on led.`DeviceId` = led_send.`DeviceId`";
        private static readonly string[] Columns = { "Id", "Name", "ProgramId", "DeviceId", "Type", "SendState", "CheckState", "BeginTime", "EndTime", "SendTime",
            "CheckTime", "UncheckTime", "SendUserId", "CheckUserId", "UncheckUserId", "Data", "Priority", "Len", "Order", "Batch" };

        public void Add(LEDSendModel model, DbConnection conn)
        {
            if (string.IsNullOrEmpty(model.Id)) model.Id = NewID();
            Insert(conn, "led_send", model, Columns);
        }

        public void CheckById(string id, string userId, DateTime dateTime, DbConnection conn)
        {
            // Sets CheckState to 'checked', while UncheckById sets 'cancelled'. Each action has
            // its own user and time columns, so both stay recorded.
            Execute(conn, "update `led_send` set `CheckState` = 'checked', `CheckUserId` = @userId, `CheckTime` = @time where `Id` = @id",
                P("@userId", userId), P("@time", dateTime), P("@id", id));
        }

        public void UncheckById(string id, string userId, DateTime dateTime, DbConnection conn)
        {
            Execute(conn, "update `led_send` set `CheckState` = 'cancelled', `UncheckUserId` = @userId, `UncheckTime` = @time where `Id` = @id",
                P("@userId", userId), P("@time", dateTime), P("@id", id));
        }

        public void DeleteById(string id, DbConnection conn)
        {
            Execute(conn, "delete from `led_send` where `Id` = @id", P("@id", id));
        }

        /// <summary>
        /// filter: a where clause on led_send; sort: a column; direction: what follows it in the
        /// order clause (e.g. "DESC LIMIT 0,10").
        /// </summary>
        public IList<LEDSendModel> Find(string sort, string direction, string filter, DbConnection conn)
        {
            // Backticks are stripped from sort so it stays inside one quoted column name, and
            // direction is appended as given. For example, sort "SendTime" with direction "DESC
            // LIMIT 0,10" gives order by led_send.`SendTime` DESC LIMIT 0,10. With no sort,
            // direction is ignored and the newest send comes first.
            string order = string.IsNullOrEmpty(sort) ? " order by led_send.`SendTime` desc" : " order by led_send.`" + sort.Replace("`", "") + "` " + direction;
            return Query<LEDSendModel>(conn, Select + Where(filter) + order);
        }

        public List<LEDSendModel> FindByDateAndDeviceId(DateTime beginTime, DateTime endTime, string deviceId, DbConnection conn)
        {
            // Both time bounds are inclusive, so a send exactly at endTime is returned.
            return Query<LEDSendModel>(conn, Select + " where led_send.`DeviceId` = @deviceId and led_send.`SendTime` >= @begin and led_send.`SendTime` <= @end order by led_send.`SendTime` desc",
                P("@deviceId", deviceId), P("@begin", beginTime), P("@end", endTime));
        }

        public List<LEDSendModel> FindByDeviceId(string deviceId, DbConnection conn)
        {
            // No order clause is added, unlike the other lists here.
            return Query<LEDSendModel>(conn, Select + " where led_send.`DeviceId` = @deviceId", P("@deviceId", deviceId));
        }

        public LEDSendModel FindById(string id, DbConnection conn)
        {
            return QueryOne<LEDSendModel>(conn, Select + " where led_send.`Id` = @id", P("@id", id));
        }

        public void UpdateSendState(string id, string sendState, DbConnection conn)
        {
            // CheckState and the time columns are left untouched.
            Execute(conn, "update `led_send` set `SendState` = @state where `Id` = @id", P("@state", sendState), P("@id", id));
        }
    }
}
