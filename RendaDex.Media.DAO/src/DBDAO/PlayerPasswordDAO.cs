/*
 * Stores one password row per device in playerpassword and reads it alone or joined to its
 * player's name. CreatePassword upserts a pending password, and EnablePassword later confirms it.
 * The page and count queries build the same where clause from GroupWhere plus the caller's
 * filterString. Both clean the caller's parameters through Given, so a page and its total agree
 * when they get the same groupId, filter and parameters.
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
    /// The players' passwords (table playerpassword, one row per DeviceID). A new password keeps
    /// the one before it as LastPassword and waits, Enable 0, until the player confirms it.
    /// Lists join the player table as `player`; the caller's filterString is appended to the where
    /// clause as it is, so it starts with " and ". groupId: "root" (all), "defaultGroup" (players in
    /// no group) or a group id.
    /// </summary>
    public class PlayerPasswordDAO : BaseDAO, IPlayerPasswordDAO
    {
        private const string ForPlayers = "select pp.`DeviceID`, pp.`LastPassword`, pp.`LastTime`, pp.`Password`, pp.`CreateTime`, pp.`Enable`, player.`Name` as PlayerName from `playerpassword` pp join `player` player on player.`DeviceId` = pp.`DeviceID`";

        public string CreatePassword(string deviceId, string password, DbConnection cn)
        {
            // On a new DeviceID, CreateTime and LastTime both get @now and LastPassword is left
            // unset. On an existing row the update list runs left to right, so LastPassword takes
            // the old Password before Password is overwritten; swapping those two assignments
            // would copy the new password into LastPassword.
            Execute(cn, "insert into `playerpassword` (`DeviceID`,`Password`,`CreateTime`,`LastTime`,`Enable`) values (@deviceId,@password,@now,@now,0) " +
                "on duplicate key update `LastPassword` = `Password`, `Password` = @password, `LastTime` = @now, `Enable` = 0",
                P("@deviceId", deviceId), P("@password", password), P("@now", DateTime.Now));
            // Returns the password it was given, not one read back from the table.
            return password;
        }

        public void EnablePassword(string deviceId, DbConnection cn)
        {
            Execute(cn, "update `playerpassword` set `Enable` = 1 where `DeviceID` = @deviceId", P("@deviceId", deviceId));
        }

        public List<PlayerPasswordModel> Find(List<string> deviceIdSet, DbConnection cn)
        {
            var parms = new List<DbParameter>();
            // InList adds the placeholders' parameters to parms while it builds the SQL. C#
            // evaluates arguments left to right, so parms.ToArray() runs after InList has filled
            // it.
            return Query<PlayerPasswordModel>(cn, "select * from `playerpassword` where `DeviceID` in (" + InList(deviceIdSet, parms) + ")", parms.ToArray());
        }

        public List<PlayerPasswordResult> Find4Player(List<string> deviceIdSet, DbConnection cn)
        {
            var parms = new List<DbParameter>();
            // Same device filter as Find, but through the player join, so a password whose device
            // has no player row is not returned.
            return Query<PlayerPasswordResult>(cn, ForPlayers + " where pp.`DeviceID` in (" + InList(deviceIdSet, parms) + ")", parms.ToArray());
        }

        public PlayerPasswordModel FindByDeviceID(string deviceId, DbConnection cn)
        {
            return QueryOne<PlayerPasswordModel>(cn, "select * from `playerpassword` where `DeviceID` = @deviceId", P("@deviceId", deviceId));
        }

        private static string GroupWhere(string groupId, List<DbParameter> parms)
        {
            // Root gives the always-true 1=1, so a filterString starting with " and " can still
            // follow it.
            if (groupId == "root") return "1=1";
            if (groupId == "defaultGroup") return "player.`Id` not in (select `PlayerId` from `groupplayerref`)";
            // Only the group case adds a parameter; root and defaultGroup leave parms as it is.
            parms.Add(P("@groupId", groupId));
            return "player.`Id` in (select `PlayerId` from `groupplayerref` where `GroupId` = @groupId)";
        }

        private static List<DbParameter> Given(DbParameter[] parameters)
        {
            // Drops any @pageStart or @pageLimit the caller sent, so FindPasswordPage can add its
            // own without duplicate names. Null parameters become an empty list.
            return (parameters ?? new DbParameter[0]).Where(p => p.ParameterName != "@pageStart" && p.ParameterName != "@pageLimit").ToList();
        }

        public List<PlayerPasswordResult> FindPasswordPage(string groupId, string filterString, int start, int limit, DbParameter[] parameters, DbConnection cn)
        {
            var parms = Given(parameters);
            string where = GroupWhere(groupId, parms);
            parms.Add(P("@pageStart", start));
            parms.Add(P("@pageLimit", limit));
            // start is a row offset and limit a row count. For example, start 40 and limit 20
            // return rows 41 to 60 in player name order.
            return Query<PlayerPasswordResult>(cn, ForPlayers + " where " + where + filterString + " order by player.`Name` limit @pageStart, @pageLimit", parms.ToArray());
        }

        public int GetPasswordCount(string groupId, string filterString, DbParameter[] parameters, DbConnection cn)
        {
            var parms = Given(parameters);
            // Same join and where as FindPasswordPage but with no order or limit, so the count
            // covers every page.
            return Count(cn, "select count(1) from `playerpassword` pp join `player` player on player.`DeviceId` = pp.`DeviceID` where " + GroupWhere(groupId, parms) + filterString, parms.ToArray());
        }
    }
}
