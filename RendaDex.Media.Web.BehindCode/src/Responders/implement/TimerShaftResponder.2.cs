/*
 * Handles the asynchronous "timershaft" requests for program schedules, their time lines, time
 * parts, the users associated with time parts, and those users' resource recipes. Process reads
 * the "action" request parameter and hands the current request and response to one private
 * handler. Most handlers read request or session values, fetch the services they need from
 * ServiceManager by type, and end with a single ResponseWrite of a ResponseModel: First carries
 * the success flag, Second the payload and Fourth a message. Sending to players runs in a fixed
 * order: every time part's recipes must pass the "checked" test, then InsertParogram rebuilds the
 * program XML, then per-day, per-device send records are stored, and only then are the devices
 * synchronized. Several handlers read the logged-in UserModel from session key "USER" and record
 * an action log of type "timerShaftLog" after a successful change.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Xml;
using System.Linq;
using NLog;

using RendaDex.Media.Model.Web;
using RendaDex.Media.Model.File;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Serialization;
using RendaDex.Media.Service;
using RendaDex.Media.Serialization.Net;
using RendaDex.Media.Constant;
using RendaDex.Media.Web.BehindCode.Utility;
using RendaDex.Media.Web.BehindCode.Models;
using RendaDex.Media.Web.BehindCode.Responders;
using WIT120.HWG.Server.BLL;
using WIT120.HWG.Server.CallInterface;
namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    /// <summary>
    /// The responder keeps no instance fields; each call works only from HttpContext.Current, its
    /// session and the services returned by ServiceManager.
    /// </summary>
    public class TimerShaftResponder : BaseResponder, IResponder
    {
        /// <summary>
        /// Fixed key "timershaft" that identifies this responder.
        /// </summary>
        public string ID
        {
            get
            {
                return "timershaft";
            }
        }

        /// <summary>
        /// 该方法用于异步响应的处理
        /// </summary>
        public void Process()
        {
            // Request and response come from HttpContext.Current rather than from parameters, so
            // Process only works on a thread that is serving an ASP.NET request.
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            // request.Params merges the query string, form, cookies and server variables, so
            // "action" can arrive by GET or POST.
            string action = request.Params.Get("action");
            switch (action)
            {
                case "add":
                    Add(request, response);
                    break;

                case "loadAllProgramLine":
                    LoadAllProgramLine(request, response);
                    break;

                case "loadProgramLine":
                    LoadProgramLine(request, response);
                    break;

                case "loadTimeLineModel":
                    LoadTimeLine(request, response);
                    break;

                case "loadTimePartModel":
                    LoadTimePart(request, response);
                    break;

                case "associatedUsers":
                    AssociatedUsers(request, response);
                    break;

                case "deleteAssociatedUsersByIds":
                    DeleteAssociatedUsersByIds(request, response);
                    break;

                case "findAssociatedUsersByTimeSlotId":
                    FindAssociatedUsersByTimeSlotId(request, response);
                    break;

                case "findUsersByTimePartIds":
                    FindUsersByTimePartIds(request, response);
                    break;

                case "modifyAssociatedUsersById":
                    ModifyAssociatedUsersById(request, response);
                    break;
                case "modifyOrderById":
                    ModifyOrderById(request, response);
                    break;
                case "sendToPlayer":
                    SendToPlayer(request, response);
                    break;
                case "addTimepart":
                    AddTimePart(request, response);
                    break;
                case "deleteTimepart":
                    DeleteTimePart(request, response);
                    break;
                case "saveProgramLine":
                    SaveProgramLine(request, response);
                    break;
                case "viewCurrentUserResourceRecipe":
                    ViewCurrentUserResourceRecipe(request, response);
                    break;
                case "checkByUserId":
                    CheckByUserId(request, response);
                    break;

                // An unknown or missing action matches no case and writes no ResponseModel, so the
                // client receives an empty body.
                default:
                    break;
            }
        }

        /// <summary>
        /// 添加一条记录
        /// </summary>
        /// <param name="request">请求参数</param>
        /// <param name="response">响应类</param>
        private void Add(HttpRequest request, HttpResponse response)
        { }

        /// <summary>
        /// 添加时段
        /// </summary>
        /// <param name="request">请求参数</param>
        /// <param name="response">响应类</param>
        private void AddTimePart(HttpRequest request, HttpResponse response)
        {
            // First starts false so a null model or an exception reports failure; the finally
            // block writes the response on every path.
            ResponseModel resposeModel = new ResponseModel() { First = false };
            try
            {
                bool isSuc = false;
                // The "data" parameter holds a TimePartModel as JSON; when it deserializes to
                // null, the add is skipped and only First=false is returned.
                TimePartModel model = JsonHelper.DeserializeObject<TimePartModel>(request["data"]);
                if (model != null)
                {
                    TimeLineService timeLineService = ServiceManager.GetByType(typeof(TimeLineService)) as TimeLineService;
                    //转换时间
                    DateTime time = DateTime.Parse(model.Begintime);
                    // Begintime is reduced to a time of day. For example, "9:05" parses to 09:05
                    // on the current date and is stored as "09:05:00". Text that DateTime.Parse
                    // rejects throws, and the catch below turns it into the "abnormal" message.
                    model.Begintime = time.ToString("HH:mm:ss");
                    string id = timeLineService.AddTimePart(model);
                    // Success means the service returned a non-blank id. The id is written back
                    // into the model, and the model is returned in Second so the client has the
                    // new part's id.
                    isSuc = !string.IsNullOrWhiteSpace(id);
                    model.ID = id;
                    resposeModel.First = isSuc;
                    resposeModel.Second = model;
                }
            }
            catch
            {
                // Any exception in the add is swallowed here; the client sees First false and a
                // translated message in Second instead of the model.
                resposeModel.Second = Translate("the system is abnormal");
            }
            finally
            {
                // The finally block guarantees exactly one write, whether the add succeeded, was
                // skipped or threw.
                ResponseWrite(resposeModel);
            }
        }

        /// <summary>
        /// 关联用户至时段
        /// </summary>
        /// <param name="request">请求参数</param>
        /// <param name="response">响应类</param>
        private void AssociatedUsers(HttpRequest request, HttpResponse response)
        {
            // Associates a batch of users with one time slot. Either every user is new to the slot
            // or nothing is inserted, and each association gets its own resource recipe.
            ResponseModel resposeModel = new ResponseModel() { First = false };
            TimeSlotUserModel model = new TimeSlotUserModel();
            // "userIds" is a JSON array of user ids, while "timeSlotId" is a single id shared by
            // the whole batch.
            string userIds = request["userIds"];
            string timeSlotIds = request["timeSlotId"];
            string order = request["order"];
            UserModel user = HttpContext.Current.Session["USER"] as UserModel;
            // If the user ids, the slot id or the session user's id is empty, nothing is done and
            // First stays false with no message.
            if (!string.IsNullOrEmpty(userIds) && !string.IsNullOrEmpty(timeSlotIds) && !string.IsNullOrEmpty(user.Id))
            {
                TimerShaftService service = ServiceManager.GetByType(typeof(TimerShaftService)) as TimerShaftService;
                List<string> liUserIds = JsonHelper.DeserializeObject<List<string>>(userIds);
                TimeSlotUserModel exitModel = null;
                foreach (var liUserId in liUserIds)
                {
                    // The loop stops at the first user already linked to this slot. One existing
                    // link blocks the whole batch, and "关联用户已存在" is returned.
                    exitModel = service.FindTimeSlotModelByUserId(liUserId, timeSlotIds);
                    if (exitModel != null)
                    {
                        break;
                    }
                }
                if (exitModel != null)
                {
                    resposeModel.First = false;
                    resposeModel.Fourth = "关联用户已存在";
                }
                else
                {
                    // A missing "order" converts to 0. Non-numeric text throws a FormatException,
                    // and this handler has no catch.
                    int intOrder = Convert.ToInt32(order);
                    foreach (var id in liUserIds)
                    {
                        // The same model instance is reused for every user, so each field is
                        // overwritten before it is saved, including a fresh Guid id.
                        model.Id = Guid.NewGuid().ToString();
                        model.UserId = id;
                        model.ManagerUserId = user.Id;
                        model.TimeSlotId = timeSlotIds;
                        model.Order = intOrder;
                        // Orders are consecutive from the requested start. For example, order "3"
                        // with users [a, b, c] stores orders 3, 4 and 5.
                        intOrder++;
                        // A resource recipe is created only after the association row succeeds.
                        // CheckByUserId, ViewCurrentUserResourceRecipe and
                        // DeleteAssociatedUsersByIds later find that recipe by the same user and
                        // slot pair.
                        bool isSuc = service.AssociatedUsers(model);
                        if (isSuc)
                        {
                            //创建一个资源配方
                            ResourceRecipeService resourceService = ServiceManager.GetByType(typeof(ResourceRecipeService)) as ResourceRecipeService;
                            resourceService.Add(id, timeSlotIds);
                            resposeModel.First = true;
                        }
                        else
                        {
                            resposeModel.First = false;
                            resposeModel.Fourth = "关联用户失败";
                            // The first failed association stops the loop. Users already
                            // associated earlier in the batch keep their rows and recipes, yet the
                            // response reports failure.
                            break;
                        }
                        // A log entry is written after each successfully associated user, so a
                        // batch of three produces three entries.
                        if (Convert.ToBoolean(resposeModel.First))
                        {
                            service.AddActionLog(new ActionLogModel()
                            {
                                Actions = string.Format("{0}:\"{1}\"", Translate("Add TimerShaft Accociated Users Information"), user.Name),
                                Ip = ClientTool.GetIpAddress(),
                                Time = DateTime.Now,
                                Type = "timerShaftLog",
                                Account = user.Id,
                                UserName = user.Name
                            });
                        }
                    }
                }
            }
            // Runs outside any try block, so it is reached only when nothing above threw.
            ResponseWrite(resposeModel);
        }

        /// <summary>
        /// 查看某时段中审核状态
        /// </summary>
        /// <param name="request">请求参数</param>
        /// <param name="response">响应类</param>
        private void CheckByUserId(HttpRequest request, HttpResponse response)
        {
            // userId is read through Params and timePartId through the request indexer; both
            // search the query string, form, cookies and server variables.
            string userId = request.Params.Get("userId");
            string timePartId = request["timePartId"];
            ResponseModel resposeModel = new ResponseModel();
            try
            {
                var service = ServiceManager.GetByType(typeof(ResourceRecipeService)) as ResourceRecipeService;
                // First takes the service's verdict for this user, time part and the state
                // "checked".
                var isCheck = service.CheckByUidAndTptId(userId, timePartId, "checked");
                resposeModel.First = isCheck;
            }
            catch (Exception e)
            {
                // A failure returns the exception text in Fourth so the client can show it.
                resposeModel.First = false;
                resposeModel.Fourth = e.Message;
            }
            ResponseWrite(resposeModel);
        }

        /// <summary>
        /// 删除关联用户
        /// </summary>
        /// <param name="request">请求参数</param>
        /// <param name="response">响应类</param>
        private void DeleteAssociatedUsersByIds(HttpRequest request, HttpResponse response)
        {
            // Removes time-slot associations and then the matching resource recipes. The three
            // JSON lists are parallel: position i of "ids", "userIds" and "timePartIds" describes
            // the same association.
            ResponseModel resposeModel = new ResponseModel() { First = false };
            UserModel user = HttpContext.Current.Session["USER"] as UserModel;
            List<string> ids = JsonHelper.DeserializeObject<List<string>>(request["ids"]);
            List<string> userIds = JsonHelper.DeserializeObject<List<string>>(request["userIds"]);
            List<string> timePartIds = JsonHelper.DeserializeObject<List<string>>(request["timePartIds"]);
            //获取时间段用户配置服务服务 TimerShaftService
            TimerShaftService service = ServiceManager.GetByType(typeof(TimerShaftService)) as TimerShaftService;
            //获取资源配方服务 ResourceRecipeService
            ResourceRecipeService resourceService = ServiceManager.GetByType(typeof(ResourceRecipeService)) as ResourceRecipeService;
            // The association rows are deleted before the recipe loop runs, and whatever the loop
            // finds does not undo them. With an empty "ids" list, the loop never runs, First stays
            // false and no log is written.
            bool isSuc = false;
            //删除时间段用户配置表中对应的记录
            service.DeleteAssociatedUsersByIds(ids);
            //删除资源配方表中对应的记录
            for (int i = 0; i < ids.Count; i++)
            {
                // The loop indexes userIds and timePartIds by the positions of ids, so both lists
                // need at least ids.Count entries.
                ResourceRecipeModel resourcetModel = resourceService.FindByUserAndTimePart(userIds[i], timePartIds[i]);
                if (resourcetModel != null)
                {
                    isSuc = resourceService.Delete(resourcetModel.Id);
                    if (!isSuc)
                    {
                        break;
                    }
                }
                else
                {
                    // A missing recipe ends the loop and leaves isSuc unchanged: it is false if
                    // this is the first pair, but still true if an earlier pair's recipe was
                    // deleted.
                    break;
                }
            }
            // First reports only the recipe deletions; the association delete above returns no
            // result here.
            resposeModel.First = isSuc;
            if (isSuc)
            {
                service.AddActionLog(new ActionLogModel()
                {
                    Actions = string.Format("{0}:\"{1}\"", Translate("Delete TimerShaft Accociated Users Information"), user.Name),
                    Ip = ClientTool.GetIpAddress(),
                    Time = DateTime.Now,
                    Type = "timerShaftLog",
                    Account = user.Id,
                    UserName = user.Name
                });
            }
            ResponseWrite(resposeModel);
        }

        /// <summary>
        /// 删除时段
        /// </summary>
        /// <param name="request">请求参数</param>
        /// <param name="response">响应类</param>
        private void DeleteTimePart(HttpRequest request, HttpResponse response)
        {
            // Deletes one time part by the "id" parameter and reports the service's result in
            // First.
            ResponseModel resposeModel = new ResponseModel() { First = false };
            try
            {
                bool isSuc = false;
                string id = request["id"];
                // A blank id skips the service call, leaving First false.
                if (!string.IsNullOrWhiteSpace(id))
                {
                    TimeLineService timeLineService = ServiceManager.GetByType(typeof(TimeLineService)) as TimeLineService;
                    isSuc = timeLineService.DeleteTimePart(id);
                }
                resposeModel.First = isSuc;
                // Second is set to "success" whenever no exception occurs, even when First is
                // false, so only First carries the outcome.
                resposeModel.Second = "success";
            }
            catch
            {
                resposeModel.Second = Translate("the system is abnormal");
            }
            finally
            {
                ResponseWrite(resposeModel);
            }
        }

        /// <summary>
        /// 通过时段编号查找该时段相关用户
        /// </summary>
        /// <param name="request">请求参数</param>
        /// <param name="response">响应类</param>
        private void FindAssociatedUsersByTimeSlotId(HttpRequest request, HttpResponse response)
        {
            // Returns the association rows of one time slot, which the client passes in the
            // "timePartId" parameter.
            ResponseModel resposeModel = new ResponseModel() { First = false };
            TimerShaftService service = ServiceManager.GetByType(typeof(TimerShaftService)) as TimerShaftService;
            //时段编号
            string timeSlotId = request["timePartId"];
            List<TimeSlotUserModel> liTimeSlotUserModel = service.FindAssociatedUsersByTimeSlotId(timeSlotId);
            // Only a null list from the service gives First false; an empty list is still reported
            // as success.
            if (liTimeSlotUserModel != null)
            {
                resposeModel.First = true;
                resposeModel.Second = liTimeSlotUserModel;
            }
            ResponseWrite(resposeModel);
        }

        /// <summary>
        /// Merges the users of several time parts, given as a JSON array in "timePartIds", into one
        /// flat list. Null per-part results are skipped, and First is set true once the loop
        /// completes.
        /// </summary>
        private void FindUsersByTimePartIds(HttpRequest request, HttpResponse response)
        {
            ResponseModel resposeModel = new ResponseModel() { First = false };
            TimerShaftService service = ServiceManager.GetByType(typeof(TimerShaftService)) as TimerShaftService;
            //时段编号
            string timePartIds = request["timePartIds"];
            List<string> liTimePartId = JsonHelper.DeserializeObject<List<string>>(timePartIds);
            List<TimeSlotUserGridModel> liTimeSlotUser = new List<TimeSlotUserGridModel>();
            foreach (var timePartId in liTimePartId)
            {
                List<TimeSlotUserGridModel> liUser = service.FindUsersByTimePartId(timePartId);
                if (liUser != null)
                {
                    liTimeSlotUser.AddRange(liUser);
                }
            }
            resposeModel.First = true;
            resposeModel.Second = liTimeSlotUser;
            ResponseWrite(resposeModel);
        }

        /// <summary>
        /// 通过时段编号获取相应资源配方，并且设置文档节点
        /// </summary>
        /// <param name="programModel">节目单</param>
        /// <returns></returns>
        private bool InsertParogram(ProgramLineModel programModel)
        {
            // Rewrites a stored program's XML from its time lines, time parts, associated users
            // and recipe items. It returns false only when the program cannot be found.
            bool isSuc = true;
            //获取资源配方服务
            var resourceService = ServiceManager.GetByType(typeof(ResourceRecipeService)) as ResourceRecipeService;
            //获取节目服务
            var programService = ServiceManager.GetByType(typeof(ProgramService)) as ProgramService;
            //获取时间段用户配置服务
            var timerService = ServiceManager.GetByType(typeof(TimerShaftService)) as TimerShaftService;

            //编辑的节目单
            var modifyProgram = programService.FindByID(programModel.ProgramId);

            // With no program for ProgramId, nothing is parsed or saved and false is returned.
            if (modifyProgram == null)
            {
                isSuc = false;
            }
            if (isSuc)
            {
                XmlDocument newdoc = new XmlDocument();
                // The program's stored Xml is the template; each time line's element, matched by
                // EleId, is rebuilt from scratch.
                newdoc.LoadXml(modifyProgram.Xml);

                //获取播出单元节点列表
                foreach (var timeLine in programModel.TimeLines)
                {
                    //获取对应的播出单元节点
                    XmlNode timeLineNode = newdoc.SelectSingleNode("//element[@id='" + timeLine.EleId + "']");
                    //移除播出单元节点的子节点
                    for (int i = timeLineNode.ChildNodes.Count - 1; i >= 0; i--)
                    {
                        // Children are removed from the last index down because ChildNodes is
                        // live. Removing at increasing indexes would shift the remaining nodes and
                        // skip every second one; with three children, this loop removes indexes 2,
                        // 1 and 0.
                        timeLineNode.RemoveChild(timeLineNode.ChildNodes[i]);
                    }
                    // liVideo collects a copy of every item element across all parts of this time
                    // line. After the loop, the time line holds its part elements followed by that
                    // flat list of items.
                    List<XmlNode> liVideo = new List<XmlNode>();
                    //遍历时段列表
                    foreach (var timePart in timeLine.TimeParts)
                    {
                        //创建时段节点
                        XmlElement partNode = newdoc.CreateElement("part");
                        //设置时段属性
                        partNode.SetAttribute("beginTime", timePart.Begintime.ToString());
                        // Each part element is built as part > resource(order) > item(src, order,
                        // len, volume), with the part's schedule values as attributes.
                        partNode.SetAttribute("length", timePart.Length.ToString());
                        partNode.SetAttribute("mode", timePart.Mode);
                        partNode.SetAttribute("isTiming", timePart.IsTiming);
                        partNode.SetAttribute("name", timePart.Name);

                        //获取时间段 联用用户
                        List<TimeSlotUserModel> liTimerUser = timerService.FindAssociatedUsersByTimeSlotId(timePart.ID);
                        // Each user associated with the time part gets one resource element,
                        // ordered by that user's association Order.
                        foreach (var timerSlotUser in liTimerUser)
                        {
                            //创建资源节点
                            XmlElement resourceNode = newdoc.CreateElement("resource");
                            //设置属性
                            resourceNode.SetAttribute("order", timerSlotUser.Order.ToString());
                            // Items are the recipe entries of this user for this time part;
                            // Priority becomes the item's order attribute.
                            List<ResourceRecipeItemModel> liResourceRecipeItemModel = resourceService.FindItemsByUidAndPartId(timerSlotUser.UserId, timePart.ID);
                            foreach (ResourceRecipeItemModel resourceItem in liResourceRecipeItemModel)
                            {
                                //创建item节点
                                XmlElement itemNode = newdoc.CreateElement("item");
                                //设置属性
                                itemNode.SetAttribute("src", resourceItem.Path);
                                itemNode.SetAttribute("order", resourceItem.Priority.ToString());
                                itemNode.SetAttribute("len", resourceItem.Length.ToString());
                                itemNode.SetAttribute("volume", resourceItem.Volume.ToString());
                                // CloneNode(false) copies the element and its attributes but no
                                // children. An XmlNode can have only one parent, so a second copy
                                // is needed to place the item both under its resource and directly
                                // under the time line.
                                XmlNode itemNode2 = itemNode.CloneNode(false);
                                //加入资源节点列表中
                                resourceNode.AppendChild(itemNode);
                                liVideo.Add(itemNode2);
                            }
                            //加入时间节点中
                            partNode.AppendChild(resourceNode);
                        }
                        //加入播出单元节点中
                        timeLineNode.AppendChild(partNode);
                    }
                    //追加视乎节点于文档到时间轴
                    foreach (XmlElement item in liVideo)
                    {
                        // The item copies are appended after all part elements, keeping parts
                        // first in document order.
                        timeLineNode.AppendChild(item);
                    }
                }
                // The whole rebuilt document replaces the program's Xml and is saved through
                // ProgramService.Modify before true is returned.
                modifyProgram.Xml = newdoc.InnerXml;
                programService.Modify(modifyProgram);
            }
            return isSuc;
        }

        /// <summary>
        /// 获取所有的节目单
        /// </summary>
        /// <param name="request">请求参数</param>
        /// <param name="response">响应类</param>
        private void LoadAllProgramLine(HttpRequest request, HttpResponse response)
        {
            // Builds a tree for the client: root "/" > programLine > timeLine > timePart > user.
            // Each node's Attr holds its source model and Father holds the parent model.
            ResponseModel resposeModel = new ResponseModel() { First = false };
            TimeLineService timelineService = ServiceManager.GetByType(typeof(TimeLineService)) as TimeLineService;
            TimerShaftService service = ServiceManager.GetByType(typeof(TimerShaftService)) as TimerShaftService;
            List<ProgramLineModel> liProgramLines = null;
            List<TimeSlotUserGridModel> liTimeSlotUserModel = null;
            UserModel user = HttpContext.Current.Session["USER"] as UserModel;
            //作为加载树方法
            string ui = request.Params.Get("ui");
            // The "ui" value picks the depth. "recipe" adds user nodes under parts, "editpart"
            // stops at time lines, and any other value includes parts without users.
            bool isLoadTimeSlotUser = ui == "recipe";
            bool isLoadTimePart = ui != "editpart";
            // Accounts that SystemUserConfiguration recognizes get every program line. Other users
            // get only the lines returned for their id, and never user nodes, whatever "ui" says.
            if (SystemUserConfiguration.HasAccount(user.Account))
            {
                liProgramLines = timelineService.LoadAllProgramLine(false);
            }
            else
            {
                liProgramLines = timelineService.LoadProgramLineByUser(user.Id);
                isLoadTimeSlotUser = false;
            }
            ProgramLineTreeModel rootNode = new ProgramLineTreeModel();
            rootNode.Name = "/";
            // The root gets a new Guid on every call, so its id is not stable between loads.
            rootNode.Id = Guid.NewGuid().ToString();
            rootNode.Type = "root";
            rootNode.Attr = "";
            foreach (ProgramLineModel programModel in liProgramLines)
            {
                ProgramLineTreeModel programNode = new ProgramLineTreeModel();
                programNode.Name = programModel.ProgramName;
                programNode.Id = programModel.ID;
                programNode.Type = "programLine";
                List<TimeLineModel> liTimeLnes = new List<TimeLineModel>();
                liTimeLnes = programModel.TimeLines;
                programNode.Attr = programModel;
                // Leaf is derived from whether the program has time lines.
                if (liTimeLnes.Count == 0)
                {
                    programNode.Leaf = true;
                }
                else
                {
                    programNode.Leaf = false;
                }
                rootNode.Children.Add(programNode);
                foreach (TimeLineModel lineModel in liTimeLnes)
                {
                    ProgramLineTreeModel lineNode = new ProgramLineTreeModel();
                    lineNode.Name = lineModel.EleName;
                    lineNode.Id = lineModel.ID;
                    lineNode.Type = "timeLine";
                    List<TimePartModel> liTimeParts = new List<TimePartModel>();
                    liTimeParts = lineModel.TimeParts;
                    lineNode.Attr = lineModel;
                    lineNode.Father = programModel;
                    if (liTimeParts.Count == 0)
                    {
                        lineNode.Leaf = true;
                    }
                    else
                    {
                        lineNode.Leaf = false;
                    }
                    programNode.Children.Add(lineNode);

                    // With ui "editpart", time lines keep Leaf false when they have parts, even
                    // though no part nodes are added under them.
                    if (!isLoadTimePart)
                    {
                        continue;
                    }
                    foreach (TimePartModel partModel in liTimeParts)
                    {
                        ProgramLineTreeModel partNode = new ProgramLineTreeModel();
                        partNode.Name = partModel.Name;
                        partNode.Id = partModel.ID;
                        partNode.Type = "timePart";
                        partNode.Attr = partModel;
                        // Parts are leaves exactly when user nodes are not being loaded.
                        partNode.Leaf = !isLoadTimeSlotUser;
                        partNode.Father = lineModel;

                        lineNode.Children.Add(partNode);

                        if (!isLoadTimeSlotUser)
                        {
                            continue;
                        }
                        liTimeSlotUserModel = service.FindUsersByTimePartId(partModel.ID);
                        foreach (TimeSlotUserGridModel userModel in liTimeSlotUserModel)
                        {
                            ProgramLineTreeModel userNode = new ProgramLineTreeModel();
                            userNode.Name = userModel.UserName;
                            // User nodes also get a new Guid on each load, so their ids cannot be
                            // used to match a node across calls.
                            userNode.Id = Guid.NewGuid().ToString();
                            userNode.Type = "user";
                            userNode.Attr = userModel;
                            userNode.Leaf = true;
                            partNode.Children.Add(userNode);
                        }
                    }
                }
            }
            resposeModel.First = true;
            resposeModel.Second = rootNode;
            ResponseWrite(resposeModel);
        }


        /// <summary>
        ///获取节目单
        /// </summary>
        /// <param name="request">请求参数</param>
        /// <param name="response">响应类</param>
        private void LoadProgramLine(HttpRequest request, HttpResponse response)
        {
            ResponseModel resposeModel = new ResponseModel() { First = false };
            TimeLineService service = ServiceManager.GetByType(typeof(TimeLineService)) as TimeLineService;
            // Returns every program line as a flat list, passing true where the tree above passes
            // false.
            List<ProgramLineModel> programLines = service.LoadAllProgramLine(true);
            resposeModel.First = true;
            resposeModel.Second = programLines;
            ResponseWrite(resposeModel);
        }

        /// <summary>
        ///获取时间轴
        /// </summary>
        /// <param name="request">请求参数</param>
        /// <param name="response">响应类</param>
        private void LoadTimeLine(HttpRequest request, HttpResponse response)
        {
            ResponseModel resposeModel = new ResponseModel() { First = false };
            TimeLineService service = ServiceManager.GetByType(typeof(TimeLineService)) as TimeLineService;
            string programLineID = request["id"];
            // Loads the time lines of the program line named by the "id" parameter.
            List<TimeLineModel> liTimeLine = service.LoadTimeLineByProgramLine(programLineID, true);
            resposeModel.First = true;
            resposeModel.Second = liTimeLine;
            ResponseWrite(resposeModel);
        }

        /// <summary>
        ///获取时段
        /// </summary>
        /// <param name="request">请求参数</param>
        /// <param name="response">响应类</param>
        private void LoadTimePart(HttpRequest request, HttpResponse response)
        {
        }

        /// <summary>
        /// 修改关联用户时间
        /// </summary>
        /// <param name="request">请求参数</param>
        /// <param name="response">响应类</param>
        private void ModifyAssociatedUsersById(HttpRequest request, HttpResponse response)
        {
            // Updates associations through TimerShaftService and, on success, records a log entry
            // under the session user's name.
            ResponseModel resposeModel = new ResponseModel() { First = false };
            UserModel user = HttpContext.Current.Session["USER"] as UserModel;
            TimerShaftService timerService = ServiceManager.GetByType(typeof(TimerShaftService)) as TimerShaftService;
            TimeSlotUserModel model = new TimeSlotUserModel();
            bool isSuc = timerService.ModifyAssociatedUsersById(model);
            resposeModel.First = isSuc;
            if (isSuc)
            {
                timerService.AddActionLog(new ActionLogModel()
                {
                    Actions = string.Format("{0}:\"{1}\"", Translate("Modify TimerShaft Accociated Users Information"), user.Name),
                    Ip = ClientTool.GetIpAddress(),
                    Time = DateTime.Now,
                    Type = "timerShaftLog",
                    Account = user.Id,
                    UserName = user.Name
                });
            }
            ResponseWrite(resposeModel);
        }

        /// <summary>
        /// 修改节目单播出顺序
        /// </summary>
        /// <param name="request">请求参数</param>
        /// <param name="response">响应类</param>
        private void ModifyOrderById(HttpRequest request, HttpResponse response)
        {
            ResponseModel resposeModel = new ResponseModel() { First = false };
            //接受json传过来的数据
            string strData = request["data"];
            // "data" is a JSON list of string dictionaries, passed unchanged to the service, which
            // interprets the keys.
            List<Dictionary<string, string>> liData = JsonHelper.DeserializeObject<List<Dictionary<string, string>>>(strData);
            UserModel user = HttpContext.Current.Session["USER"] as UserModel;
            TimerShaftService timerService = ServiceManager.GetByType(typeof(TimerShaftService)) as TimerShaftService;
            TimeSlotUserModel model = new TimeSlotUserModel();
            bool isSuc = timerService.ModifyOrderById(liData);
            resposeModel.First = isSuc;
            // The log entry is written only when the service reports that the order change
            // succeeded.
            if (isSuc)
            {
                timerService.AddActionLog(new ActionLogModel()
                {
                    Actions = string.Format("{0}:\"{1}\"", Translate("Modify TimerShaft Accociated Users Order"), user.Name),
                    Ip = ClientTool.GetIpAddress(),
                    Time = DateTime.Now,
                    Type = "timerShaftLog",
                    Account = user.Id,
                    UserName = user.Name
                });
            }
            ResponseWrite(resposeModel);
        }

        /// <summary>
        /// 修改节目单
        /// </summary>
        /// <param name="request">请求参数</param>
        /// <param name="response">响应类</param>
        private void SaveProgramLine(HttpRequest request, HttpResponse response)
        {
            // Saves an edited program line. The list fields arrive as comma-joined text and are
            // trimmed before saving.
            bool isSuc = false;
            ProgramLineModel programLine = JsonHelper.DeserializeObject<ProgramLineModel>(request["data"]);
            if (programLine != null)
            {
                var weeks = programLine.Weeks;
                // Only one trailing comma is removed. For example, "1,3,5," becomes "1,3,5", which
                // later splits cleanly on ','. PlayerIds and DeviceIds below get the same trim.
                if (weeks.EndsWith(","))
                {
                    weeks = weeks.Remove(weeks.Length - 1);
                }
                programLine.Weeks = weeks;
                if (programLine.PlayerIds.EndsWith(","))
                {
                    programLine.PlayerIds = programLine.PlayerIds.Remove(programLine.PlayerIds.Length - 1);
                }
                if (programLine.DeviceIds.EndsWith(","))
                {
                    programLine.DeviceIds = programLine.DeviceIds.Remove(programLine.DeviceIds.Length - 1);
                }
                TimeLineService timelineService = ServiceManager.GetByType(typeof(TimeLineService)) as TimeLineService;
                isSuc = timelineService.ModifyProgramLine(programLine);
            }
            // A new ResponseModel carries only First; a null "data" model reports false without a
            // message.
            ResponseModel resposeModel = new ResponseModel();
            resposeModel.First = isSuc;
            ResponseWrite(resposeModel);
        }

        /// <summary>
        /// 节目发送
        /// </summary>
        /// <param name="request">请求参数</param>
        /// <param name="response">响应类</param>
        private void SendToPlayer(HttpRequest request, HttpResponse response)
        {
            // Sends a program to its devices in four steps: the recipe check, the XML rebuild, the
            // send records and the device synchronization. Any step that fails stops the ones
            // after it.
            ResponseModel resposeModel = new ResponseModel();
            try
            {
                TimeLineService timelineService = ServiceManager.GetByType(typeof(TimeLineService)) as TimeLineService;
                string programId = request["programId"];
                string strTimeParts = request["timePartIds"];
                List<string> liTimePartIds = JsonHelper.DeserializeObject<List<string>>(strTimeParts);
                ResourceRecipeService resourceService = ServiceManager.GetByType(typeof(ResourceRecipeService)) as ResourceRecipeService;
                // isSuc starts true, so an empty "timePartIds" list skips the check and proceeds
                // straight to the send.
                bool isSuc = true;
                foreach (var timePartId in liTimePartIds)
                {
                    // Every listed time part must pass the "checked" test; the first one that
                    // fails stops the loop and yields "部分配方审核失败".
                    isSuc = resourceService.CheckByTimepartId(timePartId, "checked");
                    if (!isSuc)
                    {
                        isSuc = false;
                        break;
                    }
                }
                if (isSuc)
                {
                    //获取节目单
                    ProgramLineModel programModel = timelineService.LoadByProgram(programId);
                    //添加资源配方
                    if (!InsertParogram(programModel))
                    {
                        // If the program's XML cannot be rebuilt, the response is written here and
                        // the method returns before any send records are created.
                        resposeModel.First = false;
                        ResponseWrite(resposeModel);
                        return;
                    }
                    // Weeks holds day-of-week numbers compared against (int)DayOfWeek, where
                    // Sunday is 0 and Saturday is 6. DeviceIds holds the target devices.
                    string[] weeks = programModel.Weeks.Split(',');
                    string[] devIds = programModel.DeviceIds.Split(',');
                    DateTime now = DateTime.Now;
                    // TimeSpan.Days counts whole days only, and the loop runs Days + 1 times. For
                    // example, BeginTime Monday 08:00 and EndTime Wednesday 07:00 give a span of 1
                    // day 23 hours, so only Monday and Tuesday are visited.
                    TimeSpan timeSpan = programModel.EndTime - programModel.BeginTime;
                    UserModel user = System.Web.HttpContext.Current.Session["USER"] as UserModel;
                    List<ProgramSendModel> liProgramSend = new List<ProgramSendModel>();
                    for (int i = 0; i <= timeSpan.Days; i++)
                    {
                        DateTime time = programModel.BeginTime.AddDays(i);
                        // Days whose weekday number is missing from Weeks are skipped. With Weeks
                        // "1,3", only Mondays and Wednesdays produce records.
                        int iWeek = (int)time.DayOfWeek;
                        if (!weeks.Contains(iWeek.ToString()))
                        {
                            continue;
                        }
                        foreach (var dev in devIds)
                        {
                            // Each kept day yields one record per device, covering that whole date
                            // from 00:00:00 to 23:59:59. Every record has its own Guid batch, and
                            // all share the same send time and name.
                            ProgramSendModel sendModel = new ProgramSendModel
                            {
                                CheckState = "checked",
                                Batch = Guid.NewGuid().ToString(),
                                BeginTime = time.Date,
                                CancelTime = DateTime.MinValue,
                                CheckTime = now,
                                CancelUserId = user.Id,
                                CheckUserId = user.Id,
                                EndTime = time.Date.AddDays(1).AddSeconds(-1),
                                Type = "normal",
                                ProgramId = programModel.ProgramId,
                                SendTime = now,
                                DeviceId = dev,
                                Priority = 0,
                                Name = programModel.ProgramName + now.ToString("  yyyy-MM-dd HH:mm:ss")
                            };
                            liProgramSend.Add(sendModel);
                        }
                    }
                    ProgramSendService service = ServiceManager.GetByType(typeof(ProgramSendService)) as ProgramSendService;
                    // All send records are stored in one RangeAdd call; synchronization is
                    // attempted only if that call succeeds.
                    bool isSuc2 = service.RangeAdd(liProgramSend);
                    resposeModel.First = isSuc2;
                    //发送到播放端
                    if (isSuc2)
                    {
                        try
                        {
                            // Synchronization receives every device id. An exception here is
                            // caught separately so the client gets the "发送到播放终端失败" message rather
                            // than a bare failure.
                            bool isSuc3 = MediaServerTool.SynchronizeProgram(devIds.ToList());
                            resposeModel.First = isSuc3;
                        }
                        catch
                        {
                            resposeModel.First = false;
                            resposeModel.Fourth = "发送到播放终端失败";
                        }
                    }
                    else
                    {
                        resposeModel.First = false;
                    }
                }
                else
                {
                    resposeModel.First = false;
                    resposeModel.Fourth = "部分配方审核失败";
                }
            }
            catch
            {
                // Any other exception, such as malformed JSON or a missing program, gives First
                // false with no message.
                resposeModel.First = false;
            }
            ResponseWrite(resposeModel);
        }

        #region 资源配方

        /// <summary>
        /// 查看用户资源配方
        /// </summary>
        /// <param name="request">请求参数</param>
        /// <param name="response">响应类</param>
        private void ViewCurrentUserResourceRecipe(HttpRequest request, HttpResponse response)
        {
            // Returns the items of one user's resource recipe for one time part, identified by the
            // "userId" and "timePartId" parameters.
            string timePartId = request.Params.Get("timePartId");
            string userId = request.Params.Get("userId");
            ResponseModel res = new ResponseModel();
            try
            {
                ResourceRecipeItemService itemService = ServiceManager.GetByType(typeof(ResourceRecipeItemService)) as ResourceRecipeItemService;
                ResourceRecipeService recipeService = ServiceManager.GetByType(typeof(ResourceRecipeService)) as ResourceRecipeService;
                ResourceRecipeModel recipeModel = recipeService.FindByUserAndTimePart(userId, timePartId);
                // No recipe for the pair gives First false with Second left empty and no message.
                if (recipeModel == null)
                {
                    res.First = false;
                }
                else
                {
                    string recipeId = recipeModel.Id;
                    // Items are loaded by the recipe's id, so the user and time part lookup must
                    // succeed first.
                    List<ResourceRecipeItemModel> liRecipeItem = itemService.FindByRecipeId(recipeId);
                    res.Second = liRecipeItem;
                    res.First = true;
                }

            }
            catch (Exception e)
            {
                res.First = false;
                // Exceptions are reported with their message in Fourth, matching CheckByUserId.
                res.Fourth = e.Message;
            }
            ResponseWrite(res);
        }
        #endregion
    }
}
