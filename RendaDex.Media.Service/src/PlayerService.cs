/*
 * Serves as the business layer for player records and their name/value attributes, sitting between
 * callers and the DAO interfaces obtained from BaseService. Most public methods open their own
 * connection from GetConnection, pass that same connection to every DAO call they make, and
 * dispose it before returning, so no connection outlives a call. Writes mostly run inside a
 * transaction begun on that connection, usually RepeatableRead. Attributes are upserted by name:
 * read the player's current list, add when the name is absent, and modify when the value differs.
 * Many reads fill each player's Attributes with one extra query per player, and the only state
 * kept between calls is the player snapshot that GetPlayersOnline compares against.
 */
namespace RendaDex.Media.Service
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Linq;
    using System.Text;
    using System.Web;
    using Model.DB;
    using Model.Other;
    using Serialization;
    using IDAO;
    using NetWork;

    /// <summary>
    /// GetDAO, GetConnection, NewID and tr used below come from BaseService; this class adds no
    /// connection or transaction handling of its own beyond what each method sets up locally.
    /// </summary>
    public class PlayerService : BaseService
    {
        /// <summary>
        /// Each DAO is looked up by name in the constructor and cast to its interface, so a name
        /// that resolves to the wrong type fails at construction with an InvalidCastException
        /// rather than at first use.
        /// </summary>
        private IPlayerDAO playerDAO;
        private IPlayerAttributeDAO playerAttributeDAO;
        private IProgramSendDAO programSendDAO;
        private IPlayerUpdateTaskDAO playerUpdateTaskDAO;
        private IGroupDAO groupDAO;
        /// <summary>
        /// Snapshot of every player from the previous GetPlayersOnline call; it stays null until
        /// the first call, and that first call only records the snapshot without comparing or
        /// mailing.
        /// </summary>
        List<PlayerModel> _ListPlayers;
        /// <summary>
        /// Resolves all five DAOs up front; the instance holds no connection, so it can be reused
        /// across calls as long as the DAO objects themselves allow it.
        /// </summary>
        public PlayerService()
        {
            playerDAO = (IPlayerDAO)GetDAO("PlayerDAO");
            playerAttributeDAO = (IPlayerAttributeDAO)GetDAO("PlayerAttributeDAO");
            programSendDAO = (IProgramSendDAO)GetDAO("ProgramSendDAO");
            playerUpdateTaskDAO = (IPlayerUpdateTaskDAO)GetDAO("PlayerUpdateTaskDAO");
            groupDAO = (IGroupDAO)GetDAO("GroupDAO");
        }

        /// <summary>
        /// Loads the group's players, then issues one FindListByPlayerId per player on the same
        /// open connection, so a group of N players costs N+1 queries.
        /// </summary>
        public List<PlayerModel> GetPlayerListByGroupId(string groupId)
        {
            using (DbConnection connection = GetConnection())
            {
                // GetConnection may hand back an already open connection, so Open is only called
                // when needed; calling Open on an open DbConnection throws
                // InvalidOperationException.
                if (connection.State != ConnectionState.Open)
                    connection.Open();

                List<PlayerModel> playerList = playerDAO.GetPlayerListByGroupId(groupId, connection);
                foreach (PlayerModel player in playerList)
                {
                    player.Attributes = this.playerAttributeDAO.FindListByPlayerId(player.Id, connection);
                }
                return playerList;
            }
        }

        /// <summary>
        /// 根据终端ID,获取终端属性列表
        /// </summary>
        /// <param name="playerId">终端ID</param>
        /// <returns>终端属性列表</returns>
        public List<PlayerAttributeModel> GetPlayerAttribute(string playerId)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                return playerAttributeDAO.FindListByPlayerId(playerId, connection);
            }
        }

        /// <summary>
        /// Updates the player row and then upserts player.Attributes by name in one RepeatableRead
        /// transaction; returns false and rolls back if the row update or any attribute insert
        /// fails. player.Attributes must be non-null because it is enumerated unconditionally once
        /// the row update succeeds.
        /// </summary>
        public bool Modify(PlayerModel player)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();

                // The transaction is committed or rolled back explicitly below; if a DAO call
                // throws first, disposing it in the using block leaves the work uncommitted.
                using (DbTransaction trans = connection.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // Attributes are only touched when the player row update reports success, so a
                    // failed row update leaves both the row and its attributes unchanged.
                    bool result = playerDAO.Modify(player, connection);
                    if (result)
                    {
                        var attributes = this.playerAttributeDAO.FindListByPlayerId(player.Id, connection);
                        foreach (var attr in player.Attributes)
                        {
                            // FindLast means that when the stored list holds several attributes
                            // with the same name, the one appearing last is the one compared and
                            // updated.
                            PlayerAttributeModel attrModel = attributes.FindLast(ite => attr.Name == ite.Name);
                            if (attrModel == null)
                            {
                                attr.PlayerId = player.Id;
                                // Add reports success by returning a non-empty id string; a null
                                // or empty id turns result false, and the break stops further
                                // attributes so the rollback below discards the earlier ones.
                                result = result && !string.IsNullOrEmpty(playerAttributeDAO.Add(attr, connection));
                                if (!result)
                                    break;
                            }
                            else if (attrModel.Value != attr.Value)
                            {
                                // Reusing the stored Id makes Modify overwrite the existing row
                                // instead of creating a second attribute with the same name; the
                                // value comparison above uses ordinal string inequality, so a
                                // change of letter case counts as a change.
                                attr.Id = attrModel.Id;
                                result = result && playerAttributeDAO.Modify(attr, connection);
                            }
                        }
                    }
                    // A single flag decides the outcome for the whole batch, so either the row and
                    // all attribute changes persist together or none do.
                    if (result)
                        trans.Commit();
                    else
                        trans.Rollback();
                    return result;
                }
            }
        }

        /// <summary>
        /// Plain lookup by code; unlike the list methods above, the returned players carry no
        /// attributes.
        /// </summary>
        public List<PlayerModel> FindByCode(string code)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                return playerDAO.FindByCode(code, connection);
            }
        }

        /// <summary>
        /// Passes the group id list straight to the DAO; attributes are not loaded.
        /// </summary>
        public List<PlayerModel> FindByGroup(List<string> groupIds)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                return playerDAO.FindByGroup(groupIds, connection);
            }
        }

        /// <summary>
        /// Paging and id filtering are done entirely by the DAO; start and limit are forwarded
        /// unchanged.
        /// </summary>
        public IList<PlayerModel> PageFindDetalMsg(int start, int limit, List<string> playerIds)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                return playerDAO.PageFindDetalMsg(start, limit, playerIds, connection);
            }
        }

        /// <summary>
        /// totalCount comes from Count over the whole player table, not from the page, so it is the
        /// figure a pager needs; the page parameter is not forwarded, only start and limit.
        /// </summary>
        public IList<PlayerModel> PageFind(int page, int start, int limit, string sort, string dir, out int totalCount)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();

                // Count runs before PageFind on the same connection, so rows written between the
                // two queries can make the count and the page disagree slightly.
                totalCount = playerDAO.Count(connection);
                IList<PlayerModel> playerInfos = playerDAO.PageFind(start, limit, sort, dir, connection);
                foreach (var player in playerInfos)
                {
                    player.Attributes = this.playerAttributeDAO.FindListByPlayerId(player.Id, connection);
                }

                return playerInfos;
            }
        }

        /// <summary>
        /// Returns unregistered players with their attributes, one attribute query per player.
        /// </summary>
        public List<PlayerModel> FinAllUnregistered()
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                List<PlayerModel> playerInfos = playerDAO.FindAllUnregistered(connection);
                foreach (var player in playerInfos)
                {
                    player.Attributes = this.playerAttributeDAO.FindListByPlayerId(player.Id, connection);
                }
                return playerInfos;
            }
        }

        /// <summary>
        /// Besides attributes, fills bk1 with a current-program name: first from a "currentProgram"
        /// attribute, otherwise from programSendDAO for the device.
        /// </summary>
        public List<PlayerModel> FindByIDSet(List<string> idSet)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                List<PlayerModel> playerInfos = playerDAO.FindByIDSet(idSet, connection);
                foreach (var player in playerInfos)
                {
                    player.Attributes = this.playerAttributeDAO.FindListByPlayerId(player.Id, connection);
                    // The ?? "" guarantees bk1 is non-null even when no "currentProgram" attribute
                    // exists, so the whitespace check below always has a string to test.
                    player.bk1 = player.Attributes.Where(x => x.Name == "currentProgram").Select(x => x.Value).FirstOrDefault() ?? "";
                    if (string.IsNullOrWhiteSpace(player.bk1))
                    {
                        // Only consulted when the attribute gave a blank name, which costs one
                        // more query per such player; bk1 stays empty when neither source has a
                        // name.
                        var programSend = programSendDAO.GetCurrentProgram(connection, player.DeviceId);
                        if (programSend != null)
                        {
                            player.bk1 = programSend.Name;
                        }
                    }
                }
                return playerInfos;
            }
        }

        /// <summary>
        /// Same id lookup as FindByIDSet without the per-player attribute and program queries, for
        /// callers that only need the player rows.
        /// </summary>
        public List<PlayerModel> FindByIDSetNoAttributes(List<string> idSet)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                List<PlayerModel> playerInfos = playerDAO.FindByIDSet(idSet, connection);
                return playerInfos;
            }
        }

        /// <summary>
        /// Returns true once the commit completes; a DAO exception propagates before Commit, and
        /// disposing the transaction then leaves the activation uncommitted.
        /// </summary>
        public bool ActivateByDeviceId(string deviceId, string key)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                using (DbTransaction trans = connection.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    playerDAO.ActivateByDeviceId(deviceId, key, connection);
                    trans.Commit();
                    return true;
                }
            }
        }

        /// <summary>
        /// Moves the player into the parent group inside a transaction; as with the other
        /// single-call writers, success is reported as true and failure surfaces as an exception.
        /// </summary>
        public bool AllocationGroup(string childId, string parentId)
        {
            using (DbConnection connection = GetConnection())
            {
                if (ConnectionState.Open != connection.State)
                    connection.Open();
                using (DbTransaction trans = connection.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    playerDAO.AllocationGroup(childId, parentId, connection);
                    trans.Commit();
                    return true;
                }
            }
        }

        /// <summary>
        /// Uses the provider's default isolation level, unlike most writers here, which ask for
        /// RepeatableRead.
        /// </summary>
        public bool DeleteByID(string id)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                using (DbTransaction trans = connection.BeginTransaction())
                {
                    // Attributes are removed before the player row so that no attribute row is
                    // left pointing at a deleted player.
                    playerAttributeDAO.DeleteByPlayerId(id, connection);
                    playerDAO.DeleteByID(id, connection);
                    trans.Commit();
                    return true;
                }
            }
        }

        /// <summary>
        /// Lists enabled players with attributes, one extra query per player.
        /// </summary>
        public List<PlayerModel> FindOnEnabled()
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                List<PlayerModel> playerInfos = playerDAO.FindAllOnEnabled(connection);
                foreach (var player in playerInfos)
                {
                    player.Attributes = this.playerAttributeDAO.FindListByPlayerId(player.Id, connection);
                }
                return playerInfos;
            }
        }

        /// <summary>
        /// Replaces all "switch" attributes of the device with one attribute per entry in times, so
        /// an empty times list simply clears them.
        /// </summary>
        public bool UpdateSwitchTime(string deviceId, List<string> times)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                using (DbTransaction trans = connection.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // The delete runs before the player lookup, so for an unknown device id the
                    // delete still executes and the transaction still commits with nothing added.
                    playerAttributeDAO.DeleteByDeviceIdAndName(deviceId, "switch", connection);
                    PlayerModel player = playerDAO.FindByDeviceId(deviceId, connection);
                    // When the device is unknown, no attributes are added but the method still
                    // returns true.
                    if (player != null)
                    {
                        foreach (var time in times)
                        {
                            PlayerAttributeModel attr = new PlayerAttributeModel();
                            attr.Name = "switch";
                            attr.Value = time;
                            attr.PlayerId = player.Id;
                            playerAttributeDAO.Add(attr, connection);
                        }
                    }
                    // Add results are not checked, so the commit happens even if an individual
                    // insert returned an empty id.
                    trans.Commit();
                    return true;
                }
            }
        }

        /// <summary>
        /// Same replace-all pattern as UpdateSwitchTime, applied to the "uptime" attribute name.
        /// </summary>
        public bool UpdateUpTime(string deviceId, List<string> times)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                using (DbTransaction trans = connection.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    playerAttributeDAO.DeleteByDeviceIdAndName(deviceId, "uptime", connection);
                    PlayerModel player = playerDAO.FindByDeviceId(deviceId, connection);
                    if (player != null)
                    {
                        foreach (var time in times)
                        {
                            PlayerAttributeModel attr = new PlayerAttributeModel();
                            attr.Name = "uptime";
                            attr.Value = time;
                            attr.PlayerId = player.Id;
                            playerAttributeDAO.Add(attr, connection);
                        }
                    }
                    trans.Commit();
                    return true;
                }
            }
        }

        /// <summary>
        /// Same replace-all pattern as UpdateSwitchTime, applied to the "reboot" attribute name.
        /// </summary>
        public bool UpdateRebootTime(string deviceId, List<string> times)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                using (DbTransaction trans = connection.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    playerAttributeDAO.DeleteByDeviceIdAndName(deviceId, "reboot", connection);
                    PlayerModel player = playerDAO.FindByDeviceId(deviceId, connection);
                    if (player != null)
                    {
                        foreach (var time in times)
                        {
                            PlayerAttributeModel attr = new PlayerAttributeModel();
                            attr.Name = "reboot";
                            attr.Value = time;
                            attr.PlayerId = player.Id;
                            playerAttributeDAO.Add(attr, connection);
                        }
                    }
                    trans.Commit();
                    return true;
                }
            }
        }

        /// <summary>
        /// Removes every "uptime" attribute of the device without a transaction and returns the
        /// DAO's own success flag.
        /// </summary>
        public bool ResetUpTime(string deviceId)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                bool result = playerAttributeDAO.DeleteByDeviceIdAndName(deviceId, "uptime", connection);
                return result;
            }
        }

        /// <summary>
        /// Removes every "reboot" attribute of the device without a transaction and returns the
        /// DAO's own success flag.
        /// </summary>
        public bool ResetRebootTime(string deviceId)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                bool result = playerAttributeDAO.DeleteByDeviceIdAndName(deviceId, "reboot", connection);
                return result;
            }
        }

        /// <summary>
        /// 更新终端属性
        /// </summary>
        /// <param name="deviceId">终端设备ID</param>
        /// <param name="model">终端属性</param>
        /// <returns>成功，失败</returns>
        public bool UpdatePlayerAttribute(string deviceId, PlayerAttributeModel model)
        {
            // A null model is rejected before any connection is opened.
            if (model == null)
            {
                return false;
            }
            // An empty or null Value is accepted only for the names "remark", "password" and
            // "weatherArea"; for example, Name "volume" with Value "" returns false, while Name
            // "remark" with Value "" goes on to be stored.
            if (model.Name != "remark" &&
                model.Name != "password" &&
                string.IsNullOrEmpty(model.Value) &&
                model.Name != "weatherArea")
            {
                return false;
            }
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                using (var trans = connection.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // An unknown device skips the upsert entirely but still commits and returns
                    // true.
                    PlayerModel player = this.playerDAO.FindByDeviceId(deviceId, connection);
                    if (player != null)
                    {
                        var attributes = this.playerAttributeDAO.FindListByPlayerId(player.Id, connection);
                        // When several stored attributes share the name, the last one in the list
                        // is the one compared and overwritten.
                        var attrModel = attributes.FindLast(ite => model.Name == ite.Name);
                        if (attrModel == null)
                        {
                            model.PlayerId = player.Id;
                            this.playerAttributeDAO.Add(model, connection);
                        }
                        else if (string.Compare(attrModel.Value, model.Value, false) != 0)
                        {
                            // string.Compare with ignoreCase false is case-sensitive, so "On" and
                            // "on" differ and trigger this Modify; an equal value leaves the row
                            // untouched.
                            model.Id = attrModel.Id;
                            this.playerAttributeDAO.Modify(model, connection);
                        }
                    }
                    // Add and Modify results are not checked here, so true means the transaction
                    // committed, not that a row changed.
                    trans.Commit();
                    return true;
                }
            }
        }

        /// <summary>
        /// Renames the device's player if needed, then rebuilds its "switch", "uptime" and "reboot"
        /// attributes from models and upserts every other named attribute, all in one
        /// RepeatableRead transaction. Returns false with rollback if the rename or an attribute
        /// Modify fails; an unknown device commits nothing and returns true.
        /// </summary>
        public bool UpdatePlayerNameAndAttributes(string deviceId, string name,
            List<PlayerAttributeModel> models)
        {
            bool result;
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                using (var trans = connection.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    PlayerModel player = this.playerDAO.FindByDeviceId(deviceId, connection);
                    if (player != null)
                    {
                        // Skipping Modify when the name is unchanged avoids a write whose return
                        // value could otherwise read as failure.
                        if (player.Name == name)
                        {
                            result = true;
                        }
                        else
                        {
                            player.Name = name;
                            result = this.playerDAO.Modify(player, connection);
                        }
                        // A failed rename rolls back before any attribute is touched, so the
                        // caller sees false and nothing changes.
                        if (!result)
                        {
                            trans.Rollback();
                            return false;
                        }

                        // These three names are cleared up front because models may carry several
                        // entries per name, for example one "switch" entry per time, and they are
                        // re-added below rather than upserted.
                        this.playerAttributeDAO.DeleteByDeviceIdAndName(deviceId, "switch", connection);
                        this.playerAttributeDAO.DeleteByDeviceIdAndName(deviceId, "uptime", connection);
                        this.playerAttributeDAO.DeleteByDeviceIdAndName(deviceId, "reboot", connection);

                        foreach (var model in models)
                        {
                            if (model != null)
                            {
                                // Same acceptance rule as UpdatePlayerAttribute: entries with an
                                // empty Value are skipped silently unless their name is "remark",
                                // "password" or "weatherArea".
                                if (!(model.Name != "remark" &&
                                    model.Name != "password" &&
                                    string.IsNullOrEmpty(model.Value) &&
                                    model.Name != "weatherArea"))
                                {
                                    // Because the three schedule names were just deleted, each
                                    // entry is added as a new row, so two "switch" entries produce
                                    // two rows.
                                    if (model.Name == "switch" || model.Name == "uptime" ||
                                        model.Name == "reboot")
                                    {
                                        model.PlayerId = player.Id;
                                        this.playerAttributeDAO.Add(model, connection);
                                    }
                                    else
                                    {
                                        // The attribute list is re-read for every model, so an
                                        // attribute added by an earlier model in this loop is
                                        // found and updated rather than added twice.
                                        var attributes = this.playerAttributeDAO.FindListByPlayerId(player.Id, connection);
                                        var attrModel = attributes.FindLast(ite => model.Name == ite.Name);
                                        if (attrModel == null)
                                        {
                                            model.PlayerId = player.Id;
                                            this.playerAttributeDAO.Add(model, connection);
                                        }
                                        else if (string.Compare(attrModel.Value, model.Value, false) != 0)
                                        {
                                            model.Id = attrModel.Id;
                                            if (!this.playerAttributeDAO.Modify(model, connection))
                                            {
                                                trans.Rollback();
                                                return false;
                                            }
                                        }
                                    }

                                }
                            }
                        }
                    }
                    // Reached both when all models were processed and when the device was not
                    // found; in both cases result is set to true.
                    trans.Commit();
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Writes a single "scheduling" attribute to every listed device, holding the earliest
        /// BeginTime and latest EndTime across contents plus the trimmed name; stops at and rolls
        /// back on the first failed delete or insert.
        /// </summary>
        public bool UpdateSchedulingName(List<string> deviceIds, string schedlingName, List<SchedulingContentModel> contents)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                using (var trans = connection.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    bool result = true;
                    // Starting min at DateTime.MaxValue and max at DateTime.MinValue lets the
                    // first content replace both; with an empty contents list they stay at those
                    // extremes and are formatted as such.
                    DateTime min = DateTime.MaxValue, max = DateTime.MinValue;
                    foreach (var content in contents)
                    {
                        if (content.BeginTime < min)
                        {
                            min = content.BeginTime;
                        }
                        if (content.EndTime > max)
                        {
                            max = content.EndTime;
                        }
                    }
                    // schedlingName must be non-null because Trim is called on it before any null
                    // check.
                    schedlingName = schedlingName.Trim();
                    // Produces begin, two tabs, end, two tabs, name; for example contents spanning
                    // 08:00:00 to 18:30:00 on one day and the name " Daily " give that day's
                    // "yyyy-MM-dd 08:00:00", two tabs, the same day's "yyyy-MM-dd 18:30:00", two
                    // tabs, then "Daily".
                    schedlingName = string.Format("{0}\t\t{1}\t\t{2}",
                        min.ToString("yyyy-MM-dd HH:mm:ss"),
                        max.ToString("yyyy-MM-dd HH:mm:ss"),
                        schedlingName);
                    // Once result turns false the remaining devices are skipped by the if below
                    // instead of leaving the loop, so the outcome is the same as stopping at the
                    // failure.
                    foreach (var deviceId in deviceIds)
                    {
                        if (result)
                        {
                            // Old scheduling values are deleted first so each device ends up with
                            // exactly the one new value written below.
                            result &= playerAttributeDAO.DeleteByDeviceIdAndName(deviceId, "scheduling", connection);
                            if (!result)
                                break;
                            var player = playerDAO.FindByDeviceId(deviceId, connection);
                            if (player != null)
                            {
                                PlayerAttributeModel pam = new PlayerAttributeModel();
                                pam.Name = "scheduling";
                                pam.Value = schedlingName;
                                pam.PlayerId = player.Id;
                                string id = playerAttributeDAO.Add(pam, connection);
                                // An unknown device id leaves result unchanged, so it neither
                                // fails the batch nor receives an attribute.
                                result = result && !string.IsNullOrEmpty(id);
                            }
                        }
                    }
                    // All devices succeed or none do: a single failure rolls back every delete and
                    // insert made for earlier devices.
                    if (result)
                        trans.Commit();
                    else
                        trans.Rollback();
                    return result;
                }
            }
        }

        /// <summary>
        /// Returns null for an unknown device; otherwise attributes are loaded through the
        /// FindListByPlayerId overload that takes the extra false argument.
        /// </summary>
        public PlayerModel FindByDeviceId(string deviceId)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                var player = playerDAO.FindByDeviceId(deviceId, connection);
                if (player != null)
                {
                    player.Attributes = playerAttributeDAO.FindListByPlayerId(player.Id, false, connection);
                }
                return player;
            }
        }

        /// <summary>
        /// 客户端终端向服务器端注册
        /// </summary>
        public bool Register(PlayerModel player)
        {
            // A player without a DeviceId cannot be registered because DeviceId is the key every
            // later lookup uses.
            if (player == null || string.IsNullOrEmpty(player.DeviceId))
            {
                return false;
            }
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                using (var trans = connection.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // Reads the client address from HttpContext.Current, so this must run inside
                    // an ASP.NET request; it is read before the existence check even though only
                    // the naming step needs it.
                    string ip = HttpContext.Current.Request.UserHostAddress;
                    PlayerModel player_t = playerDAO.FindByDeviceId(player.DeviceId, connection);
                    // An already known device returns true without writing; the transaction is
                    // disposed uncommitted, which is harmless since nothing was changed.
                    if (player_t != null)
                    {
                        return true;
                    }
                    // The default name is the client address, a space, then the device id.
                    if (string.IsNullOrEmpty(player.Name))
                        player.Name = string.Format("{0} {1}", ip, player.DeviceId);
                    // CreateTime uses local server time from DateTime.Now.
                    player.CreateTime = DateTime.Now;
                    playerDAO.Add(player, connection);

                    trans.Commit();
                    return true;
                }
            }
        }

        /// <summary>
        /// 更新名称
        /// </summary>
        /// <param name="deviceId">设备ID</param>
        /// <param name="name">名称</param>
        /// <returns>成功，失败</returns>
        public bool UpdateName(string deviceId, string name)
        {
            // Renames the device's player; an unknown device or an unchanged name both return
            // true, and the Modify result is not checked.
            DbTransaction trans = null;
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();

                using (trans = connection.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    PlayerModel player_t = playerDAO.FindByDeviceId(deviceId, connection);
                    if (player_t != null)
                    {
                        // Returning before Commit with an unchanged name leaves the transaction
                        // uncommitted, which discards nothing because no write happened.
                        if (player_t.Name == name)
                        {
                            return true;
                        }
                        player_t.Name = name;
                        playerDAO.Modify(player_t, connection);
                    }
                    trans.Commit();
                    return true;
                }
            }
        }

        /// <summary>
        /// 更新IP
        /// </summary>
        /// <param name="deviceId">设备ID</param>
        /// <returns>成功，失败</returns>
        public bool UpdateIp(string deviceId)
        {
            // Stores the requesting client's address as the device's "ip" attribute; returns false
            // only when the device is unknown.
            DbTransaction trans = null;
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();

                using (trans = connection.BeginTransaction())
                {
                    PlayerModel player_t = playerDAO.FindByDeviceId(deviceId, connection);
                    // The unknown-device check comes first so the request address is only read for
                    // registered players.
                    if (player_t == null)
                    {
                        return false;
                    }
                    // Requires HttpContext.Current, so this overload only works within an ASP.NET
                    // request.
                    string ip = HttpContext.Current.Request.UserHostAddress;
                    var ipAttr = playerAttributeDAO.FindByDeviceIdAndName(deviceId, "ip", connection);
                    // A missing "ip" attribute is created, a different one is overwritten, and an
                    // equal one causes no write.
                    if (ipAttr == null)
                    {
                        ipAttr = new PlayerAttributeModel();
                        ipAttr.PlayerId = player_t.Id;
                        ipAttr.Name = "ip";
                        ipAttr.Value = ip;
                        var id = playerAttributeDAO.Add(ipAttr, connection);
                    }
                    else if(ip != ipAttr.Value)
                    {
                        ipAttr.Value = ip;
                        playerAttributeDAO.Modify(ipAttr, connection); 
                    }
                    trans.Commit();
                    return true;
                }
            }
        }

        /// <summary>
        /// 更新IP
        /// </summary>
        /// <param name="deviceId">设备ID</param>
        /// <param name="ip">IP</param>
        /// <returns>成功，失败</returns>
        public bool UpdateIp(string deviceId, string ip)
        {
            DbTransaction trans = null;
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();

                using (trans = connection.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    PlayerModel player_t = playerDAO.FindByDeviceId(deviceId, connection);
                    if (player_t == null)
                    {
                        return false;
                    }
                    // A null or empty ip falls back to the request's address, which again needs
                    // HttpContext.Current; a supplied ip avoids that dependency.
                    string ipTemp = ip;
                    if (string.IsNullOrEmpty(ipTemp))
                    {
                        ipTemp = HttpContext.Current.Request.UserHostAddress;
                    }
                    var ipAttr = playerAttributeDAO.FindByDeviceIdAndName(deviceId, "ip", connection);
                    if (ipAttr == null)
                    {
                        ipAttr = new PlayerAttributeModel();
                        ipAttr.PlayerId = player_t.Id;
                        ipAttr.Name = "ip";
                        ipAttr.Value = ipTemp;
                        var id = playerAttributeDAO.Add(ipAttr, connection);
                    }
                    else if (ipTemp != ipAttr.Value)
                    {
                        ipAttr.Value = ipTemp;
                        playerAttributeDAO.Modify(ipAttr, connection);
                    }
                    trans.Commit();
                    return true;
                }
            }
        }

        /// <summary>
        /// Upserts a batch of attributes by name for one device, then forwards any
        /// "PlayerDownloadInfo" value to programSendDAO; returns false only for an unknown device.
        /// </summary>
        public bool UpdateAttribute(string deviceId, List<PlayerAttributeModel> attrs)
        {
            DbTransaction trans = null;
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                // The player is looked up before the transaction begins, so an unknown device
                // returns false without starting one.
                PlayerModel player_t = playerDAO.FindByDeviceId(deviceId, connection);
                if (player_t == null)
                {
                    return false;
                }

                using (trans = connection.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // The stored list is read once before the loop, so two new entries with the
                    // same name in attrs are both added, because neither sees the other.
                    var attributes = playerAttributeDAO.FindListByPlayerId(player_t.Id, false, connection);
                    foreach (var attrTemp in attrs)
                    {
                        // Id and PlayerId are set on the Clone() result, not on the object the
                        // caller passed in.
                        var attr = attrTemp.Clone();
                        var attrModel = attributes.FindLast(ite => attr.Name == ite.Name);

                        // A new attribute is added even when its Value is null.
                        if (attrModel == null)
                        {
                            attr.PlayerId = player_t.Id;
                            playerAttributeDAO.Add(attr, connection);
                        }
                        else if (attr.Value != null && string.Compare(attrModel.Value, attr.Value) != 0)
                        {
                            // For existing attributes a null Value is treated as no change, so
                            // callers can send a name without a value to leave it as stored.
                            attr.Id = attrModel.Id;
                            attr.PlayerId = player_t.Id;
                            playerAttributeDAO.Modify(attr, connection);
                        }
                    }

                    // Find returns the first matching entry, so only the first
                    // "PlayerDownloadInfo" in attrs is forwarded; it is forwarded whether or not
                    // its attribute value changed.
                    PlayerAttributeModel playerDownloadInfoAttr =
                        attrs.Find(o => o.Name == "PlayerDownloadInfo");
                    if (playerDownloadInfoAttr != null)
                    {
                        programSendDAO.UpdateDownLoadStatus(connection, player_t.DeviceId,
                            playerDownloadInfoAttr.Value);
                    }
                    trans.Commit();
                    return true;
                }
            }
        }

        /// <summary>
        /// Replaces every stored attribute named like attrs[0] with the entries in attrs; all
        /// entries are expected to share that name, because only the first one's name is deleted
        /// before the inserts.
        /// </summary>
        public bool UpdateAttributeGroup(string deviceId, List<PlayerAttributeModel> attrs)
        {
            // A null or empty list is a no-op that reports success, which also protects the
            // attrs[0] access below.
            if (attrs == null || attrs.Count == 0)
                return true;
            DbTransaction trans = null;
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                PlayerModel player_t = playerDAO.FindByDeviceId(deviceId, connection);
                if (player_t == null)
                {
                    return false;
                }

                using (trans = connection.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // For example, three entries named "timer" delete all stored "timer"
                    // attributes and then insert the three anew; an entry with a different name
                    // would be added next to its existing rows.
                    string attrName = attrs[0].Name;
                    //删除同名的属性
                    this.playerAttributeDAO.DeleteByDeviceIdAndName(deviceId, attrName, connection);

                    foreach (var attr in attrs)
                    {
                        // PlayerId is written onto the caller's objects directly, since no Clone
                        // is taken here.
                        attr.PlayerId = player_t.Id;
                        playerAttributeDAO.Add(attr, connection);
                    }

                    trans.Commit();
                    return true;
                }
            }
        }

        /// <summary>
        /// Deletes every attribute with the given name for the device; no player lookup is made, so
        /// an unknown device still returns true.
        /// </summary>
        public bool RemoveAttributeGroup(string deviceId, string attrName)
        {
            DbTransaction trans = null;
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();

                using (trans = connection.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    //删除同名的属性
                    this.playerAttributeDAO.DeleteByDeviceIdAndName(deviceId, attrName, connection);
                    trans.Commit();
                    return true;
                }
            }
        }

        /// <summary>
        /// Records a "lastonlinetime" attribute for each device in the dictionary inside one
        /// transaction; unknown devices are skipped.
        /// </summary>
        public bool UpdateLastOnlineTime(Dictionary<string, DateTime> lastOnlineTime)
        {
            DbTransaction trans = null;
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();

                using (trans = connection.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    foreach (var item in lastOnlineTime)
                    {
                        var deviceId = item.Key;
                        var dt = item.Value;
                        // The parts are not zero-padded, so 09:05:02 is stored as "9:5:2" and a
                        // single-digit month or day likewise has no leading zero; the change check
                        // below compares these unpadded strings.
                        var lastTime = string.Format("{0}-{1}-{2} {3}:{4}:{5}", dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second);
                        PlayerModel player_t = playerDAO.FindByDeviceId(deviceId, connection);
                        if (player_t != null)
                        {
                            var timeAttr = playerAttributeDAO.FindByDeviceIdAndName(deviceId, "lastonlinetime", connection);
                            if (timeAttr == null)
                            {
                                timeAttr = new PlayerAttributeModel();
                                timeAttr.PlayerId = player_t.Id;
                                timeAttr.Name = "lastonlinetime";
                                timeAttr.Value = lastTime;
                                playerAttributeDAO.Add(timeAttr, connection);
                            }
                            else if (lastTime != timeAttr.Value)
                            {
                                // Only a differing string triggers Modify, so a repeated report of
                                // the same second causes no write.
                                timeAttr.Value = lastTime;
                                playerAttributeDAO.Modify(timeAttr, connection);
                            }
                        }
                    }
                    trans.Commit();
                    return true;
                }
            }
        }

        /// <summary>
        /// Returns device ids only; no attributes are loaded.
        /// </summary>
        public List<string> FindAllDeviceIds()
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                return playerDAO.FindAllDeviceIds(connection);
            }
        }

        /// <summary>
        /// Returns the DAO's strings as they are; the contents are defined by FindAllDidNames.
        /// </summary>
        public List<string> FindAllDidNames()
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                return playerDAO.FindAllDidNames(connection);
            }
        }

        /// <summary>
        /// Returns whatever player fields FindAllDidNamesByIds fills; attributes are not loaded.
        /// </summary>
        public List<PlayerModel> FindAllDidNamesByIds(List<string> ids)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                return playerDAO.FindAllDidNamesByIds(ids, connection);
            }
        }

        /// <summary>
        /// Overwrites the player row found by DeviceId and replaces all of its attributes with
        /// player.Attributes; player.Attributes must be non-null because it is enumerated
        /// unconditionally.
        /// </summary>
        public bool UpdateInfo(PlayerModel player)
        {
            if (player == null || string.IsNullOrEmpty(player.DeviceId))
            {
                return false;
            }
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                using (DbTransaction trans = connection.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    var oldPlayer = playerDAO.FindByDeviceId(player.DeviceId, connection);
                    // The stored Id is copied onto the incoming model so Modify targets the
                    // existing row; when no row matches, nothing is added and player.Id keeps
                    // whatever the caller set.
                    if (oldPlayer != null)
                    {
                        player.Id = oldPlayer.Id;
                        playerDAO.Modify(player, connection);
                    }
                    // Delete-then-add replaces the whole attribute set, so attributes missing from
                    // player.Attributes are removed, not kept.
                    playerAttributeDAO.DeleteByPlayerId(player.Id, connection);
                    foreach (var attr in player.Attributes)
                    {
                        attr.PlayerId = player.Id;
                        playerAttributeDAO.Add(attr, connection);
                    }
                    trans.Commit();
                    return true;
                }
            }
        }

        /// <summary>
        /// 获取全部终端列表
        /// </summary>
        /// <returns>终端列表</returns>
        public List<PlayerModel> GetAllPlayers()
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();

                // Every player is returned with its attributes, one extra query per player.
                List<PlayerModel> playerList = playerDAO.GetAllPlayerList(connection);
                foreach (PlayerModel player in playerList)
                {
                    player.Attributes = this.playerAttributeDAO.FindListByPlayerId(player.Id, connection);
                }
                return playerList;
            }
        }

        /// <summary>
        /// 更新终端属性
        /// </summary>
        /// <param name="deviceId">终端ID</param>
        /// <param name="keys">属性名称列表</param>
        /// <param name="values">属性值列表</param>
        /// <returns>成功，失败</returns>
        public bool UpdateAttributes(string deviceId, string[] keys, string[] values)
        {
            // keys and values are parallel arrays that must be non-empty and of equal length; for
            // example keys {"a","b"} with values {"1"} returns false before any connection is
            // opened.
            if (string.IsNullOrEmpty(deviceId) || keys.Length != values.Length || keys.Length == 0)
                return false;
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                using (var trans = connection.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    try
                    {
                        for (int i = 0; i < keys.Length; i++)
                        {
                            // The player is looked up again for every key; an unknown device makes
                            // each iteration a no-op and still commits and returns true.
                            var player = playerDAO.FindByDeviceId(deviceId, connection);

                            if (player != null)
                            {
                                // Unlike the other upserts, this one overwrites unconditionally,
                                // so an equal value still causes a Modify.
                                var oldAttr = playerAttributeDAO.FindByPlayerIdAndName(player.Id, keys[i], connection);
                                if (oldAttr == null)
                                {
                                    oldAttr = new PlayerAttributeModel();
                                    oldAttr.PlayerId = player.Id;
                                    oldAttr.Name = keys[i];
                                    oldAttr.Value = values[i];
                                    this.playerAttributeDAO.Add(oldAttr, connection);
                                }
                                else
                                {
                                    oldAttr.Value = values[i];
                                    this.playerAttributeDAO.Modify(oldAttr, connection);
                                }
                            }

                        }
                        trans.Commit();
                        return true;
                    }
                    catch
                    {
                        // Any exception from the loop or Commit rolls back all keys written so far
                        // and is reported as false instead of propagating.
                        trans.Rollback();
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Writes the state for one device through the DAO; success is true after Commit, and
        /// failures surface as exceptions.
        /// </summary>
        public bool SetState(string deviceId, uint state)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                using (var trans = connection.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    playerDAO.SetState(deviceId, state, connection);
                    trans.Commit();
                    return true;
                }
            }
        }

        /// <summary>
        /// Applies one variation value to every listed device in a single transaction.
        /// </summary>
        public bool SetVariation(List<string> deviceIds, int variation)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                using (var trans = connection.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    playerDAO.SetVariation(deviceIds, variation, connection);
                    trans.Commit();
                    return true;
                }
            }
        }

        /// <summary>
        /// Batch form: each tuple is handed to the DAO as one record, and all are committed
        /// together.
        /// </summary>
        public bool SetState(List<Tuple<string, uint, sbyte, DateTime>> data)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                using (var trans = connection.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    playerDAO.SetState(data, connection);
                    trans.Commit();
                    return true;
                }
            }
        }

        /// <summary>
        /// No transaction is opened here; the DAO's own return value is passed back.
        /// </summary>
        public bool SetState(string values)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                return playerDAO.SetState(values, connection);
            }
        }

        /// <summary>
        /// The StringBuilder is produced by the DAO while the connection is open and returned after
        /// it is disposed, so it must not depend on the connection afterwards.
        /// </summary>
        public StringBuilder ExportState()
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                return playerDAO.ExportPlayerState(connection);
            }
        }

        /// <summary>
        /// Players in the given state, each with its attributes.
        /// </summary>
        public List<PlayerModel> GetPlayersByState(uint state)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();

                List<PlayerModel> playerList = playerDAO.GetPlayersByState(state, connection);
                foreach (PlayerModel player in playerList)
                {
                    player.Attributes = this.playerAttributeDAO.FindListByPlayerId(player.Id, connection);
                }
                return playerList;
            }
        }

        /// <summary>
        /// Same as the overload above, restricted to the listed devices.
        /// </summary>
        public List<PlayerModel> GetPlayersByState(uint state, List<string> deviceIds)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();

                List<PlayerModel> playerList = playerDAO.GetPlayersByState(state, deviceIds, connection);
                foreach (PlayerModel player in playerList)
                {
                    player.Attributes = this.playerAttributeDAO.FindListByPlayerId(player.Id, connection);
                }
                return playerList;
            }
        }

        /// <summary>
        /// Returns only the ids the DAO reports, with no attribute queries.
        /// </summary>
        public List<string> GetPlayerIdsByState(uint state, List<string> deviceIds)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();

                return playerDAO.GetPlayerIdsByState(state, deviceIds, connection);
            }
        }

        /// <summary>
        /// Maps each id from GetPlayerIdsByState to its "lastonlinetime" attribute value, using an
        /// empty string when that attribute is missing.
        /// </summary>
        public Dictionary<string, string> GetPlayerIdLastOLTByState(uint state, List<string> deviceIds)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                List<string> playerList = playerDAO.GetPlayerIdsByState(state, deviceIds, connection);
                var result = new Dictionary<string, string>();
                foreach (string player in playerList)
                {
                    // The ContainsKey guard makes a repeated id in the DAO result harmless;
                    // without it Dictionary.Add would throw ArgumentException.
                    if (!result.ContainsKey(player))
                    {
                        var attribute = playerAttributeDAO.FindByDeviceIdAndName(player, "lastonlinetime", connection);
                        // Each id is passed to FindByDeviceIdAndName as the device id.
                        result.Add(player, attribute == null ? string.Empty : attribute.Value);
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Players matching the given variation, each with attributes.
        /// </summary>
        public List<PlayerModel> FindVariation(int variation)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                var list = playerDAO.FindVariation(variation, connection);
                foreach (var player in list)
                {
                    player.Attributes = this.playerAttributeDAO.FindListByPlayerId(player.Id, connection);
                }
                return list;
            }
        }

        /// <summary>
        /// Uses the DAO's parameterless FindVariation and then loads attributes per player.
        /// </summary>
        public List<PlayerModel> FindVariation()
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                var list = playerDAO.FindVariation(connection);
                foreach (var player in list)
                {
                    player.Attributes = this.playerAttributeDAO.FindListByPlayerId(player.Id, connection);
                }
                return list;
            }
        }

        /// <summary>
        /// Same DAO query as FindVariation() without the per-player attribute queries.
        /// </summary>
        public List<PlayerModel> FindVariationSimple()
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                return playerDAO.FindVariation(connection);
            }
        }

        /// <summary>
        /// Runs the DAO's repair in a transaction; the method returns nothing and DAO exceptions
        /// propagate.
        /// </summary>
        public void RepairAbnormalAttributes()
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                using (var trans = connection.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    playerDAO.RepairAbnormalPalyers(connection);
                    trans.Commit();
                }
            }
        }

        /// <summary>
        /// Runs the DAO's status reset in a transaction; the method returns nothing and DAO
        /// exceptions propagate.
        /// </summary>
        public void ResetPlayerStatus()
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                using (var trans = connection.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    playerDAO.ResetPlayerStatus(connection);
                    trans.Commit();
                }
            }
        }

        /// <summary>
        /// Compares the current player list with the snapshot from the previous call and mails the
        /// players whose State changed; the snapshot lives in _ListPlayers, so the same instance
        /// must be called repeatedly for any comparison to happen.
        /// </summary>
        public void GetPlayersOnline(string emailServerHost, int emailServerPort,
            string mailFrom, string mailFromPassword, string[] toEmails)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                var playerList = playerDAO.GetAllPlayerList(connection);
                // On the very first call the snapshot is null, so no mail is sent and the current
                // list only becomes the baseline.
                if (_ListPlayers != null)
                {
                    // A player matches when a snapshot entry has the same DeviceId and a different
                    // State; for example, state 1 last time and 0 now is reported, while a device
                    // added since the last call has no snapshot entry and is not reported.
                    var noMatchList = playerList.Where(p => _ListPlayers.Any(c => c.DeviceId == p.DeviceId && c.State != p.State));
                    if (noMatchList.Count() > 0)
                    {
                        string content = GetEmailContent(noMatchList.ToList());
                        EmailUtility.SendMail(content, mailFrom, mailFromPassword, emailServerHost, emailServerPort, toEmails);
                    }
                }
                // The snapshot is replaced after each call, so every change is reported once and,
                // if the mail succeeds, not again on the next call.
                _ListPlayers = playerList;
            }
        }

        /// <summary>
        /// Builds the mail body: a greeting line, then a block for State 0 players and a block for
        /// State 1 players; players with any other State are left out, and headings come from tr.
        /// </summary>
        private string GetEmailContent(List<PlayerModel> items)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("{0}：{1}",tr("hellocustomer"), Environment.NewLine);
            // Each entry is "Name:DeviceId"; entries are joined by ";" plus a newline, so the last
            // one has no trailing semicolon.
            var offLineList = items.Where(p => p.State == 0).Select(p => string.Format("{0}:{1}", p.Name, p.DeviceId)).ToList();
            if (offLineList.Count > 0)
            {
                string offLineContent = string.Join(";" + Environment.NewLine, offLineList);
                sb.AppendFormat("{0}：{1}",tr("terminal"), Environment.NewLine);
                sb.AppendLine(offLineContent);
                sb.AppendFormat("{0}{1}",tr("offline"), Environment.NewLine);
            }

            // The online block has no closing line, unlike the offline block above it.
            var onLineList = items.Where(p => p.State == 1).Select(p => string.Format("{0}:{1}", p.Name, p.DeviceId)).ToList();
            if (onLineList.Count > 0)
            {
                string onLineContent = string.Join(";" + Environment.NewLine, onLineList);
                sb.AppendFormat("{0}：{1}",tr("Terminal online"), Environment.NewLine);
                sb.AppendLine(onLineContent);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Single attribute lookup by device id and name; no transaction.
        /// </summary>
        public PlayerAttributeModel FindAttributeByDidAndName(string deviceId,string attrName)
        {
            using(DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                return playerAttributeDAO.FindByDeviceIdAndName(deviceId, attrName, connection);
            }
        }

        public void UploadSDInfo(string deviceId, string json)
        {
            SDInfoModel sdInfo = JsonHelper.DeserializeObject<SDInfoModel>(json);
        }

        /// <summary>
        /// Passes the model straight to the DAO inside a transaction; true means Commit was
        /// reached.
        /// </summary>
        public bool SetScreenState(PlayerModel model)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                using (var trans = connection.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    playerDAO.SetScreenState(model, connection);
                    trans.Commit();
                    return true;
                }
            }
        }

        /// <summary>
        /// Passes the model straight to the DAO inside a transaction; true means Commit was
        /// reached.
        /// </summary>
        public bool UpdatePlayerUInfo(PlayerModel model)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                using (var trans = connection.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    playerDAO.UpdatePlayerUInfo(model, connection);
                    trans.Commit();
                    return true;
                }
            }
        }

        /// <summary>
        /// Hands device id, time and value to the DAO in one transaction; true means Commit was
        /// reached.
        /// </summary>
        public bool SetSDInfo(string deviceId, DateTime dt, string value)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                using (var trans = connection.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    playerDAO.SetSDInfo(deviceId, dt, value, connection);
                    trans.Commit();
                    return true;
                }
            }
        }

        #region 之前写的

        /// <summary>
        /// 分页查询
        /// </summary>
        /// <param name="userId">登录用户ID</param>
        /// <param name="isAdmin">是否是管理员</param>
        /// <param name="groupId">组ID</param>
        /// <param name="filterString">过滤条件</param>
        /// <param name="start">开始记录</param>
        /// <param name="limit">每页的记录数</param>
        /// <param name="parameters">参数</param>
        /// <param name="totalCount">总记录数</param>
        /// <returns>终端列表</returns>
        public List<PlayerModel> FindPage(string userId, bool isAdmin, string groupId, string filterString, int start,
            int limit, DbParameter[] parameters, out int totalCount)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();

                List<PlayerModel> list = new List<PlayerModel>();
                // "root" and "defaultGroup" are fixed group ids handled specially; any other value
                // is treated as a real group whose descendants are included.
                if (groupId == "root")
                {
                    // Administrators see every player under root.
                    if (isAdmin)
                    {
                        totalCount = playerDAO.GetCountByRoot(filterString, parameters, connection);
                        list = playerDAO.FindPageByRoot(filterString, start, limit, parameters, connection);
                    }
                    else
                    {
                        ////获取所有终端管理员列表
                        var admins = new List<GroupModel>();
                        var roles = new List<string>();
                        roles.Add(userId);
                        // Returns the groups tied to this user id; these are the only groups a
                        // non-admin may see under root.
                        var mgrList = groupDAO.FindAllGroupByUserIds(admins, roles, connection);
                        var ids = new List<string>();
                        // A null or empty group list gives an empty page with totalCount 0.
                        if (mgrList != null && mgrList.Count > 0)
                        {
                            foreach (var model in mgrList)
                            {
                                ids.Add(model.Id);
                            }
                            totalCount = playerDAO.GetCountByGroupIds(ids, filterString, parameters, connection);
                            list = playerDAO.FindPageByGroupIds(ids, filterString, start, limit, parameters, connection);
                        }
                        else
                        {
                            totalCount = 0;
                            list = new List<PlayerModel>();
                        }
                    }

                }
                else if (groupId == "defaultGroup")
                {
                    // The default group is queried the same way for admins and non-admins.
                    totalCount = playerDAO.GetCountByDefaultGroup(filterString, parameters, connection);
                    list = playerDAO.FindPageByDefaultGroup(filterString, start, limit, parameters, connection);
                }
                else
                {
                    // Admins see the whole subtree: the selected group and all its descendants.
                    if (isAdmin)
                    {
                        List<string> groupIds = new List<string>();
                        // groupIds receives the descendants first and groupId itself last.
                        GetAllChildGroup(groupId, ref groupIds, connection);
                        totalCount = playerDAO.GetCountByGroupIds(groupIds, filterString, parameters, connection);
                        list = playerDAO.FindPageByGroupIds(groupIds, filterString, start, limit, parameters, connection);
                    }
                    else
                    {
                        // Non-admins see the selected group plus only those of its descendants
                        // that also appear in their own group list.
                        List<string> groupIds = new List<string>();
                        GetAllChildGroup(groupId, ref groupIds, connection);
                        //获取所有终端管理员列表
                        var admins = new List<GroupModel>();
                        var roles = new List<string>();
                        roles.Add(userId);
                        var mgrList = groupDAO.FindAllGroupByUserIds(admins, roles, connection);
                        // Only a null group list yields an empty page; an empty list still queries
                        // the selected group alone.
                        if (mgrList != null)
                        {
                            var newGroupIds = new List<string>();
                            // The selected group is always included for non-admins, whether or not
                            // it is in the user's own group list.
                            newGroupIds.Add(groupId);//加本身的分组Id
                            foreach (var groupTemp in groupIds)
                            {
                                var temp = mgrList.Where(o => o.Id == groupTemp).FirstOrDefault();
                                if (temp != null)
                                {
                                    newGroupIds.Add(groupTemp);
                                }
                            }
                            totalCount = playerDAO.GetCountByGroupIds(newGroupIds, filterString, parameters, connection);
                            list = playerDAO.FindPageByGroupIds(newGroupIds, filterString, start, limit, parameters, connection);
                        }
                        else
                        {
                            totalCount = 0;
                            list = new List<PlayerModel>();
                        }
                    }
                }
                // Attributes for the whole page are fetched in one query and split per player
                // below, instead of one query per player.
                var playerId = list.Select(t => t.Id).ToList();
                // The batch query takes the page's player ids, so an empty page sends an empty id
                // list.
                var attrTemp = playerAttributeDAO.FindListByPlayerIds(playerId, connection);
                foreach (var player in list)
                {
                    // FindAll keeps each player's attributes in the order the batch query returned
                    // them.
                    player.Attributes = attrTemp.FindAll(t => t.PlayerId == player.Id);
                    // Called after Attributes is attached, so it sees the attribute list loaded
                    // above.
                    player.ListToEntity();
                    // UpdateState stays at its default when the device has no update task;
                    // otherwise it is the last task's State as text.
                    var updateTask = playerUpdateTaskDAO.FindLastUpdateTaskByDeviceId(player.DeviceId, connection);
                    if (updateTask != null)
                    {
                        player.UpdateState = updateTask.State.ToString();
                    }
                    // bk1 is only filled from the current program when it is still blank at this
                    // point, costing one more query per such player.
                    if (string.IsNullOrWhiteSpace(player.bk1))
                    {
                        var programSend = programSendDAO.GetCurrentProgram(connection, player.DeviceId);
                        if (programSend != null)
                        {
                            player.bk1 = programSend.Name;
                        }
                    }
                }

                return list;
            }
        }

        /// <summary>
        /// 获取组管理的总终端数和在线终端数
        /// </summary>
        /// <param name="groupId"> 组ID</param>
        /// <param name="parameters">参数</param>
        /// <param name="total">总数</param>
        /// <param name="online">在线数</param>
        public void GetTotalCountAndOnlineCountByGroupId(bool isAdmin, string userId, string groupId,
            DbParameter[] parameters, out int total, out int online)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();

                // Follows the same visibility rules as FindPage, but counts every player (with an
                // empty filter) and online players instead of returning a page.
                if (groupId == "root")
                {
                    if (isAdmin)
                    {
                        total = playerDAO.GetCountByRoot("", parameters, connection);
                        // Online count uses state 1, passing the group id with a null id list.
                        online = playerDAO.GetPlayerCountByGroupIdAndState(groupId, null, 1, connection);
                    }
                    else
                    {
                        ////获取所有终端管理员列表
                        var admins = new List<GroupModel>();
                        var roles = new List<string>();
                        roles.Add(userId);
                        var mgrList = groupDAO.FindAllGroupByUserIds(admins, roles, connection);
                        var ids = new List<string>();
                        if (mgrList != null)
                        {
                            foreach (var model in mgrList)
                            {
                                ids.Add(model.Id);
                            }
                            total = playerDAO.GetCountByGroupIds(ids, "", parameters, connection);
                            // With a non-admin under root, the group id argument is empty and the
                            // user's group ids carry the restriction.
                            online = playerDAO.GetPlayerCountByGroupIdAndState("", ids, 1, connection);
                        }
                        else
                        {
                            total = 0;
                            online = 0;
                        }
                    }
                }
                else if (groupId == "defaultGroup")
                {
                    total = playerDAO.GetCountByDefaultGroup("", parameters, connection);
                    online = playerDAO.GetPlayerCountByGroupIdAndState(groupId, null, 1, connection);
                }
                else
                {
                    if (isAdmin)
                    {
                        List<string> groupIds = new List<string>();
                        // groupIds already ends with groupId after this call, and groupId is then
                        // appended once more.
                        GetAllChildGroup(groupId, ref groupIds, connection);
                        // The total and the online count for admins both take this combined list,
                        // and the online count also receives the selected group id.
                        groupIds.Add(groupId);
                        total = playerDAO.GetCountByGroupIds(groupIds, "", parameters, connection);
                        online = playerDAO.GetPlayerCountByGroupIdAndState(groupId, groupIds, 1, connection);
                    }
                    else
                    {
                        //获取所有终端管理员列表
                        List<string> groupIds = new List<string>();
                        GetAllChildGroup(groupId, ref groupIds, connection);
                        var admins = new List<GroupModel>();
                        var roles = new List<string>();
                        roles.Add(userId);
                        var mgrList = groupDAO.FindAllGroupByUserIds(admins, roles, connection);
                        // As in FindPage, a null group list gives zero counts, while an empty list
                        // counts only the selected group.
                        if (mgrList != null)
                        {
                            var newGroupIds = new List<string>();
                            newGroupIds.Add(groupId);//加本身的分组Id
                            foreach (var groupTemp in groupIds)
                            {
                                var temp = mgrList.Where(o => o.Id == groupTemp).FirstOrDefault();
                                if (temp != null)
                                {
                                    newGroupIds.Add(groupTemp);
                                }
                            }
                            total = playerDAO.GetCountByGroupIds(newGroupIds, "", parameters, connection);
                            online = playerDAO.GetPlayerCountByGroupIdAndState("", newGroupIds, 1, connection);
                        }
                        else
                        {
                            total = 0;
                            online = 0;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 获取指定状态终端数量
        /// </summary>
        /// <param name="state">终端状态</param>
        /// <returns>数量</returns>
        public int GetPlayerCountByState(int state, List<string> groupIds = null)
        {
            // A null groupIds is forwarded unchanged to the DAO.
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();

                return playerDAO.GetPlayerCountByState(state, groupIds, connection);
            }
        }

        /// <summary>
        /// 获取指定状态、平台的终端数量
        /// </summary>
        /// <param name="state">终端状态</param>
        /// <param name="platform">平台</param>
        /// <returns>数量</returns>
        public int GetPlayerCountByStateAndPlatform(int state, string platform, List<string> groupIds = null)
        {
            // State, platform and the optional group list are forwarded to the DAO; null groupIds
            // is passed as is.
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();

                return playerDAO.GetPlayerCountByStateAndPlatform(state, platform, groupIds, connection);
            }
        }

        /// <summary>
        /// 获取指定属性的终端数量
        /// </summary>
        /// <param name="name">属性名称</param>
        /// <param name="value">属性值</param>
        /// <returns>数量</returns>
        public int GetPlayerCountByAttribute(string name, string value, List<string> groupIds = null)
        {
            // Counts by one attribute name and value; null groupIds is forwarded as is.
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();

                return playerDAO.GetPlayerCountByAttribute(name, value, groupIds, connection);
            }
        }

        /// <summary>
        /// 获取终端数量
        /// </summary>
        /// <returns>数量</returns>
        public int GetCount()
        {
            // Total player count with no filtering.
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();

                return this.playerDAO.Count(connection);
            }
        }

        /// <summary>
        /// Forwards the group list, filter text and parameters unchanged; the parameters must match
        /// whatever filterString refers to.
        /// </summary>
        public int GetCountByGroupIds(List<string> groupIds, string filterString, DbParameter[] parameters)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();

                return playerDAO.GetCountByGroupIds(groupIds, filterString, parameters, connection);
            }
        }

        /// <summary>
        /// 获取当天未登入终端数量
        /// </summary>
        /// <returns>数量</returns>
        public int GetPlayerNotLoginToday(List<string> groupIds = null)
        {
            // The meaning of "today" is decided by the DAO; this method only forwards the group
            // filter.
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                return playerDAO.GetPlayerNotLoginToday(groupIds, connection);
            }
        }

        /// <summary>
        /// 获取多天未登入终端数量
        /// </summary>
        /// <returns>数量</returns>
        public int GetPlayerNotLoginManyDays(int days, List<string> groupIds = null)
        {
            // The day count is forwarded unchanged along with the optional group filter.
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                return playerDAO.GetPlayerNotLoginManyDays(days, groupIds, connection);
            }
        }

        /// <summary>
        /// 获取指定设备上正在播放的节目
        /// </summary>
        /// <param name="deviceId">设备ID</param>
        /// <returns>当前播放的节目</returns>
        public ProgramSendModel FindPlayingProgramByDeviceId(string deviceId)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();

                // Returns null when no program is recorded for the device; otherwise the record's
                // Name is replaced by a non-blank "currentProgram" attribute when one exists.
                var sendModelTemp = this.programSendDAO.GetCurrentProgram(connection, deviceId);

                if (sendModelTemp != null)
                {
                    var playerAttrModel = this.playerAttributeDAO.FindByDeviceIdAndName(deviceId, "currentProgram", connection);
                    if (playerAttrModel != null && !string.IsNullOrWhiteSpace(playerAttrModel.Value))
                    {
                        sendModelTemp.Name = playerAttrModel.Value;
                    }
                    return sendModelTemp;
                }
                return null;
            }
        }

        /// <summary>
        /// 获取终端状态
        /// </summary>
        /// <param name="terminalId">终端DeviceId</param>
        /// <returns>终端状态（close offline online）</returns>
        public string GetTerminalOnline(string terminalId)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                // The DAO's string is returned unchanged.
                return this.playerDAO.GetTerminalOnline(connection, terminalId);
            }
        }

        /// <summary>
        /// Returns the DAO's list of dictionaries unchanged.
        /// </summary>
        public List<Dictionary<string, string>> GetAllTerminalOnline()
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                return playerDAO.GetAllTerminalOnline(connection);
            }
        }

        /// <summary>
        /// Depth-first walk that appends each group after all of its descendants; for example A
        /// with children B and C, where B has child D, yields D, B, C, A. The group tree must not
        /// contain a cycle or the recursion never ends.
        /// </summary>
        private void GetAllChildGroup(string groupId, ref List<string> groupIds, DbConnection connection)
        {
            List<string> childGroupIds = new List<string>();
            childGroupIds = playerDAO.GetChildGroupsByGroupId(groupId, connection);
            foreach (string id in childGroupIds)
            {
                GetAllChildGroup(id, ref groupIds, connection);
            }
            // Appending after the recursion is what puts the starting group last in the list.
            groupIds.Add(groupId);
        }

        #region 查询终端数统计

        /// <summary>
        /// Forwards the online list to the DAO without a transaction.
        /// </summary>
        public void UpdateOnlinePlayersState(List<string> onlinePlayers)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                playerDAO.UpdateOnlinePlayersState(onlinePlayers, connection);
            }
        }

        /// <summary>
        /// Returns a player id and reports through isExist whether the named attribute already
        /// exists; the pair feeds SetTerminalAttribute.
        /// </summary>
        public string GetPlayerId(string terminalId, string attrName, out bool isExist)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                return this.playerAttributeDAO.GetPlayerId(connection, terminalId,attrName,out isExist);
            }
        }
        /// <summary>
        /// Uses isExist from GetPlayerId to choose between updating the stored attribute and
        /// inserting a new one; no transaction is opened.
        /// </summary>
        public bool SetTerminalAttribute(bool isExist,string playerId,string attrName,string attrValue)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                if(isExist)
                {
                    return this.playerAttributeDAO.SetTerminalAttribute(connection, playerId, attrName, attrValue);
                }
                else
                {
                    PlayerAttributeModel model = new PlayerAttributeModel();
                    // The new row gets its Id from NewID before Add, and success is judged by Add
                    // returning a non-blank id.
                    model.Id = NewID();
                    model.PlayerId = playerId;
                    model.Name = attrName;
                    model.Value = attrValue;

                    string result = this.playerAttributeDAO.Add(model, connection);
                    return !string.IsNullOrWhiteSpace(result);
                }
            }
        }

        #endregion


        /// <summary>
        /// Both bounds are forwarded unchanged; how the range is applied is up to the DAO.
        /// </summary>
        public List<string> FindRebootList(DateTime begin,DateTime end)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                return playerDAO.FindRebootList(connection, begin,end);
            }
        }
        #endregion

    }
}
