/*
 * Keeps ads, their review trail and their player links in MySQL. Content lists the columns that
 * describe what an ad shows, and Review those that record its state and who did what and when. Add
 * writes both sets, Modify writes only Content plus the last change, and the three review methods
 * go through SetState. Links live in adplayerref, so deleting ads and cleaning their links are
 * separate calls that the caller sequences.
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
    /// Ads (table ad) and the players they are sent to (table adplayerref, player ids). The
    /// players of a playlist are those of its ads. Add gives the ad a new id.
    /// </summary>
    public class AdDAO : BaseDAO, IAdDAO
    {
        /// <summary>
        /// Modify writes exactly these columns plus ModifyTime and ModifyUserId.
        /// </summary>
        private static readonly string[] Content = { "Name", "Path", "Type", "BeginDate", "EndDate", "BeginTime", "IsTiming", "Length", "Volume", "Priority", "Bak0" };
        /// <summary>
        /// SetState fills one UserId/Time pair of these columns, chosen by its prefix, together
        /// with State.
        /// </summary>
        private static readonly string[] Review = { "State", "SendTime", "SendUserId", "CheckTime", "CheckUserId", "UncheckTime", "UncheckUserId",
            "ModifyTime", "ModifyUserId", "ResubmitTime", "ResubmitUserId" };

        public string Add(AdModel model, DbConnection con)
        {
            // Any id already on the model is replaced.
            model.Id = NewID();
            Insert(con, "ad", model, new[] { "Id", "AdListId" }.Concat(Content).Concat(Review).ToArray());
            return model.Id;
        }

        /// <summary>
        /// Writes what the ad shows and its last change; its review state stays.
        /// </summary>
        public void Modify(AdModel model, DbConnection con)
        {
            Update(con, "ad", model, "Id", Content.Concat(new[] { "ModifyTime", "ModifyUserId" }).ToArray());
        }

        public void Delete(string adId, DbConnection con)
        {
            // Removes only the ad row; its adplayerref links stay until CleanPlayers runs.
            Execute(con, "delete from `ad` where `Id` = @id", P("@id", adId));
        }

        public void DeleteByAdListId(string adListId, DbConnection con)
        {
            Execute(con, "delete from `ad` where `AdListId` = @id", P("@id", adListId));
        }

        public List<AdModel> findByIds(List<string> ids, DbConnection con)
        {
            var parms = new List<DbParameter>();
            // Ordered by Priority, then by SendTime among ads of equal priority.
            return Query<AdModel>(con, "select * from `ad` where `Id` in (" + InList(ids, parms) + ") order by `Priority`, `SendTime`", parms.ToArray());
        }

        public List<AdModel> FindByAdListId(string adListId, DbConnection con)
        {
            return Query<AdModel>(con, "select * from `ad` where `AdListId` = @id order by `Priority`, `SendTime`", P("@id", adListId));
        }

        /// <summary>
        /// The checked ads of the playlist sent to the player of deviceId whose dates meet the
        /// window beginDate..endDate.
        /// </summary>
        public IList<AdModel> FindAdToPlay(string adListId, string deviceId, DateTime beginDate, DateTime endDate, DbConnection con)
        {
            // Only ads in state 'checked', which CheckByIDSet sets, are returned. The dates must
            // overlap the window: an ad running days 5 to 10 meets a window of days 8 to 12,
            // because it ends no earlier than the window starts and starts no later than it ends.
            // distinct keeps an ad once when several links reach the device.
            return Query<AdModel>(con, "select distinct a.* from `ad` a join `adplayerref` r on r.`AdId` = a.`Id` join `player` p on p.`Id` = r.`PlayerId`"
                + " where a.`AdListId` = @adListId and p.`DeviceId` = @deviceId and a.`State` = 'checked' and a.`EndDate` >= @beginDate and a.`BeginDate` <= @endDate"
                + " order by a.`Priority`, a.`SendTime`",
                P("@adListId", adListId), P("@deviceId", deviceId), P("@beginDate", beginDate), P("@endDate", endDate));
        }

        public List<string> FindPlayerIds(string adListId, DbConnection con)
        {
            return Strings(con, "select distinct r.`PlayerId` from `adplayerref` r join `ad` a on a.`Id` = r.`AdId` where a.`AdListId` = @id", P("@id", adListId));
        }

        /// <summary>
        /// The device ids of the players the ads are sent to, each once.
        /// </summary>
        public List<string> FindDeviceIds(List<string> adIds, DbConnection con)
        {
            var parms = new List<DbParameter>();
            return Strings(con, "select distinct p.`DeviceId` from `adplayerref` r join `player` p on p.`Id` = r.`PlayerId` where r.`AdId` in (" + InList(adIds, parms) + ")", parms.ToArray());
        }

        public void SendToPlayer(string adId, string playerId, DbConnection con)
        {
            // The link is added without checking for an existing pair; FindPlayerIds and
            // FindDeviceIds read with distinct.
            Execute(con, "insert into `adplayerref` (`AdId`, `PlayerId`) values (@adId, @playerId)", P("@adId", adId), P("@playerId", playerId));
        }

        public void RemoveFromPlayer(string adId, string playerId, DbConnection con)
        {
            Execute(con, "delete from `adplayerref` where `AdId` = @adId and `PlayerId` = @playerId", P("@adId", adId), P("@playerId", playerId));
        }

        public void CleanPlayers(string adId, DbConnection con)
        {
            Execute(con, "delete from `adplayerref` where `AdId` = @id", P("@id", adId));
        }

        public void CleanPlayersByAdListId(string adListId, DbConnection con)
        {
            // Links are found through the ad table, so this must run before DeleteByAdListId; once
            // the ads are gone the join matches nothing and the links stay.
            Execute(con, "delete r from `adplayerref` r join `ad` a on a.`Id` = r.`AdId` where a.`AdListId` = @id", P("@id", adListId));
        }

        /// <summary>
        /// Check sets 'checked', Uncheck sets 'checkfailed' and Resubmit sets 'unchecked', each
        /// stamping its own user and time columns.
        /// </summary>
        public void CheckByIDSet(List<string> adIds, string userId, DateTime now, DbConnection con)
        {
            SetState(adIds, "checked", "Check", userId, now, con);
        }

        public void UnCheckByIDSet(List<string> adIds, string userId, DateTime now, DbConnection con)
        {
            SetState(adIds, "checkfailed", "Uncheck", userId, now, con);
        }

        public void ResubmitIDSet(List<string> adIds, string userId, DateTime now, DbConnection con)
        {
            SetState(adIds, "unchecked", "Resubmit", userId, now, con);
        }

        /// <summary>
        /// Sets the review state of the ads with who (column prefix + "UserId") and when
        /// (prefix + "Time").
        /// </summary>
        private static void SetState(List<string> adIds, string state, string prefix, string userId, DateTime now, DbConnection con)
        {
            var parms = new List<DbParameter> { P("@state", state), P("@userId", userId), P("@now", now) };
            // The column names come from prefix: "Check" sets CheckUserId and CheckTime. The three
            // fixed parameters are already in parms when it is passed to InList for the ids.
            Execute(con, string.Format("update `ad` set `State` = @state, `{0}UserId` = @userId, `{0}Time` = @now where `Id` in (", prefix) + InList(adIds, parms) + ")", parms.ToArray());
        }
    }
}
