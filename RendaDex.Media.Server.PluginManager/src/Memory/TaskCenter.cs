/*
 * Runs periodic background jobs for the plugin server. TaskCenter is a shared instance that is
 * started with the PluginCore. It creates and starts a log task when logging is on and a
 * statistics task when the statistics configuration enables it, keeping both by name so Dispose
 * can stop them. The statistics task requests a configured query on the server's web URL at a
 * fixed period and logs the response. Every five minutes the log task builds an upload-filter
 * request for each online player in Core.Players and pushes it as a transit request into
 * Core.MessagePool.
 */
using RendaDex.Media.Server.PluginManager.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RendaDex.Media.Constant;
using RendaDex.Media.Model.NetWork;
using DBServiceClient.DBClient;
using RendaDex.Media.Messaging.Protocol;
using RendaDex.Media.Serialization;
using System.Threading;
using RendaDex.Media.Server.PluginManager.Memory;
namespace RendaDex.Media.Server.PluginManager.Memory
{
    public class TaskCenter : IObservable<IMediaTask>, IDisposable
    {
        /// <summary>
        /// Instance creates the object on first access with double-checked locking; the public
        /// constructor can still make separate instances.
        /// </summary>
        private static TaskCenter instance = null;
        //锁定对象
        private static readonly object lockObj = new object();
        public static TaskCenter Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (lockObj)
                    {
                        if (instance == null)
                        {
                            instance = new TaskCenter();
                        }
                    }
                }
                return instance;
            }
        }


        //不带参数的等同于DEBUG模式
        public readonly UploadType UploadWithoutDebug = UploadType.File | UploadType.BeatRecord | UploadType.HardwareInfo;


        /// <summary>
        /// Keyed by task name; Dictionary.Add throws ArgumentException on a duplicate name, so a
        /// second Start on the same instance fails while a task with that name is registered.
        /// </summary>
        private Dictionary<string, IMediaTask> _tasks;
        private PluginCore Core;

        public TaskCenter()
        {
            _tasks = new Dictionary<string, IMediaTask>();
        }

        public void Start(PluginCore core)
        {
            Core = core;

            //只有Log模式先启动
            if (core.LogEnable)
            {
                var logtask = new LogTask();
                logtask.Name = "Log";
                logtask.TaskId = Guid.NewGuid().ToString();
                _tasks.Add(logtask.Name, logtask);
                logtask.Start(core);
            }
            if (StatisticConfiguration.Current.Enable)
            {
                var stattask = new StatisticTask();
                stattask.Name = "Statistic";
                stattask.TaskId = Guid.NewGuid().ToString();
                _tasks.Add(stattask.Name, stattask);
                stattask.Start(core);
            }
        }
        #region Implementation of IObservable<IMediaTask>

        /// <summary>
        /// Subscribing is unsupported; callers get NotSupportedException.
        /// </summary>
        public IDisposable Subscribe(IObserver<IMediaTask> observer)
        {
            throw new NotSupportedException();
        }

        #endregion

        /// <summary>
        /// Stops each task's timer; the task list and Core are kept.
        /// </summary>
        public void Dispose()
        {
            foreach (var item in _tasks.Values)
            {
                item.Stop();
            }
        }
    }
    /// <summary>
    /// Asks the web to sum the players' statistics (sw.aspx?StatisticUrl) every Interval seconds.
    /// </summary>
    public class StatisticTask : IMediaTask
    {
        public string TaskId { get; set; }
        public string Name { get; set; }
        private NLog.Logger nlog = NLog.LogManager.GetCurrentClassLogger();
        private Timer StatisticTimer;

        public void Start(PluginCore core)
        {
            // Interval is in seconds: 60 gives a 60000 ms timer that first fires after one period.
            // An Interval of 0 fires once at once, since a zero period turns off repetition in
            // System.Threading.Timer.
            int interval = StatisticConfiguration.Current.Interval * 1000;
            string url = core.Server.WebURL + "?" + StatisticConfiguration.Current.StatisticUrl;
            // Callbacks run on thread-pool threads and can overlap if a request takes longer than
            // the interval.
            StatisticTimer = new Timer(o =>
            {
                try { nlog.Info("Statistic: " + new HttpClient().Get(url).ResponseText); }
                catch (Exception ex) { nlog.Error(ex); }
            }, null, interval, interval);
        }

        public void Stop()
        {
            // The timer is not recreated here, so a stopped task needs Start again.
            if (StatisticTimer != null) StatisticTimer.Dispose();
        }
    }
    public class LogTask : IMediaTask
    {
        public string TaskId { get; set; }
        public string Name { get; set; }
        private NLog.Logger nlog = NLog.LogManager.GetCurrentClassLogger();
        private PluginCore Core;
        private Timer ProduceTimer;
        public LogTask() { }

        public void Start(PluginCore core)
        {
            Core = core;
            if (ProduceTimer == null)
            {
                // The first run comes 20 ms after Start.
                ProduceTimer = new Timer(ProduceProc, null, 20, 300000);//5分钟检测一次
            }
        }

        private void ProduceProc(object state)
        {
            // OnlinePlayers is a live query, so this check, the logged count and the loop each
            // re-scan the pool and may see different players.
            if (!Core.Players.OnlinePlayers.Any()) return;
            try
            {
                nlog.Info(DateTime.Now.ToString()+":TaskCenter Produce {0} Tasks", Core.Players.OnlinePlayers.Count());
                MessageModel message = null;
                UploadFilterModel data = null;
                string val = "";
                int i = 0;
                foreach (var item in Core.Players.OnlinePlayers)
                {
                    message = new MessageModel();
                    message.MessageId = Guid.NewGuid().ToString();
                    message.SourceId = "6ECF1807-64D8-4825-9B08-2C86FD736CFB";
                    message.TargetId = item.ID;
                    message.Category = (int)ProtocolCategory.REQUEST;
                    message.Type = (int)ProtocolRequest.UploadFilters;
                    message.State = (int)MessageState.Default;
                    message.CreateTime = DateTime.Now;
                    // The message expires 30 s after creation, while the transit request built
                    // from it is given 20 s.
                    message.ExpiredTime = DateTime.Now.AddSeconds(30);
                    // Every request carries the same UploadWithoutDebug flags, serialized to JSON
                    // and stored as UTF-8 bytes.
                    data = new UploadFilterModel((int)TaskCenter.Instance.UploadWithoutDebug);
                    val = JsonHelper.SerializeObject(data);
                    message.Data = Encoding.UTF8.GetBytes(val);
                    message.DataLength = message.Data.Length;
                    message.Priority = 0;
                    SendToGetBackLog(message);
                    i++;
                    // After every 100 players the thread sleeps 10 s: 250 online players cost 20 s
                    // of sleep, 1000 cost 100 s. Beyond about 3000 players a run lasts longer than
                    // the 5-minute period, and the next callback can start alongside it.
                    if (i >= 100)
                    {
                        i = 0;
                        Thread.Sleep(10000);
                    }
                }
            }
            catch (Exception ex)
            {
                NTrace.LogError(ex);
            }
        }

        /// <summary>
        /// Converts a message to a TransitRequestModel by type. UploadFilters data are unpacked and
        /// serialized back to JSON, and BeatRecord data are decoded as UTF-8 text. Other types, or
        /// a null unpack result, produce nothing. The request is pushed into Core.MessagePool under
        /// the message ID with a 20 s expiry; exceptions are logged and the message is dropped.
        /// </summary>
        private void SendToGetBackLog(MessageModel value)
        {
            try
            {
                TransitRequestModel transit = null;
                switch (value.Type)
                {
                    case (int)ProtocolRequest.UploadFilters:
                        var upload = MessageHelper.Unpack<UploadFilterModel>(value.Data);
                        if (upload != null)
                        {
                            transit = new TransitRequestModel();
                            transit.To = value.TargetId;
                            transit.TransitType = (int)TransitType.TransitUploadFilter;
                            transit.ExpiredSeconds = 20;
                            transit.Flag = 0;
                            transit.Content = JsonHelper.SerializeObject(upload);
                        }
                        break;
                    case (int)ProtocolRequest.BeatRecord:
                        transit = new TransitRequestModel();
                        transit.To = value.TargetId;
                        transit.TransitType = (int)TransitType.TransitBeatRecord;
                        transit.ExpiredSeconds = 20;
                        transit.Flag = 0;
                        transit.Content = Encoding.UTF8.GetString(value.Data);
                        break;
                }
                if (transit != null)
                {
                    Core.MessagePool.Push(value.MessageId, transit, transit.ExpiredSeconds);
                }
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }
        }

        public void Stop()
        {

            // Disposing the timer stops further runs; a run already in progress is not
            // interrupted.
            if (ProduceTimer != null)
            {
                ProduceTimer.Dispose();
            }
        }
    }
}
