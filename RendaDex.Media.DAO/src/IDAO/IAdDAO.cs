/*
 * Declares storage of ads within ad lists: adding, changing and deleting ads, finding them by ids
 * or by list, and choosing the ads a device should play in a date range. It also covers linking
 * ads to players and clearing those links, and passing sets of ads through checking, unchecking
 * and resubmission with the acting user and time.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.IDAO
{
    public interface IAdDAO
    {
        string Add(AdModel model, DbConnection con);
        void Modify(AdModel model, DbConnection con);
        void Delete(string adId, DbConnection con);
        void DeleteByAdListId(string adListId, DbConnection con);
        List<AdModel> findByIds(List<string> ids, DbConnection con);
        List<AdModel> FindByAdListId(string adListId, DbConnection con);
        IList<AdModel> FindAdToPlay(string adListId, string deviceId, DateTime beginDate, DateTime endDate, DbConnection con);
        List<string> FindPlayerIds(string adListId, DbConnection con);
        List<string> FindDeviceIds(List<string> adIds, DbConnection con);
        void SendToPlayer(string adId, string playerId, DbConnection con);
        void RemoveFromPlayer(string adId, string playerId, DbConnection con);
        void CleanPlayers(string adId, DbConnection con);
        void CleanPlayersByAdListId(string adListId, DbConnection con);
        void CheckByIDSet(List<string> adIds, string userId, DateTime now, DbConnection con);
        void UnCheckByIDSet(List<string> adIds, string userId, DateTime now, DbConnection con);
        void ResubmitIDSet(List<string> adIds, string userId, DateTime now, DbConnection con);
    }
}
