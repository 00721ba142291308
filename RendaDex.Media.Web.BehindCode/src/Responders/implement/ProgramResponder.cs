/*
 * Handles every program request from the web client. Process reads the action parameter, checks
 * the matching permission and passes the current HttpRequest to one private handler. That handler
 * fills a ResponseModel (First for success, Second for the payload, Third for a count, Fourth for
 * an error message) and writes it with ResponseWrite. Programs are stored as XML but travel to the
 * browser as JSON, so JsonToXml and XmlToJson, with their two recursive Parse overloads, sit on
 * almost every read and write path. Before a save, the XML is merged with the programs it
 * references and walked to compute a play length (Bak9) and a media size (Bak8); a parallel set of
 * start-time walkers finds when a given element begins after a send. Import unpacks an uploaded
 * archive, copies its media into the site and inserts its programs in dependency order, rewriting
 * referenced ids.
 */
using RendaDex.Media.Constant;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.File;
using RendaDex.Media.Model.ProgramData;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Serialization;
using RendaDex.Media.Service;
using RendaDex.Media.Web.BehindCode.Utility;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    /// <summary>
    /// Depends on members it does not declare here, such as CheckPermission, ResponseWrite,
    /// Translate, tr, nlog and the user-power checks, which it inherits from BaseResponder; it
    /// implements IResponder through ID and Process.
    /// </summary>
    public class ProgramResponder : BaseResponder, IResponder
    {
        #region IResponder 成员

        /// <summary>
        /// Fixed key this responder reports through IResponder; within it, every request is told
        /// apart only by the action parameter.
        /// </summary>
        public string ID
        {
            get { return "program"; }
        }

        /// <summary>
        /// Each get does a fresh ServiceManager lookup, and the as cast yields null rather than
        /// throwing if the registered object is not a ResourceService; the other service properties
        /// below follow the same pattern.
        /// </summary>
        public ResourceService ResService
        {
            get { return ServiceManager.GetByType(typeof(ResourceService)) as ResourceService; }
        }
        /// <summary>
        /// 节目
        /// </summary>
        public ProgramService ProService
        {
            get
            {
                return ServiceManager.GetByType(typeof(ProgramService)) as ProgramService;
            }
        }
        /// <summary>
        /// 时间轴
        /// </summary>
        public TimeLineService timeService
        {
            get
            {
                return ServiceManager.GetByType(typeof(TimeLineService)) as TimeLineService;
            }
        }
        public RecycleBinService RecycleBinService
        {
            get { return ServiceManager.GetByType(typeof(RecycleBinService)) as RecycleBinService; }
        }

        /// <summary>
        /// 投播
        /// </summary>
        public ProgramSendService ProgramSendService 
        {
            get
            {
                return ServiceManager.GetByType(typeof(ProgramSendService)) as ProgramSendService;
            }
        }

        /// <summary>
        /// Dispatches one request. The action is trimmed and lowered first, so " Read " and "READ"
        /// both reach Read. A missing action stays null and, like any unknown value, matches no
        /// case, so nothing is written to the response. Each case calls its handler only when
        /// CheckPermission passes.
        /// </summary>
        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;

            string action = request.Params.Get("action");
            if (null != action) action = action.Trim().ToLower();
            switch (action)
            {
                case "read":
                    // The list-view cases pass two permissions joined with Logical.Or, so holding
                    // either the group-view or the view-all permission is enough here; the
                    // narrowing by user happens inside each handler.
                    if (CheckPermission(new string[] { "program_ViewCurrentUserGroupProgram", "program_ViewAllProgram" },
                        BaseResponder.Logical.Or)) Read(request, response);
                    break;
                case "findbystate":
                    if (CheckPermission(new string[] { "program_ViewCurrentUserGroupProgram", "program_ViewAllProgram" },
                        BaseResponder.Logical.Or)) FindByState(request, response);
                    break;
                case "findbystategroup":
                    if (CheckPermission(new string[] { "program_ViewCurrentUserGroupProgram", "program_ViewAllProgram" },
                        BaseResponder.Logical.Or)) FindByStateGroup(request, response);
                    break;
                case "findbystateuserid":
                    if (CheckPermission(new string[] { "program_ViewCurrentUserGroupProgram", "program_ViewAllProgram" },
                        BaseResponder.Logical.Or)) FindByStateUserId(request, response);
                    break;
                case "findtemplatebystate":
                    if (CheckPermission(new string[] { "program_ViewCurrentUserGroupProgram", "program_ViewAllProgram" },
                        BaseResponder.Logical.Or)) FindTemplateByState(request, response);
                    break;
                case "create":
                    if (CheckPermission("program_NewProgram", true)) Create(request, response);
                    break;
                case "createtemplate":
                    if (CheckPermission("program_NewProgram", true)) CreateTemplate(request, response);
                    break;
                case "update":
                    if (CheckPermission("program_Modify", true)) Update(request, response);
                    break;
                case "programrename":
                    if (CheckPermission("program_RenameFile", true)) ProgramRename(request, response);
                    break;
                // The action is matched with the spelling destory, so clients must send that exact
                // text to reach Destroy.
                case "destory":
                    if (CheckPermission("program_Remove", true)) Destroy(request, response);
                    break;
                case "getbyid":
                    // getbyid, findjson, the template lookups, the start-time query and the lock
                    // check are gated by the shared CommonPermission rather than a
                    // program-specific permission.
                    if (CheckPermission(CommonPermission, true)) GetByID(request, response);
                    break;
                case "getbyidlinked":
                    if (CheckPermission("program_Preview", true)) GetByIDLinked(request, response);
                    break;
                case "importprogram":
                    if (CheckPermission("program_Import", true)) ImportProgram(request, response);
                    break;
                case "findjson":
                    if (CheckPermission(CommonPermission, true)) GetJson(request, response);
                    break;
                case "previewlinked":
                    if (CheckPermission("program_Preview", true)) PreviewLinked(request, response);
                    break;
                case "gettemplatebyidlinked":
                    if (CheckPermission(CommonPermission, true)) GetTemplateByIDLinked(request, response);
                    break;
                case "findtemplatejson":
                    if (CheckPermission(CommonPermission, true)) GetTemplateJson(request, response);
                    break;
                case "deletetemplate":
                    if (CheckPermission("program_Remove", true)) DeleteProgramTemplate(request, response);
                    break;
                case "getelementoritemstarttime":
                    if (CheckPermission(CommonPermission, true)) GetElementOrItemStartTime(request, response);
                    break;
                case "updatecategoryid":
                    if (CheckPermission("program_CategoryManage", true)) UpdateCategoryId(request, response);
                    break;
                case "modifyprogramremark":
                    if (CheckPermission("program_Modify", true)) ModifyProgramRemark(request, response);
                    break;
                case "modifyprogramlock":
                    if (CheckPermission("program_Modify", true)) ModifyProgramLock(request, response);
                    break;
                case "programlockisok":
                    if (CheckPermission(CommonPermission, true)) ProgramLockIsOk(request, response);
                    break;
                //废弃
                case "addtemplate": 
                    // Both retired actions end without calling a handler or writing a response.
                    return;
                case "loadprogramtemplate":
                    break;
            }
        }

        /// <summary>
        /// 预览关联项
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void PreviewLinked(HttpRequest request, HttpResponse response)
        {
            // Works on the unsaved program the client posts in data rather than a stored copy, so
            // a preview can show edits before they are saved.
            string data = request.Params.Get("data");
            ResponseModel resM = new ResponseModel();

            try
            {
                ProgramModel model = JsonHelper.DeserializeObject<ProgramModel>(data);
                // FindInnerProgramId and CombineProgram work on the XML form, so the posted JSON
                // is converted before the inner ids are looked for.
                model.Xml = JsonToXml(model.Json);

                //关联节目id
                List<string> innerPrograms = ProgramHelper.FindInnerProgramId(model);
                if (innerPrograms != null && innerPrograms.Count > 0)
                {
                    List<ProgramModel> innerProgramModels = new List<ProgramModel>();
                    // Referenced ids that no longer resolve are skipped without an error; the
                    // preview then shows the program without that inner content.
                    foreach (string id in innerPrograms)
                    {
                        ProgramModel innerP = ProService.FindByID(id);
                        if (innerP != null) innerProgramModels.Add(innerP);
                    }

                    ProgramHelper.CombineProgram(model, innerProgramModels);
                } 


                // The merged XML is turned back into JSON and Xml is blanked, so the client
                // receives only the Json representation.
                model.Json = XmlToJson(model.Xml);
                model.Xml = "";
                resM.First = true;
                resM.Second = model;

            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                resM.First = false;
                resM.Fourth = ex.Message;
            }

            ResponseWrite(resM);
        }
        /// <summary>
        /// 查询响应
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void GetTemplateByIDLinked(HttpRequest request, HttpResponse response)
        {
            string id = request.Params.Get("id");
            ResponseModel resM = new ResponseModel();

            try
            {
                // The service returns the template already merged with its linked content; only
                // the JSON conversion happens here, and a null result becomes an "<id> not exists"
                // message.
                ProgramModel model = ProService.FindTemplateByIDLinked(id);
                if (null != model)
                {
                    model.Json = XmlToJson(model.Xml);
                    resM.First = true;
                    resM.Second = model;
                }
                else
                {
                    resM.First = false;
                    resM.Fourth = id + " not exists";
                }
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                resM.First = false;
                resM.Fourth = ex.Message;
            }

            ResponseWrite(resM);
        }
        /// <summary>
        /// 查询响应
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void FindByState(HttpRequest request, HttpResponse response)
        {
            ResponseModel resM = new ResponseModel();
            string state = request.Params.Get("state");
            try
            {
                UserModel user = HttpContext.Current.Session["USER"] as UserModel;
                IList<ProgramModel> list;
                // Three tiers: a configured system account or a user with view-all power gets
                // every program in the state; a user with group power gets the programs owned by
                // the ids GetCurrentUserSubUserIds returns; anyone else gets only the programs
                // they own.
                if (Utility.SystemUserConfiguration.HasAccount(user.Account) || IfViewAllProgramPower(user))
                {
                    list = ProService.FindByState(state, false);
                }
                else
                {
                    List<string> userIds = IfViewUserGroupProgramPower(user) ? GetCurrentUserSubUserIds() : new List<string> { user.Id };
                    list = ProService.FindByStateUserId(state, userIds, false);
                }
                resM.First = true;
                resM.Second = list;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                resM.First = false;
                resM.Fourth = ex.Message;
            }

            ResponseWrite(resM);
        }
        /// <summary>
        /// 根据状态和用户组查询响应
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void FindByStateGroup(HttpRequest request, HttpResponse response)
        {
            ResponseModel resM = new ResponseModel();
            string state = request.Params.Get("state");
            try
            {
                UserModel user = HttpContext.Current.Session["USER"] as UserModel;
               List<string> userIds = new List<string>();

               IList<ProgramModel> list = new List<ProgramModel>();
               // Unlike FindByState, view-all power alone does not widen the query here: only a
               // configured system account gets the unfiltered list.
               if (Utility.SystemUserConfiguration.HasAccount(user.Account))
               {
                   list = ProService.FindByState(state, false);
               }
               else
               {
                   // With group power the sub-user ids are taken and, if view-all power is also
                   // held, every system user id is appended. Without group power only the user's
                   // own id is used, even when view-all is held. For example a group user with
                   // view-all whose group returns u1 and u2 queries u1, u2 and all system user
                   // ids.
                   if (IfViewUserGroupProgramPower(user))
                   {
                       userIds = GetCurrentUserSubUserIds();
                       if (IfViewAllProgramPower(user))
                       {
                           userIds.AddRange(Utility.SystemUserConfiguration.GetSystemUserIds());
                       }
                   }
                   else
                   {
                       userIds.Add(user.Id);
                   }

                   list = ProService.FindByStateUserId(state, userIds, false);
               }

               resM.First = true;
               resM.Second = list;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                resM.First = false;
                resM.Fourth = ex.Message;
            }

            ResponseWrite(resM);
        }

        /// <summary>
        /// 根据状态和用户id查询响应
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void FindByStateUserId(HttpRequest request, HttpResponse response)
        {
            ResponseModel resM = new ResponseModel();
            string state = request.Params.Get("state");
            try
            {
                UserModel user = HttpContext.Current.Session["USER"] as UserModel;
                // Without a session user nothing is filled in and the empty ResponseModel is
                // written.
                if (user != null)
                {
                    string account = string.Empty;
                    IList<ProgramModel> list = new List<ProgramModel>();
                    if (Utility.SystemUserConfiguration.HasAccount(user.Account) || IfViewAllProgramPower((UserModel)user))
                    {
                        // GlobalParam.IsDebug switches the boolean passed to the service here and
                        // in the user-id branch, and further down makes each result get written
                        // out through SerializeBin.
                        if (GlobalParam.IsDebug)
                        {
                            list = ProService.FindByState(state, true);
                        }
                        else
                        {
                            list = ProService.FindByState(state, false);
                        }
                           
                        
                        
                        resM.First = true;
                    }
                    else
                    {
                        resM.First = false;
                        // GetProgramPermission picks the scope: "all" gives the full state list,
                        // "curGroup" the programs of the group's ids, and any other value only the
                        // caller's own programs.
                        string power =  GetProgramPermission((UserModel)user);
                        if (power == "all")
                        {
                            list = ProService.FindByState(state, false);
                            resM.First = true;
                        }
                        else
                        {
                            List<string> userIds = new List<string>();
                            if (power == "curGroup")
                            {
                                userIds = GetCurrentUserSubUserIds();
                                resM.First = true;
                            }
                            else
                            {
                                // On this own-id path First stays false, so the client gets First
                                // false while Second still carries the caller's programs.
                                userIds.Add(user.Id);
                            }

                            if (GlobalParam.IsDebug)
                            {
                                list = ProService.FindByStateUserId(state, userIds, true);
                            }
                            else
                            {
                                list = ProService.FindByStateUserId(state, userIds, false);
                            }
                        }

                       
                    }

                    // In debug mode each program also gets its Json filled from Xml and is written
                    // as a .bin file under the site's /opt/data folder; outside debug this method
                    // leaves Json as the service returned it.
                    if (GlobalParam.IsDebug)
                    {
                        foreach (ProgramModel m in list)
                        {
                            m.Json = XmlToJson(m.Xml);
                            SerializeBin(m, request.MapPath("/opt/data/"));
                        }
                    }
                    resM.Second = list;
                }
                
               
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                resM.First = false;
                resM.Fourth = ex.Message;
            }

            ResponseWrite(resM);
        }
        /// <summary>
        /// 查询响应
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void FindTemplateByState(HttpRequest request, HttpResponse response)
        {
            ResponseModel resM = new ResponseModel();
            string state = request.Params.Get("state");
            try
            {
                // Templates are not filtered by user: anyone who passes the view permission gets
                // every template in the state, and no JSON conversion is applied.
                IList<ProgramModel> list = ProService.FindTemplateByState(state, false);
                resM.First = true;
                resM.Second = list;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                resM.First = false;
                resM.Fourth = ex.Message;
            }

            ResponseWrite(resM);
        }
        /// <summary>
        /// 查询响应
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void Read(HttpRequest request, HttpResponse response)
        {
            string strTemp = string.Empty;

            // Missing parameters fall back to page 1, start 0 and limit 1. These conversions sit
            // before the try block, so a non-numeric value throws out of Read instead of becoming
            // an error response.
            int nPage = 1;
            strTemp = request.Params.Get("page");
            if (!string.IsNullOrEmpty(strTemp)) nPage = Convert.ToInt32(strTemp);
            int nStart = 0;
            strTemp = request.Params.Get("start");
            if (!string.IsNullOrEmpty(strTemp)) nStart = Convert.ToInt32(strTemp);
            int nLimit = 1;
            strTemp = request.Params.Get("limit");
            if (!string.IsNullOrEmpty(strTemp)) nLimit = Convert.ToInt32(strTemp);
            string sortField = string.Empty;
            string sortType = string.Empty;
            // FindSorter fills the sort field and direction from the sort parameter through its
            // out arguments.
            FindSorter(request.Params.Get("sort"), out sortField, out sortType);

            ResponseModel resM = new ResponseModel();
            try
            {
                int count = 0;
                // count receives the total number of matches for Third so the client can page,
                // while list holds only the requested slice.
                IList<ProgramModel> list = ProService.PageFind(nPage, nStart, nLimit, sortField, sortType, out count);
                foreach (var model in list)
                {
                    // Stored records carry XML; each one is converted so the client can read Json.
                    model.Json = XmlToJson(model.Xml);
                }
                resM.First = true;
                resM.Second = list;
                resM.Third = count;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                resM.First = false;
                resM.Fourth = ex.Message;
            }

            ResponseWrite(resM);
        }
        /// <summary>
        /// 节目分类更新(前台实现)
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void UpdateCategoryId(HttpRequest request, HttpResponse response)
        {
            ProgramModel pro = new ProgramModel();

            // Reads the capitalized Id and CategoryId parameters, unlike the lowercase id used by
            // the other handlers.
            bool flag = ProService.UpdateCategoryId(request.Params.Get("Id"), request.Params.Get("CategoryId"));
        }

        /// <summary>
        /// 添加响应
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void Create(HttpRequest request, HttpResponse response)
        {
            string data = request.Params.Get("data");
            ResponseModel resM = new ResponseModel();
            try
            {
                UserModel user = HttpContext.Current.Session["USER"] as UserModel;
                ProgramModel input = JsonHelper.DeserializeObject<ProgramModel>(data);
                // FilterBadNameCharacter returns true when the name holds a forbidden character,
                // so true means reject; the early return writes the response itself because the
                // final ResponseWrite is skipped.
                if (FilterBadNameCharacter(input.Name))
                {
                    resM.First = false;
                    resM.Fourth = Translate("containillegalchar");
                    ResponseWrite(resM);
                    return;
                }


                // Json is the client's form; Xml is what the service stores and what the length
                // and size walkers below parse.
                input.Xml = JsonToXml(input.Json);
                input.CreateTime = input.ModifyTime = DateTime.Now;
                input.CreateUserId = input.ModifyUserId = user.Id;

                // Length and size are measured on the merged program, so content inside referenced
                // programs counts toward both figures.
                ProgramModel innerModel = GetInnerProgramModel(input.Xml);
                ElementData data1 = ElementDataHelper.Parse(innerModel.Xml);
                // Bak9 holds the play length as text and stays "0" except for states n and l. For
                // example a state n program whose root layout is time, with two elements of len 10
                // and 5, gets Bak9 "15".
                input.Bak9 = "0";
                if (input.State == "n" || input.State == "l")
                {
                    //只有首页和滚动节目需要播放长度
                    decimal programTime = GetProgramTime(data1);
                    input.Bak9 = programTime.ToString();
                }

                // Bak8 holds the summed media size as text and is set for every state.
                decimal programSize = GetProgramSize(data1);
                input.Bak8 = programSize.ToString();

                string newID = ProService.Add(input);

                input = null;
                // The record is read back by the new id, so the response and the timeline use what
                // was stored rather than the posted object; an empty id or a failed read leaves
                // input null.
                if (!string.IsNullOrEmpty(newID)) input = ProService.FindByID(newID);
                if (null != input)
                {
                    //time
                    timeService.CreateProgramLine(input);


                    input.Json = XmlToJson(input.Xml);
                    resM.First = true;
                    resM.Second = input;

                    ProService.AddActionLog(
                       new ActionLogModel
                       {
                           Actions = Translate("New Program") + ": " + input.Name,
                           Ip = ClientTool.GetIpAddress(),
                           Time = System.DateTime.Now,
                           Type = "programLog",
                           Account = user.Account,
                           UserName = user.Name
                       }
                    );
                }
                else
                {
                    resM.First = false;
                    // newID may be empty here, in which case the message is only " not exists".
                    resM.Fourth = newID + " not exists";
                }
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                resM.First = false;
                resM.Fourth = ex.Message;
            }
            ResponseWrite(resM);
        }

        /// <summary>
        /// 添加模板响应
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        public void CreateTemplate(HttpRequest request, HttpResponse response)
        {
            string data = request.Params.Get("data");
            ResponseModel resM = new ResponseModel();
            try
            {
                UserModel user = HttpContext.Current.Session["USER"] as UserModel;
                ProgramModel input = JsonHelper.DeserializeObject<ProgramModel>(data);
                // Templates skip the name check, the Bak8 and Bak9 measurements and the timeline;
                // they are only converted, stamped with time and user, and stored.
                input.Xml = JsonToXml(input.Json);
                input.CreateTime = input.ModifyTime = DateTime.Now;
                input.CreateUserId = input.ModifyUserId = user.Id;

                
                    
                string newID = ProService.AddTemplate(input);

                input = null;
                if (!string.IsNullOrEmpty(newID)) input = ProService.FindTemplateByID(newID);
                if (null != input)
                {
                    
                    input.Json = XmlToJson(input.Xml);
                    resM.First = true;
                    resM.Second = input;

                    // The log entry reuses the "New Program" text and the programLog type of
                    // program creation.
                    ProService.AddActionLog(
                       new ActionLogModel
                       {
                           Actions = Translate("New Program") + ": " + input.Name,
                           Ip = ClientTool.GetIpAddress(),
                           Time = System.DateTime.Now,
                           Type = "programLog",
                           Account = user.Account,
                           UserName = user.Name
                       }
                    );
                }
                else
                {
                    resM.First = false;
                    resM.Fourth = newID + " not exists";
                }
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                resM.First = false;
                resM.Fourth = ex.Message;
            }

            ResponseWrite(resM);
        }
        /// <summary>
        /// 更新响应
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void Update(HttpRequest request, HttpResponse response)
        {
            string data = request.Params.Get("data");
            ResponseModel resM = new ResponseModel();
            try
            {
                UserModel user = HttpContext.Current.Session["USER"] as UserModel;
                ProgramModel input = JsonHelper.DeserializeObject<ProgramModel>(data);
                if (null == input)
                {
                    resM.First = false;
                    resM.Fourth = "data " + tr("invalid");
                }
                else
                {
                    // The stored copy is read first both to reject unknown ids and to keep the old
                    // name for the "old->new" log line.
                    ProgramModel beforeModify = ProService.FindByID(input.Id);
                    if (null == beforeModify)
                    {
                        resM.First = false;
                        resM.Fourth = tr("programnotexist");
                        ResponseWrite(resM);
                        return;
                    }

                    if (FilterBadNameCharacter(input.Name))
                    {
                        resM.First = false;
                        resM.Fourth = Translate("containillegalchar");
                        ResponseWrite(resM);
                        return;
                    }

                    // Xml is rebuilt entirely from the posted Json, so the posted object has to
                    // carry the whole program, not just the changed fields.
                    input.Xml = JsonToXml(input.Json);
                    input.ModifyTime = DateTime.Now;
                    input.ModifyUserId = user.Id;

                    //bak9
                    ProgramModel innerModel = GetInnerProgramModel(input.Xml);
                    ElementData data1 = ElementDataHelper.Parse(innerModel.Xml);
                    input.Bak9 = "0";
                    if (input.State == "n" || input.State == "l")
                    {
                        //只有首页和滚动节目需要播放长度
                        decimal programTime = GetProgramTime(data1);
                        input.Bak9 = programTime.ToString();
                    }

                    decimal programSize = GetProgramSize(data1);
                    input.Bak8 = programSize.ToString();

                    bool flag = ProService.Modify(input);
                    if (flag)
                    {
                        //time
                        TimeLineService timeHelper = ServiceManager.GetByType(typeof(TimeLineService)) as TimeLineService;
                        timeHelper.CreateProgramLine(input);

                        resM.First = true;
                        // The response echoes the posted object with its new Xml, not a fresh read
                        // of the stored record.
                        resM.Second = input;

                        ProService.AddActionLog(
                           new ActionLogModel
                           {
                               Actions = Translate("Modify Program") + ": " + beforeModify.Name + "->" + input.Name,
                               Ip = ClientTool.GetIpAddress(),
                               Time = System.DateTime.Now,
                               Type = "programLog",
                               Account = user.Account,
                               UserName = user.Name
                           }
                        );
                    }
                    else
                    {
                        resM.First = false;
                        resM.Fourth = "update error";
                    }
                }
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                resM.First = false;
                resM.Fourth = ex.Message;
            }

            ResponseWrite(resM);
        }
        /// <summary>
        /// 更新响应
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void ProgramRename(HttpRequest request, HttpResponse response)
        {
            ResponseModel resM = new ResponseModel();
            string id = request.Params.Get("id");
            string name = request.Params.Get("name");
            // Both id and name are required; either one missing is reported with the
            // name-can-not-be-null text before any lookup.
            if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(name))
            {
                resM.First = false;
                resM.Fourth = Translate("name can not be null");
                ResponseWrite(resM);
                return;
            }

            try
            {
                if (FilterBadNameCharacter(name))
                {
                    resM.First = false;
                    resM.Fourth = Translate("containillegalchar");
                    ResponseWrite(resM);
                    return;
                }

                UserModel user = HttpContext.Current.Session["USER"] as UserModel;

                // Any program already using the name blocks the rename, including the program
                // being renamed, so renaming a program to its current name is refused.
                if (ProService.FindByName(name).Count > 0)
                {
                    resM.First = false;
                    resM.Fourth = tr("program_name") + " " + tr("cantduplicated");
                }
                else
                {
                    // If ModifyProgramName returns false nothing is set, so the response carries
                    // ResponseModel's defaults and no message.
                    bool flag = ProService.ModifyProgramName(id, name);
                    if (flag)
                    {
                        resM.First = true;
                        resM.Second = name;

                        ProService.AddActionLog(
                           new ActionLogModel
                           {
                               Actions = Translate("Modify ProgramName") + ": " + name,
                               Ip = ClientTool.GetIpAddress(),
                               Time = System.DateTime.Now,
                               Type = "programLog",
                               Account = user.Account,
                               UserName = user.Name
                           }
                        );
                    }

                }

            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                resM.First = false;
                resM.Fourth = ex.Message;
            }

            ResponseWrite(resM);
        }
        /// <summary>
        /// 删除响应
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void Destroy(HttpRequest request, HttpResponse response)
        {
            string data = request.Params.Get("data");
            ResponseModel resM = new ResponseModel();
            try
            {
                // data is a JSON array of program ids.
                List<string> idSet = JsonHelper.DeserializeObject<List<string>>(data);

                StringBuilder names = new StringBuilder();
                // Names are gathered before anything changes, for the log. For ids named X and Y
                // the builder holds "X,Y," and the Remove below drops the last comma. An empty id
                // list leaves the builder empty, so Remove throws and the catch reports the
                // message.
                foreach (var v in idSet)
                {
                    names.AppendFormat("{0},", ProService.FindByID(v).Name);
                }
                names.Remove(names.Length - 1, 1);

                // 先将节目保存到回收站，在回收站彻底删除
                UserModel user = HttpContext.Current.Session["USER"] as UserModel;
                // Programs are not deleted here: one program-type RecycleBinModel per id is
                // recorded, and final removal happens from the recycle bin.
                List<RecycleBinModel> recycled = new List<RecycleBinModel>();
                foreach (var v in idSet)
                {
                    recycled.Add(new RecycleBinModel { RecycleType = "program", ObjIdStr = v, CreateTime = DateTime.Now, CreateUserId = user.Id });
                }
                // The whole list goes to the recycle bin in one call, which returns one success
                // flag for all ids.
                bool flag = RecycleBinService.Add(recycled);
                if (flag)
                {
                    resM.First = true;

                    ProService.AddActionLog(
                           new ActionLogModel
                           {
                               Actions = Translate("Remove Program") + ": " + names.ToString(),
                               Ip = ClientTool.GetIpAddress(),
                               Time = System.DateTime.Now,
                               Type = "programLog",
                               Account = user.Account,
                               UserName = user.Name
                           }
                        );
                }
                else
                {
                    resM.First = false;
                    resM.Fourth = "update error";
                }
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                resM.First = false;
                resM.Fourth = ex.Message;
            }
            ResponseWrite(resM);
        }

        /// <summary>
        /// 删除模板响应
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void DeleteProgramTemplate(HttpRequest request, HttpResponse response)
        {
            string data = request.Params.Get("data");
            ResponseModel resM = new ResponseModel();
            try
            {
                List<string> idSet = JsonHelper.DeserializeObject<List<string>>(data);

                StringBuilder names = new StringBuilder();
                foreach (var v in idSet)
                {
                    names.AppendFormat("{0},", ProService.FindTemplateByID(v).Name);
                }
                names.Remove(names.Length - 1, 1);

                // Templates are removed directly through the service, without going through the
                // recycle bin.
                bool flag = ProService.DeleteProgramTemplateByIDSet(idSet);
                if (flag)
                {
                    resM.First = true;

                    // The session user is read only on success, where it is needed for the log
                    // entry.
                    UserModel user = HttpContext.Current.Session["USER"] as UserModel;

                    ProService.AddActionLog(
                           new ActionLogModel
                           {
                               Actions = Translate("Remove Program Template") + ": " + names.ToString(),
                               Ip = ClientTool.GetIpAddress(),
                               Time = System.DateTime.Now,
                               Type = "programLog",
                               Account = user.Account,
                               UserName = user.Name
                           }
                        );
                }
                else
                {
                    resM.First = false;
                    resM.Fourth = "update error";
                }
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                resM.First = false;
                resM.Fourth = ex.Message;
            }
            ResponseWrite(resM);
        }
        /// <summary>
        /// 按照ID查询响应
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void GetByID(HttpRequest request, HttpResponse response)
        {
            string id = request.Params.Get("id");
            ResponseModel resM = new ResponseModel();
            try
            {
                // Returns the stored record as is, without merging referenced programs;
                // GetByIDLinked is the merged variant.
                ProgramModel m = ProService.FindByID(id);
                if (null != m)
                {
                    m.Json = XmlToJson(m.Xml);
                    resM.First = true;
                    resM.Second = m;
                }
                else
                {
                    resM.First = false;
                    resM.Fourth = id + " not exists";
                }
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                resM.First = false;
                resM.Fourth = ex.Message;
            }

            ResponseWrite(resM);
        }
        /// <summary>
        /// 按照ID查询响应
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void GetByIDLinked(HttpRequest request, HttpResponse response)
        {
            string id = request.Params.Get("id");
            ResponseModel resM = new ResponseModel();
            try
            {
                // FindByIDLinked returns the program with its linked content already merged by the
                // service.
                ProgramModel model = ProService.FindByIDLinked(id);
                if (null != model)
                {
                    model.Json = XmlToJson(model.Xml);
                    resM.First = true;
                    resM.Second = model;
                }
                else
                {
                    resM.First = false;
                    resM.Fourth = id + " not exists";
                }
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                resM.First = false;
                resM.Fourth = ex.Message;
            }

            ResponseWrite(resM);
        }

        /// <summary>
        /// 节目json查询响应
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void GetJson(HttpRequest request, HttpResponse response)
        {
            string id = request.Params.Get("id");
            ResponseModel resM = new ResponseModel();
            try
            {
                ProgramModel m = ProService.FindByID(id);
                if (null != m)
                {
                    resM.First = true;
                    // Second holds only the JSON string here, not the whole model as GetByID
                    // sends.
                    resM.Second = XmlToJson(m.Xml);
                }
                else
                {
                    resM.First = false;
                    resM.Fourth = id + " not exists";
                }
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                resM.First = false;
                resM.Fourth = ex.Message;
            }

            ResponseWrite(resM);
        }
        /// <summary>
        /// 节目json查询响应
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void GetTemplateJson(HttpRequest request, HttpResponse response)
        {
            string id = request.Params.Get("id");
            ResponseModel resM = new ResponseModel();
            try
            {
                // Same as GetJson but reads from the template store.
                ProgramModel m = ProService.FindTemplateByID(id);
                if (null != m)
                {
                    resM.First = true;
                    resM.Second = XmlToJson(m.Xml);
                }
                else
                {
                    resM.First = false;
                    resM.Fourth = id + " not exists";
                }
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                resM.First = false;
                resM.Fourth = ex.Message;
            }

            ResponseWrite(resM);
        }

        /// <summary>
        /// Json转化为Xml
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        private string JsonToXml(string json)
        {
            // The JSON must be an object at the top; its fields become attributes of a root tag
            // named element. For example {"id":"a","elements":[{"type":"video"}]} becomes <element
            // id="a"><element type="video"/></element>.
            JObject jobject = JObject.Parse(json);
            XmlDocument doc = new XmlDocument();
            XmlNode root = doc.CreateElement("element");
            doc.AppendChild(root);
            Parse(jobject, root, doc);
            // Returns only the root's markup, with no XML declaration, which is what XmlToJson
            // expects as its first node.
            return root.OuterXml;
        }
        /// <summary>
        /// Json对象转化为Xml节点
        /// </summary>
        /// <param name="jobject"></param>
        /// <param name="node"></param>
        /// <param name="doc"></param>
        private void Parse(JObject jobject, XmlNode node, XmlDocument doc)
        {
            // Recurses over one JSON object: simple values become attributes and arrays become
            // repeated child elements. A field whose value is a plain nested object is neither a
            // JValue nor a JArray, so it is dropped.
            foreach (KeyValuePair<string, JToken> pair in jobject)
            {
                if (pair.Value is JValue)
                {
                    XmlAttribute attr = doc.CreateAttribute(pair.Key);
                    attr.Value = pair.Value.ToString();
                    // Boolean values are lowered so that True from ToString is stored as true.
                    if (pair.Value.Type == JTokenType.Boolean) attr.Value = pair.Value.ToString().ToLower();
                    node.Attributes.Append(attr);
                }
                else if (pair.Value is JArray)
                {
                    // The child tag is the array key minus its last character, so keys are
                    // expected to be plurals such as elements or items; XmlToJson adds the s back.
                    // An empty key makes Substring throw.
                    string childName = pair.Key;
                    childName = childName.Substring(0, childName.Length - 1);
                    JArray array = pair.Value as JArray;
                    // An empty array adds no children, so that key is absent when the XML is
                    // turned back into JSON.
                    for (int i = 0; i < array.Count; i++)
                    {
                        XmlNode child = doc.CreateElement(childName);
                        node.AppendChild(child);
                        // Each entry is reparsed as an object, so array entries must be JSON
                        // objects; a bare number or string in an array fails to parse.
                        JObject childObject = JObject.Parse(array[i].ToString());
                        Parse(childObject, child, doc);
                    }
                }
            }
        }
        /// <summary>
        /// Xml转化为Json
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        private string XmlToJson(string xml)
        {
            XmlDocument doc = new XmlDocument();
            // With XmlResolver cleared, LoadXml does not fetch external entities or DTDs named in
            // the stored text.
            doc.XmlResolver = null;
            doc.LoadXml(xml);
            JObject jobject = new JObject();
            // Starts from FirstChild, which is the root element only when the text has no
            // declaration or leading comment, as JsonToXml produces.
            Parse(doc.FirstChild, jobject);
            return jobject.ToString();
        }
        /// <summary>
        /// Xml节点转化为Json对象
        /// </summary>
        /// <param name="node"></param>
        /// <param name="jobject"></param>
        private void Parse(XmlNode node, JObject jobject)
        {
            // Every attribute becomes a string field, so numbers and booleans that went in as JSON
            // values come back as strings.
            for (int i = 0; i < node.Attributes.Count; i++)
            {
                XmlAttribute attr = node.Attributes[i];
                jobject[attr.Name] = attr.Value;
            }

            for (int i = 0; i < node.ChildNodes.Count; i++)
            {
                XmlNode child = node.ChildNodes[i];
                // Children are grouped into arrays under their tag name plus s, reversing
                // JsonToXml: element children land in elements, item children in items, keeping
                // document order.
                string key = child.Name + "s";
                JArray array = jobject[key] as JArray;
                if (null == array)
                {
                    array = new JArray();
                    jobject[key] = array;
                }
                JObject childObject = new JObject();
                Parse(child, childObject);
                array.Add(childObject);
            }
        }
        /// <summary>
        /// 找到节目内部关联的节目id
        /// </summary>
        /// <param name="programXml"></param>
        /// <returns></returns>
        private ProgramModel GetInnerProgramModel(string programXml)
        {
            // Wraps the raw XML in a throwaway model because the ProgramHelper calls take a model;
            // the returned model's Xml is the merged result and nothing else in it is set.
            ProgramModel mainP = new ProgramModel();
            mainP.Xml = programXml;

            //关联节目id
            List<string> innerPrograms = ProgramHelper.FindInnerProgramId(mainP);
            if (innerPrograms != null && innerPrograms.Count > 0)
            {
                List<ProgramModel> innerProgramModels = new List<ProgramModel>();
                foreach (string id in innerPrograms)
                {
                    // Referenced ids that do not resolve are skipped, so the merge simply leaves
                    // their content out.
                    ProgramModel innerP = ProService.FindByID(id);
                    if (innerP != null) innerProgramModels.Add(innerP);
                }

                ProgramHelper.CombineProgram(mainP, innerProgramModels);
            }

            return mainP;
        }

        //计算节目的播放长度
        private decimal GetProgramTime(ElementData data)
        {
            // Starts at the root with the root's own layout; any exception anywhere in the walk
            // yields 0 instead of failing the save.
            try
            {
                decimal t = new decimal(0);
                GetTime_Container(data, data["layout"], out t);

                return t;
            }
            catch (Exception ex)
            {
                return new decimal(0);
            }
        }
        //容器-自由布局
        private void GetTime_Container(ElementData data, string layoutType, out decimal timevalue)
        {
            // Layout values other than the three below leave the length at 0.
            timevalue = new decimal(0);
            switch (layoutType)
            {
                // absolute: children play side by side, so the container lasts as long as its
                // longest child.
                case "absolute":
                    GetTime_Container_Max(data, out timevalue);
                    break;
                case "time":
                    //第一次播放的时间是每个item时间相加
                    decimal t_time = new decimal(0);
                    // time: sums only each element's own len attribute and does not descend into
                    // items or nested containers. Elements with len 10, a missing len and 5 give
                    // 15, because an unparsable len counts as 0.
                    for (int i = 0; i < data.Elements.Count; i++)
                    {
                        decimal t = new decimal(0);
                        decimal.TryParse(data.Elements[i]["len"], out t);
                        t_time += t;
                    }
                    timevalue = t_time;
                    break;
                // timeSequence: the Union helper adds up the computed length of every child.
                case "timeSequence":
                    //时间并列，播放时间取最长
                    GetTime_Container_Union(data, out timevalue);
                    break;
            }
        }
        //容器-平铺方式-自由布局
        private void GetTime_Container_Max(ElementData data, out decimal timevalue)
        {
            decimal t = new decimal(0);
            decimal t2 = new decimal(0);
            for (int i = 0; i < data.Elements.Count; i++)
            {
                ElementData element = data.Elements[i];

                // The parent's layout, not the element's own, goes to the leaf helpers, so a
                // picture in an absolute container uses the absolute rules. Types not listed
                // contribute nothing. Children of 20, 45 and 30 seconds give 45.
                string p = element["type"];
                switch (p.ToLower())
                {
                    case "picture": case "web": case "flash": case "syncpicture": 
                        GetTime_ElementHasLen(element, data["layout"], out t2);
                        if (t2 > t)
                        {
                            t = t2;
                        }
                        break;
                    case "video":
                        GetTime_Video(element, data["layout"], out t2);
                        if (t2 > t)
                        {
                            t = t2;
                        }
                        break;
                    case "document":
                        GetTime_Document(element, data["layout"], out t2);
                        if (t2 > t)
                        {
                            t = t2;
                        }
                        break;
                    // Nested containers recurse with their own layout attribute.
                    case "container": //递归
                        GetTime_Container(element, element["layout"], out t2);
                        if (t2 > t)
                        {
                            t = t2;
                        }
                        break;
                }
            }
            timevalue = t;
        }
        //容器-平铺方式-时间并列
        private void GetTime_Container_Union(ElementData data, out decimal timevalue)
        {
            decimal t = new decimal(0);
            decimal t2 = new decimal(0);
            for (int i = 0; i < data.Elements.Count; i++)
            {
                ElementData element = data.Elements[i];

                string p = element["type"];
                switch (p.ToLower())
                {
                    case "picture": case "web": case "flash": case "syncpicture": 
                        GetTime_ElementHasLen(element, data["layout"], out t2);
                        // Lengths add up here rather than taking the maximum: children of 20, 45
                        // and 30 seconds give 95.
                        t += t2;
                        break;
                    case "video":
                        GetTime_Video(element, data["layout"], out t2);
                        t += t2;
                        break;
                    case "document":
                        GetTime_Document(element, data["layout"], out t2);
                        t += t2;
                        break;
                    case "container":
                        GetTime_Container(element, element["layout"], out t2);
                        t += t2;
                        break;
                }
            }
            timevalue = t;
        }

        //element包含len属性的内容播放时间。图片，web，flash,同步图片
        private void GetTime_ElementHasLen(ElementData data, string layoutType, out decimal timevalue)
        {
            decimal t = new decimal(0);
            switch (layoutType)
            {
                case "absolute":
                case "timeSequence":
                    {
                        // times is a repeat count; a missing, unparsable, zero or negative value
                        // becomes 1.
                        int.TryParse(data["times"], out int nTimes);
                        if (nTimes <= 0) nTimes = 1;
                        for (int i = 0; i < data.Items.Count; i++)
                        {
                            ItemData item = data.Items[i];
                            decimal d = new decimal(0);
                            if (decimal.TryParse(item["len"], out d))
                            {
                                // The repeat count multiplies only under timeSequence; under
                                // absolute each item counts once. Items of len 3 and 4 with times
                                // 2 give 14 under timeSequence and 7 under absolute. Items with an
                                // unparsable len are skipped.
                                if (layoutType == "timeSequence")
                                {
                                    d = d * nTimes;
                                }
                                t += d;
                            }
                        }
                        break;
                    }
                case "time":
                    {
                        // Under time the element's own len stands for the whole element and its
                        // items are ignored.
                        decimal.TryParse(data["len"], out t);
                        break;
                    }
                default:
                    {
                        // This value is replaced by the assignment after the switch, which sets t,
                        // still 0.
                        timevalue = new decimal(0);
                        break;
                    }
            }

            timevalue = t;
        }
        // 视频包含len属性的内容播放时间。
        private void GetTime_Video(ElementData data, string layoutType, out decimal timevalue)
        {
            decimal t = new decimal(0);
            switch (layoutType)
            {
                case "absolute":
                case "timeSequence":
                    {
                        int.TryParse(data["times"], out int nTimes);
                        if (nTimes <= 0) nTimes = 1;
                        for (int i = 0; i < data.Items.Count; i++)
                        {
                            ItemData item = data.Items[i];
                            // Video length comes from the Duration on the resource record found by
                            // src, not from an item len. Items without src are skipped and an
                            // unknown resource counts as 0. Clips of 30 and 15 with times 3 under
                            // timeSequence give 135.
                            string src = item["src"];
                            if (src != null)
                            {
                                ResourceModel Re = ResService.Find(src);
                                //计算总时间
                                decimal d = new decimal(0);
                                d = Re == null ? new decimal(0) : Re.Duration;
                                if (layoutType == "timeSequence")
                                {
                                    d = d * nTimes;
                                }
                                t += d;
                            }
                        }
                        break;
                    }
                case "time":
                    {
                        decimal.TryParse(data["len"], out t);
                        break;
                    }
                default:
                    {
                        timevalue = new decimal(0);
                        break;
                    }
            }

            timevalue = t;

        }
        //文档包含len属性的内容播放时间。
        private void GetTime_Document(ElementData data, string layoutType, out decimal timevalue)
        {
            decimal t = new decimal(0);
            switch (layoutType)
            {
                case "absolute":
                case "timeSequence":
                    {
                        int.TryParse(data["times"], out int nTimes);
                        if (nTimes <= 0) nTimes = 1;
                        for (int i = 0; i < data.Items.Count; i++)
                        {
                            ItemData item = data.Items[i];
                            decimal d = new decimal(0);
                            string src = item["src"];
                            if (string.IsNullOrEmpty(src))
                            {
                                continue;
                            }

                            // A document's pages are the png files in a folder named after the
                            // mapped source path plus .convert; an empty src or a missing folder
                            // skips the item.
                            string phsToDocument = HttpContext.Current.Server.MapPath(src);
                            string dir = phsToDocument + ".convert";
                            if (!Directory.Exists(dir))
                            {
                                continue;
                            }
                            string[] PngList = Directory.GetFiles(dir, "*.png");
                            int nPngCount = PngList.Length;

                            // Length is interval per page times page count, then times the repeat
                            // count under timeSequence: interval 5, 12 pages and times 2 give 120.
                            // An unparsable interval adds nothing.
                            if (decimal.TryParse(item["interval"], out d))
                            {
                                d = d * nPngCount;
                                if (layoutType == "timeSequence")
                                {
                                    d = d * nTimes;
                                }
                                t += d;
                            }

                        }
                        break;
                    }

                case "time":
                    {
                        decimal.TryParse(data["len"], out t);
                        break;
                    }
                default:
                    {
                        timevalue = new decimal(0);
                        break;
                    }
            }

            timevalue = t;
        }

        #region 计算节目大小
        private decimal GetProgramSize(ElementData data)
        {
            try
            {
                decimal t = new decimal(0);

                // Any exception in the sum returns 0, so a size failure never blocks saving the
                // program.
                ResourceService res = ServiceManager.GetByType(typeof(ResourceService)) as ResourceService;
                AdService adS = ServiceManager.GetByType(typeof(AdService)) as AdService;

                List<string> files = new List<string>();
                //图片和视频
                List<string> docConverts = new List<string>();
                List<string> applications = new List<string>();
                // CollectFiles fills the file list and the .convert folder list from the whole
                // element tree in one pass.
                ElementDataHelper.CollectFiles(files, docConverts, applications, data);

                foreach (string temp in files)
                {
                    string file = temp;
                    if (string.IsNullOrEmpty(file)) continue;

                    ResourceModel rInof = res.Find(file);
                    if (null == rInof) continue;

                    // Sizes come from the resource records rather than the disk; unknown files are
                    // skipped and non-positive sizes add nothing.
                    t += rInof.Size > 0 ? rInof.Size : 0;

                }
                //htm
                foreach (string temp in docConverts)
                {
                    string folder = temp;
                    string path = HttpContext.Current.Server.MapPath(folder);
                    // Only entries ending in .convert whose folder exists count; their png pages
                    // are measured on disk with FileInfo.Length.
                    if (string.IsNullOrEmpty(folder) || !folder.Trim().EndsWith(".convert") || !Directory.Exists(path)) continue;

                    string[] pics = Directory.GetFiles(path, "*.png");
                    foreach (string pic in pics)
                    {
                        FileInfo fInfo = new FileInfo(pic);
                        t += fInfo.Length;
                    }
                }

                // Each advertising list referenced in the program adds the recorded size of every
                // ad whose State is checked, using the ad's Name as the resource key.
                List<string> adIds = ElementDataHelper.CollectAdvertiseId(data);
                foreach (string id in adIds)
                {
                    List<AdModel> ads = adS.FindByAdListId(id);
                    foreach (AdModel adm in ads)
                    {
                        if (adm.State != "checked") continue;
                        ResourceModel rInof = res.Find(adm.Name);
                        if (null == rInof) continue;
                        t += rInof.Size > 0 ? rInof.Size : 0;
                    }
                }

                return t;
            }
            catch (Exception ex)
            {
                return new decimal(0);
            }
        }

        #endregion

        /// <summary>
        /// 查询响应
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void GetElementOrItemStartTime(HttpRequest request, HttpResponse response)
        {
            string id = request.Params.Get("id");
            string programSendId = request.Params.Get("programSendId");
            ResponseModel resM = new ResponseModel();

            try
            {
                // programSendId picks a send record; if none matches, nothing is set and the
                // default response is written. Otherwise its program is loaded and merged, so ids
                // inside referenced programs can be found too.
                ProgramSendModel s = ProgramSendService.FindById(programSendId);
                if (null != s)
                {
                    ProgramModel model = ProService.FindByID(s.ProgramId);
                    ProgramModel innerModel = GetInnerProgramModel(model.Xml);
                    ElementData data = ElementDataHelper.Parse(innerModel.Xml);

                    bool find = false;
                    decimal startTime = new decimal(0);

                    // startTime receives the offset in seconds from the program's start to the
                    // element or item whose id matches; find tells whether it was found.
                    GetStartTime_Container(id, data, data["layout"], out startTime, out find);

                    resM.First = true;
                    if (find)
                    {
                        // The answer is the send time plus that offset, as DateTime.ToString text:
                        // an offset of 90 gives the send time plus a minute and a half. When the
                        // id is not found First is still true but Second is left unset.
                        resM.Second = s.SendTime.AddSeconds((double)startTime).ToString();
                    }
                    
                }
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                resM.First = false;
                resM.Fourth = ex.Message;
            }

            ResponseWrite(resM);
        }

        //查询指定containerId开始执行的时间
        private void GetStartTime_Container(string id, ElementData data, string layoutType, out decimal timevalue,out  bool find)
        {
            // Ids compare case-insensitively. If the container itself is the target it starts at
            // offset 0 within itself, and the caller adds whatever came before it.
            find = false;
            timevalue = new decimal(0);
            if (data["id"].ToLower() == id.ToLower())
            {
                find = true;
                return;
            }

            switch (layoutType)
            {
                // absolute children start together; time and timeSequence both play children one
                // after another, so both use the sequential search. Other layouts leave offset 0
                // and find false.
                case "absolute":
                    GetStartTime_Container_Max(id, data, out timevalue,out find);
                    break;
                case "time":
                case "timeSequence":
                    GetStartTime_Container_Union(id, data, out timevalue, out find);
                    break;
            }
        }
        //查询指定containerId开始执行的时间--容器-平铺方式-自由布局
        private void GetStartTime_Container_Max(string id, ElementData data, out decimal timevalue, out bool find)
        {
            find = false;
            decimal t = new decimal(0);
            decimal max = new decimal(0);
            for (int i = 0; i < data.Elements.Count; i++)
            {
                // t is reset each pass, so a direct match on a child leaves t at 0: every child of
                // an absolute container starts when the container starts.
                t = new decimal(0);
                ElementData element = data.Elements[i];
                if (element["id"].ToLower() == id.ToLower())
                {
                    find = true;
                    break;
                }

                string p = element["type"];
                switch (p.ToLower())
                {
                    case "picture":
                    case "web":
                    case "flash":
                    case "syncpicture":
                        GetStartTime_ElementHasLen(id, element, data["layout"], out t, out find);
                        break;
                    case "video":
                        GetStartTime_Video(id, element, data["layout"], out t, out find);
                        break;
                    case "document":
                        GetStartTime_Document(id, element, data["layout"], out t, out find);
                        break;
                    case "container":   //递归
                        GetStartTime_Container(id, element, element["layout"], out t, out find);
                        break;
                }

                // When the target lies inside this child, the child's inner offset is the answer;
                // otherwise the child's full length only updates max.
                if (find)
                {
                    find = true;
                    break;
                }
                if (t > max) max = t;
            }
            // Found gives the offset inside the matching child; not found gives the longest child,
            // the same length GetTime_Container_Max computes, so a parent sequence can add it.
            timevalue = find ? t : max;
        }
        //查询指定containerId开始执行的时间--容器-平铺方式-时间并列
        private void GetStartTime_Container_Union(string id, ElementData data, out decimal timevalue, out bool find)
        {
            decimal t = new decimal(0);
            decimal t2 = new decimal(0);
            find = false;

            for (int i = 0; i < data.Elements.Count; i++)
            {
                ElementData element = data.Elements[i];
                // A direct match stops before its own length is added, so t is the sum of the
                // elements before it: with lengths 10 and 20 ahead of the target, it starts at 30.
                if (element["id"].ToLower() == id.ToLower())
                {
                    find = true;
                    break;
                }

                string p = element["type"];
                switch (p.ToLower())
                {
                    case "picture":
                    case "web":
                    case "flash":
                    case "syncpicture":
                        GetStartTime_ElementHasLen(id, element, data["layout"], out t2, out find);
                        break;
                    case "video":
                        GetStartTime_Video(id, element, data["layout"], out t2, out find);
                        break;
                    case "document":
                        GetStartTime_Document(id, element, data["layout"], out t2, out find);
                        break;
                    case "container":   //递归
                        GetStartTime_Container(id, element, element["layout"], out t2, out find);
                        break;
                }

                // When find came back true, t2 is the offset inside this element, so t becomes the
                // preceding total plus that inner offset.
                t += t2;
                if (find)
                {
                    timevalue = t;
                    break;
                }
            }

            // When nothing matched, t is the total of all children, which the caller uses as this
            // container's length.
            timevalue = t;
        }
        //element查询指定containerId开始执行的时间
        private void GetStartTime_ElementHasLen(string id, ElementData data, string layoutType, out decimal timevalue, out bool find)
        {
            find = false;
            decimal t = new decimal(0);
            switch (layoutType)
            {
                case "absolute":
                case "timeSequence":    //时间
                    {
                        int.TryParse(data["times"], out int nTimes);
                        if (nTimes <= 0) nTimes = 1;
                        // Under absolute and timeSequence a matching item's offset is the sum of
                        // the items before it, each multiplied by times under timeSequence. With
                        // no match t becomes the element's full length, as in
                        // GetTime_ElementHasLen.
                        for (int i = 0; i < data.Items.Count; i++)
                        {
                            ItemData item = data.Items[i];
                            if (item["id"].ToLower() == id.ToLower())
                            {
                                find = true;
                                break;
                            }

                            decimal d = new decimal(0);
                            if (decimal.TryParse(item["len"], out d))
                            {
                                if (layoutType == "timeSequence")
                                {
                                    d = d * nTimes;
                                }
                                t += d;
                            }
                        }
                        break;
                    }
                case "time":
                    {
                        // Under time the items before the match are summed the same way but
                        // without the repeat count.
                        for (int i = 0; i < data.Items.Count; i++)
                        {
                            ItemData item = data.Items[i];
                            if (item["id"].ToLower() == id.ToLower())
                            {
                                find = true;
                                break;
                            }

                            decimal d = new decimal(0);
                            if (decimal.TryParse(item["len"], out d))
                            {
                                t += d;
                            }
                        }

                        // Without a match the element's own len replaces the item sum, because a
                        // time-layout element lasts its len.
                        if (!find)
                        {
                            decimal.TryParse(data["len"], out t);
                        }

                        break;
                    }
                default:
                    {
                        timevalue = new decimal(0);
                        break;
                    }
            }

            timevalue = t;
        }
        // 视频包含len属性的内容播放时间。
        private void GetStartTime_Video(string id, ElementData data, string layoutType, out decimal timevalue, out bool find)
        {
            find = false;
            decimal t = new decimal(0);
            switch (layoutType)
            {
                // Unlike GetTime_Video, time layout also walks the items here so an item inside
                // can be located; item spans come from the resource Duration and repeat only under
                // timeSequence.
                case "absolute":
                case "time":
                case "timeSequence":
                    {
                        int.TryParse(data["times"], out int nTimes);
                        if (nTimes <= 0) nTimes = 1;
                        for (int i = 0; i < data.Items.Count; i++)
                        {
                            ItemData item = data.Items[i];
                            if (item["id"].ToLower() == id.ToLower())
                            {
                                find = true;
                                break;
                            }

                            string src = item["src"];
                            if (src != null)
                            {
                                ResourceModel Re = ResService.Find(src);
                                //计算总时间
                                decimal d = new decimal(0);
                                d = Re == null ? new decimal(0) : Re.Duration;
                                if (layoutType == "timeSequence")
                                {
                                    d = d * nTimes;
                                }
                                t += d;
                            }
                        }

                        // Only when nothing matched does time layout fall back to the element's
                        // len as its length.
                        if (layoutType == "time" && !find)
                        {
                            decimal.TryParse(data["len"], out t);
                        }
                        break;
                    }
                default:
                    {
                        timevalue = new decimal(0);
                        break;
                    }
            }

            timevalue = t;

        }
        //文档包含len属性的内容播放时间。
        private void GetStartTime_Document(string id, ElementData data, string layoutType, out decimal timevalue, out bool find)
        {
            find = false;
            decimal t = new decimal(0);
            switch (layoutType)
            {
                // Same walk as the video version, with each item's span being interval times the
                // png page count in its .convert folder.
                case "absolute":
                case "time":
                case "timeSequence":
                    {
                        int.TryParse(data["times"], out int nTimes);
                        if (nTimes <= 0) nTimes = 1;
                        for (int i = 0; i < data.Items.Count; i++)
                        {
                            ItemData item = data.Items[i];
                            if (item["id"].ToLower() == id.ToLower())
                            {
                                find = true;
                                break;
                            }

                            decimal d = new decimal(0);
                            string src = item["src"];
                            if (string.IsNullOrEmpty(src))
                            {
                                continue;
                            }

                            string phsToDocument = HttpContext.Current.Server.MapPath(src);
                            string dir = phsToDocument + ".convert";
                            if (!Directory.Exists(dir))
                            {
                                continue;
                            }
                            string[] PngList = Directory.GetFiles(dir, "*.png");
                            int nPngCount = PngList.Length;

                            if (decimal.TryParse(item["interval"], out d))
                            {
                                d = d * nPngCount;
                                if (layoutType == "timeSequence")
                                {
                                    d = d * nTimes;
                                }
                                t += d;
                            }
                        }

                        if (layoutType == "time" && !find)
                        {
                            decimal.TryParse(data["len"], out t);
                        }
                        break;
                    }

                default:
                    {
                        timevalue = new decimal(0);
                        break;
                    }
            }

            timevalue = t;
        }

        //其他辅助
        /// <summary>
        /// 过滤节目名称中不合规范的字符
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private bool FilterBadNameCharacter(string value)
        {
            // Returns true when the name must be rejected. Empty names and names over 256
            // characters return false, so this check does not reject them.
            if (string.IsNullOrEmpty(value) || value.Length > 256) return false;
            // Any one of the listed punctuation marks fails the name: "a/b" and "x(1)" match,
            // while "news-01" and "spring sale" do not.
            Match m = Regex.Match(value, @"[$%^\(\)+=:;""'|\\<,>?/\[\]\{\}]+");
            return m.Success;
        }

        /// <summary>
        /// 更新节目备注响应
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void ModifyProgramRemark(HttpRequest request, HttpResponse response)
        {
            ResponseModel resM = new ResponseModel();
            try
            {
                string id = request.Params.Get("id");
                string remark = request.Params.Get("remark");
                // First carries the service's boolean result directly, and no log entry is
                // written.
                resM.First = ProService.ModifyProgramRemark(id, remark);
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                resM.First = false;
                resM.Fourth = ex.Message;
            }

            ResponseWrite(resM);
        }

        /// <summary>
        /// 节目加密响应
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void ModifyProgramLock(HttpRequest request, HttpResponse response)
        {
            ResponseModel resM = new ResponseModel();
            try
            {
                string id = request.Params.Get("id");
                // The lockPassword parameter is read into a variable named remark and passed on as
                // the lock value.
                string remark = request.Params.Get("lockPassword");
                resM.First = ProService.ModifyProgramLock(id, remark);
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                resM.First = false;
                resM.Fourth = ex.Message;
            }

            ResponseWrite(resM);
        }
        /// <summary>
        /// 判定加密密码是否正确
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void ProgramLockIsOk(HttpRequest request, HttpResponse response)
        {
            ResponseModel resM = new ResponseModel();
            try
            {
                string id = request.Params.Get("id");
                string remark = request.Params.Get("lockPassword");
                // First is true when the service accepts the id and password pair; nothing else is
                // returned.
                resM.First = ProService.ProgramLockIsOk(id, remark);
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                resM.First = false;
                resM.Fourth = ex.Message;
            }

            ResponseWrite(resM);
        }


        #region 序列化工具类
        private void SerializeBin(ProgramModel model, string basedir)
        {
            // Writes the whole model with BinaryFormatter, so ProgramModel and everything it holds
            // must be marked serializable or Serialize throws.
            System.Runtime.Serialization.IFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            if (!Directory.Exists(basedir))
            {
                Directory.CreateDirectory(basedir);
            }
            // The file name is the program name plus .bin, so programs sharing a name write to the
            // same file.
            using (Stream fsout = new FileStream(Path.Combine(basedir, model.Name + ".bin"), FileMode.OpenOrCreate))
            {
                bf.Serialize(fsout, model);
            }
        }

        #endregion
        #endregion
        #region 导入导出

        /// <summary>
        /// Resolves the same ResourceService as ResService.
        /// </summary>
        private ResourceService ReService
        {
            get { return ServiceManager.GetByType(typeof(ResourceService)) as ResourceService; }
        }
        private string ToVisualPath(string PhysicalPath)
        {
            // Strips the site root's physical path and turns backslashes into slashes; the input
            // must lie under the root or Substring throws. If the root maps to C:\site\ then
            // C:\site\opt\a\b.jpg becomes /opt/a/b.jpg.
            string server_path = HttpContext.Current.Server.MapPath("/");
            string VisualPath = "/" + PhysicalPath.Substring(server_path.Length).Replace("\\", "/");
            return VisualPath;
        }
        private ResourceModel NewResourceModel(string file, long size, string category, string uname, decimal duration)
        {
            // Builds an unsaved record: the name drops the extension, the extension keeps its
            // leading dot, Hash is empty and State starts at 0.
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
                State = 0,

            };
        }
        private bool IsVideoFile(string fileName)
        {
            // Each of these extension tests looks only at the final extension, ignoring case; the
            // lists are matched exactly as written.
            Regex r = new Regex(@"\.(mp4|3gp|rmvb|rm|avi|wmv|mkv|mpg|flv|mov|vob|f4v|mepg)$", RegexOptions.IgnoreCase);
            return r.IsMatch(fileName);
        }
        private bool IsMusicFile(string fileName)
        {
            Regex r = new Regex(@"\.(mp3|wma|ape|flac|wave)$", RegexOptions.IgnoreCase);
            return r.IsMatch(fileName);
        }
        private bool IsDocumentFile(string fileName)
        {
            Regex r = new Regex(@"\.(doc|docx|xls|xlsx|ppt|pptx|pdf)$", RegexOptions.IgnoreCase);
            return r.IsMatch(fileName);
        }
        //服务器页面，或落在/opt之外（bin、App_Code、站点根）的文件
        private bool IsServerExecutableFile(string filePath)
        {
            Regex r = new Regex(@"\.(aspx|ascx|ashx|asmx|asax|asp|axd|svc|config|cshtml|vbhtml|master|soap|rem|php|jsp|shtml|shtm|stm)$", RegexOptions.IgnoreCase);
            // True for server-page and config extensions, or for any path not under the mapped
            // /opt folder, so CopyFolder only writes new files inside /opt with ordinary
            // extensions.
            return r.IsMatch(filePath) || !filePath.StartsWith(HttpContext.Current.Server.MapPath("/opt"), StringComparison.OrdinalIgnoreCase);
        }
        private bool IsPictureFile(string fileName)
        {
            Regex r = new Regex(@"\.(jpg|png|bmp|gif|ico|jpeg)$", RegexOptions.IgnoreCase);
            return r.IsMatch(fileName);
        }

        //获取播放长度
        private decimal GetVideoOrMusicLength(string fileName)
        {
            try
            {
                string length = "";
                decimal duration = 0;
                using (System.Diagnostics.Process Pro = new System.Diagnostics.Process())
                {
                    HttpRequest request = HttpContext.Current.Request;

                    // Runs the executable at WebConfiguration.FfmpegPath with -i on the file and
                    // reads its error stream, where the Duration line is looked for.
                    Pro.StartInfo.UseShellExecute = false;
                    Pro.StartInfo.ErrorDialog = false;
                    Pro.StartInfo.RedirectStandardError = true;
                    Pro.StartInfo.CreateNoWindow = false;
                    Pro.StartInfo.FileName = WebConfiguration.FfmpegPath;
                    if (File.Exists(fileName))
                    {
                        Pro.StartInfo.Arguments = " -i \"" + fileName + "\"";
                        Pro.Start();
                        StreamReader readError = Pro.StandardError;
                        // WaitForExit is capped at one second, but ReadToEnd still blocks until
                        // the process closes its error stream.
                        Pro.WaitForExit(1000);
                        string strOuput = readError.ReadToEnd();

                        if (!string.IsNullOrEmpty(strOuput))
                        {
                            // Takes the eight characters after the last "Duration: ", such as
                            // 00:02:05. Without the marker LastIndexOf gives -1 and the slice
                            // starts at index 9; text that does not parse yields 0 through
                            // GetSeconds, and a too-short output throws into the catch, which also
                            // returns 0.
                            strOuput = strOuput.Substring(strOuput.LastIndexOf("Duration: ") + "Duration: ".Length, "00:00:00".Length);

                            length = strOuput;
                        }

                        Pro.Close();
                    }
                }
                // Both 00:00:00 and an empty string, from no output or a missing file, end as 0.
                if (length != "00:00:00")
                {
                    duration = System.Convert.ToDecimal(GetSeconds(length));
                }

                return duration;

            }
            catch (Exception ex)
            {
                return new decimal(0);
            }
        }
        private double GetSeconds(string duration)
        {


            DateTime converted;
            DateTime presentTime = DateTime.Now;
            presentTime = presentTime.Date;
            // Parses hh:mm:ss as a time of day on today's date and subtracts today's midnight,
            // leaving the seconds: "00:02:05" gives 125. Text that does not parse gives 0.
            if (DateTime.TryParse(duration, out converted))
            {
                TimeSpan a = TimeSpan.FromTicks(converted.Ticks);
                presentTime = DateTime.Now;
                presentTime = presentTime.Date;
                TimeSpan b = TimeSpan.FromTicks(presentTime.Ticks);
                var c = a.Subtract(b);
                return c.TotalSeconds;
            }
            return 0;
        }

        //文件夹拷贝,目前只导入1层
        private void CopyFolder(string srcDir, string dstDir)
        {
            // Copies a tree: files at this level first, then every subdirectory through the
            // recursive call at the end, creating destination folders as needed.
            if (!Directory.Exists(dstDir)) Directory.CreateDirectory(dstDir);
            DirectoryInfo srcInfo = new DirectoryInfo(srcDir);
            FileInfo[] srcInfoList = srcInfo.GetFiles();
            foreach (var file in srcInfoList)
            {
                string filePath = Path.Combine(dstDir, file.Name);
                // Existing destination files are never overwritten, and files
                // IsServerExecutableFile flags are not copied; neither kind is registered as a
                // resource.
                if (!File.Exists(filePath) && !IsServerExecutableFile(filePath))
                {
                    file.CopyTo(filePath);
                    // .hash files and files ending .preview.flv or .preview.jpg are copied but not
                    // registered as resources.
                    if (file.Extension == ".hash" || file.Name.EndsWith(".preview.flv") || file.Name.EndsWith(".preview.jpg"))
                    {
                        continue;
                    }

                    // Resources are keyed by site-relative path, so a file whose path is already
                    // recorded reuses that record.
                    ResourceModel re = ResService.Find(this.ToVisualPath(filePath));

                    if (null == re)
                    {
                        UserModel curUser = System.Web.HttpContext.Current.Session["USER"] as UserModel;

                        string type = "";
                        // The category follows the extension tests in order; a file matching none
                        // of them gets an empty category.
                        if (IsVideoFile(file.Name))
                        {
                            type = "video";
                        }
                        else if (IsMusicFile(file.Name))
                        {
                            type = "audio";
                        }
                        else if (IsDocumentFile(file.Name))
                        {
                            type = "document";
                        }
                        else if (IsPictureFile(file.Name))
                        {
                            type = "picture";
                        }
                        re = NewResourceModel(this.ToVisualPath(filePath), file.Length, type, null == curUser ? "" : curUser.Name, 0.0M);
                    }


                    // Only videos are probed for length, and only when the recorded duration is
                    // under one second; audio keeps 0.
                    if (this.IsVideoFile(file.Name))
                    {
                        //视频
                        if (re.Duration < 1.0M)
                        {
                            re.Duration = this.GetVideoOrMusicLength(file.FullName);
                        }
                    }

                    //暂时状态，为了前台显示
                    re.State = 1;
                    ResService.Save(re);

                }
            }

            DirectoryInfo[] srcSubInfoList = srcInfo.GetDirectories();
            foreach (var subDir in srcSubInfoList)
            {
                CopyFolder(Path.Combine(srcDir, subDir.Name), Path.Combine(dstDir, subDir.Name));
            }
        }

        //导入节目
        private void ImportProgram(HttpRequest request, HttpResponse response)
        {
            ResponseModel resM = new ResponseModel();
            try
            {
                //程序解压到当前用户下的temp
                Guid oGuid = Guid.NewGuid();
                //在服务器上创建解压文件目录
                string uploadFileBasePath = "/opt/temp/program/import/" + oGuid.ToString("D") + "/import";


                string uploadFileBasePath_phs = request.MapPath(uploadFileBasePath);
                if (System.IO.Directory.Exists(uploadFileBasePath_phs))
                {
                    System.IO.Directory.Delete(uploadFileBasePath_phs, true);
                }
                System.IO.Directory.CreateDirectory(uploadFileBasePath_phs);

                //================================
                //所有文件
                HttpPostedFile uploadFile = request.Files[0];


                //文件名
                string fileName = System.IO.Path.GetFileName(uploadFile.FileName);
                string filePath = System.IO.Path.Combine(uploadFileBasePath_phs, fileName);
                uploadFile.SaveAs(filePath);


                //================================
                //解压
                ICSharpCode.SharpZipLib.Zip.FastZip fastZip = new ICSharpCode.SharpZipLib.Zip.FastZip();
                fastZip.ExtractZip(filePath, uploadFileBasePath_phs, string.Empty);


                //================================
                //导入节目
                string programFolderPath = Path.Combine(uploadFileBasePath_phs, "programs");
                // The archive must contain a programs folder with at least one file: a missing
                // folder makes GetFiles throw and an empty one throws no program file, both
                // reported through the catch.
                string[] files = System.IO.Directory.GetFiles(programFolderPath);
                if (files == null || 0 == files.Length) throw new Exception("no program file");

                List<ProgramModel> programModels = new List<ProgramModel>();
                foreach (var f in files)
                {
                    // Each file holds one program as JSON; its Xml field is used as is, without
                    // conversion from Json.
                    ProgramModel mode = JsonHelper.DeserializeObject<ProgramModel>(File.ReadAllText(f));
                    programModels.Add(mode);
                }


                //导入所有节目素材
                string resourceFolderPath = HttpContext.Current.Server.MapPath(uploadFileBasePath + "/resource");
                string targetBasePath = HttpContext.Current.Server.MapPath("/");
                // resource mirrors the site's folder layout from the root down; when it is absent,
                // no media are copied.
                if (Directory.Exists(resourceFolderPath)) this.CopyFolder(resourceFolderPath, targetBasePath);

                //导入所有节目
                ProgramService ProService = ServiceManager.GetByType(typeof(ProgramService)) as ProgramService;

                //1.更新引用的节目id，与节目同步的bug
                //（主)节目i----》  （内部）节目j   序列化顺序为 j,i
                //导入时因为为j并未导入，新的引用id为空。
                // Sorted so that the inner programs come first and the main one (state n) last;
                // programs of the same state do not link each other.
                programModels.Sort((lhs, rhs) =>
                {
                    string beforeState = lhs.State;
                    string afterState = rhs.State;

                    if (beforeState == afterState) return 0;
                    // A state n program sorts after any other, and programs of equal state compare
                    // equal.
                    if (beforeState == "n") return 1;
                    return -1;
                });

                // Pairs of old id and new id, in insertion order.
                List<KeyValuePair<string, string>> dic = new List<KeyValuePair<string, string>>();

                string newNProgramId = string.Empty;
                DateTime now = System.DateTime.Now;
                UserModel curUser = System.Web.HttpContext.Current.Session["USER"] as UserModel;
                for (int i = 0; i < programModels.Count; i++)
                {
                    ProgramModel v = programModels[i];
                    //替换里面引用的节目
                    foreach (KeyValuePair<string, string> ktemp in dic)
                    {
                        v.Xml = v.Xml.Replace(ktemp.Key, ktemp.Value);
                    }

                    v.CreateTime = now;
                    v.ModifyTime = now;
                    v.CreateUserId = curUser.Id;
                    v.ModifyUserId = curUser.Id;

                    string oldId = v.Id;
                    string newId = ProService.Add(v);
                    dic.Add(new KeyValuePair<string, string>(oldId, newId));
                    // After the loop this holds the id of the last program inserted, which the
                    // sort makes the state n program when one exists.
                    newNProgramId = newId;

                }

                //生成timeline节目
                ProgramModel nProgram = ProService.FindByID(newNProgramId);
                if (null != nProgram)
                {
                    TimeLineService timeService = ServiceManager.GetByType(typeof(TimeLineService)) as TimeLineService;
                    timeService.CreateProgramLine(nProgram);
                    nProgram.Json = XmlToJson(nProgram.Xml);
                    resM.Second = nProgram;
                    resM.First = true;


                    ProService.AddActionLog(
                           new ActionLogModel
                           {
                               Actions = Translate("Import Program") + ": " + nProgram.Name,
                               Ip = ClientTool.GetIpAddress(),
                               Time = System.DateTime.Now,
                               Type = "programLog",
                               Account = curUser.Account,
                               UserName = curUser.Name
                           }
                        );
                }
                else
                {
                    resM.First = false;
                }
            }
            catch (Exception ex)
            {
                resM.First = false;
                resM.Fourth = ex.Message;
            }

            ResponseWrite(resM);
        }
        #endregion
    }
}
