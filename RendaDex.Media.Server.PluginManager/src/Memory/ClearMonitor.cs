using DBClient = DBServiceClient.DBClient;
using RendaDex.Media.Model.NetWork;
using RendaDex.Media.Server.PluginManager.Utilities;
using RendaDex.Media.Serialization;
using System;
using System.Linq;
using RendaDex.Media.Model.DB;
using System.ComponentModel;
using RendaDex.Media.Constant;

namespace RendaDex.Media.Server.PluginManager.Memory
{
    public class ClearMonitor : IObserver<MessageModel>
    {
        private readonly PluginCore Core;

        public ClearMonitor(PluginCore core)
        {
            Core = core;
            Core.DB.DelayMessageCompleted += new DBClient.DelayMessageCompletedEventHandler(DB_DelayMessageCompleted);
        }

        void DB_DelayMessageCompleted(object sender, AsyncCompletedEventArgs e)
        {

        }

        public void OnCompleted()
        {
        }

        public void OnError(Exception error)
        {
        }

        public void OnNext(MessageModel value)
        {
            // Compared with local time; messages that have not expired are ignored here.
            if (DateTime.Now > value.ExpiredTime)
            {
                // For an online target the delete is queued asynchronously and the completion
                // handler does nothing; otherwise the message leaves the cache and is deleted
                // synchronously.
                if (Core.Players.OnlinePlayers.Any((c) => { return c.ID == value.TargetId; }))
                {
                    Core.DB.DeleteMessageAsync(value.MessageId, 10);
                }
                else
                {
                    MessageCenter.Instance.KillMessage(value.MessageId);
                }
            }
        }
    }
}
