/*
 * Declares the main player store: registration and activation, group allocation, state and screen
 * updates, online tracking and paged or filtered listings. Paged listings come in three scopes, by
 * root, by default group and by group ids, each with a matching count that takes the same filter
 * text and parameters. State appears as int in the count methods and as uint in the state lookups
 * and setters.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Text;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.IDAO
{
    public interface IPlayerDAO
    {
        void ActivateByDeviceId(string deviceId, string key, DbConnection connection);
        void Add(PlayerModel player, DbConnection connection);
        void AllocationGroup(string playerId, string groupId, DbConnection connection);
        int Count(DbConnection connection);
        void DeleteByID(string id, DbConnection connection);
        /// <summary>
        /// Returns the exported player state as a StringBuilder, ready to append to or turn into
        /// text.
        /// </summary>
        StringBuilder ExportPlayerState(DbConnection connection);
        List<string> FindAllDeviceIds(DbConnection connection);
        List<string> FindAllDidNames(DbConnection connection);
        List<PlayerModel> FindAllDidNamesByIds(List<string> ids, DbConnection connection);
        List<PlayerModel> FindAllOnEnabled(DbConnection connection);
        List<PlayerModel> FindAllUnregistered(DbConnection connection);
        List<PlayerModel> FindByCode(string code, DbConnection connection);
        PlayerModel FindByDeviceId(string deviceId, DbConnection connection);
        List<PlayerModel> FindByGroup(List<string> groupIds, DbConnection connection);
        List<PlayerModel> FindByIDSet(List<string> idSet, DbConnection connection);
        /// <summary>
        /// filterString and parameters travel together. Pass the same pair to
        /// GetCountByDefaultGroup so the page and the total describe the same rows.
        /// </summary>
        List<PlayerModel> FindPageByDefaultGroup(string filterString, int start, int limit, DbParameter[] parameters, DbConnection connection);
        List<PlayerModel> FindPageByGroupIds(List<string> groupIds, string filterString, int start, int limit, DbParameter[] parameters, DbConnection connection);
        List<PlayerModel> FindPageByRoot(string filterString, int start, int limit, DbParameter[] parameters, DbConnection connection);
        List<string> FindRebootList(DbConnection connection, DateTime begin, DateTime end);
        /// <summary>
        /// One overload takes a variation value and the other takes none. SetVariation sets that
        /// value for a list of devices.
        /// </summary>
        List<PlayerModel> FindVariation(int variation, DbConnection connection);
        List<PlayerModel> FindVariation(DbConnection connection);
        List<PlayerModel> GetAllPlayerList(DbConnection connection);
        List<Dictionary<string, string>> GetAllTerminalOnline(DbConnection connection);
        List<string> GetChildGroupsByGroupId(string groupId, DbConnection connection);
        int GetCountByDefaultGroup(string filterString, DbParameter[] parameters, DbConnection connection);
        int GetCountByGroupIds(List<string> groupIds, string filterString, DbParameter[] parameters, DbConnection connection);
        int GetCountByRoot(string filterString, DbParameter[] parameters, DbConnection connection);
        int GetPlayerCountByAttribute(string name, string value, List<string> groupIds, DbConnection connection);
        int GetPlayerCountByGroupIdAndState(string groupId, List<string> groupIds, int state, DbConnection connection);
        int GetPlayerCountByState(int state, List<string> groupIds, DbConnection connection);
        int GetPlayerCountByStateAndPlatform(int state, string platform, List<string> groupIds, DbConnection connection);
        /// <summary>
        /// The uint state lookups take device ids, while the int count methods take group ids.
        /// </summary>
        List<string> GetPlayerIdsByState(uint state, List<string> deviceIds, DbConnection connection);
        List<PlayerModel> GetPlayerListByGroupId(string groupId, DbConnection connection);
        int GetPlayerNotLoginManyDays(int days, List<string> groupIds, DbConnection connection);
        int GetPlayerNotLoginToday(List<string> groupIds, DbConnection connection);
        List<PlayerModel> GetPlayersByState(uint state, DbConnection connection);
        List<PlayerModel> GetPlayersByState(uint state, List<string> deviceIds, DbConnection connection);
        string GetTerminalOnline(DbConnection connection, string terminalId);
        bool Modify(PlayerModel player, DbConnection connection);
        IList<PlayerModel> PageFind(int start, int limit, string sort, string dir, DbConnection connection);
        IList<PlayerModel> PageFindDetalMsg(int start, int limit, List<string> playerIds, DbConnection connection);
        void RepairAbnormalPalyers(DbConnection connection);
        void ResetPlayerStatus(DbConnection connection);
        void SetSDInfo(string deviceId, DateTime time, string value, DbConnection connection);
        void SetScreenState(PlayerModel model, DbConnection connection);
        void SetState(string deviceId, uint state, DbConnection connection);
        /// <summary>
        /// Batch form: each tuple carries a string, a uint, an sbyte and a DateTime, for one bulk
        /// update.
        /// </summary>
        void SetState(List<Tuple<string, uint, sbyte, DateTime>> data, DbConnection connection);
        /// <summary>
        /// Takes the values as one string and returns a bool.
        /// </summary>
        bool SetState(string values, DbConnection connection);
        void SetVariation(List<string> deviceIds, int variation, DbConnection connection);
        /// <summary>
        /// Takes the ids of the players that are online now.
        /// </summary>
        void UpdateOnlinePlayersState(List<string> onlinePlayers, DbConnection connection);
        void UpdatePlayerUInfo(PlayerModel model, DbConnection connection);
    }
}
