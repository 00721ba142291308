/*
 * Queues batches of terminal state strings and sends each batch to the database service in a
 * single SetState call from one background thread. Start_Block cuts the input into groups of ten
 * with FilterList and passes each to Start. Start enqueues under a lock on the queue and creates a
 * worker only when none is running and no thread object is held. The worker wakes every 200 ms,
 * takes one batch, logs its entries and sends it. Stop aborts the thread, then clears qThread and
 * IsRunning so a later Start can create a fresh worker; the service client is built from
 * UrlDBService on first use and cached.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Net;
using System.Threading;
using RendaDex.Media.Constant;
using RendaDex.Media.Server.PluginManager.Memory;
using DBServiceClient.DBClient;
namespace RendaDex.Media.Server.PluginManager.Memory
{
    public static class QUpdateOnline
    {
        private static Queue<string[]> QList = new Queue<string[]>();
        /// <summary>
        /// At 5000 waiting batches new ones are dropped without notice.
        /// </summary>
        private static int MaxCount = 5000;
        private static Thread qThread = null;
        private static bool IsRunning = false;
        private static DBService _db;

        /// <summary>
        /// Consecutive groups of ten in input order: 23 entries give batches of 10, 10 and 3, and
        /// empty input gives none.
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
            try
            {
                PlayersPool.nlog.Debug("QUpdateOnline.Start ===={0}", QList.Count);
                // The size check, the enqueue and the IsRunning test happen under one lock, so
                // among concurrent callers only the first that finds IsRunning false goes on to
                // create a thread.
                lock (QList)
                {
                    if (QList.Count >= MaxCount)
                    {
                        return;
                    }
                    QList.Enqueue(items);
                    if (IsRunning)
                    {
                        return;
                    }
                    IsRunning = true;
                }
                // A worker is created only if qThread is also null; Stop resets both it and
                // IsRunning.
                if (qThread == null)
                {
                    PlayersPool.nlog.Debug("QUpdateOnline.qThread ===>>>执行了一次");
                    qThread = new Thread(CB_ClearItems);
                    qThread.SetApartmentState(ApartmentState.STA);
                    qThread.IsBackground = true;
                    qThread.Start();
                }
            }
            catch (Exception ex)
            {
                NTrace.LogAppError("Server", ex);
            }
        }

        public static void Start_Block(string[] items)
        {
            var list = FilterList(items);
            PlayersPool.nlog.Debug("QUpdateOnline.Start_Block ====>{0}", list.Count);
            for (int i = 0; i < list.Count; i++)
            {
                Start(list[i].ToArray());
            }
        }

        /// <summary>
        /// Even the early return for an idle queue passes through finally, which nulls qThread and
        /// clears IsRunning. Exceptions from Abort or Join are swallowed, and Thread.Abort works
        /// only on .NET Framework.
        /// </summary>
        public static void Stop()
        {
            try
            {
                lock (QList)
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
                qThread = null;
                lock (QList)
                {
                    IsRunning = false;
                }
            }
        }

        private static void CB_ClearItems(object args)
        {
            try
            {
                PlayersPool.nlog.Debug("QUpdateOnline.CB_ClearItems Started");
                PlayersPool.nlog.Debug("QUpdateOnline.CB_ClearItems while(true) start=====>{0}", QList.Count);
                while (true)
                {
                    Thread.Sleep(200);
                    string[] value = null;
                    lock (QList)
                    {
                        if (QList.Count > 0)
                        {
                            value = QList.Dequeue();
                        }
                    }
                    if (value != null)
                    {
                        // Empty arrays are skipped; null elements inside a non-empty batch are
                        // still sent.
                        if (value.Length != 0)
                        {
                            PlayersPool.nlog.Debug("QUpdateOnline.CB_ClearItems while(true) start2=====>{0}", QList.Count);
                                try
                                {
                                    for (int i = 0; i < value.Length; i++)
                                    {
                                        PlayersPool.nlog.Debug("i=" + i + ";val=" + value[i]);
                                    }
                                    // One service call per batch of up to ten entries; if it
                                    // throws, the batch is lost and the loop moves on to the next.
                                    DB.SetState(value);
                                }
                                catch (ThreadAbortException)
                                {
                                    // The runtime rethrows ThreadAbortException at the end of this
                                    // catch, so the outer handler also runs and the worker ends.
                                    NTrace.LogAppError("Server", "QUpdateOnline ThreadAbortException");
                                }
                                catch (WebException)
                                {
                                    // WebException and other failures are logged only by a fixed
                                    // message, without the exception details.
                                    NTrace.LogAppError("Server", "QUpdateOnline WebException");
                                }
                                catch
                                {
                                    NTrace.LogAppError("Server", "QUpdateOnline inner");
                                }               
                        }
                    }
                }
            }
            catch (ThreadAbortException)
            {
                NTrace.LogAppError("Server", "QUpdateOnline ThreadAbortException while(true)1");
            }
            catch (Exception e)
            {
                NTrace.LogAppError("Server", "QUpdateOnline ThreadAbortException while(true)2");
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
