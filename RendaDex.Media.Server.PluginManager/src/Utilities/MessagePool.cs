/*
 * Keeps messages under case-insensitive keys so that a consumer can work through them as a queue.
 * Push stores or replaces a message. GetOne blocks while the pool is empty and then returns some
 * entry whose LastAccessTime is more than 3 s in the past. The consumer then either removes that
 * entry with Fetch or postpones it with DelayMessage. GetOne marks nothing, so it returns the same
 * message again until one of those two is called. A one-slot semaphore guards the table, a
 * manual-reset event tracks whether the table holds anything, and a background loop drops expired
 * entries every scanInterval seconds.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Collections;
using NLog;

namespace RendaDex.Media.Server.PluginManager.Utilities
{
    public class MessagePool
    {
        private static Logger nlog = LogManager.GetCurrentClassLogger();

        private int scanInterval = 60;
        private Semaphore messagesAccessSemaphore = new Semaphore(1, 1);
        /// <summary>
        /// 所有的对象集合
        /// </summary>
        private Hashtable messages = new Hashtable();
        /// <summary>
        /// Set by Push and reset once the table is empty, so GetOne waits instead of spinning over
        /// an empty pool.
        /// </summary>
        private ManualResetEvent noMessageEvent = new ManualResetEvent(false);

        public MessagePool(int scanInterval)
        {
            this.scanInterval = scanInterval;
            // Starts a scan loop that never returns and keeps a thread-pool thread.
            ThreadPool.QueueUserWorkItem(new WaitCallback(CleanScan));
        }

        public DataTable Messages
        {
            get
            {
                DataTable dt = new DataTable();
                dt.Columns.Add("Key", typeof(string));
                dt.Columns.Add("CreateTime", typeof(string));
                dt.Columns.Add("LastAccessTime", typeof(string));
                dt.Columns.Add("Expiration", typeof(string));

                MessageMeta message; DataRow r;

                // Taken before the try, so the finally only releases a slot that this call holds.
                messagesAccessSemaphore.WaitOne();
                try
                {
                    foreach (DictionaryEntry o in messages)
                    {
                        message = o.Value as MessageMeta;

                        r = dt.NewRow();

                        r[0] = o.Key.ToString();
                        r[1] = message.CreateTime.ToString("yyyy-MM-dd HH:mm:ss");
                        r[2] = message.LastAccessTime.ToString("yyyy-MM-dd HH:mm:ss");
                        r[3] = message.Expiration.ToString("yyyy-MM-dd HH:mm:ss");

                        dt.Rows.Add(r);
                    }
                }
                finally
                {
                    messagesAccessSemaphore.Release(1);
                }

                return dt;
            }
        }

        public object Fetch(string key)
        {
            try
            {
                messagesAccessSemaphore.WaitOne();

                // Keys are lower-cased on every entry point, so "Abc" and "abc" reach the same
                // message. A missing key, a stored null message and a null key (whose exception is
                // swallowed) all give null.
                key = key.ToLower();

                if (!messages.ContainsKey(key))
                {
                    return null;
                }

                object o = messages[key];

                messages.Remove(key);

                if (messages.Count == 0)
                {
                    // Resetting when the last message leaves makes the next GetOne block until a
                    // Push.
                    noMessageEvent.Reset();
                }

                MessageMeta message = o as MessageMeta;

                if (message == null)
                {
                    return null;
                }
                return message.Message;
            }
            catch
            {
                return null;
            }
            finally
            {
                messagesAccessSemaphore.Release(1);
            }
        }

        public void Push(string key, object message, int expiredSeconds)
        {
            try
            {
                messagesAccessSemaphore.WaitOne();

                if (expiredSeconds <= 0)
                {
                    // For example, Push(k, m, 0) stores a message that expires 600 s later.
                    expiredSeconds = 600;
                }

                key = key.ToLower();

                MessageMeta item = new MessageMeta();
                item.Key = key;
                item.Message = message;
                item.Expiration = DateTime.Now.AddSeconds(expiredSeconds);
                // MinValue makes a new message eligible for GetOne at once. Pushing an existing
                // key replaces it with a fresh entry, including a new CreateTime.
                item.LastAccessTime = DateTime.MinValue;
                messages[key] = item;

                // Set after every Push, even a replacement, so any waiting GetOne wakes.
                noMessageEvent.Set();
            }
            catch
            {

            }
            finally
            {
                messagesAccessSemaphore.Release(1);
            }
        }

        public MessageMeta GetOne()
        {
            try
            {
                // Waits before taking the semaphore, so Push can still get in and set the event.
                noMessageEvent.WaitOne();

                messagesAccessSemaphore.WaitOne();

                // Hashtable order is unspecified, so the eligible message returned is not
                // necessarily the oldest.
                foreach (DictionaryEntry de in messages)
                {
                    MessageMeta message = de.Value as MessageMeta;
                    //找到一个3秒没有被访问的消息
                    if (message != null)
                    {
                        // LastAccessTime works as a not-before mark: the message becomes eligible
                        // once Now is 3 s past it.
                        if (message.LastAccessTime.AddSeconds(3) < DateTime.Now)
                        {
                            return message;
                        }
                    }
                }

                // Returns null while every message is held back; the event stays set, so callers
                // come back here at once and must pace themselves.
                return null;
            }
            catch
            {
                return null;
            }
            finally
            {
                messagesAccessSemaphore.Release(1);
            }
        }

        /// <summary>
        /// Holds the message back from GetOne for the given seconds from now (plus GetOne's 3 s)
        /// and moves its Expiration as many seconds later.
        /// </summary>
        public void DelayMessage(string key, int seconds)
        {
            try
            {
                messagesAccessSemaphore.WaitOne();

                key = key.ToLower();
                object o = messages[key];

                MessageMeta message = o as MessageMeta;

                // A key that is not in the pool leaves everything unchanged.
                if (message != null)
                {
                    message.LastAccessTime = DateTime.Now.AddSeconds(seconds);
                    message.Expiration = message.Expiration.AddSeconds(seconds);
                }
            }
            catch
            {

            }
            finally
            {
                messagesAccessSemaphore.Release(1);
            }
        }

        public class MessageMeta
        {
            private string key;

            public string Key
            {
                get { return key; }
                set { key = value; }
            }

            private DateTime expiration;
            /// <summary>
            /// 过期时间
            /// </summary>
            public DateTime Expiration
            {
                get { return expiration; }
                set { expiration = value; }
            }

            private object message;

            public object Message
            {
                get { return message; }
                set { message = value; }
            }

            /// <summary>
            /// Stays at DateTime.MinValue from Push until DelayMessage moves it.
            /// </summary>
            private DateTime lastAccessTime;

            public DateTime LastAccessTime
            {
                get { return lastAccessTime; }
                set { lastAccessTime = value; }
            }

            /// <summary>
            /// Set when the entry is built, so a replaced message gets a new CreateTime.
            /// </summary>
            private DateTime createTime = DateTime.Now;

            public DateTime CreateTime
            {
                get { return createTime; }
            }
        }

        /// <summary>
        /// 定时扫描，清理过期的消息
        /// </summary>
        /// <param name="state"></param>
        private void CleanScan(object state)
        {
            while (true)
            {
                Thread.Sleep(this.scanInterval * 1000);//毫秒

                try
                {
                    messagesAccessSemaphore.WaitOne();

                    //要清理的Key集合
                    List<object> clearKeys = new List<object>();

                    MessageMeta msg;

                    foreach (DictionaryEntry o in messages)
                    {
                        msg = o.Value as MessageMeta;

                        // Each scan compares against Now, so a message that keeps being delayed
                        // still expires once its moved Expiration passes.
                        if (msg == null || (msg.Expiration < DateTime.Now))
                        {
                            clearKeys.Add(o.Key);
                            continue;
                        }
                    }
                    foreach (object k in clearKeys)
                    {
                        messages.Remove(k);
                    }

                    // Keeps the event in step with the table so GetOne does not wake to an empty
                    // pool.
                    if (messages.Count == 0)
                    {
                        noMessageEvent.Reset();
                    }
                }
                catch
                {

                }
                finally
                {
                    messagesAccessSemaphore.Release(1);
                }
            }
        }
    }
}
