/*
 * Handles terminal-management requests: Process reads the "action" parameter and hands off to one
 * private handler, which reads its own request parameters, calls a data-access class or the remote
 * media service, and writes a ResponseModel through the inherited ResponseWrite. A handler that
 * reaches its end always sets First to true and puts either data or a BLLRetrunMsg in Second, so a
 * failed sync, bind or unbind shows only in IsSuccess and Msg. Every handler rethrows its
 * exceptions to Process, which answers with First false and the message in Fourth. Sync writes
 * terminal rows through TerminalDAL, the class that the device-code lookup and binding later read
 * from.
 */
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Serialization;
using System;
using System.Collections.Generic;
using System.Web;
using WIT120.HWG.Server.Common;
using WIT120.HWG.Model;
using WIT120.HWG.Model.Responder;
using WIT120.HWG.Server.DAL;

namespace RendaDex.Media.Web.BehindCode.Responders.HWG.HWGBLL
{
    public class TerminalResponder : BaseResponder, IResponder
    {
        public string ID
        {
            get
            {
                return "Terminal";
            }
        }

        public void Process()
        {
            try
            {
                // Both objects come from HttpContext.Current, so Process depends on running inside
                // an ASP.NET request.
                HttpRequest request = HttpContext.Current.Request;
                HttpResponse response = HttpContext.Current.Response;
                string action = request.Params.Get("action");

                // Action names are matched exactly and case-sensitively against the strings below.
                switch (action)
                {
                    case "SynchronousTerminal":
                        SynchronousTerminal();
                        break;

                    case "GetTerminalTypeList":
                        GetTerminalTypeList();
                        break;

                    case "GetTerminalByDeviceCode":
                        GetTerminalByDeviceCode(request, response);
                        break;

                    case "GetDepartmentTypeList":
                        GetDepartmentTypeList();
                        break;

                    case "GetDepartmentByDepartmentType":
                        GetDepartmentByDepartmentType(request, response);
                        break;

                    case "GetAllRoom":
                        GetAllRoom(request, response);
                        break;

                    case "GetRoomByDepartmentId":
                        GetRoomByDepartmentId(request, response);
                        break;

                    case "BindMTerminal"://绑定屏幕到诊室
                        BindMTerminal(request, response);
                        break;

                    case "DelBindMTerminal"://解除诊室绑定
                        DelBindMTerminal(request, response);
                        break;

                    // An unknown or missing action ends here without writing any response.
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                // Reached for any exception a handler rethrows, so the client gets First = false
                // with the exception text in Fourth instead of the handler's normal reply.
                RendaDex.Media.Model.Web.ResponseModel msg = new RendaDex.Media.Model.Web.ResponseModel();
                msg.Fourth = ex.Message;
                msg.First = false;
                this.ResponseWrite(msg, false);
            }
        }

        #region 同步终端
        /// <summary>
        /// 同步终端
        /// </summary>
        private void SynchronousTerminal()
        {
            try
            {
                // The message starts as the failure text and changes only when the insert below
                // reports success, so every earlier exit path still answers with failure.
                BLLRetrunMsg bllMsg = new BLLRetrunMsg() { Msg = "同步失败！" };

                WIT120.HWG.Server.CallInterface.WebReference.MediaService service = new WIT120.HWG.Server.CallInterface.WebReference.MediaService();
                WIT120.HWG.Server.Common.ConfigsDal configsdal = new WIT120.HWG.Server.Common.ConfigsDal();
                // The service URL is read from configuration on every sync, using the config entry
                // with this parameter code.
                service.Url = configsdal.oGetConfigByParamCode("0100001").ParamValue.ToString();
                service.SecurityHeaderValue = new WIT120.HWG.Server.CallInterface.WebReference.SecurityHeader();
                service.SecurityHeaderValue.UserID = "<user-id>";
                service.SecurityHeaderValue.Password = "<password>";
                // The service returns JSON for a ResponseModel whose Second holds the player list,
                // itself serialized as JSON, so the result is deserialized twice below.
                string result = service.GetAllPlayers();

                RendaDex.Media.Model.Web.ResponseModel back = JsonHelper.DeserializeObject<RendaDex.Media.Model.Web.ResponseModel>(result);
                // The string form of First is compared with "True"; any other value skips the
                // import and leaves the failure message.
                if (back.First.ToString() == "True")
                {
                    List<PlayerModel> datalist = JsonHelper.DeserializeObject<List<PlayerModel>>(back.Second.ToString());
                    // An empty or null player list also leaves the failure message and never calls
                    // the DAL.
                    if (datalist != null && datalist.Count > 0)
                    {
                        List<WIT120.HWG.Model.Terminal> list = new List<WIT120.HWG.Model.Terminal>();
                        WIT120.HWG.Model.Terminal model = null;
                        foreach (var obj in datalist)
                        {
                            // Only an attribute named exactly "code" counts; players without one
                            // are not imported.
                            PlayerAttributeModel attobj = obj.Attributes.Find(delegate(PlayerAttributeModel m) { return m.Name == "code"; });
                            if (attobj != null)
                            {
                                model = new WIT120.HWG.Model.Terminal();
                                model.TDID = obj.Id;
                                model.DeviceId = obj.DeviceId;
                                model.DeviceName = obj.Name;
                                // The code attribute's value is stored both as DeviceCode and in
                                // Bak1, while the player's Id, DeviceId and Name fill TDID,
                                // DeviceId and DeviceName.
                                model.DeviceCode = attobj.Value.ToString();
                                model.Bak1 = attobj.Value.ToString();
                                list.Add(model);
                            }
                        }

                        TerminalDAL dal = new TerminalDAL();
                        // The whole list goes to the DAL in one call; if every player lacked a
                        // code attribute, that list is empty.
                        if (dal.InsertTerminalList(list))
                        {
                            bllMsg.IsSuccess = true;
                            bllMsg.Msg = "同步成功！";
                        }
                    }
                }

                // First is true here even when the sync failed; the outcome is in bllMsg.
                var responseModel = new RendaDex.Media.Model.Web.ResponseModel()
                {
                    First = true,
                    Second = bllMsg
                };

                this.ResponseWrite(responseModel, false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region 获取诊室终端类型
        /// <summary>
        /// 获取诊室终端类型
        /// </summary>
        private void GetTerminalTypeList()
        {
            try
            {
                List<ValueText> list = new List<ValueText>();
                // The "-1" entry is the placeholder option and comes first; the real terminal
                // types are 1 to 3.
                list.Add(new ValueText() { Value = "-1", Text = "--请选择--" });
                list.Add(new ValueText() { Value = "1", Text = "诊室屏" });
                list.Add(new ValueText() { Value = "2", Text = "综合屏" });
                list.Add(new ValueText() { Value = "3", Text = "病区屏" });

                var responseModel = new RendaDex.Media.Model.Web.ResponseModel()
                {
                    First = true,
                    Second = list
                };

                this.ResponseWrite(responseModel, false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region 根据终端编号获取大屏终端
        /// <summary>
        /// 根据终端编号获取大屏终端
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void GetTerminalByDeviceCode(HttpRequest request, HttpResponse response)
        {
            try
            {
                // Both values go to the DAL unchanged, as null when the parameter is absent.
                string deviceCode = request.Params.Get("DeviceCode");
                string seachText = request.Params.Get("SeachText");
                TerminalDAL dal = new TerminalDAL();
                List<WIT120.HWG.Model.Terminal> terminalList = dal.GetTerminalByDeviceCode(deviceCode, seachText);

                var responseModel = new RendaDex.Media.Model.Web.ResponseModel()
                {
                    First = true,
                    Second = terminalList
                };

                // The list from the DAL is sent as Second without further filtering.
                this.ResponseWrite(responseModel, false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region 获取科室类型

        /// <summary>
        /// 获取科室类型
        /// </summary>
        private void GetDepartmentTypeList()
        {
            try
            {
                //门诊(1)、医技(2)、药房(3)、住院(4)、病区(5)
                List<ValueText> list = new List<ValueText>();
                // As with terminal types, "-1" is the placeholder and the codes 1 to 5 follow the
                // order in the comment above.
                list.Add(new ValueText() { Value = "-1", Text = "--请选择--" });
                list.Add(new ValueText() { Value = "1", Text = "门诊" });
                list.Add(new ValueText() { Value = "2", Text = "医技" });
                list.Add(new ValueText() { Value = "3", Text = "药房" });
                list.Add(new ValueText() { Value = "4", Text = "住院" });
                list.Add(new ValueText() { Value = "5", Text = "病区" });

                var responseModel = new RendaDex.Media.Model.Web.ResponseModel()
                {
                    First = true,
                    Second = list
                };

                this.ResponseWrite(responseModel, false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region 根据科室类型获取科室列表
        /// <summary>
        /// 根据科室类型获取科室列表
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void GetDepartmentByDepartmentType(HttpRequest request, HttpResponse response)
        {
            try
            {
                // The department type is passed to the DAL as the raw string, for example "1" for
                // outpatient.
                string type = request.Params.Get("DepartmentType");
                DepartmentDAL dal = new DepartmentDAL();
                List<Department> departmentList = dal.GetDeptListByDepttype(type);

                var responseModel = new RendaDex.Media.Model.Web.ResponseModel()
                {
                    First = true,
                    Second = departmentList
                };

                this.ResponseWrite(responseModel, false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region 获取所有诊室
        /// <summary>
        /// 获取所有诊室
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void GetAllRoom(HttpRequest request, HttpResponse response)
        {
            try
            {
                // The device id is handed to GetAllCheckRoom; how it shapes the returned rooms is
                // decided inside RoomDAL.
                string terminalID = request.Params.Get("DeviceId");

                RoomDAL dal = new RoomDAL();
                var datalist = dal.GetAllCheckRoom(terminalID);

                var responseModel = new RendaDex.Media.Model.Web.ResponseModel()
                {
                    First = true,
                    Second = datalist
                };

                this.ResponseWrite(responseModel, false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region  根据科室编号获取诊室
        /// <summary>
        /// 根据科室编号获取诊室
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void GetRoomByDepartmentId(HttpRequest request, HttpResponse response)
        {
            try
            {
                string terminalID = request.Params.Get("DeviceId");

                // DepartmentID is a comma-separated list, for example "3,7" becomes ["3","7"]; if
                // the parameter is absent, Split is called on null and the exception goes to
                // Process.
                string[] array = request.Params.Get("DepartmentID").Split(',');

                RoomDAL dal = new RoomDAL();
                var datalist = dal.GetCheckRoomByDepId(terminalID, array);

                var responseModel = new RendaDex.Media.Model.Web.ResponseModel()
                {
                    First = true,
                    Second = datalist
                };

                this.ResponseWrite(responseModel, false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region 绑定大屏终端设备
        /// <summary>
        /// 绑定大屏终端设备
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void BindMTerminal(HttpRequest request, HttpResponse response)
        {
            try
            {
                // Stays at the failure text unless the batch insert below succeeds.
                BLLRetrunMsg bllMsg = new BLLRetrunMsg() { Msg = "绑定失败！" };

                string deviceID = request.Params.Get("DeviceId");
                // RoomID is comma-separated, so "a,b,c" asks to bind three rooms to this one
                // device.
                string[] array = request.Params.Get("RoomID").Split(',');

                TerminalDAL termianlDal = new TerminalDAL();
                // The terminal is looked up once, and its DeviceCode is copied into every new
                // binding row.
                var termianlData = termianlDal.GetTerminalByDeviceID(deviceID);

                List<MTerminal> modelList = new List<MTerminal>();
                MTerminalDAL mTerDal = new MTerminalDAL();
                RoomDAL roomDal = new RoomDAL();
                foreach (string room in array)
                {
                    //重复绑定处理，跳过已绑定的诊室
                    if (mTerDal.IsBindTerminal(deviceID, room)) continue;

                    // The room record is dereferenced directly, so an unknown room id throws
                    // before the insert, nothing is written, and Process reports the error.
                    Room roomData = roomDal.GetByRoomId(room);
                    // Each binding row gets a fresh GUID as its MterID and takes the room's id,
                    // name and department from the room record.
                    modelList.Add(new MTerminal()
                    {
                        MterID = Guid.NewGuid().ToString(),
                        DeviceId = deviceID,
                        AddressID = roomData.RoomID,
                        AddressName = roomData.RoomName,
                        DepartmentID = roomData.DepartmentID,
                        DeviceCode = termianlData.DeviceCode,
                        DeviceType = termianlData.DeviceCode
                    });
                }

                // All new rows are inserted in one call; with "a,b,c" where b is already bound,
                // two rows are inserted, and if every room is already bound the list passed is
                // empty.
                if (mTerDal.InsertMTerminalList(modelList))
                {
                    bllMsg.IsSuccess = true;
                    bllMsg.Msg = "绑定成功！";
                }

                // As in the other handlers, First is true and success or failure is carried in
                // bllMsg.
                var responseModel = new RendaDex.Media.Model.Web.ResponseModel()
                {
                    First = true,
                    Second = bllMsg
                };

                this.ResponseWrite(responseModel, false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region 解除大屏终端绑定
        /// <summary>
        /// 解除大屏终端绑定
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void DelBindMTerminal(HttpRequest request, HttpResponse response)
        {
            try
            {
                BLLRetrunMsg bllMsg = new BLLRetrunMsg() { Msg = "解除失败！" };
                string deviceID = request.Params.Get("DeviceId");
                string roomIdList = request.Params.Get("RoomID");
                // An absent or empty RoomID skips the DAL and returns the prompt text with
                // IsSuccess still false.
                if (string.IsNullOrEmpty(roomIdList))
                {
                    bllMsg.Msg = "请勾选需要解除绑定的诊室！";
                }
                else
                {
                    // Same comma-separated format as in binding; the parameter is read again here
                    // but holds the value already checked above.
                    string[] array = request.Params.Get("RoomID").Split(',');

                    MTerminalDAL mTerDal = new MTerminalDAL();
                    // Removes the bindings for this device and all listed rooms in one DAL call,
                    // and success depends only on its return value.
                    if (mTerDal.Delete(deviceID, array))
                    {
                        bllMsg.IsSuccess = true;
                        bllMsg.Msg = "解除成功！";
                    }
                }
                var responseModel = new RendaDex.Media.Model.Web.ResponseModel()
                {
                    First = true,
                    Second = bllMsg
                };

                // The reply has the same shape as the bind reply, so a client can read both in the
                // same way.
                this.ResponseWrite(responseModel, false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion
    }
}
