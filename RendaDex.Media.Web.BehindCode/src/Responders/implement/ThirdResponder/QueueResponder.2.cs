/*
 * Handles queue requests selected by the "action" parameter. Each handler reads JSON from the
 * "data" parameter, turns it into QueueModel objects and calls QueueService. The insert and delete
 * handlers first resolve target device ids through PlayerService. After a successful write, the
 * targets that also appear in MediaServerTool's online player list are notified with a single
 * TransitAsyn call using code 10001. Every handler fills a ResponseCode whose ErrorCode is "0" for
 * success, "627" when no device matches and "1" after a caught exception, and sends it with
 * ResponseWrite.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using RendaDex.Media.Serialization;
using RendaDex.Media.Service;
using RendaDex.Media.Model.SecondaryDB;
using RendaDex.Media.Web.BehindCode.Models;
using Newtonsoft.Json;
using RendaDex.Media.Web.BehindCode.Utility;

namespace RendaDex.Media.Web.BehindCode.Responders.implement.ThirdResponder
{
    /// <summary>
    /// 媒体文件播放队列对象控制类
    /// </summary>
    public class QueueResponder : BaseResponder, IResponder
    {
        public string ID
        {
            get { return "queue"; }
        }

        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;

            // The action name is matched exactly and is case-sensitive. A missing or unknown
            // action matches no case, so nothing is written to the response.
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
                    DeleteByID(request,response);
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
                case "getqueuedata":
                    GetQueueData(request, response);
                    break;

            }
        }

        /// <summary>
        /// 向队列中插入数据
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void Send(HttpRequest request,HttpResponse response)
        {
            // For this action, data holds a single QueueModel object, not an array.
            string data = request.Params.Get("data");
            ResponseCode rc = new ResponseCode();
            try
            {
                QueueModel queueModel =  JsonHelper.DeserializeObject1<QueueModel>(data, true);
                QueueService service = ServiceManager.GetByType(typeof(QueueService)) as QueueService;
                PlayerService playerService = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;
                // The targets are the devices registered under the message's Code plus every
                // device registered under "-1". No duplicate check is made here, so a device found
                // by both lookups is added twice and can be notified twice.
                List<string> deviceIds = new List<string>();
                foreach (var deviceInfo in playerService.FindByCode(queueModel.Code))
                {
                    deviceIds.Add(deviceInfo.DeviceId);
                }
                foreach (var deviceInfo in playerService.FindByCode("-1"))
                {
                    deviceIds.Add(deviceInfo.DeviceId);
                }
                // The message is stored only when there is at least one target. With no targets
                // nothing is written to the queue and the caller gets "627".
                if (deviceIds.Count > 0)
                {
                    // When Send returns false, no notification goes out and ErrorCode keeps the
                    // value ResponseCode was created with.
                    if (service.Send(queueModel,deviceIds))
                    {
                        //通知资源播放

                        List<string> notifyDeviceIds = new List<string>();
                        // The online list is read after the write, so only currently connected
                        // targets are told. For example, targets A, B and C with B and C online
                        // gives notifyDeviceIds B, C.
                        List<string> onlinePlayers = MediaServerTool.GetOnlinePlayers();
                        foreach (var deviceId in deviceIds)
                        {
                            if (onlinePlayers.Contains(deviceId))  notifyDeviceIds.Add(deviceId);
                        }

                        // The call is made even when no target is online, in which case the list
                        // is empty.
                        MediaServerTool.TransitAsyn(10001, notifyDeviceIds, null);

                        rc.ErrorCode = "0";
                    }
                }
                else
                {
                    rc.ErrorCode = "627";
                }
            }
            catch (Exception ex)
            {
                // Any exception from parsing, device lookup, storing or notifying ends up here.
                // The error is logged and "1" is returned.
                nlog.Error(ex);
                rc.ErrorCode = "1";
            }

            ResponseWrite(rc);
        }

        /// <summary>
        /// 向队列中插入多条数据
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void SendList(HttpRequest request, HttpResponse response)
        {
            string data = request.Params.Get("data");
            ResponseCode rc = new ResponseCode();
            try
            {
                List<QueueModel> queueModelList = JsonHelper.DeserializeObject1<List<QueueModel>>(data, true);
                QueueService service = ServiceManager.GetByType(typeof(QueueService)) as QueueService;
                PlayerService playerService = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;
                List<string> deviceIds = new List<string>();
                // notifyDeviceIds gathers targets from all messages and never repeats a device, so
                // each online device is notified at most once per request.
                List<string> notifyDeviceIds = new List<string>();

                foreach (var queueModel in queueModelList)
                {
                    // Clearing the list per message means each Send receives only that message's
                    // own targets.
                    deviceIds.Clear();
                    foreach (var deviceInfo in playerService.FindByCode(queueModel.Code))
                    {
                        // The Contains checks keep deviceIds unique, so a device found under both
                        // the Code and "-1" is passed once.
                        if(!deviceIds.Contains(deviceInfo.DeviceId))
                        {
                            deviceIds.Add(deviceInfo.DeviceId);
                        }
                    }
                    foreach (var deviceInfo in playerService.FindByCode("-1"))
                    {
                        if (!deviceIds.Contains(deviceInfo.DeviceId))
                        {
                            deviceIds.Add(deviceInfo.DeviceId);
                        }
                    }
                    // A message with no targets sets "627" and stops the loop. Messages stored
                    // before it stay in the queue, but nobody is notified, because the final check
                    // needs "0".
                    if (deviceIds.Count > 0)
                    {
                        // A false from Send sets "1" and stops the loop, so neither the messages
                        // after it nor the notification are processed.
                        if (service.Send(queueModel,deviceIds))
                        {
                            //通知资源播放

                            List<string> onlinePlayers = MediaServerTool.GetOnlinePlayers();
                            foreach (var device in deviceIds)
                            {
                                
                                // The online list is fetched again for every message, and only
                                // devices that are online and not yet collected are added.
                                if(onlinePlayers.Contains(device)&&!notifyDeviceIds.Contains(device)) notifyDeviceIds.Add(device);
                            }
                         
                        }
                        else
                        {
                            rc.ErrorCode = "1";
                            break;
                        }

                        // This is reached only after a successful Send, so "0" here means the
                        // latest message was stored.
                        rc.ErrorCode = "0";
                    }
                    else
                    {
                        //停止此通知
                        rc.ErrorCode = "627";
                        break;
                    }
                }

                // The single notification runs only if the last recorded result is "0". With an
                // empty list the loop never runs and ErrorCode is left as constructed.
                if (rc.ErrorCode == "0")
                {
                    MediaServerTool.TransitAsyn(10001, notifyDeviceIds, null);
                    rc.ErrorCode = "0";
                }
            }                
            catch (Exception ex)
            {
                // If an exception occurs partway through, the messages already stored stay in the
                // queue, but "1" is reported and no notification is sent.
                nlog.Error(ex);
                rc.ErrorCode = "1";
            }

            ResponseWrite(rc);
        }

        /// <summary>
        /// 向队列中插入多条数据,第一条sendstate置为4.
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void SendList2(HttpRequest request, HttpResponse response)
        {
            string data = request.Params.Get("data");
            ResponseCode rc = new ResponseCode();
            try
            {
                // Here data must be an array of two arrays. The first holds messages to insert and
                // the second holds models whose send state is updated. For example, [[a,b],[c]]
                // sends a and b and then updates c. If fewer than two inner lists are given, an
                // ArgumentOutOfRangeException is raised and caught, which returns "1".
                List<List<QueueModel>> listTag = JsonHelper.DeserializeObject1<List<List<QueueModel>>>(data, true);
                QueueService service = ServiceManager.GetByType(typeof(QueueService)) as QueueService;
                PlayerService playerService = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;
                List<string> deviceIds = new List<string>();
                List<string> notifyDeviceIds = new List<string>();
                List<QueueModel> QueueModelList1 = new List<QueueModel>();
                QueueModelList1.AddRange(listTag[0]);
                List<QueueModel> QueueModelList2 = new List<QueueModel>();
                QueueModelList2.AddRange(listTag[1]);
                foreach (var queueModel in QueueModelList1)
                {
                    deviceIds.Clear();
                    foreach (var deviceInfo in playerService.FindByCode(queueModel.Code))
                    {
                        if (!deviceIds.Contains(deviceInfo.DeviceId))
                        {
                            deviceIds.Add(deviceInfo.DeviceId);
                        }
                    }
                    foreach (var deviceInfo in playerService.FindByCode("-1"))
                    {
                        if (!deviceIds.Contains(deviceInfo.DeviceId))
                        {
                            deviceIds.Add(deviceInfo.DeviceId);
                        }
                    }
                    if (deviceIds.Count > 0)
                    {
                        // Send's result only decides whether targets are collected for
                        // notification. The loop continues and records "0" either way.
                        if (service.Send(queueModel, deviceIds))
                        {
                            //通知资源播放

                            List<string> onlinePlayers = MediaServerTool.GetOnlinePlayers();
                            foreach (var device in deviceIds)
                            {

                                if (onlinePlayers.Contains(device) && !notifyDeviceIds.Contains(device)) notifyDeviceIds.Add(device);
                            }

                        }
                        rc.ErrorCode = "0";
                    }
                    else
                    {
                        //停止此通知
                        rc.ErrorCode = "627";
                        break;
                    }
                }
                // This runs even after a "627" break. A non-empty second list then resets
                // ErrorCode to "0", so the notification still goes to the targets collected before
                // the break.
                if (QueueModelList2.Count > 0)
                {                
                    // The return value of UpdateSendState is not checked. Only an exception
                    // changes the result, to "1".
                    service.UpdateSendState(QueueModelList2);
                    rc.ErrorCode = "0";
                }
                if (rc.ErrorCode == "0")
                {
                    MediaServerTool.TransitAsyn(10001, notifyDeviceIds, null);
                    rc.ErrorCode = "0";
                }
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                rc.ErrorCode = "1";
            }

            ResponseWrite(rc);
        }

        /// <summary>
        /// Passes the whole parsed list to UpdateSendState in one call. An empty list skips the
        /// service but still returns "0".
        /// </summary>
        private void UpdateState(HttpRequest request, HttpResponse response)
        {
            string data = request.Params.Get("data");
            ResponseCode rc = new ResponseCode();
            try
            {
                List<QueueModel> queueModelList = JsonHelper.DeserializeObject1<List<QueueModel>>(data, true);
                QueueService service = ServiceManager.GetByType(typeof(QueueService)) as QueueService;
                if (queueModelList.Count > 0)
                {
                    service.UpdateSendState(queueModelList);
                }
                rc.ErrorCode = "0";
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                rc.ErrorCode = "1";
            }

            ResponseWrite(rc);
        }

        /// <summary>
        /// Same flow as UpdateState, except that the list goes to UpdateBusinessCount. The
        /// service's return value is not inspected.
        /// </summary>
        private void UpdateBusinessCount(HttpRequest request, HttpResponse response)
        {
            string data = request.Params.Get("data");
            ResponseCode rc = new ResponseCode();
            try
            {
                List<QueueModel> queueModelList = JsonHelper.DeserializeObject1<List<QueueModel>>(data, true);
                QueueService service = ServiceManager.GetByType(typeof(QueueService)) as QueueService;
                if (queueModelList.Count > 0)
                {
                   service.UpdateBusinessCount(queueModelList);
                }
                rc.ErrorCode = "0";
            }
            catch(Exception ex)
            {
                nlog.Error(ex);
                rc.ErrorCode = "1";
            }

            ResponseWrite(rc);
        }

        /// <summary>
        /// 根据数据库Id删除队列消息
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void DeleteByID(HttpRequest request, HttpResponse response)
        {
            string data = request.Params.Get("data");
            ResponseCode rc = new ResponseCode();
            try
            {
                List<QueueModel> queueModelList = JsonHelper.DeserializeObject1<List<QueueModel>>(data, true);
                QueueService service = ServiceManager.GetByType(typeof(QueueService)) as QueueService;
                PlayerService playerService = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;
                // Unlike SendList, deviceIds is never cleared between messages. Targets found for
                // earlier messages stay in the list and are notified again after later deletions.
                List<string> deviceIds = new List<string>();
                List<string> notifyDeviceIds = new List<string>();

                foreach (var queueModel in queueModelList)
                {
                    foreach (var deviceInfo in playerService.FindByCode(queueModel.Code))
                    {
                        if (!deviceIds.Contains(deviceInfo.DeviceId))
                        {
                            deviceIds.Add(deviceInfo.DeviceId);
                        }
                    }
                    foreach (var deviceInfo in playerService.FindByCode("-1"))
                    {
                        if (!deviceIds.Contains(deviceInfo.DeviceId))
                        {
                            deviceIds.Add(deviceInfo.DeviceId);
                        }
                    }
                    // Because the list keeps growing, once one message has found a target, every
                    // later message passes this check even if its own Code matches no device.
                    if (deviceIds.Count > 0)
                    {
                        // The deletion uses only the model's Id. A false result skips the
                        // notification step for this message, but "0" is still recorded below.
                        if (service.DeleteByID(queueModel.Id))
                        {
                            //通知资源播放

                            List<string> onlinePlayers = MediaServerTool.GetOnlinePlayers();
                            foreach (var device in deviceIds)
                            {
                                if (onlinePlayers.Contains(device) && !notifyDeviceIds.Contains(device)) notifyDeviceIds.Add(device);
                            }
                        }

                        rc.ErrorCode = "0";
                    }
                    else
                    {
                        //停止此通知
                        rc.ErrorCode = "627";
                        break;
                    }
                }

                if (rc.ErrorCode == "0")
                {
                    MediaServerTool.TransitAsyn(10001, notifyDeviceIds, null);
                    rc.ErrorCode = "0";
                }
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                rc.ErrorCode = "1";
            }

            ResponseWrite(rc);
        }

        /// <summary>
        /// Deletes each listed Id without looking up devices and without notifying any player.
        /// </summary>
        private void DeleteNoMessage(HttpRequest request, HttpResponse response)
        {
            string data = request.Params.Get("data");
            ResponseCode rc = new ResponseCode();
            try
            {
                List<QueueModel> queueModelList = JsonHelper.DeserializeObject1<List<QueueModel>>(data, true);
                QueueService service = ServiceManager.GetByType(typeof(QueueService)) as QueueService;

                foreach (var queueModel in queueModelList)
                {
                    // An exception from a single delete is discarded, so the remaining ids are
                    // still attempted and the result stays "0".
                    try
                    {
                        service.DeleteByID(queueModel.Id);
                    }
                    catch { }
                    // ErrorCode is set inside the loop, so an empty list leaves it as constructed.
                    rc.ErrorCode = "0";
                }
            }
                
            catch (Exception ex)
            {
                nlog.Error(ex);
                rc.ErrorCode = "1";
            }

            ResponseWrite(rc);
        }

        /// <summary>
        /// Takes no request input. The queue list returned by the service goes back in rc.Data.
        /// </summary>
        private void GetQueueData(HttpRequest request, HttpResponse response)
        {
 
            ResponseCode rc = new ResponseCode();
            try
            {
                QueueService service = ServiceManager.GetByType(typeof(QueueService)) as QueueService;
                // The fixed arguments 0 and 50 are passed on every call. An exception yields "1"
                // without being logged, unlike the other handlers.
                List<QueueModel> queueModelList = service.GetQueueData(0,50);
                rc.ErrorCode = "0";
                rc.Data = queueModelList;
            }
            catch
            {
                rc.ErrorCode = "1";
            }

            ResponseWrite(rc);
        }
    }
}
