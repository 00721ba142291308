/*
 * Serves the "program" API: Process reads the request's "command" parameter and dispatches to
 * handlers for programs, program categories, program scheduling to devices, and a sample flow that
 * uploads pictures, builds a picture program from them and schedules it. Each handler fills a
 * ResponseCode, with ErrorCode "0" on success or a failure code plus message, and writes it
 * through ResponseWrite. Services are fetched from ServiceManager by type on each call. Program
 * layouts arrive as JSON but are stored as XML: JsonToXml and XmlToJson, with their two recursive
 * Parse overloads, map JSON values to attributes and plural array keys to repeated child elements,
 * and map them back again.
 */
using Newtonsoft.Json.Linq;
using NLog;
using RendaDex.Media.Constant;
using RendaDex.Media.Model.API;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Serialization;
using RendaDex.Media.Service;
using RendaDex.Media.Web.BehindCode.Models;
using RendaDex.Media.Web.BehindCode.Responders;
using RendaDex.Media.Web.BehindCode.Utility;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;

namespace RendaDex.Media.Web.BehindCode.API.implement
{
    /// <summary>
    /// Implements IAPI under the id "program". Handlers take no state from the instance apart from
    /// picturepath, and they read the current HttpContext, so they only work while an ASP.NET
    /// request is being served.
    /// </summary>
    public class ProgramAPI : BaseAPI, IAPI
    {
        /// <summary>
        /// Virtual folder that the multi-file UploadFile maps to a physical directory. DeleteFile,
        /// the single-file UploadFile and the Path stored on resource records each use their own
        /// copy of the same literal, so they do not follow changes to this field.
        /// </summary>
        protected string picturepath = "/opt/resources/picture";
        #region IAPI 成员

        /// <summary>
        /// Fixed identifier for this API, exposed through IAPI.
        /// </summary>
        public string ID
        {
            get
            {
                return "program";
            }
        }

        /// <summary>
        /// Routes one request to exactly one handler. Because the handlers write the response
        /// themselves, nothing is returned here.
        /// </summary>
        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;

            // The command is lowercased, so "GetProgram" and "getprogram" match the same case. If
            // the parameter is missing, Get returns null and ToLower throws before any handler
            // runs.
            switch (request.Params.Get("command").ToLower())
            {
                case "getprogram":
                    GetProgram(request, response);
                    break;
                case "getprogramcontent":
                    GetProgramContent(request, response);
                    break;
                case "newprogram":
                    CreateProgram(request, response);
                    break;
                case "modifyprogram":
                    AlterProgram(request, response);
                    break;
                case "deleteprogram":
                    DeleteProgram(request, response);
                    break;
                case "findprogramcategory":
                    FindProgramCategory(request, response);
                    break;
                case "addprogramcategory":
                    AddProgramCategory(request, response);
                    break;
                case "modifyprogramcategory":
                    ModifyProgramCategory(request, response);
                    break;
                case "deleteprogramcategory":
                    DeleteProgramCategory(request, response);
                    break;
                //节目发布
                case "programsend":
                    ProgramSend(request, response);
                    break;
                // Upload, program creation and immediate scheduling happen in one request; see
                // SampleProgramSend.
                case "sampleprogramsend":
                    SampleProgramSend(request, response);
                    break;
                // Unknown commands are handed to the base class's CommandNotExist.
                default:
                    CommandNotExist();
                    break;

            }
        }

        #endregion

        /// <summary>
        /// Lists programs returned by FindByState(null, false) and projects each one into a
        /// ProgramAPIModel. Any exception, including a null service from the "as" cast, turns the
        /// whole result into error 600 with no Data.
        /// </summary>
        private void GetProgram(HttpRequest request, HttpResponse response)
        {
            ResponseCode rc = new ResponseCode();

            try
            {
                ProgramService service = ServiceManager.GetByType(typeof(ProgramService)) as ProgramService;
                IList<ProgramModel> models = service.FindByState(null, false);

                // ErrorCode is set before the loop. If a mapping step throws, the catch overwrites
                // it with 600.
                rc.ErrorCode = "0";

                List<ProgramAPIModel> modelarray = new List<ProgramAPIModel>();
                foreach (ProgramModel model in models)
                {
                    ProgramAPIModel apimodel = new ProgramAPIModel();
                    apimodel.Id = model.Id;
                    apimodel.Name = model.Name;
                    // DateTime.ToString uses the server's current culture, so the text format of
                    // these timestamps depends on server settings.
                    apimodel.CreateTime = model.CreateTime.ToString();
                    apimodel.ModifyTime = model.ModifyTime.ToString();
                    apimodel.CreateUserId = model.CreateUserId;
                    apimodel.ModifyUserId = model.ModifyUserId;
                    // Only this list projection copies State. The create and modify responses
                    // below leave it unset.
                    apimodel.State = model.State;
                    apimodel.CategoryId = model.CategoryId;
                    apimodel.CategoryName = model.CategoryName;

                    modelarray.Add(apimodel);
                }

                rc.Data = modelarray;
            }
            catch
            {
                rc.ErrorCode = "600";
                rc.ErrorMsg = "failed to get program";
            }

            ResponseWrite(rc);
        }

        /// <summary>
        /// Returns a program's stored layout as JSON text. A missing or empty programId gives 601.
        /// An unknown id makes FindByID's result null, the Xml access then throws, and the catch
        /// reports 602.
        /// </summary>
        private void GetProgramContent(HttpRequest request, HttpResponse response)
        {
            ResponseCode rc = new ResponseCode();

            string programId = request.Params.Get("programId");

            if (string.IsNullOrEmpty(programId))
            {
                rc.ErrorCode = "601";
                rc.ErrorMsg = "programId is null";
                ResponseWrite(rc);
            }
            else
            {
                try
                {
                    ProgramService service = ServiceManager.GetByType(typeof(ProgramService)) as ProgramService;
                    ProgramModel program = service.FindByID(programId);

                    rc.ErrorCode = "0";
                    // Data holds the string from XmlToJson. Every attribute comes back as a JSON
                    // string, so width="1024" is returned as "width": "1024".
                    rc.Data = XmlToJson(program.Xml);
                }
                catch
                {
                    rc.ErrorCode = "602";
                    rc.ErrorMsg = "failed to get program content";
                }

                ResponseWrite(rc);
            }
        }

