/*
 * Serves the scheduling actions over HTTP. Process reads the action parameter, checks the
 * permission named for that action, and calls one private handler. Each handler gets the shared
 * SchedulingService from ServiceManager and takes the current UserModel from the session key
 * "USER". It fills a ResponseModel where First is the success flag, Second the payload, Third a
 * total and Fourth an error message, then sends it with ResponseWrite. Each handler catches every
 * exception, logs it and reports failure, so a client always gets a ResponseModel back. Successful
 * changes also add an action log entry of type "schedulingLog".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using RendaDex.Media.Model;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.File;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Serialization;
using RendaDex.Media.Service;
using RendaDex.Media.Web.BehindCode.Utility;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    public class SchedulingResponder : BaseResponder, IResponder
    {
        public string ID
        {
            get { return "scheduling"; }
        }

        /// <summary>
        /// The action name is lowercased before matching, so "FindAll" and "findall" reach the same
        /// handler. When CheckPermission returns false the handler is skipped and nothing is
        /// written here.
        /// </summary>
        public void Process()
        {
            var request = System.Web.HttpContext.Current.Request;
            var response = System.Web.HttpContext.Current.Response;
            string action = request.Params.Get("action").ToLower();
            switch (action)
            {
                case "create":
                    if (CheckPermission("scheduling_NewScheduling", true)) Create(request, response);
                    break;
                case "modify":
                    if (CheckPermission("scheduling_ModifyScheduling", true)) Modify(request, response);
                    break;
                case "findall":
                    if (CheckPermission(CommonPermission, true)) FindAll(request, response);
                    break;
                case "findallgroup":
                    if (CheckPermission(CommonPermission, true)) FindAllGroup(request, response);
                    break;
                case "savecontent":
                    if (CheckPermission("scheduling_AddProgram", true)) SaveContent(request, response);
                    break;
                case "deletebyids":
                    if (CheckPermission("scheduling_DeleteScheduling", true)) DeleteByIds(request, response);
                    break;
                case "findcontent":
                    if (CheckPermission(CommonPermission, true)) FindContent(request, response);
                    break;
                case "deletecontent":
                    if (CheckPermission("scheduling_DeleteProgram", true)) DeleteContent(request, response);
                    break;
                case "send":
                    if (CheckPermission("scheduling_SendScheduling", true)) Send(request, response);
                    break;
                case "deleteallprogramsendlog":
                    if (CheckPermission("scheduling_SendScheduling", true)) DeleteAllProgramSendLog(request, response);
                    break;
            }
        }

        #region create,modify,findallgroup,findcontent,delete,send

        /// <summary>
        /// Sends every content entry of a scheduling to every device listed in the JSON array
        /// "data". It builds one ProgramSendModel per pair, so 3 content entries and 2 devices give
        /// 6 rows, all sharing one batch GUID. The rows go to SendScheduling along with the device
        /// list; after a successful send the method logs the action and updates the scheduling name
        /// stored for each device.
        /// </summary>
        private void Send(System.Web.HttpRequest request, System.Web.HttpResponse response)
        {
            string name = request.Params.Get("name");
            string schedulingId = request.Params.Get("schedulingId");
            string data = request.Params.Get("data");

            // Paging over the scheduling's content defaults to start 0 and limit 10000, so an
            // ordinary request sends every entry the service returns for that window.
            int start = string.IsNullOrWhiteSpace(request.Params.Get("start")) ? 0 : Convert.ToInt32(request.Params.Get("start"));
            int limit = string.IsNullOrWhiteSpace(request.Params.Get("limit")) ? 10000 : Convert.ToInt32(request.Params.Get("limit"));

            int total = 0;
            var rm = new ResponseModel();
            try
            {
                var deviceIdSet = JsonHelper.DeserializeObject<List<string>>(data);
                // This line is inside the try, so a missing autoCheck parameter throws on ToLower
                // and the request is reported as a failure with the exception message.
                bool autoCheck = request.Params.Get("autoCheck").ToLower() == "true";

                // One batch id for the whole request ties together all rows created below.
                string sendBatch = Guid.NewGuid().ToString("D");
                var service = ServiceManager.GetByType(typeof(SchedulingService)) as SchedulingService;
                var contentSet = service.FindContent(schedulingId, start, limit, out total);

                // 1970-01-01 is written into the time fields that have no real value yet (cancel,
                // uncheck, and check when not auto-checked).
                var oldDate = new DateTime(1970, 1, 1);
                var now = DateTime.Now;
                var user = System.Web.HttpContext.Current.Session["USER"] as UserModel;
                var programSendSet = new List<ProgramSendModel>();
                foreach (var content in contentSet)
                {
                    foreach (string item in deviceIdSet)
                    {
                        var deviceId = item;
                        var model = new ProgramSendModel();
                        model.Batch = sendBatch;
                        model.BeginTime = content.BeginTime;
                        model.EndTime = content.EndTime;
                        model.CancelTime = oldDate;
                        model.CancelUserId = user.Id;

                        // When autoCheck is set, rows are stored already checked by the sending
                        // user at the send time; otherwise they stay "unchecked" with no check
                        // user.
                        if (autoCheck)
                        {
                            model.CheckState = "checked";
                            model.CheckTime = now;
                            model.CheckUserId = user.Id;
                        }
                        else
                        {
                            model.CheckState = "unchecked";
                            model.CheckTime = oldDate;
                            model.CheckUserId = string.Empty;
                        }

                        model.DeviceId = deviceId;
                        // The row name combines the request's name and the content name, e.g.
                        // "Morning" and "News" give "Morning    (News)".
                        model.Name = name + "    (" + content.Name + ")";
                        model.Priority = 0;
                        model.ProgramId = content.ProgramId;
                        model.SendState = "unsent";
                        model.SendTime = now;
                        model.SendUserId = user.Id;
                        model.Type = "normal";
                        model.UncheckTime = oldDate;
                        // Data holds the scheduling id, which links each send row back to its
                        // scheduling.
                        model.Data = schedulingId;
                        model.Account = user.Account;
                        model.UserName = user.Name;

                        programSendSet.Add(model);
                    }
                }

                // No rows are built when the scheduling has no content in the paged window or the
                // device list is empty. That case is reported as a failure without calling the
                // service.
                if (programSendSet.Count == 0)
                {
                    rm.First = false;
                    rm.Fourth = "The scheduling has none program,failed to send!";
                }
                else
                {
                    bool result = service.SendScheduling(programSendSet, deviceIdSet);
                    rm.First = result;
                    // Programs are synchronised right away only for auto-checked sends. The empty
                    // catch means a synchronisation error still leaves the response marked
                    // successful.
                    if (result && autoCheck)
                    {
                        try
                        {
                            this.SynchronizeProgram(deviceIdSet);
                        }
                        catch
                        {
                        }
                    }
                    if (result)
                    {
                        var playerNameSet = new StringBuilder();

                        var sessionUser = System.Web.HttpContext.Current.Session["USER"] as UserModel;
                        var plyerService = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;
                        // Adds one quoted, comma-terminated entry for each device id that resolves
                        // to a player; devices with no player add nothing.
                        foreach (string item in deviceIdSet)
                        {
                            var deviceId = item;
                            var player = plyerService.FindByDeviceId(deviceId);
                            if (player != null)
                                playerNameSet.AppendFormat("\"{0}\",", name);
                        }
                        // Drops the trailing comma. This relies on at least one entry having been
                        // appended: on an empty builder Remove throws, and the catch then reports
                        // failure even though the send already went through.
                        playerNameSet.Remove(playerNameSet.Length - 1, 1);
                        service.AddActionLog(new ActionLogModel { Actions = string.Format("{0} \"{1}\" {2} \"{3}\"", Translate("Send Scheduling"), name, Translate("to"), playerNameSet.ToString()), Ip = ClientTool.GetIpAddress(), Time = DateTime.Now, Type = "schedulingLog", Account = sessionUser.Account, UserName = sessionUser.Name });


                        // schedulingName is a separate request parameter from name and is the
                        // value written to the devices' player records.
                        string schedulingName = request.Params.Get("schedulingName");
                        plyerService.UpdateSchedulingName(deviceIdSet, schedulingName, contentSet);
                    }
                }
            }
            catch (Exception err)
            {
                nlog.Error(err);
                rm.First = false;
                rm.Fourth = err.Message;
            }

            ResponseWrite(rm);
        }

        /// <summary>
        /// Removes all program send log records through the service. The request carries no
        /// parameters, and the caller's permission is the send permission.
        /// </summary>
        private void DeleteAllProgramSendLog(System.Web.HttpRequest request, System.Web.HttpResponse response)
        {
            var rm = new ResponseModel();
            try
            {
                var service = ServiceManager.GetByType(typeof(SchedulingService)) as SchedulingService;
                service.DeleteAllProgramSendLog();
                rm.First = true;
            }
            catch (Exception err)
            {
                nlog.Error(err);
                rm.First = false;
                rm.Fourth = err.Message;
            }

            ResponseWrite(rm);
        }

        /// <summary>
        /// Saves the content list posted as JSON for one scheduling. Every item's SchedulingId is
        /// overwritten with the request's schedulingId, so items always land under the scheduling
        /// named in the request, whatever the JSON carried. The content names, joined with commas,
        /// become the action log text.
        /// </summary>
        private void SaveContent(System.Web.HttpRequest request, System.Web.HttpResponse response)
        {
            string data = request.Params.Get("data");
            string schedulingId = request.Params.Get("schedulingId");
            var rm = new ResponseModel();
            try
            {
                var programSet = JsonHelper.DeserializeObject<List<SchedulingContentModel>>(data);
                var nameSet = new List<string>();
                foreach (var item in programSet)
                {
                    item.SchedulingId = schedulingId;
                    nameSet.Add(item.Name);
                }

                var service = ServiceManager.GetByType(typeof(SchedulingService)) as SchedulingService;
                bool result = service.UpdateSchedulingContent(programSet);
                rm.First = result;
                if (result)
                {
                    var sessionUser = System.Web.HttpContext.Current.Session["USER"] as UserModel;
                    service.AddActionLog(new ActionLogModel { Actions = string.Format("{0}:\"{1}\"", Translate("Modify Scheduling Content"), string.Join(",", nameSet.ToArray())), Ip = ClientTool.GetIpAddress(), Time = DateTime.Now, Type = "schedulingLog", Account = sessionUser.Account, UserName = sessionUser.Name });
                }
            }
            catch (Exception err)
            {
                nlog.Error(err);
                rm.First = false;
                rm.Fourth = err.Message;
            }

            ResponseWrite(rm);
        }

        /// <summary>
        /// Returns one page of a scheduling's content in Second and the total count from the
        /// service in Third, which a client can use for paging. The defaults are the same as in
        /// Send.
        /// </summary>
        private void FindContent(System.Web.HttpRequest request, System.Web.HttpResponse response)
        {
            string schedulingId = request.Params.Get("schedulingId");

            int start = string.IsNullOrWhiteSpace(request.Params.Get("start")) ? 0 : Convert.ToInt32(request.Params.Get("start"));
            int limit = string.IsNullOrWhiteSpace(request.Params.Get("limit")) ? 10000 : Convert.ToInt32(request.Params.Get("limit"));

            int total = 0;
            var rm = new ResponseModel();
            try
            {
                var service = ServiceManager.GetByType(typeof(SchedulingService)) as SchedulingService;
                rm.Second = service.FindContent(schedulingId, start, limit, out total);
                rm.First = true;
                rm.Third = total;
            }
            catch (Exception err)
            {
                nlog.Error(err);
                rm.First = false;
                rm.Fourth = err.Message;
            }

            ResponseWrite(rm);
        }

        /// <summary>
        /// Updates a scheduling from JSON and stamps it with the session user and the current time.
        /// The model is returned in Second whether or not Modify succeeded, so the client sees the
        /// stamped values either way.
        /// </summary>
        private void Modify(System.Web.HttpRequest request, System.Web.HttpResponse response)
        {
            string data = request.Params.Get("data");
            var rm = new ResponseModel();
            try
            {
                var model = JsonHelper.DeserializeObject<SchedulingModel>(data);
                var user = System.Web.HttpContext.Current.Session["USER"] as UserModel;
                model.ModifyUserId = user.Id;
                model.ModifyTime = DateTime.Now;

                var service = ServiceManager.GetByType(typeof(SchedulingService)) as SchedulingService;
                bool result = service.Modify(model);
                rm.Second = model;
                rm.First = result;
                if (result)
                {
                    service.AddActionLog(new ActionLogModel { Actions = string.Format("{0}:\"{1}\"", Translate("Modify Scheduling"), model.Name), Ip = ClientTool.GetIpAddress(), Time = DateTime.Now, Type = "schedulingLog", Account = user.Account, UserName = user.Name });
                }
            }
            catch (Exception err)
            {
                nlog.Error(err);
                rm.First = false;
                rm.Fourth = err.Message;
            }

            ResponseWrite(rm);
        }

        /// <summary>
        /// Deletes schedulings by id. Their names are looked up first, because the log text needs
        /// them and they cannot be read back after deletion. Ids with no matching scheduling add
        /// nothing to the name list.
        /// </summary>
        private void DeleteByIds(System.Web.HttpRequest request, System.Web.HttpResponse response)
        {
            string data = request.Params.Get("data");
            var rm = new ResponseModel();
            try
            {
                var idSet = JsonHelper.DeserializeObject<List<string>>(data);

                var service = ServiceManager.GetByType(typeof(SchedulingService)) as SchedulingService;
                var names = new StringBuilder();
                foreach (var id in idSet)
                {
                    var model = service.FindById(id);
                    if (model != null)
                        names.AppendFormat("{0},", model.Name);
                }
                // Drops the trailing comma. If no id matched a scheduling the builder is empty,
                // Remove throws, and the catch reports failure before Delete is called.
                names.Remove(names.Length - 1, 1);

                bool result = service.Delete(idSet);
                rm.First = result;
                if (result)
                {
                    var sessionUser = System.Web.HttpContext.Current.Session["USER"] as UserModel;
                    service.AddActionLog(new ActionLogModel { Actions = string.Format("{0}:\"{1}\"", Translate("Delete Scheduling"), names.ToString()), Ip = ClientTool.GetIpAddress(), Time = DateTime.Now, Type = "schedulingLog", Account = sessionUser.Account, UserName = sessionUser.Name });
                }
            }
            catch (Exception err)
            {
                nlog.Error(err);
                rm.First = false;
                rm.Fourth = err.Message;
            }

            ResponseWrite(rm);
        }

        /// <summary>
        /// Returns every scheduling from the service, with no filtering by user.
        /// </summary>
        private void FindAll(System.Web.HttpRequest request, System.Web.HttpResponse response)
        {
            var rm = new ResponseModel();

            try
            {
                var service = ServiceManager.GetByType(typeof(SchedulingService)) as SchedulingService;
                rm.Second = service.FindAll();
                rm.First = true;
            }
            catch (Exception err)
            {
                nlog.Error(err);
                rm.First = false;
                rm.Fourth = err.Message;
            }
            ResponseWrite(rm);
        }

        /// <summary>
        /// Returns schedulings grouped for the ids of users whose resources the caller may see.
        /// With the user-group power this is the caller's sub-users; without it, only the caller.
        /// Holders of "resource_ViewOthers" also get the system user ids appended.
        /// </summary>
        private void FindAllGroup(System.Web.HttpRequest request, System.Web.HttpResponse response)
        {
            var rm = new ResponseModel();

            try
            {
                var service = ServiceManager.GetByType(typeof(SchedulingService)) as SchedulingService;
                var user = System.Web.HttpContext.Current.Session["USER"] as UserModel;

                var userIds = new List<string>();
                if (IfViewUserGroupResourcePower(user))
                {
                    userIds = GetCurrentUserSubUserIds();
                }
                else
                {
                    userIds.Add(user.Id);
                }

                // The null check comes after user.Id may already have been read in the else branch
                // above. A null session user therefore reaches this branch only when the
                // group-power check took the first path.
                if (user != null)
                {
                    if (IfViewAllResourcePower(user))
                    {
                        userIds.AddRange(SystemUserConfiguration.GetSystemUserIds());
                    }
                    rm.Second = service.FindAllGroup(userIds);
                    rm.First = true;
                }
                else
                {
                    rm.First = false;
                    rm.Second = new List<SchedulingModel>();
                }
            }
            catch (Exception err)
            {
                nlog.Error(err);
                rm.First = false;
                rm.Fourth = err.Message;
            }

            ResponseWrite(rm);
        }

        /// <summary>
        /// Creates a scheduling from JSON, with the session user as both creator and last modifier.
        /// Success means Add returned a non-empty id; null or an empty string counts as failure.
        /// The model goes back in Second either way.
        /// </summary>
        private void Create(System.Web.HttpRequest request, System.Web.HttpResponse response)
        {
            string data = request.Params.Get("data");
            var rm = new ResponseModel();
            try
            {
                var model = JsonHelper.DeserializeObject<SchedulingModel>(data);
                var user = System.Web.HttpContext.Current.Session["USER"] as UserModel;
                model.CreateUserId = user.Id;
                model.CreateTime = DateTime.Now;
                model.ModifyUserId = user.Id;
                model.ModifyTime = DateTime.Now;

                var service = ServiceManager.GetByType(typeof(SchedulingService)) as SchedulingService;
                bool result = (!string.IsNullOrEmpty(service.Add(model)));
                rm.First = result;
                rm.Second = model;
                if (result)
                {
                    service.AddActionLog(new ActionLogModel { Actions = string.Format("{0}:\"{1}\"", Translate("New Scheduling"), model.Name), Ip = ClientTool.GetIpAddress(), Time = DateTime.Now, Type = "schedulingLog", Account = user.Account, UserName = user.Name });
                }
            }
            catch (Exception err)
            {
                nlog.Error(err);
                rm.First = false;
                rm.Fourth = err.Message;
            }
            ResponseWrite(rm);
        }

        /// <summary>
        /// Passes the device ids to MediaServerTool; Send calls this only after an auto-checked
        /// send succeeds.
        /// </summary>
        private void SynchronizeProgram(List<string> deviceIdSet)
        {
            MediaServerTool.SynchronizeProgram(deviceIdSet);
        }

        /// <summary>
        /// Deletes content entries by id. Because removing content changes its scheduling, this is
        /// logged as "Modify Scheduling", using the schedulingName the client sent rather than a
        /// name read from storage.
        /// </summary>
        private void DeleteContent(System.Web.HttpRequest request, System.Web.HttpResponse response)
        {
            string data = request.Params.Get("data");
            string schedulingName = request.Params.Get("schedulingName");
            var rm = new ResponseModel();
            try
            {
                var idSet = JsonHelper.DeserializeObject<List<string>>(data);

                var service = ServiceManager.GetByType(typeof(SchedulingService)) as SchedulingService;
                bool result = service.DeleteContent(idSet);
                rm.First = result;
                if (result)
                {
                    var sessionUser = System.Web.HttpContext.Current.Session["USER"] as UserModel;
                    service.AddActionLog(new ActionLogModel
                    {
                        Actions = string.Format("{0}:\"{1}\"", Translate("Modify Scheduling"), schedulingName),
                        Ip = ClientTool.GetIpAddress(),
                        Time = DateTime.Now,
                        Type = "schedulingLog",
                        Account = sessionUser.Account,
                        UserName = sessionUser.Name
                    });
                }
            }
            catch (Exception err)
            {
                nlog.Error(err);
                rm.First = false;
                rm.Fourth = err.Message;
            }

            ResponseWrite(rm);
        }
        #endregion

        #region utility

        /// <summary>
        /// Scans the user's permissions from UserService for "resource_ViewOthers" and stops at the
        /// first match. An empty permission set returns false. A null user throws on user.Id;
        /// FindAllGroup's catch reports that as failure.
        /// </summary>
        public bool IfViewAllResourcePower(UserModel user)
        {
            bool result = false;
            var userService = ServiceManager.GetByType(typeof(UserService)) as UserService;
            var permissionSet = userService.FindPermission(user.Id);
            foreach (var permission in permissionSet)
            {
                if (permission == "resource_ViewOthers")
                {
                    result = true;
                    break;
                }
            }
            return result;
        }
        #endregion
    }
}
