/*
 * Serves the web actions for player update tasks: it picks a handler from the trimmed "action"
 * request parameter, and each handler runs only after a permission check. Every handler fills a
 * ResponseModel, with First as the success flag, Second as the payload, Third as a total count and
 * Fourth as an error message, and writes it with ResponseWrite. Exceptions inside a handler's try
 * block are caught and returned as a failure response. Create saves the task, reloads it, writes
 * an action log entry and then tells the access server over TCP that a new task exists. Destroy
 * reads player names before deleting, so the log entry can name the affected terminals.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Text;
using System.Web;
using System.Net;
using System.Net.Sockets;
using RendaDex.DBUtility;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.File;
using RendaDex.Media.Model.NetWork;
using RendaDex.Media.Model.Web;
using RendaDex.Media.NetWork;
using RendaDex.Media.Service;
using RendaDex.Media.Serialization;
using RendaDex.Media.Web.BehindCode.Utility;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
	public class PlayerUpdateTaskResponder : BaseResponder, IResponder
	{
        #region IResponder 成员

        public string ID
        {
            // Fixed identifier this responder reports through IResponder.ID.
            get { return "playerUpdateTask"; }
        }

        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;

            string action = request.Params.Get("action");
            // A missing or unknown action matches no case, so Process returns without writing any
            // response.
            if (action != null) action = action.Trim();

            switch (action)
            {
                case "read":
                    // Read checks CommonPermission with false as the second argument, while every
                    // other action names a specific permission and passes true.
                    if (CheckPermission(CommonPermission, false)) this.Read(request, response);
                    return;
                case "create":
                    {
                        if (CheckPermission("player_ViewProperty", true)) this.Create(request, response);
                        return;
                    }
                // The matched string is "destory", so clients must send that exact spelling to
                // reach Destroy.
                case "destory":
                    {
                        if (CheckPermission("player_Delete", true)) this.Destroy(request, response);
                        return;
                    }
                case "getupdatepacklist":
                    {
                        if (CheckPermission("player_ViewProperty", true)) this.GetUpdatePackList(request, response);
                        return;
                    }
                case "findpagebypackpath":
                    {
                        if (CheckPermission("player_ViewProperty", true)) this.FindPageByPackPath(request, response);
                        return;
                    }
            }
        }

        #endregion

        private void Read(HttpRequest request, HttpResponse response)
        {
            // Paging values are parsed outside the try block, so a non-numeric page, start or
            // limit throws out of Read instead of becoming a failure response.
            string s = String.Empty;
            int page = 1;
            s = request.Params.Get("page");
            if (!String.IsNullOrEmpty(s)) page = Convert.ToInt32(s);
            int start = 0;
            s = request.Params.Get("start");
            if (!String.IsNullOrEmpty(s)) start = Convert.ToInt32(s);
            // With no limit parameter only one row is requested.
            int limit = 1;
            s = request.Params.Get("limit");
            if (!String.IsNullOrEmpty(s)) limit = Convert.ToInt32(s);

            string propertyName = string.Empty;
            string direction = string.Empty;
            FindSorter(request.Params.Get("sort"), out propertyName, out direction);
            // The client sorts on "playerName", but the service is given "name"; every other
            // property name passes through unchanged.
            propertyName = propertyName == "playerName" ? "name" : propertyName;

            ResponseModel rm = new ResponseModel();
            try
            {
                int totalCount = 0;
                var service =
                    ServiceManager.GetByType(typeof(PlayerUpdateTaskService)) as PlayerUpdateTaskService;
                IList<PlayerUpdateTaskModel> playerList = service.PageFind(page, start, limit, propertyName, direction, out totalCount);
                rm.First = true;
                rm.Second = playerList;
                rm.Third = totalCount;
            }
            catch (Exception e)
            {
                nlog.Error(e);
                rm.First = false;
                rm.Fourth = e.Message;
            }

            ResponseWrite(rm);
        }

        private void Create(HttpRequest request, HttpResponse response)
        {
            string data = request.Params.Get("data");

            ResponseModel rm = new ResponseModel();
            try
            {
                PlayerUpdateTaskModel playerUpdateTaskModel = JsonHelper.DeserializeObject<PlayerUpdateTaskModel>(data);
                var service = ServiceManager.GetByType(typeof(PlayerUpdateTaskService)) as PlayerUpdateTaskService;

                // CreateTime and FinishTime are both set to the current time before the record is
                // stored.
                playerUpdateTaskModel.CreateTime = DateTime.Now;
                playerUpdateTaskModel.FinishTime = DateTime.Now;
                string id = service.Add(playerUpdateTaskModel);

                // The task is read back by the id that Add returns, so the response holds the
                // stored row rather than the posted JSON.
                PlayerUpdateTaskModel dt = service.FindByID(id);
                if (null != dt)
                {
                    rm.First = true;
                    rm.Second = dt;

                    // The acting user comes from the session's "USER" entry; its Account and Name
                    // are copied into the action log.
                    UserModel logger = HttpContext.Current.Session["USER"] as UserModel;
                    var playerService = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;
                    PlayerModel p = playerService.FindByDeviceId(dt.Mac);
                    // If no player has the task's Mac as its device id, the log entry ends with an
                    // empty name.
                    service.AddActionLog(new ActionLogModel() { Actions = Translate("new update task to terminal") + ": " + (null != p ? p.Name : String.Empty), Ip = ClientTool.GetIpAddress(), Time = DateTime.Now, Type = "playerLog", Account = logger.Account, UserName = logger.Name });
                }
                else
                {
                    rm.First = false;
                    rm.Fourth = id + " not exists";
                }

                // This runs even when the reload returned null; the null task then throws inside
                // SendUpdateTask's own try block, where it is logged. Failures in SendUpdateTask
                // never change rm.
                SendUpdateTask(dt);
            }
            catch (Exception e)
            {
                nlog.Error(e);
                rm.First = false;
                rm.Fourth = e.Message;
            }

            ResponseWrite(rm);
        }

        /// <summary>
        /// Opens a fresh TCP connection for each notification and closes it in the finally block,
        /// whether the exchange succeeds or fails.
        /// </summary>
        private void SendUpdateTask(PlayerUpdateTaskModel task)
        {
            // 通知接入服务器有新任务
            var commuSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                // The transit request is addressed to the task's Mac, carries the task id as
                // content and has a 60-second expiry.
                TransitRequestModel task_model = new TransitRequestModel();
                task_model.To = task.Mac;
                task_model.TransitType = 601;
                task_model.ExpiredSeconds = 60;
                task_model.Flag = 0;
                task_model.Content = task.Id;

                // The request is packed as message code 301; the server's reply frames are read
                // below.
                byte[] buff = MessageHelper.Pack(301, task_model);

                // WebConfiguration.Timeout is in seconds; for example, 10 gives a 10000 ms send
                // and receive timeout.
                commuSocket.SendTimeout = commuSocket.ReceiveTimeout = WebConfiguration.Timeout * 1000;
                var endPoint = new IPEndPoint(IPAddress.Parse(WebConfiguration.Adress), WebConfiguration.Port);
                commuSocket.Connect(endPoint);
                TCPSafeOperator.Send(commuSocket, buff);

                bool continueFlag = true;
                TransitResponseModel commonModel = null;
                // Each reply frame is a 4-byte message code, a 4-byte body length and then the
                // body. The loop runs once per frame.
                while (continueFlag)
                {
                    continueFlag = false;
                    buff = TCPSafeOperator.Receive(commuSocket, 4);
                    // Header integers arrive in network (big-endian) byte order; for example,
                    // bytes 00 00 01 2E convert to 302 on a little-endian host.
                    int protocolProto = System.Net.IPAddress.NetworkToHostOrder(BitConverter.ToInt32(buff, 0));
                    buff = TCPSafeOperator.Receive(commuSocket, 4);
                    int bodyLength = System.Net.IPAddress.NetworkToHostOrder(BitConverter.ToInt32(buff, 0));
                    buff = null;
                    // A zero or negative length leaves buff null, so no body is read for that
                    // frame.
                    if (0 < bodyLength)
                    {
                        buff = TCPSafeOperator.Receive(commuSocket, bodyLength);
                    }

                    switch (protocolProto)
                    {
                        // Codes 5 and 303 set the flag so the loop reads another frame.
                        case 5:
                        case 303:
                            {
                                continueFlag = true;
                                break;
                            }
                        // Code 302 ends the loop and is unpacked only when it carried a body; any
                        // other code also ends the loop, with nothing unpacked.
                        case 302:
                            {
                                if (null != buff)
                                {
                                    commonModel = MessageHelper.Unpack<TransitResponseModel>(buff);
                                }
                                break;
                            }
                    }
                }

                // After the reply loop ends, a final message packed from code 1 is sent before the
                // socket closes.
                commuSocket.Send(MessageHelper.Pack(1));
            }
            catch (Exception e)
            {
                nlog.Error(e);
            }
            finally
            {
                commuSocket.Close();
            }
        }

        private void Destroy(HttpRequest request, HttpResponse response)
        {
            string data = request.Params.Get("data");

            ResponseModel rm = new ResponseModel();
            try
            {
                // The data parameter is a JSON array of task ids.
                List<string> idSet = JsonHelper.DeserializeObject<List<string>>(data);
                var service = ServiceManager.GetByType(typeof(PlayerUpdateTaskService)) as PlayerUpdateTaskService;

                UserModel logger = HttpContext.Current.Session["USER"] as UserModel;
                var playerService = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;
                StringBuilder playerName = new StringBuilder();
                // Names are gathered before DeleteByIDSet because the tasks can no longer be
                // looked up once deleted. Ids with no task, or tasks with no matching player, add
                // nothing to the list.
                foreach (string id in idSet)
                {
                    PlayerUpdateTaskModel taskModel = service.FindByID(id);
                    if (null == taskModel) continue;

                    PlayerModel p = playerService.FindByDeviceId(taskModel.Mac);
                    if (null == p) continue;
                    playerName.AppendFormat("{0},", p.Name);
                }

                // Every id in the list is passed to the delete, including ids skipped while
                // gathering names.
                var success = service.DeleteByIDSet(idSet);
                if (success)
                {
                    rm.First = true;
                    // Drops the trailing comma, so "A,B," becomes "A,B"; an empty builder is left
                    // as it is.
                    if (playerName.Length > 0) playerName.Remove(playerName.Length - 1, 1);
                    service.AddActionLog(new ActionLogModel() { Actions = Translate("delete terminal update task") + ": " + playerName.ToString(), Ip = ClientTool.GetIpAddress(), Time = DateTime.Now, Type = "playerLog", Account = logger.Account, UserName = logger.Name });
                }
                else
                {
                    rm.First = false;
                    // DeleteByIDSet returned false; no action log entry is written in this case.
                    rm.Fourth = "destroy error";
                }
            }
            catch (Exception e)
            {
                nlog.Error(e);
                rm.First = false;
                rm.Fourth = e.Message;
            }

            ResponseWrite(rm);
        }

        private void GetUpdatePackList(HttpRequest request, HttpResponse response)
        {
            ResponseModel rm = new ResponseModel();
            try
            {
                int totalCount = 0;
                var service =
                    ServiceManager.GetByType(typeof(PlayerUpdateTaskService)) as PlayerUpdateTaskService;
                IList<PlayerUpdateTaskModel> packPathList = service.GetUpdatePackList();
                rm.First = true;
                rm.Second = packPathList;
                // totalCount is never assigned here, so Third is always 0 for this action.
                rm.Third = totalCount;
            }
            catch (Exception e)
            {
                nlog.Error(e);
                rm.First = false;
                rm.Fourth = e.Message;
            }

            ResponseWrite(rm);
        }

        private void FindPageByPackPath(HttpRequest request, HttpResponse response)
        {
            ResponseModel rm = new ResponseModel();

            try
            {
                string packPath = request.Params.Get("packPath");
                string playerName = request.Params.Get("playerName");
                string mac = request.Params.Get("deviceId");
                // Missing filters become empty strings so every parameter below still gets a
                // non-null value.
                if (String.IsNullOrEmpty(packPath)) packPath = "";
                if (String.IsNullOrEmpty(playerName)) playerName = "";
                if (String.IsNullOrEmpty(mac)) mac = "";

                string s = String.Empty;
                int start = 0;
                s = request.Params.Get("start");
                // Unlike in Read, these conversions are inside the try block, so a non-numeric
                // start or limit comes back as a failure response.
                if (!String.IsNullOrEmpty(s)) start = Convert.ToInt32(s);
                int limit = 1;
                s = request.Params.Get("limit");
                if (!String.IsNullOrEmpty(s)) limit = Convert.ToInt32(s);


                // A filter clause is added only for a non-empty value; for example, deviceId "A1"
                // adds a LIKE condition that matches any device id containing "A1".
                StringBuilder playerFilter = new StringBuilder();
                if (!String.IsNullOrEmpty(mac))
                {
                    playerFilter.Append(" and deviceId like concat('%',@deviceId,'%') ");
                }
                if (!String.IsNullOrEmpty(playerName))
                {
                    playerFilter.Append(" and name like concat('%',@playerName,'%') ");
                }

                // All five parameters are always built and passed, even when a clause that uses
                // @deviceId or @playerName was not added.
                DbParameter[] parameters =
                {
                    DbHelper.MakeInParameter("@deviceId", System.Data.DbType.String, 200, mac),
                    DbHelper.MakeInParameter("@playerName", System.Data.DbType.String, 200, playerName),
                    DbHelper.MakeInParameter("@packageName", System.Data.DbType.String, 200, packPath),
                    DbHelper.MakeInParameter("@start", System.Data.DbType.Int32, 20, start),
                    DbHelper.MakeInParameter("@limit", System.Data.DbType.Int32, 20, limit)
                };

                int totalCount = 0;
                var service =
                    ServiceManager.GetByType(typeof(PlayerUpdateTaskService)) as PlayerUpdateTaskService;
                List<PlayerUpdateTaskModel> playerList = service.FindPageByPackPath(packPath, playerFilter.ToString(), start, limit, parameters, out totalCount);
                rm.First = true;
                rm.Second = playerList;
                rm.Third = totalCount;
            }
            catch (Exception e)
            {
                // This catch, unlike those in the other handlers, does not write the exception to
                // nlog.
                rm.First = false;
                rm.Fourth = e.Message;
            }

            ResponseWrite(rm);
        }
    }
}
