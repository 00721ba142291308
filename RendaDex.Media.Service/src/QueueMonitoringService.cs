/*
 * Serves live monitoring data from the queue engine, and each call opens and disposes its own
 * connection. The queue and window list methods pass paging, sort and filter through unchanged.
 * Each list has a count method that takes only the filter, so a caller can page the results.
 * GetGlobalMonitoring gathers ten summary figures into one dictionary.
 */
using System.Collections.Generic;

using Queue.Helper;

namespace RendaDex.Media.Service
{
    using Queue.Engine.API;

    public class QueueMonitoringService : BaseService
    {
        /// <summary>
        /// start, limit, sort and direction are not checked here, and their meaning is settled by
        /// the engine.
        /// </summary>
        public List<QueueMonitoringModel> GetQueueMonitoring(int start, int limit, string sort, string direction, string filter)
        {
            using (AppEngineWCF queueEngine = BaseService.QueueEngine)
            {
                return queueEngine.MonitoringService_GetQueueMonitoring(start, limit, sort, direction, filter);
                
            }
        }

        /// <summary>
        /// Pass the same filter string as the matching list call, or the total will not match the
        /// rows being paged.
        /// </summary>
        public int GetQueueMonitoringCount( string filter)
        {
            using (AppEngineWCF queueEngine = BaseService.QueueEngine)
            {
                return queueEngine.MonitoringService_GetQueueMonitoringCount( filter);
                
            }
        }

        public List<WindowMonitoringModel> GetWindowMonitoring(int start, int limit, string sort, string direction, string filter)
        {
            using (AppEngineWCF queueEngine = BaseService.QueueEngine)
            {
                return queueEngine.MonitoringService_GetWindowMonitoring(start, limit, sort, direction, filter);

            }
        }

        /// <summary>
        /// This is the window counterpart of GetQueueMonitoringCount, and it should get the same
        /// filter as GetWindowMonitoring.
        /// </summary>
        public int GetWindowMonitoringCount( string filter)
        {
            using (AppEngineWCF queueEngine = BaseService.QueueEngine)
            {
                return queueEngine.MonitoringService_GetWindowMonitoringCount( filter);
                
            }
        }


        /// <summary>
        /// Uses one connection for ten separate engine calls. The figures are read one after
        /// another, not as a single snapshot.
        /// </summary>
        public Dictionary<string, int> GetGlobalMonitoring()
        {
            Dictionary<string, int> dic = new Dictionary<string, int>();
            using (AppEngineWCF queueEngine = BaseService.QueueEngine)
            {
                // Callers look these figures up by their key strings. Dictionary.Add throws on a
                // repeated key, so each key may appear only once.
                dic.Add("TotalCount", queueEngine.MonitoringService_GetTotalCount());
                dic.Add("WaitingCount", queueEngine.MonitoringService_GetWaitingCount());
                dic.Add("CallingCount", queueEngine.MonitoringService_GetCallingCount());
                dic.Add("ProcessingCount", queueEngine.MonitoringService_GetProcessingCount());
                dic.Add("FinishedCount", queueEngine.MonitoringService_GetFinishedCount());
                dic.Add("TimeoutCount", queueEngine.MonitoringService_GetTimeoutCount());

                // The four time figures come back as int exactly as the engine returns them. No
                // unit conversion happens here.
                dic.Add("AvgWaitTime", queueEngine.MonitoringService_AvgWaitTime());
                dic.Add("MaxWaitTime", queueEngine.MonitoringService_MaxWaitTime());
                dic.Add("AvgProcessTime", queueEngine.MonitoringService_AvgProcessTime());
                dic.Add("MaxProcessTime", queueEngine.MonitoringService_MaxProcessTime());
            }
            return dic;
        }

    }
}
