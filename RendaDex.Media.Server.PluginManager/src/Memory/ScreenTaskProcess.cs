using RendaDex.Media.Model.NetWork;
using RendaDex.Media.Server.PluginManager.Utilities;
using DBClient = DBServiceClient.DBClient;
using System;
using System.Collections.Generic;

namespace RendaDex.Media.Server.PluginManager.Memory
{
    /// <summary>
    /// Pushes one screen-status transit to each queued device, one at a time.
    /// </summary>
    public class ScreenTaskProcess : IDisposable
    {
        private Queue<string> _tasks;
        private PluginCore Core;
        private static NLog.ILogger logger = NLog.LogManager.GetCurrentClassLogger();
        public ScreenTaskProcess(PluginCore core, List<string> deviceIds)
        {
            Core = core;
            // These handlers sit on the shared DB client, so Dispose must remove them or every
            // finished process keeps receiving callbacks.
            Core.DB.GetScreenStateByDeviceIdCompleted += new DBClient.GetScreenStateByDeviceIdCompletedEventHandler(DB_GetScreenStateByDeviceIdCompleted);
            Core.DB.SetScreenStateByDeviceIdCompleted += new DBClient.SetScreenStateByDeviceIdCompletedEventHandler(DB_SetScreenStateByDeviceIdCompleted);
            _tasks = new Queue<string>();
            foreach (var item in deviceIds)
            {
                _tasks.Enqueue(item);
            }
        }

        void DB_SetScreenStateByDeviceIdCompleted(object sender, DBClient.SetScreenStateByDeviceIdCompletedEventArgs e)
        {
        }

        void DB_GetScreenStateByDeviceIdCompleted(object sender, DBClient.GetScreenStateByDeviceIdCompletedEventArgs e)
        {
            try
            {
                if (e.Error == null && e.UserState != null)
                {
                    var model = RendaDex.Media.Serialization.JsonHelper.DeserializeObject<Model.Web.ResponseModel>(e.Result);
                    if (model != null && model.First.ToString().ToLower() == "true")
                    {
                        Core.DB.SetScreenStateByDeviceId(e.UserState.ToString(), model.Second.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                Core.log.Error(ex);
            }
        }

        public void Process()
        {
            int num = 1;
            // The queue is drained, so a second call to Process sends nothing.
            while (_tasks.Count > 0)
            {
                logger.Debug(string.Format("{0}---处理第{1}个任务", DateTime.Now, num));
                var deviceId = _tasks.Dequeue();
                var transit = MakeTransit(deviceId,111, string.Empty);
                // Keyed by device id with a 60-second expiry.
                Core.MessagePool.Push(deviceId, transit,60);
                // 300 ms between pushes: 100 devices take about 30 seconds.
                System.Threading.Thread.Sleep(300);
                num++;
            }
        }

        private TransitRequestModel MakeTransit(string deviceId, int transitType, string content)
        {
            TransitRequestModel transit = new TransitRequestModel();
            transit.To = deviceId;
            transit.TransitType = transitType;
            transit.ExpiredSeconds = 60;
            transit.Flag = 0;
            transit.Content = content;
            return transit;
        }

        #region IDisposable 成员

        public void Dispose()
        {
            // Removing a new delegate works because delegates match by target and method.
            Core.DB.GetScreenStateByDeviceIdCompleted -= new DBClient.GetScreenStateByDeviceIdCompletedEventHandler(DB_GetScreenStateByDeviceIdCompleted);
            Core.DB.SetScreenStateByDeviceIdCompleted -= new DBClient.SetScreenStateByDeviceIdCompletedEventHandler(DB_SetScreenStateByDeviceIdCompleted);
            GC.SuppressFinalize(this);
        }
        #endregion

    }
}
