/*
 * Manages synchronisation groups of players. Process maps an exact action string to one private
 * handler. Each handler reads its parameters from the request and calls SycGroupService, which is
 * resolved afresh through ServiceManager on every property access. It then writes one
 * ResponseModel with First as the success flag, Second as the payload, Third as a total count and
 * Fourth as an error text. Handlers that change data read the session user and, only after the
 * service reports success, write an action log entry of type sycGroupLog. That entry holds the
 * client IP, the current time and the user's Id and Name.
 */
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.File;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Serialization;
using RendaDex.Media.Service;
using RendaDex.Media.Web.BehindCode.Utility;
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    /// <summary>
    /// 同步分组
    /// </summary>
    public class SycGroupResponder : BaseResponder, IResponder
    {
        public string ID => "sycgroup";

        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            string actValue = request.Params.Get("action");
            switch (actValue)
            {
                case "findallsycgroup":
                    this.FindAllSycGroup(request, response);
                    break;
                case "findplayerpagebygroupid":
                    this.FindPlayerPageByGroupId(request, response);
                    break;
                case "findplayersbydeviceId":
                    this.FindPlayersByDeviceId(request, response);
                    break;
                case "findsyncmedicalplayersbydeviceid":
                    this.FindSyncMedicalPlayersByDeviceId(request, response);
                    break;
                case "addsycgroup":
                    this.AddSycGroup(request, response);
                    break;
                case "addsycgroupdetail":
                    this.AddSycGroupDetail(request, response);
                    break;
                case "deletesycgroup":
                    this.DeleteSycGroup(request, response);
                    break;
                case "deleteplayer":
                    this.DeletePlayer(request, response);
                    break;
                case "setmaster":
                    this.SetMaster(request, response);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 同步分组服务
        /// </summary>
        private SycGroupService SycGroupService
        {
            get
            {
                // The lookup runs on every access, so a handler stores the result in a local
                // variable when it needs the service more than once.
                return ServiceManager.GetByType(typeof(SycGroupService)) as SycGroupService;
            }
        }

        /// <summary>
        /// 当前操作用户
        /// </summary>
        private UserModel CurrentUser
        {
            get
            {
                // This is null when the session holds no UserModel under "USER". Handlers that
                // then read user.Account or user.Id throw inside their try, and the client
                // receives First false with the exception message.
                return System.Web.HttpContext.Current.Session["USER"] as UserModel;
            }
        }

        /// <summary>
        /// 查找所有分组
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void FindAllSycGroup(HttpRequest request, HttpResponse response)
        {
            ResponseModel responseInfo = new ResponseModel();
            try
            {
                // Second carries the whole group list, with no paging applied.
                IList<SycGroupModel> syncGroupList = this.SycGroupService.FindAllSycGroup();
                responseInfo.First = true;
                responseInfo.Second = syncGroupList;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                responseInfo.First = false;
                responseInfo.Fourth = ex.Message;
            }
            this.ResponseWrite(responseInfo, false);
        }

        /// <summary>
        /// 添加同步分组
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void AddSycGroup(HttpRequest request, HttpResponse response)
        {
            string groupName = request.Params.Get("groupName");
            string remark = request.Params.Get("remark");
            // This check and the similar ones in other handlers run before the try. A missing
            // value is therefore thrown out of Process instead of being reported in a
            // ResponseModel.
            if (string.IsNullOrEmpty(groupName))
            {
                throw new Exception("groupName is null");
            }
            ResponseModel responseInfo = new ResponseModel();
            try
            {
                SycGroupService service = this.SycGroupService;
                // Group names must be unique. A duplicate is refused with First false and a
                // message naming the group, and nothing is added.
                if (service.IsExistGroupName(groupName))
                {
                    responseInfo.First = false;
                    responseInfo.Fourth = string.Format("分组名称[{0}]已存在", groupName);
                }
                else
                {
                    UserModel user = this.CurrentUser;
                    SycGroupModel model = new SycGroupModel();
                    // Value starts empty for a new group record; remark is stored only when it is
                    // supplied.
                    model.Value = string.Empty;
                    model.Name = groupName;
                    if (!string.IsNullOrEmpty(remark))
                    {
                        model.Remark = remark;
                    }
                    // The creator is stamped with the user's Account, while the log entry below
                    // records the user's Id.
                    model.CreateUserId = user.Account;
                    bool result = false;
                    result = service.AddSycGroup(model);
                    responseInfo.First = result;
                    // The log is written only after a successful insert, so a failed add leaves no
                    // trace in the action log.
                    if (result)
                    {
                        //记录日志
                        service.AddActionLog(new ActionLogModel
                        {
                            Actions = string.Format("{0}:\"{1}\"", "添加同步分组", model.Name),
                            Ip = ClientTool.GetIpAddress(),
                            Time = DateTime.Now,
                            Type = "sycGroupLog",
                            Account = user.Id,
                            UserName = user.Name
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                responseInfo.First = false;
                responseInfo.Fourth = ex.Message;
            }
            this.ResponseWrite(responseInfo, false);
        }

        /// <summary>
        /// 添加同步分组终端
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void AddSycGroupDetail(HttpRequest request, HttpResponse response)
        {
            string groupId = request.Params.Get("groupId");
            string data = request.Params.Get("data");
            if (string.IsNullOrEmpty(groupId))
            {
                throw new Exception("groupId is null");
            }
            if (string.IsNullOrEmpty(data))
            {
                throw new Exception("data is null");
            }
            ResponseModel responseInfo = new ResponseModel();
            try
            {
                SycGroupService service = this.SycGroupService;
                UserModel user = this.CurrentUser;
                // data must be a JSON array of SycGroupModel objects, and the Value of each object
                // identifies one player to add.
                List<SycGroupModel> modelList = JsonHelper.DeserializeObject<List<SycGroupModel>>(data);
                int currentHasCout = service.GetCountByGroupId(groupId);
                // The group may hold at most 100 players in total. With 95 already present, adding
                // 5 passes (100), but adding 6 gives 101 and throws. A null list skips this check,
                // but the loop below then throws and the catch reports it.
                if (modelList != null && (currentHasCout + modelList.Count) > 100)
                {
                    throw new Exception("The maximum number of Players is 100");
                }
                List<string> values = new List<string>();
                // Every incoming entry is stamped with the current user's Account, and its Value
                // is collected for the duplicate check and the log text.
                for (int i = 0; i < modelList.Count; i++)
                {
                    modelList[i].CreateUserId = user.Account;
                    values.Add(modelList[i].Value);
                }
                // If the service reports any of these values as already assigned, the whole batch
                // is rejected and nothing is saved. The response lists each such value on its own
                // line using <br/> separators, ready for HTML display.
                List<SycGroupModel> existList = service.FindExistPlayers(groupId, values);
                if (existList != null && existList.Count > 0)
                {
                    responseInfo.First = false;
                    StringBuilder sb = new StringBuilder();
                    sb.Append("以下终端已分配： <br/>");
                    foreach (var item in existList)
                    {
                        sb.AppendFormat("{0}  <br/>", item.Value);
                    }
                    responseInfo.Fourth = sb.ToString();
                }
                else
                {
                    bool result = false;
                    // SaveSycGroup receives the whole list in one call, and its boolean becomes
                    // First.
                    result = service.SaveSycGroup(groupId, modelList);
                    responseInfo.First = result;
                    if (result)
                    {
                        //记录日志
                        service.AddActionLog(new ActionLogModel
                        {
                            Actions = string.Format("{0}:\"向同步分组 {1} 添加终端终端{2}\"", "添加同步分组终端", groupId, string.Join(",", values.ToArray())),
                            Ip = ClientTool.GetIpAddress(),
                            Time = DateTime.Now,
                            Type = "sycGroupLog",
                            Account = user.Id,
                            UserName = user.Name
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                responseInfo.First = false;
                responseInfo.Fourth = ex.Message;
            }
            this.ResponseWrite(responseInfo, false);
        }

        /// <summary>
        /// 删除同步分组
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void DeleteSycGroup(HttpRequest request, HttpResponse response)
        {
            string groupId = request.Params.Get("groupId");
            if (string.IsNullOrEmpty(groupId))
            {
                throw new Exception("groupId is null");
            }
            ResponseModel responseInfo = new ResponseModel();
            try
            {
                SycGroupService service = this.SycGroupService;
                UserModel user = this.CurrentUser;
                bool result = false;
                // Deletion is by id, and the log entry below records the id, not the group name.
                result = service.DeleteSycGroupByGroupId(groupId);
                responseInfo.First = result;
                if (result)
                {
                    //记录日志
                    service.AddActionLog(new ActionLogModel
                    {
                        Actions = string.Format("{0}:\"{1}\"", "删除同步分组", groupId),
                        Ip = ClientTool.GetIpAddress(),
                        Time = DateTime.Now,
                        Type = "sycGroupLog",
                        Account = user.Id,
                        UserName = user.Name
                    });
                }             
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                responseInfo.First = false;
                responseInfo.Fourth = ex.Message;
            }
            this.ResponseWrite(responseInfo, false);
        }

        /// <summary>
        /// 从同步分组中删除终端
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void DeletePlayer(HttpRequest request, HttpResponse response)
        {
            // deviceIds must be a JSON array of strings, for example ["d1","d2"]. It is parsed
            // below before being passed to the service.
            string groupId = request.Params.Get("groupId");
            string deviceIds = request.Params.Get("deviceIds");
            if (string.IsNullOrEmpty(groupId))
            {
                throw new Exception("groupId is null");
            }
            if (string.IsNullOrEmpty(deviceIds))
            {
                throw new Exception("deviceIds is null");
            }
            ResponseModel responseInfo = new ResponseModel();
            try
            {
                SycGroupService service = this.SycGroupService;
                var deviceIdList = JsonHelper.DeserializeObject<List<string>>(deviceIds);
                bool result = false;
                // The parsed list is handed to the service together with the group id. The log
                // records the raw deviceIds text exactly as it was sent.
                result = service.DeletePlayerByDeviceIds(groupId, deviceIdList);
                responseInfo.First = result;
                if (result)
                {
                    //记录日志
                    var user = CurrentUser;
                    service.AddActionLog(new ActionLogModel
                    {
                        Actions = string.Format("{0}:\"删除同步分组 {1} 中的终端{2}\"", "删除同步分组终端", groupId, deviceIds),
                        Ip = ClientTool.GetIpAddress(),
                        Time = DateTime.Now,
                        Type = "sycGroupLog",
                        Account = user.Id,
                        UserName = user.Name
                    });
                }
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                responseInfo.First = false;
                responseInfo.Fourth = ex.Message;
            }
            this.ResponseWrite(responseInfo, false);
        }

        /// <summary>
        /// 根据分组Id查找终端
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void FindPlayerPageByGroupId(HttpRequest request, HttpResponse response)
        {
            // groupId is not checked here; whatever value arrives, including null, is passed
            // straight to the service.
            string groupId = request.Params.Get("groupId");
            ResponseModel responseInfo = new ResponseModel();
            try
            {
                string p = string.Empty;
                int pageIndex = 1;
                p = request.Params.Get("page");
                // Convert.ToInt32 throws on non-numeric text, and the catch below reports that as
                // First false. Missing values keep their defaults.
                if (!string.IsNullOrEmpty(p)) pageIndex = Convert.ToInt32(p);
                int StartIndex = 0;
                p = request.Params.Get("start");
                // start defaults to 0 and is passed as the starting offset, so start=20 with
                // limit=10 requests the ten rows beginning at offset 20.
                if (!string.IsNullOrEmpty(p)) StartIndex = Convert.ToInt32(p);
                // limit defaults to 1, so a request without it gets at most one row.
                int pageSize = 1;
                p = request.Params.Get("limit");
                if (!string.IsNullOrEmpty(p)) pageSize = Convert.ToInt32(p);       
                int count = 0;
                // The sort key " tagkey " is passed with its surrounding spaces. The service fills
                // count through the out parameter with the total number of rows, independent of
                // the page size.
                IList<SycGroupModel> list = this.SycGroupService.FindPlayerPageByGroupId(groupId, StartIndex, pageSize, " tagkey ", "", "", out count);
                responseInfo.First = true;
                responseInfo.Second = list;
                // Third holds the total so the client can compute the number of pages, while
                // Second holds only the current page.
                responseInfo.Third = count;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                responseInfo.First = false;
                responseInfo.Fourth = ex.Message;
            }
            this.ResponseWrite(responseInfo, false);
        }

        /// <summary>
        /// 根据终端DeviceId查找已关联的同步分组
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void FindPlayersByDeviceId(HttpRequest request, HttpResponse response)
        {
            string deviceId = request.Params.Get("deviceId");
            if (string.IsNullOrEmpty(deviceId))
            {
                throw new Exception("deviceId is null");
            }
            ResponseModel responseInfo = new ResponseModel();
            try
            {
                IList<SycGroupModel> list = this.SycGroupService.FindPlayersByDeviceId(deviceId);
                List<object> result = new List<object>();
                // A null result from the service is treated as "no groups", and the client
                // receives an empty list with First true.
                if (list == null)
                {
                    responseInfo.First = true;
                    responseInfo.Second = result;
                }
                else
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        var value = list[i].Value;
                        var state = list[i].State;
                        // Here each row's Value is sent to the client as groupId, with its State
                        // alongside.
                        result.Add(new { groupId = value, state = state });
                    }
                    responseInfo.First = true;
                    responseInfo.Second = result;
                }
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                responseInfo.First = false;
                responseInfo.Fourth = ex.Message;
            }
            this.ResponseWrite(responseInfo, false);
        }

        /// <summary>
        /// 根据终端DeviceId查找已关联的媒体点但文件同步分组
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void FindSyncMedicalPlayersByDeviceId(HttpRequest request, HttpResponse response)
        {
            string deviceId = request.Params.Get("deviceId");
            if (string.IsNullOrEmpty(deviceId))
            {
                throw new Exception("deviceId is null");
            }
            ResponseModel responseInfo = new ResponseModel();
            try
            {
                // A null list is handled as in FindPlayersByDeviceId, returning an empty list with
                // First true.
                IList<SycGroupModel> list = this.SycGroupService.FindSyncMedicalPlayersByDeviceId(deviceId);
                List<object> result = new List<object>();
                if (list == null)
                {
                    responseInfo.First = true;
                    responseInfo.Second = result;
                }
                else
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        var value = list[i].Value;
                        var state = list[i].State;
                        var ip = list[i].PlayerIP;
                        // Unlike FindPlayersByDeviceId, Value is sent as deviceId here, together
                        // with the state and the player's IP.
                        result.Add(new { deviceId = value, state = state, ip = ip });
                    }
                    responseInfo.First = true;
                    responseInfo.Second = result;
                }
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                responseInfo.First = false;
                responseInfo.Fourth = ex.Message;
            }
            this.ResponseWrite(responseInfo, false);
        }

        /// <summary>
        /// 设置 Master
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void SetMaster(HttpRequest request, HttpResponse response)
        {
            string groupId = request.Params.Get("groupId");
            string deviceId = request.Params.Get("deviceId");
            if (string.IsNullOrEmpty(groupId))
            {
                throw new Exception("groupId is null");
            }
            if (string.IsNullOrEmpty(deviceId))
            {
                throw new Exception("deviceId is null");
            }
            ResponseModel responseInfo = new ResponseModel();
            try
            {
                bool result = false;
                // The service's boolean becomes First directly, and no action log is written for
                // this change.
                result = this.SycGroupService.SetMaster(groupId, deviceId);                
                responseInfo.First = result;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                responseInfo.First = false;
                responseInfo.Fourth = ex.Message;
            }
            this.ResponseWrite(responseInfo, false);
        }
    }
}
