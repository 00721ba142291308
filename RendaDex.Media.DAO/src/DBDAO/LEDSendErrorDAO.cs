/*
 * Logs failed sends to LED screens, keeping the screen and program names as text, and lists them
 * newest first, either all of them or one calendar day at a time.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.DBDAO
{
    /// <summary>
    /// Failed sends to LED screens (table ledsenderror), newest first.
    /// </summary>
    public class LEDSendErrorDAO : BaseDAO, ILEDSendErrorDAO
    {
        public void Add(LedSendErrorModel model, DbConnection conn)
        {
            if (string.IsNullOrEmpty(model.ID)) model.ID = NewID();
            Insert(conn, "ledsenderror", model, "ID", "LedName", "ProgramName", "ErrorType", "ErrorContent", "CreatedTime");
        }

        public void DeleteById(string id, DbConnection conn)
        {
            Execute(conn, "delete from `ledsenderror` where `ID` = @id", P("@id", id));
        }

        public IList<LedSendErrorModel> Find(DbConnection conn)
        {
            return Query<LedSendErrorModel>(conn, "select * from `ledsenderror` order by `CreatedTime` desc");
        }

        /// <summary>
        /// The errors of date's day.
        /// </summary>
        public IList<LedSendErrorModel> FindByDate(DateTime date, DbConnection conn)
        {
            // date is cut to midnight and the range stops before the next midnight. So a date at
            // 15:30 still returns its whole day, from 00:00 up to just before the following 00:00,
            // with no overlap into the next day.
            return Query<LedSendErrorModel>(conn, "select * from `ledsenderror` where `CreatedTime` >= @day and `CreatedTime` < @next order by `CreatedTime` desc",
                P("@day", date.Date), P("@next", date.Date.AddDays(1)));
        }
    }
}
