/*
 * Serves sync-group requests. Process checks CommonPermission and calls a handler that reads
 * request.Params, works through SycGroupService and answers with a ResponseModel via
 * ResponseWrite. A group row carries its name with an empty Value, while player rows carry a
 * device ID in Value. Membership lookups, duplicate checks and replies are all built on that
 * Value. Add and delete handlers record an ActionLogModel of type sycGroupLog, with the client IP
 * and the session user, once the service reports success. Required parameters are checked before
 * each try block, so a missing one throws out of the handler instead of producing an error
 * ResponseModel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.SessionState;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Constant.tools;
using RendaDex.Media.Serialization;
using RendaDex.Media.Service;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.File;
using RendaDex.Media.Web.BehindCode.Utility;


namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    public class SycGroupResponder : BaseResponder, IResponder
    {
        public string ID
        {
            get { return "sycgroup"; }
        }

        /// <summary>
        /// Actions are compared exactly, with no trimming or lowercasing. A client must therefore
        /// send findplayersbydeviceId with its capital I, and unknown actions write nothing.
        /// </summary>
        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;

            String action = request.Params.Get("action");
            switch (action)
            {
                case "findallsycgroup":
                    {
                        if (CheckPermission(CommonPermission, false))
                            FindAllSycGroup(request, response);
                    }
                    break;
                case "findplayerpagebygroupid":
                    {
                        if (CheckPermission(CommonPermission, false))
                            FindPlayerPageByGroupId(request, response);
                    }
                    break;
                case "findplayersbydeviceId":
                    {
                        if (CheckPermission(CommonPermission, false))
                            FindPlayersByDeviceId(request, response);
                    }
                    break;
                case "findsyncmedicalplayersbydeviceid":
                    {
                        if (CheckPermission(CommonPermission, false))
                            FindSyncMedicalPlayersByDeviceId(request, response);
                    }
                    break;
                case "addsycgroup":
                    {
                        if (CheckPermission(CommonPermission, false))
                            AddSycGroup(request, response);
                    }
                    break;
                case "addsycgroupdetail":
                    {
                        if (CheckPermission(CommonPermission, false))
                            AddSycGroupDetail(request, response);
                    }
                    break;
                case "deletesycgroup":
                    {
                        if (CheckPermission(CommonPermission, false))
                            DeleteSycGroup(request, response);
                    }
                    break;
                case "deleteplayer":
                    {
                        if (CheckPermission(CommonPermission, false))
                            DeletePlayer(request, response);
                    }
                    break;
                case "setmaster":
                    {
                        if (CheckPermission(CommonPermission, false))
                            SetMaster(request, response);
                    }
                    break;
            }
        }


        /// <summary>
        /// Resolved from ServiceManager on every access. Handlers copy it into a local when they
        /// call it more than once.
        /// </summary>
        private SycGroupService SycGroupService
        {
            get
            {
                return ServiceManager.GetByType(typeof(SycGroupService)) as SycGroupService;
            }
        }

        /// <summary>
        /// The session entry USER cast to UserModel. It is null when absent or of another type;
        /// handlers that then read Account, Id or Name throw inside their try and reply with an
        /// error.
        /// </summary>
        private UserModel CurrentUser
        {
            get
            {
                return HttpContext.Current.Session["USER"] as UserModel;
            }
        }

        /// <summary>
        /// Returns every sync group in Second, unpaged.
        /// </summary>
        private void FindAllSycGroup(HttpRequest request, HttpResponse response)
        {
            ResponseModel rrm = new ResponseModel();
            try
            {
                IList<SycGroupModel> list = SycGroupService.FindAllSycGroup();
                rrm.First = true;
                rrm.Second = list;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                rrm.First = false;
                rrm.Fourth = ex.Message;
            }
            ResponseWrite(rrm);
        }

        /// <summary>
        /// Creates a group with an empty Value and a name that must not already exist. A missing
        /// groupName throws before the try, so the request gets no ResponseModel.
        /// </summary>
        private void AddSycGroup(HttpRequest request, HttpResponse response)
        {
            String groupName = request.Params.Get("groupName");
            String remark = request.Params.Get("remark");

            if (string.IsNullOrEmpty(groupName))
            {
                throw new Exception("groupName is null");
            }

            ResponseModel rrm = new ResponseModel();
            try
            {
                SycGroupService service = SycGroupService;
                if (service.IsExistGroupName(groupName))
                {
                    rrm.First = false;
                    // Arguments are placed as {1}[{0}]{2}. For groupName Lobby the text is the
                    // translated GroupName label, then [Lobby], then the translated alreadyexist
                    // text.
                    rrm.Fourth = string.Format("{1}[{0}]{2}", groupName, tr("GroupName"), tr("alreadyexist"));
                }
                else
                {
                    UserModel currentUser = CurrentUser;

                    SycGroupModel sycGroup = new SycGroupModel();
                    sycGroup.Value = string.Empty;
                    sycGroup.Name = groupName;
                    if (!string.IsNullOrEmpty(remark))
                    {
                        sycGroup.Remark = remark;
                    }
                    // CreateUserId stores the account, while the action log below stores the
                    // user's Id and Name.
                    sycGroup.CreateUserId = currentUser.Account;

                    bool result = false;
                    result = service.AddSycGroup(sycGroup);
                    rrm.First = result;
                    // The log is written only after a successful insert. If AddActionLog throws,
                    // the catch sets First to false although the group was already added.
                    if (result)
                    {
                        service.AddActionLog(new ActionLogModel
                        {
                            Actions = string.Format("{0}:\"{1}\"", tr("Add sync group"),  sycGroup.Name),
                            Ip = ClientTool.GetIpAddress(),
                            Time = DateTime.Now,
                            Type = "sycGroupLog",
                            Account = currentUser.Id,
                            UserName = currentUser.Name
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                rrm.First = false;
                rrm.Fourth = ex.Message;
            }
            ResponseWrite(rrm);
        }

        /// <summary>
        /// Adds players to a group from data, a JSON array of SycGroupModel whose Value holds each
        /// device ID. A missing groupId or data throws before the try.
        /// </summary>
        private void AddSycGroupDetail(HttpRequest request, HttpResponse response)
        {
            String groupId = request.Params.Get("groupId");
            String data = request.Params.Get("data");
            if (string.IsNullOrEmpty(groupId))
            {
                throw new Exception("groupId is null");
            }
            if (string.IsNullOrEmpty(data))
            {
                throw new Exception("data is null");
            }

            ResponseModel rrm = new ResponseModel();
            try
            {
                SycGroupService service = SycGroupService;
                UserModel currentUser = CurrentUser;
                List<SycGroupModel> sycGroups = JsonHelper.DeserializeObject<List<SycGroupModel>>(data);
                int curCount = service.GetCountByGroupId(groupId);
                // The limit counts current members plus new ones. 95 existing and 5 new makes 100
                // and passes; 95 and 6 makes 101 and throws, and the catch reports the message in
                // Fourth.
                if (sycGroups != null && curCount + sycGroups.Count > 100)
                {
                    throw new Exception("The maximum number of Players is 100");
                }
                List<string> deviceIds = new List<string>();
                // Each entry gets the current account as creator. Its Value is collected as the
                // device ID used for the duplicate check and the log.
                for (int i = 0; i < sycGroups.Count; i++)
                {
                    sycGroups[i].CreateUserId = currentUser.Account;
                    deviceIds.Add(sycGroups[i].Value);
                }

                List<SycGroupModel> existPlayers = service.FindExistPlayers(groupId, deviceIds);
                // If any listed device is already in the group, nothing is saved. The reply lists
                // each such device ID on its own line, separated by HTML line breaks.
                if (existPlayers != null && existPlayers.Count > 0)
                {
                    rrm.First = false;
                    StringBuilder existIds = new StringBuilder();
                    existIds.AppendFormat("{0}： <br/>", tr("followingassigned"));
                    foreach (SycGroupModel item in existPlayers)
                    {
                        existIds.AppendFormat("{0}  <br/>", item.Value);
                    }
                    rrm.Fourth = existIds.ToString();
                }
                else
                {
                    bool result = false;
                    // SaveSycGroup receives the whole list in one call. The log is written only
                    // when it reports success.
                    result = service.SaveSycGroup(groupId, sycGroups);
                    rrm.First = result;
                    if (result)
                    {
                        // The log text joins the device IDs with commas, as in A1,B2, and places
                        // them with the group ID between the translated labels.
                        service.AddActionLog(new ActionLogModel
                        {
                            Actions = string.Format("{0}:\"{3} {1} {4} {2}\"", "{5}", groupId, string.Join(",", deviceIds.ToArray()), tr("Synchronization grouping"),tr("Add terminal"), tr("packetterminal")),
                            Ip = ClientTool.GetIpAddress(),
                            Time = DateTime.Now,
                            Type = "sycGroupLog",
                            Account = currentUser.Id,
                            UserName = currentUser.Name
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                rrm.First = false;
                rrm.Fourth = ex.Message;
            }
            ResponseWrite(rrm);
        }

        /// <summary>
        /// Deletes the group by groupId and logs the deletion with the raw group ID. A missing
        /// groupId throws before the try.
        /// </summary>
        private void DeleteSycGroup(HttpRequest request, HttpResponse response)
        {
            String groupId = request.Params.Get("groupId");
            if (string.IsNullOrEmpty(groupId))
            {
                throw new Exception("groupId is null");
            }

            ResponseModel rrm = new ResponseModel();
            try
            {
                SycGroupService service = SycGroupService;
                UserModel currentUser = CurrentUser;
                bool result = false;
                result = service.DeleteSycGroupByGroupId(groupId);
                rrm.First = result;
                if (result)
                {
                    service.AddActionLog(new ActionLogModel
                    {
                        Actions = string.Format("{0}:\"{1}\"", tr("deletesyncgroup"), groupId),
                        Ip = ClientTool.GetIpAddress(),
                        Time = DateTime.Now,
                        Type = "sycGroupLog",
                        Account = currentUser.Id,
                        UserName = currentUser.Name
                    });
                }
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                rrm.First = false;
                rrm.Fourth = ex.Message;
            }
            ResponseWrite(rrm);
        }

        /// <summary>
        /// Removes devices from a group. deviceIds is a JSON array of strings, parsed inside the
        /// try so malformed JSON becomes an error reply.
        /// </summary>
        private void DeletePlayer(HttpRequest request, HttpResponse response)
        {
            String groupId = request.Params.Get("groupId");
            String deviceIds = request.Params.Get("deviceIds");
            if (string.IsNullOrEmpty(groupId))
            {
                throw new Exception("groupId is null");
            }
            if (string.IsNullOrEmpty(deviceIds))
            {
                throw new Exception("deviceIds is null");
            }

            ResponseModel rrm = new ResponseModel();
            try
            {
                SycGroupService service = SycGroupService;
                List<string> deviceIdList = JsonHelper.DeserializeObject<List<string>>(deviceIds);
                bool result = false;
                result = service.DeletePlayerByDeviceIds(groupId, deviceIdList);
                rrm.First = result;
                if (result)
                {
                    // The session user is read only when a log entry is needed. The log records
                    // deviceIds as the original JSON text, not the parsed list.
                    UserModel currentUser = CurrentUser;
                    service.AddActionLog(new ActionLogModel
                    {
                        Actions = string.Format("{0}:\"{3} {1} {4} {2}\"", "deletegroupterminal",  groupId, deviceIds, tr("deletesyncgroup"),tr("in Terminal")),
                        Ip = ClientTool.GetIpAddress(),
                        Time = DateTime.Now,
                        Type = "sycGroupLog",
                        Account = currentUser.Id,
                        UserName = currentUser.Name
                    });
                }
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                rrm.First = false;
                rrm.Fourth = ex.Message;
            }
            ResponseWrite(rrm);
        }

        /// <summary>
        /// Pages a group's players with defaults of start 0 and limit 1. Unlike the paging in
        /// ShiftManagerResponder, number parsing sits inside the try, so a bad start or limit
        /// yields First false with the exception message.
        /// </summary>
        private void FindPlayerPageByGroupId(HttpRequest request, HttpResponse response)
        {
            String groupId = request.Params.Get("groupId");
            ResponseModel rrm = new ResponseModel();
            try
            {
                String pageStr = string.Empty;
                int page = 1;
                pageStr = request.Params.Get("page");
                if (!String.IsNullOrEmpty(pageStr))
                    page = Convert.ToInt32(pageStr);

                int start = 0;
                pageStr = request.Params.Get("start");
                if (!String.IsNullOrEmpty(pageStr))
                    start = Convert.ToInt32(pageStr);

                int pagesize = 1;
                pageStr = request.Params.Get("limit");
                if (!String.IsNullOrEmpty(pageStr))
                    pagesize = Convert.ToInt32(pageStr);

                int totalCount = 0;
                // The fixed string and empty strings go to the service as given, along with start
                // and pagesize. totalCount comes back through the out parameter and is returned in
                // Third.
                IList<SycGroupModel> list = SycGroupService.FindPlayerPageByGroupId(groupId, start, pagesize, " tagkey ", "", "", out totalCount);
                rrm.First = true;
                rrm.Second = list;
                rrm.Third = totalCount;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                rrm.First = false;
                rrm.Fourth = ex.Message;
            }
            ResponseWrite(rrm);
        }

        /// <summary>
        /// Lists the players tied to one device as objects holding only deviceId, taken from Value,
        /// and state. A null list from the service still counts as success with an empty array.
        /// </summary>
        private void FindPlayersByDeviceId(HttpRequest request, HttpResponse response)
        {
            String deviceId = request.Params.Get("deviceId");
            if (string.IsNullOrEmpty(deviceId))
            {
                throw new Exception("deviceId is null");
            }

            ResponseModel rrm = new ResponseModel();
            try
            {
                IList<SycGroupModel> list = SycGroupService.FindPlayersByDeviceId(deviceId);
                List<object> result = new List<object>();
                if (list == null)
                {
                    rrm.First = true;
                    rrm.Second = result;
                }
                else
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        string name = list[i].Value;
                        string state = list[i].State;
                        result.Add(new { deviceId = name, state = state });
                    }
                    rrm.First = true;
                    rrm.Second = result;
                }
                
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                rrm.First = false;
                rrm.Fourth = ex.Message;
            }
            ResponseWrite(rrm);
        }

        /// <summary>
        /// Works like FindPlayersByDeviceId but uses the service's medical lookup and adds each
        /// player's PlayerIP as ip.
        /// </summary>
        private void FindSyncMedicalPlayersByDeviceId(HttpRequest request, HttpResponse response)
        {
            String deviceId = request.Params.Get("deviceId");
            if (string.IsNullOrEmpty(deviceId))
            {
                throw new Exception("deviceId is null");
            }

            ResponseModel rrm = new ResponseModel();
            try
            {
                IList<SycGroupModel> list = SycGroupService.FindSyncMedicalPlayersByDeviceId(deviceId);
                List<object> result = new List<object>();
                if (list == null)
                {
                    rrm.First = true;
                    rrm.Second = result;
                }
                else
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        string name = list[i].Value;
                        string state = list[i].State;
                        string playerip = list[i].PlayerIP;
                        result.Add(new { deviceId = name, state = state, ip = playerip });
                    }
                    rrm.First = true;
                    rrm.Second = result;
                }

            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                rrm.First = false;
                rrm.Fourth = ex.Message;
            }
            ResponseWrite(rrm);
        }

        /// <summary>
        /// Passes groupId and deviceId to SetMaster and returns its result in First. Both are
        /// checked before the try, and nothing is logged for this action.
        /// </summary>
        private void SetMaster(HttpRequest request, HttpResponse response)
        {
            String groupId = request.Params.Get("groupId");
            String deviceId = request.Params.Get("deviceId");
            if (string.IsNullOrEmpty(groupId))
            {
                throw new Exception("groupId is null");
            }
            if (string.IsNullOrEmpty(deviceId))
            {
                throw new Exception("deviceId is null");
            }

            ResponseModel rrm = new ResponseModel();
            try
            {
                bool result = false;
                result = SycGroupService.SetMaster(groupId, deviceId);
                rrm.First = result;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                rrm.First = false;
                rrm.Fourth = ex.Message;
            }
            ResponseWrite(rrm);
        }
    }
}
