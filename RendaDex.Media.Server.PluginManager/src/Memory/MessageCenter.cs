using RendaDex.Media.Model.DB;
using RendaDex.Media.Server.PluginManager.Utilities;
using DBClient = DBServiceClient.DBClient;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using RendaDex.Media.Constant;

namespace RendaDex.Media.Server.PluginManager.Memory
{
    /// <summary>
    /// Holds up to THRESHOLD messages fetched from the database service and pushes each to every
    /// subscribed observer on a timer tick.
    /// </summary>
    public sealed class MessageCenter : IObservable<MessageModel>, IDisposable
    {
        private static NLog.ILogger nlog = NLog.LogManager.GetCurrentClassLogger();
        private const int PRODUCE_INTERVAL = 5 * 1000;
        private const int THRESHOLD = 200;
        private List<IObserver<MessageModel>> _observers;
        private ConcurrentDictionary<string, MessageModel> _messages;
        private Timer _timer;
        private PluginCore Core;

        //lock方式实现单例  
        private static MessageCenter instance = null;
        private static readonly object lockObj = new object();

        public MessageCenter()
        {
            _observers = new List<IObserver<MessageModel>>();
            _messages = new ConcurrentDictionary<string, MessageModel>();
        }

        /// <summary>
        /// Core must be set before the first tick, because the tick reads Core.DB. A due time of 0
        /// fires at once, and calling Start again restarts the schedule.
        /// </summary>
        public void Start(PluginCore core)
        {
            Core = core;
            if (_timer == null)
            {
                _timer = new Timer(ProduceMessage, null, 0, PRODUCE_INTERVAL);
            }
            else
            {
                _timer.Change(0, PRODUCE_INTERVAL);
            }
        }

        public void Stop()
        {
            if (_timer != null)
            {
                // Timeout.Infinite suspends the timer without disposing it, so Start can resume
                // it.
                _timer.Change(Timeout.Infinite, 0);
            }
        }

        private void ProduceMessage(object state)
        {
            try
            {
                // Runs before the count so the room left is measured after the cache is purged.
                this.KillMessage();
                // Room left in the cache, e.g. 150 cached gives 200 - 150 = 50 to fetch; nothing
                // is fetched at 200 or more.
                int quantity = THRESHOLD - _messages.Count();
                if (quantity <= 0)
                {
                    return;
                }
                var messages = Core.DB.PopCategoryMessages(quantity, 1);
                foreach (var item in messages)
                {
                    var message = this.New(item);
                    // A duplicate MessageId keeps the entry already cached, but observers are
                    // still notified with the new copy.
                    _messages.TryAdd(item.MessageId, message);
                    foreach (var observer in _observers)
                    {
                        observer.OnNext(message);
                    }
                }
                // General messages are only fetched when no SERVER-category message is cached
                // after the category pass.
                if (!_messages.Any(c => c.Value.Category == (int)(Category.SERVER)))
                {
                    // Recounted because observers may have removed entries during OnNext.
                    quantity = THRESHOLD - _messages.Count();
                    if (quantity <= 0)
                    {
                        return;
                    }
                    messages = Core.DB.PopMessages(quantity);
                    foreach (var item in messages)
                    {
                        var message = this.New(item);
                        _messages.TryAdd(item.MessageId, message);
                        foreach (var observer in _observers)
                        {
                            observer.OnNext(message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                NTrace.LogAppError("Server", ex);
            }
        }

        private MessageModel New(DBClient.MessageModel message)
        {
            // Null in gives null out.
            if (message == null)
            {
                return null;
            }
            var model = new MessageModel
            {
                MessageId = message.MessageId,
                SourceId = message.SourceId,
                TargetId = message.TargetId,
                Category = message.Category,
                Type = message.Type,
                DataLength = message.DataLength,
                Data = message.Data,
                CreateTime = message.CreateTime,
                ExpiredTime = message.ExpiredTime,
                Priority = message.Priority,
                State = message.State,
            };
            return model;
        }

        public static MessageCenter Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (lockObj)
                    {
                        if (instance == null)
                        {
                            instance = new MessageCenter();
                        }
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// 订阅消息
        /// </summary>
        /// <param name="observer"></param>
        /// <returns></returns>
        public IDisposable Subscribe(IObserver<MessageModel> observer)
        {
            // Only a new observer is added and replayed the cached messages; a repeat call adds
            // nothing, yet still returns an unsubscriber.
            if (!_observers.Contains(observer))
            {
                _observers.Add(observer);
                foreach (var item in _messages.Values)
                {
                    observer.OnNext(item);
                }
            }
            return new Unsubscriber<MessageModel>(_observers, observer);
        }

        /// <summary>
        /// 删除消息
        /// </summary>
        /// <param name="messageId"></param>
        public void KillMessage(string messageId)
        {
            // Only a message still in the cache is deleted in the database; an unknown id does
            // nothing.
            MessageModel message = null;
            _messages.TryRemove(messageId, out message);
            if (message != null)
            {
                try
                {
                    Core.DB.DeleteMessage(message.MessageId);
                }
                catch (Exception e)
                {
                    NTrace.LogAppError("Server", e);
                }
            }
        }
        /// <summary>
        /// 清除过期消息
        /// </summary>
        public void KillMessage()
        {
            MessageModel message = null;
            // Only cached entries whose expiry time has passed are removed; the database call
            // below clears expired rows.
            foreach (var item in _messages)
            {
                if (item.Value != null && item.Value.ExpiredTime < DateTime.Now)
                {
                    _messages.TryRemove(item.Key, out message);
                }
            }
            try
            {
                Core.DB.ClearExpiredMessages();
            }
            catch (System.Net.WebException)
            {
            }
            catch (Exception e)
            {
                NTrace.LogAppError("Server", e);
            }
        }

        /// <summary>
        /// 挂起消息
        /// </summary>
        /// <param name="messageId"></param>
        public void PendMessage(string messageId)
        {
            // The database state changes only if the message was still cached.
            MessageModel message = null;
            _messages.TryRemove(messageId, out message);
            if (message != null)
            {
                try
                {
                    Core.DB.SetMessageState(messageId, (int)MessageStates.PENDING);
                }
                catch (Exception e)
                {
                    NTrace.LogAppError("Server", e);
                }
            }
        }

        #region IDisposable 成员

        public void Dispose()
        {
            // Stopped first so no callback is scheduled while the timer is disposed.
            Stop();
            if (_timer != null)
            {
                _timer.Dispose();
            }
        }

        #endregion

        /// <summary>
        /// The type parameter named MessageModel is a generic placeholder, not the model class. The
        /// list is shared with the center, so Dispose removes from the live observer list.
        /// </summary>
        private class Unsubscriber<MessageModel> : IDisposable
        {
            private List<IObserver<MessageModel>> _observers;
            private IObserver<MessageModel> _observer;
            internal Unsubscriber(List<IObserver<MessageModel>> observers, IObserver<MessageModel> observer)
            {
                _observers = observers;
                _observer = observer;
            }

            public void Dispose()
            {
                if (_observers.Contains(_observer))
                    _observers.Remove(_observer);
            }
        }
    }
}
