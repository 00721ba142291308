/*
 * Forwards ticket and queue record calls to the queue engine, opening and disposing a connection
 * for each. It covers the waiting count for a service type, taking a ticket with an ID card number
 * and name, and the current and history records for a window number.
 */
using System.Collections.Generic;

using Queue.Helper;

namespace RendaDex.Media.Service
{
    using Queue.Engine.API;

    public class QueueRecordService : BaseService
    {
        public int GetWaitPersionCount(string typeID)
        {
            using (AppEngineWCF queueEngine = BaseService.QueueEngine)
            {
                int iresult= queueEngine.QueueRecordService_GetWaitPersionByTypeID(typeID);
                return iresult;

            }
        }

        /// <summary>
        /// idCardNo and cardName reach the engine unchanged. The returned record is whatever the
        /// engine creates.
        /// </summary>
        public queuerecord TakeTicket(string typeID,string idCardNo,string cardName)
        {
            using (AppEngineWCF queueEngine = BaseService.QueueEngine)
            {
                queuerecord record= queueEngine.QueueRecordService_TakeTicket(typeID,idCardNo,cardName);
                return record;

            }
        }

        public List<queuerecord> GetRecordByWinNumber(string winNumber)
        {
            using (AppEngineWCF queueEngine = BaseService.QueueEngine)
            {

                return queueEngine.QueueRecordService_GetRecordByWinNumber(winNumber);

            }
        }

        /// <summary>
        /// Reads from queuerecordhis, the history records that EvaluateService updates, not from
        /// the current queuerecord entries.
        /// </summary>
        public List<queuerecordhis> GetRecordHisByWinNumber(string winNumber)
        {
            using (AppEngineWCF queueEngine = BaseService.QueueEngine)
            {

                return queueEngine.QueueRecordHisService_GetRecordHisByWinNumber(winNumber);

            }
        }



    }
}
