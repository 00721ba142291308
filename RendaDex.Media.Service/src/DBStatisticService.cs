/*
 * Runs statistic aggregation jobs and read-only statistic queries over player logs, handing each
 * to IStatisticDAO on its own connection. The two aggregation methods pass a TimeSpan to
 * GetConnection, while every query method uses the parameterless overload. Before hourly
 * aggregation, ILogsDAO is asked to create the log tables it reads from. Paged queries run a count
 * query and then a page query on the same connection, so the caller gets both the rows and the
 * total. None of these methods opens a transaction.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data;
using RendaDex.Media.Model;
using RendaDex.Media.Model.DB;
using RendaDex.Media.IDAO;

namespace RendaDex.Media.Service
{
    public class DBStatisticService : BaseService
    {
        /// <summary>
        /// dao serves the aggregation and report queries; daoLog is used only to name and create
        /// log tables.
        /// </summary>
        private IStatisticDAO dao;
        private ILogsDAO daoLog;

        public DBStatisticService()
        {
            // A direct cast throws InvalidCastException here when GetDAO returns an object of
            // another type; a null result passes through.
            dao = (IStatisticDAO)GetDAO("StatisticDAO");
            daoLog = (ILogsDAO)GetDAO("LogsDAO");
        }

        public int Statistic_Hour(DateTime start, DateTime end)
        {
            // The hourly job passes a one-hour TimeSpan, twice the 30 minutes Statistic_Day
            // passes.
            using (DbConnection conn = GetConnection(new TimeSpan(1, 0, 0)))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }

                // Log tables are named from a date, so the tables for both start and end are
                // created before aggregation; when both dates give the same name, CreateTable is
                // called twice with it, and dates in between get no call here.
                string logtablename = daoLog.TableName(start);
                daoLog.CreateTable(logtablename, conn);
                logtablename = daoLog.TableName(end);
                daoLog.CreateTable(logtablename, conn);
                int count = 0;

                // The count is whatever the DAO's Statistic_Hour reports, returned unchanged.
                count = dao.Statistic_Hour(start, end, conn);

                return count;
            }
        }

        public int Statistic_Day(DateTime start, DateTime end)
        {
            using (DbConnection conn = GetConnection(new TimeSpan(0, 30, 0)))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }

                int count = 0;
                // Unlike Statistic_Hour, no log tables are created first; this runs against
                // whatever tables the DAO reads.
                count = dao.Statistic_Day(start, end, conn);

                return count;
            }
        }

        public List<StatisticsModel> Find_DayPage(List<String> deviceIds, DateTime startDate, DateTime endDate, string type, int start, int limit, out int totalCount)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }

                // totalCount comes from a separate count query with the same filters but without
                // start and limit, so it covers all matching rows while the list holds at most one
                // page.
                totalCount = dao.GetFindDayCount(deviceIds, startDate, endDate, type, conn);
                // start and limit go to the DAO unchanged as the page offset and size.
                return dao.FindDayPage(deviceIds, startDate, endDate, type, start, limit, conn);
            }
        }

        public List<StatisticsModel> Find_Day(List<String> deviceIds, DateTime start,DateTime end,string type)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }

                return dao.FindDay(deviceIds, start, end, type, conn);
            }
        }

        public List<StatisticsModel> Find_Hour(List<String> deviceIds, DateTime start, DateTime end, string type)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }

                return dao.FindHour(deviceIds, start, end, type, conn);
            }
        }

        public List<LogStatModel> StatPage(List<String> deviceIds, List<String> resources, DateTime startDate, DateTime endDate, int start, int limit, out int totalCount)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }

                // Same count-then-page order as Find_DayPage, here filtered by both device and
                // resource lists.
                totalCount = dao.GetStatCount(deviceIds, resources, startDate, endDate, conn);
                return dao.StatPage(deviceIds, resources, startDate, endDate, start, limit, conn);
            }
        }

        public List<LogStatModel> Stat(List<String> deviceIds, List<String> resources,DateTime startDate, DateTime endDate)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }

                return dao.Stat(deviceIds,resources,startDate,endDate,conn);
            }
        }

        public List<StatModel> StatItemType(List<string> deviceIds, DateTime startDate, DateTime endDate)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }

                return dao.StatItemType(deviceIds, startDate, endDate, conn);
            }
        }

        public List<StatModel> GetOnlineOffLineBaseData(List<string> deviceIds, DateTime i_day)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }

                // Takes a single day, i_day, rather than a start and end range.
                return dao.GetOnlineOffLineBaseData(deviceIds, i_day, conn);
            }
        }

        public List<StatModel> StatPlayerAction(List<string> deviceIds, DateTime startDate, DateTime endDate, string dataType, List<string> actionContents, string likeActionContent)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }

                // The exact actionContents list and the likeActionContent text are passed as
                // separate arguments.
                return dao.StatPlayerAction(deviceIds, startDate, endDate, dataType, actionContents, likeActionContent, conn);
            }
        }

        public List<StatModel> StatProgramSendLog(List<String> deviceIds, DateTime startDate, DateTime endDate, string dataType, List<String> accountList)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }

                return dao.StatProgramSendLog(deviceIds, startDate, endDate, dataType, accountList, conn);
            }
        }

        public List<StatModel> StatActionlog(DateTime startDate, DateTime endDate,string dataType, string account, string likeUserName)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }

                return dao.StatActionlog(startDate, endDate, dataType, account, likeUserName, conn);
            }
        }

        public List<ExtPlayerStatTreeNodeModel> GetStatPlayerGroup()
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }

                // Takes no filters and returns tree-node models; GetStatPlayerGroup2 below returns
                // flat StatModel rows instead.
                return dao.GetStatPlayerGroup(conn);
            }
        }

        public List<StatModel> GetStatPlayerGroup2()
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }

                return dao.GetStatPlayerGroup2(conn);
            }
        }
    }
}