        //新增节目
        public void CreateProgram(HttpRequest request, HttpResponse response)
        {
            // Creates a program from the programData parameter, a JSON ProgramModel whose Json
            // field carries the layout as JSON text. The layout is converted to XML for storage.
            // The record is then re-read by its new id, so the response reflects what was actually
            // stored. Codes: 603 missing parameter, 605 JSON format error, 604 any other failure.
            ResponseCode rc = new ResponseCode();

            string programData = request.Params.Get("programData");

            if (string.IsNullOrEmpty(programData))
            {
                rc.ErrorCode = "603";
                rc.ErrorMsg = "programData is null";
                ResponseWrite(rc);
            }
            else
            {
                try
                {
                    ProgramModel model = JsonHelper.DeserializeObject<ProgramModel>(programData);
                    // JsonToXml parses model.Json with JObject.Parse. A malformed layout therefore
                    // fails here and is reported through the same 605 branch as a malformed
                    // programData.
                    model.Xml = JsonToXml(model.Json);
                    // Both timestamps come from the server and replace any values the client sent,
                    // and the chained assignment makes them identical.
                    model.CreateTime = model.ModifyTime = DateTime.Now;

                    ProgramService service = ServiceManager.GetByType(typeof(ProgramService)) as ProgramService;
                    string id = service.Add(model);

                    // Cleared so that an empty id from Add leads to 604 instead of returning the
                    // unsaved input object.
                    model = null;
                    if (!string.IsNullOrEmpty(id))
                        model = service.FindByID(id);

                    if (null != model)
                    {
                        ProgramAPIModel apimodel = new ProgramAPIModel();
                        apimodel.Id = model.Id;
                        apimodel.Name = model.Name;
                        apimodel.CreateTime = model.CreateTime.ToString();
                        apimodel.ModifyTime = model.ModifyTime.ToString();
                        apimodel.CreateUserId = model.CreateUserId;
                        apimodel.ModifyUserId = model.ModifyUserId;
                        apimodel.CategoryId = model.CategoryId;
                        apimodel.CategoryName = model.CategoryName;

                        rc.ErrorCode = "0";
                        rc.Data = apimodel;
                    }
                    else
                    {
                        rc.ErrorCode = "604";
                        rc.ErrorMsg = "failed to create program";
                    }
                }
                catch (Exception ex)
                {
                    // Exception.Source defaults to the name of the assembly that threw, so this
                    // branch catches errors raised inside that Json.NET build: deserialization
                    // here and JObject.Parse inside JsonToXml. Other exceptions fall to 604.
                    if (ex.Source == "Newtonsoft.Json.Net35")
                    {
                        rc.ErrorCode = "605";
                        rc.ErrorMsg = "format error,param=programData";
                    }
                    else
                    {
                        rc.ErrorCode = "604";
                        rc.ErrorMsg = "failed to create program";
                    }
                }

                ResponseWrite(rc);
            }
        }

        //编辑节目
        private void AlterProgram(HttpRequest request, HttpResponse response)
        {
            // Updates only the layout of an existing program. From the posted data, only Id and
            // Json are used: the stored record is reloaded, and only its Xml and ModifyTime
            // change, so a posted name or category is ignored. Codes: 606 missing parameter, 608
            // unknown id, 607 update failure, 609 JSON format error.
            ResponseCode rc = new ResponseCode();

            string programData = request.Params.Get("programData");

            if (string.IsNullOrEmpty(programData))
            {
                rc.ErrorCode = "606";
                rc.ErrorMsg = "programData is null";
                ResponseWrite(rc);
            }
            else
            {
                try
                {
                    ProgramModel model = JsonHelper.DeserializeObject<ProgramModel>(programData);
                    // The conversion runs before the lookup, so a malformed layout gives 609 even
                    // when the id does not exist.
                    string xml = JsonToXml(model.Json);
                    string programId = model.Id;

                    ProgramService service = ServiceManager.GetByType(typeof(ProgramService)) as ProgramService;
                    model = null;
                    model = service.FindByID(programId);

                    if (null != model)
                    {
                        model.Xml = xml;
                        model.ModifyTime = DateTime.Now;

                        // Modify reports success as a bool. A false result is answered with 607
                        // without re-reading the record.
                        bool success = service.Modify(model);

                        if (success)
                        {
                            ProgramAPIModel apimodel = new ProgramAPIModel();
                            apimodel.Id = model.Id;
                            apimodel.Name = model.Name;
                            apimodel.CreateTime = model.CreateTime.ToString();
                            apimodel.ModifyTime = model.ModifyTime.ToString();
                            apimodel.CreateUserId = model.CreateUserId;
                            apimodel.ModifyUserId = model.ModifyUserId;
                            apimodel.CategoryId = model.CategoryId;
                            apimodel.CategoryName = model.CategoryName;

                            rc.ErrorCode = "0";
                            rc.Data = apimodel;
                        }
                        else
                        {
                            rc.ErrorCode = "607";
                            rc.ErrorMsg = "failed to update program";
                        }
                    }
                    else
                    {
                        rc.ErrorCode = "608";
                        rc.ErrorMsg = "failed to find this program id";
                    }
                }
                catch (Exception ex)
                {
                    if (ex.Source == "Newtonsoft.Json.Net35")
                    {
                        rc.ErrorCode = "609";
                        rc.ErrorMsg = "format error,param:programData";
                    }
                    else
                    {
                        rc.ErrorCode = "607";
                        rc.ErrorMsg = "failed to update program";
                    }
                }

                ResponseWrite(rc);
            }

        }

        //删除节目
        private void DeleteProgram(HttpRequest request, HttpResponse response)
        {
            // Deletes several programs in one call. The ids parameter must be a JSON array of
            // strings, for example ["a1","b2"]. A value that is not such an array raises a
            // Json.NET error and gives 612. DeleteByIDSet returning false, or any other exception,
            // gives 611.
            ResponseCode rc = new ResponseCode();

            string programIds = request.Params.Get("ids");

            if (string.IsNullOrEmpty(programIds))
            {
                rc.ErrorCode = "610";
                rc.ErrorMsg = "ids is null";
                ResponseWrite(rc);
            }
            else
            {
                try
                {
                    List<string> ids = JsonHelper.DeserializeObject<List<string>>(programIds);

                    ProgramService service = ServiceManager.GetByType(typeof(ProgramService)) as ProgramService;
                    bool success = service.DeleteByIDSet(ids);

                    if (success)
                    {
                        rc.ErrorCode = "0";
                    }
                    else
                    {
                        rc.ErrorCode = "611";
                        rc.ErrorMsg = "failed to delete program";
                    }
                }
                catch (Exception ex)
                {
                    if (ex.Source == "Newtonsoft.Json.Net35")
                    {
                        rc.ErrorCode = "612";
                        rc.ErrorMsg = "format error,param=ids";
                    }
                    else
                    {
                        rc.ErrorCode = "611";
                        rc.ErrorMsg = "failed to delete program";
                    }
                }

                ResponseWrite(rc);
            }

        }

