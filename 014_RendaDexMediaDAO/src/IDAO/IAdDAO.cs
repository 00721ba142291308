using System;
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.IDAO
{
    public interface IAdDAO
    {
        string Add(AdModel model, DbConnection con);
        void CheckByIDSet(List<string> adIds, string userId, DateTime now, DbConnection con);
        void CleanPlayers(string id, DbConnection con);
        void Delete(string adId, DbConnection con);
        List<AdModel> FindByAdListId(string adListId, DbConnection con);
        List<string> FindDeviceIds(List<string> adIds, DbConnection con);
        List<string> FindPlayerIds(string adListId, DbConnection con);
        void Modify(AdModel model, DbConnection con);
        void RemoveFromPlayer(string id, string playerId, DbConnection con);
        void ResubmitIDSet(List<string> adIds, string userId, DateTime now, DbConnection con);
        void SendToPlayer(string id, string playerId, DbConnection con);
        void UnCheckByIDSet(List<string> adIds, string userId, DateTime now, DbConnection con);
        List<AdModel> findByIds(List<string> ids, DbConnection con);
    }
}
