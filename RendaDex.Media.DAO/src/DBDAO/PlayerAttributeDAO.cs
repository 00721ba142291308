/*
 * Reads and writes the players' name/value attribute rows. A row is reached either by player id or
 * by a device id, which a subquery on the player table turns into player ids. ByDevice holds that
 * shared condition and binds @deviceId and @name, so every method that uses it must supply both
 * parameters. Deletes and updates report success from the affected row count.
 */
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.DBDAO
{
    /// <summary>
    /// Name/value rows of the players (table playerattribute, keyed by PlayerId and Name; a name
    /// may hold several rows). Lookups by device id go through the player's DeviceId.
    /// </summary>
    public class PlayerAttributeDAO : BaseDAO, IPlayerAttributeDAO
    {
        /// <summary>
        /// The subquery takes every player carrying the device id, so the condition covers all of
        /// their rows with that name.
        /// </summary>
        private const string ByDevice = "`PlayerId` in (select `Id` from `player` where `DeviceId` = @deviceId) and `Name` = @name";

        public string Add(PlayerAttributeModel attr, DbConnection connection)
        {
            // A null or empty Id is replaced by a fresh one before the insert, and that id is
            // returned.
            if (string.IsNullOrEmpty(attr.Id)) attr.Id = NewID();
            Insert(connection, "playerattribute", attr, "Id", "PlayerId", "Name", "Value", "Remark");
            return attr.Id;
        }

        public bool DeleteByDeviceIdAndName(string deviceId, string attrName, DbConnection connection)
        {
            return Execute(connection, "delete from `playerattribute` where " + ByDevice, P("@deviceId", deviceId), P("@name", attrName)) >= 0;
        }

        public void DeleteByPlayerId(string playerId, DbConnection connection)
        {
            Execute(connection, "delete from `playerattribute` where `PlayerId` = @playerId", P("@playerId", playerId));
        }

        public bool DeleteByPlayerIdAndName(string playerId, string attrName, DbConnection connection)
        {
            // True only when at least one row was removed; every row with that name goes, not just
            // one.
            return Execute(connection, "delete from `playerattribute` where `PlayerId` = @playerId and `Name` = @name", P("@playerId", playerId), P("@name", attrName)) > 0;
        }

        public PlayerAttributeModel FindByDeviceIdAndName(string deviceId, string attrName, DbConnection connection)
        {
            return QueryOne<PlayerAttributeModel>(connection, "select * from `playerattribute` where " + ByDevice, P("@deviceId", deviceId), P("@name", attrName));
        }

        public PlayerAttributeModel FindByPlayerIdAndName(string playerId, string attrName, DbConnection connection)
        {
            return QueryOne<PlayerAttributeModel>(connection, "select * from `playerattribute` where `PlayerId` = @playerId and `Name` = @name", P("@playerId", playerId), P("@name", attrName));
        }

        public List<PlayerAttributeModel> FindListByPlayerId(string playerId, DbConnection connection)
        {
            // This overload loads Remark as well.
            return FindListByPlayerId(playerId, true, connection);
        }

        /// <summary>
        /// Without withRemark the rows come without their Remark.
        /// </summary>
        public List<PlayerAttributeModel> FindListByPlayerId(string playerId, bool withRemark, DbConnection connection)
        {
            // Remark is dropped from the column list, so those models come back without it filled.
            return Query<PlayerAttributeModel>(connection, "select `Id`,`PlayerId`,`Name`,`Value`" + (withRemark ? ",`Remark`" : "") + " from `playerattribute` where `PlayerId` = @playerId", P("@playerId", playerId));
        }

        public List<PlayerAttributeModel> FindListByPlayerIds(List<string> playerIds, DbConnection connection)
        {
            // InList receives parms, and ToArray is called only afterwards; C# evaluates arguments
            // left to right, so the placeholders exist by the time the array is taken.
            var parms = new List<DbParameter>();
            return Query<PlayerAttributeModel>(connection, "select * from `playerattribute` where `PlayerId` in (" + InList(playerIds, parms) + ")", parms.ToArray());
        }

        /// <summary>
        /// The id of the player with the device id (null if none); isExist tells whether it has
        /// the attribute.
        /// </summary>
        public string GetPlayerId(DbConnection connection, string terminalId, string attrName, out bool isExist)
        {
            // Two separate queries run here: first the count of attribute rows for any player with
            // the device, then that player's Id; with no such player isExist is false.
            isExist = Count(connection, "select count(1) from `playerattribute` where " + ByDevice, P("@deviceId", terminalId), P("@name", attrName)) > 0;
            object id = Scalar(connection, "select `Id` from `player` where `DeviceId` = @deviceId", P("@deviceId", terminalId));
            // A null scalar result gives null rather than an empty string.
            return id == null ? null : id.ToString();
        }

        public bool Modify(PlayerAttributeModel attr, DbConnection connection)
        {
            // Keyed by Id; PlayerId, Name, Value and Remark are all overwritten.
            return Update(connection, "playerattribute", attr, "Id", "PlayerId", "Name", "Value", "Remark") > 0;
        }

        public bool SetTerminalAttribute(DbConnection connection, string playerId, string attrName, string attrValue)
        {
            // Updates every row of that name for the player and inserts nothing, so an attribute
            // that does not exist yet returns false.
            return Execute(connection, "update `playerattribute` set `Value` = @value where `PlayerId` = @playerId and `Name` = @name",
                P("@value", attrValue), P("@playerId", playerId), P("@name", attrName)) > 0;
        }
    }
}
