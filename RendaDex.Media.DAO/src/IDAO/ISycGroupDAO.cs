/*
 * Declares the data access for sync groups and the players in them: creating, saving and deleting
 * groups, adding and removing players by device id, reading players by group, page or device, and
 * setting a player's state within a group.
 */
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.IDAO
{
    public interface ISycGroupDAO
    {
        bool AddSycGroup(SycGroupModel model, DbConnection conn);
        bool DeletePlayerByDeviceIds(string groupId, List<string> deviceList, DbConnection conn);
        void DeletePlayerByGroupId(string groupId, DbConnection conn);
        bool DeleteSycGroupByGroupId(string groupId, DbConnection conn);
        List<SycGroupModel> FindAllSycGroup(DbConnection conn);
        List<SycGroupModel> FindExistPlayers(string groupId, List<string> deviceIds, DbConnection conn);
        SycGroupModel FindPlayerByDeviceId(string deviceId, DbConnection conn);
        /// <summary>
        /// Takes the same group id and filter as GetCountByGroupId, so a page and its total can
        /// match.
        /// </summary>
        List<SycGroupModel> FindPlayerPageByGroupId(string groupId, int start, int limit, string sort, string direction, string filter, DbConnection conn);
        List<SycGroupModel> FindPlayersByGroupId(string Name, DbConnection conn);
        List<SycGroupModel> FindSyncMedicalPlayersByGroupId(string Name, DbConnection conn);
        int GetCountByGroupId(string groupId, string filter, DbConnection conn);
        bool IsExistGroupName(string groupName, DbConnection conn);
        void SaveSycGroup(SycGroupModel model, DbConnection conn);
        bool UpdateSycGroupState(string groupId, string deviceId, string state, DbConnection conn);
    }
}
