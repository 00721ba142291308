/*
 * Passes statistics queries to the queue engine, and each call opens and disposes its own
 * connection. There are three groups of calls. The first is paged history records plus a count
 * that takes the same filter. The second is customer statistics in five groupings named year,
 * month, day, weekday and time, over a start and end time. The third is server and window
 * statistics limited to the listed servers or windows. No arguments are checked or changed at this
 * layer.
 */
using System;
using System.Collections.Generic;

using Queue.Helper;

namespace RendaDex.Media.Service
{
    using Queue.Engine.API;

    public class QueueStatisticsService : BaseService
    {
        /// <summary>
        /// Takes the same start, limit, sort, direction and filter inputs as the monitoring list
        /// methods, and they are forwarded unchanged.
        /// </summary>
        public List<QueueRecordHisModel> GetQueueRecordHis(int start, int limit, string sort, string direction, string filter)
        {
            using (AppEngineWCF queueEngine = BaseService.QueueEngine)
            {
                return queueEngine.StatisticsService_QueueRecordHis(start, limit, sort, direction, filter);
                
            }
        }

        /// <summary>
        /// Give this the same filter as GetQueueRecordHis so the total matches the rows being
        /// paged.
        /// </summary>
        public int GetQueueRecordHisCount( string filter)
        {
            using (AppEngineWCF queueEngine = BaseService.QueueEngine)
            {
                return queueEngine.StatisticsService_GetQueueRecordHisCount( filter);
                
            }
        }

        /// <summary>
        /// startTime and endTime go to the engine as given. Nothing here checks that start comes
        /// before end.
        /// </summary>
        public List<CommonStatisticModel> CustomerYear(DateTime startTime, DateTime endTime)
        {
            using (AppEngineWCF queueEngine = BaseService.QueueEngine)
            {
                return queueEngine.StatisticsService_CustomerYear(startTime, endTime);

            }
        }

        /// <summary>
        /// Takes the same inputs as CustomerYear. Only the engine call differs, and the other
        /// customer methods follow the same pattern.
        /// </summary>
        public List<CommonStatisticModel> CustomerMonth(DateTime startTime, DateTime endTime)
        {
            using (AppEngineWCF queueEngine = BaseService.QueueEngine)
            {
                return queueEngine.StatisticsService_CustomerMonth(startTime, endTime);

            }
        }

        public List<CommonStatisticModel> CustomerDay(DateTime startTime, DateTime endTime)
        {
            using (AppEngineWCF queueEngine = BaseService.QueueEngine)
            {
                return queueEngine.StatisticsService_CustomerDay(startTime, endTime);

            }
        }

        public List<CommonStatisticModel> CustomerWeekday(DateTime startTime, DateTime endTime)
        {
            using (AppEngineWCF queueEngine = BaseService.QueueEngine)
            {
                return queueEngine.StatisticsService_CustomerWeekday(startTime, endTime);

            }
        }

        public List<CommonStatisticModel> CustomerTime(DateTime startTime, DateTime endTime)
        {
            using (AppEngineWCF queueEngine = BaseService.QueueEngine)
            {
                return queueEngine.StatisticsService_CustomerTime(startTime, endTime);

            }
        }



        /// <summary>
        /// servers reaches the engine unchanged. A null or empty list is not handled here, so the
        /// engine decides what it means.
        /// </summary>
        public List<ServerStatisticModel> ServerYear(DateTime startTime, DateTime endTime, List<string> servers)
        {
            using (AppEngineWCF queueEngine = BaseService.QueueEngine)
            {
                return queueEngine.StatisticsService_ServerYear(startTime, endTime, servers);

            }
        }

        /// <summary>
        /// Uses the same range and server list as ServerYear, grouped by the engine's month call.
        /// </summary>
        public List<ServerStatisticModel> ServerMonth(DateTime startTime, DateTime endTime, List<string> servers)
        {
            using (AppEngineWCF queueEngine = BaseService.QueueEngine)
            {
                return queueEngine.StatisticsService_ServerMonth(startTime, endTime, servers);

            }
        }

        /// <summary>
        /// Uses the same inputs as the other server methods, with the engine's day grouping.
        /// </summary>
        public List<ServerStatisticModel> ServerDay(DateTime startTime, DateTime endTime, List<string> servers)
        {
            using (AppEngineWCF queueEngine = BaseService.QueueEngine)
            {
                return queueEngine.StatisticsService_ServerDay(startTime, endTime, servers);

            }
        }

        /// <summary>
        /// Uses the same inputs again, with the engine's weekday grouping.
        /// </summary>
        public List<ServerStatisticModel> ServerWeekday(DateTime startTime, DateTime endTime, List<string> servers)
        {
            using (AppEngineWCF queueEngine = BaseService.QueueEngine)
            {
                return queueEngine.StatisticsService_ServerWeekday(startTime, endTime, servers);

            }
        }

        /// <summary>
        /// Uses the same inputs again, with the engine's time grouping.
        /// </summary>
        public List<ServerStatisticModel> ServerTime(DateTime startTime, DateTime endTime, List<string> servers)
        {
            using (AppEngineWCF queueEngine = BaseService.QueueEngine)
            {
                return queueEngine.StatisticsService_ServerTime(startTime, endTime, servers);

            }
        }



        /// <summary>
        /// windows is forwarded unchanged, just as servers is in the server methods.
        /// </summary>
        public List<WindowStatisticModel> WindowCount(DateTime startTime, DateTime endTime, List<string> windows)
        {
            using (AppEngineWCF queueEngine = BaseService.QueueEngine)
            {
                return queueEngine.StatisticsService_WindowCount(startTime, endTime, windows);

            }
        }

        /// <summary>
        /// Takes the same inputs as WindowCount but calls the engine's WindowTime query.
        /// </summary>
        public List<WindowStatisticModel> WindowTime(DateTime startTime, DateTime endTime, List<string> windows)
        {
            using (AppEngineWCF queueEngine = BaseService.QueueEngine)
            {
                return queueEngine.StatisticsService_WindowTime(startTime, endTime, windows);

            }
        }

    }
}
