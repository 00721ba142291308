/*
 * Reads and writes ad lists and the ads under them through the IAdListDAO and IAdDAO objects
 * resolved by name in the constructor. Every public method takes a fresh connection from
 * BaseService.GetConnection, opens it if needed and disposes it on exit, so no connection or
 * transaction is shared between calls. Write methods begin a RepeatableRead transaction on that
 * connection and reach Commit only after every DAO call has returned; an exception leaves the
 * using block with the transaction uncommitted. Add and Copy rename a list whose name already
 * exists, Delete removes ads and their player links before the list itself, and FindAdToPlay maps
 * a stored list and its playable ads for one device into an AdListSendModel.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

using RendaDex.DBUtility;
using RendaDex.Media.Constant;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.AdData;
using RendaDex.Media.Model.DB;


namespace RendaDex.Media.Service
{
    public class AdListService : BaseService
    {
        /// <summary>
        /// Both DAOs are cast with "as", so an object registered under these names with a different
        /// type leaves the field null and the failure only appears at the first call that uses it.
        /// </summary>
        private IAdListDAO adListDAO;
        private IAdDAO adDAO;
        public AdListService()
        {
            this.adListDAO = GetDAO("AdListDAO") as IAdListDAO;
            this.adDAO = GetDAO("AdDAO") as IAdDAO;
        }

        /// <summary>
        /// 查询所有
        /// </summary>
        /// <returns></returns>
        public List<AdListModel> FindAll()
        {
            using (DbConnection con = this.GetConnection())
            {
                // GetConnection returns an unopened connection, so every method here opens it
                // before handing it to the DAO; the using block closes it again even when the DAO
                // throws.
                if (con.State != ConnectionState.Open)
                {
                    con.Open();
                }
                return adListDAO.FindAll(con);
            }
        }

        /// <summary>
        /// 查找
        /// </summary>
        /// <param name="id">ID</param>
        /// <returns>广告单</returns>
        public AdListModel FindById(string id)
        {
            using (DbConnection con = this.GetConnection())
            {
                if (con.State != ConnectionState.Open)
                {
                    con.Open();
                }
                return adListDAO.FindById(id, con);
            }
        }
        /// <summary>
        /// 根据用户ID查询
        /// </summary>
        /// <param name="userId">用户Id</param>
        /// <returns></returns>
        public List<AdListModel> FindByUserId(string userId)
        {
            using (DbConnection con = this.GetConnection())
            {
                if (con.State != ConnectionState.Open)
                {
                    con.Open();
                }
                return adListDAO.FindByUserId(userId, con);
            }
        }

        /// <summary>
        /// 新建广告单
        /// </summary>
        /// <param name="model">广告单</param>
        /// <returns>新建广告单的ID</returns>
        public string Add(AdListModel model)
        {
            using (DbConnection con = this.GetConnection())
            {
                if (con.State != ConnectionState.Open)
                {
                    con.Open();
                }

                // The duplicate-name check and the insert run on the same connection inside this
                // transaction, and nothing is committed unless adListDAO.Add returns normally.
                using (DbTransaction business = con.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    //新建时检查名字如果有重复名马上创建的时候重新取个名字
                    List<AdListModel> sameNameAdlist = adListDAO.FindByName(model.Name, con);
                    // Any existing list with the same name triggers a rename: names longer than 10
                    // characters are cut to their first 10, then "." and a 36-character GUID are
                    // appended. Example: "SpringPromotionMain" (19 chars) becomes "SpringProm."
                    // plus the GUID, 47 characters in total; "Lobby" becomes "Lobby." plus the
                    // GUID, 42 characters.
                    if (sameNameAdlist != null && sameNameAdlist.Count > 0)
                    {
                        if (model.Name.Length > 10)
                        {
                            model.Name = model.Name.Substring(0, 10);
                        }
                        // The new name is written back into the caller's model, so after Add
                        // returns the caller sees the stored name, not the one it passed in.
                        model.Name = model.Name + "." + NewID();
                    }

                    // The id is whatever the DAO reports for the inserted row; it is returned only
                    // after Commit succeeds.
                    string reault = adListDAO.Add(model, con);
                    business.Commit();
                    return reault;
                }
            }
        }

        /// <summary>
        /// 删除广告单 连带删除广告单下的广告
        /// </summary>
        /// <param name="adListId">广告单Id</param>
        /// <returns>是否成功</returns>
        public bool Delete(string adListId)
        {
            using (DbConnection con = this.GetConnection())
            {
                if (con.State != ConnectionState.Open)
                {
                    con.Open();
                }
                // Child rows go first: the ads' player links, then the ads of the list, then the
                // list row, all under one transaction so a failure part-way commits none of them.
                using (DbTransaction business = con.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    //连带删除广告单下的广告(删除广告单下的播放关系和广告单)
                    adDAO.CleanPlayersByAdListId(adListId, con);
                    adDAO.DeleteByAdListId(adListId, con);

                    //删除广告单
                    adListDAO.Delete(adListId, con);

                    business.Commit();
                    // The method returns true whenever it returns at all; a failing DAO call
                    // surfaces as an exception, never as false.
                    return true;
                }
            }
        }

        /// <summary>
        /// 删除广告单 连带删除广告单下的广告
        /// </summary>
        /// <param name="adListIds">广告单Id集合</param>
        /// <returns>是否成功</returns>
        public bool Delete(List<string> adListIds)
        {

            using (DbConnection con = this.GetConnection())
            {
                if (con.State != ConnectionState.Open)
                {
                    con.Open();
                }
                using (DbTransaction business = con.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    //连带删除广告单下的广告(删除广告单下的播放关系和广告单)
                    foreach (string adListId in adListIds)
                    {
                        adDAO.CleanPlayersByAdListId(adListId, con);
                        adDAO.DeleteByAdListId(adListId, con);
                        //删除广告单
                        adListDAO.Delete(adListId, con);
                    }
                    business.Commit();
                    return true;
                }
            }
        }


        /// <summary>
        /// 修改广告单
        /// </summary>
        /// <param name="model">广告单</param>
        /// <returns>是否成功</returns>
        public bool Modify(AdListModel model)
        {
            using (DbConnection con = this.GetConnection())
            {
                if (con.State != ConnectionState.Open)
                {
                    con.Open();
                }
                using (DbTransaction business = con.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // Whatever the DAO does with the model is committed as is; like Delete, the
                    // method reports failure only by throwing.
                    adListDAO.Modify(model, con);
                    business.Commit();
                    return true;
                }
            }
        }

        /// <summary>
        /// 复制广告单
        /// </summary>
        /// <param name="adListModel">要复制的广告单信息</param>
        /// <param name="adModels">广告列表</param>
        /// <returns>是否成功</returns>
        public bool Copy(AdListModel adListModel, List<AdModel> adModels)
        {
            using (DbConnection con = this.GetConnection())
            {
                if (con.State != ConnectionState.Open)
                {
                    con.Open();
                }
                using (DbTransaction business = con.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    //新建时检查名字如果有重复名马上创建的时候加个随机数
                    List<AdListModel> sameNameAdlist = adListDAO.FindByName(adListModel.Name, con);
                    // Same renaming rule as Add: a clash cuts the name to 10 characters and
                    // appends "." plus a new GUID, changing the caller's adListModel.
                    if (sameNameAdlist != null && sameNameAdlist.Count > 0)
                    {
                        if (adListModel.Name.Length > 10)
                        {
                            adListModel.Name = adListModel.Name.Substring(0, 10);
                        }
                        adListModel.Name = adListModel.Name + "." + NewID();
                    }
                    string adListId = adListDAO.Add(adListModel, con);
                    // A null or empty id from the DAO throws ArgumentNullException, which exits
                    // before Commit, so neither the new list nor any copied ad is committed.
                    if (string.IsNullOrEmpty(adListId))
                    {
                        throw new ArgumentNullException("adListId");
                    }
                    //复制广告
                    foreach (AdModel adModel in adModels)
                    {
                        // Each AdModel passed in is re-pointed at the new list, which changes the
                        // caller's objects; the new ad id comes back from adDAO.Add and is used
                        // for the player links below.
                        adModel.AdListId = adListId;
                        string adId = adDAO.Add(adModel, con);
                        // As with the list id, an empty ad id throws and abandons the whole copy
                        // uncommitted.
                        if (string.IsNullOrEmpty(adId))
                        {
                            throw new ArgumentNullException("adId");
                        }
                        // PlayerIds is iterated without a null check, so every ad passed in needs
                        // a non-null list; each entry becomes one link between the new ad and that
                        // player.
                        foreach (string playerId in adModel.PlayerIds)
                        {
                            adDAO.SendToPlayer(adId, playerId, con);
                        }
                    }
                    business.Commit();
                    return true;
                }
            }
        }

        /// <summary>
        /// 查询广告单最后修改时间
        /// </summary>
        /// <param name="adListId">广告单Id</param>
        /// <returns>时间</returns>
        public DateTime FindAdModifyTime(string adListId)
        {
            using (DbConnection con = GetConnection())
            {
                if (con.State != ConnectionState.Open)
                {
                    con.Open();
                }
                return adListDAO.FindAdModifyTime(adListId, con);
            }
        }

        /// <summary>
        /// Stamps the list's modify time in its own transaction; AdService writes the same value
        /// through adListDAO.SetAdModifyTime inside its own transactions whenever ads change, and
        /// FindAdModifyTime and IsUpdateTimeChange read it back.
        /// </summary>
        public bool SetAdModifyTime(string adListId, DateTime adModifyTime)
        {
            using (DbConnection con = GetConnection())
            {
                if (con.State != ConnectionState.Open)
                {
                    con.Open();
                }
                using (DbTransaction business = con.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    adListDAO.SetAdModifyTime(adListId, adModifyTime, con);
                    business.Commit();
                    return true;
                }
            }
        }

        /// <summary>
        /// 查询要播放的广告单
        /// </summary>
        /// <param name="adListId">广告单Id</param>
        /// <param name="deviceId">设备ID</param>
        /// <returns>播放的广告单</returns>
        public AdListSendModel FindAdToPlay(string adListId, string deviceId)
        {
            using (DbConnection con = GetConnection())
            {
                if (con.State != ConnectionState.Open)
                {
                    con.Open();
                }

                AdListModel adList = adListDAO.FindById(adListId, con);
                // An unknown list id yields null rather than an empty send model.
                if (adList == null) { return null; }
                AdListSendModel model = new AdListSendModel();
                model.Id = adList.Id;
                model.Name = adList.Name;
                // UpdateTime carries the list's AdModifyTime, the same value IsUpdateTimeChange
                // compares against.
                model.UpdateTime = adList.AdModifyTime;
                model.Type = adList.Type;
                DateTime now = DateTime.Now;
                // beginDate is local midnight at the start of today; with endDate at
                // DateTime.MaxValue the DAO is asked for this device's ads from today onward.
                DateTime beginDate = new DateTime(now.Year, now.Month, now.Day);
                DateTime endDate = DateTime.MaxValue;
                //按天只查询今天要播放的素材
                IList<AdModel> adModels = adDAO.FindAdToPlay(adListId, deviceId, beginDate, endDate, con);

                foreach (AdModel adModel in adModels)
                {
                    AdSendModel adData = new AdSendModel();
                    adData.Id = adModel.Id;
                    adData.Path = adModel.Path;
                    adData.Type = adModel.Type;
                    adData.BeginDate = adModel.BeginDate;
                    adData.EndDate = adModel.EndDate;
                    adData.IsTiming = adModel.IsTiming;
                    // The date part comes from BeginDate and the time of day from BeginTime, with
                    // milliseconds dropped. Example: BeginDate on day D at 00:00 and BeginTime
                    // 08:30:15.250 give BeginTime = D at 08:30:15.
                    adData.BeginTime = new DateTime(adModel.BeginDate.Year, adModel.BeginDate.Month, adModel.BeginDate.Day,
                        adModel.BeginTime.Hour, adModel.BeginTime.Minute, adModel.BeginTime.Second);
                    adData.Length = adModel.Length;
                    adData.Volume = adModel.Volume;
                    adData.Priority = adModel.Priority;
                    // ResourceID is filled from the model's Bak0 field.
                    adData.ResourceID = adModel.Bak0;
                    model.Items.Add(adData);
                }
                return model;
            }
        }

        /// <summary>
        /// 判断更新时间是否发生变化
        /// </summary>
        /// <param name="adListId">广告单Id</param>
        /// <param name="lastUpdateTime">上次更新时间</param>
        /// <returns>是否变化</returns>
        public bool IsUpdateTimeChange(string adListId, DateTime lastUpdateTime)
        {
            // FindAdModifyTime opens its own connection, and the comparison is exact to the tick:
            // a stored time of 10:00:00.500 against a passed 10:00:00 counts as changed and
            // returns true.
            var dbTime = FindAdModifyTime(adListId);
            return dbTime != lastUpdateTime;
        }
    }
}
