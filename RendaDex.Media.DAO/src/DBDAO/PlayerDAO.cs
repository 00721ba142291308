/*
 * Keeps the player table and its attribute and group-membership rows in step, and answers paging,
 * counting and state queries about players. Most queries are built from small where fragments
 * (NoGroup, InGroups, GroupWhere) that add their own parameters to a shared list, which then goes
 * to the BaseDAO Query, Count, Strings or Execute call. Each page finder has a count method that
 * builds the same where text, so a page and its total agree. Attribute writes go through
 * SetAttribute, which replaces rows by device id and name. State is written by the SetState
 * overloads and read back as text by OnlineText.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Text;
using RendaDex.Media.CommonLibrary.Page;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.DBDAO
{
    /// <summary>
    /// Players (table player, DeviceId is the device's key; State 1 is online), their attributes
    /// (playerattribute) and groups (groupplayerref). "defaultGroup" holds the players in no group.
    /// Page queries name the player table `player`; the caller's filterString is appended to their
    /// where clause as it is, so it starts with " and ".
    /// </summary>
    public class PlayerDAO : BaseDAO, IPlayerDAO
    {
        /// <summary>
        /// A player with no groupplayerref row at all is in the default group; the fragment uses
        /// the alias player, so it fits only queries that alias the table that way.
        /// </summary>
        private const string NoGroup = "player.`Id` not in (select `PlayerId` from `groupplayerref`)";

        /// <summary>
        /// Matches players in any of the listed groups; because this is an IN subquery, a player in
        /// several of them still matches once. The group id placeholders are added to parms.
        /// </summary>
        private static string InGroups(IEnumerable<string> groupIds, List<DbParameter> parms)
        {
            return "player.`Id` in (select `PlayerId` from `groupplayerref` where `GroupId` in (" + InList(groupIds, parms) + "))";
        }

        /// <summary>
        /// No restriction when groupIds is null.
        /// </summary>
        private static string GroupWhere(List<string> groupIds, List<DbParameter> parms)
        {
            // 1=1 is always true, so the caller's fixed " and " before this fragment still forms
            // valid SQL.
            return groupIds == null ? "1=1" : InGroups(groupIds, parms);
        }

        private static List<DbParameter> Given(DbParameter[] parameters)
        {
            // Copies the caller's parameters into a new list, with null giving an empty list, and
            // drops any @pageStart or @pageLimit so that Page can add its own without a duplicate
            // name; the caller's array is left as it was.
            return (parameters ?? new DbParameter[0]).Where(p => p.ParameterName != "@pageStart" && p.ParameterName != "@pageLimit").ToList();
        }

        private static List<PlayerModel> Page(string where, string filterString, int start, int limit, List<DbParameter> parms, DbConnection connection)
        {
            // The page parameters go in after the where parameters, in the same list. Example:
            // start 20 and limit 10 return the 21st to 30th players by name, since MySQL reads
            // limit as offset, count.
            parms.Add(P("@pageStart", start));
            parms.Add(P("@pageLimit", limit));
            return Query<PlayerModel>(connection, "select player.* from `player` player where " + where + filterString + " order by player.`Name` limit @pageStart, @pageLimit", parms.ToArray());
        }

        private static int PageCount(string where, string filterString, List<DbParameter> parms, DbConnection connection)
        {
            // Builds the same where text as Page but without the limit, so with the same filter it
            // gives the total that the pages split up.
            return Count(connection, "select count(1) from `player` player where " + where + filterString, parms.ToArray());
        }

        private static void SetAttribute(string deviceId, string name, string value, string remark, DbConnection connection)
        {
            // Every row of that name for players with the device id is deleted first, so the
            // insert that follows leaves one current row instead of adding to the old ones.
            Execute(connection, "delete a from `playerattribute` a join `player` p on p.`Id` = a.`PlayerId` where p.`DeviceId` = @deviceId and a.`Name` = @name", P("@deviceId", deviceId), P("@name", name));
            // insert ... select writes nothing when no player has the device id, so an unknown
            // device gets no attribute row.
            Execute(connection, "insert into `playerattribute` (`Id`,`PlayerId`,`Name`,`Value`,`Remark`) select @id, `Id`, @name, @value, @remark from `player` where `DeviceId` = @deviceId",
                P("@id", NewID()), P("@name", name), P("@value", value), P("@remark", remark), P("@deviceId", deviceId));
        }

        /// <summary>
        /// Marks the player registered (attribute registered = "true") with its registration code.
        /// </summary>
        public void ActivateByDeviceId(string deviceId, string key, DbConnection connection)
        {
            // Each call replaces the earlier row of its name, so activating twice still leaves one
            // code row and one registered row.
            SetAttribute(deviceId, PlayerAttributeModel.REGISTER_CODE, key, null, connection);
            SetAttribute(deviceId, PlayerAttributeModel.REGISTERED, "true", null, connection);
        }

        /// <summary>
        /// The player row and its attributes.
        /// </summary>
        public void Add(PlayerModel player, DbConnection connection)
        {
            if (string.IsNullOrEmpty(player.Id)) player.Id = NewID();
            Insert(connection, "player", player, "Id", "Name", "DeviceId", "CreateTime", "RefreshTime", "State", "Variation", "Platform", "bk1");
            // A null Attributes list inserts just the player row.
            foreach (PlayerAttributeModel attr in player.Attributes ?? new List<PlayerAttributeModel>())
            {
                if (string.IsNullOrEmpty(attr.Id)) attr.Id = NewID();
                // PlayerId is overwritten so each attribute points at this player's row, whatever
                // it held before.
                attr.PlayerId = player.Id;
                Insert(connection, "playerattribute", attr, "Id", "PlayerId", "Name", "Value", "Remark");
            }
        }

        /// <summary>
        /// Moves the player into the group.
        /// </summary>
        public void AllocationGroup(string playerId, string groupId, DbConnection connection)
        {
            // Removing all of the player's memberships first leaves it in this one group
            // afterwards.
            Execute(connection, "delete from `groupplayerref` where `PlayerId` = @playerId", P("@playerId", playerId));
            Execute(connection, "insert into `groupplayerref` (`Id`,`PlayerId`,`GroupId`) values (@id,@playerId,@groupId)",
                P("@id", NewID()), P("@playerId", playerId), P("@groupId", groupId));
        }

        public int Count(DbConnection connection)
        {
            // This calls the BaseDAO Count that takes SQL, not this overload.
            return Count(connection, "select count(1) from `player`");
        }

        public void DeleteByID(string id, DbConnection connection)
        {
            // Membership rows are deleted before the player row; attribute rows stay, and
            // RepairAbnormalPalyers removes them later.
            Execute(connection, "delete from `groupplayerref` where `PlayerId` = @id", P("@id", id));
            Execute(connection, "delete from `player` where `Id` = @id", P("@id", id));
        }

        /// <summary>
        /// One line per player: deviceId$state$variation$refreshTime, as SetState(string) reads it.
        /// </summary>
        public StringBuilder ExportPlayerState(DbConnection connection)
        {
            StringBuilder sb = new StringBuilder();
            foreach (PlayerModel p in GetAllPlayerList(connection))
            {
                // RefreshTime uses the pattern that SetState(string) parses, so each line can be
                // fed back to it.
                sb.AppendFormat("{0}${1}${2}${3}", p.DeviceId, p.State, p.Variation, p.RefreshTime.ToString("yyyy-MM-dd HH:mm:ss")).AppendLine();
            }
            return sb;
        }

        public List<string> FindAllDeviceIds(DbConnection connection)
        {
            return Strings(connection, "select `DeviceId` from `player`");
        }

        /// <summary>
        /// "deviceId$name" for each player.
        /// </summary>
        public List<string> FindAllDidNames(DbConnection connection)
        {
            // ifnull turns a null Name into an empty string, because MySQL concat returns null
            // when any part is null; such a player reads as its device id followed by $.
            return Strings(connection, "select concat(`DeviceId`, '$', ifnull(`Name`, '')) from `player`");
        }

        public List<PlayerModel> FindAllDidNamesByIds(List<string> ids, DbConnection connection)
        {
            var parms = new List<DbParameter>();
            // Only Id, DeviceId and Name are read; the other fields of the returned models stay
            // unset.
            return Query<PlayerModel>(connection, "select `Id`, `DeviceId`, `Name` from `player` where `Id` in (" + InList(ids, parms) + ")", parms.ToArray());
        }

        public List<PlayerModel> FindAllOnEnabled(DbConnection connection)
        {
            // Registered means a registered attribute whose value is exactly 'true'.
            return Query<PlayerModel>(connection, "select * from `player` where `Id` in (select `PlayerId` from `playerattribute` where `Name` = @name and `Value` = 'true')", P("@name", PlayerAttributeModel.REGISTERED));
        }

        public List<PlayerModel> FindAllUnregistered(DbConnection connection)
        {
            // Gives the complement of FindAllOnEnabled: players with no registered attribute, or
            // with none equal to 'true'.
            return Query<PlayerModel>(connection, "select * from `player` where `Id` not in (select `PlayerId` from `playerattribute` where `Name` = @name and `Value` = 'true')", P("@name", PlayerAttributeModel.REGISTERED));
        }

        /// <summary>
        /// The players whose "code" attribute is code.
        /// </summary>
        public List<PlayerModel> FindByCode(string code, DbConnection connection)
        {
            return Query<PlayerModel>(connection, "select * from `player` where `Id` in (select `PlayerId` from `playerattribute` where `Name` = @name and `Value` = @code)", P("@name", PlayerAttributeModel.CODE), P("@code", code));
        }

        public PlayerModel FindByDeviceId(string deviceId, DbConnection connection)
        {
            return QueryOne<PlayerModel>(connection, "select * from `player` where `DeviceId` = @deviceId", P("@deviceId", deviceId));
        }

        public List<PlayerModel> FindByGroup(List<string> groupIds, DbConnection connection)
        {
            var parms = new List<DbParameter>();
            // Unlike FindPageByGroupIds, there is no paging and no filter here; a player in
            // several of the listed groups appears once.
            return Query<PlayerModel>(connection, "select player.* from `player` player where " + InGroups(groupIds, parms) + " order by player.`Name`", parms.ToArray());
        }

        public List<PlayerModel> FindByIDSet(List<string> idSet, DbConnection connection)
        {
            var parms = new List<DbParameter>();
            return Query<PlayerModel>(connection, "select * from `player` where `Id` in (" + InList(idSet, parms) + ") order by `Name`", parms.ToArray());
        }

        public List<PlayerModel> FindPageByDefaultGroup(string filterString, int start, int limit, DbParameter[] parameters, DbConnection connection)
        {
            // The three page finders differ only in their where fragment: no group, the listed
            // groups, or every player.
            return Page(NoGroup, filterString, start, limit, Given(parameters), connection);
        }

        public List<PlayerModel> FindPageByGroupIds(List<string> groupIds, string filterString, int start, int limit, DbParameter[] parameters, DbConnection connection)
        {
            var parms = Given(parameters);
            // InGroups adds the group placeholders to the caller's parameters before Page appends
            // the page ones.
            return Page(InGroups(groupIds, parms), filterString, start, limit, parms, connection);
        }

        public List<PlayerModel> FindPageByRoot(string filterString, int start, int limit, DbParameter[] parameters, DbConnection connection)
        {
            return Page("1=1", filterString, start, limit, Given(parameters), connection);
        }

        /// <summary>
        /// The devices with a "reboot" time (time of day) from begin up to end.
        /// </summary>
        public List<string> FindRebootList(DbConnection connection, DateTime begin, DateTime end)
        {
            // time() compares only the time of day, with begin inclusive and end exclusive. For
            // example, begin 03:00 and end 03:05 match values from 03:00:00 to 03:04:59 on any
            // date. A window that wraps past midnight matches nothing. distinct lists a device
            // once, however many reboot rows it has.
            return Strings(connection, "select distinct p.`DeviceId` from `player` p join `playerattribute` a on a.`PlayerId` = p.`Id` where a.`Name` = 'reboot' and time(a.`Value`) >= time(@begin) and time(a.`Value`) < time(@end)",
                P("@begin", begin), P("@end", end));
        }

        public List<PlayerModel> FindVariation(int variation, DbConnection connection)
        {
            return Query<PlayerModel>(connection, "select * from `player` where `Variation` = @variation", P("@variation", variation));
        }

        /// <summary>
        /// The players with a state change not yet handled (Variation other than 0).
        /// </summary>
        public List<PlayerModel> FindVariation(DbConnection connection)
        {
            // Any non-zero Variation counts, negative values included.
            return Query<PlayerModel>(connection, "select * from `player` where `Variation` <> 0");
        }

        public List<PlayerModel> GetAllPlayerList(DbConnection connection)
        {
            return Query<PlayerModel>(connection, "select * from `player` order by `Name`");
        }

        /// <summary>
        /// terminalId and state (as GetTerminalOnline) of each player.
        /// </summary>
        public List<Dictionary<string, string>> GetAllTerminalOnline(DbConnection connection)
        {
            // Reads every player and maps each one to two keys, so the list follows
            // GetAllPlayerList's name order.
            return GetAllPlayerList(connection).Select(p => new Dictionary<string, string> { { "terminalId", p.DeviceId }, { "state", OnlineText(p.State) } }).ToList();
        }

        public List<string> GetChildGroupsByGroupId(string groupId, DbConnection connection)
        {
            // Returns direct children only; deeper levels need repeated calls.
            return Strings(connection, "select `Id` from `group` where `ParentId` = @groupId", P("@groupId", groupId));
        }

        public int GetCountByDefaultGroup(string filterString, DbParameter[] parameters, DbConnection connection)
        {
            // Uses the same where text as FindPageByDefaultGroup, giving its total.
            return PageCount(NoGroup, filterString, Given(parameters), connection);
        }

        public int GetCountByGroupIds(List<string> groupIds, string filterString, DbParameter[] parameters, DbConnection connection)
        {
            var parms = Given(parameters);
            // Uses the same where text as FindPageByGroupIds.
            return PageCount(InGroups(groupIds, parms), filterString, parms, connection);
        }

        public int GetCountByRoot(string filterString, DbParameter[] parameters, DbConnection connection)
        {
            return PageCount("1=1", filterString, Given(parameters), connection);
        }

        public int GetPlayerCountByAttribute(string name, string value, List<string> groupIds, DbConnection connection)
        {
            // @name and @value come first in the list, and GroupWhere appends any group
            // placeholders after them.
            var parms = new List<DbParameter> { P("@name", name), P("@value", value) };
            return Count(connection, "select count(1) from `player` player where player.`Id` in (select `PlayerId` from `playerattribute` where `Name` = @name and `Value` = @value) and " + GroupWhere(groupIds, parms), parms.ToArray());
        }

        /// <summary>
        /// In groupIds when given; else every player for "root" and the players in no group for
        /// "defaultGroup".
        /// </summary>
        public int GetPlayerCountByGroupIdAndState(string groupId, List<string> groupIds, int state, DbConnection connection)
        {
            var parms = new List<DbParameter> { P("@state", state) };
            // groupIds takes precedence whenever it is not null. Otherwise groupId "defaultGroup"
            // limits the count to players in no group, and any other value, root or not, counts
            // every player.
            string where = groupIds != null ? InGroups(groupIds, parms) : groupId == "defaultGroup" ? NoGroup : "1=1";
            return Count(connection, "select count(1) from `player` player where player.`State` = @state and " + where, parms.ToArray());
        }

        public int GetPlayerCountByState(int state, List<string> groupIds, DbConnection connection)
        {
            var parms = new List<DbParameter> { P("@state", state) };
            // A null groupIds counts across all players.
            return Count(connection, "select count(1) from `player` player where player.`State` = @state and " + GroupWhere(groupIds, parms), parms.ToArray());
        }

        public int GetPlayerCountByStateAndPlatform(int state, string platform, List<string> groupIds, DbConnection connection)
        {
            var parms = new List<DbParameter> { P("@state", state), P("@platform", platform) };
            return Count(connection, "select count(1) from `player` player where player.`State` = @state and player.`Platform` = @platform and " + GroupWhere(groupIds, parms), parms.ToArray());
        }

        /// <summary>
        /// The device ids among deviceIds whose player has the state.
        /// </summary>
        public List<string> GetPlayerIdsByState(uint state, List<string> deviceIds, DbConnection connection)
        {
            var parms = new List<DbParameter> { P("@state", state) };
            // Only ids that are both in deviceIds and in the table with that state come back.
            return Strings(connection, "select `DeviceId` from `player` where `State` = @state and `DeviceId` in (" + InList(deviceIds, parms) + ")", parms.ToArray());
        }

        /// <summary>
        /// The players of the group; an empty groupId gives the players in no group.
        /// </summary>
        public List<PlayerModel> GetPlayerListByGroupId(string groupId, DbConnection connection)
        {
            var parms = new List<DbParameter>();
            // Null and empty both mean the default group; any other value is wrapped in a
            // one-element array for InGroups.
            string where = string.IsNullOrEmpty(groupId) ? NoGroup : InGroups(new[] { groupId }, parms);
            return Query<PlayerModel>(connection, "select player.* from `player` player where " + where + " order by player.`Name`", parms.ToArray());
        }

        /// <summary>
        /// The players whose "lastonlinetime" is before the cutoff, or who have none.
        /// </summary>
        private static int NotLoginSince(DateTime cutoff, List<string> groupIds, DbConnection connection)
        {
            var parms = new List<DbParameter> { P("@name", PlayerAttributeModel.LASTONLINETIME), P("@cutoff", cutoff) };
            // not in also counts players with no lastonlinetime row at all, besides those whose
            // value is earlier than the cutoff.
            return Count(connection, "select count(1) from `player` player where player.`Id` not in (select `PlayerId` from `playerattribute` where `Name` = @name and `Value` >= @cutoff) and " + GroupWhere(groupIds, parms), parms.ToArray());
        }

        public int GetPlayerNotLoginManyDays(int days, List<string> groupIds, DbConnection connection)
        {
            // Example: days 7 sets the cutoff seven days before the current local time.
            return NotLoginSince(DateTime.Now.AddDays(-days), groupIds, connection);
        }

        public int GetPlayerNotLoginToday(List<string> groupIds, DbConnection connection)
        {
            // DateTime.Today is local midnight, so any player not online since midnight is
            // counted.
            return NotLoginSince(DateTime.Today, groupIds, connection);
        }

        public List<PlayerModel> GetPlayersByState(uint state, DbConnection connection)
        {
            return Query<PlayerModel>(connection, "select * from `player` where `State` = @state", P("@state", state));
        }

        public List<PlayerModel> GetPlayersByState(uint state, List<string> deviceIds, DbConnection connection)
        {
            var parms = new List<DbParameter> { P("@state", state) };
            return Query<PlayerModel>(connection, "select * from `player` where `State` = @state and `DeviceId` in (" + InList(deviceIds, parms) + ")", parms.ToArray());
        }

        private static string OnlineText(uint state)
        {
            // A state equal to PlayerState.Online reads online; otherwise 0 reads offline and
            // every other value reads close.
            return state == (uint)PlayerState.Online ? "online" : state == 0 ? "offline" : "close";
        }

        /// <summary>
        /// "online", "offline" or "close" (any other state); null for an unknown device.
        /// </summary>
        public string GetTerminalOnline(DbConnection connection, string terminalId)
        {
            PlayerModel player = FindByDeviceId(terminalId, connection);
            // A device with no player row gives null, not offline.
            return player == null ? null : OnlineText(player.State);
        }

        /// <summary>
        /// Name, Platform and bk1 of the player with the Id.
        /// </summary>
        public bool Modify(PlayerModel player, DbConnection connection)
        {
            // Keyed by Id; only these three columns change, and the result is true when Update
            // returns a positive count.
            return Update(connection, "player", player, "Id", "Name", "Platform", "bk1") > 0;
        }

        public IList<PlayerModel> PageFind(int start, int limit, string sort, string dir, DbConnection connection)
        {
            return Query<PlayerModel>(connection, "select * from `player`" + PageHelper.OrderBy(sort, dir, "Name") + " limit @pageStart, @pageLimit", P("@pageStart", start), P("@pageLimit", limit));
        }

        public IList<PlayerModel> PageFindDetalMsg(int start, int limit, List<string> playerIds, DbConnection connection)
        {
            var parms = new List<DbParameter> { P("@pageStart", start), P("@pageLimit", limit) };
            // Pages by name within the id set; the id placeholders are added after the page ones
            // in the same list.
            return Query<PlayerModel>(connection, "select * from `player` where `Id` in (" + InList(playerIds, parms) + ") order by `Name` limit @pageStart, @pageLimit", parms.ToArray());
        }

        /// <summary>
        /// Removes the attribute and group rows of players that no longer exist.
        /// </summary>
        public void RepairAbnormalPalyers(DbConnection connection)
        {
            // Each statement deletes rows whose PlayerId has no player, such as those DeleteByID
            // leaves behind.
            Execute(connection, "delete from `playerattribute` where `PlayerId` not in (select `Id` from `player`)");
            Execute(connection, "delete from `groupplayerref` where `PlayerId` not in (select `Id` from `player`)");
        }

        public void ResetPlayerStatus(DbConnection connection)
        {
            // Every player gets state 0, the same value UpdateOnlinePlayersState gives to devices
            // that are not listed.
            Execute(connection, "update `player` set `State` = 0");
        }

        /// <summary>
        /// The "SysSD" attribute: value, with the time it was read as its remark.
        /// </summary>
        public void SetSDInfo(string deviceId, DateTime time, string value, DbConnection connection)
        {
            // The read time is stored as text in Remark, and the value replaces any earlier SysSD
            // row.
            SetAttribute(deviceId, PlayerAttributeModel.SysSD, value, time.ToString("yyyy-MM-dd HH:mm:ss"), connection);
        }

        /// <summary>
        /// Stores the screen attributes the device reported.
        /// </summary>
        public void SetScreenState(PlayerModel model, DbConnection connection)
        {
            foreach (PlayerAttributeModel attr in model.Attributes ?? new List<PlayerAttributeModel>())
            {
                // Keyed by device id; when the list holds a name twice, the later item replaces
                // the earlier one, because each call deletes before it inserts.
                SetAttribute(model.DeviceId, attr.Name, attr.Value, attr.Remark, connection);
            }
        }

        public void SetState(string deviceId, uint state, DbConnection connection)
        {
            // An unknown device id matches no row.
            Execute(connection, "update `player` set `State` = @state where `DeviceId` = @deviceId", P("@state", state), P("@deviceId", deviceId));
        }

        /// <summary>
        /// Each item: deviceId, state, variation, refresh time.
        /// </summary>
        public void SetState(List<Tuple<string, uint, sbyte, DateTime>> data, DbConnection connection)
        {
            foreach (var item in data)
            {
                // One statement runs per item; the sbyte variation is widened to int for its
                // parameter, and items for unknown devices match no row.
                Execute(connection, "update `player` set `State` = @state, `Variation` = @variation, `RefreshTime` = @refreshTime where `DeviceId` = @deviceId",
                    P("@state", item.Item2), P("@variation", (int)item.Item3), P("@refreshTime", item.Item4), P("@deviceId", item.Item1));
            }
        }

        /// <summary>
        /// values: deviceId$state$variation$yyyy-MM-dd HH:mm:ss.
        /// </summary>
        public bool SetState(string values, DbConnection connection)
        {
            // The string needs at least four $-separated parts in this order. A missing part or an
            // unparsable number throws before anything is written; for example, a variation of 200
            // is outside sbyte and throws.
            string[] v = values.Split('$');
            SetState(new List<Tuple<string, uint, sbyte, DateTime>> { Tuple.Create(v[0], uint.Parse(v[1]), sbyte.Parse(v[2]),
                DateTime.ParseExact(v[3], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)) }, connection);
            // The update reports nothing back, so a separate count tells whether the device
            // exists; false means the values were not stored anywhere.
            return Count(connection, "select count(1) from `player` where `DeviceId` = @deviceId", P("@deviceId", v[0])) > 0;
        }

        public void SetVariation(List<string> deviceIds, int variation, DbConnection connection)
        {
            var parms = new List<DbParameter> { P("@variation", variation) };
            // @variation goes first, then the device placeholders from InList.
            Execute(connection, "update `player` set `Variation` = @variation where `DeviceId` in (" + InList(deviceIds, parms) + ")", parms.ToArray());
        }

        /// <summary>
        /// The listed devices are online, all others offline.
        /// </summary>
        public void UpdateOnlinePlayersState(List<string> onlinePlayers, DbConnection connection)
        {
            var parms = new List<DbParameter>();
            // A single statement touches every row: devices in the list get State 1 and every
            // other player gets 0. Example: with A and B listed, A and B get 1 and all the rest 0.
            Execute(connection, "update `player` set `State` = if(`DeviceId` in (" + InList(onlinePlayers, parms) + "), 1, 0)", parms.ToArray());
        }

        /// <summary>
        /// Name and Platform of the player with the DeviceId.
        /// </summary>
        public void UpdatePlayerUInfo(PlayerModel model, DbConnection connection)
        {
            // Keyed by DeviceId rather than Id; the update's row count is discarded.
            Update(connection, "player", model, "DeviceId", "Name", "Platform");
        }
    }
}