        //获取节目分类_0927
        private void FindProgramCategory(HttpRequest request, HttpResponse response)
        {
            // Lists the categories whose type is "program" and returns only their Id and Name. Any
            // exception gives 613.
            ResponseCode rc = new ResponseCode();
            try
            {
                CategoryService service = ServiceManager.GetByType(typeof(CategoryService)) as CategoryService;
                IList<CategoryModel> models = service.FindByType("program");

                List<CategoryAPIModel> list = new List<CategoryAPIModel>();
                foreach (CategoryModel model in models)
                {
                    CategoryAPIModel apimodel = new CategoryAPIModel();
                    apimodel.Id = model.Id;
                    apimodel.Name = model.Name;

                    list.Add(apimodel);
                }

                rc.ErrorCode = "0";
                rc.Data = list;
            }
            catch
            {
                rc.ErrorCode = "613";
                rc.ErrorMsg = "failed to get find program category";
            }

            ResponseWrite(rc);
        }

        //新建节目分类_0997
        private void AddProgramCategory(HttpRequest request, HttpResponse response)
        {
            // Creates a category of type "program" from the name parameter, then reloads it by the
            // returned id. 614 means the name is missing. 615 means the category was saved but
            // could not be read back. 616 means Add returned no id or threw.
            ResponseCode rc = new ResponseCode();

            string name = request.Params.Get("name");

            if (string.IsNullOrEmpty(name))
            {
                rc.ErrorCode = "614";
                rc.ErrorMsg = "name is null";
                ResponseWrite(rc);
            }
            else
            {
                try
                {
                    CategoryModel model = new CategoryModel();
                    model.Name = name;
                    model.Type = "program";

                    CategoryService service = ServiceManager.GetByType(typeof(CategoryService)) as CategoryService;
                    string id = service.Add(model);

                    if (!string.IsNullOrEmpty(id))
                    {
                        model = service.FindById(id);

                        if (null != model)
                        {
                            CategoryAPIModel apimodel = new CategoryAPIModel();
                            apimodel.Id = model.Id;
                            apimodel.Name = model.Name;

                            rc.ErrorCode = "0";
                            rc.Data = apimodel;
                        }
                        else
                        {
                            rc.ErrorCode = "615";
                            rc.ErrorMsg = "failed to return new category data";
                        }
                    }
                    else
                    {
                        rc.ErrorCode = "616";
                        rc.ErrorMsg = "failed to add program category";
                    }
                }
                catch
                {
                    rc.ErrorCode = "616";
                    rc.ErrorMsg = "failed to add program category";
                }

                ResponseWrite(rc);
            }
        }

