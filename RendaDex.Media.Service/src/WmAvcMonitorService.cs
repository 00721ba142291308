/*
 * Manages the monitor records used for remote control: it lists, adds, modifies and removes them
 * through one DAO resolved by name in the constructor. Each method opens its own connection and
 * passes it to the DAO, and the three writes run in a RepeatableRead transaction on it. Add and
 * modify commit only when the DAO returns true. All three writes catch every exception, roll back
 * and return false, so callers get a boolean and never the cause.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB.WM;

namespace RendaDex.Media.Service
{
	/// <summary>
    /// 远程控制(监视器管理)服务
    /// </summary>
    public class WmAvcMonitorService:BaseService
    {
        /// <summary>
        /// Assigned once by the constructor and used by every method below.
        /// </summary>
        private IWmAvcMonitorDAO WmAvcMonitorDAO;
        public WmAvcMonitorService()
        {
            // The cast throws InvalidCastException if the object found under WmAvcMonitorDAO does
            // not implement IWmAvcMonitorDAO.
            WmAvcMonitorDAO = (IWmAvcMonitorDAO)GetDAO("WmAvcMonitorDAO");
        }


        /// <summary>
        /// 查询所有的监视器
        /// </summary>
        /// <param name="MonitorName">监视器名字</param>
        /// <param name="WardCode">病区ID</param>
        /// <returns></returns>
        public List<WmAvcMonitorModel> GetAllWmAvcMonitorInfo(string MonitorName, string WardCode)
        { 
             using (DbConnection sconn = GetConnection())
            {
                if (sconn.State != ConnectionState.Open)
                {
                    sconn.Open();
                }
                // MonitorName and WardCode are passed through unchanged with the open connection.
                return WmAvcMonitorDAO.GetAllWmAvcMonitorInfo(MonitorName, WardCode, sconn);
            }
        }

        /// <summary>
        /// 修改监视器对象
        /// </summary>
        /// <param name="model">监视器对象</param>
        /// <returns></returns>
        public bool ModifyWmAvcMonitor(WmAvcMonitorModel model)
        {
            using (DbConnection sconn = GetConnection())
            {
                if (sconn.State != ConnectionState.Open)
                {
                    sconn.Open();
                }
                using (DbTransaction tran = sconn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    try
                    {
                        bool result = WmAvcMonitorDAO.ModifyWmAvcMonitor(model,sconn);
                        // A false result and an exception both end in rollback and false, so
                        // callers cannot tell which one happened.
                        if (result)
                        {
                            tran.Commit();
                            return true;
                        }
                        else
                        {
                            tran.Rollback();
                            return false;
                        }
                    }
                    catch (Exception)
                    {
                        // No logging and no rethrow: the exception is dropped after the rollback.
                        tran.Rollback();
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// 添加监视器
        /// </summary>
        /// <param name="model">监视器对象</param>
        /// <returns></returns>
        public bool AddWmAvcMonitor(WmAvcMonitorModel model)
        {
            using (DbConnection sconn = GetConnection())
            {
                if (sconn.State != ConnectionState.Open)
                {
                    sconn.Open();
                }
                using (DbTransaction tran = sconn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    try
                    {
                        bool result = WmAvcMonitorDAO.AddWmAvcMonitor(model, sconn);
                        // Rolling back and returning early on false leaves Commit on the single
                        // success path.
                        if (!result)
                        {
                            tran.Rollback();
                            return false;
                        }
                        tran.Commit();
                        return true;
                    }
                    catch (Exception)
                    {
                        tran.Rollback();
                        return false;
                    }
                }
            }
        }
        

        /// <summary>
        /// 移除监视器
        /// </summary>
        /// <param name="Ids">监视器主键</param>
        /// <returns></returns>
        public bool RemoveWmAvcMonitor(List<string> Ids)
        {
            using (DbConnection sconn = GetConnection())
            {
                if (sconn.State != ConnectionState.Open)
                {
                    sconn.Open();
                }
                using (DbTransaction tran = sconn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    try
                    {
                        // Exceptions are handled the same way as adding. An exception rolls back the
                        // removal and returns false; otherwise the removal commits and true is
                        // returned.
                        bool result = WmAvcMonitorDAO.RemoveWmAvcMonitor(Ids, sconn);
                        // Commit runs whatever the DAO returns, since the result is not tested;
                        // only an exception leads to rollback and false.
                        tran.Commit();
                        return true;
                    }
                    catch (Exception)
                    {
                        tran.Rollback();
                        return false;
                    }
                }
            }
        }
    }
}
