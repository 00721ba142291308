/*
 * Keyed store of values that expire a set number of seconds after they were last added. A
 * background scan started by the constructor wakes every scanInterval seconds, drops expired
 * entries and reports their keys through OnConnectionClean. Every member reads or writes the table
 * only while holding one semaphore, and most of them swallow their own errors.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Data;
using System.Web;

namespace RendaDex.Media.Server.PluginManager.Utilities
{
    public class ConnectionSet<T> where T : class
    {
        /// <summary>
        /// Wraps each stored value with the time after which the cleanup scan removes it.
        /// </summary>
        private class ValueItem
        {
            private DateTime expiration;
            /// <summary>
            /// 过期时间
            /// </summary>
            public DateTime Expiration
            {
                get { return expiration; }
                set { expiration = value; }
            }

            public DateTime LastActive { get; set; }

            private T innerValue;
            public T InnerValue
            {
                get { return innerValue; }
                set { innerValue = value; }
            }
        }

        /// <summary>
        /// Seconds between cleanup scans; the constructor always overwrites this default.
        /// </summary>
        private int scanInterval = 60;
        /// <summary>
        /// A one-slot semaphore used as a lock. Unlike lock it is not reentrant, so code holding
        /// it, including event handlers, must not call back into this set.
        /// </summary>
        private Semaphore connectionsAccessSemaphore = new Semaphore(1, 1);
        /// <summary>
        /// 所有的对象集合
        /// </summary>
        private Hashtable connections = new Hashtable();

        public ConnectionSet(int scanInterval)
        {
            this.scanInterval = scanInterval;
            // The scan loop never returns, so it holds a thread-pool thread for the life of the
            // process.
            ThreadPool.QueueUserWorkItem(new WaitCallback(CleanScan));
        }

        /// <summary>
        /// 定时扫描，清理过期的链接
        /// </summary>
        /// <param name="state"></param>
        private void CleanScan(object state)
        {
            while (true)
            {
                // For example, a scanInterval of 60 sleeps 60000 ms, so an entry can live up to
                // about a minute past its Expiration.
                Thread.Sleep(this.scanInterval * 1000);//毫秒

                try
                {
                    connectionsAccessSemaphore.WaitOne();

                    //要清理的Key集合
                    List<string> clearKeys = new List<string>();

                    ValueItem item;

                    foreach (DictionaryEntry o in connections)
                    {
                        item = o.Value as ValueItem;

                        // Keys are gathered first and removed after the loop because a Hashtable
                        // can't be changed while it is being enumerated.
                        if (item == null || (item.Expiration < DateTime.Now))
                        {
                            clearKeys.Add(o.Key.ToString());
                            continue;
                        }
                    }
                    foreach (string k in clearKeys)
                    {
                        if (connections.ContainsKey(k))
                        {
                            connections.Remove(k);
                        }
                    }

                    if (OnConnectionClean != null)
                    {
                        // Raised on every scan, with an empty list when nothing expired, and while
                        // the semaphore is still held.
                        OnConnectionClean(clearKeys);
                    }
                }
                catch
                {

                }
                finally
                {
                    connectionsAccessSemaphore.Release(1);
                }
            }
        }

        public event ConnectionCleanHandler OnConnectionClean;
        public event ConnnectionAddHandler OnConnectionAdd;

        /// <summary>
        /// 当前连接数据表
        /// </summary>
        public DataTable Connections
        {
            // Builds a snapshot; later changes to the set don't reach the returned table.
            get
            {
                DataTable dt = new DataTable();
                dt.Columns.Add("Key", typeof(string));
                dt.Columns.Add("InnerValue", typeof(string));
                dt.Columns.Add("Expiration", typeof(string));

                try
                {
                    connectionsAccessSemaphore.WaitOne();

                    ValueItem item; DataRow r;

                    foreach (DictionaryEntry o in connections)
                    {
                        item = o.Value as ValueItem;

                        r = dt.NewRow();

                        r[0] = o.Key.ToString();
                        // A null stored value throws here, and the exception leaves the property
                        // after the finally has released the semaphore.
                        r[1] = item.InnerValue.ToString();
                        r[2] = item.Expiration.ToString("yyyy-MM-dd HH:mm:ss");

                        dt.Rows.Add(r);
                    }
                }
                finally
                {
                    connectionsAccessSemaphore.Release(1);
                }

                return dt;
            }
        }

        /// <summary>
        /// Looks up without checking Expiration, so an expired value is still returned until the
        /// next scan removes it. A missing key gives null, as does a null key, whose exception is
        /// swallowed.
        /// </summary>
        public T GetByKey(string key)
        {
            try
            {
                connectionsAccessSemaphore.WaitOne();

                object o = connections[key];

                ValueItem item = o as ValueItem;

                if (item == null)
                {
                    return null;
                }

                return item.InnerValue;

            }
            catch
            {
                return null;
            }
            finally
            {
                connectionsAccessSemaphore.Release(1);
            }
        }

        public void Add(string key, T value, int survivalTime)
        {
            try
            {
                // Non-positive lifetimes become 600 s; for example, Add(k, v, 0) keeps the value
                // for ten minutes.
                if (survivalTime <= 0)
                {
                    survivalTime = 600;
                }

                connectionsAccessSemaphore.WaitOne();

                ValueItem item = new ValueItem();
                item.InnerValue = value;
                item.Expiration = DateTime.Now.AddSeconds(survivalTime);
                item.LastActive = DateTime.Now;

                // OnConnectionAdd fires only for a key not yet present, and before the value is
                // stored. Re-adding a key replaces its value and restarts its lifetime without
                // raising the event.
                if ((OnConnectionAdd != null) && !connections.Contains(key))
                {
                    OnConnectionAdd(key);
                }

                connections[key] = item;
            }
            catch
            {

            }
            finally
            {
                connectionsAccessSemaphore.Release(1);
            }
        }

        /// <summary>
        /// Removes silently; neither event is raised for an explicit removal.
        /// </summary>
        public void RemoveByKey(string key)
        {
            try
            {
                connectionsAccessSemaphore.WaitOne();

                if (connections.ContainsKey(key))
                {
                    connections.Remove(key);
                }
                else
                {

                }
            }
            catch
            {

            }
            finally
            {
                connectionsAccessSemaphore.Release(1);
            }
        }
    }
}
