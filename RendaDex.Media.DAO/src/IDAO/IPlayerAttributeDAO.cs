/*
 * Declares storage for named player attributes. Each attribute is addressed by player id or device
 * id together with the attribute name, and GetPlayerId maps a terminal id back to a player.
 */
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.IDAO
{
    public interface IPlayerAttributeDAO
    {
        string Add(PlayerAttributeModel attr, DbConnection connection);
        /// <summary>
        /// Returns a bool, so callers can tell whether the delete took effect.
        /// </summary>
        bool DeleteByDeviceIdAndName(string deviceId, string attrName, DbConnection connection);
        void DeleteByPlayerId(string playerId, DbConnection connection);
        bool DeleteByPlayerIdAndName(string playerId, string attrName, DbConnection connection);
        PlayerAttributeModel FindByDeviceIdAndName(string deviceId, string attrName, DbConnection connection);
        PlayerAttributeModel FindByPlayerIdAndName(string playerId, string attrName, DbConnection connection);
        List<PlayerAttributeModel> FindListByPlayerId(string playerId, DbConnection connection);
        /// <summary>
        /// withRemark is a flag. The shorter overload takes no flag.
        /// </summary>
        List<PlayerAttributeModel> FindListByPlayerId(string playerId, bool withRemark, DbConnection connection);
        List<PlayerAttributeModel> FindListByPlayerIds(List<string> playerIds, DbConnection connection);
        /// <summary>
        /// Connection comes first here. isExist is returned through an out parameter along with the
        /// player id, so callers learn both at once.
        /// </summary>
        string GetPlayerId(DbConnection connection, string terminalId, string attrName, out bool isExist);
        bool Modify(PlayerAttributeModel attr, DbConnection connection);
        /// <summary>
        /// Takes the player id, name and value as strings and returns a bool.
        /// </summary>
        bool SetTerminalAttribute(DbConnection connection, string playerId, string attrName, string attrValue);
    }
}
