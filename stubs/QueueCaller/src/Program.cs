// Stand-in for a window's caller (a device of the queue engine): it calls the next waiting
// ticket to a window or finishes the one being served there, through the queue engine stand-in,
// and prints the ticket number (nothing when there is none).
// Usage: QueueCaller.exe <connection string> call <window number> [staff account]
//        QueueCaller.exe <connection string> finish <window number>
using System;
using Queue.Engine.API;

namespace QueueCaller
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            using (var engine = new AppEngineWCF(args[0]))
            {
                var record = args[1] == "call"
                    ? engine.QueueRecordService_CallNext(args[2], args.Length > 3 ? args[3] : null)
                    : engine.QueueRecordService_Finish(args[2]);
                Console.WriteLine(record == null ? "" : record.Queue);
                return record == null ? 1 : 0;
            }
        }
    }
}
