/*
 * Exposes a "program" HTTP API that reads the lower-cased "command" request parameter and
 * dispatches to handlers for program records, program categories and sending programs to devices.
 * Each handler builds one ResponseCode, sets ErrorCode "0" on success or a numbered code and
 * message on failure, and writes it through ResponseWrite before it returns. Program content
 * arrives from clients as JSON and is stored as XML: JsonToXml turns scalars into attributes and
 * arrays into repeated child elements, and XmlToJson reverses this for reading. Sending stores
 * ProgramSendModel rows through ProgramSendService and, when they are auto-checked, pushes them to
 * the online players through SynchronizeProgram. SampleProgramSend chains three steps that must
 * run in order: save an uploaded picture, create a program that uses it as background, then send
 * that program to the listed devices for the current day.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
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
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;
using NLog;

namespace RendaDex.Media.Web.BehindCode.API.implement
{
    /// <summary>
    /// Holds no per-request fields; every handler resolves its service from ServiceManager on each
    /// call, so handlers share nothing but the static logger.
    /// </summary>
    public class ProgramAPI : BaseAPI, IAPI
    {
        /// <summary>
        /// In this file only SampleProgramSend writes to it, logging the caught exception at Debug
        /// level.
        /// </summary>
        private static Logger nlog = LogManager.GetCurrentClassLogger();
        #region <<  props  >>
        public string ID
        {
            get { return "program"; }
        }
        #endregion

        #region <<  method  >>
        /// <summary>
        /// The command is lower-cased before matching, so "GetProgram" and "GETPROGRAM" both reach
        /// GetProgram; a command matching no case goes to CommandNotExist.
        /// </summary>
        public void Process()
        {
            var request = HttpContext.Current.Request;
            var response = HttpContext.Current.Response;
            var pars = request.Params;
            // 根据请求内容判断方法
            string command = pars.Get("command").ToLower();
            switch (command)
            {
                // 查询素材
                case "getprogram":
                    GetProgram(request, response);
                    break;
                case "getprogramcontent":
                    GetProgramContent(request, response);
                    break;
                // 创建素材
                case "newprogram":
                    CreateProgram(request, response);
                    break;
                // 修改素材
                case "modifyprogram":
                    AlterProgram(request, response);
                    break;
                // 删除素材
                case "deleteprogram":
                    DeleteProgram(request, response);
                    break;
                //查询素材分类
                case "findprogramcategory":
                    FindProgramCategory(request, response);
                    break;
                //添加素材分类
                case "addprogramcategory":
                    AddProgramCategory(request, response);
                    break;
                //修改素材分类
                case "modifyprogramcategory":
                    ModifyProgramCategory(request, response);
                    break;
                //删除素材分类
                case "deleteprogramcategory":
                    DeleteProgramCategory(request, response);
                    break;
                //素材发送
                case "programsend":
                    ProgramSend(request, response);
                    break;
                case "sampleprogramsend":
                    SampleProgramSend(request, response);
                    break;
                // 不提供的服务
                default:
                    CommandNotExist();
                    break;
            }
        }
        #region 查询素材列表
        /// <summary>
        /// Lists programs from FindByState(null, null, false) and copies each one into a
        /// ProgramAPIModel, turning the two times into strings with DateTime.ToString, which
        /// follows the server's current culture; an empty result still answers "0" with an empty
        /// list.
        /// </summary>
        private void GetProgram(HttpRequest request, HttpResponse response)
        {
            var rc = new ResponseCode();
            try
            {
                var service = ServiceManager.GetByType(typeof(ProgramService)) as ProgramService;
                IList<ProgramModel> models = service.FindByState(null, null, false);
                
                // Set before the mapping loop, but an exception thrown inside the loop still lands
                // in the catch, which replaces it with 600 and drops any partial list.
                rc.ErrorCode = "0";
                List<ProgramAPIModel> pams = new List<ProgramAPIModel>();
                foreach(ProgramModel pm in models)
                {
                    ProgramAPIModel model = new ProgramAPIModel();
                    model.Id = pm.Id;
                    model.Name = pm.Name;
                    model.CreateTime = pm.CreateTime.ToString();
                    model.ModifyTime = pm.ModifyTime.ToString();
                    model.CreateUserId = pm.CreateUserId;
                    model.ModifyUserId = pm.ModifyUserId;
                    model.State = pm.State;
                    model.CategoryId = pm.CategoryId;
                    model.CategoryName = pm.CategoryName;
                    pams.Add(model);
                }
                rc.Data = pams;
                
            }
            catch
            {
                // The exception itself is discarded, so the caller only ever sees this fixed code
                // and message.
                rc.ErrorCode = "600";
                rc.ErrorMsg = "failed to get program";
            }
            ResponseWrite(rc);
        }
        #endregion

        #region 查询素材内容
        /// <summary>
        /// Returns the stored XML of one program converted back to JSON by XmlToJson, so the client
        /// gets the same shape it sent to newprogram or modifyprogram.
        /// </summary>
        private void GetProgramContent(HttpRequest request, HttpResponse response)
        {
            var rc = new ResponseCode();
            var progarmId = request.Params.Get("programId");
            if (string.IsNullOrEmpty(progarmId))
            {
                rc.ErrorCode = "601";
                rc.ErrorMsg = "programId is null";
                ResponseWrite(rc);
                return;
            }
            try
            {
                var service = ServiceManager.GetByType(typeof(ProgramService)) as ProgramService;
                // An unknown id makes model null, and reading model.Xml then throws, so that case
                // also ends in the catch with 602.
                ProgramModel model = service.FindByID(progarmId);
                rc.ErrorCode = "0";
                rc.Data = XmlToJson(model.Xml);
            }
            catch
            {
                rc.ErrorCode = "602";
                rc.ErrorMsg = "failed to get program content";
            }
            ResponseWrite(rc);
        }
        #endregion

        #region 创建素材
        /// <summary>
        /// The programData parameter is a JSON ProgramModel whose Json field is itself a JSON
        /// string; that inner string is converted to XML and stored, and the record is read back by
        /// its new id so the reply shows what the service actually saved.
        /// </summary>
        public void CreateProgram(HttpRequest request, HttpResponse response)
        {
            var rc = new ResponseCode();
            var programData = request.Params.Get("programData");
            
            if (string.IsNullOrEmpty(programData))
            {
                rc.ErrorCode = "603";
                rc.ErrorMsg = "programData is null";
                ResponseWrite(rc);
                return;
            }
            try
            {
                ProgramModel model = JsonHelper.DeserializeObject<ProgramModel>(programData);
                // Malformed inner JSON makes JObject.Parse throw from the JSON library, so it is
                // reported with the same format code 605 as a malformed outer programData.
                model.Xml = JsonToXml(model.Json);
                // Both times come from one DateTime.Now reading, so a new program starts with
                // equal create and modify times, whatever times the client sent.
                model.ModifyTime = model.CreateTime = DateTime.Now;

                var service = ServiceManager.GetByType(typeof(ProgramService)) as ProgramService;
                string newId = service.Add(model);
                // Cleared so that an empty id from Add leaves model null and falls into the 604
                // branch rather than replying with the unsaved input.
                model = null;
                if (!string.IsNullOrEmpty(newId))
                    model = service.FindByID(newId);
                if (model != null)
                {
                    ProgramAPIModel pam = new ProgramAPIModel();
                    pam.Id = model.Id;
                    pam.Name = model.Name;
                    pam.CreateTime = model.CreateTime.ToString();
                    pam.ModifyTime = model.ModifyTime.ToString();
                    pam.CreateUserId = model.CreateUserId;
                    pam.ModifyUserId = model.ModifyUserId;
                    pam.CategoryId = model.CategoryId;
                    pam.CategoryName = model.CategoryName;

                    rc.ErrorCode = "0";
                    rc.Data = pam;
                }
                else
                {
                    rc.ErrorCode = "604";
                    rc.ErrorMsg = "failed to create program";
                }
            }
            catch(Exception ex)
            {
                // Json.NET exceptions are told apart by their Source, the name of the throwing
                // assembly; every other failure, including a service error, gets the generic 604.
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
        #endregion

        #region 修改素材
        /// <summary>
        /// Only the XML content and ModifyTime are taken from the request; name, category and the
        /// rest come from the stored record, so changing them inside programData has no effect
        /// here.
        /// </summary>
        private void AlterProgram(HttpRequest request, HttpResponse response)
        {
            var rc = new ResponseCode();
            var programData = request.Params.Get("programData");
            if (string.IsNullOrEmpty(programData))
            {
                rc.ErrorCode = "606";
                rc.ErrorMsg = "programData is null";
                ResponseWrite(rc);
                return;
            }
            try
            {
                ProgramModel model = JsonHelper.DeserializeObject<ProgramModel>(programData);
                // Converted before any lookup, so a bad inner JSON string fails with 609 without
                // touching the service.
                string xml = JsonToXml(model.Json);
                // The id is kept before model is replaced by the stored record, which is the
                // object that actually gets modified.
                string id = model.Id;
                var service = ServiceManager.GetByType(typeof(ProgramService)) as ProgramService;
                model = null;
                model = service.FindByID(id);
                // A programData whose Id matches no stored program gives 608 and changes nothing.
                if (model != null)
                {
                    model.Xml = xml;
                    model.ModifyTime = DateTime.Now;
                    bool state = service.Modify(model);
                    if(state)
                    {
                        ProgramAPIModel pam = new ProgramAPIModel();
                        pam.Id = model.Id;
                        pam.Name = model.Name;
                        pam.CreateTime = model.CreateTime.ToString();
                        pam.ModifyTime = model.ModifyTime.ToString();
                        pam.CreateUserId = model.CreateUserId;
                        pam.ModifyUserId = model.ModifyUserId;
                        pam.CategoryId = model.CategoryId;
                        pam.CategoryName = model.CategoryName;
                        rc.ErrorCode = "0";
                        rc.Data = pam;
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
            catch(Exception ex)
            {
                if(ex.Source == "Newtonsoft.Json.Net35")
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
        #endregion

        #region 删除素材
        /// <summary>
        /// The ids parameter is a JSON array of strings, for example ["a1","b2"], and the whole set
        /// goes to the service in one DeleteByIDSet call; success returns code "0" with no Data.
        /// </summary>
        private void DeleteProgram(HttpRequest request, HttpResponse response)
        {
            var rc = new ResponseCode();
            var jsonString = request.Params.Get("ids");
            if(string.IsNullOrEmpty(jsonString))
            {
                rc.ErrorCode = "610";
                rc.ErrorMsg = "ids is null";
                ResponseWrite(rc);
                return;
            }
            try
            {
                // A value that is not a string array, such as "a1", throws from Json.NET and is
                // reported as 612.
                List<string> idList = JsonHelper.DeserializeObject<List<string>>(jsonString);
                var service = ServiceManager.GetByType(typeof(ProgramService)) as ProgramService;
                bool state = service.DeleteByIDSet(idList);
                if(state)
                {
                    rc.ErrorCode = "0";
                }
                else
                {
                    rc.ErrorCode = "611";
                    rc.ErrorMsg = "failed to delete program";
                }
            }
            catch(Exception ex)
            {
                if(ex.Source == "Newtonsoft.Json.Net35")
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
        #endregion

        #region 素材类型查询
        /// <summary>
        /// Lists the categories whose type is "program" and exposes only their Id and Name; an
        /// empty result still answers "0" with an empty list.
        /// </summary>
        private void FindProgramCategory(HttpRequest request, HttpResponse response)
        {
            var rc = new ResponseCode();
            try
            {
                var service = ServiceManager.GetByType(typeof(CategoryService)) as CategoryService;
                IList<CategoryModel> cms = service.FindByType("program");
                List<CategoryAPIModel> cams = new List<CategoryAPIModel>();
                foreach(CategoryModel cm in cms)
                {
                    CategoryAPIModel model = new CategoryAPIModel();
                    model.Id = cm.Id;
                    model.Name = cm.Name;
                    cams.Add(model);
                }
                rc.ErrorCode = "0";
                rc.Data = cams;
            }
            catch
            {
                rc.ErrorCode = "613";
                rc.ErrorMsg = "failed to get find program category";
            }
            ResponseWrite(rc);
        }
        #endregion

        #region 添加素材分类
        /// <summary>
        /// Adds a category whose type is always "program" and reads it back by the new id so the
        /// reply carries the stored Id and Name.
        /// </summary>
        private void AddProgramCategory(HttpRequest request, HttpResponse response)
        {
            var rc = new ResponseCode();
            var name = request.Params.Get("name");
            if(string.IsNullOrEmpty(name))
            {
                rc.ErrorCode = "614";
                rc.ErrorMsg = "name is null";
                ResponseWrite(rc);
                return;
            }
            try
            {
                CategoryModel model = new CategoryModel();
                model.Name = name;
                model.Type = "program";
                var service = ServiceManager.GetByType(typeof(CategoryService)) as CategoryService;
                string newId = service.Add(model);
                if(!string.IsNullOrEmpty(newId))
                {
                    model = service.FindById(newId);
                    if(model != null)
                    {
                        CategoryAPIModel cam = new CategoryAPIModel();
                        cam.Id = model.Id;
                        cam.Name = model.Name;
                        rc.ErrorCode = "0";
                        rc.Data = cam;
                    }
                    else
                    {
                        // Distinct from 616: here the insert gave an id but the record could not
                        // be read back.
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
        #endregion
        
        #region 修改素材分类
        /// <summary>
        /// Builds a fresh CategoryModel from only id, name and the fixed type "program", so Modify
        /// receives just those three fields and nothing read from the stored row.
        /// </summary>
        private void ModifyProgramCategory(HttpRequest request, HttpResponse response)
        {
            var rc = new ResponseCode();
            var name = request.Params.Get("name");
            var id = request.Params.Get("id");
            if(string.IsNullOrEmpty(name) || string.IsNullOrEmpty(id))
            {
                rc.ErrorCode = "617";
                rc.ErrorMsg = "id or name is null";
                ResponseWrite(rc);
                return;
            }
            try
            {
                CategoryModel model = new CategoryModel();
                model.Name = name;
                model.Type = "program";
                model.Id = id;
                var service = ServiceManager.GetByType(typeof(CategoryService)) as CategoryService;
                bool state = service.Modify(model);
                if(state)
                {
                    // Read back after the update so the reply shows the stored name; 618 means the
                    // update reported success but the read returned nothing.
                    model = service.FindById(id);
                    if(model!=null)
                    {
                        CategoryAPIModel cam = new CategoryAPIModel();
                        cam.Id = model.Id;
                        cam.Name = model.Name;
                        rc.ErrorCode = "0";
                        rc.Data = cam;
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
        #endregion

        #region  删除素材分类
        /// <summary>
        /// Passes the type "program" with the id, so the delete is scoped to program categories.
        /// </summary>
        private void DeleteProgramCategory(HttpRequest request, HttpResponse response)
        {
            var rc = new ResponseCode();
            var id = request.Params.Get("id");
            if(string.IsNullOrEmpty(id))
            {
                rc.ErrorCode = "620";
                rc.ErrorMsg = "id is null";
                ResponseWrite(rc);
                return;
            }
            try
            {
                var service = ServiceManager.GetByType(typeof(CategoryService)) as CategoryService;
                bool state = service.Delete(id, "program");
                if (state)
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
        #endregion
        #region 发送素材
        /// <summary>
        /// The data parameter is a JSON array of ProgramSendModel entries; every entry is validated
        /// in one pass before anything is stored, so one bad entry rejects the whole batch.
        /// </summary>
        private void ProgramSend(HttpRequest request, HttpResponse response)
        {
            var rc = new ResponseCode();
            var jsonString = request.Params.Get("data");
            var autoCheck = request.Params.Get("autoCheck");
            if(string.IsNullOrEmpty(jsonString) || string.IsNullOrEmpty(autoCheck))
            {
                rc.ErrorCode = "622";
                rc.ErrorMsg = "data or autoCheck is null";
                ResponseWrite(rc);
                return;
            }
            // Only "true" or "false" in any letter case get past this check, for example "True"
            // passes and "yes" gives 623, so the bool.Parse below cannot throw.
            if(autoCheck.ToLower()!="true" && autoCheck.ToLower()!="false")
            {
                rc.ErrorCode = "623";
                rc.ErrorMsg = "format error,params=autoCheck";
                ResponseWrite(rc);
                return;
            }
            bool isAutoCheck = bool.Parse(autoCheck);
            // One timestamp taken before the loop, so every entry in the batch gets the same
            // SendTime and, when auto-checked, the same CheckTime.
            DateTime sendTime = DateTime.Now;
            try
            {
                List<string> deviceIdSet = new List<string>();
                List<ProgramSendModel> models = JsonHelper.DeserializeObject<List<ProgramSendModel>>(jsonString);
                foreach(ProgramSendModel model in models)
                {
                    // An entry missing its programId or deviceId stops the request with 627 before
                    // RangeAdd, so no entry of that batch is saved.
                    if(string.IsNullOrEmpty(model.ProgramId) || string.IsNullOrEmpty(model.DeviceId) || string.IsNullOrEmpty(model.BeginTime.ToString()) || string.IsNullOrEmpty(model.EndTime.ToString()))
                    {
                        rc.ErrorCode = "627";
                        rc.ErrorMsg = "programId or deviceId or beginTime or endTime is null";
                        ResponseWrite(rc);
                        return;
                    }
                    // Dates are compared as short-date strings, so a slot from 23:00 on one day to
                    // 01:00 on the next gives 628 while 08:00 to 20:00 on one day passes.
                    if(model.BeginTime.ToShortDateString()!=model.EndTime.ToShortDateString())
                    {
                        rc.ErrorCode = "628";
                        rc.ErrorMsg = "begin date must be equal to the end date";
                        ResponseWrite(rc);
                        return;
                    }
                    // Every workflow field is reset on the server, whatever the client sent;
                    // DateTime.MinValue marks a check, uncheck or cancel that has not happened
                    // yet.
                    model.SendState = "unsent";
                    model.CheckState = "unchecked";
                    model.Type = "normal";
                    model.CheckUserId = string.Empty;
                    model.UncheckUserId = string.Empty;
                    model.CancelUserId = string.Empty;
                    model.SendTime = sendTime;
                    model.CheckTime = DateTime.MinValue;
                    model.UncheckTime = DateTime.MinValue;
                    model.CancelTime = DateTime.MinValue;
                    // With autoCheck the entries are stored already checked, which is what allows
                    // them to be pushed to players straight after saving.
                    if(isAutoCheck)
                    {
                        model.CheckState = "checked";
                        model.CheckTime = sendTime;
                    }
                    // Collects each device once for synchronization, for example entries for
                    // devices A, A and B give the list [A, B].
                    if (!deviceIdSet.Contains(model.DeviceId))
                        deviceIdSet.Add(model.DeviceId);
                }
                var service = ServiceManager.GetByType(typeof(ProgramSendService)) as ProgramSendService;
                bool state = service.RangeAdd(models);
                if (state)
                    rc.ErrorCode = "0";
                // Synchronization runs only after the rows were stored; if it throws, the rows
                // stay saved and the reply becomes 624.
                if (state && isAutoCheck)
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
                }
            }
            catch(Exception ex)
            {
                // Json.NET errors, both from the data array and from its values, are reported as
                // 625; any other failure, including one from RangeAdd, is 626.
                if(ex.Source=="Newtonsoft.Json.Net35")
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

        /// <summary>
        /// Keeps only the devices that MediaServerTool reports as online and passes those on; for
        /// example [A, B, C] with online players [B, X] becomes [B].
        /// </summary>
        private void SynchronizeProgram(List<string> deviceIdSet)
        {
            List<string> onlinePlayers = MediaServerTool.GetOnlinePlayers();
            // A HashSet so that each online device is sent once even if the input list holds it
            // twice.
            HashSet<string> newDeviceIdSet = new HashSet<string>();
            foreach(string id in deviceIdSet)
            {
                if (onlinePlayers.Contains(id))
                    newDeviceIdSet.Add(id);
            }
            // The caller's list is rewritten in place, so after this call it holds only the online
            // devices; any exception from MediaServerTool propagates to the caller.
            deviceIdSet.Clear();
            deviceIdSet.AddRange(newDeviceIdSet);
            MediaServerTool.SynchronizeProgram(deviceIdSet);
        }
        #endregion

        #region 临时素材发送（创建素材、上传素材、发送素材）
        /// <summary>
        /// Runs upload, program creation and sending in that order, since each step needs the
        /// result of the one before it; the helpers get rc by ref, but on their failure this method
        /// replaces the code with "error" and a generic message.
        /// </summary>
        private void SampleProgramSend(HttpRequest request, HttpResponse response)
        {
            ResponseCode rc = new ResponseCode();
            var deviceIds = request.Params.Get("deviceIds");
            if (string.IsNullOrEmpty(deviceIds))
            {
                rc.ErrorCode = "error";
                rc.ErrorMsg = "deviceIds is null";
                ResponseWrite(rc);
                return;
            }
            try
            {
                // Parsed before the upload, so a malformed deviceIds value fails before any file
                // is written.
                List<string> deviceList = JsonHelper.DeserializeObject<List<string>>(deviceIds);
                string programId = "";
                string fileName = "";
                //第一步 上传文件,rc无数据
                if (!UploadFile(request, out fileName, ref rc))
                {
                    rc.ErrorCode = "error";
                    rc.ErrorMsg = "failed to upload";
                    ResponseWrite(rc);
                    return;
                }
                    

                // 第二步 创建素材
                if (!CreateProgram(fileName, out programId, ref rc))
                {
                    rc.ErrorCode = "error";
                    rc.ErrorMsg = "failed to create program";
                    ResponseWrite(rc);
                    return;
                }
                // 第三步 发送素材
                if (SendProgram(programId, deviceList))
                {
                    rc.ErrorCode = "0";
                }
            }
            catch (Exception ex)
            {
                // A message already set by a helper is kept; only when none exists does the
                // exception message become the reply, and the exception is always logged.
                if (string.IsNullOrEmpty(rc.ErrorMsg))
                {
                    rc.ErrorCode = "Error";
                    rc.ErrorMsg = ex.Message;
                }
                nlog.Debug(ex);
                
            }
            ResponseWrite(rc);
        }

        /// <summary>
        /// Removes a previously uploaded picture: the resource record is deleted by its bare file
        /// name, then the file and its ".hash" companion under the mapped /opt/resources/picture
        /// folder; returns false when the name is empty or no such file exists.
        /// </summary>
        private bool DeleteFile(string fileName, ref ResponseCode rc)
        {
            if (!string.IsNullOrEmpty(fileName))
            {
                const string url = "/opt/resources/picture";
                // MapPath turns the application-relative path into the physical folder on the
                // server.
                var path = HttpContext.Current.Server.MapPath(url);
                var file = Path.Combine(path, fileName);
                if (File.Exists(file))
                {

                    var service = ServiceManager.GetByType(typeof(ResourceService)) as ResourceService;
                    service.Delete(fileName);
                    File.Delete(file);
                    if (File.Exists(file + ".hash"))
                    {
                        File.Delete(file + ".hash");

                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 文件上传
        /// </summary>
        /// <param name="request"></param>
        /// <param name="fileName"></param>
        /// <param name="rc"></param>
        /// <returns></returns>
        private bool UploadFile(HttpRequest request, out string fileName, ref ResponseCode rc)
        {
            // Only the first posted file is handled: every branch inside the loop returns or
            // breaks, so with no files, or after the first, the method returns false.
            fileName = "";
            var files = request.Files;
            var user = string.Empty;
            var i = 0;
            while (i < files.Count)
            {
                var file = files[i];
                // The client name is URL-decoded, reduced to its last path part and stripped of
                // listed characters, for example "my%20pic(1).jpg" becomes "my pic(1).jpg" and
                // then "mypic1.jpg".
                var newFileName = Path.GetFileName(HttpUtility.UrlDecode(file.FileName));
                newFileName = FilterBadNameCharacter(newFileName);
                // Removes any earlier upload of the same name together with its resource record,
                // so the new file replaces it and the existence check below normally passes.
                DeleteFile(newFileName, ref rc);
                const string url = "/opt/resources/picture";
                var partialUrl = url + "/" + newFileName;
                // The out value is the virtual path such as "/opt/resources/picture/mypic1.jpg",
                // which CreateProgram later writes into the program background.
                fileName = partialUrl;
                // The record starts with size 0 and state 0; size, category and state are filled
                // in only after the file is saved.
                var model = NewResourceModel(partialUrl, 0L, user, string.Empty, decimal.Zero);
                var path = HttpContext.Current.Server.MapPath(url);
                if (Directory.Exists(path))
                {
                    var serverFilePath = Path.Combine(path, newFileName);
                    // If a file of that name still exists, nothing is saved and the method returns
                    // false without setting any code in rc.
                    if (!File.Exists(serverFilePath))
                    {
                        try
                        {
                            // Only the extension of the target name is checked,
                            // case-insensitively, so "photo.PNG" is accepted and "notes.txt" gives
                            // "file type error" before anything is written.
                            if (IsPictureFile(serverFilePath))
                            {
                                file.SaveAs(serverFilePath);
                                // The size is read before the CMYK conversion, which may rewrite
                                // the file, so the stored size is that of the uploaded bytes.
                                model.Size = GetFileLength(serverFilePath);
                                model.Category = "picture";
                                ConvertCMYK(serverFilePath);
                                // State 1 is set only on this path, after the file is saved and
                                // converted, and the record is inserted or updated by its path.
                                model.State = 1;
                                SaveResource(model);
                                return true;
                            }
                            rc.ErrorCode = "error";
                            rc.ErrorMsg = "file type error";
                            return false;
                        }
                        catch (Exception)
                        {
                            // Any failure while saving, measuring, converting or registering ends
                            // here with 560 and the file name in Data; a file written before the
                            // failure stays on disk.
                            rc.ErrorCode = "560";
                            rc.ErrorMsg = Translate("the system is abnormal");
                            rc.Data = newFileName;
                            return false;
                        }
                    }
                }
                else
                {
                    rc.ErrorCode = "550";
                    rc.ErrorMsg = Translate("the folder not exist");
                    rc.Data = newFileName;
                    return false;
                }
                break;
            }
            return false;
        }
        /// <summary>
        /// 创建素材
        /// </summary>
        /// <param name="fileName">素材URL</param>
        /// <param name="programId">该素材的ID</param>
        /// <param name="rc"></param>
        /// <returns></returns>
        private bool CreateProgram(string fileName, out string programId, ref ResponseCode rc)
        {
            // Builds a program JSON with name "NewProgram_" plus the current time, state "n", an
            // empty categoryId, and an inner 1024x768 absolute container with a fresh Guid id, no
            // elements and the uploaded file as background.
            programId = "";

            // The inner JSON is a string value inside the outer JSON, so its quotes are escaped
            // twice: \\\" in C# gives \" in the outer JSON, which becomes " once deserialized.
            string programJson = "{\"name\":\"NewProgram_" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\",\"state\":\"n\",\"categoryId\":\"\",\"json\":\"{\\\"id\\\":\\\""+ Guid.NewGuid().ToString()+ "\\\",\\\"type\\\":\\\"container\\\",\\\"layout\\\":\\\"absolute\\\",\\\"width\\\":1024,\\\"height\\\":768,\\\"elements\\\":[],\\\"background\\\":\\\""+fileName+"\\\"}\"}";

            try
            {
                ProgramModel model = JsonHelper.DeserializeObject<ProgramModel>(programJson);
                // The inner JSON becomes <element id="..." type="container" layout="absolute"
                // width="1024" height="768" background="/opt/resources/picture/..."/>; the empty
                // elements array adds no child nodes.
                model.Xml = JsonToXml(model.Json);
                model.ModifyTime = model.CreateTime = DateTime.Now;

                var service = ServiceManager.GetByType(typeof(ProgramService)) as ProgramService;
                string newId = service.Add(model);
                model = null;
                if (!string.IsNullOrEmpty(newId))
                    model = service.FindByID(newId);
                if (model != null)
                {
                    ProgramAPIModel pam = new ProgramAPIModel();
                    pam.Id = model.Id;
                    pam.Name = model.Name;
                    pam.CreateTime = model.CreateTime.ToString();
                    pam.ModifyTime = model.ModifyTime.ToString();
                    pam.CreateUserId = model.CreateUserId;
                    pam.ModifyUserId = model.ModifyUserId;
                    pam.CategoryId = model.CategoryId;
                    pam.CategoryName = model.CategoryName;

                    // Set only here, after the stored record was read back, so on any failure
                    // programId stays "".
                    programId = newId;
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
                // Uses the same codes as the newprogram handler, though SampleProgramSend replaces
                // them with its own generic message when this returns false.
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
        /// 发送素材
        /// </summary>
        /// <param name="programId">素材ID</param>
        /// <param name="deviceIds">发送目标播放器ID</param>
        /// <returns></returns>
        private bool SendProgram(string programId, List<string> deviceIds)
        {
            // Creates one send row per device for the given program, always auto-checked, and
            // returns true once RangeAdd succeeded, even when synchronization then throws.
            ResponseCode rc = new ResponseCode();
            bool isAutoCheck = true;
            DateTime sendTime = DateTime.Now;
            List<string> deviceIdSet = new List<string>();
            List<ProgramSendModel> models = new List<ProgramSendModel>();
            foreach (string str in deviceIds)
            {
                var model = new ProgramSendModel();
                model.DeviceId = str;
                model.ProgramId = programId;
                model.Priority = 0;
                // The day bounds are built by formatting the current date with a fixed time and
                // parsing it back, giving today 00:00:00 to 23:59:59; both fall on one date, which
                // is the rule ProgramSend enforces.
                model.BeginTime = DateTime.Parse(DateTime.Now.ToString("yyyy-MM-dd 00:00:00"));
                model.EndTime = DateTime.Parse(DateTime.Now.ToString("yyyy-MM-dd 23:59:59"));
                model.SendState = "unsent";
                model.CheckState = "unchecked";
                model.Type = "normal";
                model.CheckUserId = string.Empty;
                model.UncheckUserId = string.Empty;
                model.CancelUserId = string.Empty;
                model.SendTime = sendTime;
                model.CheckTime = DateTime.MinValue;
                model.UncheckTime = DateTime.MinValue;
                model.CancelTime = DateTime.MinValue;
                models.Add(model);
                // isAutoCheck is always true here, so every row is stored as checked with
                // CheckTime equal to the shared sendTime.
                if (isAutoCheck)
                {
                    model.CheckState = "checked";
                    model.CheckTime = sendTime;
                }
                // Each device appears once in the synchronization list even if deviceIds repeats
                // it.
                if (!deviceIdSet.Contains(model.DeviceId))
                    deviceIdSet.Add(model.DeviceId);
            }
            var service = ServiceManager.GetByType(typeof(ProgramSendService)) as ProgramSendService;
            bool state = service.RangeAdd(models);
            if (state)
                rc.ErrorCode = "0";
            if (state && isAutoCheck)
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
                // Reached whenever the rows were stored; a synchronization failure is swallowed by
                // the catch above and does not change this result.
                return true;
            }
            return false;

        }
        /// <summary>
        /// 替换非法字符
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private string FilterBadNameCharacter(string value)
        {
            // Removes each run of the listed punctuation and spaces, for example "a b&c.jpg"
            // becomes "abc.jpg"; dots, hyphens and underscores are kept, and null or empty input
            // returns "".
            if (string.IsNullOrEmpty(value)) return string.Empty;

            value = Regex.Replace(value, @"[`!@#$%^&*\(\)+=:;""'|\\<,>?/\[\]\{\} ]+", string.Empty);
            return value;
        }
        /// <summary>
        /// 是否为支持的图片格式文件
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private bool IsPictureFile(string fileName)
        {
            // Matches the extension at the very end of the name, ignoring case; the file content
            // itself is not inspected.
            return new Regex(@"\.(jpg|png|bmp|gif|ico|jpeg)$", RegexOptions.IgnoreCase).IsMatch(fileName);
        }
        /// <summary>
        /// Builds an unsaved resource record for a path, for example "/opt/resources/picture/x.jpg"
        /// gives Name "x" and Extension ".jpg"; Hash starts empty and State 0 until the caller
        /// finishes the upload.
        /// </summary>
        private ResourceModel NewResourceModel(string file, long size, string category, string uname, decimal duration)
        {
            var model = new ResourceModel();
            model.Id = IDHelper.NewID();
            model.Name = Path.GetFileNameWithoutExtension(file);
            model.Path = file;
            model.Size = size;
            model.Extension = Path.GetExtension(file);
            model.Category = category;
            model.Hash = "";
            model.ModifyTime = DateTime.Now;
            model.ModifyUser = uname;
            model.Duration = duration;
            model.State = 0;
            return model;
        }
        /// <summary>
        /// Returns the file length in bytes, or 0 when the file cannot be opened;
        /// FileShare.ReadWrite lets the open succeed while other handles are still open on the
        /// file.
        /// </summary>
        private long GetFileLength(string file)
        {
            long file_length = 0;
            try
            {
                using (
                    var fileStream = new FileStream(file, FileMode.Open, FileAccess.Write, FileShare.ReadWrite)
                    )
                {
                    file_length = fileStream.Length;
                }
            }
            catch { }

            return file_length;
        }

        /// <summary>
        /// Inserts or updates by path: when a record with the same Path exists, the new model takes
        /// over its Id and replaces it, so one path keeps one resource row; a null model is
        /// ignored.
        /// </summary>
        private void SaveResource(ResourceModel model)
        {
            if (model == null) return;
            var service = ServiceManager.GetByType(typeof(ResourceService)) as ResourceService;
            var info = service.Find(model.Path);
            if (info == null)
            {
                service.Insert(model);
            }
            else
            {
                model.Id = info.Id;
                service.Update(model);
            }
        }

        /// <summary>
        /// Rewrites a CMYK or YCCK picture as an RGB JPEG at the same path and leaves other
        /// pictures untouched.
        /// </summary>
        private void ConvertCMYK(string fileName)
        {
            System.Drawing.Image sourceImage = null;
            using (System.IO.FileStream fileStream = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read))
            {
                // The whole file is copied into memory first so the file handle is closed before
                // Save overwrites the same path; the memory stream is not disposed because an
                // Image made by FromStream needs its stream for the image's whole lifetime.
                System.IO.MemoryStream msImg = new System.IO.MemoryStream();

                byte[] buf = new byte[1024];
                int size = 0;

                while ((size = fileStream.Read(buf, 0, 1024)) != 0)
                {
                    msImg.Write(buf, 0, size);
                }

                msImg.Position = 0;
                sourceImage = System.Drawing.Image.FromStream(msImg);
            }

            if (sourceImage == null)
            {
                return;
            }
            if (IsCMYK(sourceImage))
            {
                // A Bitmap created from width and height alone uses a 32-bit ARGB pixel format, so
                // drawing the source onto it converts the colours to RGB.
                System.Drawing.Bitmap newGB2312Img = new System.Drawing.Bitmap(sourceImage.Width, sourceImage.Height);
                System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(newGB2312Img);
                g.DrawImage(sourceImage, new System.Drawing.Rectangle(0, 0, newGB2312Img.Width, newGB2312Img.Height), 0, 0, sourceImage.Width,
                    sourceImage.Height,
                    System.Drawing.GraphicsUnit.Pixel);

                // Always saved as JPEG under the original name, so a converted file keeps its old
                // extension whatever its format was before.
                newGB2312Img.Save(fileName, System.Drawing.Imaging.ImageFormat.Jpeg);
            }
        }
        //判断图片是否为CMYK格式 
        private bool IsCMYK(System.Drawing.Image image)
        {
            // Treated as CMYK when the image flags report a CMYK or YCCK colour space, or when the
            // pixel format equals the raw value 8207.
            ImageFlags imgf = (ImageFlags)image.Flags;

            if (imgf.HasFlag(ImageFlags.ColorSpaceCmyk) || imgf.HasFlag(ImageFlags.ColorSpaceYcck))
            {
                return true;
            }
            else return image.PixelFormat == (System.Drawing.Imaging.PixelFormat)8207;
        }
        #endregion

        #region  JsonToXml
        /// <summary>
        /// JSON转XML
        /// </summary>
        /// <param name="json">json字符串</param>
        /// <returns></returns>
        private string JsonToXml(string json)
        {
            // Builds a root <element> and fills it recursively; for example
            // {"type":"container","elements":[{"type":"text"}]} becomes <element
            // type="container"><element type="text" /></element>, returned without an XML
            // declaration.
            JObject jo = JObject.Parse(json);
            XmlDocument doc = new XmlDocument();
            XmlNode node = doc.CreateElement("element");
            doc.AppendChild(node);
            Parse(jo, node, doc);
            return node.OuterXml;
        }

        private void Parse(JObject jobject, XmlNode node, XmlDocument doc)
        {
            // Only scalar and array values are handled; an object value that is not inside an
            // array matches neither branch and is left out of the XML.
            foreach (var item in jobject)
            {
                if (item.Value is JValue)
                {
                    XmlAttribute xa = doc.CreateAttribute(item.Key);
                    xa.Value = item.Value.ToString();
                    // JValue.ToString writes booleans as "True" and "False", so they are
                    // lower-cased to keep JSON's true and false.
                    if (item.Value.Type == JTokenType.Boolean)
                        xa.Value = item.Value.ToString().ToLower();
                    node.Attributes.Append(xa);
                }
                else if (item.Value is JArray)
                {
                    string nodeName = item.Key;
                    // The element name is the array key without its last character, so "elements"
                    // gives "element" and "items" gives "item"; XmlToJson adds an "s" back when
                    // reading.
                    nodeName = nodeName.Substring(0, nodeName.Length - 1);
                    JArray propertys = item.Value as JArray;
                    for (int i = 0; i < propertys.Count; i++)
                    {
                        XmlNode n = doc.CreateElement(nodeName);
                        node.AppendChild(n);
                        // Each array item is re-parsed from its text as an object, so an array of
                        // plain values such as [1,2] makes JObject.Parse throw and the request
                        // fails as a format error.
                        JObject jo = JObject.Parse(propertys[i].ToString());
                        Parse(jo, n, doc);
                    }
                }
            }
        }
        #endregion

        #region XmlToJson

        /// <summary>
        /// XML转JSON
        /// </summary>
        /// <param name="xml">字符串</param>
        /// <returns>JSON</returns>
        private string XmlToJson(string xml)
        {
            // Reverses JsonToXml on stored XML; with XmlResolver set to null, LoadXml does not
            // fetch external DTDs or entities named in the text.
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(xml);
            JObject jo = new JObject();
            // FirstChild is the root element because the XML that JsonToXml stores has no
            // declaration before it.
            Parse(doc.FirstChild, jo);
            return jo.ToString();
        }
        private void Parse(XmlNode node, JObject jobject)
        {
            for (int i = 0; i < node.Attributes.Count; i++)
            {
                XmlAttribute att = node.Attributes[i];
                // Every attribute becomes a JSON string, so width="1024" comes back as "1024" and
                // a boolean as "true" rather than as number or boolean values.
                jobject[att.Name] = att.Value;

            }
            for (int i = 0; i < node.ChildNodes.Count; i++)
            {
                XmlNode n = node.ChildNodes[i];
                // A child's array key is its name plus "s", so all <element> children collect, in
                // document order, into one "elements" array.
                string nodeName = n.Name + 's';
                JArray arr = jobject[nodeName] as JArray;
                if (arr == null)
                {
                    arr = new JArray();
                    jobject[nodeName] = arr;
                }
                JObject jo = new JObject();
                Parse(n, jo);
                arr.Add(jo);
            }
        }
        #endregion
        #endregion
    }
}
