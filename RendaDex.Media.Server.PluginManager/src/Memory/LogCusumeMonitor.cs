using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.NetWork;
using RendaDex.Media.Server.PluginManager.Utilities;
using RendaDex.Media.Serialization;
using System;
using System.Collections.Concurrent;
using System.Text;
using System.Timers;
using System.ComponentModel;
using RendaDex.Media.Constant;


namespace RendaDex.Media.Server.PluginManager.Memory
{
    public class LogCusumeMonitor : IObserver<MessageModel>
    {
        private PluginCore Core;

        public LogCusumeMonitor(PluginCore core)
        {
            Core = core;

        }

        public void OnCompleted()
        {
        }

        public void OnError(Exception error)
        {
        }

        public void OnNext(MessageModel value)
        {
            // Only LOG-category messages are handled; the type decides which transit is built.
            if (value.Category == (int)Category.LOG)
            {
                TransitRequestModel transit = null;
                switch (value.Type)
                {
                    case (int)Types.LOG_UPLOAD_FILTER_REQ:
                        UploadFilterModel uploadFilter = MessageHelper.Unpack<UploadFilterModel>(value.Data);
                        // A payload that unpacks to null sends nothing, but the message is still
                        // pended below.
                        if (uploadFilter != null)
                        {
                            transit = new TransitRequestModel();
                            transit.To = value.TargetId;
                            transit.TransitType = (int)Transits.LOG_UPLOAD_FILTER;
                            // Both log transits expire after 20 seconds and are keyed by MessageId
                            // in the pool.
                            transit.ExpiredSeconds = 20;
                            transit.Flag = 0;
                            transit.Content = JsonHelper.SerializeObject(uploadFilter, false);
                        }
                        break;
                    case (int)Types.LOG_NETWORK_MONITOR_REQ:
                        transit = new TransitRequestModel();
                        transit.To = value.TargetId;
                        transit.TransitType = (int)Transits.LOG_NETWORK_MONITOR;
                        transit.ExpiredSeconds = 20;
                        transit.Flag = 0;
                        // The network check forwards the raw payload as UTF-8 text.
                        transit.Content = Encoding.UTF8.GetString(value.Data);
                        break;
                }

                if (transit != null)
                {
                    Core.MessagePool.Push(value.MessageId, transit, transit.ExpiredSeconds);
                }
                // Runs for every LOG message, including unknown types and failed unpacks.
                MessageCenter.Instance.PendMessage(value.MessageId);
            }
        }        
    }
}