        //编辑节目分类_0997
        private void ModifyProgramCategory(HttpRequest request, HttpResponse response)
        {
            // Renames a category. Both id and name are required (617). The model passed to Modify
            // carries only Id, Name and the type "program". After a successful Modify the record
            // is re-read: 618 if it cannot be found, 619 if Modify fails or throws.
            ResponseCode rc = new ResponseCode();

            string name = request.Params.Get("name");
            string id = request.Params.Get("id");

            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(id))
            {
                rc.ErrorCode = "617";
                rc.ErrorMsg = "id or name is null";
                ResponseWrite(rc);
            }
            else
            {
                try
                {
                    CategoryModel model = new CategoryModel();
                    model.Name = name;
                    model.Type = "program";
                    model.Id = id;

                    CategoryService service = ServiceManager.GetByType(typeof(CategoryService)) as CategoryService;
                    bool success = service.Modify(model);

                    if (success)
                    {
                        model = service.FindById(id);

                        if (null != model)
                        {
                            CategoryAPIModel apimodel = new CategoryAPIModel();
                            apimodel.Id = model.Id;
                            apimodel.Name = model.Name;

                            rc.ErrorCode = "0";
                            rc.Data = apimodel;
                        }
                        else
                        {
                            rc.ErrorCode = "618";
                            rc.ErrorMsg = "failed to return new category data";
                        }
                    }
                    else
                    {
                        rc.ErrorCode = "619";
                        rc.ErrorMsg = "failed to modify program category";
                    }
                }
                catch
                {
                    rc.ErrorCode = "619";
                    rc.ErrorMsg = "failed to modify program category";
                }

                ResponseWrite(rc);
            }
        }

        //删除节目分类_0997
        private void DeleteProgramCategory(HttpRequest request, HttpResponse response)
        {
            // Deletes one category, passing the type "program" along with the id. Both a false
            // result and an exception map to 621.
            ResponseCode rc = new ResponseCode();

            string id = request.Params.Get("id");

            if (string.IsNullOrEmpty(id))
            {
                rc.ErrorCode = "620";
                rc.ErrorMsg = "id is null";
                ResponseWrite(rc);
            }
            else
            {
                try
                {
                    CategoryService service = ServiceManager.GetByType(typeof(CategoryService)) as CategoryService;
                    bool success = service.Delete(id, "program");

                    if (success)
                        rc.ErrorCode = "0";
                    else
                    {
                        rc.ErrorCode = "621";
                        rc.ErrorMsg = "failed to delete program category";
                    }

                }
                catch
                {
                    rc.ErrorCode = "621";
                    rc.ErrorMsg = "failed to delete program category";
                }

                ResponseWrite(rc);
            }
        }

        //节目发布计划_1013
        private void ProgramSend(HttpRequest request, HttpResponse response)
        {
            // Stores schedule entries, each a ProgramSendModel, from the JSON array in data. Every
            // entry is validated first; the first invalid entry answers 627 or 628 and returns
            // before anything is stored, because RangeAdd runs after the loop. When autoCheck is
            // true, entries are stored as checked and the affected online devices are synchronized
            // at once. When RangeAdd returns false, nothing here sets ErrorCode or ErrorMsg, so
            // the response carries ResponseCode's defaults.
            ResponseCode rc = new ResponseCode();

            string data = request.Params.Get("data");
            string autoCheck = request.Params.Get("autoCheck");

            if (string.IsNullOrEmpty(data) || string.IsNullOrEmpty(autoCheck))
            {
                rc.ErrorCode = "622";
                rc.ErrorMsg = "data or autoCheck is null";
                ResponseWrite(rc);
            }
            else if (autoCheck.ToLower() != "true" && autoCheck.ToLower() != "false")
            {
                rc.ErrorCode = "623";
                rc.ErrorMsg = "format error,params=autoCheck";
                ResponseWrite(rc);
            }
            else
            {
                // bool.Parse is case-insensitive, so every value that passed the check above
                // parses without error.
                bool auto = bool.Parse(autoCheck);
                // One timestamp is shared by all entries, so SendTime and CheckTime are equal
                // across the whole batch.
                DateTime datetimenow = DateTime.Now;

                try
                {
                    List<string> deviceIdSet = new List<string>();
                    List<ProgramSendModel> models = JsonHelper.DeserializeObject<List<ProgramSendModel>>(data);

                    foreach (ProgramSendModel model in models)
                    {
                        if (string.IsNullOrEmpty(model.ProgramId)
                            || string.IsNullOrEmpty(model.DeviceId)
                            || string.IsNullOrEmpty(model.BeginTime.ToString())
                            || string.IsNullOrEmpty(model.EndTime.ToString()))
                        {
                            rc.ErrorCode = "627";
                            rc.ErrorMsg = "programId or deviceId or beginTime or endTime is null";
                            ResponseWrite(rc);
                            return;
                        }

                        // Begin and end must fall on the same calendar day. For example, an entry
                        // from 22:00 to 02:00 the next day gives different short date strings and
                        // is rejected with 628.
                        if (model.BeginTime.ToShortDateString() != model.EndTime.ToShortDateString())
                        {
                            rc.ErrorCode = "628";
                            rc.ErrorMsg = "begin date must be equal to the end date";
                            ResponseWrite(rc);
                            return;
                        }

                        // Server-controlled fields are reset on each entry, overriding anything
                        // the client sent. DateTime.MinValue marks check, uncheck and cancel as
                        // not yet having happened.
                        model.SendState = "unsent";
                        model.CheckState = "unchecked";
                        model.Type = "normal";
                        model.CheckUserId = string.Empty;
                        model.UncheckUserId = string.Empty;
                        model.CancelUserId = string.Empty;
                        model.SendTime = datetimenow;
                        model.CheckTime = DateTime.MinValue;
                        model.UncheckTime = DateTime.MinValue;
                        model.CancelTime = DateTime.MinValue;

                        // Auto-check marks the entry as checked at once, stamped with the shared
                        // batch time.
                        if (auto)
                        {
                            model.CheckState = "checked";
                            model.CheckTime = datetimenow;
                        }

                        // Collects each device once, so a device listed in several entries is
                        // synchronized only once.
                        if (!deviceIdSet.Contains(model.DeviceId))
                            deviceIdSet.Add(model.DeviceId);
                    }

                    ProgramSendService service = ServiceManager.GetByType(typeof(ProgramSendService)) as ProgramSendService;
                    bool success = service.RangeAdd(models);

                    if (success)
                        rc.ErrorCode = "0";

                    // Synchronization only happens for auto-checked batches that were saved.
                    // Unchecked entries are stored and left for later.
                    if (success && auto)
                    {
                        try
                        {
                            // Its own try/catch means the entries are already stored when this
                            // fails. The caller then sees 624 rather than 626, and the saved
                            // entries remain.
                            SynchronizeProgram(deviceIdSet);
                        }
                        catch
                        {
                            rc.ErrorCode = "624";
                            rc.ErrorMsg = "programs failed to send to players";
                        }
                    }

                }
                catch (Exception ex)
                {
                    // A malformed data array shows up here as a Json.NET error (625). Service
                    // failures and other exceptions give 626.
                    if (ex.Source == "Newtonsoft.Json.Net35")
                    {
                        rc.ErrorCode = "625";
                        rc.ErrorMsg = "format error,param=data";
                    }
                    else
                    {
                        rc.ErrorCode = "626";
                        rc.ErrorMsg = "failed to send programs";
                    }
                }

                ResponseWrite(rc);
            }
        }

        /// <summary>
        /// 立即同步节目
        /// </summary>
        /// <param name="deviceIdSet"></param>
        private void SynchronizeProgram(List<string> deviceIdSet)
        {
            //只同步在线的终端
            List<string> players = MediaServerTool.GetOnlinePlayers();
            // Narrows the caller's device list to devices that MediaServerTool currently reports
            // as online, then asks it to synchronize them. The caller's list is modified in place:
            // with [A, B, C] requested and [B, X] online, the list becomes [B]. The order after
            // AddRange follows HashSet enumeration, not the input order.
            HashSet<string> onlineSets = new HashSet<string>();
            foreach (string deviceId in deviceIdSet)
            {
                if (players.Contains(deviceId)) onlineSets.Add(deviceId);
            }
            deviceIdSet.Clear();
            deviceIdSet.AddRange(onlineSets);
            MediaServerTool.SynchronizeProgram(deviceIdSet);
        }

        #region 案例节目下发
        private static readonly string pictureProgramXml = "";
        /// <summary>
        /// Logger used by SampleProgramSend to record caught exceptions at Debug level.
        /// </summary>
        private static Logger nlog = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Runs three steps in order: upload the posted pictures, build one picture program from
        /// them, then schedule it for today on the listed devices with auto-check and immediate
        /// sync. Failures here use the string "error" as ErrorCode rather than a numeric code. The
        /// deviceIds JSON array is parsed before any file is written, so a malformed list fails
        /// without touching disk.
        /// </summary>
        private void SampleProgramSend(HttpRequest request, HttpResponse response)
        {
            ResponseCode rc = new ResponseCode();

            string deviceIds = request.Params.Get("deviceIds");

            if (string.IsNullOrEmpty(deviceIds))
            {
                rc.ErrorCode = "error";
                rc.ErrorMsg = "deviceIds is null";
                ResponseWrite(rc);
            }
            else
            {
                try
                {
                    List<string> deviceIdSet = JsonHelper.DeserializeObject<List<string>>(deviceIds);

                    //1.图片文件上传
                    List<ResourceModel> files = UploadFile(request, rc);
                    // UploadFile may already have set 500 and a message for rejected files.
                    // Processing continues as long as at least one picture was accepted.
                    if (files == null || files.Count == 0)
                    {
                        rc.ErrorCode = "error";
                        rc.ErrorMsg = "failed to upload";
                        ResponseWrite(rc);
                        return;
                    }
                    //2.新建节目
                    ProgramModel programModel = CreatePictureProgram(files);
                    if (programModel == null)
                    {
                        rc.ErrorCode = "error";
                        rc.ErrorMsg = "failed to create program";
                        ResponseWrite(rc);
                        return;
                    }
                    //3.下发至终端
                    if (SendProgram(programModel.Id, deviceIdSet))
                    {
                        rc.ErrorCode = "0";
                    }
                }
                catch (Exception ex)
                {
                    // A message already set by UploadFile is kept, so it is not replaced by the
                    // exception text. Exceptions from image decoding in ConvertCMYK also arrive
                    // here.
                    if (string.IsNullOrEmpty(rc.ErrorMsg))
                    {
                        rc.ErrorCode = ex.GetType().FullName;
                        rc.ErrorMsg = ex.Message;
                    }
                    nlog.Debug(ex);
                }
                ResponseWrite(rc);
            }
        }

        /// <summary>
        /// 删除图片文件
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="rc"></param>
        /// <returns></returns>
        private bool DeleteFile(string fileName, ref ResponseCode rc)
        {
            // Removes a stored picture by bare file name. The virtual folder is mapped to a
            // physical path. Only if the file exists are the resource record deleted through
            // ResourceService, then the file, then its ".hash" sidecar file. It returns true only
            // when a file was found; otherwise nothing is touched.
            if (!string.IsNullOrEmpty(fileName))
            {
                string destPath = "/opt/resources/picture";

                string destPathfull = HttpContext.Current.Server.MapPath(destPath);

                string destfile = Path.Combine(destPathfull, fileName);
                if (File.Exists(destfile))
                {
                    //  删除图片素材
                    ResourceService service1 = ServiceManager.GetByType(typeof(ResourceService)) as ResourceService;
                    service1.Delete(fileName);


                    File.Delete(destfile);
                    if (File.Exists(destfile + ".hash"))
                    {
                        File.Delete(destfile + ".hash");
                    }
                    return true;
                }

            }
            return false;
        }

        /// <summary>
        /// 上传图片文件
        /// </summary>
        /// <param name="request"></param>
        /// <param name="rc"></param>
        /// <returns></returns>
        private List<ResourceModel> UploadFile(HttpRequest request, ResponseCode rc)
        {
            // Saves every posted file whose name has a picture extension and returns their
            // resource models. Names are URL-decoded, stripped of any directory part and filtered.
            // A same-named file already on disk is replaced along with its resource record and
            // ".hash" file. Rejected files are not saved; each adds a line to a message that is
            // reported as error 500 in rc. The returned list may still contain the accepted files.
            StringBuilder failmsg = new StringBuilder();
            List<ResourceModel> list = new List<ResourceModel>();
            HttpFileCollection files = request.Files;
            string username = string.Empty;
            string destPath = HttpContext.Current.Server.MapPath(picturepath);

            ResourceService service1 = ServiceManager.GetByType(typeof(ResourceService)) as ResourceService;
            for (int i = 0; i < files.Count; i++)
            {
                HttpPostedFile file = files[i];

                // GetFileName keeps only the last path segment, so a client name like "dir/a.jpg"
                // becomes "a.jpg" before filtering.
                string filename = Path.GetFileName(HttpUtility.UrlDecode(file.FileName));
                filename = FilterBadNameCharacter(filename);

                //如果文件存在就删除旧的,
                string destfile = Path.Combine(destPath, filename);

                if (File.Exists(destfile))
                {
                    // 删除图片素材
                    service1.Delete(filename);

                    File.Delete(destfile);
                    if (File.Exists(destfile + ".hash"))
                    {
                        File.Delete(destfile + ".hash");
                    }
                }
                // The resource record stores the virtual path, not the physical destfile.
                // SaveResource later uses this Path to find existing records.
                string path = Path.Combine("/opt/resources/picture", filename);
                ResourceModel model = NewResourceModel(path, 0L, username, string.Empty, (decimal)0);
                if (IsPictureFile(filename))
                {
                    file.SaveAs(destfile);  //保存文件到服务器

                    // Size is taken from the uploaded stream's length, not from the file on disk.
                    // The file on disk may be rewritten afterwards by ConvertCMYK.
                    model.Size = file.InputStream.Length;
                    model.Category = "picture";

                    //单独处理分辨率有点大的图片
                    ConvertCMYK(destfile);
                    //正常上传都是已审批的
                    model.State = 1;
                    // Upserts the record by Path, so uploading the same name again updates the
                    // existing record instead of adding a second one.
                    SaveResource(model);
                    list.Add(model);

                }
                else
                {
                    // Each rejected file adds one line: the translated "cantfindfile" text, a
                    // space, then the mapped physical path.
                    failmsg.AppendFormat("{1} {0}\n", destfile, Translate("cantfindfile"));
                }

            }
            // The 500 code is set whenever any file was rejected, even if others succeeded.
            // SampleProgramSend may later overwrite the code but keeps this message.
            if (failmsg.Length > 0)
            {
                rc.ErrorCode = "500";
                rc.ErrorMsg = failmsg.ToString();
            }
            return list;
        }

        /// <summary>
        /// 上传单张图片
        /// </summary>
        /// <param name="request"></param>
        /// <param name="fileName"></param>
        /// <param name="rc"></param>
        /// <returns></returns>
        private bool UploadFile(HttpRequest request, out string fileName, ref ResponseCode rc)
        {
            // Handles only the first posted file: every branch inside the loop either returns or
            // breaks. fileName is set to "/opt/resources/picture/<name>" before any checks, so it
            // holds that path even when the method returns false. The method returns true only
            // after a picture was saved, converted and recorded.
            fileName = "";
            HttpFileCollection files = request.Files;
            string username = string.Empty;

            for (int i = 0; i < files.Count; i++)
            {
                HttpPostedFile file = files[i];

                string filename = Path.GetFileName(HttpUtility.UrlDecode(file.FileName));

                filename = FilterBadNameCharacter(filename);

                //如果文件存在就删除旧的,
                DeleteFile(filename, ref rc);

                string destPath = "/opt/resources/picture";

                string path = destPath + "/" + filename;

                fileName = path;

                ResourceModel model = NewResourceModel(path, 0L, username, string.Empty, (decimal)0);

                string destPathfull = HttpContext.Current.Server.MapPath(destPath);

                // A missing target directory gives 550, with the file name in Data.
                if (Directory.Exists(destPathfull))
                {
                    string destfile = Path.Combine(destPathfull, filename);
                    if (!File.Exists(destfile))
                    {
                        try
                        {
                            // The test runs on the full path, but the regex is anchored at the
                            // end, so only the extension matters, just as with a bare name.
                            if (IsPictureFile(destfile))
                            {
                                file.SaveAs(destfile);  //保存文件到服务器

                                // Here the size is read from the saved file on disk, through
                                // GetFileLength, which returns 0 if the file cannot be opened.
                                model.Size = GetFileLength(destfile);
                                model.Category = "picture";

                                //单独处理分辨率有点大的图片
                                ConvertCMYK(destfile);

                                //正常上传都是已审批的
                                model.State = 1;
                                SaveResource(model);
                                return true;

                            }
                            else
                            {
                                rc.ErrorCode = "error";
                                rc.ErrorMsg = "file type error";
                                return false;
                            }
                        }
                        catch (Exception)
                        {
                            // Any failure while saving, converting or recording gives 560, with
                            // the file name in Data.
                            rc.ErrorCode = "560";
                            rc.ErrorMsg = Translate("the system is abnormal");
                            rc.Data = filename;
                            break;
                        }
                    }

                }
                else
                {
                    rc.ErrorCode = "550";
                    rc.ErrorMsg = Translate("the folder not exist");
                    rc.Data = filename;
                    break;
                }
                break;
            }
            return false;
        }

        /// <summary>
        /// 创建一个Picture类型节目
        /// </summary>
        /// <param name="files">图片资源列表</param>
        /// <returns></returns>
        private ProgramModel CreatePictureProgram(List<ResourceModel> files)
        {
            // Builds and stores a program that shows the given pictures full-screen in turn. An
            // empty or null list throws ArgumentNullException. The name carries the UtcNow tick
            // count, for example "sampleprogramsend_638000000000000000", which keeps names
            // distinct across calls made at different ticks. It returns the stored record, or null
            // when Add returns no id.
            if (files == null || files.Count == 0) throw new ArgumentNullException("files");
            DateTime tm = DateTime.UtcNow;
            ProgramModel model = new ProgramModel();
            model.Name = string.Format("sampleprogramsend_{0}", tm.Ticks);
            model.State = "n";
            model.CategoryId = "";
            object[] apictures = new object[files.Count];
            int index = 0;
            foreach (ResourceModel item in files)
            {
                // One slide per resource: its stored virtual path, a random transition, a length
                // of "10", and the resource id. The slides keep the order of the list.
                apictures[index] = new
                {
                    src = item.Path,
                    animation = "random",
                    len = "10",
                    resourceID = item.Id
                };
                index++;
            }
            // A 1024x768 absolute-layout container holding a single picture element that covers it
            // fully, with a length of "3600", carrying all the slides as its items.
            object obj = new
            {
                type = "container",
                layout = "absolute",
                width = 1024,
                height = 768,
                elements = new object[]{
                    new{
                        id = Guid.NewGuid().ToString(),
                        type="picture",
                        len="3600",
                        left=0,
                        top=0,
                        width=1024,
                        height=768,
                        times=1,
                        name="picture-0",
                        resolution = "640*360",
                        items=apictures
                    }
                }
            };
            // Only Xml is set; the Json field stays empty. JsonToXml turns "elements" and "items"
            // into child elements named "element" and "item", giving <element type="container"
            // ...><element type="picture" ...><item src="..." .../></element></element>.
            model.Xml = JsonToXml(JsonHelper.SerializeObject(obj));
            model.CreateTime = model.ModifyTime = DateTime.Now;

            ProgramService service = ServiceManager.GetByType(typeof(ProgramService)) as ProgramService;
            string programId = service.Add(model);
            model = null;
            if (!string.IsNullOrEmpty(programId))
                model = service.FindByID(programId);
            return model;
        }

        /// <summary>
        /// 创建一个Picture类型节目
        /// </summary>
        /// <param name="fileName">绝对路径</param>
        /// <param name="programId">节目ID</param>
        /// <param name="rc"></param>
        /// <returns></returns>
        private bool CreateProgram(string fileName, out string programId, ref ResponseCode rc)
        {
            // Creates a program whose empty 1024x768 container uses fileName as its background. It
            // uses the same JSON-then-XML path and the same error codes as the HTTP CreateProgram
            // handler. It returns true and sets programId only when the stored record can be read
            // back; otherwise rc carries 604 or 605.
            DateTime datetimenow = DateTime.Now;
            programId = "";
            // The layout is embedded as an escaped JSON string in the json property, as
            // CreateProgram expects from clients. fileName is spliced in without JSON escaping, so
            // a quote or backslash in it makes the text unparseable and leads to the 605 branch.
            string programData = "{\"name\":\"NewProgram_" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\",\"state\":\"n\",\"categoryId\":\"\",\"json\":\"{\\\"id\\\":\\\"" + System.Guid.NewGuid().ToString() + "\\\",\\\"type\\\":\\\"container\\\",\\\"layout\\\":\\\"absolute\\\",\\\"width\\\":1024,\\\"height\\\":768,\\\"elements\\\":[],\\\"background\\\":\\\"" + fileName + "\\\"}\"}";
            try
            {
                ProgramModel model = JsonHelper.DeserializeObject<ProgramModel>(programData);
                model.Xml = JsonToXml(model.Json);
                model.CreateTime = model.ModifyTime = DateTime.Now;

                ProgramService service = ServiceManager.GetByType(typeof(ProgramService)) as ProgramService;
                string id = service.Add(model);

                model = null;
                if (!string.IsNullOrEmpty(id))
                    model = service.FindByID(id);

                if (null != model)
                {
                    ProgramAPIModel apimodel = new ProgramAPIModel();
                    apimodel.Id = model.Id;
                    apimodel.Name = model.Name;
                    apimodel.CreateTime = model.CreateTime.ToString();
                    apimodel.ModifyTime = model.ModifyTime.ToString();
                    apimodel.CreateUserId = model.CreateUserId;
                    apimodel.ModifyUserId = model.ModifyUserId;
                    apimodel.CategoryId = model.CategoryId;
                    apimodel.CategoryName = model.CategoryName;

                    programId = id;
                    return true;
                }
                else
                {
                    rc.ErrorCode = "604";
                    rc.ErrorMsg = "failed to create program";
                }

            }
            catch (Exception ex)
            {
                if (ex.Source == "Newtonsoft.Json.Net35")
                {
                    rc.ErrorCode = "605";
                    rc.ErrorMsg = "format error,param=programData";
                }
                else
                {
                    rc.ErrorCode = "604";
                    rc.ErrorMsg = "failed to create program";
                }
            }

            return false;
        }

        /// <summary>
        /// 下发一个图片类型的节目 
        /// </summary>
        /// <param name="programId">节目编号</param>
        /// <param name="deviceIds">终端编号</param>
        /// <returns></returns>
        private bool SendProgram(string programId, List<string> deviceIds)
        {
            // Schedules one program on each listed device for the whole current day, from 00:00:00
            // to 23:59:59, with priority 0. auto is fixed to true, so every entry is stored as
            // checked and the online devices are synchronized at once. It returns true once
            // RangeAdd succeeds, even if synchronization threw. The local rc, including a 624, is
            // never returned.
            ResponseCode rc = new ResponseCode();

            bool auto = true;
            DateTime datetimenow = DateTime.Now;
            List<string> deviceIdSet = new List<string>();
            List<ProgramSendModel> models = new List<ProgramSendModel>();
            foreach (string deviceId in deviceIds)
            {
                ProgramSendModel model = new ProgramSendModel();
                model.DeviceId = deviceId;
                model.ProgramId = programId;
                model.Priority = 0;
                // Formatting today's date with a fixed time and parsing it back yields midnight of
                // the current day. The parse uses the server culture.
                model.BeginTime = DateTime.Parse(System.DateTime.Now.ToString("yyyy-MM-dd 00:00:00"));
                model.EndTime = DateTime.Parse(System.DateTime.Now.ToString("yyyy-MM-dd 23:59:59"));

                model.SendState = "unsent";
                model.CheckState = "unchecked";
                model.Type = "normal";
                model.CheckUserId = string.Empty;
                model.UncheckUserId = string.Empty;
                model.CancelUserId = string.Empty;
                model.SendTime = datetimenow;
                model.CheckTime = DateTime.MinValue;
                model.UncheckTime = DateTime.MinValue;
                model.CancelTime = DateTime.MinValue;
                // The entry is added to the list before the auto-check update, which still takes
                // effect because the list holds the same object.
                models.Add(model);
                if (auto)
                {
                    model.CheckState = "checked";
                    model.CheckTime = datetimenow;
                }

                // A device id listed twice yields two schedule entries but only one
                // synchronization target.
                if (!deviceIdSet.Contains(model.DeviceId))
                    deviceIdSet.Add(model.DeviceId);
            }

            ProgramSendService service = ServiceManager.GetByType(typeof(ProgramSendService)) as ProgramSendService;
            bool success = service.RangeAdd(models);

            if (success)
                rc.ErrorCode = "0";

            if (success && auto)
            {
                try
                {
                    SynchronizeProgram(deviceIdSet);
                }
                catch
                {
                    rc.ErrorCode = "624";
                    rc.ErrorMsg = "programs failed to send to players";
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// 过滤掉非法文件名，例如：包含(\/:*?"<>|)，有些编辑机中嵌入式会产生的路径问题
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private string FilterBadNameCharacter(string value)
        {
            // Removes every run of the listed punctuation, path characters and spaces, leaving
            // letters, digits, dots, hyphens and underscores. For example, "my photo (1).jpg"
            // becomes "myphoto1.jpg". Null or empty input returns an empty string.
            if (string.IsNullOrEmpty(value))
                return string.Empty;

            value = Regex.Replace(value, @"[`!@#$%^&*\(\)+=:;""'|\\<,>?/\[\]\{\} ]+", string.Empty);

            return value;
        }

        /// <summary>
        /// 判断文件名是否是图片文件
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private bool IsPictureFile(string fileName)
        {
            // Decides by the extension only, case-insensitively, and never inspects the content.
            // "a.JPG" passes; "a.jpg.txt" does not.
            return new Regex(@"\.(jpg|png|bmp|gif|ico|jpeg)$", RegexOptions.IgnoreCase).IsMatch(fileName);
        }

        /// <summary>
        /// 新建媒体资源对象
        /// </summary>
        /// <param name="file"></param>
        /// <param name="size"></param>
        /// <param name="category"></param>
        /// <param name="uname"></param>
        /// <param name="duration"></param>
        /// <returns></returns>
        private ResourceModel NewResourceModel(string file, long size, string category, string uname, decimal duration)
        {
            // Builds a new, unsaved resource with a fresh id from IDHelper.NewID. For
            // "/opt/resources/picture/a.png", Name is "a" and Extension is ".png", with the
            // leading dot. Hash starts empty and State starts at 0 until the caller changes it.
            return new ResourceModel()
            {
                Id = IDHelper.NewID(),
                Name = Path.GetFileNameWithoutExtension(file),
                Path = file,
                Size = size,
                Extension = Path.GetExtension(file),
                Category = category,
                Hash = "",
                ModifyTime = DateTime.Now,
                ModifyUser = uname,
                Duration = duration,
                State = 0
            };

        }

        /// <summary>
        /// 获取文件大小
        /// </summary>
        /// <param name="file">文件物理路径</param>
        /// <returns>返回文件大小</returns>
        private long GetFileLength(string file)
        {
            // Opens the file only to read its Length and returns 0 on any failure, such as a
            // missing file or denied access. Because it opens with FileAccess.Write, the process
            // needs write permission even for this read of the size.
            long fileSize = 0L;
            try
            {
                using (FileStream streamSource = new FileStream(file, FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
                {
                    fileSize = streamSource.Length;
                }
            }
            catch { }
            return fileSize;
        }

        /// <summary>
        /// 保存媒体资源对象
        /// </summary>
        /// <param name="model"></param>
        private void SaveResource(ResourceModel model)
        {
            // Inserts or updates a resource keyed by its Path. When a record with the same Path
            // exists, its Id is copied onto the model, so Update targets that record. A null model
            // is ignored.
            if (null == model) return;
            ResourceService service = ServiceManager.GetByType(typeof(ResourceService)) as ResourceService;

            ResourceModel old = service.Find(model.Path);

            if (null == old)
            {
                service.Insert(model);
            }
            else
            {
                model.Id = old.Id;
                service.Update(model);
            }
        }

        /// <summary>
        /// CMYK图片转成RGB
        /// </summary>
        /// <param name="fileName"></param>
        private void ConvertCMYK(string fileName)
        {
            #region CMYK图片转换成RGB格式
            // Re-encodes an image as JPEG over its own file when IsCMYK detects a CMYK or YCCK
            // color space. The file is first copied into a MemoryStream, so the FileStream is
            // closed before the same path is overwritten. Image.FromStream keeps using that memory
            // stream afterwards. Content that is not a decodable image makes FromStream throw, and
            // the exception reaches the caller.
            Image image = null;

            //Image.FromFile 会使服务端加锁无法move文件，调整为estream的方式读取后move文件成功
            using (FileStream istream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                MemoryStream tempStream = new MemoryStream();
                byte[] bytes = new byte[1024];
                int len = 0;
                while ((len = istream.Read(bytes, 0, 1024)) != 0)
                {
                    tempStream.Write(bytes, 0, len);
                }
                tempStream.Position = 0;
                image = Image.FromStream(tempStream);
            }
            if (null == image) return;
            if (IsCMYK(image))
            {
                // The new Bitmap uses the default RGB pixel format. Drawing the image onto it
                // converts the colors.
                Bitmap bitmap = new Bitmap(image.Width, image.Height);
                Graphics graphics = Graphics.FromImage(bitmap);
                graphics.DrawImage(image, new Rectangle(0, 0, bitmap.Width, bitmap.Height), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel);
                // The output is always JPEG, whatever the file's extension, so a CMYK ".png" ends
                // up holding JPEG data under its original name.
                bitmap.Save(fileName, ImageFormat.Jpeg);
            }
            #endregion
        }

        /// <summary>
        /// 是否是CMYK格式的图片
        /// </summary>
        /// <param name="image"></param>
        /// <returns></returns>
        private bool IsCMYK(Image image)
        {
            // Checks the image flags for a CMYK or YCCK color space. If neither is set, it
            // compares the raw PixelFormat value with a fixed number.
            ImageFlags flags = (ImageFlags)image.Flags;
            if (flags.HasFlag(ImageFlags.ColorSpaceCmyk) || flags.HasFlag(ImageFlags.ColorSpaceYcck))
            {
                return true;
            }
            else
                return (int)image.PixelFormat == 8207;
        }
        #endregion
        #region convert
        /// <summary>
        /// Converts a layout JSON object into one XML string whose root element is always named
        /// "element". Top-level values become attributes of that root. For example,
        /// {"type":"container","elements":[{"type":"picture"}]} becomes &lt;element
        /// type="container"&gt;&lt;element type="picture" /&gt;&lt;/element&gt;.
        /// </summary>
        private string JsonToXml(string json)
        {
            JObject jobj = JObject.Parse(json);
            XmlDocument xml = new XmlDocument();
            XmlNode root = xml.CreateElement("element");
            xml.AppendChild(root);

            Parse(jobj, root, xml);

            return root.OuterXml;
        }

        /// <summary>
        /// 使用递归的方式将json转成xml
        /// </summary>
        /// <param name="jobject"></param>
        /// <param name="node"></param>
        /// <param name="doc"></param>
        private void Parse(JObject jobject, XmlNode node, XmlDocument doc)
        {
            // Walks one JSON object onto one XML node. Scalar values become attributes and arrays
            // become repeated child elements. A property whose value is a nested object, not
            // inside an array, produces nothing.
            foreach (var item in jobject)
            {
                //值节点转成属性
                if (item.Value is JValue)
                {
                    XmlAttribute attr = doc.CreateAttribute(item.Key);
                    attr.Value = item.Value.ToString();
                    //处理boolean类型
                    if (item.Value.Type == JTokenType.Boolean)
                        attr.Value = item.Value.ToString().ToLower();
                    node.Attributes.Append(attr);
                }
                //数组转成孩子节点
                else if (item.Value is JArray)
                {
                    string nodeName = item.Key;
                    // The child element name is the array key minus its last character, so
                    // "elements" becomes "element" and "items" becomes "item". XmlToJson adds an
                    // "s" back, so only keys ending in "s" round-trip unchanged: a key like "data"
                    // would come back as "dats".
                    nodeName = nodeName.Substring(0, nodeName.Length - 1);

                    JArray jarray = item.Value as JArray;
                    for (int i = 0; i < jarray.Count; i++)
                    {
                        XmlNode newNode = doc.CreateElement(nodeName);
                        node.AppendChild(newNode);

                        //常规的递归
                        JObject newObj = JObject.Parse(jarray[i].ToString());
                        // Each array item is reparsed as a JObject, so the items must be objects.
                        // An array of numbers or strings makes JObject.Parse throw. An empty array
                        // adds no children, and XmlToJson then omits that key entirely.
                        Parse(newObj, newNode, doc);
                    }
                }
            }
        }

        /// <summary>
        /// Inverse of JsonToXml. It parses the document's first child, which for XML made by
        /// JsonToXml is the root element, and returns indented JSON text. Attribute values come
        /// back as strings, so types such as numbers and booleans are not restored.
        /// </summary>
        private string XmlToJson(string xml)
        {
            XmlDocument xmlEle = new XmlDocument();
            xmlEle.LoadXml(xml);

            JObject jobj = new JObject();

            Parse(xmlEle.FirstChild, jobj);

            return jobj.ToString();
        }

        /// <summary>
        /// Copies each attribute to a string property. Each child element is appended, in document
        /// order, to an array named after the child plus "s", created on first use, so all
        /// &lt;item&gt; children collect under "items". XML produced by JsonToXml contains only
        /// elements and attributes, which is what this walk reads.
        /// </summary>
        private void Parse(XmlNode node, JObject jobject)
        {
            //处理属性
            for (int i = 0; i < node.Attributes.Count; i++)
            {
                XmlAttribute attr = node.Attributes[i];
                jobject[attr.Name] = attr.Value;
            }

            //处理孩子节点
            for (int i = 0; i < node.ChildNodes.Count; i++)
            {
                XmlNode childNode = node.ChildNodes[i];

                string key = childNode.Name + "s";

                JArray jarray = jobject[key] as JArray;

                if (null == jarray)
                {
                    jarray = new JArray();
                    jobject[key] = jarray;
                }

                //常规的递归
                JObject obj = new JObject();
                // The child is filled in before it is added to the array, so the recursion
                // finishes each subtree first. The depth of the recursion follows the nesting
                // depth of the XML.
                Parse(childNode, obj);
                jarray.Add(obj);
            }
        }

        #endregion
    }
}
