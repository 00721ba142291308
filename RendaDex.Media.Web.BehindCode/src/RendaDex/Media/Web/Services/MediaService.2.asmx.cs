/*
 * Exposes an ASMX SOAP service that lets outside systems query display terminals, push queue,
 * table, label and face-sync data to them, send a web-page program to one terminal, and update LED
 * screens. Every web method first calls ValidateUser and, if that fails, returns MSG_FORBID in
 * Third without doing any work. Results go into a ResponseModel: First is the success flag, Second
 * the payload, and Third or Fourth a message. Some methods return that model serialized as a JSON
 * string and others return the model itself. Terminal lookups go through PlayerService, obtained
 * from ServiceManager. Commands to a device go through DoSocket, which sends a forward request
 * over TCP to the configured relay server and waits for the device's forwarded reply.
 * SendToPlayerUrl stores a program and its schedule, then starts the sync on a background task.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web;
using System.Web.Services;

using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Xml;
using LEDEngineAPI;
using Newtonsoft.Json.Linq;
using NLog;
using System.Text;
using RendaDex.Media.Constant;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.NetWork;
using RendaDex.Media.Model.Web;
using RendaDex.Media.NetWork;
using RendaDex.Media.Serialization;
using RendaDex.Media.Service;
using RendaDex.Media.Web.BehindCode.Responders;
using RendaDex.Media.Web.BehindCode.Utility;
using System.Web.Services.Protocols;
using System.Configuration;
using System.Data;


namespace RendaDex.Media.Web.Services
{
    /// <summary>
    /// 媒体服务
    /// </summary>
    [WebService(Namespace = "http://www.media-service.example/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    [SoapDocumentService(RoutingStyle = SoapServiceRoutingStyle.RequestElement)]
    public class MediaService : System.Web.Services.WebService
    {
        /// <summary>
        /// Static logger shared by every request; it records authentication exceptions,
        /// SendToPlayerUrl save failures, and SendSpecialToLED payloads and errors.
        /// </summary>
        private static NLog.Logger nlog = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Message placed in Third by every web method when ValidateUser returns false.
        /// </summary>
        private const string MSG_FORBID = "无权访问Web服务，请提供SoapHeader验证！";

        /// <summary>
        /// 可用于客户端提供身份验证信息
        /// </summary>
        public SecurityHeader Header;

        private const string SALT = "SALT_PLACEHOLDER";

        private static string HashPassword(string pwd)
        {
            if (string.IsNullOrEmpty(pwd))
                return pwd;
            using (var pbkdf2 = new System.Security.Cryptography.Rfc2898DeriveBytes(pwd, Encoding.UTF8.GetBytes(SALT), 10000))
            {
                var pwdHash = pbkdf2.GetBytes(16);

                return Encoding.UTF8.GetString(pwdHash);
            }
        }

        /// <summary>
        /// 验证客户端访问用户名、密码
        /// <returns>true：验证通过，false：验证未通过</returns>
        /// </summary>
        private bool ValidateUser()
        {
            // Both credentials come from appSettings; the password is compared as stored, with no
            // hashing step in this check.
            var webUserId = System.Configuration.ConfigurationManager.AppSettings["wsuser"];
            var webPwd = System.Configuration.ConfigurationManager.AppSettings["wspwd"];

            // When no "wsuser" setting exists or it is empty, authentication is switched off and
            // every caller passes.
            if (string.IsNullOrEmpty(webUserId))
                return true;

            try
            {
                var hostIp = System.Web.HttpContext.Current.Request.UserHostAddress;
                if (hostIp.IndexOf("127.0.0.1", System.StringComparison.CurrentCultureIgnoreCase) >= 0
                    || hostIp.IndexOf("localhost", System.StringComparison.CurrentCultureIgnoreCase) >= 0
                    || string.Equals(hostIp, "::1", System.StringComparison.CurrentCultureIgnoreCase)
                    )
                    return true;

                // Header is filled from the SOAP header only on methods marked
                // [SoapHeader("Header")]; when the client sends no header it stays null and the
                // check falls through to false.
                if (Header != null)
                {
                    // Both the user ID and the password must match the configured values exactly,
                    // with case-sensitive ordinal string equality.
                    if (Header.UserID == webUserId && Header.Password == webPwd)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception while reading the request, such as a missing HttpContext, is
                // logged and treated as a failed check rather than passed on.
                nlog.Error(ex);
            }

            return false;
        }

        /// <summary>
        /// 获取指定终端的信息
        /// </summary>
        /// <param name="deviceId">设备ID</param>
        /// <returns>找到对象的JSON表示</returns>
        [WebMethod(Description = "获取指定终端的信息，返回结果为找到对象的JSON表示。")]
        [SoapHeader("Header")]
        public string GetPlayerByDeviceId(string deviceId)
        {
            // The defaults mean failure: First false, and empty strings in Second and Third, so
            // the JSON never carries nulls for these fields unless a later step sets them.
            var response = new ResponseModel();
            response.First = false;
            response.Second = string.Empty;
            response.Third = string.Empty;

            // An authentication failure still returns a normal JSON response, with First=false and
            // Third=MSG_FORBID, not a SOAP fault.
            if (!ValidateUser())
            {
                response.Third = MSG_FORBID;
            }
            else
            {
                try
                {
                    // The service is looked up by type on each call; if ServiceManager returns
                    // something that is not a PlayerService, the cast gives null and the later
                    // call throws into the catch below.
                    var service = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;
                    var player = service.FindByDeviceId(deviceId);
                    // An unknown deviceId is not an error: First stays false and Third names the
                    // ID that was looked up.
                    if (player != null)
                    {
                        response.First = true;
                        response.Second = player;
                    }
                    else
                    {
                        response.Third = string.Format("找不到DeviceID={0}的终端信息！", deviceId);
                    }
                }
                catch (Exception ex)
                {
                    response.Third = ex.Message;
                }
            }
            // The player object itself is placed in Second, so the caller gets it nested inside
            // the serialized ResponseModel.
            return JsonHelper.SerializeObject(response);
        }

        /// <summary>
        /// 获取所有终端信息
        /// </summary>
        /// <returns>成功时返回List[PlayerModel]列表</returns>
        [WebMethod(Description = "获取所有终端信息。<br/>返回结果ReponseModel，RM.Second=List<PlayerModel>的JSON表示。")]
        [SoapHeader("Header")]
        public string GetAllPlayers()
        {
            // Same response pattern as GetPlayerByDeviceId: the response starts as a failure, is
            // gated by ValidateUser, and is returned as a JSON string.
            var response = new ResponseModel();
            response.First = false;
            response.Second = string.Empty;
            response.Third = string.Empty;
            if (!ValidateUser())
            {
                response.Third = MSG_FORBID;
            }
            else
            {
                try
                {
                    var service = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;
                    List<PlayerModel> players = service.GetAllPlayers();
                    // First is set to true before the count check, so an empty result is still
                    // First=true, with Second an empty string and Third holding the "none found"
                    // message; callers must check Second or Third, not only First.
                    response.First = true;

                    // A null list from the service throws here and ends up as the exception
                    // message in Third with First already true.
                    if (players.Count > 0)
                    {
                        response.Second = players;
                    }
                    else
                    {
                        response.Third = "未找到任何终端信息！";
                    }


                }
                catch (Exception ex)
                {
                    response.Third = ex.Message;
                }
            }


            return JsonHelper.SerializeObject(response);
        }

        /// <summary>
        /// 获取所有在线终端信息
        /// </summary>
        /// <returns>成功时返回List[PlayerModel]列表</returns>
        [WebMethod(Description = "获取所有在线终端信息。<br/>返回结果ReponseModel，RM.Second=List<PlayerModel>的JSON表示。")]
        [SoapHeader("Header")]
        public string GetOnlinePlayers()
        {
            var response = new ResponseModel();
            response.First = false;
            response.Second = string.Empty;
            response.Third = string.Empty;
            if (!ValidateUser())
            {
                response.Third = MSG_FORBID;
            }
            else
            {
                try
                {
                    var service = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;
                    // Terminals are filtered by state value 1. GetOfflinePlayers uses 0 with the
                    // same code path.
                    List<PlayerModel> players = service.GetPlayersByState(1);
                    response.First = true;
                    if (players.Count > 0)
                    {
                        response.Second = players;
                    }
                    else
                    {
                        response.Third = "未找到任何在线终端！";
                    }


                }
                catch (Exception ex)
                {
                    response.Third = ex.Message;
                }
            }


            return JsonHelper.SerializeObject(response);
        }

        /// <summary>
        /// Returns every terminal reduced to a Terminal record of DeviceId, Name, State, a numeric
        /// Code and a Type derived from that code.
        /// </summary>
        [WebMethod(Description = "台州：获取所有终端信息。")]
        [SoapHeader("Header")]
        public string GetTerminals()
        {
            var response = new ResponseModel();
            response.First = false;
            response.Second = string.Empty;
            response.Third = string.Empty;
            if (!ValidateUser())
            {
                response.Third = MSG_FORBID;
            }
            else
            {
                try
                {
                    var service = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;
                    // The code matches GetTerminals line for line except for the source list,
                    // which is all players here and state 1 in GetOnlineTerminals.
                    List<PlayerModel> players = service.GetAllPlayers();
                    response.First = true;

                    // As in GetAllPlayers, an empty list leaves First=true with a message in Third
                    // and an empty Second.
                    if (players.Count > 0)
                    {
                        Terminal terminal = null;
                        List<Terminal> terminals = new List<Terminal>();
                        foreach (PlayerModel player in players)
                        {
                            terminal = new Terminal();
                            terminal.DeviceId = player.DeviceId;
                            terminal.Name = player.Name;
                            terminal.State = player.State;
                            // Code comes from the player's "code" attribute and falls back to 0
                            // when that attribute is missing or not an integer.
                            terminal.Code = GetPlayerCode(player);
                            // Type is the code's hundred-thousands part by integer division; for
                            // example, a code of 312345 gives Type 3, and any code below 100000,
                            // including the fallback 0, gives Type 0.
                            terminal.Type = terminal.Code / 100000;

                            terminals.Add(terminal);
                        }
                        response.Second = terminals;
                    }
                    else
                    {
                        response.Third = "未找到任何在线终端！";
                    }
                }
                catch (Exception ex)
                {
                    response.Third = ex.Message;
                }
            }

            return JsonHelper.SerializeObject(response);

        }

        /// <summary>
        /// Same mapping as GetTerminals, applied only to players with state 1.
        /// </summary>
        [WebMethod(Description = "台州：获取所有终端信息。")]
        [SoapHeader("Header")]
        public string GetOnlineTerminals()
        {
            var response = new ResponseModel();
            response.First = false;
            response.Second = string.Empty;
            response.Third = string.Empty;
            if (!ValidateUser())
            {
                response.Third = MSG_FORBID;
            }
            else
            {
                try
                {
                    var service = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;
                    // The Terminal list built below is identical in shape to the one from
                    // GetTerminals, so callers can treat both results the same way.
                    List<PlayerModel> players = service.GetPlayersByState(1);
                    response.First = true;
                    if (players.Count > 0)
                    {
                        Terminal terminal = null;
                        List<Terminal> terminals = new List<Terminal>();
                        foreach (PlayerModel player in players)
                        {
                            terminal = new Terminal();
                            terminal.DeviceId = player.DeviceId;
                            terminal.Name = player.Name;
                            terminal.State = player.State;
                            terminal.Code = GetPlayerCode(player);
                            terminal.Type = terminal.Code / 100000;

                            terminals.Add(terminal);
                        }
                        response.Second = terminals;
                    }
                    else
                    {
                        response.Third = "未找到任何在线终端！";
                    }
                }
                catch (Exception ex)
                {
                    response.Third = ex.Message;
                }
            }

            return JsonHelper.SerializeObject(response);
        }

        /// <summary>
        /// Reads the player's "code" attribute as an int. Null, empty or non-numeric text and
        /// values outside Int32 all give 0, so callers cannot tell a missing code from a real code
        /// of 0.
        /// </summary>
        private int GetPlayerCode(PlayerModel player)
        {
            string code = player.GetAttributeValueByName("code");
            int terminalCode = 0;
            // TryParse already fails on null or empty input; the IsNullOrEmpty test only skips the
            // call for those cases.
            if (!string.IsNullOrEmpty(code) && Int32.TryParse(code, out terminalCode))
            {
                return terminalCode;
            }

            return 0;
        }

        /// <summary>
        /// 获取所有离线终端信息
        /// </summary>
        /// <returns></returns>
        [WebMethod]
        [SoapHeader("Header")]
        public string GetOfflinePlayers()
        {
            var response = new ResponseModel();
            response.First = false;
            response.Second = string.Empty;
            response.Third = string.Empty;

            if (!ValidateUser())
            {
                response.Third = MSG_FORBID;
            }
            else
            {
                try
                {
                    var service = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;
                    // State value 0 selects the terminals that this method reports, using the same
                    // list-and-message handling as GetOnlinePlayers.
                    List<PlayerModel> players = service.GetPlayersByState(0);
                    response.First = true;
                    if (players.Count > 0)
                    {
                        response.Second = players;
                    }
                    else
                    {
                        response.Third = "未找到任何离线终端！";
                    }


                }
                catch (Exception ex)
                {
                    response.Third = ex.Message;
                }
            }


            return JsonHelper.SerializeObject(response);
        }

        /// <summary>
        /// 只获取终端在线状态
        /// </summary>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        [WebMethod]
        [SoapHeader("Header")]
        public string GetPlayerStateByDeviceId(string deviceId)
        {
            var response = new ResponseModel();
            response.First = false;
            response.Second = string.Empty;
            response.Third = string.Empty;
            if (!ValidateUser())
            {
                response.Third = MSG_FORBID;
            }
            else
            {
                try
                {
                    var service = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;
                    var player = service.FindByDeviceId(deviceId);
                    if (player != null)
                    {
                        response.First = true;
                        // Only the State value is returned, converted to a string, not the whole
                        // player object.
                        response.Second = player.State.ToString();
                    }
                    else
                    {
                        response.Third = string.Format("找不到DeviceID={0}的终端的在线状态！", deviceId);
                    }
                }
                catch (Exception ex)
                {
                    response.Third = ex.Message;
                }
            }
            return JsonHelper.SerializeObject(response);
        }

        /// <summary>
        /// 获取终端的下载状态和名称
        /// </summary>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        [WebMethod]
        [SoapHeader("Header")]
        public string GetDownloadInfoByDeviceId(string deviceId)
        {
            var response = new ResponseModel();
            response.First = false;
            response.Second = string.Empty;
            response.Third = string.Empty;
            var progName = string.Empty;
            if (!ValidateUser())
            {
                response.Third = MSG_FORBID;
            }
            else
            {
                try
                {
                    // Asks the device itself through the relay, not the database; DoSocket puts
                    // the device's reply Content into Second for DownloadInfo.
                    var result = DoSocket(deviceId, CommandType.DownloadInfo);
                    // DoSocket's First is a bool, so its string form is compared
                    // case-insensitively with "True". Second must also be non-null, which fails
                    // when the device's reply carried no Content.
                    if (result.First != null && string.Compare(result.First.ToString(), true.ToString(), true) == 0 &&
                        result.Second != null)
                    {
                        response.First = true;
                        response.Second = result.Second.ToString();
                    }
                    else
                    {
                        response.Third = string.Format("找不到DeviceID={0}的终端的下载状态！", deviceId);
                    }
                }
                catch (Exception ex)
                {
                    response.Third = ex.Message;
                }
            }
            return JsonHelper.SerializeObject(response);
        }

        /// <summary>
        /// 上报当前正在播出的排期节目名称
        /// </summary>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        [WebMethod]
        [SoapHeader("Header")]
        public string GetProgramInfoByDeviceId(string deviceId)
        {
            var response = new ResponseModel();
            response.First = false;
            response.Second = string.Empty;
            response.Third = string.Empty;
            if (!ValidateUser())
            {
                response.Third = MSG_FORBID;
            }
            else
            {
                try
                {
                    // Same relay round trip as GetDownloadInfoByDeviceId, but with QueryProgram;
                    // the device's reply Content becomes the result.
                    var result = DoSocket(deviceId, CommandType.QueryProgram);
                    if (result.First != null && string.Compare(result.First.ToString(), true.ToString(), true) == 0 &&
                        result.Second != null)
                    {
                        response.First = true;
                        response.Second = result.Second.ToString();
                    }
                    else
                    {
                        response.Third = string.Format("找不到DeviceID={0}的终端的下载状态！", deviceId);
                    }
                }
                catch (Exception ex)
                {
                    response.Third = ex.Message;
                }
            }
            return JsonHelper.SerializeObject(response);
        }


        /// <summary>
        /// 获取终端当前屏幕图片
        /// </summary>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        [WebMethod]
        [SoapHeader("Header")]
        public string GetScreenByDeviceId(string deviceId)
        {
            var response = new ResponseModel();
            response.First = false;
            response.Second = string.Empty;
            response.Third = string.Empty;
            string progName = string.Empty;
            if (!ValidateUser())
            {
                response.Third = MSG_FORBID;
            }
            else
            {
                try
                {
                    // For PlayerPrinter, DoSocket saves the returned screenshot to disk and gives
                    // back only the generated file name.
                    var result = DoSocket(deviceId, CommandType.PlayerPrinter);
                    if (result.First != null && string.Compare(result.First.ToString(), true.ToString(), true) == 0 &&
                        result.Second != null)
                    {
                        response.First = true;
                        // Second is a GUID file name without its extension; the image is stored as
                        // that name plus ".png" under the "screen" folder at the site root.
                        response.Second = result.Second.ToString();
                    }
                    else
                    {
                        response.Third = string.Format("找不到DeviceID={0}的终端的下载状态！", deviceId);
                    }
                }
                catch (Exception ex)
                {
                    response.Third = ex.Message;
                }
            }
            return JsonHelper.SerializeObject(response);
        }


        /// <summary>
        /// 交换表格数据
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="title"></param>
        /// <param name="data"></param>
        /// <param name="spliter"></param>
        /// <param name="viewType">0；大屏；1：通屏；2：会诊；3：医生；4：诊室屏；5：四周屏；6：四周滚动</param>
        /// <returns></returns>
        [WebMethod(Description = "交换表格数据。<br/>返回结果ReponseModel，RM.First=True表示交换成功。")]
        [SoapHeader("Header")]
        public ResponseModel ExchangeTableData(string deviceId, string title, List<string> data, string spliter, int viewType)
        {
            var response = new ResponseModel();
            response.First = false;
            if (!ValidateUser())
            {
                response.Third = MSG_FORBID;
            }
            else
            {
                // The table is formatted here with viewType passed as its decimal string (for
                // example, 3 becomes "3"). The stored content is this formatted text, not the raw
                // rows.
                string content = ExchangeHelper.FormatTable((viewType).ToString(), title, data, spliter, false);
                var service = ServiceManager.GetByType(typeof(DataExchangeService)) as DataExchangeService;
                var model = new DataExchangeModel();
                model.TargetId = deviceId;
                model.InTime = DateTime.Now;
                model.Type = (int)ExchangeType.Table;
                model.Category = (int)ExchangeCategory.Fix;
                model.State = (int)ExchangeState.Request;
                model.Content = content;
                try
                {
                    // A DataExchangeModel row in the Request state is saved first; its ID is the
                    // content sent to the device, and the device then fetches the data by that ID.
                    var exchangeId = service.Add(model);
                    response.First = true;
                    // The response is replaced by DoSocket's model, so First reflects the device's
                    // reply Flag, not the earlier save.
                    response = DoSocket(deviceId, CommandType.StartExchange, exchangeId);

                }
                catch (Exception ex)
                {
                    // Only failures in saving or sending land here, with the message in Fourth;
                    // First stays false only if the exception came before the DoSocket result was
                    // assigned.
                    response.Fourth = ex.Message;
                }

            }
            return response;
        }


        /// <summary>
        /// 交换表格数据
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="title"></param>
        /// <param name="data"></param>
        /// <param name="spliter"></param>
        /// <returns></returns>
        [WebMethod(Description = "交换表格数据。<br/>返回结果ReponseModel，RM.First=True表示交换成功。")]
        [SoapHeader("Header")]
        public ResponseModel ExchangeTableTender(string deviceId, string title, List<string> data, string spliter)
        {
            var response = new ResponseModel();
            response.First = false;
            if (!ValidateUser())
            {
                response.Third = MSG_FORBID;
            }
            else
            {
                // Same flow as ExchangeTableData with the view type fixed at "0"; only the
                // formatting argument differs.
                string content = ExchangeHelper.FormatTable(0.ToString(), title, data, spliter, false);
                var service = ServiceManager.GetByType(typeof(DataExchangeService)) as DataExchangeService;
                var model = new DataExchangeModel();
                model.TargetId = deviceId;
                model.InTime = DateTime.Now;
                model.Type = (int)ExchangeType.Table;
                model.Category = (int)ExchangeCategory.Fix;
                model.State = (int)ExchangeState.Request;
                model.Content = content;
                try
                {
                    var exchangeId = service.Add(model);
                    response.First = true;
                    response = DoSocket(deviceId, CommandType.StartExchange, exchangeId);
                }
                catch (Exception ex)
                {
                    response.Fourth = ex.Message;
                }

            }
            return response;
        }

        /// <summary>
        /// 发送人脸同步指令
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="action">操作</param>
        /// <param name="data">指令</param>
        /// <returns></returns>
        [WebMethod(Description = "发送人脸同步指令。<br/>返回结果ReponseModel，RM.First=True表示交换成功。")]
        [SoapHeader("Header")]
        public ResponseModel SendSyschFace(string deviceId, string action, string data)
        {
            var response = new ResponseModel();
            response.First = false;
            if (!ValidateUser())
            {
                response.Third = MSG_FORBID;
            }
            else
            {
                try
                {
                    // Unlike the table and label exchanges, nothing is stored in the database; the
                    // action and data travel inline as a JSON string in the request content.
                    var syschModel = new DataSyschModel()
                    {
                        Action = action,
                        Data = data
                    };

                    // DoSocket reports success for Syschface when the device's reply Flag equals
                    // 1, and copies that flag into both First and Second.
                    response = DoSocket(deviceId, CommandType.Syschface, JsonHelper.SerializeObject(syschModel));
                }
                catch (Exception ex)
                {
                    response.Fourth = ex.Message;
                }

            }
            return response;
        }

        /// <summary>
        /// 交换叫号队列数据
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="viewType">1：诊室，2：药房，3：检验，4：检查</param>
        /// <param name="VersionCode">队列版本号</param>
        /// <param name="iscall">1：正在呼叫</param>
        /// <param name="CallTimes">上次呼叫时间（已不起作用）</param>
        /// <param name="data"></param>
        /// <returns></returns>
        [WebMethod(Description = "诊室，药房，检验，检查叫号。<br/>返回结果ReponseModel，RM.First=True表示交换成功。")]
        [SoapHeader("Header")]
        public ResponseModel SendExchangeQueueType(string deviceId, int viewtype, int VersionCode, int iscall, int CallTimes, string data)
        {
            var response = new ResponseModel();
            response.First = false;
            if (!ValidateUser())
            {
                response.Third = MSG_FORBID;
            }
            else
            {

                // subType is always ExchangeType.Queue here; SendExchangeQueueType_V8 lets the
                // caller override it.
                var queuemodel = new DataQueueModel()
                {
                    subType = (int)ExchangeType.Queue,//默认交换类型queue
                    Type = viewtype,
                    VersionCode = VersionCode,
                    IsCall = iscall,
                    CallTimes = CallTimes,
                    Content = data
                };

                try
                {
                    // The whole queue model travels as the request content, so its JSON shape is
                    // the contract with the device.
                    var jsondata = JsonHelper.SerializeObject(queuemodel);
                    response.First = true;
                    // The result is DoSocket's model; the First=true set just before is
                    // overwritten by the device's reply.
                    response = DoSocket(deviceId, CommandType.sendExchangeData, jsondata);

                }
                catch (Exception ex)
                {
                    response.Fourth = ex.Message;
                }

            }
            return response;
        }

        /// <summary>
        /// 交换叫号队列数据
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="viewType">1：诊室，2：药房，3：检验，4：检查</param>
        /// <param name="VersionCode">队列版本号</param>
        /// <param name="iscall">1：正在呼叫</param>
        /// <param name="CallTimes">上次呼叫时间（已不起作用）</param>
        /// <param name="data">队列数据数据</param>
        /// <param name="subType">检查：LED机房号;/* 诊室：LED诊室号;检验：LED窗口号*/，检验诊室叫号要带这个参数</param>
        /// <returns></returns>
        [WebMethod(Description = "诊室，药房，检验，检查叫号。<br/>返回结果ReponseModel，RM.First=True表示交换成功。")]
        [SoapHeader("Header")]
        public ResponseModel SendExchangeQueueType_V8(string deviceId, int viewtype, int VersionCode, int iscall, int CallTimes, string data, string subType)
        {
            // Logs the raw subType before parsing and again after, so both the caller's text and
            // the value used appear in the debug log.
            WIT120.HWG.Server.Common.Log.Debug("SendExchangeQueueType_V8(1):LEDRoomNo:" + subType);
            var response = new ResponseModel();
            response.First = false;
            if (!ValidateUser())
            {
                response.Third = MSG_FORBID;
            }
            else
            {

                var queuemodel = new DataQueueModel()
                {
                    Type = viewtype,
                    VersionCode = VersionCode,
                    IsCall = iscall,
                    CallTimes = CallTimes,
                    Content = data
                };
                // subType resolves to a positive room or window number when one is given, and
                // otherwise to ExchangeType.Queue.
                if (string.IsNullOrEmpty(subType))
                {
                    queuemodel.subType = (int)ExchangeType.Queue;
                }
                else
                {
                    int subtypeint = 0;
                    // Examples: "12" gives 12; "abc", "0" or "-3" give ExchangeType.Queue, because
                    // only integers greater than zero are taken.
                    if (!Int32.TryParse(subType, out subtypeint) || subtypeint <= 0)//解析
                        queuemodel.subType = (int)ExchangeType.Queue;
                    else
                        queuemodel.subType = subtypeint;
                }
                WIT120.HWG.Server.Common.Log.Debug("SendExchangeQueueType_V8(2):LEDRoomNo:" + queuemodel.subType.ToString());
                try
                {
                    var jsondata = JsonHelper.SerializeObject(queuemodel);
                    response.First = true;
                    // Sent the same way as SendExchangeQueueType; only the subType resolution
                    // above differs.
                    response = DoSocket(deviceId, CommandType.sendExchangeData, jsondata);

                }
                catch (Exception ex)
                {
                    WIT120.HWG.Server.Common.Log.Debug("SendExchangeQueueType_V8 Error:" + ex.Message);
                    response.Fourth = ex.Message;
                }

            }
            return response;
        }


        /// <summary>
        /// 交换标签数据
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="message"></param>
        /// <param name="tenderNO">项目编号</param>
        /// <param name="tenderPart">标段属性</param>
        /// <param name="remark">项目信息</param>
        /// <returns></returns>
        [WebMethod(Description = "交换标签数据。<br/>返回结果ReponseModel，RM.First=True表示交换成功。")]
        [SoapHeader("Header")]
        public ResponseModel ExchangeLabelData(string deviceId, string message, string tenderNO, string tenderPart, string remark)
        {
            var response = new ResponseModel();
            response.First = false;
            if (!ValidateUser())
            {
                response.Third = MSG_FORBID;
            }
            else
            {
                // message is passed twice to FormatTenderLabel. Each optional field is prefixed
                // with its label only when non-empty; for example, tenderNO "A1" becomes
                // "项目编号：A1", and an empty tenderNO becomes "".
                string content = ExchangeHelper.FormatTenderLabel(deviceId, message, message, string.IsNullOrEmpty(tenderNO) ? "" : string.Format("项目编号：{0}", tenderNO), string.IsNullOrEmpty(tenderPart) ? "" : string.Format("所属标段：{0}", tenderPart), string.IsNullOrEmpty(remark) ? "" : string.Format("项目信息：{0}", remark), false);
                var service = ServiceManager.GetByType(typeof(DataExchangeService)) as DataExchangeService;
                var model = new DataExchangeModel();
                model.TargetId = deviceId;
                model.InTime = DateTime.Now;
                model.Type = (int)ExchangeType.Label;
                model.Category = (int)ExchangeCategory.Fix;
                model.State = (int)ExchangeState.Request;
                model.Content = content;
                try
                {
                    // As in ExchangeTableData, the label is stored as a Request-state exchange row
                    // and only its ID goes to the device.
                    var exchangeId = service.Add(model);
                    response.First = true;
                    response = DoSocket(deviceId, CommandType.StartExchange, exchangeId);

                }
                catch (Exception ex)
                {
                    response.Fourth = ex.Message;
                }

            }
            return response;
        }


        /// <summary>
        /// 向终端发送指定url的Web节目
        /// </summary>
        /// <param name="url">web节目url</param>/// 
        /// <param name="deviceId">设备ID</param>
        /// <param name="screenWidth">节目屏幕分辨率</param>
        /// <param name="screenHeight">节目屏幕分辨率</param>
        /// <param name="elementWidth">web元素宽</param>
        /// <param name="elementHeight">web元素高</param>
        /// <param name="top">web元素和顶部的距离</param>
        /// <param name="left">web元素和左边的距离</param>
        /// <param name="len">网页刷新时间，单位秒</param>
        /// <returns></returns>
        [WebMethod(Description = "向终端发送指定url的Web节目。<br/>url：web节目url,需加上http://前缀<br/>deviceId：设备ID<br/>screenWidth,screenHeight：节目屏幕分辨率(默认width:1024,height:768)<br/>elementWidth,elementHeight：web元素宽高<br/>top：web元素和顶部的距离<br/>left：web元素和左边的距离<br/>len：网页刷新时间,单位秒(默认180秒)<br/>返回结果ReponseModel，RM.First=True/False，RM.Third=错误消息。")]
        [SoapHeader("Header")]
        public string SendToPlayerUrl(string url, string deviceId, int screenWidth, int screenHeight, int elementWidth, int elementHeight, int top, int left, int len)
        {

            // Only zero counts as "not given". Zero sizes default to 1024 by 768 and a zero
            // refresh defaults to 180 seconds; negative values pass through unchanged, and top and
            // left have no defaults.
            if (screenWidth == 0)
            {
                screenWidth = 1024;
            }
            if (screenHeight == 0)
            {
                screenHeight = 768;
            }
            if (elementWidth == 0)
            {
                elementWidth = 1024;
            }
            if (elementHeight == 0)
            {
                elementHeight = 768;
            }
            if (len == 0)
            {
                len = 180;
            }
            var response = new ResponseModel();
            response.First = false;
            response.Second = string.Empty;
            response.Third = string.Empty;
            if (!ValidateUser())
            {
                response.Third = MSG_FORBID;
            }
            else
            {
                try
                {
                    // Checked after authentication: a missing url or deviceId returns First=false
                    // with a message in Third, and nothing is stored.
                    if (string.IsNullOrEmpty(url) || string.IsNullOrEmpty(deviceId))
                    {
                        response.Third = "提交的参数错误！";
                        return JsonHelper.SerializeObject(response);
                    }

                    try
                    {
                        //1.构造节目对象并保存
                        var currentTime = DateTime.Now;
                        // Builds a one-page program: an absolute-layout container with one web
                        // element holding one item, the page at url refreshed every len seconds.
                        // Each of the three IDs is a fresh GUID.
                        var jsonProgram = "{\"id\":\"" + Guid.NewGuid().ToString("D") + "\",\"type\":\"container\",\"layout\":\"absolute\",\"width\":" + screenWidth.ToString() + ",\"height\":" + screenHeight.ToString() + ",\"elements\":[{\"id\":\"" + Guid.NewGuid().ToString("D") + "\",\"type\":\"web\",\"left\":" + left.ToString() + ",\"top\":" + top.ToString() + ",\"width\":" + elementWidth.ToString() + ",\"height\":" + elementHeight.ToString() + ",\"len\":3600,\"times\":1,\"fixed\":false,\"start\":\"08:00:00\",\"flex\":1,\"name\":\"web-1\",\"resolution\":\"341x256\",\"items\":[{\"id\":\"" + Guid.NewGuid().ToString("D") + "\",\"url\":\"" + url + "\",\"len\":" + len.ToString() + "}]}],\"homeId\":null,\"resourceId\":\"\"}";

                        // The program is stored as XML, produced by JsonToXml, so the JSON key
                        // names here decide the XML element names, for example "elements" becomes
                        // "element".
                        var pmodel = new ProgramModel()
                        {
                            Name = "WebService_Web_" + Guid.NewGuid().ToString("D"),
                            State = "n",
                            CreateTime = currentTime,
                            ModifyTime = currentTime,
                            Xml = JsonToXml(jsonProgram)
                        };
                        var serviceProgram = ServiceManager.GetByType(typeof(ProgramService)) as ProgramService;
                        // Add returns the new program's ID; an empty ID leaves pmodel null and
                        // ends in "节目保存失败" in Fourth.
                        var id = serviceProgram.Add(pmodel);
                        pmodel = null;
                        if (!string.IsNullOrEmpty(id))
                        {
                            // The stored program is read back, so the schedule below uses the
                            // persisted ID and the saved XML.
                            pmodel = serviceProgram.FindByID(id);
                        }
                        if (pmodel != null)
                        {
                            // Json is rebuilt from the stored XML; after this round trip every
                            // value is a string, for example width becomes "1024".
                            pmodel.Json = XmlToJson(pmodel.Xml);
                            //终端列表
                            var deviceIdSet = new List<string> { deviceId };

                            //2.生成排期节目
                            //  2.1 构造排期节目对象
                            List<ProgramSendModel> plist = new List<ProgramSendModel>();
                            // The schedule entry runs from GetDateMinTime to GetDateMaxTime with
                            // priority 0, and is created already checked but unsent, so it needs
                            // no approval step before syncing.
                            ProgramSendModel psmodel = new ProgramSendModel()
                            {
                                ProgramId = pmodel.Id,
                                Name = "WebService_Web_" + Guid.NewGuid().ToString("D"),
                                Priority = 0,
                                BeginTime = IDHelper.GetDateMinTime(),
                                EndTime = IDHelper.GetDateMaxTime(),
                                DeviceId = deviceId,
                                Type = ProgramType.Normal,
                                Batch = Guid.NewGuid().ToString("D"),
                                SendState = ProgramSendState.Unsent,
                                CheckUserId = "",
                                UncheckUserId = "",
                                CancelUserId = "",
                                SendTime = currentTime,//发送时间
                                UncheckTime = DateTime.MinValue,
                                CancelTime = DateTime.MinValue,
                                CheckState = ProgramCheckState.Checked,
                                CheckTime = currentTime
                            };
                            var psservice = ServiceManager.GetByType(typeof(ProgramSendService)) as ProgramSendService;
                            bool result = false;
                            plist.Add(psmodel);
                            // First follows only the schedule save; whether the device later
                            // receives the program is not reflected in the response.
                            result = psservice.RangeAdd(plist);
                            response.First = result;

                            //3.同步排期节目，直接调用方法
                            if (result)
                            {
                                // The sync runs on a background task, so the method returns before
                                // it finishes; errors inside the task do not reach this response.
                                Task.Factory.StartNew(() =>
                                {
                                    MediaServerTool.SynchronizeProgram(deviceIdSet);
                                });
                            }
                            else
                            {
                                // Messages about program or schedule saving go to Fourth; Third is
                                // kept for parameter and outer errors.
                                response.Fourth = "发送信息保存失败";
                            }
                        }
                        else
                        {
                            response.Fourth = "节目保存失败";
                        }
                    }
                    catch (Exception ex)
                    {
                        // Save or sync-setup failures are logged and reported in Fourth, while
                        // First keeps whatever value it had.
                        nlog.Error(ex);
                        response.Fourth = ex.Message;
                    }
                }
                catch (Exception ex)
                {
                    // This outer handler only catches failures outside the inner try, for example
                    // while serializing the early-return response.
                    response.Third = ex.Message;
                }
            }


            return JsonHelper.SerializeObject(response);
        }

        /// <summary>
        ///  根据deviceId获取同组终端
        /// </summary>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        [WebMethod(Description = "根据deviceId获取同组终端(医疗导诊)")]
        [SoapHeader("Header")]
        public string FindSyncMedicalPlayersByDeviceId(string deviceId)
        {
            var response = new ResponseModel();
            response.First = false;
            response.Second = string.Empty;
            response.Third = string.Empty;
            if (!ValidateUser())
            {
                response.Third = MSG_FORBID;
            }
            else
            {
                try
                {
                    // An empty deviceId returns First=false with a message in Third, before any
                    // lookup.
                    if (string.IsNullOrEmpty(deviceId))
                    {
                        response.Third = string.Format("参数deviceId不能为空！", deviceId);
                        return JsonHelper.SerializeObject(response);
                    }

                    // Looks up the group relations for this terminal; a null list means the
                    // terminal is not in a sync group.
                    var service = ServiceManager.GetByType(typeof(SycGroupService)) as SycGroupService;
                    var list = service.FindSyncMedicalPlayersByDeviceId(deviceId);

                    List<object> returnSyncMedicalPlayersByDeviceId = new List<object>();

                    {
                        //如果根据deviceId没认到终端关系，这说明该终端不是同组
                        if (list == null)
                        {
                            // First=false with empty Second and Third is how "not grouped" is
                            // reported, not as an error message.
                            response.First = false;
                        }
                        else
                        {
                            response.First = true;
                            // The first entry whose State is "m" supplies Second; if no entry has
                            // that state, First is still true and Second stays an empty string.
                            for (int i = 0; i < list.Count; i++)
                            {
                                if (list[i].State == "m")
                                {
                                    response.Second = list[i].Value;
                                    break;
                                }
                            }
                        }
                    }


                }
                catch (Exception ex)
                {
                    response.Third = ex.Message;
                }
            }
            return JsonHelper.SerializeObject(response);
        }

        /// <summary>
        /// 把药房通屏节目内容更新到指定的LED
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        [WebMethod(Description = "把药房通屏节目内容更新到指定的LED", EnableSession = true)]
        [HttpMethod(typeof(XmlReturnReader), typeof(HtmlFormParameterWriter))]
        [SoapHeader("Header")]
        public ResponseModel SendSpecialToLED(string json)
        {
            // Starts as success and is turned off on each failure path; the model itself is
            // returned, not a JSON string.
            var presponse = new ResponseModel();
            presponse.First = true;
            if (!ValidateUser())
            {
                presponse.First = false;
                presponse.Third = MSG_FORBID;
                return presponse;
            }
            try
            {
                // The payload must be a JSON object with an "areas" array and string fields
                // "deviceId", "ledengine" and "callcontent"; any missing field throws and is
                // reported through the catch.
                var jobj = JObject.Parse(json);

                // 对叫号区域插入空格进行排版
                var jareas = jobj["areas"] as JArray;

                string areaName, areaContent;
                StringBuilder areaSb;

                // Each area's "content" is rewritten in place in jobj, so the string sent to the
                // LED engine already carries the layout spacing.
                foreach (var jarea in jareas)
                {
                    areaName = jarea["name"].ToString();
                    // Areas with an empty name keep their content unchanged.
                    if (string.IsNullOrEmpty(areaName)) continue;

                    areaContent = jarea["content"].ToString();
                    areaSb = new StringBuilder();

                    // 诊室叫号区域
                    if (areaName.EndsWith("Calling"))
                    {
                        // Areas whose name ends with "Calling" keep their content as given; any
                        // other area not ending in "_WaitList" gets an empty content string,
                        // because its builder is never filled.
                        areaSb.Append(areaContent); // 呼叫区域不插入空格
                    }

                    // 药房排队区域，每个号码补齐全角空格，每三个换行
                    else if (areaName.EndsWith("_WaitList"))
                    {
                        // Numbers may be separated by ASCII commas, full-width commas or spaces,
                        // and empty pieces are dropped; for example, "12,3，45" gives "12", "3" and
                        // "45".
                        var waitList = areaContent.Split(new[] { ',', '，', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        for (var j = 0; j < waitList.Length; j++)
                        {
                            var number = waitList[j];
                            areaSb.Append(number);
                            // Each number is padded with full-width spaces to four characters,
                            // then one more full-width space separates it from the next. "12" gets
                            // 2+1 = 3 spaces; a number of four or more characters gets only the
                            // separator.
                            for (var k = 0; k < 4 - number.Length; k++)
                            {
                                areaSb.Append('　');
                            }
                            // The trailing separator is added even after the last number.
                            areaSb.Append('　');
                            // A line break follows every third number, at j = 2, 5, 8 and so on;
                            // the j > 1 test only excludes j = 0 and 1, which the modulo test
                            // already rejects.
                            if (j > 1 && (j + 1) % 3 == 0) areaSb.Append('\n');
                        }
                    }

                    // Written back even when empty, which is how areas of other names end up
                    // cleared.
                    jarea["content"] = areaSb.ToString();
                }

                // The serialized JSON holds the reformatted areas and is passed to the LED engine
                // as the area data.
                var str = jobj.ToString();
                var serviceLED = ServiceManager.GetByType(typeof(LEDService)) as LEDService;
                // The controller record is looked up by the payload's deviceId and passed as XML;
                // a missing record would give GetOuterXml a null input.
                var ledmodel = serviceLED.FindByDeviceId(jobj["deviceId"].ToString());
                nlog.Debug(string.Format("  SendSpecialToLED: {0}", str));

                string outOuterXml = null;
                // Each call opens a new WCF client to the "ledengine" host on port 30091, and
                // disposes it after the single SendDynamic call.
                using (var wslclient = new LEDEngineWCF(string.Format("net.tcp://{0}:30091/LEDEngine", jobj["ledengine"].ToString())))
                {
                    //SendDynamic 参数意义：返回值，控制器实体对象，区域实体对象，呼叫内容（诊室呼叫等）
                    var result = wslclient.Client.SendDynamic(ref outOuterXml, XmlHelper.GetOuterXml(ledmodel), str, jobj["callcontent"].ToString());
                    // First takes SendDynamic's bool result and Fourth the XML it writes to the
                    // ref parameter.
                    presponse.First = result;
                    presponse.Fourth = outOuterXml;
                }
            }
            catch (Exception ex)
            {
                // On any error, Third gets the stack trace and Fourth the message, which is the
                // reverse of how other methods use these fields.
                presponse.First = false;
                presponse.Third = ex.StackTrace;
                presponse.Fourth = ex.Message;

                nlog.Error(ex);
            }

            return presponse;
        }


        /// <summary>
        /// 打开/关闭终端播放最新的预留节目
        /// </summary>
        /// <param name="deviceId"></param> 设备标识
        /// <param name="programName"></param> 节目名称,允许为空值，默认最新的预留节目
        /// <param name="open"></param>	开启预留节目或关闭预留节目，1为开启，0为关闭
        /// <param name="force"></param> 是否强制执行，0，为非强制，1为强制，如诊室屏存在多个医生，则如果其他医生未退出，若非强制，即使调用该接口，诊室节目不切换，若强制，则进行强行切换
        /// <returns>ReponseModel，RM.First=True表示交换成功。</returns>
        [WebMethod(Description = "功能说明: 打开/关闭终端播放最新的预留节目<br/>参数说明：<br/>deviceId: 设备标识<br/>programName: 节目名称,允许为空值，默认最新的预留节目<br/>open: 开启预留节目或关闭预留节目，1为开启，0为关闭<br/>force: 是否强制执行，0，为非强制，1为强制，如诊室屏存在多个医生，则如果其他医生未退出，若非强制，即使调用该接口，诊室节目不切换，若强制，则进行强行切换<br/>返回结果说明：<br/>ReponseModel，RM.First=True表示交换成功。")]
        [SoapHeader("Header")]
        public ResponseModel SwitchReservedProgram(string deviceId, string programName, int open, int force)
        {
            var response = new ResponseModel();
            response.First = false;
            response.Second = string.Empty;
            response.Third = string.Empty;
            string progName = string.Empty;
            if (!ValidateUser())
            {
                response.Third = MSG_FORBID;
            }
            else
            {
                try
                {
                    // An empty deviceId returns First=false with a message in Third, before any
                    // values are checked.
                    if (string.IsNullOrEmpty(deviceId))
                    {
                        response.Third = string.Format("参数deviceId不能为空！", deviceId);
                        return response;
                    }
                    // open and force each accept only 0 or 1; for example, open=2 or force=-1
                    // returns First=false with a message in Third.
                    if ((open != 0 && open != 1) || (force != 0 && force != 1))
                    {
                        response.Third = string.Format("参数open或者force取值只能取0或者1！", deviceId);
                        return response;
                    }
                    response.First = true;
                    var parameterModel = new SwitchReserveProgramPara()
                    {
                        open = open,
                        force = force,
                        programName = programName
                    };
                    // The three parameters travel as one JSON string; the response is replaced by
                    // DoSocket's model, so First reflects the relay round trip.
                    response = DoSocket(deviceId, CommandType.SwitchReserveProgram, JsonHelper.SerializeObject(parameterModel));
                }
                catch (Exception ex)
                {
                    response.Third = ex.Message;
                }
            }

            return response;
        }
        



        #region 私有方法

        private string GetScreenUrl(string pic)
        {
            return string.Format("");
        }

        /// <summary>
        /// Converts the program JSON into the stored XML form: the root JSON object becomes an
        /// &lt;element&gt; node, and the recursive Parse below fills it in.
        /// </summary>
        private string JsonToXml(string json)
        {
            var jobj = JObject.Parse(json);
            var xmlDoc = new XmlDocument();

            // The root name "element" is fixed, which matches "elements" in the round trip through
            // XmlToJson.
            var root = xmlDoc.CreateElement("element");
            xmlDoc.AppendChild(root);
            // Only the root element's OuterXml is returned, so the output has no XML declaration.
            Parse(jobj, root, xmlDoc);

            return root.OuterXml;
        }

        /// <summary>
        /// Maps scalar properties to attributes and arrays to repeated child elements; nested plain
        /// objects that are not in an array are dropped.
        /// </summary>
        private void Parse(JObject jobject, XmlNode node, XmlDocument doc)
        {
            foreach (var jToken in jobject)
            {
                // Each scalar becomes an attribute with its string form; a JSON null becomes an
                // empty attribute value, as with "homeId".
                if (jToken.Value is JValue)
                {
                    var attr = doc.CreateAttribute(jToken.Key);
                    attr.Value = jToken.Value.ToString();
                    // Boolean JValues print as "True" or "False", so they are lower-cased to keep
                    // "true"/"false" in the XML.
                    if (jToken.Value.Type == JTokenType.Boolean)
                        attr.Value = jToken.Value.ToString().ToLower();
                    node.Attributes.Append(attr);
                }
                else if (jToken.Value is JArray)
                {
                    var key = jToken.Key;
                    // The child element name is the key minus its last character, assuming plural
                    // keys: "elements" gives <element> and "items" gives <item>.
                    key = key.Substring(0, key.Length - 1);
                    var jarray = jToken.Value as JArray;
                    for (var i = 0; i < jarray.Count; i++)
                    {
                        var cnode = doc.CreateElement(key);
                        node.AppendChild(cnode);
                        // Each array item is reparsed as an object and recursed into, so arrays
                        // must hold objects; an array of plain values throws here.
                        var cjobj = JObject.Parse(jarray[i].ToString());
                        Parse(cjobj, cnode, doc);
                    }
                }
            }
        }

        /// <summary>
        /// Reverses JsonToXml: attributes become properties and child elements become arrays named
        /// element name + "s".
        /// </summary>
        private string XmlToJson(string xml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);

            var jobj = new JObject();
            // Starts from the document's first child, which for XML made by JsonToXml is the root
            // <element>.
            Parse(doc.FirstChild, jobj);

            return jobj.ToString();
        }

        /// <summary>
        /// Every attribute becomes a string property, so numbers and booleans come back as strings,
        /// for example "1024" and "false".
        /// </summary>
        private void Parse(XmlNode node, JObject jobject)
        {
            for (var i = 0; i < node.Attributes.Count; i++)
            {
                var attr = node.Attributes[i];
                // Attributes are written before children, and an attribute sharing a name with a
                // later array key would be replaced by that array.
                jobject[attr.Name] = attr.Value;
            }

            for (var i = 0; i < node.ChildNodes.Count; i++)
            {
                var cnode = node.ChildNodes[i];
                // Adds "s" to the child's name, so <element> children collect in "elements" and
                // <item> children in "items", which restores the keys JsonToXml used.
                var key = cnode.Name + "s";
                // Siblings with the same name share one array, created on first use, and keep
                // their document order.
                var jarray = jobject[key] as JArray;
                if (jarray == null)
                {
                    jarray = new JArray();
                    jobject[key] = jarray;
                }
                var cjobj = new JObject();
                Parse(cnode, cjobj);
                jarray.Add(cjobj);
            }
        }

        /// <summary>
        /// Sends one command to a device through the relay server and returns its reply as a
        /// ResponseModel. Each call opens, uses and closes its own TCP connection, and content
        /// carries the command payload, empty by default.
        /// </summary>
        private ResponseModel DoSocket(string deviceId, int transitType, string content = "")
        {
            var model = new ResponseModel();
            model.First = true;
            model.Second = string.Empty;
            // With no deviceId, returns First=false and a message in Third before any socket is
            // opened.
            if (string.IsNullOrEmpty(deviceId))
            {
                model.First = false;
                model.Third = "没有指定设备ID！";
                return model;
            }
            // IPv4 TCP socket; this matches parsing WebConfiguration.Adress as an IPAddress below.
            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                var tmodel = new TransitRequestModel();
                tmodel.To = deviceId;
                tmodel.TransitType = transitType;
                // The relay is told the request expires after 90 seconds; this is separate from
                // the socket timeouts set below.
                tmodel.ExpiredSeconds = 90;
                tmodel.Flag = 0;
                tmodel.Content = content;
                byte[] bytes;
                // The transit request is wrapped in a ForwardRequest packet; the device command
                // travels inside it as TransitType.
                bytes = MessageHelper.Pack((int)CommandType.ForwardRequest, tmodel);

                // Timeout is configured in seconds; for example, 30 gives 30000 ms for each send
                // and receive.
                socket.SendTimeout = socket.ReceiveTimeout = WebConfiguration.Timeout * 1000;
                // Adress must be a literal IP address, because IPAddress.Parse does not resolve
                // host names and throws otherwise.
                var endPoint = new IPEndPoint(IPAddress.Parse(WebConfiguration.Adress), WebConfiguration.Port);
                socket.Connect(endPoint);
                TCPSafeOperator.Send(socket, bytes);

                // Reads reply frames until one arrives that is not a registration notice; each
                // frame is a 4-byte type, a 4-byte length, then that many body bytes.
                var requireResponse = true;
                TransitResponseModel responseModel = null;
                while (requireResponse)
                {
                    requireResponse = false;
                    // Frame header integers are in network (big-endian) byte order; bytes 00 00 00
                    // 05, for example, decode to 5 after NetworkToHostOrder.
                    bytes = TCPSafeOperator.Receive(socket, sizeof(Int32));
                    Int32 pckType = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(bytes, 0));
                    bytes = TCPSafeOperator.Receive(socket, sizeof(Int32));
                    Int32 bodyLength = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(bytes, 0));
                    bytes = null;
                    // A length of zero or less means no body, so bytes stays null for that frame.
                    if (0 < bodyLength)
                    {
                        bytes = TCPSafeOperator.Receive(socket, bodyLength);
                    }

                    // Frame types not listed here also end the loop, leaving responseModel null.
                    switch (pckType)
                    {
                        // Failure notices end the loop without a reply model, so the caller sees
                        // the "终端响应超时！" result in Fourth.
                        case (int)CommandType.NonExists:
                        case (int)CommandType.NonContinuous:
                        case (int)CommandType.RegistrationFailed://注册不通过
                        case (int)CommandType.NonSupport://无此功能
                            break;
                        // Registration notices come before the real answer, so the loop reads
                        // another frame.
                        case (int)CommandType.AlreadyExists://已经注册
                        case (int)CommandType.RegistrationSuccess://注册成功
                            requireResponse = true;//已经注册过，需要等待实际响应
                            break;
                        // Only this frame type carries the device's reply; a body-less
                        // ForwardResponse leaves responseModel null.
                        case (int)CommandType.ForwardResponse:
                            if (bytes != null)
                            {
                                responseModel = MessageHelper.Unpack<TransitResponseModel>(bytes);
                            }
                            break;
                        // A Logout frame ends the loop without a reply model.
                        case (int)CommandType.Logout:
                            break;
                    }
                }
                // A Logout packet is sent before closing, whether or not a reply arrived.
                socket.Send(MessageHelper.Pack((int)CommandType.Logout));
                // No reply model here covers both failure notices and empty ForwardResponse
                // frames; all of them are reported as a timeout in Fourth.
                if (responseModel != null)
                {
                    // How the reply is read depends on the command that was sent. Commands not
                    // listed keep First=true with Second an empty string.
                    switch (transitType)
                    {
                        case 113://RemarkScreen2Player:
                        case 204://RequestFileDelete2Player:
                        case 205://LocalPackage2Player:
                        case 303://RequestPrograms2Player:
                        case 304://QueryCurrentProgram2Player:
                        case 305://RequetPlayPrograms2Player:
                        case 406://RequestUpgrade2Player:
                        case 407://Upgrade2UpgradeServer:
                        case 30011:
                        case (int)CommandType.StartExchange://开始交换
                            // For these commands only the device's Flag matters: 1 is success, and
                            // the bool is stored in both First and Second.
                            model.First = model.Second = (responseModel.Flag == 1);
                            break;
                        case (int)CommandType.sendExchangeData://发送叫号队列交换数据
                        case (int)CommandType.Syschface://发送同步数据给本地人脸系统
                            model.First = model.Second = (responseModel.Flag == 1);
                            break;
                        case 111:
                        case 112:
                        case 114:
                        case (int)CommandType.DownloadInfo://RequestDownloadInfo2Player:
                        case (int)CommandType.QueryProgram://QueryTransitProgram2Player:
                        case 501:
                        case 502:
                            // For these query commands, the device's Content text is the result in
                            // Second, and First stays true.
                            model.Second = responseModel.Content;
                            break;
                        case (int)CommandType.PlayerPrinter://终端屏幕截图
                            // The screenshot bytes arrive in Data; Image.FromStream throws for
                            // data that is not an image, and that ends in the catch below.
                            using (var imgstream = new MemoryStream(responseModel.Data))
                            {
                                var image = Image.FromStream(imgstream);
                                string strFileName = Guid.NewGuid().ToString();

                                // The current server time is drawn in red, 18-pixel bold text at
                                // (10, 10) on the image before it is saved.
                                using (Graphics draw = Graphics.FromImage(image))
                                {
                                    Font fint = new Font("宋体", 18, FontStyle.Bold, GraphicsUnit.Pixel);
                                    draw.DrawString(DateTime.Now.ToString(), fint, Brushes.Red, 10, 10);
                                }
                                // Files are written under the "screen" folder at the site root,
                                // created on first use; this needs the current HttpContext.
                                string path = HttpContext.Current.Request.MapPath("/");
                                path = Path.Combine(path, "screen");
                                if (!Directory.Exists(path))
                                {
                                    Directory.CreateDirectory(path);
                                }
                                string fileName = Path.Combine(path, strFileName + ".png");
                                // The name is a fresh GUID, so an existing file is unlikely, but
                                // any match is deleted before saving.
                                if (File.Exists(fileName))
                                {
                                    FileHelper.DeleteFile(fileName);
                                }
                                // The image is saved in its original format, whatever that is,
                                // even though the file name always ends in ".png".
                                image.Save(fileName, image.RawFormat);

                                // Only the GUID name goes back to the caller, without the folder
                                // or extension.
                                model.Second = strFileName;

                                image.Dispose();
                            }
                            break;
                    }
                }
                else
                {
                    // "终端响应超时！" in Fourth is the result whenever no reply model came back,
                    // including explicit failure frames.
                    model.First = false;
                    model.Fourth = "终端响应超时！";
                }
            }
            catch (Exception ex)
            {
                // Connection, send, receive or decoding errors give First=false with the exception
                // message in Third.
                model.First = false;
                model.Third = ex.Message;
            }
            finally
            {
                // The connection is shut down only if still connected, then closed on every path,
                // including early failures.
                if (socket != null)
                {
                    if (socket.Connected)
                        socket.Shutdown(SocketShutdown.Both);
                    socket.Close();
                    socket.Dispose();
                }
            }
            return model;
        }

        private Dictionary<string, DateTime> CombineArray(string[] keys, DateTime[] values)
        {
            if (keys.Length != values.Length || keys.Length == 0) return null;
            var dic = new Dictionary<string, DateTime>();
            for (var i = 0; i < keys.Length; i++)
            {
                if (!dic.ContainsKey(keys[i]))
                {
                    dic.Add(keys[i], values[i]);
                }
            }
            return dic;
        }

        #endregion

    }
}
