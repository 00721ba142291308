/*
 * Takes a test ticket for a service type at the given time and returns the new record the queue
 * engine creates.
 */
using System;

using Queue.Helper;

namespace RendaDex.Media.Service
{
    using Queue.Engine.API;

    public class QueueDebugService : BaseService
    {
        public queuerecord TakeTicketTest(string typeID, DateTime takeTime)
        {
            using (AppEngineWCF queueEngine = BaseService.QueueEngine)
            {
                queuerecord record = queueEngine.QueueRecordService_TakeTicketTest(typeID, takeTime);
                return record;
                
            }
        }
    }
}
