/*
 * Exposes a SOAP web service that lets callers read player records, send commands and data to
 * devices, and create and push web programs. Almost every web method follows the same pattern. It
 * starts a ResponseModel marked as failed, checks the caller with ValidateUser against the
 * SOAP-bound Header field, does its work, and catches exceptions into Third or Fourth. It then
 * returns either the model or its JSON text. Device traffic goes through DoSocket, which sends one
 * framed transit request to a configured relay over TCP and maps the reply onto a ResponseModel by
 * transit type. SendToPlayerUrl also stores a generated program through the JSON/XML converters
 * and starts synchronization in the background.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml;
using NLog;
using Newtonsoft.Json;
using LEDEngineAPI;
using Newtonsoft.Json.Linq;
using RendaDex.Media.Constant;
using RendaDex.Media.Model;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.NetWork;
using RendaDex.Media.NetWork;
using RendaDex.Media.Serialization;
using RendaDex.Media.Service;
using RendaDex.Media.Web.BehindCode.Responders;
using RendaDex.Media.Web.BehindCode.Utility;
using RendaDex.Media.Model.Web;
using System.Configuration;

namespace RendaDex.Media.Web.Services
{
    /// <summary>
    /// Summary description for MediaService
    /// </summary>
    [WebService(Namespace = "http://mediaservice.example/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [ToolboxItem(false)]
    public class MediaService : System.Web.Services.WebService
    {
        /// <summary>
        /// One static logger shared by every request, because ASP.NET creates a new MediaService
        /// instance for each call.
        /// </summary>
        private static Logger nlog = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Placed in Third by every web method whenever ValidateUser rejects the caller.
        /// </summary>
        private const string MSG_FORBID = "无权访问Web服务，请提供SoapHeader验证！";

        #region internal

        /// <summary>
        /// Appended after a dot to the password inside HashPassword, so "abc" is hashed as the
        /// UTF-8 bytes of "abc.prism".
        /// </summary>
        private const string SALT = "prism";

        /// <summary>
        /// For methods marked [SoapHeader("Header")], ASP.NET fills this field from the incoming
        /// SOAP header before the method body runs. It stays null when the caller sends no header,
        /// and ValidateUser treats that as unauthenticated unless another rule admits the caller.
        /// </summary>
        public SecurityHeader Header;
        /// <summary>
        /// Returns null or empty input unchanged. Otherwise it computes SHA-256 over the salted
        /// text and returns the 32 digest bytes decoded as UTF-8 text, not as a hex string.
        /// </summary>
        private static string HashPassword(string pwd)
        {
            if (string.IsNullOrEmpty(pwd))
                return pwd;
            var sha = new System.Security.Cryptography.SHA256Managed();
            var bytes = Encoding.UTF8.GetBytes(string.Format("{0}.{1}", pwd, SALT));
            var data = sha.ComputeHash(bytes);
            // Digest bytes that are not valid UTF-8 sequences are decoded as replacement
            // characters, so the returned string depends on the decoder's handling of the raw hash
            // bytes.
            return Encoding.UTF8.GetString(data);
        }

        /// <summary>
        /// Gate for every web method, applied in this order. If the wsuser setting is missing or
        /// empty, all callers pass. Loopback callers then pass by address. Otherwise the SOAP
        /// header must carry both configured values exactly. Any exception, for example no current
        /// HttpContext, is logged and the caller is rejected.
        /// </summary>
        private bool ValidateUser()
        {
            // Both credentials come from appSettings on each call. Only the user setting being
            // empty switches authentication off; an empty password with a set user still requires
            // a header.
            var user = ConfigurationManager.AppSettings["wsuser"];
            var pwd = ConfigurationManager.AppSettings["wspwd"];
            if (string.IsNullOrEmpty(user))
                return true;

            try
            {
                // The client address as ASP.NET reports it, which is the direct peer, so a caller
                // behind a local proxy appears as loopback.
                var ip = HttpContext.Current.Request.UserHostAddress;
                if (ip.IndexOf("127.0.0.1", StringComparison.CurrentCultureIgnoreCase) >= 0 ||
                    ip.IndexOf("localhost", StringComparison.CurrentCultureIgnoreCase) >= 0 ||
                    string.Equals(ip, "::1", StringComparison.CurrentCultureIgnoreCase))
                        return true;

                // With no header there is nothing to compare, so control falls through to the
                // final false.
                if (Header != null)
                {
                    // Uses plain ordinal string equality against the configured values as stored.
                    // A header with the right user but a null password passes only if the
                    // configured password is also null.
                    if (Header.UserID == user && Header.Password == pwd)
                    {
                        return true;
                    }
                }

            }
            catch (Exception ex)
            {
                // The error is logged and swallowed, so any failure inside the check results in
                // rejection rather than a SOAP fault.
                nlog.Error(ex);
            }

            return false;
        }
        #endregion

        #region ws

        /// <summary>
        /// 向Div终端发送系统指令
        /// </summary>
        /// <param name="deviceId">设备ID</param>
        /// <param name="transitType">终端功能指令</param>
        /// <returns></returns>
        [SoapHeader("Header")]
        [WebMethod(Description = "指令发送至终端")]
        public string SendCmdToTerminal(string deviceId, int transitType)
        {
            // Starts as a failure with empty Second and Third, so the early authentication exit
            // and every error path serialize the same four-field shape.
            ResponseModel rm = new ResponseModel();
            rm.First = false;
            rm.Second = string.Empty;
            rm.Third = string.Empty;
            if (!ValidateUser())
            {
                rm.Third = MSG_FORBID;
                return JsonHelper.SerializeObject(rm);
            }

            try
            {
                // DoSocket builds and returns its own ResponseModel, which replaces this one. Its
                // First, Second, Third and Fourth describe both the transport outcome and the
                // device's reply for transitType.
                rm = DoSocket(deviceId, transitType);
            }
            catch (Exception ex)
            {
                // DoSocket catches network errors itself, so this handles exceptions raised
                // outside its guarded block, such as the socket constructor failing.
                rm.Third = ex.Message;
            }

            return JsonHelper.SerializeObject(rm);
        }

        /// <summary>
        /// 获取指定终端的信息
        /// </summary>
        /// <param name="deviceId">终端设备id</param>
        /// <returns>返回结果为找到对象的JSON表示</returns>
        [SoapHeader("Header")]
        [WebMethod(Description = "获取指定终端的信息，返回结果为找到对象的JSON表示。")]
        public string GetPlayerByDeviceId(string deviceId)
        {
            var rm = new ResponseModel();
            rm.First = false;
            rm.Second = string.Empty;
            rm.Third = string.Empty;
            if (!ValidateUser())
            {
                rm.Third = MSG_FORBID;
                return JsonHelper.SerializeObject(rm);
            }

            try
            {
                // The service is resolved by type from ServiceManager. If the registered object is
                // not a PlayerService, the as-cast yields null and the next call throws a
                // NullReferenceException, which is reported in Third.
                PlayerService service = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;
                PlayerModel player = service.FindByDeviceId(deviceId);
                // An unknown device leaves First false and puts a message naming the requested
                // deviceId in Third. Second stays the empty string.
                if (player != null)
                {
                    rm.First = true;
                    rm.Second = player;
                }
                else
                {
                    rm.Third = string.Format("找不到DeviceID={0}的终端信息！", deviceId);

                }
            }
            catch (Exception ex)
            {
                rm.Third = ex.Message;
            }

            return JsonHelper.SerializeObject(rm);
        }

        /// <summary>
        /// 获取所有终端信息
        /// </summary>
        /// <returns>返回结果：ReponseModel，RM.Second=List<PlayerModel>的JSON表示</returns>
        [SoapHeader("Header")]
        [WebMethod(Description = "获取所有终端信息。<br/>返回结果ReponseModel，RM.Second=List<PlayerModel>的JSON表示。")]
        public string GetAllPlayers()
        {
            var rm = new ResponseModel();
            rm.First = false;
            rm.Second = string.Empty;
            rm.Third = string.Empty;
            if (!ValidateUser())
            {
                rm.Third = MSG_FORBID;
                return JsonHelper.SerializeObject(rm);
            }

            try
            {
                PlayerService service = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;
                List<PlayerModel> players = service.GetAllPlayers();
                // First becomes true as soon as the query succeeds, even for an empty list.
                // Callers must look at Second or Third to tell "no players" from "some players".
                rm.First = true;
                // A null list from the service would throw here, and the exception message lands
                // in Third while First is already true.
                if (players.Count > 0)
                {
                    rm.Second = players;

                }
                else
                {
                    rm.Third = "未找到任何终端信息！";

                }
            }
            catch (Exception ex)
            {
                rm.Third = ex.Message;
            }

            return JsonHelper.SerializeObject(rm);
        }

        /// <summary>
        /// 获取所有在线终端信息
        /// </summary>
        /// <returns>返回结果：ReponseModel，RM.Second=List<PlayerModel>的JSON表示</returns>
        [SoapHeader("Header")]
        [WebMethod(Description = "获取所有在线终端信息。<br/>返回结果ReponseModel，RM.Second=List<PlayerModel>的JSON表示。")]
        public string GetOnlinePlayers()
        {
            var rm = new ResponseModel();
            rm.First = false;
            rm.Second = string.Empty;
            rm.Third = string.Empty;
            if (!ValidateUser())
            {
                rm.Third = MSG_FORBID;
                return JsonHelper.SerializeObject(rm);
            }

            try
            {
                PlayerService service = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;
                // Filters by state value 1, passed as uint. GetOfflinePlayers uses the same call
                // with 0. The empty case follows the GetAllPlayers convention: First true, message
                // in Third.
                List<PlayerModel> players = service.GetPlayersByState((uint)1);
                rm.First = true;
                if (players.Count > 0)
                {
                    rm.Second = players;

                }
                else
                {
                    rm.Third = "未找到任何在线终端！";

                }
            }
            catch (Exception ex)
            {
                rm.Third = ex.Message;
            }

            return JsonHelper.SerializeObject(rm);
        }

        /// <summary>
        /// Returns every player reshaped as a Terminal with a numeric Code and a derived Type
        /// instead of the full PlayerModel. Authentication, empty-list handling and error reporting
        /// match GetAllPlayers.
        /// </summary>
        [SoapHeader("Header")]
        [WebMethod(Description = "台州：获取所有终端信息。")]
        public string GetTerminals()
        {
            var rm = new ResponseModel();
            rm.First = false;
            rm.Second = string.Empty;
            rm.Third = string.Empty;
            if (!ValidateUser())
            {
                rm.Third = MSG_FORBID;
                return JsonHelper.SerializeObject(rm);
            }

            try
            {
                PlayerService service = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;
                List<PlayerModel> players = service.GetAllPlayers();
                rm.First = true;
                if (players.Count > 0)
                {
                    Terminal terminal = null;
                    var result = new List<Terminal>();
                    foreach (var item in players)
                    {
                        terminal = new Terminal();
                        terminal.DeviceId = item.DeviceId;
                        terminal.Name = item.Name;
                        terminal.State = item.State;
                        // Code comes from the player's "code" attribute and is 0 when the
                        // attribute is absent or not an integer.
                        terminal.Code = GetPlayerCode(item);
                        // Integer division keeps the digits above the last five. Code 312345 gives
                        // Type 3, any code from 0 to 99999 gives Type 0, and -250000 gives -2
                        // because C# division truncates toward zero.
                        terminal.Type = terminal.Code / 100000;

                        result.Add(terminal);
                    }
                    rm.Second = result;
                }
                else
                {
                    rm.Third = "未找到任何在线终端！";

                }
            }
            catch (Exception ex)
            {
                rm.Third = ex.Message;
            }

            return JsonHelper.SerializeObject(rm);
        }

        /// <summary>
        /// 台州：获取所有终端信息
        /// </summary>
        /// <returns></returns>
        [SoapHeader("Header")]
        [WebMethod(Description = "台州：获取所有终端信息。")]
        public string GetOnlineTerminals()
        {
            // Same projection to Terminal as GetTerminals, but over players whose state is 1
            // rather than all players.
            var rm = new ResponseModel();
            rm.First = false;
            rm.Second = string.Empty;
            rm.Third = string.Empty;
            if (!ValidateUser())
            {
                rm.Third = MSG_FORBID;
                return JsonHelper.SerializeObject(rm);
            }

            try
            {
                PlayerService service = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;
                // The only difference from GetTerminals: state 1 filters the list before the
                // mapping loop.
                List<PlayerModel> players = service.GetPlayersByState((uint)1);
                rm.First = true;
                if (players.Count > 0)
                {
                    Terminal terminal = null;
                    var result = new List<Terminal>();
                    foreach (var item in players)
                    {
                        terminal = new Terminal();
                        terminal.DeviceId = item.DeviceId;
                        terminal.Name = item.Name;
                        terminal.State = item.State;
                        terminal.Code = GetPlayerCode(item);
                        // Same derivation as in GetTerminals: 412000 / 100000 yields Type 4.
                        terminal.Type = terminal.Code/100000;

                        result.Add(terminal);
                    }
                    rm.Second = result;
                }
                else
                {
                    rm.Third = "未找到任何在线终端！";

                }
            }
            catch (Exception ex)
            {
                rm.Third = ex.Message;
            }

            return JsonHelper.SerializeObject(rm);
        }

        /// <summary>
        /// Reads the player's "code" attribute and returns it as an int, falling back to 0. Because
        /// of that fallback, 0 means either no usable code or a real code of 0.
        /// </summary>
        private int GetPlayerCode(PlayerModel player)
        {
            var id = player.GetAttributeValueByName("code");
            var code = 0;

            // int.TryParse with default settings accepts surrounding whitespace and a sign: " 42"
            // gives 42. "abc" and values beyond Int32 such as "99999999999" fail and return 0.
            if(!string.IsNullOrEmpty(id) && int.TryParse(id, out code))
            {
                return code;
            }

            return 0;
        }

        /// <summary>
        /// 获取所有离线终端信息
        /// </summary>
        /// <returns></returns>
        [SoapHeader("Header")]
        [WebMethod]
        public string GetOfflinePlayers()
        {
            // Mirrors GetOnlinePlayers with state 0, and follows the same convention of First true
            // plus a message when the list is empty.
            var rm = new ResponseModel();
            rm.First = false;
            rm.Second = string.Empty;
            rm.Third = string.Empty;
            if (!ValidateUser())
            {
                rm.Third = MSG_FORBID;
                return JsonHelper.SerializeObject(rm);
            }

            try
            {
                PlayerService service = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;
                // State 0 is the filter; this value and the 1 used by the online methods are the
                // only states queried here.
                List<PlayerModel> players = service.GetPlayersByState((uint)0);
                rm.First = true;
                if (players.Count > 0)
                {
                    rm.Second = players;

                }
                else
                {
                    rm.Third = "未找到任何离线终端！";

                }
            }
            catch (Exception ex)
            {
                rm.Third = ex.Message;
            }

            return JsonHelper.SerializeObject(rm);
        }

        /// <summary>
        /// 获取指定终端的在线状态
        /// </summary>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        [SoapHeader("Header")]
        [WebMethod]
        public string GetPlayerStateByDeviceId(string deviceId)
        {
            // Looks the player up exactly as GetPlayerByDeviceId does but returns only its State,
            // as text.
            var rm = new ResponseModel();
            rm.First = false;
            rm.Second = string.Empty;
            rm.Third = string.Empty;
            if (!ValidateUser())
            {
                rm.Third = MSG_FORBID;
                return JsonHelper.SerializeObject(rm);
            }

            try
            {
                PlayerService service = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;
                PlayerModel player = service.FindByDeviceId(deviceId);
                if (player != null)
                {
                    rm.First = true;
                    // Second carries the state as a string, so a numeric state 1 is serialized as
                    // "1" rather than as a JSON number.
                    rm.Second = player.State.ToString();
                }
                else
                {
                    rm.Third = string.Format("找不到DeviceID={0}的终端的在线状态！", deviceId);
                }
            }
            catch (Exception ex)
            {
                rm.Third = ex.Message;
            }

            return JsonHelper.SerializeObject(rm);
        }

        /// <summary>
        /// 获取指定终端的节目下载情况
        /// </summary>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        [SoapHeader("Header")]
        [WebMethod]
        public string GetDownloadInfoByDeviceId(string deviceId)
        {
            // Asks the device itself, through DoSocket with transit type 212, and returns the
            // device's reply text in Second.
            var rm = new ResponseModel();
            rm.First = false;
            rm.Second = string.Empty;
            rm.Third = string.Empty;
            var content = string.Empty;

            if (!ValidateUser())
            {
                rm.Third = MSG_FORBID;
                return JsonHelper.SerializeObject(rm);
            }

            try
            {
                // DoSocket's error text in Third or Fourth is not copied, so a network failure and
                // a missing reply both surface as the not-found message below.
                var result = DoSocket(deviceId, 212);
                // DoSocket sets First to a bool, whose ToString is "True"; the case-insensitive
                // compare accepts it. Second starts as an empty string in DoSocket, so it is
                // non-null unless the reply content itself was null.
                if (result.First != null &&
                    string.Compare(result.First.ToString(), "true", true) == 0 &&
                    result.Second != null)
                {
                    rm.First = true;
                    // ToString normalizes whatever DoSocket stored. For transit types that store a
                    // bool in Second, the text would be "True" or "False".
                    rm.Second = result.Second.ToString();
                }
                else
                {
                    rm.Third = string.Format("找不到DeviceID={0}的终端的下载状态！", deviceId);
                }
            }
            catch (Exception ex)
            {
                rm.Third = ex.Message;
            }

            return JsonHelper.SerializeObject(rm);
        }

        [SoapHeader("Header")]
        [WebMethod]
        public string GetProgramInfoByDeviceId(string deviceId)
        {
            // Same request-and-reply pattern as GetDownloadInfoByDeviceId with transit type 214.
            // DoSocket's switch lists 214 among the types whose reply Content is copied into
            // Second.
            var rm = new ResponseModel();
            rm.First = false;
            rm.Second = string.Empty;
            rm.Third = string.Empty;

            if (!ValidateUser())
            {
                rm.Third = MSG_FORBID;
                return JsonHelper.SerializeObject(rm);
            }

            try
            {
                // For 214, DoSocket copies the device's Content string into Second, so success
                // means the device answered with any content, even empty.
                var result = DoSocket(deviceId, 214);
                if (result.First != null &&
                    string.Compare(result.First.ToString(), "true", true) == 0 &&
                    result.Second != null)
                {
                    rm.First = true;
                    rm.Second = result.Second.ToString();
                }
                else
                {
                    rm.Third = string.Format("找不到DeviceID={0}的终端的下载状态！", deviceId);
                }
            }
            catch (Exception ex)
            {
                rm.Third = ex.Message;
            }

            return JsonHelper.SerializeObject(rm);
        }

        /// <summary>
        /// 指定设备截屏
        /// </summary>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        [SoapHeader("Header")]
        [WebMethod]
        public string GetScreenByDeviceId(string deviceId)
        {
            // Sends transit type 101 through DoSocket and returns DoSocket's Second as text when
            // its First is true, otherwise the fixed not-found message.
            var rm = new ResponseModel();
            rm.First = false;
            rm.Second = string.Empty;
            rm.Third = string.Empty;
            var content = string.Empty;

            if (!ValidateUser())
            {
                rm.Third = MSG_FORBID;
                return JsonHelper.SerializeObject(rm);
            }

            try
            {
                // The value returned in Second is whatever DoSocket stored for type 101; this
                // method does not build a URL from it.
                var result = DoSocket(deviceId, 101);
                if (result.First != null &&
                    string.Compare(result.First.ToString(), "true", true) == 0 &&
                    result.Second != null)
                {
                    rm.First = true;
                    rm.Second = result.Second.ToString();
                }
                else
                {
                    rm.Third = string.Format("找不到DeviceID={0}的终端的下载状态！", deviceId);
                }
            }
            catch (Exception ex)
            {
                rm.Third = ex.Message;
            }

            return JsonHelper.SerializeObject(rm);
        }

        /// <summary>
        /// 交换表格数据
        /// </summary>
        /// <param name="deviceId">目标设备id</param>
        /// <param name="title">标题</param>
        /// <param name="data">列表数据</param>
        /// <param name="spliter">换列分隔符</param>
        /// <param name="viewType">终端播出类型 1 医院版 2="3533" 5="5521"</param>
        /// <returns>返回结果：ReponseModel，RM.First=True表示交换成功</returns>
        [SoapHeader("Header")]
        [WebMethod(Description = "交换表格数据。<br/>返回结果ReponseModel，RM.First=True表示交换成功。")]
        public ResponseModel ExchangeTableData(string deviceId, string title, List<string> data, string spliter, int viewType)
        {
            // Returns the ResponseModel object itself, so SOAP serializes it, unlike the earlier
            // methods that return JSON text. Errors go to Fourth rather than Third.
            var rm = new ResponseModel();
            rm.First = false;
            if (!ValidateUser())
            {
                rm.Third = MSG_FORBID;
                return rm;
            }

            // The table is formatted before the try block, so an exception from FormatTable or
            // from the service lookup surfaces to the caller as a SOAP fault rather than in the
            // response.
            var xml = ExchangeHelper.FormatTable(viewType.ToString(), title, data, spliter, false);
            var service = ServiceManager.GetByType(typeof(DataExchangeService)) as DataExchangeService;
            var exchangeModel = new DataExchangeModel();
            exchangeModel.TargetId = deviceId;
            exchangeModel.InTime = DateTime.Now;
            // Type 1 is used for table exchanges here and in ExchangeTableTender;
            // ExchangeLabelData stores Type 0.
            exchangeModel.Type = 1;
            exchangeModel.Category = 0;
            exchangeModel.State = 0;
            exchangeModel.Content = xml;

            try
            {
                // The formatted XML is stored first and only the returned record id is sent to the
                // device. The device receives the id as transit content and the table content
                // stays in the store.
                string exchangeId = service.Add(exchangeModel);

                rm.First = true;
                // DoSocket's model replaces rm. For transit 30012, both First and Second become
                // true only when the device reply Flag is 1.
                return DoSocket(deviceId, 30012, exchangeId);
            }
            catch(Exception ex)
            {
                // A failed Add, including a null service causing a NullReferenceException, leaves
                // First false with the message in Fourth.
                rm.Fourth = ex.Message;
            }

            return rm;
        }

        /// <param name="deviceId">目标设备id</param>
        /// <param name="title">标题</param>
        /// <param name="data">列表数据</param>
        /// <param name="spliter">换列分隔符</param>
        /// <returns>返回结果：ReponseModel，RM.First=True表示交换成功</returns>
        [SoapHeader("Header")]
        [WebMethod(Description = "交换表格数据。<br/>返回结果ReponseModel，RM.First=True表示交换成功。")]
        public ResponseModel ExchangeTableTender(string deviceId, string title, List<string> data, string spliter)
        {
            // Identical to ExchangeTableData except that the table view type is fixed as "0"
            // instead of being supplied by the caller.
            var rm = new ResponseModel();
            rm.First = false;
            if (!ValidateUser())
            {
                rm.Third = MSG_FORBID;
                return rm;
            }

            // The view type is the text "0", so the formatting path is the one FormatTable selects
            // for that value.
            var xml = ExchangeHelper.FormatTable("0", title, data, spliter, false);
            var service = ServiceManager.GetByType(typeof(DataExchangeService)) as DataExchangeService;
            var exchangeModel = new DataExchangeModel();
            exchangeModel.TargetId = deviceId;
            exchangeModel.InTime = DateTime.Now;
            exchangeModel.Type = 1;
            exchangeModel.Category = 0;
            exchangeModel.State = 0;
            exchangeModel.Content = xml;

            try
            {
                string exchangeId = service.Add(exchangeModel);

                rm.First = true;
                // Sent through the same 30012 transit as the other table and label exchanges; only
                // the stored record id travels to the device.
                return DoSocket(deviceId, 30012, exchangeId);
            }
            catch(Exception ex)
            {
                rm.Fourth = ex.Message;
            }

            return rm;
        }

        /// <summary>
        /// 诊室，药房，检验，检查叫号
        /// </summary>
        /// <param name="deviceId">目标设备id</param>
        /// <param name="viewtype">播出类型</param>
        /// <param name="subType">子播出类型</param>
        /// <param name="iscall">是否叫号 1，是叫号</param>
        /// <param name="data">叫号信息内容</param>
        /// <returns></returns>
        [SoapHeader("Header")]
        [WebMethod(Description = "诊室，药房，检验，检查叫号。<br/>返回结果ReponseModel，RM.First=True表示交换成功。")]
        public ResponseModel SendExchangeQueueType(string deviceId, int viewtype,int subType,int iscall, string data)
        {
            // Sends queue-call data straight to the device as JSON content with transit 30013,
            // without storing an exchange record first.
            var rm = new ResponseModel();
            rm.First = false;
            if (!ValidateUser())
            {
                rm.Third = MSG_FORBID;
                return rm;
            }

            DataQueueModel dataQueueModel = new DataQueueModel();
            dataQueueModel.Type = viewtype;
            dataQueueModel.subType = subType;
            dataQueueModel.IsCall = iscall;
            dataQueueModel.Content = data;

            try
            {
                // Serializing inside the try means a serialization error is reported in Fourth
                // with First false. The assignment of First that follows is replaced by DoSocket's
                // model on the normal path.
                string datajsonn = JsonHelper.SerializeObject(dataQueueModel);
                rm.First = true;
                // For transit 30013, DoSocket sets First and Second to whether the device replied
                // with Flag 1.
                return DoSocket(deviceId, 30013, datajsonn);
            }
            catch (Exception ex)
            {
                rm.Fourth = ex.Message;
            }
            return rm;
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
            // Uses an if/else instead of an early return, but the outcome is the same: a rejected
            // caller gets First false and the forbid message in Third.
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
                    var syschModel = new DataSyschModel()
                    {
                        Action = action,
                        Data = data
                    };

                    // The JSON payload carries action and data unchanged, and the transit type is
                    // CommandType.Syschface. The result fields depend on how DoSocket's switch
                    // treats that value; unlisted values keep First true with an empty Second.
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
        /// <param name="data">队列数据数据</param>
        /// <param name="subType">检查：LED机房号;/* 诊室：LED诊室号;检验：LED窗口号*/，检验诊室叫号要带这个参数</param>
        /// <returns></returns>
        [WebMethod(Description = "诊室，药房，检验，检查叫号。<br/>返回结果ReponseModel，RM.First=True表示交换成功。")]
        [SoapHeader("Header")]
        public ResponseModel SendExchangeQueueType_V8(string deviceId, int viewtype, int VersionCode, int iscall, int CallTimes, string data, string subType)
        {
            // The raw subType is logged here and the resolved value after parsing, so both can be
            // compared in the debug log.
            WIT120.HWG.Server.Common.Log.Debug("SendExchangeQueueType_V8(1):LEDRoomNo:" + subType);
            var response = new ResponseModel();
            response.First = false;
            if (!ValidateUser())
            {
                response.Third = MSG_FORBID;
            }
            else
            {

                // CallTimes and VersionCode are passed through unchanged. Only subType is
                // interpreted before sending.
                var queuemodel = new DataQueueModel()
                {
                    Type = viewtype,
                    VersionCode = VersionCode,
                    IsCall = iscall,
                    CallTimes = CallTimes,
                    Content = data
                };
                // subType is sent as an int. Null, empty, non-numeric or non-positive input falls
                // back to ExchangeType.Queue. "7" gives 7, while "0", "-3" and "abc" all give the
                // Queue value.
                if (string.IsNullOrEmpty(subType))
                {
                    queuemodel.subType = (int)ExchangeType.Queue;
                }
                else
                {
                    int subtypeint = 0;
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
                    // DoSocket's model replaces the response, so the First assigned just above
                    // only matters if serialization fails before this point, in which case the
                    // catch sets Fourth.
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
        /// <param name="deviceId">目标设备id</param>
        /// <returns>返回结果：ReponseModel，RM.First=True表示交换成功</returns>
        [SoapHeader("Header")]
        [WebMethod(Description = "交换标签数据。<br/>返回结果ReponseModel，RM.First=True表示交换成功。")]
        public ResponseModel ExchangeLabelData(string deviceId, string message, string tenderNO,string tenderPart,string remark)
        {
            // Formats a label exchange as XML, stores it as an exchange record of Type 0, and
            // sends the record id to the device over transit 30012, like the table exchanges.
            var rm = new ResponseModel();
            rm.First = false;
            if (!ValidateUser())
            {
                rm.Third = MSG_FORBID;
                return rm;
            }

            // The message is passed twice. Each optional part gets its label prefix only when
            // non-empty; an empty or null value becomes "" so no bare label is produced.
            var xml = ExchangeHelper.FormatTenderLabel(deviceId, message, message,
                string.IsNullOrEmpty(tenderNO) ? "" : string.Format("项目编号：{0}", tenderNO),
                string.IsNullOrEmpty(tenderPart) ? "" : string.Format("所属标段：{0}", tenderPart),
                string.IsNullOrEmpty(remark) ? "" : string.Format("项目信息：{0}", remark)
                , false);
            var service = ServiceManager.GetByType(typeof(DataExchangeService)) as DataExchangeService;
            var exchangeModel = new DataExchangeModel();
            exchangeModel.TargetId = deviceId;
            exchangeModel.InTime = DateTime.Now;
            // Type 0 distinguishes label records from the Type 1 table records in the exchange
            // store.
            exchangeModel.Type = 0;
            exchangeModel.Category = 0;
            exchangeModel.State = 0;
            exchangeModel.Content = xml;

            try
            {
                string exchangeId = service.Add(exchangeModel);

                rm.First = true;
                // On success the device's Flag decides First and Second. A failure in Add or
                // DoSocket's own errors reach the caller through DoSocket's model or Fourth.
                return DoSocket(deviceId, 30012, exchangeId);
            }
            catch (Exception ex)
            {
                rm.Fourth = ex.Message;
            }

            return rm;
        }

        /// <summary>
        /// 向终端发送指定url的Web节目
        /// </summary>
        /// <param name="url">web节目url,需加上http://前缀</param>
        /// <param name="deviceId">设备ID</param>
        /// <param name="screenWidth">屏幕宽</param>
        /// <param name="screenHeight">屏幕高</param>
        /// <param name="elementWidth">web元素宽</param>
        /// <param name="elementHeight">web元素高</param>
        /// <param name="top">web元素和顶部的距离</param>
        /// <param name="left">web元素和左边的距离</param>
        /// <param name="len">网页刷新时间,单位秒</param>
        /// <returns></returns>
        [SoapHeader("Header")]
        [WebMethod(Description = "向终端发送指定url的Web节目。" +
                                 "<br/>url：web节目url,需加上http://前缀" +
                                 "<br/>deviceId：设备ID" +
                                 "<br/>screenWidth,screenHeight：节目屏幕分辨率(默认width:1024,height:768)" +
                                 "<br/>elementWidth,elementHeight：web元素宽高" +
                                 "<br/>top：web元素和顶部的距离" +
                                 "<br/>left：web元素和左边的距离" +
                                 "<br/>len：网页刷新时间,单位秒(默认180秒)" +
                                 "<br/>返回结果ReponseModel，RM.First=True/False，RM.Third=错误消息。")]
        public string SendToPlayerUrl(string url,string deviceId,int screenWidth,int screenHeight,int elementWidth, int elementHeight, int top, int left,int len)
        {
            // Zero means "not given" for each size. Negative values pass through unchanged. These
            // defaults are applied before authentication, which does not affect the result because
            // a rejected caller still receives only the forbid response.
            if(screenWidth == 0)
            {
                screenWidth = 1024;
            }
            if(screenHeight == 0)
            {
                screenHeight = 768;
            }
            if(elementWidth == 0)
            {
                elementWidth = 1024;
            }
            if(elementHeight == 0)
            {
                elementHeight = 768;
            }

            // A zero refresh time becomes 180 seconds; this value goes into the web item's len,
            // not the element's fixed 3600.
            if(len == 0)
            {
                len = 180;
            }
            
            var rm = new ResponseModel();
            rm.First = false;
            rm.Second = string.Empty;
            rm.Third = string.Empty;

            if (!ValidateUser())
            {
                rm.Third = MSG_FORBID;
                return JsonHelper.SerializeObject(rm);
            }

            try
            {
                // Both the URL and the target device are required. Either one missing returns
                // First false with a parameter error in Third.
                if (string.IsNullOrEmpty(url) || string.IsNullOrEmpty(deviceId))
                {
                    rm.Third = "提交的参数错误！";
                    return JsonHelper.SerializeObject(rm);
                }

                try
                {
                    var time = DateTime.Now;

                    // The program JSON is built by concatenation with three fresh GUIDs as ids.
                    // url is inserted verbatim, so a quote or backslash in it makes JObject.Parse
                    // in JsonToXml throw, which the inner catch reports in Fourth. The plural keys
                    // "elements" and "items" become the XML tags "element" and "item" in
                    // JsonToXml.
                    var programJson = string.Concat(
                        "{\"id\":\"", Guid.NewGuid().ToString("D"), "\",",
                        "\"type\":\"container\",",
                        "\"layout\":\"absolute\",",
                        "\"width\":",screenWidth,",",
                        "\"height\":",screenHeight,",",
                        "\"elements\":[",
                            "{\"id\":\"",Guid.NewGuid().ToString("D"),"\",",
                             "\"type\":\"web\",",
                             "\"left\":",left,",",
                             "\"top\":",top,",",
                             "\"width\":",elementWidth,",",
                             "\"height\":",elementHeight,",",
                             "\"len\":3600,",
                             "\"times\":1,",
                             "\"fixed\":false,",
                             "\"start\":\"08:00:00\",",
                             "\"flex\":1,",
                             "\"name\":\"web-1\",",
                             "\"resolution\":\"341x256\",",
                             "\"items\":[",
                                "{\"id\":\"",Guid.NewGuid().ToString("D"),"\",",
                                 "\"url\":\"",url,"\",",
                                 "\"len\":",len,"}",
                            "]}",
                        "],\"homeId\":null,\"resourceId\":\"\"}");

                    // Each call creates a new program record named with a fresh GUID, with state
                    // "n". The XML form is what is stored.
                    var program = new ProgramModel
                    {
                        Name = "WebService_Web_" + Guid.NewGuid().ToString("D"),
                        State = "n",
                        CreateTime = time,
                        ModifyTime = time,
                        Xml = JsonToXml(programJson),
                    };

                    var programService = ServiceManager.GetByType(typeof(ProgramService)) as ProgramService;
                    // The program is reloaded by the id Add returns, so the send uses the record
                    // as stored. An empty id or failed lookup leaves program null and reports the
                    // program save failure in Fourth.
                    var programId = programService.Add(program);
                    program = null;
                    if (!string.IsNullOrEmpty(programId))
                    {
                        program = programService.FindByID(programId);
                    }

                    if (null != program)
                    {
                        // Regenerates JSON from the stored XML. After the round trip every scalar
                        // is a string, for example "width":1024 becomes "width":"1024", and
                        // booleans such as fixed become "false".
                        program.Json = XmlToJson(program.Xml);
                        // A one-item list is captured by the background task below, so it must not
                        // be shared or modified after scheduling.
                        List<string> deviceIdSet = new List<string> { deviceId };
                        //向终端发送节目
                        var programSendList = new List<ProgramSendModel>();
                        var sendItem = new ProgramSendModel();
                        sendItem.ProgramId = program.Id;
                        sendItem.Name = "WebService_Web_" + Guid.NewGuid().ToString("D");
                        sendItem.Priority = 0;
                        // The send is valid from IDHelper's minimum to maximum date, with priority
                        // 0 and type "normal", so it is not limited to a time window.
                        sendItem.BeginTime = IDHelper.GetDateMinTime();
                        sendItem.EndTime = IDHelper.GetDateMaxTime();
                        sendItem.DeviceId = deviceId;
                        sendItem.Type = "normal";
                        sendItem.Batch = Guid.NewGuid().ToString("D");
                        // The send record is created unsent but already marked checked, with the
                        // check time set to now, so no separate check step is needed before
                        // synchronization.
                        sendItem.SendState = "unsent";
                        sendItem.CheckUserId = string.Empty;
                        sendItem.UncheckUserId = string.Empty;
                        sendItem.CancelUserId = string.Empty;
                        sendItem.SendTime = time;
                        sendItem.UncheckTime = DateTime.MinValue;
                        sendItem.CancelTime = DateTime.MinValue;
                        sendItem.CheckState = "checked";
                        sendItem.CheckTime = time;

                        var psService = ServiceManager.GetByType(typeof(ProgramSendService)) as ProgramSendService;
                        bool bRet = false;

                        programSendList.Add(sendItem);
                        // RangeAdd's bool result is copied to First, so First true here means the
                        // send record was stored.
                        bRet = psService.RangeAdd(programSendList);
                        rm.First = bRet;
                        if (bRet)
                        {
                            // Synchronization runs on the thread pool and the method returns
                            // without waiting. First true therefore does not mean the device has
                            // received the program, and errors inside SynchronizeProgram are not
                            // reported to this caller.
                            Task.Factory.StartNew(() =>
                                {
                                    MediaServerTool.SynchronizeProgram(deviceIdSet);

                                });

                        }
                        else
                        {
                            rm.Fourth = "发送信息保存失败";
                        }
                    }
                    else
                    {
                        rm.Fourth = "节目保存失败";
                    }


                }
                catch (Exception ex)
                {
                    // Errors from program building, storage or scheduling are logged and returned
                    // in Fourth. The outer catch, which writes Third, covers only the parameter
                    // check and the serialization around it.
                    nlog.Error(ex);
                    rm.Fourth = ex.Message;
                }
            }
            catch (Exception ex)
            {
                rm.Third = ex.Message;
            }

            return JsonHelper.SerializeObject(rm);
        }

        [SoapHeader("Header")]
        [WebMethod(Description = "根据deviceId获取同组终端(医疗导诊)")]
        public string FindSyncMedicalPlayersByDeviceId(string deviceId)
        {
            // Looks up the synchronization group entries for a device and returns the Value of the
            // entry whose State is "m".
            var rm = new ResponseModel();
            rm.First = false;
            rm.Second = string.Empty;
            rm.Third = string.Empty;
            if (!ValidateUser())
            {
                rm.Third = MSG_FORBID;
                return JsonHelper.SerializeObject(rm);
            }

            try
            {
                // The empty check is inside the try but returns directly, giving First false and
                // the parameter message in Third.
                if (string.IsNullOrEmpty(deviceId))
                {
                    rm.Third = string.Format("参数deviceId不能为空！", deviceId);
                    return JsonHelper.SerializeObject(rm);
                }

                var service = ServiceManager.GetByType(typeof(SycGroupService)) as SycGroupService;
                var result = service.FindSyncMedicalPlayersByDeviceId(deviceId);
                // A null result from the group service gives First false with no message in Third.
                if (result == null)
                {
                    rm.First = false;
                }
                else
                {
                    rm.First = true;
                    // Later matches overwrite earlier ones, so the last entry with State "m" wins.
                    // For entries [m:A, n:B, m:C], Second is C. If none match, First is true and
                    // Second stays the empty string.
                    for (int i = 0; i < result.Count; i++)
                    {
                        if (result[i].State == "m")
                        {
                            rm.Second = result[i].Value;
                        }
                        else
                        {
                            continue;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                rm.Third = ex.Message;
            }

            return JsonHelper.SerializeObject(rm);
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
            // Unlike the other methods, this one starts with First true and sets it false on each
            // failure. EnableSession and the HttpMethod attribute let it also be called as an HTTP
            // form post returning XML.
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
                // The input must be a JSON object with an "areas" array of name/content objects,
                // plus "deviceId", "ledengine" and "callcontent". A missing field throws a
                // NullReferenceException, reported with First false, the stack trace in Third and
                // the message in Fourth.
                var jobj = JObject.Parse(json);

                // 对叫号区域插入空格进行排版
                var jareas = jobj["areas"] as JArray;

                string areaName, areaContent;
                StringBuilder areaSb;

                foreach (var jarea in jareas)
                {
                    // A missing "name" throws here. An empty name skips the area entirely, leaving
                    // its content untouched.
                    areaName = jarea["name"].ToString();
                    if (string.IsNullOrEmpty(areaName)) continue;

                    areaContent = jarea["content"].ToString();
                    // A new builder is used for each area and written back at the end of the loop.
                    // An area whose name ends with neither suffix therefore has its content
                    // replaced by an empty string.
                    areaSb = new StringBuilder();

                    // 诊室叫号区域
                    if (areaName.EndsWith("Calling"))
                    {
                        areaSb.Append(areaContent); // 呼叫区域不插入空格
                    }

                    // 药房排队区域，每个号码补齐全角空格，每三个换行
                    else if (areaName.EndsWith("_WaitList"))
                    {
                        // Numbers may be separated by ASCII commas, full-width commas or spaces,
                        // and empty pieces are dropped, so "12,,345 6" yields 12, 345 and 6.
                        var waitList = areaContent.Split(new[] { ',', '，', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        for (var j = 0; j < waitList.Length; j++)
                        {
                            var number = waitList[j];
                            areaSb.Append(number);
                            // Each number is padded with full-width spaces to four characters,
                            // then followed by one more. "12" becomes "12" plus three full-width
                            // spaces. Numbers of four or more characters get only the single
                            // separator.
                            for (var k = 0; k < 4 - number.Length; k++)
                            {
                                areaSb.Append('　');
                            }
                            areaSb.Append('　');
                            // A newline follows every third number: indexes 2, 5 and 8 give breaks
                            // after the 3rd, 6th and 9th numbers. The j > 1 test excludes no index
                            // that the modulo would select.
                            if (j > 1 && (j + 1) % 3 == 0) areaSb.Append('\n');
                        }
                    }

                    jarea["content"] = areaSb.ToString();
                }

                // The whole modified JSON, including the reformatted areas, is sent as the area
                // data, not just the areas array.
                var str = jobj.ToString();
                var serviceLED = ServiceManager.GetByType(typeof(LEDService)) as LEDService;
                // The LED controller record is found by the JSON's deviceId. If it is not found,
                // what happens depends on XmlHelper.GetOuterXml's handling of null.
                var ledmodel = serviceLED.FindByDeviceId(jobj["deviceId"].ToString());
                nlog.Debug(string.Format("  SendSpecialToLED: {0}", str));

                string outOuterXml = null;
                // The endpoint host comes from the JSON's "ledengine" field, with the port and
                // path fixed in the address. The using block disposes the client even when
                // SendDynamic throws.
                using (var wslclient = new LEDEngineWCF(string.Format("net.tcp://{0}:30091/LEDEngine", jobj["ledengine"].ToString())))
                {
                    //SendDynamic 参数意义：返回值，控制器实体对象，区域实体对象，呼叫内容（诊室呼叫等）
                    var result = wslclient.Client.SendDynamic(ref outOuterXml, XmlHelper.GetOuterXml(ledmodel), str, jobj["callcontent"].ToString());
                    presponse.First = result;
                    presponse.Fourth = outOuterXml;
                }
            }
            catch (Exception ex)
            {
                presponse.First = false;
                // On failure, Third carries the exception's stack trace and Fourth its message,
                // the reverse of methods that put the message in Third.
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
            // Validates the arguments, then sends open, force and programName as JSON to the
            // device with CommandType.SwitchReserveProgram. It returns the resulting ResponseModel
            // object rather than JSON text.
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
                    if (string.IsNullOrEmpty(deviceId))
                    {
                        response.Third = string.Format("参数deviceId不能为空！", deviceId);
                        return response;
                    }
                    // Each flag must be exactly 0 or 1. open 2 or force -1 is rejected with First
                    // false and a message in Third, and nothing is sent.
                    if ((open != 0 && open != 1) || (force != 0 && force != 1))
                    {
                        response.Third = string.Format("参数open或者force取值只能取0或者1！", deviceId);
                        return response;
                    }
                    // The parameter model goes out as JSON, with programName passed through even
                    // when null or empty. The First set just before it is replaced by DoSocket's
                    // model.
                    response.First = true;
                    var parameterModel = new SwitchReserveProgramPara()
                    {
                        open = open,
                        force = force,
                        programName = programName
                    };
                    response = DoSocket(deviceId, CommandType.SwitchReserveProgram, JsonHelper.SerializeObject(parameterModel));
                }
                catch (Exception ex)
                {
                    response.Third = ex.Message;
                }
            }

            return response;
        }
        #endregion

        #region private
        /// <summary>
        /// Builds an http URL on the current request's host and port under /screen/, the folder
        /// DoSocket writes captured images into. pic is appended as given, so the caller supplies
        /// any extension.
        /// </summary>
        private string GetScreenUrl(string pic)
        {
            var url = string.Format("http://{0}:{1}/screen/{2}"
                                    , HttpContext.Current.Request.Url.Host
                                    , HttpContext.Current.Request.Url.Port
                                    , pic);
            return url;
        }
        /// <summary>
        /// Converts a JSON object into an XML string whose root element is always named "element".
        /// Scalar properties become attributes and array properties become repeated child elements,
        /// as done by Parse(JObject, ...). Nested objects that are not in arrays are not carried
        /// over.
        /// </summary>
        private string JsonToXml(string json)
        {
            JObject jObj = JObject.Parse(json);
            XmlDocument doc = new XmlDocument();

            XmlNode rootNode = doc.CreateElement("element");
            doc.AppendChild(rootNode);

            Parse(jObj, rootNode, doc);

            return rootNode.OuterXml;
        }
        /// <summary>
        /// Walks one JSON object. Scalars become attributes on node. Arrays become one child
        /// element per entry, each converted recursively. Properties holding a plain nested object
        /// match neither branch and are dropped.
        /// </summary>
        private void Parse(JObject jobject, XmlNode node, XmlDocument doc)
        {
            foreach (var p in jobject)
            {
                if (p.Value is JValue)
                {
                    XmlAttribute attr = doc.CreateAttribute(p.Key);
                    // A JSON null becomes an empty attribute, so "homeId":null is written as
                    // homeId="".
                    attr.Value = p.Value.ToString();
                    // JValue.ToString renders booleans as "True"/"False", so they are lowercased
                    // to "true"/"false" for the XML.
                    if (p.Value.Type == JTokenType.Boolean)
                        attr.Value = p.Value.ToString().ToLower();
                    node.Attributes.Append(attr);
                }
                else if (p.Value is JArray)
                {
                    string key = p.Key;
                    // The element name is the array key without its last character: "elements"
                    // gives "element" and "items" gives "item". XmlToJson adds an "s" to reverse
                    // this.
                    key = key.Substring(0, key.Length - 1);
                    JArray arr = p.Value as JArray;
                    for (int i = 0; i < arr.Count; i++)
                    {
                        XmlNode childNode = doc.CreateElement(key);
                        node.AppendChild(childNode);
                        // Each entry is re-parsed from its text as a JObject. An entry that is not
                        // an object, such as a number or string, throws and ends the conversion.
                        JObject obj = JObject.Parse(arr[i].ToString());
                        Parse(obj, childNode, doc);
                    }
                }
            }
        }
        /// <summary>
        /// Converts XML produced by JsonToXml back into JSON text. The root element's attributes
        /// become string properties and its children become arrays named with an added "s".
        /// </summary>
        private string XmlToJson(string xml)
        {

            XmlDocument doc = new XmlDocument();
            // With no resolver, LoadXml does not fetch external entities or DTDs referenced by the
            // document.
            doc.XmlResolver = null;
            doc.LoadXml(xml);
            JObject jobj = new JObject();

            // doc.FirstChild is the root element only when the XML has no declaration or leading
            // comment, which holds for the output of JsonToXml.
            Parse(doc.FirstChild, jobj);

            return jobj.ToString();
        }
        /// <summary>
        /// Copies every attribute as a string property, so the original JSON number and boolean
        /// types are not restored. Each child node is appended, in document order, to an array
        /// named after the child plus "s".
        /// </summary>
        private void Parse(XmlNode node, JObject jobject)
        {
            for (int i = 0; i < node.Attributes.Count; i++)
            {
                var attr = node.Attributes[i];
                jobject[attr.Name] = attr.Value;
            }
            // Only element children are expected. A text node would produce the key "#texts", and
            // its null Attributes would throw in the recursive call.
            for (int i = 0; i < node.ChildNodes.Count; i++)
            {
                var child = node.ChildNodes[i];
                var key = child.Name + "s";
                // Repeated children with the same tag share one array, so three <item> children
                // become a three-entry "items" array.
                var arr = jobject[key] as JArray;
                if (null == arr)
                {
                    arr = new JArray();
                    jobject[key] = arr;
                }
                var obj = new JObject();
                Parse(child, obj);
                arr.Add(obj);

            }
        }

        /// <summary>
        /// Sends one transit request to deviceId through the relay configured in WebConfiguration
        /// and waits for its reply. The default empty content suits commands that carry no payload.
        /// The reply becomes a ResponseModel whose fields depend on transitType. First starts true
        /// and is cleared on any failure.
        /// </summary>
        private ResponseModel DoSocket(string deviceId, int transitType, string content = "")
        {
            var rm = new ResponseModel();
            rm.First = true;
            rm.Second = string.Empty;
            // An empty deviceId returns at once with First false and a message in Third, before
            // any socket is opened.
            if(string.IsNullOrEmpty(deviceId))
            {
                rm.First = false;
                rm.Third = "没有指定设备ID！";
                return rm;
            }

            // Creates a new IPv4 TCP connection for each call; nothing is pooled or reused between
            // requests.
            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                var model = new TransitRequestModel();
                model.To = deviceId;
                model.TransitType = transitType;
                // The request asks the relay to treat it as expired after 90 seconds. Flag 0 is
                // sent and the reply's Flag is read back later for several transit types.
                model.ExpiredSeconds = 90;
                model.Flag = 0;
                model.Content = content;

                var buffer = MessageHelper.Pack((int)IBPHeader.Transit, model);
                // WebConfiguration.Timeout is in seconds and is converted to milliseconds for both
                // directions: 30 gives 30000 ms.
                socket.SendTimeout = socket.ReceiveTimeout = WebConfiguration.Timeout * 1000;
                // IPAddress.Parse accepts only an address literal. A host name in the
                // configuration throws, and the catch reports it in Third.
                var ep = new IPEndPoint(IPAddress.Parse(WebConfiguration.Adress), WebConfiguration.Port);
                socket.Connect(ep);

                TCPSafeOperator.Send(socket, buffer);
                var containue = true;
                TransitResponseModel resultModel = null;
                while (containue)
                {
                    containue = false;
                    // Every frame is a 4-byte header code, a 4-byte body length, then the body.
                    // Both integers arrive in network byte order, so bytes 00 00 00 10 decode to
                    // 16 on a little-endian host.
                    buffer = TCPSafeOperator.Receive(socket, 4);
                    var head = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(buffer, 0));
                    buffer = TCPSafeOperator.Receive(socket, 4);
                    var bodyLength = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(buffer, 0));
                    buffer = null;
                    // A zero or negative length means no body, and buffer stays null for the
                    // switch below.
                    if (0 < bodyLength)
                    {
                        buffer = TCPSafeOperator.Receive(socket, bodyLength);
                    }

                    // Only Error and TransitError frames keep the loop reading. Any other header,
                    // including codes not listed, ends it after one frame. A logout or client
                    // frame therefore ends the exchange with no result.
                    switch (head)
                    {
                        case (int)IBPHeader.ClientRequest:
                        case (int)IBPHeader.ClientResponse:
                        case (int)IBPHeader.LogoutRequest:
                        case (int)IBPHeader.LogoutResponse: break;
                        case (int)IBPHeader.Error:
                        case (int)IBPHeader.TransitError:
                            {
                                containue = true;
                                break;
                            }
                        case (int)IBPHeader.TransitResponse:
                            {
                                if(buffer != null)
                                {
                                    // The reply is unpacked only when a body arrived. An empty
                                    // TransitResponse leaves resultModel null and is reported as a
                                    // device timeout.
                                    resultModel = MessageHelper.Unpack<TransitResponseModel>(buffer);
                                }
                                break;
                            }
                        case (int)IBPHeader.LogoutInform: break;
                    }
                }

                // A LogoutInform frame is sent before the socket is closed, whatever the outcome
                // of the read loop.
                socket.Send(MessageHelper.Pack((int)IBPHeader.LogoutInform));
                if (resultModel != null)
                {
                    switch (transitType)
                    {
                        // For this type, Data holds an encoded image. The current time is drawn in
                        // red at (10,10), and the image is saved under the site's "screen" folder
                        // with a new GUID name. Second receives that GUID without the extension.
                        case (int)TransitModel.CapturePicture:
                            {
                                using (var ms = new MemoryStream(resultModel.Data))
                                {
                                    using (var img = Image.FromStream(ms))
                                    {
                                        var fileName = Guid.NewGuid().ToString();
                                        using (var g = Graphics.FromImage(img))
                                        {
                                            // An 18-pixel bold font is used for the timestamp
                                            // drawn onto the captured image.
                                            var font = new Font("宋体", 18, FontStyle.Bold, GraphicsUnit.Pixel);
                                            g.DrawString(DateTime.Now.ToString(), font, Brushes.Red, 10, 10);
                                        }

                                        // The folder is resolved from the web application's root
                                        // and created on first use. GetScreenUrl serves files from
                                        // the same /screen/ path.
                                        var path = HttpContext.Current.Request.MapPath("/");
                                        path = System.IO.Path.Combine(path, "screen");
                                        if (!Directory.Exists(path))
                                        {
                                            Directory.CreateDirectory(path);
                                        }
                                        var physicalFilePath = System.IO.Path.Combine(path, fileName + ".png");
                                        if (File.Exists(physicalFilePath))
                                        {
                                            FileHelper.DeleteFile(physicalFilePath);
                                        }
                                        // The image is written in its own decoded format
                                        // (RawFormat), so the file content follows the device's
                                        // encoding even though the name ends in .png.
                                        img.Save(physicalFilePath, img.RawFormat);
                                        rm.Second = fileName;
                                        img.Dispose();
                                    }
                                }

                                break;
                            }
                        case 204:
                        case 205:
                        case (int)TransitModel.QueryPlayer:
                        case 303:
                        case 304:
                        case 305:
                        case 406:
                        case 407:
                            {
                                // For these types, First and Second both become the bool Flag ==
                                // 1, so Second holds true or false rather than text.
                                rm.First = rm.Second = resultModel.Flag == 1;
                                break;
                            }
                        case (int)TransitModel.QueryDownload:
                        case (int)TransitModel.QueryCpuState:
                        case 214:
                        case (int)TransitModel.DownloadPassword:
                        case (int)TransitModel.RecognitionCard:
                        case 501:
                        case 502:
                            {
                                // For these types, Second receives the device's Content string
                                // unchanged, which callers like GetProgramInfoByDeviceId then
                                // return.
                                rm.Second = resultModel.Content;
                                break;
                            }
                        // The data exchange types 30011 to 30014 report success only when the
                        // device's Flag is 1, the value the exchange methods rely on.
                        case 30011: rm.First = rm.Second = resultModel.Flag == 1; break;
                        case 30012: rm.First = rm.Second = resultModel.Flag == 1; break;
                        case 30013: rm.First = rm.Second = resultModel.Flag == 1; break;
                        case 30014: rm.First = rm.Second = resultModel.Flag == 1; break;
                        // These types, and any transitType not listed, keep First true and Second
                        // empty, so a reply alone counts as success.
                        case 30015: break;
                        case 30016: break;
                        case 30017: break;
                        case 213: break;
                    }

                }
                else
                {
                    // No usable reply was read, for example when the loop ended on a non-transit
                    // frame, so the call is marked failed with a timeout message in Fourth.
                    rm.First = false;
                    rm.Fourth = "终端响应超时！";
                }
            }
            catch (Exception ex)
            {
                // Connection refusal, receive timeouts, address parse errors and unpacking
                // failures all end here, with First false and the exception message in Third.
                rm.First = false;
                rm.Third = ex.Message;
            }
            finally
            {
                // Shutdown is attempted only on a connected socket, so a failed Connect still
                // reaches Close and Dispose without raising a second error.
                if(socket != null)
                {
                    if (socket.Connected)
                    {
                        socket.Shutdown(SocketShutdown.Both);
                    }
                    socket.Close();
                    socket.Dispose();
                }
            }

            return rm;
        }

        /// <summary>
        /// Pairs keys with values by index into a dictionary. Mismatched lengths or two empty
        /// arrays return null, and a null array throws.
        /// </summary>
        private Dictionary<string, DateTime> CombineArray(string[] keys, DateTime[] values)
        {
            if (keys.Length != values.Length || keys.Length == 0) return null;

            Dictionary<string, DateTime> ret = new Dictionary<string, DateTime>();

            for (int i = 0; i < keys.Length; i++)
            {
                // Duplicate keys keep their first value: keys [a, b, a] with values [t1, t2, t3]
                // give {a: t1, b: t2}.
                if (!ret.ContainsKey(keys[i]))
                {
                    ret.Add(keys[i], values[i]);
                }
            }
            return ret;
        }

        #endregion
    }
}
