/*
 * Serves the program editor, picking a handler by the action parameter and replying with a
 * ResponseModel: First is success, Second the payload, Third a total and Fourth an error message.
 * Programs arrive as JSON and are stored as XML; JsonToXml and XmlToJson convert between the two,
 * and every read converts the stored XML back. Create and Update merge linked inner programs, then
 * walk the element tree to store a duration in Bak9 and a size in Bak8. Imports unpack a zip of
 * programs and resources. Start-time queries walk the same tree to find when an element plays
 * after a send.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RendaDex.Media.Model;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.File;
using RendaDex.Media.Model.ProgramData;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Serialization;
using RendaDex.Media.Service;
using RendaDex.Media.Web.BehindCode.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Xml;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    public class ProgramResponder : BaseResponder, IResponder
    {
        #region IResponder Members

        public string ID
        {
            get
            {
                return "program";
            }
        }

        #endregion

        /// <summary>
        /// Services are looked up in ServiceManager on every access, so each property returns
        /// whatever instance is registered at that moment. The other service properties below work
        /// the same way.
        /// </summary>
        public ResourceService ResService
        {
            get
            {
                return ServiceManager.GetByType(typeof(ResourceService)) as ResourceService;
            }
        }

        public ProgramService ProService
        {
            get
            {
                return ServiceManager.GetByType(typeof(ProgramService)) as ProgramService;
            }
        }

        public TimeLineService timeService
        {
            get
            {
                return ServiceManager.GetByType(typeof(TimeLineService)) as TimeLineService;
            }
        }

        public ProgramSendService ProgramSendService
        {
            get
            {
                return ServiceManager.GetByType(typeof(ProgramSendService)) as ProgramSendService;
            }
        }

        public RecycleBinService recycleBinService
        {
            get
            {
                return ServiceManager.GetByType(typeof(RecycleBinService)) as RecycleBinService;
            }
        }

        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            // The action is trimmed and lower-cased before matching. A missing or unknown action
            // matches no case, and nothing is written to the response.
            string action = request.Params["action"];
            if (action != null)
                action = action.Trim().ToLower();

            switch (action)
            {
                case "read":
                    Read(request, response); break;
                case "findbystate":
                    FindByState(request, response); break;
                case "findbystategroup":
                    FindByStateGroup(request, response); break;
                case "findbystateuserid":
                    FindByStateUserId(request, response); break;
                case "findtemplatebystate":
                    FindTemplateByState(request, response); break;
                case "create":
                    Create(request, response); break;
                case "createtemplate":
                    CreateTemplate(request, response); break;
                case "update":
                    Update(request, response); break;
                case "programrename":
                    ProgramRename(request, response); break;
                // The client must send "destory" to delete; the label is matched literally.
                case "destory":
                    Destroy(request, response); break;
                case "getbyid":
                    GetByID(request, response); break;
                case "getbyidlinked":
                    GetByIDLinked(request, response); break;
                case "importprogram":
                    ImportProgram(request, response);break;
                case "findjson":
                    GetJson(request, response); break;
                case "previewlinked":
                    PreviewLinked(request, response); break;
                case "gettemplatebyidlinked":
                    GetTemplateByIDLinked(request, response); break;
                case "findtemplatejson":
                    GetTemplateJson(request, response); break;
                case "deletetemplate":
                    DeleteProgramTemplate(request, response); break;
                case "getelementoritemstarttime":
                    GetElementOrItemStartTime(request, response); break;
                // Accepted but do nothing, so no response body is written.
                case "addtemplate":   //---------过时------------
                    break;
                case "loadprogramtemplate":
                    break;
            }
        }
        
        /// <summary>
        /// Builds a preview of an unsaved program. The posted JSON becomes XML, every referenced
        /// inner program that exists is merged in through CombineProgram, and the merged XML
        /// becomes JSON again. Inner ids that are not found are skipped. Xml is cleared so that
        /// only Json is sent back.
        /// </summary>
        private void PreviewLinked(HttpRequest request, HttpResponse response)
        {
            string jsonData = request.Params["data"];
            ResponseModel result = new ResponseModel();
            try
            {
                ProgramModel model = JsonHelper.DeserializeObject<ProgramModel>(jsonData);
                model.Xml = JsonToXml(model.Json);
                
                List<string> innerProgramIds =   ProgramHelper.FindInnerProgramId(model);
                if (innerProgramIds != null && innerProgramIds.Count > 0)
                {
                    List<ProgramModel> models = new List<ProgramModel>();
                    foreach (string id in innerProgramIds)
                    {
                        ProgramModel model1 = ProService.FindByID(id);
                        if (model1 != null) models.Add(model1);
                    }
                    ProgramHelper.CombineProgram(model, models);
                }
                model.Json = XmlToJson(model.Xml);
                model.Xml = "";
                result.First = true;
                result.Second = model;
            }
            catch (Exception e)
            {
                nlog.Error(e);
                result.First = false;
                result.Fourth = e.Message;
            }
            ResponseWrite(result);
        }

        /// <summary>
        /// Loads a template together with its linked content and returns it with Json filled from
        /// Xml. An unknown id gives First false and the message "&lt;id&gt; not exists".
        /// </summary>
        private void GetTemplateByIDLinked(HttpRequest request, HttpResponse response)
        {
            string id = request.Params["id"];
            ResponseModel result = new ResponseModel();
            try
            {
                ProgramModel programModel = ProService.FindTemplateByIDLinked(id);
                if (programModel != null)
                {
                    programModel.Json = XmlToJson(programModel.Xml);
                    result.First = true;
                    result.Second = programModel;
                }
                else
                {
                    result.First = false;
                    result.Fourth = id + " not exists";
                }
            }
            catch (Exception e)
            {
                nlog.Error(e);
                result.First = false;
                result.Fourth = e.Message;
            }
            ResponseWrite(result);
        }

        /// <summary>
        /// Lists programs in the given state. containContent is passed through unchanged, and the
        /// last argument is always false here.
        /// </summary>
        private void FindByState(HttpRequest request, HttpResponse response)
        {
            ResponseModel result = new ResponseModel();
            string state = request.Params["state"];
            string containContent = request.Params["containContent"];
            try
            {
                
                    IList<ProgramModel> models = ProService.FindByState(containContent, state,false);
                    result.First = true;
                    result.Second = models;
                
            }
            catch (Exception e)
            {
                nlog.Error(e);
                result.First = false;
                result.Fourth = e.Message;
            }
            ResponseWrite(result);
        }

        /// <summary>
        /// Chooses whose programs to list. A user-group manager sees the programs of the current
        /// user's sub-users, plus the system users' programs if also allowed to view all. Anyone
        /// else sees only their own.
        /// </summary>
        private void FindByStateGroup(HttpRequest request, HttpResponse response)
        {
            ResponseModel result = new ResponseModel();
            string state = request.Params["state"];
            try
            {
                UserModel userModel = (System.Web.HttpContext.Current.Session["USER"]) as UserModel;

                List<string> groupids = new List<string>();
                if (IfViewUserGroupProgramPower(userModel))
                {
                    //如果是用户组管理员查看  
                    groupids = GetCurrentUserSubUserIds();
                    if (IfViewAllProgramPower(userModel))
                    {
                        //如果同时拥有系统管理员查看个人节目的权限
                        groupids.AddRange(SystemUserConfiguration.GetSystemUserIds());
                    }
                }
                else
                {
                    groupids.Add(userModel.Id);
                }

                // No content filter is passed here (null), and the flag is false.
                IList<ProgramModel> models = ProService.FindByStateUserId(null, state, groupids, false);
                result.First = true;
                result.Second = models;

            }
            catch (Exception e)
            {
                nlog.Error(e);
                result.First = false;
                result.Fourth = e.Message;
            }
            ResponseWrite(result);
        }

        /// <summary>
        /// Same selection as FindByStateGroup, except that system accounts and users allowed to
        /// view all programs get every program in the state. With no user in the session, nothing
        /// is set on the result before it is written.
        /// </summary>
        private void FindByStateUserId(HttpRequest request, HttpResponse response)
        {
            ResponseModel result = new ResponseModel();
            string state = request.Params["state"];
            string containContent = request.Params["containContent"];
            try
            {
                UserModel userModel = (System.Web.HttpContext.Current.Session["USER"]) as UserModel;
                if (userModel != null)
                {
                    string logLine = string.Empty;

                    IList<ProgramModel> models = new List<ProgramModel>();

                    if (SystemUserConfiguration.HasAccount(userModel.Account) || IfViewAllProgramPower(userModel))
                    {
                        //如果是系统管理员，查看客户端需要可以查看所有节目；
                        //如果是集成商，并且有查看所有节目的权限，也可以查看所有节目`
                        if (GlobalParam.IsDebug)
                        {
                            models = ProService.FindByState(containContent, state, true);
                        }
                        else
                        {
                            models = ProService.FindByState(containContent, state, false);
                        }
                        result.First = true;
                    }
                    else
                    {
                        result.First = true;
                        //普通用户或者集成商添加的用户查看；
                        List<string> groupids = new List<string>();
                        if (IfViewUserGroupProgramPower(userModel))
                        {
                            //如果是用户组管理员查看  
                            groupids = GetCurrentUserSubUserIds();
                        }
                        else
                        {
                            groupids.Add(userModel.Id);
                        }

                        if (GlobalParam.IsDebug)
                        {
                            models = ProService.FindByStateUserId(containContent, state, groupids, true);
                        }
                        else
                        {
                            models = ProService.FindByStateUserId(containContent, state, groupids, false);
                        }
                    }

                    // In debug mode, each model also gets its Json and is written as a binary file
                    // under /opt/data, named after the program.
                    if (GlobalParam.IsDebug)
                    {
                        foreach (ProgramModel model in models)
                        {
                            model.Json = XmlToJson(model.Xml);
                            SerializeBin(model, request.MapPath("/opt/data/"));
                        }
                    }
                    result.Second = models;


                }
            }
            catch (Exception e)
            {
                nlog.Error(e);
                result.First = false;
                result.Fourth = e.Message;
            }
            ResponseWrite(result);
        }

        private void FindTemplateByState(HttpRequest request, HttpResponse response)
        {
            ResponseModel result = new ResponseModel();
            string state = request.Params["state"];
            try
            {
                IList<ProgramModel> models = ProService.FindTemplateByState(state, false);
                result.First = true;
                result.Second = models;
            }
            catch (Exception e)
            {
                nlog.Error(e);
                result.First = false;
                result.Fourth = e.Message;
            }
            ResponseWrite(result);
        }

        /// <summary>
        /// Paging defaults to page 1, offset 0 and limit 1 when the parameters are absent.
        /// FindSorter fills a sort field and a direction from the sort parameter. Third carries the
        /// total count for the pager.
        /// </summary>
        private void Read(HttpRequest request, HttpResponse response)
        {
            string temp = string.Empty;
            int page = 1;
            temp = request.Params["page"];
            if (!string.IsNullOrEmpty(temp)) page = Convert.ToInt32(temp);

            int offset = 0;
            temp = request.Params["start"];
            if (!string.IsNullOrEmpty(temp)) offset = Convert.ToInt32(temp);

            int limit = 1;
            temp = request.Params["limit"];
            if (!string.IsNullOrEmpty(temp)) limit = Convert.ToInt32(temp);

            string sort = string.Empty;
            string dir = string.Empty;
            FindSorter(request.Params["sort"], out sort, out dir);

            ResponseModel result = new ResponseModel();
            try
            {
                int total = 0;
                IList<ProgramModel> programModels = ProService.PageFind(page, offset, limit, sort, dir, out total);
                foreach (ProgramModel model in programModels)
                {
                    model.Json = XmlToJson(model.Xml);
                }
                result.First = true;
                result.Second = programModels;
                result.Third = total;
            }
            catch (Exception e)
            {
                nlog.Error(e);
                result.First = false;
                result.Fourth = e.Message;
            }
            ResponseWrite(result);
        }

        /// <summary>
        /// Creates a program from posted JSON, stamping creation and modification with the current
        /// time and the session user. Duration and size are computed on a copy with inner programs
        /// merged, so linked content counts. After Add, the program is reloaded by id so the reply
        /// shows what was stored; then its timeline is created and an action log entry is written.
        /// </summary>
        private void Create(HttpRequest request, HttpResponse response)
        {
            string jsonData = request.Params["data"];
            ResponseModel result = new ResponseModel();
            try
            {
                UserModel userModel = (System.Web.HttpContext.Current.Session["USER"]) as UserModel;
                ProgramModel programModel = JsonHelper.DeserializeObject<ProgramModel>(jsonData);
                programModel.Xml = JsonToXml(programModel.Json);
                programModel.CreateTime = programModel.ModifyTime = System.DateTime.Now;
                programModel.CreateUserId = programModel.ModifyUserId = userModel.Id;

                ProgramModel tempModel = GetInnerProgramModel(programModel.Xml);
                ElementData tempData = ElementDataHelper.Parse(tempModel.Xml);
                // Bak9 holds the play duration in seconds and stays "0" unless the state is n or
                // l. Bak8 always holds the summed size from GetProgramSize.
                programModel.Bak9 = "0";
                if (programModel.State == "n" || programModel.State == "l")
                {
                    decimal time = GetProgramTime(tempData);
                    programModel.Bak9 = time.ToString();
                }
                decimal size = GetProgramSize(tempData);
                programModel.Bak8 = size.ToString();

                string id = ProService.Add(programModel);
                programModel = null;
                // An empty id from Add leaves the model null. The reply then reports " not exists"
                // with the empty id in front.
                if (!string.IsNullOrEmpty(id)) programModel = ProService.FindByID(id);
                if (programModel != null)
                {
                    timeService.CreateProgramLine(programModel);

                    programModel.Json = XmlToJson(programModel.Xml);
                    result.First = true;
                    result.Second = programModel;

                    ProService.AddActionLog(new ActionLogModel
                    {
                        Actions = Translate("New Program") + ": " + programModel.Name,
                        Ip = ClientTool.GetIpAddress(),
                        Time = System.DateTime.Now,
                        Type = "programLog",
                        Account = userModel.Account,
                        UserName = userModel.Name
                    });
                }
                else
                {
                    result.First = false;
                    result.Fourth = id + " not exists";
                }
            }
            catch (Exception e)
            {
                nlog.Error(e);
                result.First = false;
                result.Fourth = e.Message;
            }
            ResponseWrite(result);
        }

        /// <summary>
        /// Template counterpart of Create. No duration, size or timeline is computed, and the
        /// template is reloaded with FindTemplateByID.
        /// </summary>
        public void CreateTemplate(HttpRequest request, HttpResponse response)
        {
            string jsonData = request.Params["data"];
            ResponseModel result = new ResponseModel();
            try
            {
                UserModel userModel = (System.Web.HttpContext.Current.Session["USER"]) as UserModel;
                ProgramModel programModel = JsonHelper.DeserializeObject<ProgramModel>(jsonData);
                programModel.Xml = JsonToXml(programModel.Json);
                programModel.CreateTime = programModel.ModifyTime = System.DateTime.Now;
                programModel.CreateUserId = programModel.ModifyUserId = userModel.Id;
               
                string id = ProService.AddTemplate(programModel);
                programModel = null;
                if (!string.IsNullOrEmpty(id)) programModel = ProService.FindTemplateByID(id);
                if (programModel != null)
                {
                    programModel.Json = XmlToJson(programModel.Xml);
                    result.First = true;
                    result.Second = programModel;

                    ProService.AddActionLog(new ActionLogModel
                    {
                        Actions = Translate("New Program") + ": " + programModel.Name,
                        Ip = ClientTool.GetIpAddress(),
                        Time = System.DateTime.Now,
                        Type = "programLog",
                        Account = userModel.Account,
                        UserName = userModel.Name
                    });
                }
                else
                {
                    result.First = false;
                    result.Fourth = id + " not exists";
                }
            }
            catch (Exception e)
            {
                nlog.Error(e);
                result.First = false;
                result.Fourth = e.Message;
            }
            ResponseWrite(result);
        }

        /// <summary>
        /// Updates a program from posted JSON with the same duration and size rules as Create, then
        /// rebuilds its timeline. The reply returns the submitted model, not a reloaded copy.
        /// </summary>
        private void Update(HttpRequest request, HttpResponse response)
        {
            string jsonData = request.Params["data"];
            ResponseModel result = new ResponseModel();
            try
            {
                UserModel userModel = (System.Web.HttpContext.Current.Session["USER"]) as UserModel;
                ProgramModel programModel = JsonHelper.DeserializeObject<ProgramModel>(jsonData);

                // JSON that deserializes to null is answered with a message instead of throwing
                // later.
                if (programModel == null)
                {
                    result.First = false;
                    result.Fourth = "data参数无效！";
                }
                else
                {
                    programModel.Xml = JsonToXml(programModel.Json);
                    programModel.ModifyTime = System.DateTime.Now;
                    programModel.ModifyUserId = userModel.Id;

                    ProgramModel tempModel = GetInnerProgramModel(programModel.Xml);
                    ElementData tempData = ElementDataHelper.Parse(tempModel.Xml);
                    programModel.Bak9 = "0";
                    if (programModel.State == "n" || programModel.State == "l")
                    {
                        decimal time = GetProgramTime(tempData);
                        programModel.Bak9 = time.ToString();
                    }
                    decimal size = GetProgramSize(tempData);
                    programModel.Bak8 = size.ToString();

                    bool isSuccess = ProService.Modify(programModel);
                    if (isSuccess)
                    {
                        TimeLineService timeLineService = ServiceManager.GetByType(typeof(TimeLineService)) as TimeLineService;
                        timeLineService.CreateProgramLine(programModel);
                        result.First = true;
                        result.Second = programModel;
                    }
                    else
                    {
                        result.First = false;
                        result.Fourth = "update error";
                    }
                }
            }
            catch (Exception e)
            {
                nlog.Error(e);
                result.First = false;
                result.Fourth = e.Message;
            }
            ResponseWrite(result);
        }

        /// <summary>
        /// Renames a program. A missing id or name gives First false with no message. A failed
        /// ModifyProgramName leaves the result unset.
        /// </summary>
        private void ProgramRename(HttpRequest request, HttpResponse response)
        {
            ResponseModel result = new ResponseModel();

            string id = request.Params["id"];
            string name = request.Params["name"];
            if (string.IsNullOrEmpty(id)||string.IsNullOrEmpty(name))
            {
                result.First = false;
            }
            else
            {
                try
                {
                    UserModel userModel = (System.Web.HttpContext.Current.Session["USER"]) as UserModel;
                    // Any program that FindByName returns for the new name blocks the rename with
                    // a message.
                    if (ProService.FindByName(name).Count>0)
                    {
                        result.First=false;
                        result.Fourth="节目名称不能重复！";
                    }
                    else
                    {
                        bool isSuccess = ProService.ModifyProgramName(id,name);
                        if (isSuccess)
                        {
                            result.First = true;
                            result.Second = name;
                            ProService.AddActionLog(new ActionLogModel
                            {
                                Actions = Translate("Modify ProgramName") + ": " + name,
                                Ip = ClientTool.GetIpAddress(),
                                Time = System.DateTime.Now,
                                Type = "programLog",
                                Account = userModel.Account,
                                UserName = userModel.Name
                            });
                        }
                    }
                }
                catch (Exception e)
                {
                    nlog.Error(e);
                    result.First = false;
                    result.Fourth = e.Message;
                }
            }
            ResponseWrite(result);
        }

        /// <summary>
        /// Deletion moves programs to the recycle bin rather than removing them. One "program"
        /// entry is added per id, all with the same timestamp and the session user. Names are
        /// looked up first for the action log, so an unknown id throws before any entry is added.
        /// </summary>
        private void Destroy(HttpRequest request, HttpResponse response)
        {
            DateTime dateTime = DateTime.Now;
            string jsonData = request.Params["data"];
            ResponseModel result = new ResponseModel();
            try
            {
                UserModel userModel = (System.Web.HttpContext.Current.Session["USER"]) as UserModel;

                List<string> ids = JsonHelper.DeserializeObject<List<string>>(jsonData);
                System.Text.StringBuilder namesBuilder = new System.Text.StringBuilder();
                foreach (string id in ids)
                {
                    namesBuilder.AppendFormat("{0},", ProService.FindByID(id).Name);
                }
                // Drops the trailing comma, so "A,B," becomes "A,B". With an empty id list the
                // length is 0, Remove throws, and the catch reports it.
                namesBuilder.Remove(namesBuilder.Length - 1, 1);
                // 先将节目保存到回收站
                List<RecycleBinModel> recyclerBinModels = new List<RecycleBinModel>();
                foreach (string id in ids)
                {
                    RecycleBinModel model = new RecycleBinModel();
                    model.RecycleType = "program";
                    model.ObjIdStr = id;
                    model.ObjIdNumber = null;
                    model.ModifyTime = null;
                    model.ModifyUserId = string.Empty;
                    model.CreateTime = dateTime;
                    model.CreateUserId = userModel.Id;
                    recyclerBinModels.Add(model);
                }
                // Success depends only on the recycle bin add; the action log is written
                // afterwards.
                bool result1 = recycleBinService.Add(recyclerBinModels);
                if (result1)
                {
                    result.First = true;
                    ProService.AddActionLog(new ActionLogModel
                    {
                        Actions = Translate("Remove Program") + ": " + namesBuilder.ToString(),
                        Ip = ClientTool.GetIpAddress(),
                        Time = System.DateTime.Now,
                        Type = "programLog",
                        Account = userModel.Account,
                        UserName = userModel.Name
                    });
                }
                else
                {
                    result.First = false;
                    result.Fourth = "update error";
                }
            }
            catch (Exception e)
            {
                nlog.Error(e);
                result.First = false;
                result.Fourth = e.Message;
            }
            ResponseWrite(result);
        }

        /// <summary>
        /// Deletes templates by id set. Names are collected first for the log, and the session user
        /// is read only after the delete succeeds.
        /// </summary>
        private void DeleteProgramTemplate(HttpRequest request, HttpResponse response)
        {
            string jsonData = request.Params["data"];
            ResponseModel result = new ResponseModel();
            try
            {
                List<string> ids = JsonHelper.DeserializeObject<List<string>>(jsonData);
                System.Text.StringBuilder namesBuilder = new System.Text.StringBuilder();
                foreach (string id in ids)
                {
                    namesBuilder.AppendFormat("{0},", ProService.FindTemplateByID(id).Name);
                }
                namesBuilder.Remove(namesBuilder.Length - 1, 1);
                bool isSuccess = ProService.DeleteProgramTemplateByIDSet(ids);
                if (isSuccess)
                {
                    result.First = true;
                    UserModel userModel = (System.Web.HttpContext.Current.Session["USER"]) as UserModel;
                    ProService.AddActionLog(new ActionLogModel
                    {
                        Actions = Translate("Remove Program Template") + ": " + namesBuilder.ToString(),
                        Ip = ClientTool.GetIpAddress(),
                        Time = System.DateTime.Now,
                        Type = "programLog",
                        Account = userModel.Account,
                        UserName = userModel.Name
                    });
                }
                else
                {
                    result.First = false;
                    result.Fourth = "update error";
                }
            }
            catch (Exception e)
            {
                nlog.Error(e);
                result.First = false;
                result.Fourth = e.Message;
            }
            ResponseWrite(result);
        }

        /// <summary>
        /// Plain lookup by id; the stored Xml is converted to Json for the client.
        /// </summary>
        private void GetByID(HttpRequest request, HttpResponse response)
        {
            string id = request.Params["id"];
            ResponseModel result = new ResponseModel();
            try
            {
                ProgramModel programModel = ProService.FindByID(id);
                if (programModel != null)
                {
                    programModel.Json = XmlToJson(programModel.Xml);
                    result.First = true;
                    result.Second = programModel;
                }
                else
                {
                    result.First = false;
                    result.Fourth = id + " not exists";
                }
            }
            catch (Exception e)
            {
                nlog.Error(e);
                result.First = false;
                result.Fourth = e.Message;
            }
            ResponseWrite(result);
        }

        /// <summary>
        /// Same as GetByID, but loads through FindByIDLinked.
        /// </summary>
        private void GetByIDLinked(HttpRequest request, HttpResponse response)
        {
            string id = request.Params["id"];
            ResponseModel result = new ResponseModel();
            try
            {
                ProgramModel programModel = ProService.FindByIDLinked(id);
                if (programModel != null)
                {
                    programModel.Json = XmlToJson(programModel.Xml);
                    result.First = true;
                    result.Second = programModel;
                }
                else
                {
                    result.First = false;
                    result.Fourth = id + " not exists";
                }
            }
            catch (Exception e)
            {
                nlog.Error(e);
                result.First = false;
                result.Fourth = e.Message;
            }
            ResponseWrite(result);
        }

        /// <summary>
        /// Puts only the JSON string in Second instead of the whole model.
        /// </summary>
        private void GetJson(HttpRequest request, HttpResponse response)
        {
            string id = request.Params["id"];
            ResponseModel result = new ResponseModel();
            try
            {
                ProgramModel programModel = ProService.FindByID(id);
                if (programModel != null)
                {
                    result.First = true;
                    result.Second = XmlToJson(programModel.Xml);
                }
                else
                {
                    result.First = false;
                    result.Fourth = id + " not exists";
                }
            }
            catch (Exception e)
            {
                nlog.Error(e);
                result.First = false;
                result.Fourth = e.Message;
            }
            ResponseWrite(result);
        }

        /// <summary>
        /// Template counterpart of GetJson.
        /// </summary>
        private void GetTemplateJson(HttpRequest request, HttpResponse response)
        {
            string id = request.Params["id"];
            ResponseModel result = new ResponseModel();
            try
            {
                ProgramModel programModel = ProService.FindTemplateByID(id);
                if (programModel != null)
                {
                    result.First = true;
                    result.Second = XmlToJson(programModel.Xml);
                }
                else
                {
                    result.First = false;
                    result.Fourth = id + " not exists";
                }
            }
            catch (Exception e)
            {
                nlog.Error(e);
                result.First = false;
                result.Fourth = e.Message;
            }
            ResponseWrite(result);
        }

        #region Toolbox

        /// <summary>
        /// Turns a JSON program into XML under an "element" root: scalar properties become
        /// attributes and arrays become repeated child elements. For example
        /// {"id":"a","elements":[{"type":"video"}]} becomes &lt;element id="a"&gt;&lt;element
        /// type="video"/&gt;&lt;/element&gt;. Only the root's outer XML is returned, without any
        /// declaration.
        /// </summary>
        string JsonToXml(string json)
        {
            JObject jobject = JObject.Parse(json);
            XmlDocument doc = new XmlDocument();
            XmlNode root = doc.CreateElement("element");
            doc.AppendChild(root);
            Parse(jobject, root, doc);
            return root.OuterXml;
        }

        /// <summary>
        /// Recursive step of JsonToXml. A nested object that is not inside an array produces
        /// nothing.
        /// </summary>
        void Parse(JObject jobject, XmlNode node, XmlDocument doc)
        {
            foreach (KeyValuePair<string, JToken> pair in jobject)
            {
                if (pair.Value is JValue)
                {
                    XmlAttribute attribute = doc.CreateAttribute(pair.Key);
                    attribute.Value = pair.Value.ToString();
                    // Json.NET writes booleans as True/False; lower-casing stores them as
                    // true/false.
                    if (pair.Value.Type == JTokenType.Boolean)
                        attribute.Value = pair.Value.ToString().ToLower();
                    node.Attributes.Append(attribute);
                }
                else if (pair.Value is JArray)
                {
                    string childkey = pair.Key;
                    // The child element name is the array key minus its last character, so
                    // "elements" gives element and "items" gives item. XmlToJson adds the "s"
                    // back.
                    childkey = childkey.Substring(0, childkey.Length - 1);
                    JArray childs = pair.Value as JArray;
                    for (int i = 0; i < childs.Count; i++)
                    {
                        XmlNode child = doc.CreateElement(childkey);
                        node.AppendChild(child);
                        // Each array entry is parsed again as an object, so entries must be JSON
                        // objects.
                        JObject childobject = JObject.Parse(childs[i].ToString());
                        Parse(childobject, child, doc);
                    }
                }
            }
        }

        /// <summary>
        /// Inverse of JsonToXml, starting at the document's first child, which is the root element
        /// for XML produced by JsonToXml. Attribute values come back as strings, so {"len":5}
        /// round-trips as {"len":"5"}.
        /// </summary>
        string XmlToJson(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            JObject jobject = new JObject();
            Parse(doc.FirstChild, jobject);
            return jobject.ToString();
        }

        /// <summary>
        /// Attributes become string properties. Each child element is appended to an array named
        /// after the element plus "s", so all &lt;item&gt; children land in "items" in document
        /// order.
        /// </summary>
        void Parse(XmlNode node, JObject jobject)
        {
            for (int i = 0; i < node.Attributes.Count; i++)
            {
                XmlAttribute attribute = node.Attributes[i];
                jobject[attribute.Name] = attribute.Value;
            }
            for (int i = 0; i < node.ChildNodes.Count; i++)
            {
                XmlNode child = node.ChildNodes[i];
                string key = child.Name + "s";
                JArray children = jobject[key] as JArray;
                if (children == null)
                {
                    children = new JArray();
                    jobject[key] = children;
                }

                JObject childObject = new JObject();
                Parse(child, childObject);
                children.Add(childObject);
            }
        }

        /// <summary>
        /// Writes the model with BinaryFormatter to basedir/Name.bin. The folder is created if
        /// needed, and an existing file of that name is replaced.
        /// </summary>
        void SerializeBin(ProgramModel model, string basedir)
        {
            System.Runtime.Serialization.IFormatter serializer = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            if (!Directory.Exists(basedir))
            {
                Directory.CreateDirectory(basedir);
            }
            using (System.IO.Stream ms = new FileStream(Path.Combine(basedir, model.Name + ".bin"), FileMode.Create))
            {
                serializer.Serialize(ms, model);
            }
        }

        #endregion

        #region GetTime

        /// <summary>
        /// Wraps the XML in a temporary model and merges in each referenced inner program that
        /// exists, so duration, size and start-time calculations see linked content. With no
        /// references, the XML comes back unchanged.
        /// </summary>
        private ProgramModel GetInnerProgramModel(string programXml)
        {
            ProgramModel programModel = new ProgramModel();
            programModel.Xml = programXml;
            List<string> innerProgramIds = ProgramHelper.FindInnerProgramId(programModel);
            if (innerProgramIds != null && innerProgramIds.Count > 0)
            {
                List<ProgramModel> models = new List<ProgramModel>();
                foreach (string id in innerProgramIds)
                {
                    ProgramModel model1 = ProService.FindByID(id);
                    if (model1 != null) models.Add(model1);
                }
                ProgramHelper.CombineProgram(programModel, models);
            }
            return programModel;
        }
        /// <summary>
        /// Duration of the whole program, starting from the root's layout. Any exception, such as
        /// an element with no type, gives 0.
        /// </summary>
        private decimal GetProgramTime(ElementData data)
        {
            try
            {
                decimal time = 0;
                GetTime_Container(data, data["layout"], out time);
                return time;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Duration of a container by layout. absolute children play side by side and the longest
        /// wins. time children are summed from their own len attributes. timeSequence children are
        /// summed from their computed durations. Any other layout gives 0. Example: a time layout
        /// with children of len 10 and 15 gives 25, and a non-numeric len counts as 0.
        /// </summary>
        private void GetTime_Container(ElementData data, string layoutType, out decimal timevalue)
        {
            timevalue = 0;
            switch (layoutType)
            {
                case "absolute":
                    GetTime_Container_Max(data, out timevalue);
                    break;
                case "time":
                    {
                        decimal sec = 0;
                        for (int i = 0; i < data.Elements.Count; i++)
                        {
                            decimal temp = 0;
                            decimal.TryParse(data.Elements[i]["len"], out temp);
                            sec += temp;
                        }
                        timevalue = sec;
                    }
                    break;

                case "timeSequence":
                    GetTime_Container_Union(data, out timevalue);
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Used for absolute layout: each known element type is measured and the largest value is
        /// kept, while other types are ignored. Example: a picture of 30 and a video of 45 give 45.
        /// Nested containers are measured with their own layout.
        /// </summary>
        private void GetTime_Container_Max(ElementData data, out decimal timevalue)
        {
            decimal max = 0;
            decimal value = 0;
            for (int i = 0; i < data.Elements.Count; i++)
            {
                ElementData element = data.Elements[i];
                string elementType = element["type"];
                switch (elementType.ToLower())
                {
                    case "picture":
                    case "web":
                    case "flash":
                    case "syncpicture":
                        GetTime_ElementHasLen(element, data["layout"], out value);
                        if (value > max) { max = value; }
                        break;
                    case "video":
                        GetTime_Video(element, data["layout"], out value);
                        if (value > max) { max = value; }
                        break;
                    case "document":
                        GetTime_Document(element, data["layout"], out value);
                        if (value > max) { max = value; }
                        break;
                    case "container":
                        GetTime_Container(element, element["layout"], out value);
                        if (value > max) { max = value; }
                        break;
                }
            }
            timevalue = max;
        }
        /// <summary>
        /// Used for timeSequence layout: the durations of known element types are added up. Because
        /// data's layout is timeSequence here, each element's repeat count is applied.
        /// </summary>
        private void GetTime_Container_Union(ElementData data, out decimal timevalue)
        {
            decimal total = 0;
            decimal value = 0;
            for (int i = 0; i < data.Elements.Count; i++)
            {
                ElementData element = data.Elements[i];
                string elementType = element["type"];
                switch (elementType.ToLower())
                {
                    case "picture":
                    case "web":
                    case "flash":
                    case "syncpicture":
                        GetTime_ElementHasLen(element, data["layout"], out value);
                        total += value;
                        break;
                    case "video":
                        GetTime_Video(element, data["layout"], out value);
                        total += value;
                        break;
                    case "document":
                        GetTime_Document(element, data["layout"], out value);
                        total += value;
                        break;
                    case "container":
                        GetTime_Container(element, element["layout"], out value);
                        total += value;
                        break;
                }
            }
            timevalue = total;
        }


        /// <summary>
        /// Duration of a picture-like element. Under absolute or timeSequence, it sums its items'
        /// len values; under timeSequence, each value is also multiplied by times. Example: items
        /// of 5 and 10 with times 3 give 45 under timeSequence and 15 under absolute. Under time,
        /// only the element's own len counts.
        /// </summary>
        private void GetTime_ElementHasLen(ElementData data, string layoutType, out decimal timevalue)
        {
            decimal time = 0;

            switch (layoutType)
            {
                case "absolute":
                case "timeSequence":
                    int times1 = 0;
                    int.TryParse(data["times"],out times1);
                    // A missing, non-numeric, zero or negative times value counts as a single
                    // play.
                    if(times1<=0) times1=1;
                    for (int i = 0; i < data.Items.Count; i++)
                    {
                        ItemData item = data.Items[i];
                        decimal curtime = 0;
                        if (decimal.TryParse(item["len"], out curtime))
                        {
                            if (layoutType == "timeSequence")
                            {
                                curtime *= times1;
                            }
                            time += curtime;
                        }
                    }
                    break;
                case "time":
                    decimal.TryParse(data["len"], out time);
                    break;
                default:
                    timevalue = 0;
                    break;
            }
            timevalue = time;
        }

        /// <summary>
        /// Same rules as for picture-like elements, but each item's length is the Duration of the
        /// resource found by its src. An unknown resource counts as 0.
        /// </summary>
        private void GetTime_Video(ElementData data, string layoutType, out decimal timevalue)
        {
            decimal time = 0;
            switch (layoutType)
            {
                case "absolute":
                case "timeSequence":
                    int times1 = 0;
                    int.TryParse(data["times"], out times1);
                    if (times1 <= 0) times1 = 1;
                    for (int i = 0; i < data.Items.Count; i++)
                    {
                        ItemData item = data.Items[i];
                        string path = item["src"];
                        if (path != null)
                        {
                            ResourceModel model = ResService.Find(path);
                            decimal curtime = 0;
                            curtime = (model == null) ? 0 : model.Duration;
                            if (layoutType == "timeSequence")
                            {
                                curtime *= times1;
                            }
                            time += curtime;
                        }
                    }
                    break;
                case "time":
                    decimal.TryParse(data["len"], out time);
                    break;
                default:
                    timevalue = 0;
                    break;
            }
            timevalue = time;
        }
        /// <summary>
        /// A document item lasts its interval per page. Its pages are the png files in the folder
        /// named after the mapped src plus ".convert". Example: interval 5 with 8 pages and times 2
        /// under timeSequence gives 80. Items with no src or no such folder add nothing.
        /// </summary>
        private void GetTime_Document(ElementData data, string layoutType, out decimal timevalue)
        {
            decimal time = 0;
            switch (layoutType)
            {
                case "absolute":
                case "timeSequence":
                    int times1 = 0;
                    int.TryParse(data["times"], out times1);
                    if (times1 <= 0) times1 = 1;
                    for (int i = 0; i < data.Items.Count; i++)
                    {
                        ItemData item = data.Items[i];
                        decimal curtime = 0;
                        string path = item["src"];
                        if (string.IsNullOrEmpty(path)) continue;
                        string mappath = HttpContext.Current.Server.MapPath(path);
                        string tempdirpath = mappath + ".convert";
                        if (!Directory.Exists(tempdirpath)) continue;
                        string[] imagepaths = Directory.GetFiles(tempdirpath, "*.png");
                        int imgtotal = imagepaths.Length;
                        if (decimal.TryParse(item["interval"], out curtime))
                        {
                            curtime *= imgtotal;
                            if (layoutType == "timeSequence")
                            {
                                curtime *= times1;
                            }
                            time += curtime;
                        }
                    }
                    break;
                case "time":
                    decimal.TryParse(data["len"], out time);
                    break;
                default:
                    timevalue = 0;
                    break;
            }
            timevalue = time;
        }

        #endregion

        #region size

        /// <summary>
        /// Second accessor for ResourceService; CopyFolder saves resource records through it.
        /// </summary>
        private ResourceService ReService
        {
            get
            {
                return ServiceManager.GetByType(typeof(ResourceService)) as ResourceService;
            }
        }

        /// <summary>
        /// Turns a physical path under the site root into a site-relative URL: it cuts off the
        /// mapped root and replaces backslashes with slashes. With root D:\site\, the path
        /// D:\site\opt\a.mp4 becomes /opt/a.mp4. The path must begin with the root for the cut to
        /// land correctly.
        /// </summary>
        private string ToVisualPath(string PhysicalPath)
        {
            var maproot = HttpContext.Current.Server.MapPath("/");
            var absolutepath = "/" + PhysicalPath.Substring(maproot.Length).Replace("\\", "/");
            return absolutepath;
        }
        /// <summary>
        /// New resource record with a fresh id, a name without extension and an empty hash. State
        /// starts at 0, and CopyFolder sets it to 1 before saving.
        /// </summary>
        private ResourceModel NewResourceModel(string file, long size, string category, string uname, decimal duration)
        {
            ResourceModel model = new ResourceModel();
            model.Id = RendaDex.Media.Constant.IDHelper.NewID();
            model.Name = System.IO.Path.GetFileNameWithoutExtension(file);
            model.Path = file;
            model.Size = size;
            model.Extension = System.IO.Path.GetExtension(file);
            model.Category = category;
            model.Hash = "";
            model.ModifyTime = DateTime.Now;
            model.ModifyUser = uname;
            model.Duration = duration;

            model.State = 0;
            return model;
        }

        /// <summary>
        /// The extension checks here and below are anchored at the end of the name and ignore case,
        /// so CLIP.MP4 counts as video.
        /// </summary>
        private bool IsVideoFile(string fileName)
        {
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"\.(mp4|3gp|rmvb|rm|avi|wmv|mkv|mpg|flv|mov|vob|f4v|mepg)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            return regex.IsMatch(fileName);
        }

        private bool IsMusicFile(string fileName)
        {
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"\.(mp3|wma|ape|flac|wave)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            return regex.IsMatch(fileName);
        }

        private bool IsDocumentFile(string fileName)
        {
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"\.(doc|docx|xls|xlsx|ppt|pptx|pdf)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            return regex.IsMatch(fileName);
        }

        private bool IsPictureFile(string fileName)
        {
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"\.(jpg|png|bmp|gif|ico|jpeg)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            return regex.IsMatch(fileName);
        }

        /// <summary>
        /// Probes a media file with ffmpeg.exe from the Application folder and reads the length
        /// from its standard error. After waiting up to one second, ReadToEnd still reads until
        /// ffmpeg closes the stream. The eight characters after the last "Duration: " are taken as
        /// hh:mm:ss, so "Duration: 00:01:30.50" gives 90 seconds. A missing file, a zero duration
        /// or any exception gives 0.
        /// </summary>
        private decimal GetVideoOrMusicLength(string fileName)
        {
            try
            {
                string result = "";
                decimal time = 0;
                using (System.Diagnostics.Process p = new System.Diagnostics.Process())
                {
                    HttpRequest request = HttpContext.Current.Request;
                    p.StartInfo.UseShellExecute = false;
                    p.StartInfo.ErrorDialog = false;
                    p.StartInfo.RedirectStandardError = true;
                    p.StartInfo.CreateNoWindow = false;

                    p.StartInfo.FileName = AppDomain.CurrentDomain.BaseDirectory + @"Application\ffmpeg.exe";

                    if (System.IO.File.Exists(fileName))
                    {
                        p.StartInfo.Arguments = " -i \"" + fileName + "\"";
                        p.Start();
                        System.IO.StreamReader sr = p.StandardError;
                        p.WaitForExit(1000);
                        string output = sr.ReadToEnd();
                        if (!String.IsNullOrEmpty(output))
                        {
                            int start = output.LastIndexOf("Video: ");
                            String info = "";
                            if (start != -1)
                            {
                                string videoInfo = output.Substring(start + "Video: ".Length, 35);
                                string[] temp = videoInfo.Split(new char[] { ',' });
                                string resolution = temp[2].Replace(" ", "");

                                for (int i = 0; i < resolution.Length; i++)
                                {
                                    bool reg = new System.Text.RegularExpressions.Regex("[0-9x]").IsMatch(resolution[i].ToString());
                                    if (reg)
                                    {
                                        info += resolution[i].ToString();
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                            }

                            output = output.Substring(output.LastIndexOf("Duration: ") + "Duration: ".Length, "00:00:00".Length);
                            result = output;
                        }
                        p.Close();
                    }

                }
                if (result != "00:00:00")
                {
                    time = Convert.ToDecimal(GetSeconds(result));
                }
                return time;
            }
            catch (Exception) { return (decimal)0; }
        }

        /// <summary>
        /// Parses the text as a time of day today and subtracts today's midnight, which leaves the
        /// seconds since midnight: 00:01:30 gives 90. Text that does not parse gives 0.
        /// </summary>
        private double GetSeconds(string duration)
        {
            DateTime dt;
            DateTime now = DateTime.Now;
            dt = now.Date;

            if (DateTime.TryParse(duration, out dt))
            {
                TimeSpan ts = TimeSpan.FromTicks(dt.Ticks);
                now = DateTime.Now;
                now = now.Date;
                TimeSpan ts1 = TimeSpan.FromTicks(now.Ticks);
                return ts.Subtract(ts1).TotalSeconds;
            }
            else
                return 0;
        }

        /// <summary>
        /// Recursively copies an extracted folder into the site and registers the copied files as
        /// resources. Files with server page or configuration extensions (aspx, config, php and the
        /// rest of the list) are skipped, as are targets outside the mapped /opt folder. Existing
        /// targets are never overwritten.
        /// </summary>
        private void CopyFolder(string srcDir, string dstDir)
        {
            if (!System.IO.Directory.Exists(dstDir))
                System.IO.Directory.CreateDirectory(dstDir);

            System.IO.DirectoryInfo srcInfo = new System.IO.DirectoryInfo(srcDir);
            System.IO.FileInfo[] fileArr = srcInfo.GetFiles();
            foreach (System.IO.FileInfo file in fileArr)
            {
                string path = System.IO.Path.Combine(dstDir, file.Name);
                if (new System.Text.RegularExpressions.Regex(@"\.(aspx|ascx|ashx|asmx|asax|asp|axd|svc|config|cshtml|vbhtml|master|soap|rem|php|jsp|shtml|shtm|stm)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase).IsMatch(path) || !path.StartsWith(System.Web.HttpContext.Current.Server.MapPath("/opt"), StringComparison.OrdinalIgnoreCase)) continue;
                if (!System.IO.File.Exists(path))
                {
                    file.CopyTo(path);
                    // Hash and preview companion files are copied but not registered as resources.
                    if (file.Extension == ".hash" || file.Name.EndsWith(".preview.flv") || file.Name.EndsWith(".preview.jpg")) continue;
                    ResourceModel model = ResService.Find(ToVisualPath(path));
                    // A file with no record gets a new one keyed by its site-relative path. The
                    // category comes from the extension and stays empty when no pattern matches.
                    if (model == null)
                    {
                        UserModel userModel = (System.Web.HttpContext.Current.Session["USER"]) as UserModel;
                        string category = "";
                        if (IsVideoFile(file.Name)) { category = "video"; }
                        else if (IsMusicFile(file.Name)) { category = "audio"; }
                        else if (IsDocumentFile(file.Name)) { category = "document"; }
                        else if (IsPictureFile(file.Name)) { category = "picture"; }

                        model = NewResourceModel(ToVisualPath(path), file.Length, category, userModel == null ? "" : userModel.Name, 0);
                    }
                    if (IsVideoFile(file.Name))
                    {
                        // Video length is probed only when the stored duration is below one
                        // second, so a known duration is kept.
                        if (model.Duration < 1)
                        {
                            model.Duration = GetVideoOrMusicLength(file.FullName);
                        }
                    }
                    model.State = 1;
                    ReService.Save(model);
                }

            }
            System.IO.DirectoryInfo[] dirArr = srcInfo.GetDirectories();

            foreach (System.IO.DirectoryInfo dir in dirArr)
                CopyFolder(System.IO.Path.Combine(srcDir, dir.Name), System.IO.Path.Combine(dstDir, dir.Name));

        }

        /// <summary>
        /// Imports a zipped program export. The first uploaded file is saved and extracted into a
        /// fresh folder, and every file in its programs folder is read as a JSON program. Its
        /// resource folder is copied into the site through CopyFolder, and the programs are then
        /// added in order.
        /// </summary>
        private void ImportProgram(HttpRequest request, HttpResponse response)
        {            
            ResponseModel result = new ResponseModel();
            try
            {
                Guid guid = Guid.NewGuid();
                // A new GUID per import keeps simultaneous imports in separate folders.
                string dirPath = "/opt/temp/program/import/" + guid.ToString("D") + "/import";
                string path = request.MapPath(dirPath);
                if (System.IO.Directory.Exists(path))
                {
                    System.IO.Directory.Delete(path, true);
                }
                System.IO.Directory.CreateDirectory(path);
                HttpPostedFile file = request.Files[0];
                string fileName = System.IO.Path.GetFileName(file.FileName);
                string filePath = System.IO.Path.Combine(path, fileName);
                file.SaveAs(filePath);
                ICSharpCode.SharpZipLib.Zip.FastZip fz = new ICSharpCode.SharpZipLib.Zip.FastZip();
                // Extracts into the same folder that holds the archive; the empty filter extracts
                // every entry.
                fz.ExtractZip(filePath, path, string.Empty);
                string programPath = System.IO.Path.Combine(path, "programs");
                string[] programps = System.IO.Directory.GetFiles(programPath);
                // An archive without program files ends in the catch with the message "no program
                // file".
                if (programps == null || programps.Length == 0) throw new Exception("no program file");

                List<ProgramModel> programModels = new List<ProgramModel>();
                foreach (string item in programps)
                {
                    ProgramModel model = JsonHelper.DeserializeObject<ProgramModel>(System.IO.File.ReadAllText(item));
                    programModels.Add(model);
                }
                string resPath = System.Web.HttpContext.Current.Server.MapPath(dirPath + "/resource");
                string vPath = System.Web.HttpContext.Current.Server.MapPath("/");
                if (System.IO.Directory.Exists(resPath)) CopyFolder(resPath, vPath);
                
                ProgramService programService = ServiceManager.GetByType(typeof(ProgramService)) as ProgramService;
                // Puts programs in state n ahead of all others; equal states compare as 0.
                // List.Sort is not stable, so programs with the same state may change order.
                programModels.Sort(delegate (ProgramModel lhs,ProgramModel rhs)
                {
                    string lstate = lhs.State;
                    string rstate = rhs.State;
                    if (lstate == rstate) return 0;
                    else if (lstate == "n") return -1;
                    return 1;
                });
                // Maps each program's id from the archive to the id Add returns. Before each Add,
                // every earlier mapping is applied to the program's XML by plain text replacement,
                // so references to programs imported earlier point at their new ids. Example: if B
                // was added as X, a later program whose XML contains B's old id gets X instead.
                List<KeyValuePair<string, string>> ids = new List<KeyValuePair<string, string>>();
                string pid = string.Empty;
                DateTime now = DateTime.Now;
                UserModel userModel = (System.Web.HttpContext.Current.Session["USER"]) as UserModel;
                for (int i=0; i< programModels.Count; i++)
                {
                    ProgramModel model = programModels[i];
                    foreach (KeyValuePair<string,string> replace in ids)
                        model.Xml = model.Xml.Replace(replace.Key, replace.Value);                   
                    model.CreateTime = now;
                    model.ModifyTime = now;
                    model.CreateUserId = userModel.Id;
                    model.ModifyUserId = userModel.Id;
                    string id = programService.Add(model);
                    ids.Add(new KeyValuePair<string, string>(model.Id, id));
                    // The last program added is the one that is reloaded, given a timeline and
                    // returned.
                    pid = id;
                }

                ProgramModel program = programService.FindByID(pid);
                if (program != null)
                {
                    TimeLineService timeLineService = ServiceManager.GetByType(typeof(TimeLineService)) as TimeLineService;
                    timeLineService.CreateProgramLine(program);

                    program.Json = XmlToJson(program.Xml);
                    result.Second = program;
                    result.First = true;
                    programService.AddActionLog(new ActionLogModel
                    {
                        Actions = Translate("Import Program") + ": " + program.Name,
                        Ip = ClientTool.GetIpAddress(),
                        Time = System.DateTime.Now,
                        Type = "programLog",
                        Account = userModel.Account,
                        UserName = userModel.Name
                    });
                }
                else
                {
                    result.First = false;
                }

            }
            catch (Exception e)
            {
                // Import errors are reported in Fourth without being logged.
                result.First = false;
                result.Fourth = e.Message;
            }
            ResponseWrite(result);
        }
        #endregion

        /// <summary>
        /// Works out the clock time at which an element or item of a sent program starts. It loads
        /// the send record and its program, merges inner programs, finds the id's offset in seconds
        /// and adds it to SendTime. If the id is not found, First is true with no Second. An
        /// unknown send id leaves the result unset.
        /// </summary>
        private void GetElementOrItemStartTime(HttpRequest request, HttpResponse response)
        {
            string id = request.Params["id"];
            string programSendId = request.Params["programSendId"];
            ResponseModel result = new ResponseModel();
            try
            {
                ProgramSendModel sendModel = ProgramSendService.FindById(programSendId);
                if (sendModel != null)
                {
                    ProgramModel model = ProService.FindByID(sendModel.ProgramId);
                    ProgramModel programModel = GetInnerProgramModel(model.Xml);
                    ElementData data = ElementDataHelper.Parse(programModel.Xml);
                    bool isFind = false;
                    decimal offsetStartTime;
                    GetStartTime_Container(id, data, data["layout"], out offsetStartTime, out isFind);
                    result.First = true;
                    if (isFind)
                    {
                        // The offset is decimal seconds; it is converted to double for AddSeconds,
                        // and the time is formatted with the server's default format.
                        result.Second = sendModel.SendTime.AddSeconds(Convert.ToDouble(offsetStartTime)).ToString();
                    }
                }
            }
            catch (Exception e)
            {
                nlog.Error(e);
                result.First = false;
                result.Fourth = e.Message;
            }
            ResponseWrite(result);
        }

        /// <summary>
        /// Start offset of id inside a container; ids compare case-insensitively. A container that
        /// is itself the target starts at 0. Children of absolute containers are searched side by
        /// side; children of time and timeSequence containers are searched in sequence. Any other
        /// layout reports not found with 0.
        /// </summary>
        private void GetStartTime_Container(string id, ElementData data, string layoutType, out decimal timevalue, out bool find)
        {
            find = false;
            timevalue = 0;
            if (data["id"].ToLower() == id.ToLower())
            {
                find = true;
                return;
            }
            switch (layoutType)
            {
                case "absolute":
                    GetStartTime_Container_Max(id, data, out timevalue, out find);
                    return;
                case "time":
                case "timeSequence":
                    GetStartTime_Container_Union(id, data, out timevalue, out find);
                    return;
                default:
                    return;
            }
        }
        /// <summary>
        /// Children of an absolute container all start together. A child that is the target gives
        /// offset 0, and a target inside a child gives that child's offset. When nothing matches,
        /// the largest child duration is returned, so an enclosing sequence can skip past this
        /// container.
        /// </summary>
        private void GetStartTime_Container_Max(string id, ElementData data, out decimal timevalue, out bool find)
        {
            find = false;
            decimal value = 0;
            decimal max = 0;
            for (int i = 0; i < data.Elements.Count; i++)
            {
                // Reset on every pass, so a child that is itself the target reports 0 instead of
                // the previous child's duration.
                value = 0;
                ElementData element = data.Elements[i];
                if (element["id"].ToLower() == id.ToLower())
                {
                    find = true;
                    break;
                }
                string elementType = element["type"];
                switch (elementType.ToLower())
                {
                    case "picture":
                    case "web":
                    case "flash":
                    case "syncpicture":
                        GetStartTime_ElementHasLen(id, element, data["layout"], out value, out find);
                        break;
                    case "video":
                        GetStartTime_Video(id, element, data["layout"], out value, out find);
                        break;
                    case "document":
                        GetStartTime_Document(id, element, data["layout"], out value, out find);
                        break;
                    case "container":
                        GetStartTime_Container(id, element, element["layout"], out value, out find);
                        break;
                }
                if (find)
                {
                    find = true;
                    break;
                }
                if (value > max) max = value;
            }
            timevalue = find ? value : max;
        }
        /// <summary>
        /// Children of a sequence run one after another, so the target's start is the sum of the
        /// durations before it plus its offset inside its own element. Example: children lasting 10
        /// and 20, then a target 5 seconds into the third child, give 35. A child that is itself
        /// the target adds nothing. When nothing matches, the full sum is returned as this
        /// container's duration.
        /// </summary>
        private void GetStartTime_Container_Union(string id, ElementData data, out decimal timevalue, out bool find)
        {
            decimal total = 0;
            decimal value = 0;
            find = false;
            for (int i = 0; i < data.Elements.Count; i++)
            {
                ElementData element = data.Elements[i];
                if (element["id"].ToLower() == id.ToLower())
                {
                    find = true;
                    break;
                }
                string elementType = element["type"];
                switch (elementType.ToLower())
                {
                    case "picture":
                    case "web":
                    case "flash":
                    case "syncpicture":
                        GetStartTime_ElementHasLen(id, element, data["layout"], out value, out find);
                        break;
                    case "video":
                        GetStartTime_Video(id, element, data["layout"], out value, out find);
                        break;
                    case "document":
                        GetStartTime_Document(id, element, data["layout"], out value, out find);
                        break;
                    case "container":
                        GetStartTime_Container(id, element, element["layout"], out value, out find);
                        break;
                }
                total += value;
                if (find)
                {
                    timevalue = total;
                    break;
                }
            }
            timevalue = total;
        }

        /// <summary>
        /// Offset of an item within a picture-like element: the lengths of the items before it are
        /// summed, each multiplied by times under timeSequence. If the item is not here, the sum is
        /// the element's full duration. Under time, a miss returns the element's own len instead.
        /// Example: under time with items 4 and 6 and len 12, the second item starts at 4, and a
        /// miss returns 12.
        /// </summary>
        private void GetStartTime_ElementHasLen(string id, ElementData data, string layoutType, out decimal timevalue, out bool find)
        {
            find = false;
            decimal time = 0;

            switch (layoutType)
            {
                case "absolute":
                case "timeSequence":
                    int times1 = 0;
                    int.TryParse(data["times"], out times1);
                    if (times1 <= 0) times1 = 1;
                    for (int i = 0; i < data.Items.Count; i++)
                    {
                        ItemData item = data.Items[i];
                        if (item["id"].ToLower() == id.ToLower())
                        {
                            find = true;
                            break;
                        }
                        decimal curtime = 0;
                        if (decimal.TryParse(item["len"], out curtime))
                        {
                            if (layoutType == "timeSequence")
                            {
                                curtime *= times1;
                            }
                            time += curtime;
                        }
                    }
                    break;
                case "time":
                    for (int i = 0; i < data.Items.Count; i++)
                    {
                        ItemData item = data.Items[i];
                        if (item["id"].ToLower() == id.ToLower())
                        {
                            find = true;
                            break;
                        }
                        decimal curtime = 0;
                        if (decimal.TryParse(item["len"], out curtime))
                        {
                            time += curtime;
                        }
                    }
                    if (!find) decimal.TryParse(data["len"], out time);
                    break;
                default:
                    timevalue = 0;
                    break;
            }
            timevalue = time;
        }

        /// <summary>
        /// Video counterpart: each earlier item contributes the Duration of its resource. The time
        /// case shares the loop with the others, but times multiplies only under timeSequence.
        /// Under time, a miss is replaced by the element's len.
        /// </summary>
        private void GetStartTime_Video(string id, ElementData data, string layoutType, out decimal timevalue, out bool find)
        {
            find = false;
            decimal time = 0;
            switch (layoutType)
            {
                case "absolute":
                case "time":
                case "timeSequence":
                    int times1 = 0;
                    int.TryParse(data["times"], out times1);
                    if (times1 <= 0) times1 = 1;
                    for (int i = 0; i < data.Items.Count; i++)
                    {
                        ItemData item = data.Items[i];
                        if (item["id"].ToLower() == id.ToLower())
                        {
                            find = true;
                            break;
                        }
                        string path = item["src"];
                        if (path != null)
                        {
                            ResourceModel model = ResService.Find(path);
                            decimal curtime = 0;
                            curtime = (model == null) ? 0 : model.Duration;
                            if (layoutType == "timeSequence")
                            {
                                curtime *= times1;
                            }
                            time += curtime;
                        }
                    }
                    if (layoutType == "time")
                    {
                        if (!find) decimal.TryParse(data["len"], out time);
                    }
                    break;
                default:
                    timevalue = 0;
                    break;
            }
            timevalue = time;
        }
        /// <summary>
        /// Document counterpart: each earlier item contributes its interval times its png page
        /// count. Items with no src or no .convert folder are skipped.
        /// </summary>
        private void GetStartTime_Document(string id, ElementData data, string layoutType, out decimal timevalue, out bool find)
        {
            find = false;
            decimal time = 0;
            switch (layoutType)
            {
                case "absolute":
                case "time":
                case "timeSequence":
                    int times1 = 0;
                    int.TryParse(data["times"], out times1);
                    if (times1 <= 0) times1 = 1;
                    for (int i = 0; i < data.Items.Count; i++)
                    {
                        ItemData item = data.Items[i];
                        if (item["id"].ToLower() == id.ToLower())
                        {
                            find = true;
                            break;
                        }
                        decimal curtime = 0;
                        string path = item["src"];
                        if (string.IsNullOrEmpty(path)) continue;
                        string mappath = HttpContext.Current.Server.MapPath(path);
                        string tempdirpath = mappath + ".convert";
                        if (!Directory.Exists(tempdirpath)) continue;
                        string[] imagepaths = Directory.GetFiles(tempdirpath, "*.png");
                        int imgtotal = imagepaths.Length;
                        if (decimal.TryParse(item["interval"], out curtime))
                        {
                            curtime *= imgtotal;
                            if (layoutType == "timeSequence")
                            {
                                curtime *= times1;
                            }
                            time += curtime;
                        }
                    }
                    if (layoutType == "time")
                    {
                        if (!find) decimal.TryParse(data["len"], out time);
                    }
                    break;
                default:
                    timevalue = 0;
                    break;
            }
            timevalue = time;
        }

        /// <summary>
        /// Total size of what a program uses. It adds the sizes of the resources its file paths
        /// point to, skipping unknown paths and counting negative sizes as 0. It adds every png
        /// page in its .convert folders and the resources named by checked ads in each referenced
        /// ad list. Any exception gives 0.
        /// </summary>
        private decimal GetProgramSize(ElementData data)
        {
            try
            {
                decimal size = 0;
                ResourceService service = ServiceManager.GetByType(typeof(ResourceService)) as ResourceService;
                AdService ads = ServiceManager.GetByType(typeof(AdService)) as AdService;

                List<string> paths = new List<string>();
                List<string> convertPaths = new List<string>();
                List<string> adPaths = new List<string>();
                ElementDataHelper.CollectFiles(paths, convertPaths, adPaths, data);
                foreach (string path in paths)
                {
                    if (string.IsNullOrEmpty(path)) continue;
                    ResourceModel model = service.Find(path);
                    if (model == null) { continue; }
                    size += model.Size >= 0 ? model.Size : 0;
                }

                foreach (string dirpath in convertPaths)
                {
                    // Only paths ending in ".convert" whose folder exists add the byte lengths of
                    // their png pages.
                    string physicalpath = HttpContext.Current.Server.MapPath(dirpath);
                    if (!string.IsNullOrEmpty(dirpath) && dirpath.Trim().EndsWith(".convert") && System.IO.Directory.Exists(physicalpath))
                    {
                        string[] paths1 = System.IO.Directory.GetFiles(physicalpath, "*.png");
                        foreach (var item in paths1)
                        {
                            System.IO.FileInfo file = new FileInfo(item);
                            size += file.Length;
                        }
                    }
                }
                List<string> ids = ElementDataHelper.CollectAdvertiseId(data);
                foreach (string id in ids)
                {
                    List<AdModel> ad_ = ads.FindByAdListId(id);
                    foreach (AdModel model in ad_)
                    {
                        // Only ads in the checked state count, and the ad's Name is used as the
                        // resource path.
                        if (model.State != "checked") continue;
                        ResourceModel rmodel = service.Find(model.Name);
                        if (rmodel == null) { continue; }
                        size += rmodel.Size >= 0 ? rmodel.Size : 0;
                    }
                }
                return size;
            }
            catch (Exception) { return (decimal)0; }
        }
    }
}
