/*
 * Maintains the area tree and which areas are marked for collection, and keeps the two weather
 * stores reached through IWeatherDAO and ICurrentWeatherDAO in step with it. Each method opens its
 * own connection; writes run in a RepeatableRead transaction that is committed after the DAO calls
 * return. Unmarking areas or clearing the tree also deletes weather data, with each area's Url
 * passed to the weather DAOs as the city key. SaveCollectState differs from the rest by catching
 * every exception, rolling back and returning false instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

using RendaDex.DBUtility;
using RendaDex.Media.Constant;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.SecondaryDB;


namespace RendaDex.Media.Service
{
    public class AreaService : BaseService
    {
        private IAreaDAO areaDAO;
        private ICurrentWeatherDAO currentWeatherDAO;
        private IWeatherDAO weatherDAO;

        public AreaService()
        {
            areaDAO = GetDAO("AreaDAO") as IAreaDAO;
            currentWeatherDAO = GetDAO("CurrentWeatherDAO") as ICurrentWeatherDAO;
            weatherDAO = GetDAO("WeatherDAO") as IWeatherDAO;
        }

        /// <summary>
        /// 创建地域树
        /// </summary>
        /// <param name="model">地域信息</param>
        /// <returns>是否成功</returns>
        public bool Build(AreaModel model)
        {
            using (DbConnection con = GetConnection())
            {
                if (con.State != ConnectionState.Open)
                {
                    con.Open();
                }
                using (DbTransaction business = con.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // The DAO builds the tree from the model inside this transaction; the method
                    // reports failure only by throwing.
                    this.areaDAO.Build(model, con);
                    business.Commit();
                    return true;
                }
            }
        }

        /// <summary>
        /// 是否已有数据
        /// </summary>
        /// <returns>有无</returns>
        public bool HasRecord()
        {
            using (DbConnection con = GetConnection())
            {
                if (con.State != ConnectionState.Open)
                {
                    con.Open();
                }
                // True when the DAO counts at least one area row, false for zero.
                return areaDAO.Count(con) > 0 ? true : false;
            }
        }

        /// <summary>
        /// 查询收藏(或不用收藏)的记录
        /// </summary>
        /// <param name="shouldCollect">收藏(或不用收藏)</param>
        /// <returns>记录集合</returns>
        public List<AreaModel> FindByShouldCollect(bool shouldCollect)
        {
            using (DbConnection con = GetConnection())
            {
                if (con.State != ConnectionState.Open)
                {
                    con.Open();
                }
                return areaDAO.FindByShouldCollect(shouldCollect, con);
            }
        }

        /// <summary>
        /// 设置收藏(或不收藏)的记录
        /// </summary>
        /// <param name="ids">收藏(或不收藏)的Id集合</param>
        /// <param name="value">收藏(或不用收藏)</param>
        /// <returns>是否成功</returns>
        public bool SetCollect(List<string> ids, bool value)
        {
            using (DbConnection con = GetConnection())
            {
                if (con.State != ConnectionState.Open)
                {
                    con.Open();
                }
                using (DbTransaction business = con.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    //设置收藏记录
                    bool result = this.areaDAO.SetCollect(ids, value, con);
                    //如果是取消的记录那么把收藏时拉下来的数据也都删掉
                    if (result && value == false)
                    {
                        // Weather cleanup runs only when SetCollect reported success and the flag
                        // is being cleared; marking areas never deletes weather data.
                        List<string> cityNames = new List<string>();
                        foreach (AreaModel model in areaDAO.FindById(ids, con))
                        {
                            // Each unmarked area's Url becomes the key passed to the weather DAOs'
                            // delete calls.
                            cityNames.Add(model.Url);
                        }
                        // Forecast and current-weather rows for these keys are deleted in the same
                        // transaction as the flag change, so a failure here rolls back the
                        // unmarking as well.
                        this.weatherDAO.DeleteByCityId(cityNames, con);
                        this.currentWeatherDAO.DeleteByCityID(cityNames, con);
                    }
                    business.Commit();
                    // Returns the DAO's own result; with a false result the flag change is still
                    // committed but no weather rows are touched.
                    return result;
                }
            }
        }

        /// <summary>
        /// 构建树形结构
        /// </summary>
        /// <returns>根节点</returns>
        public List<AreaModel> BuildTree()
        {
            using (DbConnection con = GetConnection())
            {
                if (con.State != ConnectionState.Open)
                {
                    con.Open();
                }
                return areaDAO.BuildTree(con);
            }

        }

        /// <summary>
        /// 构建收藏结构
        /// </summary>
        /// <returns>根节点</returns>
        public List<AreaModel> BuildCollectTree()
        {
            using (DbConnection con = GetConnection())
            {
                if (con.State != ConnectionState.Open)
                {
                    con.Open();
                }
                return areaDAO.BuildCollectTree(con);
            }
        }

        /// <summary>
        /// 清除地域表 连带清除收藏对应的信息
        /// </summary>
        /// <returns>是否成功</returns>
        public bool Clear()
        {
            using (DbConnection con = GetConnection())
            {
                if (con.State != ConnectionState.Open)
                {
                    con.Open();
                }
                using (DbTransaction business = con.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // Weather rows are deleted before the areas, and all three clears commit
                    // together or not at all.
                    this.weatherDAO.Clear(con);
                    this.currentWeatherDAO.Clear(con);
                    this.areaDAO.Clear(con);
                    business.Commit();
                    return true;
                }
            }
        }

        /// <summary>
        /// 保存区域结构中的收藏状态
        /// </summary>
        /// <param name="collectedIds">收藏记录id的list</param>
        /// <returns>保存成功标识</returns>
        public bool SaveCollectState(List<string> collectedIds)
        {
            bool result = false;

            using (DbConnection con = GetConnection())
            {
                if (con.State != ConnectionState.Open)
                {
                    con.Open();
                }
                // The transaction is managed by hand so failures can be turned into a false result
                // instead of an exception.
                DbTransaction business = con.BeginTransaction(IsolationLevel.RepeatableRead);
                try
                {
                    areaDAO.SaveCollect(collectedIds, con);
                    business.Commit();
                    result = true;
                }
                catch (Exception)
                {
                    // Any exception from SaveCollect or Commit rolls back and yields false;
                    // exceptions from GetConnection or Open happen before the try and still
                    // propagate.
                    business.Rollback();
                    result = false;
                }
                finally
                {
                    // Dispose runs on both the committed and the rolled-back path.
                    business.Dispose();
                }
            }

            return result;
        }

        /// <summary>
        /// 找出地址信息
        /// </summary>
        /// <param name="ids">id集合</param>
        /// <returns>地址信息</returns>
        public List<AreaModel> FindById(List<string> ids)
        {
            using (DbConnection con = GetConnection())
            {
                if (con.State != ConnectionState.Open)
                {
                    con.Open();
                }
                return this.areaDAO.FindById(ids, con);
            }
        }
    }
}
