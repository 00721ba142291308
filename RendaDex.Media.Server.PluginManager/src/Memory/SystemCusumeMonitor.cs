/*
 * Receives messages pushed by the message center and acts only on SERVER-category messages of two
 * types. A screen task request resolves a list of device ids and runs a ScreenTaskProcess on a
 * background task, then kills the message. A DEVICE_ANTI request starts an asynchronous password
 * update for the target device, and its completion handler kills the message on success or pends
 * it otherwise. The constructor attaches screen-state completion handlers to the shared database
 * client, and the get-state handler writes the reported state back through a synchronous set call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RendaDex.Media.Server.PluginManager.Utilities;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.NetWork;
using RendaDex.Media.Serialization;
using DBClient = DBServiceClient.DBClient;
using System.Diagnostics;
using System.ComponentModel;
using System.Net.Sockets;
using System.Threading.Tasks;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Constant;

namespace RendaDex.Media.Server.PluginManager.Memory
{
    public class SystemCusumeMonitor : IObserver<MessageModel>
    {
        private static NLog.ILogger nlog = NLog.LogManager.GetCurrentClassLogger();
        private readonly PluginCore Core;
        public SystemCusumeMonitor(PluginCore core)
        {
            Core = core;
            // Each constructed monitor attaches its own pair of handlers to Core.DB, so every
            // instance reacts to the same completions.
            Core.DB.GetScreenStateByDeviceIdCompleted += new DBClient.GetScreenStateByDeviceIdCompletedEventHandler(DB_GetScreenStateByDeviceIdCompleted);
            Core.DB.SetScreenStateByDeviceIdCompleted += new DBClient.SetScreenStateByDeviceIdCompletedEventHandler(DB_SetScreenStateByDeviceIdCompleted);

        }

        /// <summary>
        /// End of the stream is ignored; the monitor keeps its database handlers attached.
        /// </summary>
        public void OnCompleted()
        {
        }

        /// <summary>
        /// Errors from the message center are ignored here; handling failures are logged inside
        /// OnNext instead.
        /// </summary>
        public void OnError(Exception error)
        {
        }

        public void OnNext(MessageModel value)
        {

            // Only SERVER-category messages are handled.
            if (value.Category == (int)Category.SERVER)
            {
                switch (value.Type)
                {
                    case (int)Types.SEND_SCREEN_TASK_REQ:
                        {
                            try
                            {                                
                                var deviceIds = new List<string>();
                                // An empty payload targets every online player; otherwise the
                                // payload is a JSON list of device ids.
                                if (value.DataLength == 0)
                                {
                                    // The online list is read when the message arrives, so players
                                    // connecting later are not included.
                                    deviceIds = Core.Players.OnlinePlayers.Select(c => c.ID).ToList();
                                }
                                else
                                {
                                    // If reading the ids throws, control jumps to the catch below
                                    // and the kill call is skipped, so the message stays cached.
                                    deviceIds = JsonHelper.DeserializeObject<List<string>>(Encoding.UTF8.GetString(value.Data));
                                }
                                // Sending runs on a background task, so OnNext returns at once and
                                // the message is killed without waiting for the pushes.
                                Task.Factory.StartNew(() => {
                                    // The using block disposes the process whether Process returns
                                    // or throws; an exception inside the task is not seen by the
                                    // surrounding catch.
                                    using (var process = new ScreenTaskProcess(this.Core, deviceIds))
                                    {
                                        process.Process();
                                    }
                                });
                                MessageCenter.Instance.KillMessage(value.MessageId);
                            }
                            catch (Exception e)
                            {
                                // Logging here means the request is neither retried nor pended; it
                                // simply remains in the cache until killed or expired.
                                Core.log.Error(e);
                            }
                        }
                        break;
                    case (int)Types.DEVICE_ANTI:
                        {
                            try
                            {
                                // Removing before adding means this handler stays attached once
                                // even after many DEVICE_ANTI messages, so each completion
                                // triggers one kill or pend.
                                Core.DB.UpdatePasswordByDeviceIdCompleted -= new DBClient.UpdatePasswordByDeviceIdCompletedEventHandler(DB_UpdatePasswordByDeviceIdCompleted);
                                Core.DB.UpdatePasswordByDeviceIdCompleted += new DBClient.UpdatePasswordByDeviceIdCompletedEventHandler(DB_UpdatePasswordByDeviceIdCompleted);
                                // MessageId travels as the user state, so the completion handler
                                // knows which message to kill or pend.
                                Core.DB.UpdatePasswordByDeviceIdAsync(value.TargetId, value.MessageId);
                            }
                            catch (Exception e)
                            {
                                Core.log.Error(e);
                            }
                        }
                        break;
                }
            }
        }


        void DB_UpdatePasswordByDeviceIdCompleted(object sender, DBClient.UpdatePasswordByDeviceIdCompletedEventArgs e)
        {
            try
            {
                // Success needs both no error and a true result; anything else pends the message.
                if (e.Error == null && e.Result)
                {
                    // UserState is the MessageId passed to UpdatePasswordByDeviceIdAsync, so this
                    // removes the cached entry and deletes it in the database.
                    MessageCenter.Instance.KillMessage(e.UserState.ToString());
                }
                else
                {
                    MessageCenter.Instance.PendMessage(e.UserState.ToString());
                }
            }
            catch (Exception ex)
            {
                Core.log.Error(ex);
            }
        }

        void DB_GetScreenStateByDeviceIdCompleted(object sender, DBClient.GetScreenStateByDeviceIdCompletedEventArgs e)
        {
            try
            {
                // The user state carries the device id; a call started without one is ignored.
                if (e.Error == null && e.UserState != null)
                {
                    // The result is a JSON string; a null model skips the update without raising.
                    ResponseModel model = JsonHelper.DeserializeObject<ResponseModel>(e.Result);
                    // First is compared case-insensitively with "true", and Second is stored as
                    // the device's screen state.
                    if (model != null && model.First.ToString().ToLower() == "true")
                    {
                        // This set call is synchronous, and its return value is discarded.
                        Core.DB.SetScreenStateByDeviceId(e.UserState.ToString(), model.Second.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                Core.log.Error(ex);
            }
        }

        /// <summary>
        /// Set-state completions are received but nothing is done with them.
        /// </summary>
        void DB_SetScreenStateByDeviceIdCompleted(object sender, DBClient.SetScreenStateByDeviceIdCompletedEventArgs e)
        {
        }

        /// <summary>
        /// Builds a transit request addressed to one device, with a fixed 60-second expiry and a
        /// flag of 0, carrying the given type and content.
        /// </summary>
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




    }
}
