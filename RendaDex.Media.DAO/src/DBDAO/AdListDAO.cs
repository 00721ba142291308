/*
 * Keeps ad playlists in MySQL. AdModifyTime is a per-playlist stamp. Add writes it with the other
 * columns, and Modify leaves it and CreateTime untouched. Afterwards only SetAdModifyTime changes
 * it, and FindAdModifyTime reads it back.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.DBDAO
{
    /// <summary>
    /// Ad playlists (table adlist). Add gives the playlist a new id.
    /// </summary>
    public class AdListDAO : BaseDAO, IAdListDAO
    {
        private static readonly string[] Columns = { "Name", "Type", "Remark", "CreateUserId", "CreateTime", "AdModifyTime" };

        public string Add(AdListModel model, DbConnection con)
        {
            // Any id already on the model is replaced by a new one.
            model.Id = NewID();
            Insert(con, "adlist", model, new[] { "Id" }.Concat(Columns).ToArray());
            return model.Id;
        }

        /// <summary>
        /// Writes the name, type, remark and owner; the times stay.
        /// </summary>
        public void Modify(AdListModel model, DbConnection con)
        {
            Update(con, "adlist", model, "Id", "Name", "Type", "Remark", "CreateUserId");
        }

        public void Delete(string adListId, DbConnection con)
        {
            Execute(con, "delete from `adlist` where `Id` = @id", P("@id", adListId));
        }

        public List<AdListModel> FindAll(DbConnection con)
        {
            // All playlists, oldest first.
            return Query<AdListModel>(con, "select * from `adlist` order by `CreateTime`");
        }

        public AdListModel FindById(string id, DbConnection con)
        {
            return QueryOne<AdListModel>(con, "select * from `adlist` where `Id` = @id", P("@id", id));
        }

        public List<AdListModel> FindByName(string name, DbConnection con)
        {
            // The name must match exactly; several playlists may share a name, so a list comes
            // back.
            return Query<AdListModel>(con, "select * from `adlist` where `Name` = @name", P("@name", name));
        }

        public List<AdListModel> FindByUserId(string userId, DbConnection con)
        {
            return Query<AdListModel>(con, "select * from `adlist` where `CreateUserId` = @userId order by `CreateTime`", P("@userId", userId));
        }

        /// <summary>
        /// DateTime.MinValue for a playlist that does not exist or was never stamped.
        /// </summary>
        public DateTime FindAdModifyTime(string adListId, DbConnection con)
        {
            object time = Scalar(con, "select `AdModifyTime` from `adlist` where `Id` = @id", P("@id", adListId));
            // Anything but a DateTime, whether no row or a null column, reads as
            // DateTime.MinValue, so callers can compare against it without a null check.
            return time is DateTime ? (DateTime)time : DateTime.MinValue;
        }

        public void SetAdModifyTime(string adListId, DateTime adModifyTime, DbConnection con)
        {
            Execute(con, "update `adlist` set `AdModifyTime` = @time where `Id` = @id", P("@time", adModifyTime), P("@id", adListId));
        }
    }
}
