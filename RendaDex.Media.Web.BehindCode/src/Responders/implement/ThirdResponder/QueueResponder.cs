/*
 * Turns queue requests into calls on QueueService and notifies online players when queued items
 * are sent or deleted. Process dispatches on the "action" parameter. The send and delete-by-id
 * handlers map each item's Code, plus the shared code "-1", to player device ids through
 * PlayerService, call the queue service, keep only the devices MediaServerTool reports as online,
 * and push one TransitAsyn notification with code 10001 to them. Other handlers update send state
 * or business counts, remove items, or read remaining queue data. Every reply is a ResponseCode
 * whose ErrorCode is "0" on success and "1" after an exception; send and delete-by-id also use
 * "627".
 */
using MyJson = Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Serialization;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Service;
using RendaDex.Media.Web.BehindCode.Utility;
using RendaDex.Media.Model.SecondaryDB;
using RendaDex.Media.Web.BehindCode.Models;

namespace RendaDex.Media.Web.BehindCode.Responders.implement.ThirdResponder
{
    public class QueueResponder:BaseResponder, IResponder
    {
        #region IResponder 成员
        public string ID
        {
            get
            {
                return "queue";
            }
        }
        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            string action = request.Params.Get("action");
            switch (action)
            {
                case "send":
                    Send(request, response);
                    break;
                case "sendlist":
                    SendList(request, response);
                    break;
                case "sendlist2":
                    SendList2(request, response);
                    break;
                case "deletebyid":
                    DeleteByID(request, response);
                    break;
                case "deletenomessage":
                    DeleteNoMessage(request, response);
                    break;
                case "updatestate":
                    UpdateState(request, response);
                    break;
                case "updatebusinesscount":
                    UpdateBusinessCount(request, response);
                    break;
                #region 
                case "getqueuedata":
                    GetQueueData(request, response);
                    break;
                #endregion
            }
        }
        #endregion
        #region method
        /// <summary>
        /// Handles a single item: its devices are looked up, Send is called once with the whole
        /// device list, and a notification follows only when Send succeeds.
        /// </summary>
        void Send(HttpRequest request, HttpResponse response)
        {
            string data = request.Params.Get("data");
            ResponseCode rep = new ResponseCode ();
            try
            {
                QueueModel model = JsonHelper.DeserializeObject1<QueueModel>(data, true);
                QueueService qservice = ServiceManager.GetByType(typeof(QueueService)) as QueueService;
                PlayerService pservice = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;
                List<string> deviceIdList = new List<string>();
                // Devices registered under the item's own code and under "-1" both receive the
                // item. Here the two lookups are not deduplicated, so a device found by both
                // appears twice in the list passed to Send.
                foreach (PlayerModel pm in pservice.FindByCode(model.Code))
                {
                    deviceIdList.Add(pm.DeviceId);
                }
                foreach (PlayerModel pm in pservice.FindByCode("-1"))
                {
                    deviceIdList.Add(pm.DeviceId);
                }
                if (deviceIdList.Count > 0)
                {
                    // When Send returns false, ErrorCode is not assigned here, so the response
                    // carries the ResponseCode default and no notification goes out.
                    if (qservice.Send(model, deviceIdList))
                    {
                        List<string> playerIdList = new List<string>();
                        // Only devices in the online list are notified; offline devices are left
                        // out of the notification.
                        List<string> playingPlayers = MediaServerTool.GetOnlinePlayers();
                        foreach (string deviceid in deviceIdList)
                        {
                            if (playingPlayers.Contains(deviceid))
                                playerIdList.Add(deviceid);
                        }
                        // 发送通知
                        MediaServerTool.TransitAsyn(10001, playerIdList, null);
                        rep.ErrorCode = "0";
                    }
                }
                else
                {
                    // Code 627 is returned when neither the item's code nor "-1" matches any
                    // player. In that case Send is not called.
                    rep.ErrorCode = "627";
                }
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                rep.ErrorCode = "1";
            }

            ResponseWrite(rep);
        }
        /// <summary>
        /// Sends several items in order and sends one notification at the end. deviceIdList is
        /// rebuilt for each item, while playerIdList collects online devices across all items
        /// without repeats. For example, item A on d1,d2 and item B on d1,d3, with d1 and d3
        /// online, sends both items and notifies [d1, d3] once.
        /// </summary>
        void SendList(HttpRequest request, HttpResponse response)
        {
            string data = request.Params.Get("data");
            ResponseCode rep = new ResponseCode();
            try
            {
                List<QueueModel> modelList = JsonHelper.DeserializeObject1<List<QueueModel>>(data, true);
                QueueService qservice = ServiceManager.GetByType(typeof(QueueService)) as QueueService;
                PlayerService pservice = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;
                List<string> deviceIdList = new List<string>();
                List<string> playerIdList = new List<string>();
                foreach (QueueModel model in modelList)
                {
                    // Cleared for each item so that each item goes only to the devices of its own
                    // code plus "-1".
                    deviceIdList.Clear();
                    foreach (PlayerModel pm in pservice.FindByCode(model.Code))
                    {
                        if (!deviceIdList.Contains(pm.DeviceId))
                        {
                            deviceIdList.Add(pm.DeviceId);
                        }
                    }
                    foreach (PlayerModel pm in pservice.FindByCode("-1"))
                    {
                        if (!deviceIdList.Contains(pm.DeviceId))
                        {
                            deviceIdList.Add(pm.DeviceId);
                        }
                    }
                    if (deviceIdList.Count > 0)
                    {
                        if (qservice.Send(model, deviceIdList))
                        {
                            // The online list is fetched again for every item that is sent
                            // successfully.
                            List<string> playingPlayers = MediaServerTool.GetOnlinePlayers();
                            foreach (string deviceid in deviceIdList)
                            {
                                if (playingPlayers.Contains(deviceid) && !playerIdList.Contains(deviceid))
                                {
                                    playerIdList.Add(deviceid);
                                }
                            }
                        }
                        else
                        {
                            // The first failed Send stops the loop with code 1. Earlier items have
                            // already been sent, but because the code is no longer "0", nobody is
                            // notified.
                            rep.ErrorCode = "1";
                            break;
                        }
                        rep.ErrorCode = "0";
                    }
                    else
                    {
                        // A device-matching failure also stops the loop, leaving earlier items
                        // sent without a notification.
                        rep.ErrorCode = "627";
                        break;
                    }
                }
                // The notification depends on the last code assigned. An empty list never sets
                // "0", so nothing is notified and the default code is returned.
                if (rep.ErrorCode == "0")
                {
                    // 发送通知
                    MediaServerTool.TransitAsyn(10001, playerIdList, null);
                    rep.ErrorCode = "0";
                }
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                rep.ErrorCode = "1";
            }

            ResponseWrite(rep);
        }
        /// <summary>
        /// 发送事件、注册事件
        /// 达到最终有效期去推进插播队列
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        void SendList2(HttpRequest request, HttpResponse response)
        {
            string data = request.Params.Get("data");
            ResponseCode rep = new ResponseCode();
            try
            {
                // The payload is a JSON array of two arrays: the first holds items to send, the
                // second holds items whose send state is updated. Fewer than two inner arrays
                // makes the indexing below throw, and the response code becomes 1.
                List<List<QueueModel>> QueueList = JsonHelper.DeserializeObject1<List<List<QueueModel>>>(data, true);
                QueueService qservice = ServiceManager.GetByType(typeof(QueueService)) as QueueService;
                PlayerService pservice = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;
                List<string> deviceIdList = new List<string>();
                List<string> playerIdList = new List<string>();
                List<QueueModel> modelList = new List<QueueModel>();
                // AddRange copies each inner list, so a null inner array throws
                // ArgumentNullException and the request reports 1.
                modelList.AddRange(QueueList[0]);
                List<QueueModel> UpdateList = new List<QueueModel>();
                UpdateList.AddRange(QueueList[1]);
                foreach (QueueModel model in modelList)
                {
                    deviceIdList.Clear();
                    foreach (PlayerModel pm in pservice.FindByCode(model.Code))
                    {
                        if (!deviceIdList.Contains(pm.DeviceId))
                        {
                            deviceIdList.Add(pm.DeviceId);
                        }
                    }
                    foreach (PlayerModel pm in pservice.FindByCode("-1"))
                    {
                        if (!deviceIdList.Contains(pm.DeviceId))
                        {
                            deviceIdList.Add(pm.DeviceId);
                        }
                    }
                    if (deviceIdList.Count > 0)
                    {
                        // Unlike SendList, a false result from Send neither stops the loop nor
                        // changes the code. The response can therefore report 0 for an item that
                        // was not sent.
                        if (qservice.Send(model, deviceIdList))
                        {
                            List<string> playingPlayers = MediaServerTool.GetOnlinePlayers();
                            foreach (string deviceid in deviceIdList)
                            {
                                if (playingPlayers.Contains(deviceid) && !playerIdList.Contains(deviceid))
                                {
                                    playerIdList.Add(deviceid);
                                }
                            }
                        }
                        rep.ErrorCode = "0";
                    }
                    else
                    {
                        rep.ErrorCode = "627";
                        // Breaking here skips the remaining send items but not the update step
                        // below.
                        break;
                    }
                }
                #region
                if (UpdateList.Count>0)
                {
                    // A non-empty update list runs after the send loop and sets the code to 0.
                    // This replaces a 627 from the loop, so the notification then goes to the
                    // players collected before the break.
                    qservice.UpdateSendState(UpdateList);
                    rep.ErrorCode = "0";
                }
                #endregion
                if (rep.ErrorCode == "0")
                {
                    // 发送通知
                    MediaServerTool.TransitAsyn(10001, playerIdList, null);
                    rep.ErrorCode = "0";
                }
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                rep.ErrorCode = "1";
            }

            ResponseWrite(rep);
        }
        void UpdateState(HttpRequest request, HttpResponse response)
        {
            string data = request.Params.Get("data");
            ResponseCode rep = new ResponseCode();
            try
            {
                // An empty list skips the service call but still reports 0. A null result fails on
                // Count and reports 1.
                List<QueueModel> modelList = JsonHelper.DeserializeObject1<List<QueueModel>>(data, true);
                QueueService qservice = ServiceManager.GetByType(typeof(QueueService)) as QueueService;
                if (modelList.Count > 0)
                {
                    qservice.UpdateSendState(modelList);
                }
                rep.ErrorCode = "0";
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                rep.ErrorCode = "1";
            }

            ResponseWrite(rep);
        }
        void UpdateBusinessCount(HttpRequest request, HttpResponse response)
        {
            string data = request.Params.Get("data");
            ResponseCode rep = new ResponseCode();
            try
            {
                // Works the same way as UpdateState, but hands the list to UpdateBusinessCount.
                List<QueueModel> modelList = JsonHelper.DeserializeObject1<List<QueueModel>>(data, true);
                QueueService qservice = ServiceManager.GetByType(typeof(QueueService)) as QueueService;
                if (modelList.Count > 0)
                {
                    qservice.UpdateBusinessCount(modelList);
                }
                rep.ErrorCode = "0";
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                rep.ErrorCode = "1";
            }

            ResponseWrite(rep);
        }
        void DeleteByID(HttpRequest request, HttpResponse response)
        {
            string data = request.Params.Get("data");
            ResponseCode rep = new ResponseCode ();
            try
            {
                List<QueueModel> modelList = JsonHelper.DeserializeObject1<List<QueueModel>>(data, true);
                QueueService qservice = ServiceManager.GetByType(typeof(QueueService)) as QueueService;
                PlayerService pservice = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;
                // deviceIdList is never cleared between items, so devices accumulate over the
                // whole list. Once any item matches a device, every later item passes the count
                // check below.
                List<string> deviceIdList = new List<string>();
                List<string> playerIdList = new List<string>();
                foreach (QueueModel model in modelList)
                {
                    foreach (PlayerModel pm in pservice.FindByCode(model.Code))
                    {
                        if (!deviceIdList.Contains(pm.DeviceId)) {
                            deviceIdList.Add(pm.DeviceId);
                        }
                    }
                    foreach (PlayerModel pm in pservice.FindByCode("-1"))
                    {
                        if (!deviceIdList.Contains(pm.DeviceId))
                        {
                            deviceIdList.Add(pm.DeviceId);
                        }
                    }
                    if (deviceIdList.Count > 0)
                    {
                        // The delete uses the item's Id; the device lookup only decides who is
                        // notified. A false result from DeleteByID still leaves the code at 0 but
                        // adds none of those devices.
                        if (qservice.DeleteByID(model.Id))
                        {
                            List<string> playingPlayers = MediaServerTool.GetOnlinePlayers();
                            foreach (string deviceid in deviceIdList)
                            {
                                if (playingPlayers.Contains(deviceid) && !playerIdList.Contains(deviceid))
                                {
                                    playerIdList.Add(deviceid);
                                }
                            }
                        }
                        rep.ErrorCode = "0";
                    }
                    else {
                        // Code 627 stops the loop before later items are deleted, and no
                        // notification is sent.
                        rep.ErrorCode = "627";
                        break;
                    }
                }
                if (rep.ErrorCode == "0")
                {
                    // 发送通知
                    MediaServerTool.TransitAsyn(10001, playerIdList, null);
                    rep.ErrorCode = "0";
                }
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                rep.ErrorCode = "1";
            }

            ResponseWrite(rep);
        }
        /// <summary>
        /// 超时删除无符合条件的插播信息
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        void DeleteNoMessage(HttpRequest request, HttpResponse response)
        {
            string data = request.Params.Get("data");
            ResponseCode rep = new ResponseCode();
            try
            {
                List<QueueModel> modelList = JsonHelper.DeserializeObject1<List<QueueModel>>(data, true);
                QueueService qservice = ServiceManager.GetByType(typeof(QueueService)) as QueueService;
                // Each delete runs in its own try, so one failing item does not stop the rest.
                // Such failures are neither logged nor reported.
                foreach (QueueModel model in modelList)
                {
                    try
                    {
                        qservice.DeleteByID(model.Id);
                    }
                    catch 
                    {
                    }
                    // The code is set inside the loop, so an empty list leaves it at the
                    // ResponseCode default.
                    rep.ErrorCode = "0";
                }
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                rep.ErrorCode = "1";
            }

            ResponseWrite(rep);
        }
        #endregion
        #region
        /// <summary>
        /// 获取插播队列剩余数据
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        void GetQueueData(HttpRequest request, HttpResponse response)
        {
            ResponseCode rep = new ResponseCode();
            try
            {
                QueueService qservice = ServiceManager.GetByType(typeof(QueueService)) as QueueService;
                // The queue service is always called with the fixed arguments 0 and 50. The
                // resulting list is returned in Data only on success.
                List<QueueModel> data =qservice.GetQueueData(0, 50);
                rep.ErrorCode = "0";
                rep.Data = data;
            }
            catch
            {
                // Failures here are not logged, and Data stays unset.
                rep.ErrorCode = "1";
            }
            ResponseWrite(rep);
        }
        #endregion
    }
}
