/*
 * Keeps an in-memory table of playback terminals keyed by terminal ID. Terminals are marked online
 * when heartbeats arrive and offline when they go quiet, and these changes are pushed to a remote
 * database service. Init stores the service URL, loads known terminal IDs and names, starts the
 * 20-second poll and starts a 5-minute upload of the online list. Beat calls refresh
 * LastOnlineTime and clear DroppedTimes; each poll ages silent entries, flips them offline, then
 * reports every entry whose Variation is nonzero through SetPlayerState. Variation is the shared
 * change marker: 1 came online, -1 went offline, -2 loaded from the database, 0 reported.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using NLog;
using System.Timers;
using System.Net;
using System.Threading.Tasks;

namespace RendaDex.Media.Server.PluginManager.Memory
{
    /// <summary>
    /// 终端播放器连接池
    /// </summary>
    public class PlayersPool : IDisposable
    {
        /// <summary>
        /// INIT_CAPACITY is the table's starting capacity, MAX_RETRY the number of missed polls an
        /// entry may exceed before it is taken offline, and TIME_POLL_INTERNAL the poll period in
        /// milliseconds.
        /// </summary>
        const int INIT_CAPACITY = 2000;//初始化终端缓冲区大小
        const int MAX_RETRY = 10;//最大检测丢失次数
        const int TIME_POLL_INTERNAL = 20000;        
        private const int VARIATION_INTERVAL = 3;//状态间隔（分钟）
        /// <summary>
        /// 终端属性更新间隔
        /// </summary>
        private const int UPDATEATTRIBUTE_MINUTES = 15;

        //实际数据池
        private ConcurrentDictionary<string, PlayerItem> _pool;
        /// <summary>
        /// pollTimer is one-shot (AutoReset false) and is rearmed at the end of each tick only
        /// while polling is true, so ticks never overlap; pollTimerHandler is kept so Dispose can
        /// detach the same delegate.
        /// </summary>
        private Timer pollTimer;
        private bool polling;
        private ElapsedEventHandler pollTimerHandler;
        private string urlDBService;
        protected DBServiceClient.DBClient.DBService _db;
        /// <summary>
        /// Created on first use with whatever urlDBService holds at that moment and then reused, so
        /// Init must set the URL before any DB call; a later URL change does not reach the cached
        /// client.
        /// </summary>
        protected DBServiceClient.DBClient.DBService DB
        {
            get
            {
                if (_db == null)
                {
                    _db = new DBServiceClient.DBClient.DBService();
                    _db.Url = urlDBService;
                }
                return _db;
            }
        }

        private Timer tiemerUpdataPlayerState = new Timer();
        /// <summary>
        /// Lock taken only by the 5-minute online-list upload; Beat and the poll do not use it.
        /// </summary>
        private object obj = new object();
        public static ILogger nlog = LogManager.GetCurrentClassLogger();
        #region 属性
        public PlayersPool()
        {
            // The first ConcurrentDictionary argument is the concurrency level, so the table gets
            // twice the processor count as lock stripes (8 on a 4-core machine) and room for 2000
            // terminals before it grows; keys compare through KeyEqualityComparer.
            int concurrencyLevel = Environment.ProcessorCount;
            int capacity = concurrencyLevel * 2;
            _pool = new ConcurrentDictionary<string, PlayerItem>(
                        capacity,
                        INIT_CAPACITY,
                        new KeyEqualityComparer());
        }


        /// <summary>
        /// 当前终端数量
        /// </summary>
        public int Count
        {
            get { return _pool.Count; }
        }

        public IEnumerable<PlayerItem> OnlinePlayers
        {
            // Lazy query: each enumeration re-scans the pool, so two enumerations in a row can see
            // different players as beats and polls change IsOnline.
            get { return _pool.Values.Where(c => c.IsOnline == true); }
        }

        #endregion 属性

        /// <summary>
        /// Returns null when the ID is not in the pool.
        /// </summary>
        public PlayerItem Find(string id)
        {
            if (_pool.ContainsKey(id))
            {
                return _pool[id];
            }
            return null;
        }

        public void Add(string key, PlayerItem item)
        {
            // A new key stores item itself; for an existing key the old object is updated in place
            // and kept, so references held elsewhere stay valid and its BeatTimes count is not
            // overwritten. DroppedTimes resets to 0 only when the incoming item is online.
            _pool.AddOrUpdate(key, item, (k, olditem) =>
            {
                olditem.ID = key;
                olditem.LastOnlineTime = item.LastOnlineTime;
                olditem.DroppedTimes = item.IsOnline ? 0 : olditem.DroppedTimes;
                olditem.RemoteUDP = item.RemoteUDP;
                olditem.IsOnline = item.IsOnline;
                olditem.Name = item.Name;
                olditem.Variation = item.Variation;
                olditem.RefreshTime = item.RefreshTime;
                return olditem;
            });
        }
        #region Beat

        public void Beat(List<string> keySet)
        {
            foreach (string item in keySet)
            {
                Beat(item);
            }
        }

        public void Beat(string[] keySet)
        {
            foreach (string item in keySet)
            {
                Beat(item);
            }
        }

        /// <summary>
        /// An unknown key creates an online entry named after its ID with Variation 1 so the next
        /// poll reports it; a known offline entry flips online with Variation 1 and a fresh
        /// RefreshTime. In both cases the miss counter clears and the last-contact time, which the
        /// poll reads, moves to now.
        /// </summary>
        public void Beat(string key)
        {
            PlayerItem p;
            //如果没在数据池里就的先加进去
            if (!_pool.ContainsKey(key))
            {
                //新加入的播放器其属性信息将都是空的
                p = new PlayerItem();
                p.ID = key;//如果之前从没登录，那么名称使用他的终端标识
                p.Name = key;
                p.IsOnline = true;
                p.Variation = 1;//需要改变终端状态属性
                _pool.TryAdd(key, p);//将其加入到终端缓冲区中
            }
            else
            {
                p = _pool[key];
                if (!p.IsOnline)
                {
                    p.IsOnline = true;
                    p.Variation = 1;
                    p.RefreshTime = DateTime.Now;
                }
            }
            // BeatTimes stops at int.MaxValue instead of wrapping to a negative number.
            if (p.BeatTimes < int.MaxValue)
            {
                p.BeatTimes++;
            }
            p.DroppedTimes = 0;
            p.LastOnlineTime = DateTime.Now;
        }

        /// <summary>
        /// Works like Beat(key) but also records the sender's UDP endpoint; a null, empty or
        /// literal "null" key is ignored. A new entry gets no Name, and since BeatTimes starts at 1
        /// and is then incremented, it holds 2 after its first beat.
        /// </summary>
        public void Beat(string key, IPEndPoint remoteUDP)
        {

            if (string.IsNullOrEmpty(key) || key == "null")
            {
                return;
            }
            PlayerItem p;
            //如果没在数据池里就的先加进去
            if (!_pool.ContainsKey(key))
            {
                //新加入的播放器其属性信息将都是空的
                p = new PlayerItem();
                p.ID = key;
                p.BeatTimes = 1;
                p.IsOnline = true;
                p.Variation = 1;//需要改变终端状态属性
                _pool.TryAdd(key, p);//将其加入到终端缓冲区中
            }
            else
            {
                p = _pool[key];

                if (!p.IsOnline)
                {
                    p.IsOnline = true;
                    p.Variation = 1;
                    p.RefreshTime = DateTime.Now;
                }
            }
            if (p.BeatTimes < int.MaxValue)
            {
                p.BeatTimes++;
            }
            if (!remoteUDP.Equals(p.RemoteUDP))
            {
                p.RemoteUDP = remoteUDP;
            }
            p.LastOnlineTime = DateTime.Now;
            p.DroppedTimes = 0;
        }

        #endregion Beat

        #region OnLine
        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="urlGetAllPlayers"></param>
        public void Init(string urlGetAllPlayers)
        {
            nlog.Debug("Init=================>1");
            urlDBService = urlGetAllPlayers;
            // Runs InitProc on a pool thread and blocks until it finishes, so the table is loaded
            // and polling started before the online-list timer below begins.
            Task.Factory.StartNew(this.InitProc).Wait();

            tiemerUpdataPlayerState.Interval = TIME_POLL_INTERNAL * 15;//5分钟
            tiemerUpdataPlayerState.Elapsed += (A, B) =>
                {
                    try
                    {
                        lock (obj)
                        {
                            List<string> onLIneplayerIds = new List<string>();
                            onLIneplayerIds.AddRange(_pool.Values.Where(x => x.IsOnline == true && x.LastOnlineTime > DateTime.Now.AddSeconds(-600)).Select(y => y.ID).Distinct());//处于线上状态，且最近10分钟有上报状态的用户集合.10分钟策略为：10分钟无法与终端通信则状态更改为离线
                            // The whole list goes out in one call every 20000 × 15 = 300000 ms; a
                            // failed call is only logged, and the list is rebuilt from scratch on
                            // the next tick.
                            DB.UpdateOnlinePlayersState(onLIneplayerIds.ToArray());
                        }
                    }
                    catch (Exception ex)
                    {
                        nlog.Error("tiemerUpdataPlayerState.Elapsed" + ex.Message);
                    }
                };//间隔15个轮询时间轮询一次状态
            tiemerUpdataPlayerState.Start();
        }

        private void pollTimer_Elapsed(Object sender, ElapsedEventArgs e)
        {
            try
            {
                nlog.Debug("pollTimer_Elapsed Start");
                // Entries are aged in parallel. With a 20 s poll and a 40 s threshold, a terminal
                // last heard at t=0 is first counted at the first tick at or after 40 s and then
                // once per tick, so DroppedTimes passes MAX_RETRY (11 counts) after roughly 240 s,
                // ahead of the 400 s limit.
                Parallel.ForEach(_pool, (item) =>
                {
                    DateTime commTime = item.Value.LastOnlineTime;
                    if (commTime.AddMilliseconds(40000) <= DateTime.Now)
                    {
                        if (item.Value.DroppedTimes < int.MaxValue - 1)
                        {
                            item.Value.DroppedTimes++;
                        }
                    }
                    if (item.Value.DroppedTimes > MAX_RETRY || item.Value.LastOnlineTime.AddMilliseconds(400000) < DateTime.Now)
                    {
                        // Only the online-to-offline transition sets Variation -1 and RefreshTime,
                        // so an entry that is already offline is not reported again.
                        if (item.Value.IsOnline)
                        {
                            item.Value.IsOnline = false;
                            item.Value.Variation = -1;
                            item.Value.RefreshTime = DateTime.Now;
                            nlog.Debug(string.Format("offline=deviceid={0},lastonlinetime={1},refreshtime={2}", item.Key, item.Value.LastOnlineTime, item.Value.RefreshTime));
                        }
                    }
                });


                if (_pool.Count > 0)
                {
                    // Snapshot of entries with pending changes; each is sent as its ID, 1 or 0 for
                    // online, Variation, and RefreshTime as yyyy-MM-dd HH:mm:ss, joined by '$'.
                    List<KeyValuePair<string, PlayerItem>> desktops= _pool.Where(t => t.Value.Variation != 0).ToList();
                    nlog.Debug("allCount=" + _pool.Count.ToString() + ",Begin SetState Count=" + desktops.Count());
                    for (int i = 0; i < desktops.Count; i++)
                    {
                        try
                        {
                            KeyValuePair<string, PlayerItem> item_desktop = desktops[i];
                            string val = string.Format("{0}${1}${2}${3}", item_desktop.Key, item_desktop.Value.IsOnline ? 1 : 0, item_desktop.Value.Variation, item_desktop.Value.RefreshTime.ToString("yyyy-MM-dd HH:mm:ss"));
                            if (item_desktop.Value.Variation != 0)
                            {
                                var flag=DB.SetPlayerState(val);                               
                                // Variation is cleared only on a true result, so a false result
                                // leaves the entry pending and it is sent again on the next tick.
                                if (flag)
                                {
                                    KeyValuePair<string, PlayerItem> item = desktops[i];
                                    item.Value.Variation = 0;
                                }
                            }
                            // Runs for every pending entry whether or not the state report
                            // returned true, clearing both attributes to empty strings; if
                            // SetPlayerState throws, this call is skipped for that entry.
                            DB.UpdateAttributes(item_desktop.Key, new string[] { "PlayerProgramInfo", "PlayerDownloadInfo" }, new string[] { "", "" });
                        }
                        catch(Exception ex)
                        {
                            PlayersPool.nlog.Error(ex);
                        }
                    }
                    nlog.Debug(@"End SetState");
                }
            }
            catch(Exception ex)
            {
                PlayersPool.nlog.Error(ex);
            }
            finally
            {
                // Rearms the one-shot timer after all work, including after an exception, unless
                // StopWatching has cleared polling.
                if (polling)
                {
                    pollTimer.Start();
                }
                nlog.Debug("pollTimer_Elapsed End");
            }
        }

        private void DB_SetStateCompleted(object sender, DBServiceClient.DBClient.SetStateCompletedEventArgs e)
        {
        }


        public void TimePoll()
        {
            // Timer and handler are created once; later calls only rearm.
            if (pollTimer == null)
            {
                pollTimer = new Timer();
                pollTimer.Interval = TIME_POLL_INTERNAL;
                pollTimer.AutoReset = false;
                pollTimerHandler = new ElapsedEventHandler(pollTimer_Elapsed);
                pollTimer.Elapsed += pollTimerHandler;
            }
            polling = true;
            pollTimer.Start();
        }

        private void InitProc()
        {
            // With no URL nothing loads and TimePoll is never called, so entries never age out.
            if (string.IsNullOrEmpty(urlDBService)) return;
            List<string> mac_names = new List<string>();
            try
            {
                // A failed fetch is ignored and leaves the list empty; polling still starts.
                mac_names.AddRange(DB.GetAllDidNames());
            }
            catch
            { }
            if (mac_names != null)
            {
                Parallel.ForEach(mac_names, mac =>
                {
                    // Each record is split on '$' into ID and Name; IDs already in the pool, such
                    // as terminals that beat before loading finished, are left untouched, and new
                    // ones get Variation -2 so the first poll reports them.
                    string[] didname = mac.Split('$');
                    if (!_pool.ContainsKey(didname[0]))// 把不能包含在池中的添加到池中
                    {
                        PlayerItem item = new PlayerItem();
                        item.ID = didname[0];
                        item.Name = didname[1];
                        item.Variation = -2;
                        this.Add(item.ID, item);
                    }
                });
            }
            this.TimePoll();  //每隔20秒轮询数据
        }
        public void StopWatching()
        {
            // Clearing polling first keeps a tick that is already running from rearming the timer
            // in its finally block.
            polling = false;
            if (pollTimer != null)
            {
                pollTimer.Stop();
            }
        }
        #endregion OnLine


        #region Dispose
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Disposing(bool isDisposing)
        {
            Dispose(isDisposing);
        }
        /// <summary>
        /// Stops the static, process-wide queue workers of QUpdateOnline and QUpdateAttritube, then
        /// stops polling and detaches the handler before disposing the timer.
        /// </summary>
        protected virtual void Dispose(Boolean isDisposing)
        {
            if (isDisposing)
            {
                QUpdateOnline.Stop();
                QUpdateAttritube.Stop();
                this.StopWatching();
                if (pollTimer != null)
                {
                    pollTimer.Elapsed -= pollTimerHandler;
                    pollTimer.Dispose();
                }
            }
        }
        #endregion Dispose

    }
}
