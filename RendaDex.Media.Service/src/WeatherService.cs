/*
 * Stores and queries the forecast rows kept per city, opening a connection for each call and
 * putting writes inside a repeatable-read transaction. The change and issue-time checks look only
 * at the first row FindByCityId returns. They give false or DateTime.MinValue when a city has no
 * rows.
 */
using System;
using System.Collections.Generic;
using RendaDex.Media.Model.SecondaryDB;
using System.Data.Common;
using System.Data;
using RendaDex.Media.IDAO;

namespace RendaDex.Media.Service
{
    public class WeatherService : BaseService
    {
        private IWeatherDAO weatherDAO;

        public WeatherService()
        {
            weatherDAO = GetDAO("WeatherDAO") as IWeatherDAO;
        }

        public bool Add(List<List<WeatherModel>> models)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                using (DbTransaction transaction = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // The nested lists go to the DAO in one call, and the transaction is committed
                    // only if AddRange returns without an exception.
                    weatherDAO.AddRange(models, conn);
                    transaction.Commit();
                    return true;
                }
            }
        }

        public bool DeleteByCityId(string id)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                using (DbTransaction transaction = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    weatherDAO.DeleteByCityId(id, conn);
                    transaction.Commit();
                    return true;
                }
            }
        }

        public List<WeatherModel> FindByCityId(string id)
        {
            // This overload and FindIssueTimeByCityId both reach the DAO with deviceId null.
            return FindByCityId(id, null);
        }

        public List<WeatherModel> FindByCityId(string id, string deviceId)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                return weatherDAO.FindByCityId(id, conn, deviceId);
            }
        }

        public bool IsWeatherChanged(string id, DateTime collectTime)
        {
            return IsWeatherChanged(id, collectTime, null);
        }

        public bool IsWeatherChanged(string id, DateTime collectTime, string deviceId)
        {
            List<WeatherModel> models = FindByCityId(id, deviceId);
            // Only the first row's CollectTime is compared. With the first row stored at 08:00, a
            // given 08:00 yields false and 09:00 yields true; no rows yields false.
            if (models.Count > 0)
            {
                if (collectTime != models[0].CollectTime)
                {
                    return true;
                }
            }
            return false;
        }

        public DateTime FindIssueTimeByCityId(string id)
        {
            List<WeatherModel> models = FindByCityId(id);
            // A null or empty result returns DateTime.MinValue; otherwise the first row's
            // IssueTime is returned.
            if (models != null && models.Count > 0)
            {
                return models[0].IssueTime;
            }
            return DateTime.MinValue;
        }

        public List<WeatherModel> LoadAll()
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                // No city or device id is passed to the DAO here.
                return weatherDAO.LoadAll(conn);
            }
        }
    }

}
