/*
 * Writes individual ads and their player links, and moves ads through review states, through
 * IAdDAO, then stamps the owning ad list's modify time through IAdListDAO so readers comparing
 * that time see the change. Each public method takes its own connection from
 * BaseService.GetConnection, opens it if needed and disposes it on exit; write methods make their
 * DAO calls inside one RepeatableRead transaction and call Commit only after the last one returns.
 * Batch methods take the list to stamp from the first element only (models[0] or adIds[0]), so an
 * empty batch throws before Commit and a batch spanning several lists stamps just one of them.
 * Read methods attach player ids with one extra DAO query per returned ad.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

using RendaDex.DBUtility;
using RendaDex.Media.Constant;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB;


namespace RendaDex.Media.Service
{
    public class AdService : BaseService
    {
        private IAdDAO adDAO;
        private IAdListDAO adListDAO;
        public AdService()
        {
            this.adDAO = GetDAO("AdDAO") as IAdDAO;
            this.adListDAO = GetDAO("AdListDAO") as IAdListDAO;
        }

        /// <summary>
        /// 保存广告列表
        /// </summary>
        /// <param name="models">广告列表</param>
        /// <returns>是否成功</returns>
        public bool Save(List<AdModel> models)
        {
            using (DbConnection con = GetConnection())
            {
                if (con.State != ConnectionState.Open)
                {
                    con.Open();
                }
                // All adds, modifies and link changes for the batch share this transaction; any
                // exception skips Commit for the whole batch.
                using (DbTransaction business = con.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    foreach (var model in models)
                    {
                        //更新或新建广告
                        if (string.IsNullOrEmpty(model.Id))
                        {
                            adDAO.Add(model, con);
                        }
                        else
                        {
                            adDAO.Modify(model, con);
                        }
                        // A non-null PlayerIds replaces the links rather than merging: existing
                        // links of an ad with an Id are cleared, then one link is written per
                        // player id. A null PlayerIds leaves the ad's links untouched.
                        if (model.PlayerIds != null)
                        {
                            //去掉和播放器的关联
                            if (!string.IsNullOrEmpty(model.Id))
                            {
                                adDAO.CleanPlayers(model.Id, con);
                            }
                            //关联播放器
                            foreach (string playerId in model.PlayerIds)
                            {
                                adDAO.SendToPlayer(model.Id, playerId, con);
                            }
                        }
                    }
                    //更新广告单更新时间
                    adListDAO.SetAdModifyTime(models[0].AdListId, System.DateTime.Now, con);

                    business.Commit();
                    return true;
                }
            }
        }

        /// <summary>
        /// 新增一条广告
        /// </summary>
        /// <param name="model">广告</param>
        /// <param name="playerIds">播放器ID</param>
        /// <returns>新增广告的ID</returns>
        public string Add(AdModel model, List<string> playerIds)
        {
            using (DbConnection con = GetConnection())
            {
                if (con.State != ConnectionState.Open)
                {
                    con.Open();
                }
                using (DbTransaction business = con.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    string result = adDAO.Add(model, con);
                    // A null playerIds skips linking; the ad is still added and model.AdListId's
                    // list is stamped with the current time before Commit.
                    if (playerIds != null)
                    {
                        foreach (string playerId in playerIds)
                        {
                            adDAO.SendToPlayer(result, playerId, con);
                        }
                    }
                    //更新广告单更新时间
                    adListDAO.SetAdModifyTime(model.AdListId, System.DateTime.Now, con);

                    business.Commit();
                    return result;
                }
            }
        }

        /// <param name="model">广告</param>
        /// <param name="sendToPlayerIds">播放器ID</param>
        /// <param name="CleanPlayerIds">播放器ID</param>
        /// <returns>是否成功</returns>
        public bool Modify(AdModel model, List<string> sendToPlayerIds, List<string> CleanPlayerIds)
        {
            using (DbConnection con = GetConnection())
            {
                if (con.State != ConnectionState.Open)
                {
                    con.Open();
                }
                using (DbTransaction business = con.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    adDAO.Modify(model, con);
                    // Links are added before removals, so a player id present in both lists is
                    // passed to SendToPlayer first and RemoveFromPlayer afterwards.
                    if (sendToPlayerIds != null)
                    {
                        foreach (string playerId in sendToPlayerIds)
                        {
                            adDAO.SendToPlayer(model.Id, playerId, con);
                        }
                    }
                    if (CleanPlayerIds != null)
                    {
                        foreach (string playerId in CleanPlayerIds)
                        {
                            adDAO.RemoveFromPlayer(model.Id, playerId, con);
                        }
                    }
                    //更新广告单更新时间
                    adListDAO.SetAdModifyTime(model.AdListId, System.DateTime.Now, con);

                    // The list named by model.AdListId was stamped just above; the method reports
                    // failure only by throwing.
                    business.Commit();
                    return true;
                }
            }
        }

        /// <summary>
        /// 删除广告
        /// </summary>
        /// <param name="adIds">广告Id</param>
        /// <returns>是否成功</returns>
        public bool Dete(List<string> adIds)
        {
            using (DbConnection con = GetConnection())
            {
                if (con.State != ConnectionState.Open)
                {
                    con.Open();
                }
                using (DbTransaction business = con.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    //更新广告单更新时间
                    var model = adDAO.findByIds(new List<string>() { adIds[0] }, con);
                    // The list id is read from the first ad before the loop, while that ad still
                    // exists; an empty adIds throws here, and only that one list is stamped even
                    // if the ids belong to several lists.
                    string adListId = model[0].AdListId;

                    foreach (string adId in adIds)
                    {
                        // Each ad's player links are cleared before the ad row itself is deleted.
                        adDAO.CleanPlayers(adId, con);
                        adDAO.Delete(adId, con);
                    }

                    adListDAO.SetAdModifyTime(adListId, System.DateTime.Now, con);

                    business.Commit();
                    return true;
                }
            }
        }

        /// <summary>
        /// 查询一个广告单下的广告列表
        /// </summary>
        /// <param name="adId">广告单Id</param>
        /// <returns>广告列表</returns>
        public List<AdModel> FindByAdListId(string adId)
        {
            using (DbConnection con = this.GetConnection())
            {
                if (con.State != ConnectionState.Open)
                {
                    con.Open();
                }
                // Ads for the given list id come from the DAO; the loop below adds player ids to
                // each one.
                List<AdModel> adModels = adDAO.FindByAdListId(adId, con);
                foreach (AdModel adModel in adModels)
                {
                    // PlayerIds is filled from FindPlayerIds called with the ad's AdListId, one
                    // query per ad in the result.
                    adModel.PlayerIds = adDAO.FindPlayerIds(adModel.AdListId, con);
                }
                return adModels;
            }
        }

        /// <summary>
        /// 根据ID集合查询广告
        /// </summary>
        /// <param name="ids">广告Id集合</param>
        /// <returns>广告集合</returns>
        public List<AdModel> FindByIds(List<string> ids)
        {
            using (DbConnection con = this.GetConnection())
            {
                if (con.State != ConnectionState.Open)
                {
                    con.Open();
                }
                List<AdModel> adModels = adDAO.findByIds(ids, con);
                foreach (AdModel adModel in adModels)
                {
                    // Same enrichment as FindByAdListId: one FindPlayerIds query per ad, keyed by
                    // the ad's AdListId.
                    adModel.PlayerIds = adDAO.FindPlayerIds(adModel.AdListId, con);
                }
                return adModels;
            }
        }

        /// <summary>
        /// 查询广告中播放的播放器Id集合
        /// </summary>
        /// <param name="adId">广告Id</param>
        /// <returns>播放器Id集合</returns>
        public List<string> FindPalyerIds(string adId)
        {
            using (DbConnection con = this.GetConnection())
            {
                if (con.State != ConnectionState.Open)
                {
                    con.Open();
                }
                List<AdModel> models = adDAO.findByIds(new List<string>() { adId }, con);
                // Both zero matches and more than one match throw a plain Exception rather than
                // returning an empty list.
                if (models.Count != 1)
                    { throw new Exception("models.Count != 1"); }

                // Player ids are looked up by the AdListId of the single matched ad.
                return adDAO.FindPlayerIds(models[0].AdListId, con);
            }
        }


        /// <summary>
        /// 广告中播放的播放器Id去重集合
        /// </summary>
        /// <param name="adIds">广告Id集合</param>
        /// <returns>播放器Id集合</returns>
        public List<string> FindDeviceIds(List<string> adIds)
        {
            using (DbConnection con = GetConnection())
            {
                if (con.State != ConnectionState.Open)
                {
                    con.Open();
                }
                // A direct pass-through; any deduplication happens inside the DAO.
                return adDAO.FindDeviceIds(adIds, con);
            }
        }

        /// <summary>
        /// 审核广告
        /// </summary>
        /// <param name="adIds">广告Id集合</param>
        /// <param name="userId">审核人Id</param>
        /// <returns>是否成功</returns>
        public bool Check(List<string> adIds, string userId)
        {
            using (DbConnection con = GetConnection())
            {
                if (con.State != ConnectionState.Open)
                {
                    con.Open();
                }
                using (DbTransaction business = con.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // The review is recorded for every id with the user id and the current time;
                    // DateTime.Now is read again for the list stamp, so the two times can differ
                    // slightly.
                    adDAO.CheckByIDSet(adIds, userId, System.DateTime.Now, con);
                    //更新广告单更新时间
                    var model = adDAO.findByIds(new List<string>() { adIds[0] }, con);
                    // The list to stamp comes from the first ad only, and an empty adIds throws
                    // before Commit.
                    string adListId = model[0].AdListId;
                    adListDAO.SetAdModifyTime(adListId, System.DateTime.Now, con);
                    business.Commit();
                    return true;
                }
            }
        }

        /// <summary>
        /// 取消审核广告
        /// </summary>
        /// <param name="adIds">广告Id集合</param>
        /// <param name="userId">取消审核人Id</param>
        /// <returns>是否成功</returns>
        public bool UnCheck(List<string> adIds, string userId)
        {
            using (DbConnection con = GetConnection())
            {
                if (con.State != ConnectionState.Open)
                {
                    con.Open();
                }
                using (DbTransaction business = con.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // Same shape as Check: the state change for all ids, then the first ad's list
                    // is stamped, all committed together.
                    adDAO.UnCheckByIDSet(adIds, userId, System.DateTime.Now, con);
                    //更新广告单更新时间
                    var model = adDAO.findByIds(new List<string>() { adIds[0] }, con);
                    string adListId = model[0].AdListId;
                    adListDAO.SetAdModifyTime(adListId, System.DateTime.Now, con);
                    business.Commit();
                    return true;
                }
            }
        }

        /// <summary>
        /// 再次提交广告
        /// </summary>
        /// <param name="adIds">广告Id集合</param>
        /// <param name="userId">提交人Id</param>
        /// <returns>是否成功</returns>
        public bool Resubmit(List<string> adIds, string userId)
        {
            using (DbConnection con = GetConnection())
            {
                if (con.State != ConnectionState.Open)
                {
                    con.Open();
                }
                using (DbTransaction business = con.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // Same shape as Check and UnCheck, using the DAO's resubmit operation; an
                    // empty adIds throws before Commit.
                    adDAO.ResubmitIDSet(adIds, userId, System.DateTime.Now, con);
                    //更新广告单更新时间
                    var model = adDAO.findByIds(new List<string>() { adIds[0] }, con);
                    string adListId = model[0].AdListId;
                    adListDAO.SetAdModifyTime(adListId, System.DateTime.Now, con);
                    business.Commit();
                    return true;
                }
            }
        }
    }
}
