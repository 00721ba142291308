/*
 * Handles the "projector" web actions: Process lower-cases the action parameter and hands the
 * request to one handler, which reads its own parameters and calls ProjectorService or
 * MediaServerTool. Every handler answers through ResponseWrite with a ResponseModel, where First
 * is the success flag and Second holds returned data. Binding, unbinding and deleting change
 * stored data first. Only after that succeeds is command 9104 sent to each affected device. The
 * open, close and change actions skip the service and send a command code straight to matching
 * online players.
 */
using RendaDex.Media.Constant;
using RendaDex.Media.Model.Other;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Service;
using RendaDex.Media.Web.BehindCode.Utility;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    using System;
    using System.Collections.Generic;
    using System.Web;
    using Serialization;
    using LogServiceProvider;

    /// <summary>
    /// 放映机
    /// </summary>
    public class ProjectorResponder : BaseResponder, IResponder
    {
        /// <summary>
        /// Key this responder reports about itself; the action names it accepts are the case labels
        /// in Process.
        /// </summary>
        public string ID
        {
            get
            {
                return "projector";
            }
        }

        /// <summary>
        /// 放映机服务
        /// </summary>
        private ProjectorService ProjectorService
        {
            // Looked up from ServiceManager on every access rather than cached; the as-cast gives
            // null if the registered object is not a ProjectorService.
            get { return ServiceManager.GetByType(typeof(ProjectorService)) as ProjectorService; }
        }

        private PlayerService PlayerService
        {
            get { return ServiceManager.GetByType(typeof(PlayerService)) as PlayerService; }
        }


        /// <summary>
        /// 处理
        /// </summary>
        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            // Matching ignores case because the action is lower-cased first; an action that
            // matches no case below writes no response at all.
            string action = request.Params.Get("action").ToLower();
            switch (action)
            {
                case "binding":
                    Binding(request, response);
                    break;
                case "unbinding":
                    Unbinding(request, response);
                    break;
                case "add":
                    Add(request, response);
                    break;
                case "upload":
                    Upload(request, response);
                    break;
                case "del":
                    Del(request, response);
                    break;
                case "getprojectorbyprojectorid":
                    GetProjectorByProjectorID(request, response);
                    break;
                case "listprojectorbydeviceid":
                    ListProjectorByDeviceID(request, response);
                    break;
                case "listprojector":
                    ListProjector(request, response);
                    break;
                case "getprojectorplayerbydeviceid":
                    GetProjectorPlayerByDeviceID(request, response);
                    break;
                // The three device commands differ only in the code passed to DoSocket; no
                // explicit list is given, so the deviceIds request parameter decides which devices
                // are targeted.
                case "openprojector":
                    DoSocket(9101, null, request, response);
                    break;
                case "closeprojector":
                    DoSocket(9102, null, request, response);
                    break;
                case "changeprojector":
                    DoSocket(9103, null, request, response);
                    break;
            }
        }

        /// <summary>
        /// 批量绑定放映机
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        public void Binding(HttpRequest request, HttpResponse response)
        {
            ResponseModel rm = new ResponseModel();
            try
            {
                string deviceIds = request.Params.Get("deviceIds");
                // deviceIds is a serialized list of device IDs, while projectorplayer is one
                // serialized binding template that will be applied to every device in that list.
                List<string> devices = deviceIds.DeserializeObject<List<string>>();
                string projectorplayer = request.Params.Get("projectorplayer");
                var model = projectorplayer.DeserializeObject<ProjectorPlayerModel>();

                if (model == null)
                {
                    throw new ExSys("The \"projectorplayer\" args is error!");
                }

                // Each device gets its own copy made by the copy constructor, with only DeviceID
                // replaced; e.g. deviceIds ["d1","d2"] yields two models that differ only in
                // DeviceID.
                List<ProjectorPlayerModel> models = new List<ProjectorPlayerModel>();
                foreach (string deviceId in devices)
                {
                    ProjectorPlayerModel mdl = new ProjectorPlayerModel(model);
                    mdl.DeviceID = deviceId;
                    models.Add(mdl);
                }

                // All bindings go to the service in a single call; the device notifications below
                // run only if that call returns without throwing.
                ProjectorService.Binding(models);
                rm.First = true;

                // Every listed device is sent command 9104; if a send throws, First is set back to
                // false even though the bindings were already saved.
                foreach (string deviceid in devices)
                {
                    MediaServerTool.Transit(9104, deviceid);
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and reported instead of being thrown, so First becomes false
                // and Fourth carries the exception message; the later handlers follow the same
                // pattern.
                nlog.Error(ex);
                rm.First = false;
                rm.Fourth = ex.Message;
            }
            ResponseWrite(rm);
        }

        /// <summary>
        /// 批量解绑定放映机
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        public void Unbinding(HttpRequest request, HttpResponse response)
        {
            ResponseModel rm = new ResponseModel();
            try
            {
                string deviceIds = request.Params.Get("deviceIds");
                List<string> devices = deviceIds.DeserializeObject<List<string>>();
                // An empty list is rejected before the service is called, so nothing is unbound
                // and no device is notified.
                if (devices.Count == 0)
                {
                    throw new ExSys("deviceIds.Count == 0");
                }
                ProjectorService.UnBinding(devices);
                rm.First = true;

                foreach (string deviceid in devices)
                {
                    MediaServerTool.Transit(9104, deviceid);
                }
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                rm.First = false;
                rm.Fourth = ex.Message;
            }
            ResponseWrite(rm);
        }

        /// <summary>
        /// 添加放映机
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        public void Add(HttpRequest request, HttpResponse response)
        {
            ResponseModel rm = new ResponseModel();
            string data = request.Params.Get("data");

            try
            {
                // The data parameter carries the whole projector as serialized text; the name is
                // the only field this method checks.
                ProjectorModel model = data.DeserializeObject1<ProjectorModel>();

                if (string.IsNullOrEmpty(model.Name))
                {
                    throw new ExSys("名称不能为空！");
                }

                // The server fills these fields. ID is a new GUID in "D" form (hyphenated, 36
                // characters). ModifyTime is local time to the minute as yyyy-MM-dd HH:mm.
                // ModifyBy is the client host name.
                model.ID = Guid.NewGuid().ToString("D");
                model.ModifyTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
                model.ModifyBy = request.UserHostName;
                ProjectorService.Add(model);

                rm.First = true;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                rm.First = false;
                rm.Fourth = ex.Message;
            }

            ResponseWrite(rm);

        }

        /// <summary>
        /// 上传文件
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        public void Upload(HttpRequest request, HttpResponse response)
        {
            ResponseModel rm = new ResponseModel();
            string data = request.Params.Get("data");

            try
            {
                // Unlike Add, no new ID is assigned, so the ID inside data reaches the service
                // unchanged; only the name check and the modification stamp are applied.
                ProjectorModel model = data.DeserializeObject1<ProjectorModel>();

                if (string.IsNullOrEmpty(model.Name))
                {
                    throw new ExSys("名称不能为空！");
                }
                model.ModifyTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
                model.ModifyBy = request.UserHostName;
                ProjectorService.Upload(model);

                rm.First = true;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                rm.First = false;
                rm.Fourth = ex.Message;
            }
            ResponseWrite(rm);
        }

        /// <summary>
        /// 删除放映机
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        public void Del(HttpRequest request, HttpResponse response)
        {
            ResponseModel rm = new ResponseModel();
            string data = request.Params.Get("projectorIds");
            try
            {
                var projectorIDs = data.DeserializeObject<List<string>>();

                List<string> devices;
                // The service reports through the out parameter which devices the deletion
                // affected, and only those devices receive command 9104.
                ProjectorService.DeleteByProjectorID(projectorIDs, out devices);

                rm.First = true;

                foreach (string deviceid in devices)
                {
                    MediaServerTool.Transit(9104, deviceid);
                }
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                rm.First = false;
                rm.Fourth = ex.Message;
            }
            ResponseWrite(rm);
        }

        /// <summary>
        /// 根据放映机ID获取放映机对象
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void GetProjectorByProjectorID(HttpRequest request, HttpResponse response)
        {
            ResponseModel rm = new ResponseModel();
            string data = request.Params.Get("projectorId");
            try
            {
                // The projectorId parameter is passed to the service without checking, and
                // whatever it returns is sent back in Second.
                rm.Second = ProjectorService.GetProjectorByProjectorID(data);
                rm.First = true;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                rm.First = false;
                rm.Fourth = ex.Message;
            }
            ResponseWrite(rm);
        }

        /// <summary>
        /// 跟进设备ID获取放映机列表
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        public void ListProjectorByDeviceID(HttpRequest request, HttpResponse response)
        {
            ResponseModel rm = new ResponseModel();
            string data = request.Params.Get("deviceId");
            try
            {
                // The deviceId parameter is passed without checking, and the service's result is
                // returned in Second.
                rm.Second = ProjectorService.ListProjectorByDeviceID(data);
                rm.First = true;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                rm.First = false;
                rm.Fourth = ex.Message;
            }
            ResponseWrite(rm);
        }

        /// <summary>
        /// 获取所有放映机列表
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        public void ListProjector(HttpRequest request, HttpResponse response)
        {
            ResponseModel rm = new ResponseModel();
            try
            {
                rm.Second = ProjectorService.ListProjector();
                rm.First = true;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                rm.First = false;
                rm.Fourth = ex.Message;
            }
            if (rm == null) response.Write("{}");
            else ResponseWrite(rm);
        }

        /// <summary>
        /// 根据设备ID获取绑定的放映机及放映机播放信息
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void GetProjectorPlayerByDeviceID(HttpRequest request, HttpResponse response)
        {
            ResponseModel rm = new ResponseModel();
            string data = request.Params.Get("deviceId");
            try
            {
                // Same lookup pattern as above: the service result for the deviceId parameter is
                // returned in Second.
                rm.Second = ProjectorService.GetProjectorPlayerByDeviceID(data);
                rm.First = true;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                rm.First = false;
                rm.Fourth = ex.Message;
            }
            ResponseWrite(rm);
        }

        /// <summary>
        /// 操作放映机调用
        /// </summary>
        /// <param name="transitType">操作类型</param>
        /// <param name="deviceList">设备列表</param>
        /// <param name="request"></param>
        /// <param name="response"></param>
        public void DoSocket(int transitType, List<string> deviceList, HttpRequest request, HttpResponse response)
        {
            // The response starts as success with an empty Second; on an exception this method
            // puts the message in Second rather than Fourth.
            var resp = new ResponseModel { First = true, Second = string.Empty };
            var data = request.Params.Get("deviceIds");
            List<string> deviceIds = new List<string>();
            // A non-empty deviceIds parameter takes precedence over the deviceList argument; with
            // neither, the list stays empty, no command is sent and success is still reported.
            if (!string.IsNullOrEmpty(data))
            {
                deviceIds = data.DeserializeObject<List<string>>();
            }
            else if (deviceList != null)
            {
                deviceIds = deviceList;
            }

            // Commands go only to players the media server currently lists as online; requested
            // devices that are not in that list get nothing.
            var players = MediaServerTool.GetOnlinePlayers();
            try
            {
                //解决用户录入大小写设备id的情况
                for (int i = players.Count - 1; i >= 0; i--)
                {
                    // Each online player is checked against the request. The command uses the
                    // player's own spelling: a request for "abc" reaches online player "ABC" as
                    // "ABC". The break stops after the first match, so duplicate IDs still send
                    // one command per player.
                    foreach (string deviceid in deviceIds)
                    {
                        if (deviceid.ToLower() == players[i].ToLower())
                        {
                            MediaServerTool.Transit(transitType, players[i]);
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                resp.First = false;
                resp.Second = ex.Message;
            }
            ResponseWrite(resp);
        }

        private void DoSocketLog(int transitType, string deviceId, HttpRequest request)
        {
            var str = string.Empty;

            switch (transitType)
            {
                case 9101:
                    str = "OpenProjector";
                    break;
                case 9102:
                    str = "CloseProjector";
                    break;
                case 9103:
                    str = "ChangeProjector";
                    break;
                case 9104:
                    str = "SyncProjectorCommand";
                    break;
            }
        }
    }
}
