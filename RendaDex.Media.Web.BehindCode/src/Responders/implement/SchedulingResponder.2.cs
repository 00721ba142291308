/*
 * Serves scheduling requests by routing the lower-cased action parameter to one handler per
 * operation: create, modify, list, edit or delete content, delete, and send to devices. Each
 * handler reads request parameters, deserializes JSON through JsonHelper, calls the
 * SchedulingService taken from ServiceManager, and fills a ResponseModel. On success it writes a
 * schedulingLog action entry with the session "USER" and the client IP. Any exception is logged
 * through nlog and becomes First false with the message in Fourth. ResponseWrite runs exactly once
 * at the end of each handler.
 */
#region

using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.File;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Serialization;
using RendaDex.Media.Service;
using RendaDex.Media.Web.BehindCode.Utility;

#endregion

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    /// <summary>
    /// 日程请求的响应类
    /// </summary>
    public class SchedulingResponder : BaseResponder, IResponder
    {
        #region 接口实现

        /// <summary>
        /// 获取响应类的标识
        /// </summary>
        /// <value>响应类获取标识</value>
        public string ID
        {
            // Returns the constant key "scheduling" as this responder's identifier.
            get { return "scheduling"; }
        }

        /// <summary>
        /// 响应类处理
        /// </summary>
        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;

            // The action is lower-cased before matching, so "FindAll" and "findall" reach the same
            // handler; a value that matches no case leaves the switch without writing any
            // response.
            string action = request.Params.Get("action").ToLower();
            switch (action)
            {
                case "create":
                    Create(request, response);
                    break;
                case "modify":
                    Modify(request, response);
                    break;
                case "findall":
                    FindAll(request, response);
                    break;
                case "findallgroup":
                    FindAllGroup(request, response);
                    break;
                case "savecontent":
                    SaveContent(request, response);
                    break;
                case "deletebyids":
                    DeleteByIds(request, response);
                    break;
                case "findcontent":
                    FindContent(request, response);
                    break;
                case "deletecontent":
                    DeleteContent(request, response);
                    break;
                case "send":
                    Send(request, response);
                    break;
            }
        }

        /// <summary>
        /// Turns one scheduling into send records for a set of devices. Every content item of the
        /// scheduling is paired with every device id, all records share one batch GUID, and the
        /// whole set goes to SendScheduling in one call. After a successful send it may trigger
        /// synchronization, then writes an action log and updates the devices' scheduling names
        /// through PlayerService.
        /// </summary>
        private void Send(HttpRequest request, HttpResponse response)
        {
            string schedulingName = request.Params.Get("name");
            string schedulingId = request.Params.Get("schedulingId");
            string deviceIdSetJSON = request.Params.Get("data");
            ResponseModel responseModel = new ResponseModel();
            try
            {
                // 将JSON反序列化成设备ID列表
                List<string> deviceIdSet = JsonHelper.DeserializeObject<List<string>>(deviceIdSetJSON);

                // 自动审核开关
                bool autoCheck = request.Params.Get("autoCheck").ToLower() == "true";

                // One GUID in the "D" format (hyphenated, no braces) becomes the Batch of every
                // record built by this call, tying them together as one send.
                string uuidStr = Guid.NewGuid().ToString("D");
                SchedulingService svc = ServiceManager.GetByType(typeof(SchedulingService)) as SchedulingService;

                // 从数据库中取得日程的内容解析出所有的节目
                List<SchedulingContentModel> contentModels = svc.FindContent(schedulingId);

                // 将这些日程转换成节目单的信息

                DateTime emptyTime = new DateTime(1970, 1, 1);
                // now is read once, so SendTime, and CheckTime when auto-checked, are identical
                // across all records of the batch; emptyTime fills CancelTime and UncheckTime on
                // every record, and CheckTime when not auto-checked.
                DateTime now = DateTime.Now;
                UserModel user = (HttpContext.Current.Session["USER"] as UserModel);
                List<ProgramSendModel> sendRecords = new List<ProgramSendModel>();
                // 每个日程对应的每个节目都生成节目单信息
                foreach (SchedulingContentModel sendModel in contentModels)
                {
                    // 每个设备都需要生成对应的发送记录
                    foreach (string device in deviceIdSet)
                    {
                        // A record is built for each content and device pair: with 3 content items
                        // and 2 device ids, 6 records are added, each carrying its content's
                        // BeginTime, EndTime and ProgramId.
                        ProgramSendModel psm = new ProgramSendModel();
                        psm.Batch = uuidStr;
                        psm.BeginTime = sendModel.BeginTime;
                        psm.EndTime = sendModel.EndTime;
                        psm.CancelTime = emptyTime;
                        psm.CancelUserId = user.Id;
                        // autoCheck is true only when the parameter equals "true" ignoring case;
                        // any other value, such as "1" or "yes", gives unchecked records with an
                        // empty CheckUserId.
                        if (autoCheck)
                        {
                            // 发送时自动审核
                            psm.CheckState = "checked";
                            psm.CheckTime = now;
                            psm.CheckUserId = user.Id;
                        }
                        else
                        {
                            // 发送时不自动审核
                            psm.CheckState = "unchecked";
                            psm.CheckTime = emptyTime;
                            psm.CheckUserId = "";
                        }
                        psm.DeviceId = device;
                        // The record name joins the scheduling name and the content name with four
                        // spaces and parentheses, so "Morning" and "News" give "Morning
                        // (News)".
                        psm.Name = schedulingName + "    (" + sendModel.Name + ")";
                        psm.Priority = 0;
                        psm.ProgramId = sendModel.ProgramId;
                        // Every record starts as unsent, with priority 0 and type normal; Data
                        // holds the id of the scheduling that produced it.
                        psm.SendState = "unsent";
                        psm.SendTime = now;
                        psm.SendUserId = user.Id;
                        psm.Type = "normal";
                        psm.UncheckTime = emptyTime;
                        psm.Data = schedulingId;
                        sendRecords.Add(psm);
                    }
                }
                // No records exist when the scheduling has no content or the device list is empty;
                // the service is then not called and a failure message is returned.
                if (sendRecords.Count == 0)
                {
                    responseModel.First = false;
                    responseModel.Fourth = "The scheduling has none program,failed to send!";
                }
                else
                {
                    // SendScheduling receives both the records and the device id list; its boolean
                    // result becomes First and gates everything that follows.
                    bool result = svc.SendScheduling(sendRecords, deviceIdSet);
                    responseModel.First = result;

                    if (result && autoCheck)
                    {
                        // 如果操作成功，且设置了自动审核，则提交生成播放列表的请求
                        try
                        {
                            // Any exception from synchronization is discarded, so the response
                            // still reports the send result given by the service.
                            SynchronizeProgram(deviceIdSet);
                        }
                        catch { }
                    }
                    if (result)
                    {
                        StringBuilder devicelist = new StringBuilder();
                        UserModel user1 = (HttpContext.Current.Session["USER"] as UserModel);
                        PlayerService playsrv = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;
                        // One quoted entry and a comma are appended for each device id that
                        // FindByDeviceId resolves, so unresolved ids add nothing; the final comma
                        // is then trimmed, leaving an empty string when none resolve.
                        foreach (var item in deviceIdSet)
                        {
                            PlayerModel model = playsrv.FindByDeviceId(item);
                            if (model != null)
                                devicelist.AppendFormat(@"""{0}"",", schedulingName);
                        }
                        if (devicelist.Length > 0)
                            devicelist.Remove(devicelist.Length - 1, 1);
                        svc.AddActionLog(new ActionLogModel
                        {
                            Actions = String.Format("{0} \"{1}\" {2} \"{3}\"", Translate("Send Scheduling"), schedulingName, Translate("to"), devicelist.ToString()),
                            Ip = ClientTool.GetIpAddress(),
                            Time = System.DateTime.Now,
                            Type = "schedulingLog",
                            Account = user1.Account,
                            UserName = user1.Name
                        });

                        //更新设备与当前播放列表的联系
                        string schedulingName1 = request.Params.Get("schedulingName");
                        // Reads a separate schedulingName parameter, not the name parameter used
                        // for record names and the log, and passes it to PlayerService with the
                        // device ids and the content list.
                        playsrv.UpdateSchedulingName(deviceIdSet, schedulingName1, contentModels);
                    }
                }
            }
            catch (Exception e)
            {
                // Invalid JSON in data or any failure further on ends here: the error is logged
                // and its message is returned in Fourth with First false.
                nlog.Error(e);
                responseModel.First = false;
                responseModel.Fourth = e.Message;
            }

            ResponseWrite(responseModel, false);
        }

        /// <summary>
        /// Saves the content items posted in data for one scheduling. Each item is stamped with the
        /// schedulingId parameter, overriding any id carried in the JSON. Each Name is collected,
        /// so the log lists the saved program names joined by commas, for example "News,Weather".
        /// </summary>
        private void SaveContent(HttpRequest request, HttpResponse response)
        {
            string dataJSON = request.Params.Get("data");
            string schedulingId = request.Params.Get("schedulingId");
            ResponseModel responseModel = new ResponseModel();
            try
            {
                List<SchedulingContentModel> data = JsonHelper.DeserializeObject<List<SchedulingContentModel>>(dataJSON);
                List<string> programNames = new List<string>();

                foreach (var item in data)
                {
                    item.SchedulingId = schedulingId;
                    programNames.Add(item.Name);
                }
                SchedulingService svc = ServiceManager.GetByType(typeof(SchedulingService)) as SchedulingService;

                // The log entry is written only when UpdateSchedulingContent returns true; a false
                // result gives First false with no message in Fourth.
                bool op = svc.UpdateSchedulingContent(data);
                responseModel.First = op;

                if (op)
                {
                    UserModel user = (HttpContext.Current.Session["USER"] as UserModel);
                    svc.AddActionLog(new ActionLogModel
                    {
                        Actions = string.Format("{0}:\"{1}\"", Translate("Modify Scheduling Content"), String.Join(",", programNames.ToArray())),
                        Ip = ClientTool.GetIpAddress(),
                        Time = System.DateTime.Now,
                        Type = "schedulingLog",
                        Account = user.Account,
                        UserName = user.Name
                    });
                }
            }
            catch (Exception e)
            {
                nlog.Error(e);
                responseModel.First = false;
                responseModel.Fourth = e.Message;
            }

            this.ResponseWrite(responseModel, false);
        }

        /// <summary>
        /// Returns the content items of one scheduling in Second; First is true whenever
        /// FindContent returns without throwing, including when it returns an empty list.
        /// </summary>
        private void FindContent(HttpRequest request, HttpResponse response)
        {
            string schedulingId = request.Params.Get("schedulingId");
            ResponseModel responseModel = new ResponseModel();
            try
            {
                SchedulingService svc = ServiceManager.GetByType(typeof(SchedulingService)) as SchedulingService;

                responseModel.Second = svc.FindContent(schedulingId);
                responseModel.First = true;
            }
            catch (Exception e)
            {
                nlog.Error(e);
                responseModel.First = false;
                responseModel.Fourth = e.Message;
            }

            this.ResponseWrite(responseModel, false);
        }

        /// <summary>
        /// Updates a scheduling from the posted JSON. ModifyUserId and ModifyTime are overwritten
        /// on the server with the session user and the current time, so values sent by the client
        /// are replaced. The stamped object is echoed in Second whether or not Modify succeeds.
        /// </summary>
        private void Modify(HttpRequest request, HttpResponse response)
        {
            string dataJSON = request.Params.Get("data");
            ResponseModel responseModel = new ResponseModel();
            try
            {
                SchedulingModel dataObj = JsonHelper.DeserializeObject<SchedulingModel>(dataJSON);
                UserModel user = (HttpContext.Current.Session["USER"] as UserModel);
                dataObj.ModifyUserId = user.Id;
                dataObj.ModifyTime = DateTime.Now;

                SchedulingService svc = ServiceManager.GetByType(typeof(SchedulingService)) as SchedulingService;

                bool op = svc.Modify(dataObj);
                responseModel.Second = dataObj;
                responseModel.First = op;
                if (op)
                {
                    svc.AddActionLog(new ActionLogModel
                    {
                        Actions = string.Format("{0}:\"{1}\"", Translate("Modify Scheduling"), dataObj.Name),
                        Ip = ClientTool.GetIpAddress(),
                        Time = System.DateTime.Now,
                        Type = "schedulingLog",
                        Account = user.Account,
                        UserName = user.Name
                    });
                }
            }
            catch (Exception e)
            {
                nlog.Error(e);
                responseModel.First = false;
                responseModel.Fourth = e.Message;
            }

            this.ResponseWrite(responseModel, false);
        }

        /// <summary>
        /// Deletes the schedulings whose ids are posted as a JSON array. Names are gathered before
        /// Delete runs, since the log entry is written afterwards and lists them; ids that FindById
        /// does not resolve are left out of the log text. With the trailing comma trimmed, two ids
        /// named X and Y log "X,Y".
        /// </summary>
        private void DeleteByIds(HttpRequest request, HttpResponse response)
        {
            string idSetJSON = request.Params.Get("data");
            ResponseModel responseModel = new ResponseModel();
            try
            {
                List<string> idSet = JsonHelper.DeserializeObject<List<string>>(idSetJSON);

                SchedulingService svc = ServiceManager.GetByType(typeof(SchedulingService)) as SchedulingService;
                StringBuilder strtemp = new StringBuilder();
                foreach (var item in idSet)
                {
                    SchedulingModel smodel = svc.FindById(item);
                    if (smodel != null)
                        strtemp.AppendFormat("{0},", smodel.Name);
                }
                if (strtemp.Length > 0)
                    strtemp.Remove(strtemp.Length - 1, 1);
                // Delete receives the full id list, including ids whose lookup returned null.
                bool op = svc.Delete(idSet);
                responseModel.First = op;
                if (op)
                {
                    UserModel user = (HttpContext.Current.Session["USER"] as UserModel);
                    svc.AddActionLog(new ActionLogModel
                    {
                        Actions = string.Format("{0}:\"{1}\"", Translate("Delete Scheduling"), strtemp.ToString()),
                        Ip = ClientTool.GetIpAddress(),
                        Time = System.DateTime.Now,
                        Type = "schedulingLog",
                        Account = user.Account,
                        UserName = user.Name
                    });
                }
            }
            catch (Exception e)
            {
                nlog.Error(e);
                responseModel.First = false;
                responseModel.Fourth = e.Message;
            }

            this.ResponseWrite(responseModel, false);
        }

        /// <summary>
        /// Returns every scheduling from FindAll in Second, with no filtering by the session user.
        /// </summary>
        private void FindAll(HttpRequest request, HttpResponse response)
        {
            ResponseModel responseModel = new ResponseModel();
            try
            {
                SchedulingService svc = ServiceManager.GetByType(typeof(SchedulingService)) as SchedulingService;

                responseModel.Second = svc.FindAll();
                responseModel.First = true;
            }
            catch (Exception e)
            {
                nlog.Error(e);
                responseModel.First = false;
                responseModel.Fourth = e.Message;
            }

            this.ResponseWrite(responseModel, false);
        }

        /// <summary>
        /// Returns the schedulings visible to the session user. The owner id list starts as the
        /// user's subordinate ids when the department-view permission holds, or else only the
        /// user's own id. When IfViewAllResourcePower is true, the system user ids are appended. A
        /// user with neither permission sees only schedulings for their own id.
        /// </summary>
        private void FindAllGroup(HttpRequest request, HttpResponse response)
        {
            ResponseModel responseModel = new ResponseModel();
            try
            {
                SchedulingService svc = ServiceManager.GetByType(typeof(SchedulingService)) as SchedulingService;
                UserModel user = (HttpContext.Current.Session["USER"] as UserModel);
                List<string> userIds = new List<string>();
                if (IfViewUserGroupResourcePower(user))//如果登陆用户具有查看所属部门的资源的权限
                {
                    userIds = GetCurrentUserSubUserIds();//获取当前用户的下级用户（递归获取）的账户ID
                }
                else
                { userIds.Add(user.Id); }
                if (user != null)
                {
                    if (IfViewAllResourcePower(user))//如果使用者具有查看其他人资源权限
                    {
                        userIds.AddRange(SystemUserConfiguration.GetSystemUserIds());
                    }
                    responseModel.Second = svc.FindAllGroup(userIds);
                    responseModel.First = true;
                }
                else
                {
                    // This branch sets First false and puts an empty SchedulingModel list in
                    // Second, with no message in Fourth.
                    responseModel.First = false;
                    responseModel.Second = new List<SchedulingModel>();
                }
            }
            catch (Exception e)
            {
                nlog.Error(e);
                responseModel.First = false;
                responseModel.Fourth = e.Message;
            }
            this.ResponseWrite(responseModel, false);
        }

        /// <summary>
        /// Creates a scheduling from the posted JSON. The create and modify stamps are both set to
        /// the session user and the current time, so a new scheduling starts with the same creator
        /// and modifier. Success means Add returned a non-empty string; null or empty counts as
        /// failure. The stamped object is echoed in Second either way.
        /// </summary>
        private void Create(HttpRequest request, HttpResponse response)
        {
            string dataJSON = request.Params.Get("data");
            ResponseModel responseModel = new ResponseModel();
            try
            {
                SchedulingModel dataObj = JsonHelper.DeserializeObject<SchedulingModel>(dataJSON);
                UserModel user = (HttpContext.Current.Session["USER"] as UserModel);
                dataObj.CreateUserId = user.Id;
                dataObj.CreateTime = DateTime.Now;
                dataObj.ModifyUserId = user.Id;
                dataObj.ModifyTime = DateTime.Now;
                SchedulingService svc = ServiceManager.GetByType(typeof(SchedulingService)) as SchedulingService;

                string result = svc.Add(dataObj);
                bool created = !string.IsNullOrEmpty(result);
                responseModel.First = created;
                responseModel.Second = dataObj;
                if (created)
                {
                    //添加播放列表创建日志
                    svc.AddActionLog(new ActionLogModel
                    {
                        Actions = String.Format("{0}:\"{1}\"", Translate("New Scheduling"), dataObj.Name),
                        Ip = ClientTool.GetIpAddress(),
                        Time = System.DateTime.Now,
                        Type = "schedulingLog",
                        Account = user.Account,
                        UserName = user.Name
                    });
                }
            }
            catch (Exception e)
            {
                nlog.Error(e);
                responseModel.First = false;
                responseModel.Fourth = e.Message;
            }

            this.ResponseWrite(responseModel, false);
        }

        /// <summary>
        /// Delegates to MediaServerTool.SynchronizeProgram for the given device ids; Send calls it
        /// only after a successful auto-checked send.
        /// </summary>
        private void SynchronizeProgram(List<string> deviceIdSet)
        {
            MediaServerTool.SynchronizeProgram(deviceIdSet);
        }

        /// <summary>
        /// Removes content items by the ids posted in data. The schedulingName parameter is used
        /// only for the log text, which is recorded under the Modify Scheduling label.
        /// </summary>
        private void DeleteContent(HttpRequest request, HttpResponse response)
        {
            string itemIdsJSON = request.Params.Get("data");
            string schedulingName = request.Params.Get("schedulingName");
            ResponseModel responseModel = new ResponseModel();
            try
            {
                List<string> itemIds = JsonHelper.DeserializeObject<List<string>>(itemIdsJSON);
                SchedulingService svc = ServiceManager.GetByType(typeof(SchedulingService)) as SchedulingService;
                bool op = svc.DeleteContent(itemIds);
                responseModel.First = op;

                if (op)
                {
                    UserModel user = (HttpContext.Current.Session["USER"] as UserModel);
                    svc.AddActionLog(new ActionLogModel
                    {
                        Actions = string.Format("{0}:\"{1}\"", Translate("Modify Scheduling"), schedulingName),
                        Ip = ClientTool.GetIpAddress(),
                        Time = System.DateTime.Now,
                        Type = "schedulingLog",
                        Account = user.Account,
                        UserName = user.Name
                    });
                }
            }
            catch (Exception e)
            {
                nlog.Error(e);
                responseModel.First = false;
                responseModel.Fourth = e.Message;
            }
            ResponseWrite(responseModel, false);
        }

        /// <summary>
        /// Tells whether the user holds the resource_ViewOthers permission. The raw permission list
        /// from UserService is first narrowed through ModuleConfiguration using the user's _System
        /// value. The loop stops at the first exact, case-sensitive match, and an empty list yields
        /// false. FindAllGroup uses the result to decide whether to add system user ids.
        /// </summary>
        public bool IfViewAllResourcePower(UserModel user)
        {
            bool ifview = false;
            UserService userSrv = ServiceManager.GetByType(typeof(UserService)) as UserService;
            List<string> permissions = userSrv.FindPermission(user.Id);//获取当前请求用户的权限
            List<string> userPermissions = ModuleConfiguration.GetUserPermissionsList(user._System, permissions);
            foreach (string item in userPermissions)
            {
                if (item == "resource_ViewOthers")//如果登陆用户有查看其他用户权限
                {
                    ifview = true;
                    break;
                }
            }
            return ifview;
        }
        #endregion


    }
}
