/*
 * Handles LED program-send requests: an action parameter picks one operation, each gated by a
 * permission check, and most operations end by writing a ResponseModel whose First holds success,
 * Second the data, Third a send state and Fourth an error message. Sending creates send records
 * through LEDSendService and logs the action. When auto-check is allowed, it then pushes the
 * program to a screen through the LEDEngine WCF client (model "yangbang") or through
 * MediaServerTool, and the outcome string drives SetLedSendError, which stores failure records.
 * Check, dismiss and destroy change existing records by id, and read builds a SQL filter string
 * from JSON criteria. Export writes a CSV under DownLoadTemp and serves it through a second
 * request that names the file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Text;
using System.Web;
using RendaDex.Media.Serialization;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Model.DB;
using System.IO;
using RendaDex.Media.Web.BehindCode.Utility;
using Newtonsoft.Json.Linq;
using RendaDex.Media.Service;
using RendaDex.Media.Model.File;
using LEDEngineAPI.ServiceReference1;
using RendaDex.Media.Constant;
using RendaDex.Media.Model.ProgramData;
using LEDEngineAPI;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    /// <summary>
    /// LED节目发送业务处理
    /// </summary>
    public class LEDSendResponder : BaseResponder, IResponder
    {

        /// <summary>
        /// Each read builds a new LEDEngineWCF from the configured address; SendToLED_LEDEngine
        /// wraps it in a using block, so each send disposes its own client.
        /// </summary>
        public static LEDEngineWCF TryGetAppEngine
        {
            get
            {
                return new LEDEngineWCF(WebConfiguration.LEDEngineAddress);
            }
        }

        /// <summary>
        /// 响应器唯一标识
        /// </summary>
        public string ID
        {
            // Identifier of this responder; the link built in Export puts the same value in
            // responderId, so the download request comes back to this class.
            get { return "ledProgramSend"; }
        }

        /// <summary>
        /// 请求处理
        /// </summary>
        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;

            // A missing action becomes an empty string, and the value is trimmed and lowercased,
            // so " SendSingle " matches "sendsingle". Anything unmatched falls to default and
            // returns without writing a response.
            switch ((request.Params.Get("action") == null ? "" : request.Params.Get("action").Trim().ToLower()))
            {
                case "sendmulti":
                    // Both send actions need LED_SendProgram; when CheckPermission returns false
                    // the handler is not called.
                    if (CheckPermission("LED_SendProgram", true))
                    {
                        SendMulti(request, response);
                    }
                    break;
                case "sendsingle":
                    if (CheckPermission("LED_SendProgram", true))
                    {
                        SendSingle(request, response);
                    }
                    break;
                // Read, destroy, findbyids and export all use CommonPermission, while check and
                // checksingle need LED_CheckPlayList and dismiss needs LED_DismissPlayList.
                case "read":
                    if (CheckPermission(CommonPermission, true))
                        Read(request, response);
                    break;
                case "check":
                    if (CheckPermission("LED_CheckPlayList", true))
                    {
                        Check(request, response);
                    }
                    break;
                case "checksingle":
                    if (CheckPermission("LED_CheckPlayList", true))
                    {
                        CheckSingle(request, response);
                    }
                    break;
                case "dismiss":
                    if (CheckPermission("LED_DismissPlayList", true))
                    {
                        Dismiss(request, response); 
                    }
                    break;
                case "destroy":
                    if (CheckPermission(CommonPermission, true))
                    {
                        Destroy(request, response);
                    }
                    break;
                case "findbyids":
                    if (CheckPermission(CommonPermission, true))
                    {
                        FindByIds(request, response);
                    }
                    break;
                case "export":
                    if (CheckPermission(CommonPermission, true))
                    {
                        Export(request,response);
                    }
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// 将发送至单个LED屏的节目记录设为已审核
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void CheckSingle(HttpRequest request, HttpResponse response)
        {
            // data is a JSON LEDSendModel; only its Id, DeviceId, ProgramId, Data and ToString
            // text are used here.
            string dataJson = request.Params.Get("data");
            ResponseModel rm = new ResponseModel();
            try
            {
                LEDSendModel sendModel = JsonHelper.DeserializeObject<LEDSendModel>(dataJson);
                // A missing session user leaves user null, so user.Id throws and the catch reports
                // First = false with the exception text.
                UserModel user = HttpContext.Current.Session["USER"] as UserModel;
                LEDSendService sendService = ServiceManager.GetByType(typeof(LEDSendService)) as LEDSendService;
                // The single record goes through the same list-based CheckByIds used by Check,
                // passing the session user's id and the current time.
                bool isSuccess = sendService.CheckByIds(new List<string> { sendModel.Id }, user.Id, DateTime.Now);
                rm.First = isSuccess;
                if (isSuccess)
                {
                    //添加操作日志
                    sendService.AddActionLog(new ActionLogModel()
                    {
                        Actions = string.Format("{0}:\"{1}\"", Translate("Check"), sendModel.ToString()),
                        Ip = ClientTool.GetIpAddress(),
                        Time = DateTime.Now,
                        Type = "sendLog",
                        Account = user.Id,
                        UserName = user.Name
                    });

                    // The screen is looked up by DeviceId; a null result makes the attribute call
                    // below throw, which ends in the catch.
                    LEDService ledService = ServiceManager.GetByType(typeof(LEDService)) as LEDService;
                    LEDModel led = ledService.FindByDeviceId(sendModel.DeviceId);
                    LEDProgramService programService = ServiceManager.GetByType(typeof(LEDProgramService)) as LEDProgramService;

                    //发送节目到服务器
                    string errorMessage = null;
                    string isSendToLedSuccess = "";
                    // Screens whose "model" attribute equals "yangbang" in any letter case use the
                    // LEDEngine WCF client, and every other model uses MediaServerTool. The
                    // program is loaded by ProgramId and passed with its XML as stored, without
                    // the HTML decoding SendSingle applies, and sendModel.Data serves as the
                    // fallback XML.
                    if (led.GetAttributeValueByName("model").ToLower() == "yangbang".ToLower())
                    {
                        
                        isSendToLedSuccess = SendToLED_LEDEngine(led, programService.FindById(sendModel.ProgramId), sendModel.Data, ref errorMessage);
                    }
                    else
                    {
                        isSendToLedSuccess = SendToLED(led, programService.FindById(sendModel.ProgramId), sendModel.Data, ref errorMessage);
                    }
                    // Third receives "success", "failed" or "offline", and UpdateSendState stores
                    // the same string on the record. Second is not set here, so any error record
                    // SetLedSendError writes has empty screen and program names.
                    rm.Fourth = errorMessage;
                    sendService.UpdateSendState(sendModel.Id, isSendToLedSuccess);
                    rm.Third = isSendToLedSuccess;
                }
            }
            catch (Exception ex)
            {
                // Any exception, from JSON parsing, a lookup or the send, becomes First = false
                // with its message in Fourth; SetLedSendError then stores it as a failure record.
                rm.First = false;
                rm.Fourth = ex.Message;
            }

            SetLedSendError(rm);
            ResponseWrite(rm);
        }

        /// <summary>
        /// 将节目发送至单个LED屏
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void SendSingle(HttpRequest request, HttpResponse response)
        {
            string dataJson = request.Params.Get("data");
            bool autoCheck = false;
            // autoCheck stays false when the parameter is missing or is not "true" or "false";
            // bool.TryParse accepts those in any letter case.
            bool.TryParse(request.Params.Get("autoCheck"), out autoCheck);

            ResponseModel rm = new ResponseModel(); //响应体
            try
            {
                //记录变动的终端
                List<string> changedLeds = new List<string>();
                LEDSendModel sendModel = JsonHelper.DeserializeObject<LEDSendModel>(dataJson);
                UserModel user = HttpContext.Current.Session["USER"] as UserModel;
                // A requested auto-check is honored only when the user also holds
                // LED_CheckPlayList; otherwise the record is saved unchecked and nothing is sent
                // to the screen.
                autoCheck = autoCheck && HavePermission(user, "LED_CheckPlayList");
                // Data arrives as JSON and is stored as XML: JsonToXml turns
                // {"w":64,"items":[{"src":"a"}]} into <element w="64"><item src="a" /></element>.
                // A null or empty Data is left as it is.
                string xmlData = sendModel.Data;
                if (!string.IsNullOrEmpty(xmlData))
                {
                    sendModel.Data = JsonToXml(xmlData);
                }

                // Every new record starts unsent and unchecked with empty checker ids; CheckTime
                // and UncheckTime are set to 1970-01-01 and SendTime to now. Auto-check copies the
                // sender and SendTime into the check fields, so both times match.
                sendModel.SendState = "unsent";
                sendModel.CheckState = "unchecked";
                sendModel.SendUserId = user.Id;
                sendModel.CheckUserId = string.Empty;
                sendModel.UncheckUserId = string.Empty;
                sendModel.SendTime = DateTime.Now;
                DateTime time = new DateTime(1970, 1, 1);
                sendModel.CheckTime = time;
                sendModel.UncheckTime = time;
                if (autoCheck)
                {
                    sendModel.CheckState = "checked";
                    sendModel.CheckUserId = user.Id;
                    sendModel.CheckTime = sendModel.SendTime;
                }

                LEDSendService sendService = ServiceManager.GetByType(typeof(LEDSendService)) as LEDSendService;

                bool isOperateSuccess = sendService.Add(sendModel);
                rm.First = isOperateSuccess;
                // Third starts as "unsent", which SetLedSendError skips, so a saved record without
                // auto-check produces no error entry.
                rm.Third = "unsent";
                if (isOperateSuccess)
                {
                    LEDService ledService = ServiceManager.GetByType(typeof(LEDService)) as LEDService;
                    LEDModel led = ledService.FindByDeviceId(sendModel.DeviceId);
                    // LedName is set after Add and is read by SetLedSendError when it builds a
                    // failure record from Second.
                    sendModel.LedName = led.Name;

                    //统一审核操作中每一条审核记录都对应一条终端日志
                    //添加终端操作日志
                    sendService.AddActionLog(new ActionLogModel()
                    {
                        Actions = Translate("Send") + " \"" + sendModel.Name + "\" " + Translate("to") + " \"" + led.Name + " \"",
                        Ip = ClientTool.GetIpAddress(),
                        Time = DateTime.Now,
                        Type = "ledlog",
                        Account = user.Id,
                        UserName = user.Name
                    });

                    // Only an auto-checked record is pushed to the screen here; without auto-check
                    // the push happens through a later check action.
                    if (autoCheck)
                    {
                        //不开启事务的情况下，发送节目到LED屏
                        LEDProgramService programService = ServiceManager.GetByType(typeof(LEDProgramService)) as LEDProgramService;

                        //发送节目到服务器
                        string errorMessage = null;

                        string isSendToLedSuccess = "";
                        // The program XML is HTML-decoded and each "</br>" becomes a newline
                        // before sending. For example "a&lt;b</br>c" becomes "a<b", a line break,
                        // then "c".
                        LEDProgramModel tempProgram = programService.FindById(sendModel.ProgramId);
                        string xmlTemp = HttpUtility.HtmlDecode(tempProgram.Xml);
                        tempProgram.Xml = xmlTemp.Replace("</br>", "\n");

                        // Same model-based dispatch as CheckSingle, but with the decoded program
                        // and the converted XML Data as the fallback.
                        if (led.GetAttributeValueByName("model").ToLower() == "yangbang".ToLower())
                        {
                            isSendToLedSuccess = SendToLED_LEDEngine(led, tempProgram, sendModel.Data, ref errorMessage);
                        }
                        else
                        {
                            isSendToLedSuccess = SendToLED(led, tempProgram, sendModel.Data, ref errorMessage);
                        }
                        rm.Fourth = errorMessage;
                        sendService.UpdateSendState(sendModel.Id, isSendToLedSuccess);
                        rm.Third = isSendToLedSuccess;
                        // Second carries the saved model, so the client gets the record and
                        // SetLedSendError can name the screen and program.
                        rm.Second = sendModel;
                    }
                }
            }
            catch (Exception ex)
            {
                rm.First = false;
                rm.Fourth = ex.Message;
            }

            SetLedSendError(rm);
            ResponseWrite(rm);
        }

        /// <summary>
        /// 根据发送节目的返回数据，若出错打印出错详情。
        /// </summary>
        /// <param name="rm"></param>
        void SetLedSendError(ResponseModel rm)
        {
            // Every caller sets First on all paths before this runs. When First is true, an error
            // record is written only if Third is a send's outcome other than "success".
            if ((bool)rm.First)
            {
                // A null Third, as SendMulti always leaves it and CheckSingle leaves it when
                // CheckByIds returns false, also skips the record.
                if (rm.Third != null && rm.Third.ToString() != "success" && rm.Third.ToString() != "unsent")
                {
                    LEDSendErrorService service = ServiceManager.GetByType(typeof(LEDSendErrorService)) as LEDSendErrorService;
                    // Second holds an LEDSendModel only on SendSingle's auto-check path; any other
                    // content casts to null, and the names stay empty.
                    var sendModel = rm.Second as LEDSendModel;
                    var sendError = new LedSendErrorModel()
                    {
                        LedName = sendModel == null ? "" : sendModel.LedName,
                        ProgramName = sendModel == null ? "" : sendModel.Name,
                        CreatedTime = DateTime.Now
                    };

                    switch (rm.Third.ToString())
                    {
                        case "offline":
                            // Offline gets a fixed error type and no content; the translated
                            // "offline" text SendToLED puts in Fourth is not copied here.
                            sendError.ErrorType = "终端离线";
                            break;

                        case "failed":
                            // Third is known to be "failed" at this point, so this test compares
                            // that word with the translated "ledpoweron" text; the test on Fourth
                            // below looks for the same text in the send's error message.
                            if (rm.Third.ToString().Contains(tr("ledpoweron")))
                            {
                                rm.Third = "success";
                                rm.Fourth = "";

                                sendError.ErrorContent = "";
                                sendError.ErrorType = "";
                            }
                            else
                            {
                                // With no error message, the failure is stored with the translated
                                // "offline" text as both type and content.
                                if (rm.Fourth == null)
                                {
                                    sendError.ErrorType = tr("offline");
                                    sendError.ErrorContent = tr("offline");
                                }
                                else
                                {
                                    // An error message containing the translated "ledpoweron" text
                                    // turns the result into success: Third and Fourth are
                                    // rewritten for the response, and an entry with empty type and
                                    // content is still added below.
                                    if (rm.Fourth.ToString().Contains(tr("ledpoweron")))
                                    {
                                        rm.Third = "success";
                                        rm.Fourth = "";

                                        sendError.ErrorContent = "";
                                        sendError.ErrorType = "";
                                    }
                                    else
                                    {
                                        // Any other message is stored verbatim under the
                                        // communication-error type.
                                        sendError.ErrorType = tr("communicationerror");
                                        sendError.ErrorContent = rm.Fourth.ToString();
                                    }
                                }
                            }
                            break;

                        // Any other state is recorded with the generic error type and no content.
                        default:
                            sendError.ErrorType = tr("error");
                            break;
                    }

                    service.Add(sendError);
                }
            }
            else
            {
                // When First is false the operation itself failed, by a false storage result or an
                // exception. The record keeps Fourth's message, which Convert.ToString turns into
                // an empty string when null, and ErrorType is the literal "x86" joined to
                // tr("error").
                LEDSendErrorService service = ServiceManager.GetByType(typeof(LEDSendErrorService)) as LEDSendErrorService;
                var sendModel = rm.Second as LEDSendModel;
                service.Add(new LedSendErrorModel
                {
                    LedName = sendModel == null ? "" : sendModel.LedName,
                    ProgramName = sendModel == null ? "" : sendModel.Name,
                    ErrorType = "x86" + tr("error"), 
                    ErrorContent = Convert.ToString(rm.Fourth),
                    CreatedTime = DateTime.Now
                });
            }
        }

        /// <summary>
        /// 发送节目到LED
        /// </summary>
        /// <param name="led"></param>
        /// <param name="program"></param>
        /// <param name="xmlData">当program为空时必须填写</param>
        /// <returns></returns>
        string SendToLED(LEDModel led, LEDProgramModel program, string xmlData, ref string errorMessage)
        {
            //判断是否在线
            bool needCheckConnection = led.GetAttributeValueByName("communicatemode") == "channeling";
            // Only screens whose communicatemode is "channeling" must appear in MediaServerTool's
            // online list; other modes are sent to without this test.
            bool onlineStatus = MediaServerTool.GetOnlineLED().Contains(led.DeviceId);
            if (needCheckConnection && !onlineStatus)
            {
                // The offline case returns before any transit and sets errorMessage to the
                // translated "offline" text.
                errorMessage = tr("offline");
                return "offline";
            }
            bool isSendSuccess;
            // The stored program XML wins, and xmlData is used only when program is null. Both
            // paths call LEDTransit with command code 2002, the same code SynchronizeProgram
            // passes to LEDTransitAsyn.
            if (program != null)
            {
                isSendSuccess = MediaServerTool.LEDTransit(2002, led, program.Xml, ref errorMessage);
            }
            else
            {
                isSendSuccess = MediaServerTool.LEDTransit(2002, led, xmlData, ref errorMessage);
            }
            // The boolean maps to "success" or "failed", the strings UpdateSendState and
            // SetLedSendError receive.
            if (isSendSuccess)
                return "success";
            else
                return "failed";
        }



        /// <summary>
        /// Sends the screen XML, the program XML and the bytes of each referenced picture to the
        /// LEDEngine WCF service in one AddProgram call, returning "success" only when that call
        /// returns true.
        /// </summary>
        string SendToLED_LEDEngine(LEDModel led, LEDProgramModel program, string xmlData, ref string errorMessage)
        {
            // bRes stays false on any exception, so a failing client or file read yields "failed"
            // and leaves errorMessage as the caller passed it.
            bool bRes = false;
            try
            {
                using (LEDEngineWCF wcfAppEngine = TryGetAppEngine)
                {
                    string error_msg = "";
                    if (program != null)
                    {

                        //设备，节目xml，附件内容
                        string ledXml = XmlHelper.GetOuterXml(led);
                        // Only elements whose type is "ledpicture" in any letter case add
                        // attachments, one per item with a non-empty src.
                        ElementData elementData = ElementDataHelper.Parse(program.Xml);
                        var attachmentList = new List<program_File_content>();
                        foreach (var ele in elementData.Elements)
                        {
                            if (!(ele["type"] != null && ele["type"].ToLower() == "ledpicture"))
                            {
                                continue;
                            }
                            foreach (var item in ele.Items)
                            {
                                var file_src = item["src"];
                                if (!string.IsNullOrEmpty(file_src))
                                {
                                    
                                    // Picture paths are resolved against the parent of the
                                    // assembly folder.
                                    DirectoryInfo di = new DirectoryInfo(FileHelper.AssemblyFolder);

                                    // The first '/' in src is removed wherever it appears:
                                    // "/upload/a.jpg" gives "upload/a.jpg", which becomes
                                    // "upload\a.jpg" before Path.Combine.
                                    if (file_src.IndexOf("/") > -1)
                                     {
                                     file_src = file_src.Remove(file_src.IndexOf("/"), 1);
                                     }
                                     
                                    // baseFolder ends in exactly one separator, so the prefix test
                                    // below cannot match a sibling folder whose name merely starts
                                    // the same way.
                                    string baseFolder = di.Parent.FullName.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                                    string fullfilename = Path.GetFullPath(Path.Combine(di.Parent.FullName, file_src.Replace("/", @"\")));

                                    // Path.GetFullPath resolves any ".." first, so a path that
                                    // leaves the parent folder fails the prefix test. Such files,
                                    // and files that do not exist, are skipped without an error.
                                    if (fullfilename.StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase) && File.Exists(fullfilename))
                                    {
                                    program_File_content attachment = new program_File_content();
                                    // Src keeps the item's original src, not the trimmed path used
                                    // for reading.
                                    attachment.Src = item["src"];
                                    attachment.Content = File.ReadAllBytes(fullfilename);
                                    attachmentList.Add(attachment);
                                    }
                                   

                                    
                                }
                            }
                        }
                        string programXml = XmlHelper.GetOuterXml(program);
                        bRes = wcfAppEngine.Client.AddProgram(out error_msg, ledXml, programXml, attachmentList.ToArray());
                        // The result and the engine's message are written through nlog.Error on
                        // every call, success or not.
                        nlog.Error("result=" + bRes + ";errmsg=" + error_msg);
                    }
                    else
                    {
                        // Without a program nothing is serialized, so this path returns "failed"
                        // at once, and xmlData is never used by this method.
                        return "failed";
                    }
                    // errorMessage takes the engine's message only after AddProgram returns.
                    errorMessage = error_msg;
                }
            }
            catch (Exception ex)
            {
                nlog.Error(ex.Message);
                nlog.Error(ex.StackTrace);
            }


            if (bRes)
                return "success";
            else
                return "failed";
        }
        /// <summary>
        /// 将节目发送至多个LED屏
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void SendMulti(HttpRequest request, HttpResponse response)
        {
            string dataJson = request.Params.Get("data");
            bool autoCheck = false;
            bool.TryParse(request.Params.Get("autoCheck"), out autoCheck);

            ResponseModel rm = new ResponseModel(); //响应体
            try
            {
                List<string> changedLeds = new List<string>();
                // data is a JSON array of LEDSendModel; unlike SendSingle, Data is not converted
                // from JSON to XML here.
                List<LEDSendModel> sendModels = JsonHelper.DeserializeObject<List<LEDSendModel>>(dataJson);
                UserModel user = HttpContext.Current.Session["USER"] as UserModel;
                autoCheck = autoCheck && HavePermission(user, "LED_CheckPlayList");
                // Each record gets the same initial states as in SendSingle; DateTime.Now is read
                // per record, so SendTime can differ slightly within one batch.
                foreach (LEDSendModel sendModel in sendModels)
                {
                    sendModel.SendState = "unsent";
                    sendModel.CheckState = "unchecked";
                    sendModel.SendUserId = user.Id;
                    sendModel.CheckUserId = string.Empty;
                    sendModel.UncheckUserId = string.Empty;
                    sendModel.SendTime = DateTime.Now;
                    DateTime time = new DateTime(1970, 1, 1);
                    sendModel.CheckTime = time;
                    sendModel.UncheckTime = time;
                    if (autoCheck)
                    {
                        sendModel.CheckState = "checked";
                        sendModel.CheckUserId = user.Id;
                        sendModel.CheckTime = sendModel.SendTime;
                    }

                    if (!changedLeds.Contains(sendModel.DeviceId))
                        changedLeds.Add(sendModel.DeviceId);
                }
                LEDSendService sendService = ServiceManager.GetByType(typeof(LEDSendService)) as LEDSendService;
                // RangeAdd stores the whole batch with one boolean result; nothing below runs
                // unless it is true.
                bool isOperateSuccess = sendService.RangeAdd(sendModels);
                rm.First = isOperateSuccess;
                if (isOperateSuccess)
                {
                    LEDService ledService = ServiceManager.GetByType(typeof(LEDService)) as LEDService;
                    List<LEDModel> changedLedsModel = new List<LEDModel>();
                    // A record whose DeviceId matches no screen is skipped: no action log is
                    // written for it and its screen is not synchronized.
                    foreach (LEDSendModel temp in sendModels)
                    {
                        LEDModel led = ledService.FindByDeviceId(temp.DeviceId);
                        if (led == null)
                            continue;
                        changedLedsModel.Add(led);

                        //统一审核操作中每一条审核记录都对应一条终端日志
                        //添加终端操作日志
                        sendService.AddActionLog(new ActionLogModel()
                        {
                            Actions = Translate("Send") + " \"" + temp.Name + "\" " + Translate("to") + " \"" + led.Name + " \"",
                            Ip = ClientTool.GetIpAddress(),
                            Time = DateTime.Now,
                            Type = "ledlog",
                            Account = user.Id,
                            UserName = user.Name
                        });
                    }
                    if (autoCheck)
                    {
                        // Auto-check asks MediaServerTool to synchronize each affected screen
                        // instead of sending each program here, and a screen targeted by two
                        // records is in the list twice. No send state is set, so Third stays null
                        // and SetLedSendError writes a record only when First is false.
                        SynchronizeProgram(changedLedsModel);
                        rm.Second = sendModels;
                    }
                }
            }
            catch (Exception ex)
            {
                rm.First = false;
                rm.Fourth = ex.Message;
            }

            SetLedSendError(rm);
            ResponseWrite(rm);
        }

        /// <summary>
        /// 查询节目
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void Read(HttpRequest request, HttpResponse response)
        {
            //排序参数
            string propertyName = string.Empty;
            string direction = string.Empty;
            // FindSorter splits the sort parameter into a property name and a direction, which
            // pass to Find unchanged.
            FindSorter(request.Params.Get("sort"), out propertyName, out direction);

            //过滤条件
            string filterJsonStr = request.Params.Get("filter");
            List<string> whereList = new List<string>();
            if (!string.IsNullOrEmpty(filterJsonStr))
            {
                // filter must be a JSON array of {property, value} objects; any other JSON makes
                // jarray null, and the foreach throws outside the try, so the exception leaves
                // Process.
                JArray jarray = JsonHelper.DeserializeObject<object>(filterJsonStr) as JArray;
                //可以支持多个过滤条件
                foreach (JToken jo in jarray as IEnumerable<JToken>)
                {
                    // Entries lacking either key, or whose trimmed property or value is empty, are
                    // ignored rather than rejected.
                    if (jo["property"] == null || jo["value"] == null)
                    {
                        continue;
                    }
                    string property = jo["property"].ToString().Trim();
                    string value = jo["value"].ToString().Trim();
                    if (value == string.Empty || property == string.Empty)
                    {
                        continue;
                    }

                    // Property names match in any letter case, and unknown names add nothing. For
                    // checkstate and name, the column text is the property as sent, so "Name" with
                    // value x gives led_send.Name like '%x%'.
                    switch (property.ToLower())
                    {
                        case "checkstate":
                            whereList.Add("led_send." + property + "='" + EscapeSql(value) + "'");
                            break;
                        case "name":
                            whereList.Add("led_send." + property + " like '%" + EscapeSql(value) + "%'");
                            break;
                        // senddate1 and senddate2 bound sendTime as a range that includes its
                        // start and excludes its end. effectivedate1 and effectivedate2 select
                        // records whose beginTime to endTime span overlaps the given window, since
                        // endTime must be after the first and beginTime before the second.
                        case "senddate1":
                            whereList.Add("led_send.sendTime>='" + EscapeSql(value) + "'");
                            break;
                        case "senddate2":
                            whereList.Add("led_send.sendTime<'" + EscapeSql(value) + "'");
                            break;
                        case "effectivedate1":
                            whereList.Add("led_send.endTime>'" + EscapeSql(value) + "'");
                            break;
                        case "effectivedate2":
                            whereList.Add("led_send.beginTime<'" + EscapeSql(value) + "'");
                            break;
                        case "checkedleds":
                            // checkedleds is a comma-separated list of device ids, turned into a
                            // quoted IN list by ToSqlInList.
                            whereList.Add("led_send.deviceId in (" + ToSqlInList(value) + ")");
                            break;
                    }
                }
            }

            // Conditions are joined with "and"; with none, Find receives an empty string.
            string filter = string.Join(" and ", whereList.ToArray());

            //json字符串的构建
            ResponseModel rsp = new ResponseModel();
            try
            {
                LEDSendService ledProgramService = ServiceManager.GetByType(typeof(LEDSendService)) as LEDSendService;
                IList<LEDSendModel> ledPrograms = ledProgramService.Find(propertyName, direction, filter);
                rsp.First = true;
                rsp.Second = ledPrograms;
            }
            catch (Exception ex)
            {
                rsp.First = false;
                rsp.Fourth = ex.Message;
            }
            ResponseWrite(rsp);
        }

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        string EscapeSql(string value)
        {
            // Doubles each single quote, so it's becomes it''s inside a quoted SQL literal; a null
            // value throws.
            return value.Replace("'", "''");
        }

        /// <summary>
        /// 将逗号分隔的终端编号转换为SQL的IN列表
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        string ToSqlInList(string value)
        {
            List<string> items = new List<string>();
            foreach (string part in value.Split(','))
            {
                // Each part is trimmed and stripped of surrounding quotes before escaping, so a,
                // 'b',"c" becomes 'a','b','c'. An empty part, such as the one after a trailing
                // comma, becomes ''.
                string item = part.Trim().Trim('\'', '"');
                items.Add("'" + EscapeSql(item) + "'");
            }
            return string.Join(",", items.ToArray());
        }

        /// <summary>
        /// 触发审核操作
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void Check(HttpRequest request, HttpResponse response)
        {
            string idsJson = request.Params.Get("ids");
            // ids selects the records to check, while deviceIds separately names the screens to
            // synchronize; the two lists are not compared.
            string deviceIdsJson = request.Params.Get("deviceIds");
            ResponseModel rm = new ResponseModel();
            try
            {
                List<string> ids = JsonHelper.DeserializeObject<List<string>>(idsJson);
                UserModel user = HttpContext.Current.Session["USER"] as UserModel; //当前操作用户
                LEDSendService sendService = ServiceManager.GetByType(typeof(LEDSendService)) as LEDSendService;
                // CheckByIds gives one result for the whole list; the logging and synchronizing
                // below run only when it is true.
                bool isOperateSuccess = sendService.CheckByIds(ids, user.Id, DateTime.Now);
                rm.First = isOperateSuccess;
                if (isOperateSuccess)
                {
                    //添加操作日志
                    StringBuilder actionSb = new StringBuilder();
                    foreach (string id in ids)
                    {
                        // Names are read back after the update for one combined log entry, "a","b"
                        // for two records; the trailing comma is removed next.
                        LEDSendModel sendModel = sendService.FindById(id);
                        actionSb.AppendFormat("\"{0}\",", sendModel.Name);
                    }
                    // An empty ids list leaves the builder empty, so Remove(-1, 1) throws, and the
                    // catch reports First = false after CheckByIds has already run.
                    actionSb.Remove(actionSb.Length - 1, 1);
                    sendService.AddActionLog(new ActionLogModel()
                    {
                        Actions = string.Format("{0}:\"{1}\"", Translate("Check"), actionSb.ToString()),
                        Ip = ClientTool.GetIpAddress(),
                        Time = DateTime.Now,
                        Type = "sendLog",
                        Account = user.Id,
                        UserName = user.Name
                    });
                    List<string> deviceIds = JsonHelper.DeserializeObject<List<string>>(deviceIdsJson);
                    //发送节目到服务器
                    LEDService ledService = ServiceManager.GetByType(typeof(LEDService)) as LEDService;
                    List<LEDModel> changedLedsModel = new List<LEDModel>();
                    // Device ids with no matching screen are dropped before synchronizing.
                    foreach (string deviceId in deviceIds)
                    {
                        LEDModel led = ledService.FindByDeviceId(deviceId);
                        if (led != null)
                            changedLedsModel.Add(led);
                    }
                    SynchronizeProgram(changedLedsModel);
                }
            }
            catch (Exception ex)
            {
                rm.First = false;
                rm.Fourth = ex.Message;
            }
            ResponseWrite(rm);
        }

        /// <summary>
        /// 触发撤销操作
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void Dismiss(HttpRequest request, HttpResponse response)
        {
            string ids = request.Params.Get("ids");

            ResponseModel rm = new ResponseModel();
            try
            {
                List<string> sendIds = JsonHelper.DeserializeObject<List<string>>(ids);
                UserModel user = HttpContext.Current.Session["USER"] as UserModel; //当前操作用户
                LEDSendService sendService = ServiceManager.GetByType(typeof(LEDSendService)) as LEDSendService;
                // UncheckByIds is passed the session user and the current time; no screen is
                // synchronized by this action.
                bool isOperateSuccess = sendService.UncheckByIds(sendIds, user.Id, DateTime.Now);
                rm.First = isOperateSuccess;
                if (isOperateSuccess)
                {
                    //添加终端日志
                    #region 每次撤销操作生成一个操作日志
                    StringBuilder actionSb = new StringBuilder();
                    foreach (string id in sendIds)
                    {
                        LEDSendModel sendModel = sendService.FindById(id);
                        actionSb.AppendFormat("\"{0}\",", sendModel.Name);
                    }
                    actionSb.Remove(actionSb.Length - 1, 1);
                    // As in Check, an empty list makes Remove throw, reported as First = false;
                    // here the joined names follow the label without an extra pair of quotes.
                    sendService.AddActionLog(new ActionLogModel()
                    {
                        Actions = string.Format("{0}:{1}", Translate("Dismiss"), actionSb.ToString()),
                        Ip = ClientTool.GetIpAddress(),
                        Time = DateTime.Now,
                        Type = "sendLog",
                        Account = user.Id,
                        UserName = user.Name
                    });
                    #endregion
                }
            }
            catch (Exception ex)
            {
                rm.First = false;
                rm.Fourth = ex.Message;
            }
            ResponseWrite(rm);
        }

        /// <summary>
        /// 触发销毁操作
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void Destroy(HttpRequest request, HttpResponse response)
        {
            string idsJson = request.Params.Get("ids");
            string deviceIdsJson = request.Params.Get("deviceIds");

            ResponseModel rm = new ResponseModel();
            try
            {
                List<string> sendIds = JsonHelper.DeserializeObject<List<string>>(idsJson);
                UserModel user = HttpContext.Current.Session["USER"] as UserModel; //当前操作用户
                LEDSendService sendService = ServiceManager.GetByType(typeof(LEDSendService)) as LEDSendService;

                StringBuilder actionSb = new StringBuilder();
                // Names are collected before DeleteByIds because the log entry needs them. If
                // FindById returns null for an id, .Name throws, and an empty list makes Remove
                // throw, both before anything is deleted.
                foreach (string id in sendIds)
                {
                    actionSb.AppendFormat("\"{0}\",", sendService.FindById(id).Name);
                }
                actionSb.Remove(actionSb.Length - 1, 1);

                bool isOperateSuccess = sendService.DeleteByIds(sendIds);
                rm.First = isOperateSuccess;
                if (isOperateSuccess)
                {
                    sendService.AddActionLog(new ActionLogModel()
                    {
                        Actions = string.Format("{0}:{1}", Translate("Delete"), actionSb.ToString()),
                        Ip = ClientTool.GetIpAddress(),
                        Time = DateTime.Now,
                        Type = "sendLog",
                        Account = user.Id,
                        UserName = user.Name
                    });
                }
            }
            catch (Exception ex)
            {
                rm.First = false;
                rm.Fourth = ex.Message;
            }
            ResponseWrite(rm);
        }

        /// <summary>
        /// 同步LED屏节目到服务器
        /// </summary>
        void SynchronizeProgram(IList<LEDModel> leds)
        {
            string deviceId = "";
            foreach (LEDModel tempLed in leds)
            {
                // The second argument joins the model and communicatemode attributes with no
                // separator, so "yangbang" and "channeling" give "yangbangchanneling". The call is
                // made per screen through LEDTransitAsyn, and its outcome is not checked here.
                deviceId = tempLed.GetAttributeValueByName("model") + tempLed.GetAttributeValueByName("communicatemode");
                MediaServerTool.LEDTransitAsyn(2002, tempLed.DeviceId, deviceId);

            }
        }

        /// <summary>
        /// 根据Ids查询发送记录
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void FindByIds(HttpRequest request, HttpResponse response)
        {
            string idsJson = request.Params.Get("ids");
            ResponseModel rm = new ResponseModel();
            try
            {
                List<string> sendIds = JsonHelper.DeserializeObject<List<string>>(idsJson);
                LEDSendService sendService = ServiceManager.GetByType(typeof(LEDSendService)) as LEDSendService;
                // The whole id list goes to the list overload of FindById, and the result is
                // placed in Second as returned.
                rm.Second = sendService.FindById(sendIds);
                rm.First = true;
            }
            catch (Exception ex)
            {
                rm.First = false;
                rm.Fourth = ex.Message;
            }
            ResponseWrite(rm);
        }

        /// <summary>
        /// 将节目数据导出为CSV文件
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void Export(HttpRequest request, HttpResponse response)
        {
            string downLoad = request.Params.Get("downLoad");

            // Export runs as two requests: without downLoad it writes the CSV and returns a link,
            // and that link's downLoad value brings the second request here to stream the file.
            if (string.IsNullOrEmpty(downLoad))
            {
                // startDate and endDate must parse as dates, and the parsing sits outside any try,
                // so a missing or bad value throws out of Process. The dates only name the file,
                // "yyyy-MM-dd ~ yyyy-MM-dd.csv"; the rows come from jsonExportData.
                DateTime startTime = DateTime.Parse(request.Params.Get("startDate"));
                DateTime endTime = DateTime.Parse(request.Params.Get("endDate"));
                string fileName = startTime.ToString("yyyy-MM-dd").Replace("/", "-") + " ~ "
                + endTime.ToString("yyyy-MM-dd").Replace("/", "-") + ".csv";
                string jsonExportData = request.Params.Get("jsonExportData");
                // Each export gets its own folder named by the current time down to ten-millionths
                // of a second; if that folder already exists it is emptied and recreated, so the
                // file starts alone in it.
                string dirPath = "\\DownLoadTemp\\" + DateTime.Now.ToString("yyyy-MM-dd_HHmmss_fffffff");
                string dirWebPath = HttpContext.Current.Server.MapPath(dirPath.Replace("\\", "/")); //转换相对服务器路径
                string filePath = dirPath + "\\" + fileName;
                string filePathMap = HttpContext.Current.Server.MapPath(filePath.Replace("\\", "/")); //转换相对服务器路径
                if (!Directory.Exists(dirWebPath))
                {
                    Directory.CreateDirectory(dirWebPath);
                }
                else
                {
                    DeleteFolder(dirWebPath); //需要先清空指定文件夹内的内容，才能将其删除
                    Directory.CreateDirectory(dirWebPath);
                }

                ///新建csv文件
                StreamWriter sw = new StreamWriter(filePathMap, false, Encoding.GetEncoding("GB2312"));
                try
                {
                    string header = ""; //文件头
                    string line = ""; //写入CSV所有列标题
                    // Nine header columns, matching the nine fields each row writes in the same
                    // order.
                    header = header + Translate("batch") + ",";
                    header = header + Translate("Led Program Name") + ",";
                    header = header + Translate("Device Id") + ",";
                    header = header + Translate("leng") + ",";
                    header = header + Translate("send State") + ",";
                    header = header + Translate("check State") + ",";
                    header = header + Translate("send time") + ",";
                    header = header + Translate("Check Time") + ",";
                    header = header + Translate("Uncheck Time");
                    sw.WriteLine(header);
                    List<LEDSendModel> sendModels = JsonHelper.DeserializeObject<List<LEDSendModel>>(jsonExportData);
                    foreach (LEDSendModel sendModel in sendModels)
                    {
                        var sendState = Translate(sendModel.SendState);
                        var checkState = Translate(sendModel.CheckState);
                        // Only the program name is quoted when it contains a comma; the other
                        // fields go in as they are.
                        line = line + sendModel.Batch + ","; //添加批次号列
                        if (sendModel.Name.Contains(","))
                        {
                            sendModel.Name = AddQuotationMark(sendModel.Name); //节目名称中包含逗号，在csv中需要添加重音号
                        }
                        line = line + sendModel.Name + ","; //添加节目名称列
                        line = line + sendModel.DeviceId + ","; //添加屏幕编号列
                        line = line + sendModel.Len + ","; //添加节目时长
                        line = line + sendState + ","; //添加状态列
                        line = line + checkState + ","; //添加推送类型
                        // All three times use the yyyy-MM-dd HH:mm:ss format.
                        line = line + sendModel.SendTime.ToString("yyyy-MM-dd HH:mm:ss") + ","; //添加发送时间
                        line = line + sendModel.CheckTime.ToString("yyyy-MM-dd HH:mm:ss") + ","; //添加审核时间
                        line = line + sendModel.UncheckTime.ToString("yyyy-MM-dd HH:mm:ss"); //添加撤消审核时间
                        sw.WriteLine(line);
                        line = "";
                    }
                }
                finally
                {
                    // The finally closes the writer even when the JSON fails to parse; that
                    // exception still propagates after the file is closed.
                    if (sw != null)
                        sw.Dispose();
                }

                ResponseModel rsp = new ResponseModel();
                rsp.First = true;
                string path = filePath.Replace("\\", "/");  //替换反斜杠
                rsp.Second = "sw.aspx?responderId=ledProgramSend&action=export&downLoad=" + path;
                ResponseWrite(rsp);
            }
            else
            {
                string downLoadPath = downLoad.Replace("\\", "/");
                // Only paths under /DownLoadTemp/ without ".." are served; anything else returns
                // with no response body.
                if (!downLoadPath.StartsWith("/DownLoadTemp/", StringComparison.OrdinalIgnoreCase) || downLoadPath.Contains(".."))
                {
                    return;
                }
                string filePath = HttpContext.Current.Server.MapPath(downLoad.Replace("\\", "/")); //转换相对服务器路径
                if (File.Exists(filePath))
                {
                    FileInfo fi = new FileInfo(filePath);

                    response.Clear();
                    response.Buffer = true;
                    // The file name is URL-encoded with UTF-8 for the Content-Disposition header.
                    response.AppendHeader("Content-Disposition", "attachment;filename=" + HttpUtility.UrlEncode(fi.Name, System.Text.Encoding.UTF8));
                    response.WriteFile(fi.FullName);
                    response.Flush();
                    response.End();
                    response.Close();
                    if (!response.IsClientConnected)
                    {
                        string dirPath = Path.GetDirectoryName(filePath);
                        DeleteFolder(dirPath);
                    }
                }

            }
        }

        /// <summary>
        /// 确保被存储至CSV的字段中没有,这个符号，如果有，需要加上双引号
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        string AddQuotationMark(string str)
        {
            // Wraps the whole value in double quotes, so a,b becomes "a,b"; quotes already inside
            // the value are left as they are.
            string temp = '\"' + str + '\"';
            return temp;
        }

        /// <summary>
        /// 删除指定文件夹中的所有文件及其子文件夹，并删除文件夹本身
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private bool DeleteFolder(string path)
        {
            bool result = false;
            // A null or empty path counts as already deleted and returns true.
            if (string.IsNullOrEmpty(path))
            {
                result = true;
            }
            if (!result)
            {
                try
                {
                    //返回指定文件夹中文件和子目录的名称,用绝对路径表示
                    string[] directions = Directory.GetFileSystemEntries(path);
                    string tempPath = null;
                    for (int i = 0; i < directions.Length; i++)
                    {
                        tempPath = directions[i];
                        if (File.Exists(tempPath))
                        {
                            //文件存在则删除
                            File.Delete(tempPath);
                        }
                        else
                        {
                            //是文件夹递归删除文件
                            DeleteFolder(tempPath);
                        }
                    }
                    //移除文档及子文件夹
                    Directory.Delete(path, true);
                    result = true;
                }
                catch (Exception)
                {
                    // Any exception, such as a missing folder or a locked file, returns false; the
                    // callers in this class ignore the result.
                    return false;
                }
            }
            return result;
        }

        /// <summary>
        /// 将JSON字符串转成XML字符串
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        string JsonToXml(string json)
        {
            // The input must be a JSON object, since JObject.Parse throws on an array or invalid
            // text, which the caller's catch reports. The root is always named element.
            JObject j = JObject.Parse(json);

            XmlDocument xdoc = new XmlDocument();
            XmlNode root = xdoc.CreateElement("element");
            xdoc.AppendChild(root);

            Parse(j, root, xdoc);
            return root.OuterXml;
        }

        /// <summary>
        /// 解析JSON字符串
        /// </summary>
        /// <param name="j"></param>
        /// <param name="node"></param>
        /// <param name="doc"></param>
        void Parse(JObject j, XmlNode node, XmlDocument doc)
        {
            // Scalar values become attributes of node and arrays become repeated child elements;
            // nested objects that are not inside an array are skipped.
            foreach (var item in j)
            {
                if (item.Value is JValue)
                {
                    var attri = doc.CreateAttribute(item.Key);
                    attri.Value = item.Value.ToString();
                    // JSON booleans print as True or False in .NET, so they are lowered to true or
                    // false.
                    if (item.Value.Type == JTokenType.Boolean)
                        attri.Value = item.Value.ToString().ToLower();
                    node.Attributes.Append(attri);
                }
                else if (item.Value is JArray)
                {
                    string name = item.Key;
                    // The child name is the key minus its last character, so "items" yields <item>
                    // children; a one-letter key gives an empty name, which CreateElement rejects.
                    name = name.Substring(0, name.Length - 1);
                    JArray jarray = item.Value as JArray;
                    for (int i = 0; i < jarray.Count; i++)
                    {
                        XmlNode n = doc.CreateElement(name);
                        node.AppendChild(n);
                        // Each array entry is reparsed as an object, so an array of plain values
                        // such as [1,2] throws here.
                        JObject j2 = JObject.Parse(jarray[i].ToString());
                        Parse(j2, n, doc);
                    }
                }
            }
        }
    }
}
