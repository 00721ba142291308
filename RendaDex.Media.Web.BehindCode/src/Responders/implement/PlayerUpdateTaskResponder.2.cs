/*
 * Serves the "playerUpdateTask" web requests that list, create and delete update tasks for
 * playback terminals, and that look up update packs. Process reads the trimmed "action" parameter
 * and hands off to one private handler. Each handler gets its service from ServiceManager and
 * fills a ResponseModel: First is the success flag, Second the data, Third a total count and
 * Fourth an error message. The handler then writes that model with ResponseWrite, so a service
 * exception reaches the client as First=false. Create also writes an action log and pushes the new
 * task's id to the terminal over TCP, waiting through timeout frames for a reply.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Web;
using NLog;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.File;
using RendaDex.Media.Model.NetWork;
using RendaDex.Media.Model.Web;
using RendaDex.Media.NetWork;
using RendaDex.Media.Serialization;
using RendaDex.Media.Service;
using RendaDex.Media.Web.BehindCode.Utility;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    /// <summary>
    /// 播放终端更新任务Responder
    /// </summary>
    public class PlayerUpdateTaskResponder : BaseResponder, IResponder
    {
        public string ID
        {
            get
            {
                return "playerUpdateTask";
            }
        }

        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;

            string action = request.Params.Get("action");
            if (!String.IsNullOrEmpty(action))
            {
                action = action.Trim();
            }
            // Matching is exact and case-sensitive after trimming, so the client must send
            // "destory" as spelled here. A missing or unknown action matches no case, and nothing
            // is written to the response.
            switch (action)
            {
                case "read":
                {
                    Read(request, response);
                    break;
                }
                case "create":
                {
                    Create(request, response);
                    break;
                }
                case "destory":
                {
                    Destroy(request, response);
                    break;
                }
                case "getupdatepacklist":
                {
                    GetUpdatePackList(request, response);
                    break;
                }
                case "findpagebypackpath":
                {
                    FindPageByPackPath(request, response);
                    break;
                }
            }
        }

        /// <summary>
        /// Reads the paging and sorting parameters and returns one page of tasks plus the total row
        /// count.
        /// </summary>
        private void Read(HttpRequest request, HttpResponse response)
        {
            string s = String.Empty;

            // Defaults are page 1, start 0 and limit 1. These values are parsed before the try
            // block, so a non-numeric value throws out of Read instead of becoming a First=false
            // response.
            int page = 1;
            s = request.Params.Get("page");
            if (!String.IsNullOrEmpty(s)) page = Convert.ToInt32(s);

            int start = 0;
            s = request.Params.Get("start");
            if (!String.IsNullOrEmpty(s)) start = Convert.ToInt32(s);

            int limit = 1;
            s = request.Params.Get("limit");
            if (!String.IsNullOrEmpty(s)) limit = Convert.ToInt32(s);

            string sort = String.Empty;
            string dir = String.Empty;
            FindSorter(request.Params.Get("sort"), out sort, out dir);

            // The client's "playerName" column becomes "name" before sorting. Every other sort
            // field passes through unchanged.
            sort = sort == "playerName" ? "name" : sort;

            ResponseModel resp = new ResponseModel();
            try
            {
                int count = 0;
                PlayerUpdateTaskService service = ServiceManager.GetByType(typeof(PlayerUpdateTaskService)) as PlayerUpdateTaskService;
                // PageFind returns only the requested rows. It writes the total match count into
                // count by reference, and that count goes into Third so the client can size its
                // pager.
                IList<PlayerUpdateTaskModel> data = service.PageFind(page, start, limit, sort, dir, ref count);
                resp.First = true;
                resp.Second = data;
                resp.Third = count;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                resp.First = false;
                resp.Fourth = ex.Message;
            }

            ResponseWrite(resp, false);
        }

        /// <summary>
        /// Deserializes the "data" JSON into a task and stores it. It then reloads the task by its
        /// new id, so the response carries what was actually saved.
        /// </summary>
        private void Create(HttpRequest request, HttpResponse response)
        {
            //获取字符串
            string json = request.Params.Get("data");
            ResponseModel resp = new ResponseModel();
            try
            {
                PlayerUpdateTaskModel newData = JsonHelper.DeserializeObject<PlayerUpdateTaskModel>(json);
                PlayerUpdateTaskService service = ServiceManager.GetByType(typeof(PlayerUpdateTaskService)) as PlayerUpdateTaskService;

                // Both timestamps get the current time at creation, so FinishTime starts out equal
                // to CreateTime.
                newData.CreateTime = DateTime.Now;
                newData.FinishTime = DateTime.Now;
                string newid = service.Add(newData);
                // Reloading by the id that Add returned proves the row exists; a null result takes
                // the error branch below.
                newData = service.FindByID(newid);
                if (newData != null)
                {
                    resp.First = true;
                    resp.Second = newData;
                    // When the session has no user, the log entry keeps null Account and UserName
                    // instead of failing. The log names the terminal by its player name when one
                    // matches the device id, and otherwise by the raw Mac.
                    UserModel suser = HttpContext.Current.Session["USER"] as UserModel;
                    PlayerService playerservice = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;
                    PlayerModel palyer = playerservice.FindByDeviceId(newData.Mac);
                    service.AddActionLog(new ActionLogModel()
                    {
                        Actions = Translate("new update task to terminal") + ": " + (palyer != null ? palyer.Name : newData.Mac),
                        Ip = ClientTool.GetIpAddress(),
                        Time = DateTime.Now,
                        Type = "playerLog",
                        Account = suser != null ? suser.Account : null,
                        UserName = suser != null ? suser.Name : null
                    });
                }
                else
                {
                    resp.First = false;
                    // With a returned id of "abc", for example, the message reads "abc not
                    // exists".
                    resp.Fourth = newid + " not exists";
                }


                //发送更新命令
                SendUpdateTask(newData);
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                resp.First = false;
                resp.Fourth = ex.Message;
            }

            ResponseWrite(resp, false);
        }

        /// <summary>
        /// 发送更新命令
        /// </summary>
        /// <param name="task"></param>
        private void SendUpdateTask(PlayerUpdateTaskModel task)
        {
            // The socket is closed in the finally block on every path. Exceptions are only logged
            // here, so a failed send never changes the response that Create has already prepared.
            Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                //build data
                TransitRequestModel reqTask = new TransitRequestModel();
                // The target terminal is addressed by the task's Mac. The message content is only
                // the task id, with a 60-second expiry.
                reqTask.To = task.Mac;
                reqTask.TransitType = 601; //通用类型
                reqTask.ExpiredSeconds = 60;
                reqTask.Flag = 0;
                reqTask.Content = task.Id;
                // The transit request is packed as message type 301 before any connection is made.
                byte[] data = MessageHelper.Pack(301, reqTask);
                //build data ok
                s.SendTimeout = s.ReceiveTimeout = WebConfiguration.Timeout * 1000; //超时
                IPEndPoint remote = new System.Net.IPEndPoint(IPAddress.Parse(WebConfiguration.Adress), WebConfiguration.Port);
                s.Connect(remote);
                TCPSafeOperator.Send(s, data);

                bool tryreceive = true;
                TransitResponseModel resptask = null;
                // Each pass reads one frame. The loop repeats only for type 5 or 303; any other
                // type, including one not listed, ends it after a single frame.
                while (tryreceive)
                {
                    tryreceive = false;

                    // A frame header is a 4-byte type followed by a 4-byte body length, both
                    // big-endian. For example, the bytes 00 00 01 2E become 302 after
                    // NetworkToHostOrder.
                    data = TCPSafeOperator.Receive(s, 4);
                    int type = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(data, 0));

                    data = TCPSafeOperator.Receive(s, 4);
                    int length = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(data, 0));


                    data = null;
                    // A zero or negative length means there is no body, and data stays null.
                    if (0 < length)
                    {
                        data = TCPSafeOperator.Receive(s, length);
                    }
                    nlog.Debug("data='{0}'", data);
                    nlog.Debug("type='{0}'", type);
                    //处理不同的类型
                    switch (type)
                    {
                        case 0:
                            {
                                //request->response
                                break;
                            }
                        case 2:
                            {
                                //command and response
                                break;
                            }
                        case 3:
                            {
                                //response
                                break;
                            }
                        case 4:
                            {
                                //request
                                break;
                            }
                        case 5:
                            {
                                //time out
                                tryreceive = true;
                                break;
                            }
                        case 302: //TransitResponse
                            {
                                // A 302 frame is decoded into a TransitResponseModel only when it
                                // carried a body.
                                if (data != null)
                                {
                                    resptask = MessageHelper.Unpack<TransitResponseModel>(data);
                                }
                                break;
                            }
                        case 303: //Request timeout
                            {
                                tryreceive = true;
                                break;
                            }
                        case 1: //退出
                            {
                                break;
                            }
                    }
                }

                // After the loop a CLIENT_EXIT message goes out with a plain Socket.Send, before
                // the finally block closes the socket.
                s.Send(MessageHelper.Pack((int)MessageType.CLIENT_EXIT));
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }
            finally
            {
                s.Close();
            }
        }

        /// <summary>
        /// Takes a JSON array of task ids, gathers the matching terminal names for the action log,
        /// then deletes all the ids in one call.
        /// </summary>
        private void Destroy(HttpRequest request, HttpResponse response)
        {
            //获取字符串
            string json = request.Params.Get("data");
            ResponseModel resp = new ResponseModel();
            try
            {
                List<String> obj = JsonHelper.DeserializeObject<List<String>>(json);
                PlayerUpdateTaskService service = ServiceManager.GetByType(typeof(PlayerUpdateTaskService)) as PlayerUpdateTaskService;

                UserModel suser = HttpContext.Current.Session["USER"] as UserModel;
                PlayerService playerservice = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;
                StringBuilder content = new StringBuilder();
                foreach (String key in obj)
                {
                    //日志记录使用
                    PlayerUpdateTaskModel playerTask = service.FindByID(key);
                    // Ids with no stored task, or whose Mac matches no player, are left out of the
                    // log text. They are still passed to the delete below.
                    if (playerTask == null)
                    {
                        continue;
                    }
                    PlayerModel palyer = playerservice.FindByDeviceId(playerTask.Mac);
                    if (palyer == null)
                    {
                        continue;
                    }
                    content.AppendFormat("{0},", palyer.Name);
                }
                // The names are looked up before the delete because FindByID needs the rows to
                // still exist. The delete receives the full original list.
                bool ret = service.DeleteByIDSet(obj);
                if (ret)
                {
                    resp.First = true;
                    if (content.Length > 0)
                        content.Remove(content.Length - 1, 1);
                    service.AddActionLog(new ActionLogModel()
                    {
                        Actions = Translate("delete terminal update task") + ": " + content.ToString(),
                        Ip = ClientTool.GetIpAddress(),
                        Time = DateTime.Now,
                        Type = "playerLog",
                        Account = suser.Account,
                        UserName = suser.Name
                    });
                }
                else
                {
                    resp.First = false;
                    resp.Fourth = "destroy error";
                }
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                resp.First = false;
                resp.Fourth = ex.Message;
            }

            ResponseWrite(resp, false);
        }

        /// <summary>
        /// Returns the update pack list. count is never filled in here, so Third is always 0.
        /// </summary>
        private void GetUpdatePackList(HttpRequest request, HttpResponse response)
        {
            ResponseModel resp = new ResponseModel();
            try
            {
                int count = 0;
                PlayerUpdateTaskService service = ServiceManager.GetByType(typeof(PlayerUpdateTaskService)) as PlayerUpdateTaskService;
                IList<PlayerUpdateTaskModel> data = service.GetUpdatePackList();
                resp.First = true;
                resp.Second = data;
                resp.Third = count;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                resp.First = false;
                resp.Fourth = ex.Message;
            }

            ResponseWrite(resp, false);
        }

        /// <summary>
        /// Pages tasks for one pack path, with optional filters on device id and player name. A
        /// missing parameter is treated as an empty string.
        /// </summary>
        private void FindPageByPackPath(HttpRequest request, HttpResponse response)
        {
            ResponseModel resp = new ResponseModel();
            try
            {
                string packPath = request.Params.Get("packPath"); //更新包,也是版本号
                string playerName = request.Params.Get("playerName"); //播放终端名称
                string deviceId = request.Params.Get("deviceId"); //播放终端设备ID
                if (string.IsNullOrEmpty(packPath)) { packPath = ""; }
                if (string.IsNullOrEmpty(playerName)) { playerName = ""; }
                if (string.IsNullOrEmpty(deviceId)) { deviceId = ""; }
                string s = string.Empty;
                int start = 0;
                s = request.Params.Get("start");
                if (!string.IsNullOrEmpty(s)) start = Convert.ToInt32(s);
                int limit = 1;
                s = request.Params.Get("limit");
                if (!string.IsNullOrEmpty(s)) limit = Convert.ToInt32(s);

                // Builds an extra SQL condition fragment in which each clause starts with " and ".
                // A trailing "*" asks for a contains match: "abc*" gives " and deviceId like
                // '%abc%' ". Without the star, the value must match exactly. An empty filter adds
                // no clause.
                StringBuilder cons = new StringBuilder();
                if (!string.IsNullOrEmpty(deviceId))
                {
                    if (deviceId.EndsWith("*"))
                    {
                        cons.AppendFormat(" and deviceId like '%{0}%' ", EscapeSqlLiteral(deviceId.Remove(deviceId.Length - 1)));
                    }
                    else
                    {
                        cons.AppendFormat(" and deviceId ='{0}'", EscapeSqlLiteral(deviceId));
                    }
                }

                if (!string.IsNullOrEmpty(playerName))
                {
                    if (playerName.EndsWith("*"))
                    {
                        cons.AppendFormat(" and name like '%{0}%' ", EscapeSqlLiteral(playerName.Remove(playerName.Length - 1)));
                    }
                    else
                    {
                        cons.AppendFormat(" and name ='{0}'", EscapeSqlLiteral(playerName));
                    }
                }

                // count is filled in by reference with the total number of matches, while data
                // holds only the rows from start up to limit.
                int count = 0;
                PlayerUpdateTaskService service = ServiceManager.GetByType(typeof(PlayerUpdateTaskService)) as PlayerUpdateTaskService;
                List<PlayerUpdateTaskModel> data = service.FindPageByPackPath(packPath, cons.ToString(), start, limit, ref count);
                resp.First = true;
                resp.Second = data;
                resp.Third = count;
            }
            catch (Exception ex)
            {
                // Unlike the other handlers, this catch does not log the exception; it only
                // reports the message.
                resp.First = false;
                resp.Fourth = ex.Message;
            }

            ResponseWrite(resp, false);
        }

        /// <summary>
        /// Doubles every single quote so the value stays inside its quoted SQL literal; for
        /// example, O'Neil becomes O''Neil. A null value is returned as null.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }
    }
}
