/*
 * Stores and reads playeraction rows through the BaseDAO helpers, on a connection the caller
 * passes in. One column list does three jobs: it names what Add writes (with Id added) and what
 * Modify sets, and it limits the names FindAll may order by.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.DBDAO
{
    /// <summary>
    /// The players' interaction actions (table playeraction).
    /// </summary>
    public class PlayerActionDAO : BaseDAO, IPlayerActionDAO
    {
        /// <summary>
        /// Id stays out of this list, so Modify keys on it rather than setting it; Add appends it
        /// for the insert.
        /// </summary>
        private static readonly string[] Columns = { "ResponderId", "Action", "DeviceId", "ActionType", "ActionTime", "Content", "Target", "LocationX", "LocationY", "Ip", "CreateTime" };

        public string Add(PlayerActionModel model, DbConnection cn)
        {
            // DateTime.MinValue marks an unset CreateTime, which then gets the local time.
            if (model.CreateTime == DateTime.MinValue) model.CreateTime = DateTime.Now;
            Insert(cn, "playeraction", model, new List<string>(Columns) { "Id" }.ToArray());
            return model.Id;
        }

        public void Delete(string id, DbConnection cn)
        {
            Execute(cn, "delete from `playeraction` where `Id` = @id", P("@id", id));
        }

        /// <summary>
        /// sort names a column (ActionTime when it is none); direction is asc or desc.
        /// </summary>
        public List<PlayerActionModel> FindAll(int start, int limit, string sort, string direction, DbConnection cn)
        {
            // sort enters the SQL only when it matches a Columns entry, ignoring case, and it
            // keeps the caller's casing; anything else, including null, orders by CreateTime.
            string order = Array.Exists(Columns, c => c.Equals(sort, StringComparison.OrdinalIgnoreCase)) ? sort : "CreateTime";
            // Only "asc", in any case, sorts ascending; null, empty or any other value gives desc.
            string dir = "asc".Equals(direction, StringComparison.OrdinalIgnoreCase) ? "asc" : "desc";
            return Query<PlayerActionModel>(cn, "select * from `playeraction` order by `" + order + "` " + dir + " limit @start, @limit", P("@start", start), P("@limit", limit));
        }

        public PlayerActionModel FindById(string id, DbConnection cn)
        {
            return QueryOne<PlayerActionModel>(cn, "select * from `playeraction` where `Id` = @id", P("@id", id));
        }

        public void Modify(PlayerActionModel model, DbConnection cn)
        {
            Update(cn, "playeraction", model, "Id", Columns);
        }
    }
}
