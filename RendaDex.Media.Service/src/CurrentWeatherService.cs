/*
 * Stores and queries the current-weather record kept per city, opening a new connection for each
 * call and running writes inside a repeatable-read transaction. Add replaces any earlier record
 * for the same city, while AddRange inserts a batch as given. The change and issue-time checks
 * build on FindByCityId, so they see whatever the DAO returns for that city and optional device
 * id.
 */
using System;
using System.Collections.Generic;
using RendaDex.Media.Model.SecondaryDB;
using System.Data.Common;
using System.Data;
using RendaDex.Media.IDAO;

namespace RendaDex.Media.Service
{
    public class CurrentWeatherService : BaseService
    {
        /// <summary>
        /// Looked up by name from BaseService in the constructor; the as cast leaves it null if the
        /// registered object is not an ICurrentWeatherDAO.
        /// </summary>
        private ICurrentWeatherDAO currentWeatherDAO;

        public CurrentWeatherService()
        {
            currentWeatherDAO = GetDAO("CurrentWeatherDAO") as ICurrentWeatherDAO;
        }

        public List<CurrentWeatherModel> LoadAll()
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                return currentWeatherDAO.LoadAll(conn);
            }
        }

        public bool Add(CurrentWeatherModel model)
        {
            // The id is set before any database work, so the caller's model carries the new id
            // even if the transaction later fails.
            model.Id = NewID();
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                using (DbTransaction transaction = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // 如果相同地区有当前天气则先删除
                    currentWeatherDAO.DeleteByCityID(model.CityId, conn);
                    // The delete and the insert share one transaction. If an exception is thrown
                    // before Commit, the transaction is disposed uncommitted, so the old record
                    // for the city is not removed without the new one being added.
                    currentWeatherDAO.Add(model, conn);
                    transaction.Commit();
                    return true;
                }
            }
        }

        public bool AddRange(List<CurrentWeatherModel> models)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                using (DbTransaction transaction = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // Unlike Add, this assigns no ids and removes no existing city records.
                    currentWeatherDAO.AddRange(models, conn);
                    transaction.Commit();
                    return true;
                }
            }
        }

        public CurrentWeatherModel FindByCityId(string id)
        {
            // This overload and FindIssueTimeByCityId both reach the DAO with deviceId null.
            return this.FindByCityId(id, null);
        }

        public CurrentWeatherModel FindByCityId(string id, string deviceId)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                CurrentWeatherModel model = currentWeatherDAO.FindByCityId(id, conn, deviceId);
                return model;
            }
        }

        public bool IsCurrentWeatherChanged(string id, DateTime collectTime)
        {
            return this.IsCurrentWeatherChanged(id, collectTime, null);
        }

        public bool IsCurrentWeatherChanged(string id, DateTime collectTime, string deviceId)
        {
            CurrentWeatherModel model = this.FindByCityId(id, deviceId);
            if (model != null)
            {
                // Returns true only when a record exists and its CollectTime differs. For example,
                // a stored 10:00 compared with a given 10:30 gives true, while no stored record
                // gives false.
                if (collectTime != model.CollectTime)
                {
                    return true;
                }
            }
            return false;
        }

        public DateTime FindIssueTimeByCityId(string id)
        {
            CurrentWeatherModel model = FindByCityId(id);
            if (model != null)
            {
                return model.IssueTime;
            }
            // DateTime.MinValue signals that the city has no current-weather record.
            return DateTime.MinValue;
        }
    }

}
