/*
 * Adds player runtime records one at a time or as a list and computes runtime statistics for
 * devices over a time range, fetching the DAO by name with a direct cast on each call. Writes
 * commit in a RepeatableRead transaction before returning true, and a DAO exception propagates
 * instead of a false result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.Service
{
    /// <summary>
    /// 播放器统计服务
    /// </summary>
    public class PlayerRuntimeService : BaseService
    {
        /// <summary>
        /// 增加单条记录
        /// </summary>
        /// <param name="model">播放器统计信息模型</param>
        /// <returns></returns>
        public bool AddOne(PlayerRuntimeModel model)
        {
            // Only the single-record path checks its input: a null model or one without an Id
            // returns false before any DAO lookup or connection happens.
            if (model == null || string.IsNullOrEmpty(model.Id))
            {
                return false;
            }

            IPlayerRuntimeDAO ds = (IPlayerRuntimeDAO)GetDAO("PlayerRuntimeDAO");
            using (DbConnection cn = GetConnection())
            {
                if (cn.State != ConnectionState.Open)
                {
                    cn.Open();
                }
                using (DbTransaction trans = cn.BeginTransaction(IsolationLevel.RepeatableRead))
                {                    
                    ds.Add(model, cn);
                    trans.Commit();
                    return true;
                }
            }
        }

        /// <summary>
        /// 增加多条记录
        /// </summary>
        /// <param name="models">播放器统计信息模型列表</param>
        /// <returns></returns>
        public bool Add(List<PlayerRuntimeModel> models)
        {
            // The list is not checked for null or emptiness here and goes straight to the DAO.
            IPlayerRuntimeDAO ds = (IPlayerRuntimeDAO)GetDAO("PlayerRuntimeDAO");
            using (DbConnection cn = GetConnection())
            {
                if (cn.State != ConnectionState.Open)
                {
                    cn.Open();
                }
                using (DbTransaction trans = cn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    ds.Add(models, cn);
                    trans.Commit();
                    return true;
                }
            }
        }

        /// <summary>
        /// 统计播放器运行信息
        /// </summary>
        /// <param name="deviceIds">播放器Id</param>
        /// <param name="start">开始运行时间</param>
        /// <param name="end">结束运行时间</param>
        /// <returns></returns>
        public List<PlayerRuntimeResultModel> Statistics(List<string> deviceIds, DateTime start, DateTime end)
        {
            IPlayerRuntimeDAO ds = (IPlayerRuntimeDAO)GetDAO("PlayerRuntimeDAO");
            using (DbConnection cn = GetConnection())
            {
                if (cn.State != ConnectionState.Open)
                {
                    cn.Open();
                }
                // Read-only, so no transaction is opened.
                return ds.Statistics(deviceIds, start, end, cn);
            }
        }
    }
}
