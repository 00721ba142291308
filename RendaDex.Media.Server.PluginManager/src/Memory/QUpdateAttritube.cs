/*
 * Queues batches of terminal IDs and, on one background thread, clears the PlayerProgramInfo and
 * PlayerDownloadInfo attributes of each ID through the database service. Start_Block cuts an ID
 * array into groups of ten with FilterList and hands each group to Start. Start enqueues under a
 * lock on the queue and starts a worker when IsRunning is false. The worker polls the queue every
 * 200 ms until Stop aborts it, and IsRunning, guarded by the same lock, records whether a worker
 * exists. UrlDBService must be set before the first batch is processed, since the service client
 * is created once and cached.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Threading;
using RendaDex.Media.Constant;
using RendaDex.Media.Server.PluginManager.Memory;
using DBServiceClient.DBClient;
namespace RendaDex.Media.Server.PluginManager.Memory
{
    /// <summary>
    /// 更新数据库终端属性
    /// </summary>
    public static class QUpdateAttritube
    {
        private static Queue<string[]> QUList = new Queue<string[]>();
        /// <summary>
        /// Once 5000 batches are waiting, further batches are dropped without notice.
        /// </summary>
        private static int MaxCount = 5000;
        private static Thread qThread = null;
        private static bool IsRunning = false;
        private static DBService _db;

        /// <summary>
        /// Splits items into consecutive groups of ten, keeping order: 25 IDs give groups of 10, 10
        /// and 5, 20 IDs give exactly two groups, and an empty array gives an empty list.
        /// </summary>
        public static List<List<string>> FilterList(string[] items)
        {
            var resultQ = new List<List<string>>();
            int itemCount = 10;
            int rest = items.Length % itemCount;
            int factit = items.Length / itemCount;
            for (int i = 0; i < factit; i++)
            {
                List<string> mac = new List<string>();
                for (int j = i * itemCount; j < itemCount * (i + 1); j++)
                {
                    mac.Add(items[j]);
                }
                resultQ.Add(mac);
            }
            if (rest != 0)
            {
                List<string> mac = new List<string>();
                for (int j = factit * itemCount; j < items.Length; j++)
                {
                    mac.Add(items[j]);
                }
                resultQ.Add(mac);
            }
            return resultQ;
        }

        public static void Start(string[] items)
        {
            PlayersPool.nlog.Debug("Queue_SetAttribute.Start");
            // The enqueue and the IsRunning check share one lock, so of several concurrent callers
            // only one sees IsRunning false and starts a thread; the rest only enqueue.
            lock (QUList)
            {
                if (QUList.Count >= MaxCount)
                {
                    return;
                }
                QUList.Enqueue(items);
                if (IsRunning)
                {
                    return;
                }
                IsRunning = true;
            }
            PlayersPool.nlog.Debug("Queue_SetAttribute.Start====>{0}", QUList.Count);
            PlayersPool.nlog.Debug("Queue_SetAttribute.qThread 执行了一次");
            qThread = new Thread(CB_ClearItems);
            qThread.SetApartmentState(ApartmentState.STA);
            // A background thread does not keep the process alive at exit.
            qThread.IsBackground = true;
            qThread.Start();
        }

        public static void Start_Block(string[] items)
        {
            var list = FilterList(items);
            PlayersPool.nlog.Debug("QUpdateAttritube.Start_Block ===={0}", list.Count);
            for (int i = 0; i < list.Count; i++)
            {
                Start(list[i].ToArray());
            }
        }

        /// <summary>
        /// When no worker is running it returns early, though the finally block still sets
        /// IsRunning false; otherwise it aborts the worker and waits for it to end. Thread.Abort is
        /// supported only on .NET Framework. Any exception is swallowed.
        /// </summary>
        public static void Stop()
        {
            try
            {
                lock (QUList)
                {
                    if (!IsRunning)
                    {
                        return;
                    }
                }
                qThread.Abort();
                qThread.Join();
            }
            catch (ThreadAbortException)
            {

            }
            catch
            {
            }
            finally
            {
                lock (QUList)
                {
                    IsRunning = false;
                }
            }
        }

        private static void CB_ClearItems(object args)
        {
            try
            {
                PlayersPool.nlog.Debug("QUpdateAttritube.CB_ClearItems start ===={0}", QUList.Count);
                while (true)
                {
                    // Because each pass sleeps 200 ms, at most five batches per second are taken,
                    // which is about 50 IDs per second with full batches, before service time.
                    Thread.Sleep(200);
                    string[] value = null;
                    lock (QUList)
                    {
                        if (QUList.Count > 0)
                        {
                            value = QUList.Dequeue();
                        }
                    }
                    if (value != null)
                    {
                        if (value.Length != 0)
                        {
                            // Batches whose first ID is null or empty are discarded whole.
                            if (!string.IsNullOrEmpty(value[0]))
                            {
                                PlayersPool.nlog.Debug("QUpdateAttritube.while(true) start2 ===={0}", QUList.Count);
                                try
                                {
                                    // An exception on one ID abandons the rest of that batch but
                                    // not the loop.
                                    for (int i = 0; i < value.Length; i++)
                                    {
                                        DB.UpdateAttributes(value[i], new string[] { "PlayerProgramInfo", "PlayerDownloadInfo" }, new string[] { "", "" });
                                    }
                                }
                                catch (ThreadAbortException)
                                {
                                    // The runtime rethrows ThreadAbortException at the end of this
                                    // catch, so the outer handler also logs and the worker ends.
                                    NTrace.LogAppError("Server", "QUpdateAttritube ThreadAbortException");
                                }
                                catch (Exception e)
                                {
                                    NTrace.LogAppError("Server", "QUpdateAttritube inner");
                                    NTrace.LogAppError("Server", e);
                                }
                            }
                        }
                    }
                }
            }
            catch (ThreadAbortException)
            {
                NTrace.LogAppError("Server", "QUpdateAttritube while(true)1 ThreadAbortException");
            }
            catch (Exception e)
            {
                NTrace.LogAppError("Server", "QUpdateAttritube while(true)2 ThreadAbortException");
                NTrace.LogAppError("Server", e);
            }
        }

        #region 属性
        /// <summary>
        /// Read only when the cached client is first created.
        /// </summary>
        public static string UrlDBService { get; set; }
        private static DBService DB
        {
            get
            {
                if (_db == null)
                {
                    _db = new DBService();
                    _db.Url = UrlDBService;
                }
                return _db;
            }
        }
        #endregion 属性
    }
}
