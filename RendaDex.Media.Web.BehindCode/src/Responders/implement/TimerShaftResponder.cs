/*
 * Serves the timer-shaft screens over HTTP. Process reads an "action" value, runs CheckPermission
 * with CommonPermission and calls one private handler. Each handler reads plain request fields or
 * JSON text, gets its services from ServiceManager, and answers with one ResponseModel through
 * ResponseWrite: First carries success, Second the payload, and Fourth a translated or exception
 * message. Handlers that change user associations read the session "USER" and write an action log
 * only after the service reports success. SendToPlayer ties the pieces together: it checks recipe
 * state, has InsertParogram rebuild the program XML from time lines, parts, associated users and
 * recipe items, stores per-day, per-device send records, and then synchronizes those devices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.IO;
using RendaDex.Media.Web.BehindCode.Utility;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    /// <summary>
    /// Keeps no fields of its own. Every handler works only with the request, the response and the
    /// session it reads from HttpContext.Current, plus services fetched fresh on each call.
    /// </summary>
    public class TimerShaftResponder : BaseResponder, IResponder
    {
        /// <summary>
        /// Returns the same literal on every call, so the value can serve as a stable key for this
        /// responder.
        /// </summary>
        public string ID
        {
            get
            {
                return "timershaft";
            }
        }

        /// <summary>
        /// Entry point for every call. It takes the request and response from the current
        /// HttpContext, and the handlers receive them as parameters even though several handlers
        /// only use the request indexer.
        /// </summary>
        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            // HttpRequest.Params merges query string, form, cookies and server variables, so the
            // action may arrive through any of them.
            string action = request.Params.Get("action");
            // Matching is exact and case-sensitive. An unknown or missing action matches no case,
            // and Process then writes nothing itself.
            switch (action)
            {
                // Every branch repeats the same CommonPermission check before it calls its
                // handler, so a handler runs only when that check returns true.
                case "add":
                    if (CheckPermission(CommonPermission, true))
                        Add(request, response);
                    break;
                case "loadAllProgramLine":
                    if (CheckPermission(CommonPermission, true))
                        LoadAllProgramLine(request, response);
                    break;
                case "loadProgramLine":
                    if (CheckPermission(CommonPermission, true))
                        LoadProgramLine(request, response);
                    break;
                case "loadTimeLineModel":
                    if (CheckPermission(CommonPermission, true))
                        LoadTimeLine(request, response);
                    break;
                case "loadTimePartModel":
                    if (CheckPermission(CommonPermission, true))
                        LoadTimePart(request, response);
                    break;
                case "associatedUsers":
                    if (CheckPermission(CommonPermission, true))
                        AssociatedUsers(request, response);
                    break;
                case "deleteAssociatedUsersByIds":
                    if (CheckPermission(CommonPermission, true))
                        DeleteAssociatedUsersByIds(request, response);
                    break;
                case "findAssociatedUsersByTimeSlotId":
                    if (CheckPermission(CommonPermission, true))
                        FindAssociatedUsersByTimeSlotId(request, response);
                    break;
                case "findUsersByTimePartIds":
                    if (CheckPermission(CommonPermission, true))
                        FindUsersByTimePartIds(request, response);
                    break;
                case "modifyAssociatedUsersById":
                    if (CheckPermission(CommonPermission, true))
                        ModifyAssociatedUsersById(request, response);
                    break;
                case "modifyOrderById":
                    if (CheckPermission(CommonPermission, true))
                        ModifyOrderById(request, response);
                    break;
                case "sendToPlayer":
                    if (CheckPermission(CommonPermission, true))
                        SendToPlayer(request, response);
                    break;
                case "addTimepart":
                    if (CheckPermission(CommonPermission, true))
                        AddTimePart(request, response);
                    break;
                case "deleteTimepart":
                    if (CheckPermission(CommonPermission, true))
                        DeleteTimePart(request, response);
                    break;
                case "saveProgramLine":
                    if (CheckPermission(CommonPermission, true))
                        SaveProgramLine(request, response);
                    break;
                case "viewCurrentUserResourceRecipe":
                    if (CheckPermission(CommonPermission, true))
                        ViewCurrentUserResourceRecipe(request, response);
                    break;
                case "checkByUserId":
                    if (CheckPermission(CommonPermission, true))
                        CheckByUserId(request, response);
                    break;
            }
        }

        private void Add(HttpRequest request, HttpResponse response)
        {
            // Reads a program line from the JSON "data" field, stores it through TimeLineService
            // and sends it back with the ID that the store returned.
            Model.Web.ResponseModel responseModel = new Model.Web.ResponseModel();
            Model.DB.ProgramLineModel programLineModel = Serialization.JsonHelper.DeserializeObject<Model.DB.ProgramLineModel>(request["data"]);
            Service.TimeLineService timelineService = ServiceManager.GetByType(typeof(Service.TimeLineService)) as Service.TimeLineService;
            programLineModel.ID = timelineService.AddProgramLine(programLineModel);
            // For example, if AddProgramLine returns an empty or blank ID, First is false, yet
            // Second still carries the submitted model with that blank ID set.
            responseModel.First = !string.IsNullOrWhiteSpace(programLineModel.ID);
            responseModel.Second = programLineModel;
            ResponseWrite(responseModel);
        }

        /// <summary>
        /// 添加program节目时间部分
        /// </summary>
        /// <param name="request">视图request</param>
        /// <param name="response">视图response</param>
        private void AddTimePart(HttpRequest request, HttpResponse response)
        {
            Model.Web.ResponseModel responseModel = new Model.Web.ResponseModel();
            // First starts false, so the null-model and exception paths both report failure
            // without setting it again.
            responseModel.First = false;
            try
            {
                bool result = false;
                Model.DB.TimePartModel timePartModel = Serialization.JsonHelper.DeserializeObject<Model.DB.TimePartModel>(request["data"]);

                // When the body deserializes to null, First stays false and Second stays unset,
                // and the finally block still writes the response.
                if (timePartModel != null)
                {
                    Service.TimeLineService timelineService = ServiceManager.GetByType(typeof(Service.TimeLineService)) as Service.TimeLineService;
                    // Begintime is reduced to a 24-hour time of day, and any date part is dropped.
                    // For example, "9:05 PM" parses and is stored as "21:05:00". Parsing follows
                    // the server's current culture, and text it cannot parse throws into the catch
                    // below.
                    DateTime time = DateTime.Parse(timePartModel.Begintime);
                    timePartModel.Begintime = time.ToString("HH:mm:ss");
                    // The service returns the new time part ID. A blank ID is treated as failure,
                    // but the model is still echoed back with that ID.
                    string id = timelineService.AddTimePart(timePartModel);

                    result = !string.IsNullOrWhiteSpace(id);
                    timePartModel.ID = id;
                    responseModel.First = result;
                    responseModel.Second = timePartModel;
                }
            }
            catch
            {
                // Any exception from parsing, deserializing or storing ends here, so First stays
                // false and Second holds the translated error text in place of the model.
                responseModel.Second = Translate("the system is abnormal");
            }
            finally
            {
                // The finally block makes sure this handler writes exactly one response, whether
                // the body succeeds, finds null data or throws.
                ResponseWrite(responseModel);
            }
        }

        /// <summary>
        /// 资源关联分配
        /// </summary>
        /// <param name="request">视图request</param>
        /// <param name="response">视图response</param>
        private void AssociatedUsers(HttpRequest request, HttpResponse response)
        {
            // Ties several users to one time slot with consecutive display orders. It also creates
            // a resource recipe for each user and logs each association.
            Model.Web.ResponseModel responseModel = new Model.Web.ResponseModel();
            responseModel.First = false;
            Models.TimeSlotUserModel timeSlotUserModel = new Models.TimeSlotUserModel();
            // userIds is a JSON array of user ID strings. order is the display order that the
            // first user in that array receives.
            string userIds = request["userIds"];
            string timeSlotId = request["timeSlotId"];
            string orderStr = request["order"];
            // The condition below reads user.Id, so a USER entry must be present in the session.
            // Missing userIds or timeSlotId skips all work and returns First false with no
            // message.
            Model.DB.UserModel user = HttpContext.Current.Session["USER"] as Model.DB.UserModel;

            // 参数检查
            if (!string.IsNullOrEmpty(userIds) && !string.IsNullOrEmpty(timeSlotId)
                && !string.IsNullOrEmpty(user.Id))
            {
                Service.TimerShaftService timerShaftService = ServiceManager.GetByType(typeof(Service.TimerShaftService)) as Service.TimerShaftService;

                List<string> userIdList = Serialization.JsonHelper.DeserializeObject<List<string>>(userIds);

                // 验证是否已经存在此时段的用户分配
                Models.TimeSlotUserModel selModel = null;
                // All-or-nothing precheck: if any listed user already has an association for this
                // time slot, the loop stops at that user and the whole request is refused before
                // anything is written.
                foreach (string item in userIdList)
                {
                    string userId = item;
                    selModel = timerShaftService.FindTimeSlotModelByUserId(userId, timeSlotId);
                    if (selModel != null)
                    {
                        break;
                    }
                }

                // 已经存在时段分配
                if (selModel != null)
                {
                    responseModel.First = false;
                    // Nothing has been written on this path. Fourth carries the translated
                    // "already exists" message.
                    responseModel.Fourth = tr("associateduserexists");
                }
                else
                {
                    // Orders count up from the requested start. For example, order "3" with users
                    // [a, b] gives a = 3 and b = 4. A missing order converts to 0, because
                    // Convert.ToInt32 maps a null string to zero.
                    int order = Convert.ToInt32(orderStr);
                    foreach (string item in userIdList)
                    {
                        string userId = item;
                        // One model instance is reused for every user. Each pass overwrites all of
                        // its fields, including a fresh GUID Id, before handing it to the service,
                        // so no value carries over from the previous user.
                        timeSlotUserModel.Id = Guid.NewGuid().ToString();
                        timeSlotUserModel.UserId = userId;
                        timeSlotUserModel.ManagerUserId = user.Id;
                        timeSlotUserModel.TimeSlotId = timeSlotId;
                        timeSlotUserModel.Order = order;
                        order++;
                        // A successful association is followed by ResourceRecipeService.Add for
                        // the same user and time slot. The result of Add is not examined, so First
                        // is true once the association itself succeeds.
                        bool associateResult = timerShaftService.AssociatedUsers(timeSlotUserModel);
                        if (associateResult)
                        {
                            Service.ResourceRecipeService recipeService = ServiceManager.GetByType(typeof(Service.ResourceRecipeService)) as Service.ResourceRecipeService;
                            recipeService.Add(userId, timeSlotId);

                            responseModel.First = true;
                        }
                        else
                        {
                            // A failed association stops the loop. Users handled earlier in this
                            // request keep their associations, recipes and log entries, while
                            // First reports false with a translated message.
                            responseModel.First = false;
                            responseModel.Fourth = tr("Associated user failed");
                            break;
                        }
                        // This branch is reached only after a success in the same pass, so one log
                        // entry is written per associated user. The logged name and account are
                        // those of the managing session user, not of the user being associated.
                        if (Convert.ToBoolean(responseModel.First))
                        {
                            timerShaftService.AddActionLog(new Model.File.ActionLogModel()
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

            // Written on every path. When the parameter check fails, the response is First false
            // with no message.
            ResponseWrite(responseModel);
        }
        private void CheckByUserId(HttpRequest request, HttpResponse response)
        {
            // userId is read through Params and timePartId through the indexer, and both search
            // several request collections.
            string userId = request.Params.Get("userId");
            string partId = request["timePartId"];
            Model.Web.ResponseModel responseModel = new Model.Web.ResponseModel();
            try
            {
                Service.ResourceRecipeService recipeService = ServiceManager.GetByType(typeof(Service.ResourceRecipeService)) as Service.ResourceRecipeService;
                // Asks whether the recipe for this user and time part is in the "checked" state,
                // and returns that boolean directly in First.
                bool result = recipeService.CheckByUidAndTptId(userId, partId, "checked");
                responseModel.First = result;
            }
            catch (Exception ex)
            {
                responseModel.First = false;
                // An exception becomes First false, with the raw exception message in Fourth
                // rather than a translated text.
                responseModel.Fourth = ex.Message;
            }
            ResponseWrite(responseModel);
        }

        /// <summary>
        /// 通过ID删除
        /// </summary>
        /// <param name="request">HttpRequest</param>
        /// <param name="response">HttpResponse</param>
        private void DeleteAssociatedUsersByIds(HttpRequest request, HttpResponse response)
        {
            // Removes associations in bulk, then deletes the matching resource recipes one by one,
            // and logs once if the final recipe delete succeeded.
            Model.Web.ResponseModel responseModel = new Model.Web.ResponseModel();
            responseModel.First = false;
            Model.DB.UserModel user = HttpContext.Current.Session["USER"] as Model.DB.UserModel;
            // ids, userIds and timePartIds are parallel JSON arrays: position i in each describes
            // the same association. userIds and timePartIds must therefore be at least as long as
            // ids, because the loop indexes them by the ids count.
            List<string> idList = Serialization.JsonHelper.DeserializeObject<List<string>>(request["ids"]);
            List<string> userIdList = Serialization.JsonHelper.DeserializeObject<List<string>>(request["userIds"]);
            List<string> timePartIdList = Serialization.JsonHelper.DeserializeObject<List<string>>(request["timePartIds"]);
            Service.TimerShaftService timerShaftService = ServiceManager.GetByType(typeof(Service.TimerShaftService)) as Service.TimerShaftService;
            Service.ResourceRecipeService recipeService = ServiceManager.GetByType(typeof(Service.ResourceRecipeService)) as Service.ResourceRecipeService;
            bool actionResult = false;

            // Associations are removed first and in a single call, whatever later happens to the
            // recipes.
            timerShaftService.DeleteAssociatedUsersByIds(idList);

            // Recipe deletion stops at the first missing recipe or failed delete, and First
            // reflects the last delete attempted. For two ids where only the second pair lacks a
            // recipe, the result is true from the first delete. If the first pair lacks a recipe,
            // the result is false. An empty ids list also gives false.
            for (int i = 0; i < idList.Count; i++)
            {
                Model.DB.ResourceRecipeModel recipeModel = recipeService.FindByUserAndTimePart(userIdList[i], timePartIdList[i]);
                if (recipeModel != null)
                {
                    actionResult = recipeService.Delete(recipeModel.Id);
                    if (!actionResult)
                    {
                        break;
                    }
                }
                else
                {
                    break;
                }
            }

            responseModel.First = actionResult;
            // The log entry is written only when the final recipe delete reported true, even
            // though the associations were already removed in either case.
            if (actionResult)
            {
                timerShaftService.AddActionLog(new Model.File.ActionLogModel()
                {
                    Actions = string.Format("{0}:\"{1}\"", Translate("Delete TimerShaft Accociated Users Information"), user.Name),
                    Ip = ClientTool.GetIpAddress(),
                    Time = DateTime.Now,
                    Type = "timerShaftLog",
                    Account = user.Id,
                    UserName = user.Name
                });
            }
            ResponseWrite(responseModel);
        }

        /// <summary>
        /// 删除节目分段
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void DeleteTimePart(HttpRequest request, HttpResponse response)
        {
            // Deletes one time part by its id. It always writes a response, even after an
            // exception.
            Model.Web.ResponseModel responseModel = new Model.Web.ResponseModel();
            responseModel.First = false;
           
            try
            {
                bool result = false;
                string id = request["id"];
                // A blank id skips the service and reports First false, yet Second is still
                // "success". Second turns into the error text only when an exception is thrown.
                if (!string.IsNullOrWhiteSpace(id))
                {
                    Service.TimeLineService timelineService = ServiceManager.GetByType(typeof(Service.TimeLineService)) as Service.TimeLineService;
                    result = timelineService.DeleteTimePart(id);
                }
                responseModel.First = result;
                responseModel.Second = "success";
            }
            catch
            {
                responseModel.Second = Translate("the system is abnormal");
            }
            finally
            {
                ResponseWrite(responseModel);
            }
        }

        /// <summary>
        /// 查询用户分配
        /// </summary>
        /// <param name="request">视图request</param>
        /// <param name="response">视图response</param>
        private void FindAssociatedUsersByTimeSlotId(HttpRequest request, HttpResponse response)
        {
            // Returns the association list for one time part ID, which is read from the
            // "timePartId" field.
            Model.Web.ResponseModel responseModel = new Model.Web.ResponseModel();
            responseModel.First = false;
            Service.TimerShaftService timerShaftService = ServiceManager.GetByType(typeof(Service.TimerShaftService)) as Service.TimerShaftService;
            string timePartId = request["timePartId"];
            List<Models.TimeSlotUserModel> modelList = timerShaftService.FindAssociatedUsersByTimeSlotId(timePartId);
            // First is true whenever the service returns a list, including an empty one, and false
            // only when it returns null.
            if (modelList != null)
            {
                responseModel.First = true;
                responseModel.Second = modelList;
            }
            ResponseWrite(responseModel);
        }

        /// <summary>
        /// 通过时间段ID查找分配资源
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void FindUsersByTimePartIds(HttpRequest request, HttpResponse response)
        {
            // Collects the grid rows of several time parts into one flat list, in the order the
            // IDs arrive.
            Model.Web.ResponseModel responseModel = new Model.Web.ResponseModel();
            responseModel.First = false;
            Service.TimerShaftService timerShaftService = ServiceManager.GetByType(typeof(Service.TimerShaftService)) as Service.TimerShaftService;
            string timePartId = request["timePartIds"];
            List<string> idList = Serialization.JsonHelper.DeserializeObject<List<string>>(timePartId);
            List<Model.DB.TimeSlotUserGridModel> modelList = new List<Model.DB.TimeSlotUserGridModel>();
            // Null results are skipped, and a repeated ID adds its rows again. First is set true
            // whenever the loop finishes, so an empty ID array yields First true with an empty
            // list.
            foreach (string item in idList)
            {
                List<Model.DB.TimeSlotUserGridModel> tempList = timerShaftService.FindUsersByTimePartId(item);
                if (tempList != null)
                {
                    modelList.AddRange(tempList);
                }
            }
            responseModel.First = true;
            responseModel.Second = modelList;
            ResponseWrite(responseModel);
        }

        /// <summary>
        /// Parogram节目修改
        /// </summary>
        /// <param name="programModel">programModel</param>
        /// <returns></returns>
        private bool InsertParogram(Model.DB.ProgramLineModel programModel)
        {
            //给节目添加时间部分
            bool result = true;
            // Rewrites the program's stored XML from programModel. For each time line it empties
            // the matching element node and refills it with part, resource and item children built
            // from the association and recipe services. It returns false only when ProgramId finds
            // no program. Otherwise it saves through Modify once and returns true, without
            // checking the result of Modify.
            Service.ResourceRecipeService resourceRecipeService = ServiceManager.GetByType(typeof(Service.ResourceRecipeService)) as Service.ResourceRecipeService;
            Service.ProgramService programService = ServiceManager.GetByType(typeof(Service.ProgramService)) as Service.ProgramService;
            Service.TimerShaftService timerShaftService = ServiceManager.GetByType(typeof(Service.TimerShaftService)) as Service.TimerShaftService;

            Model.DB.ProgramModel program = programService.FindByID(programModel.ProgramId);

            if (program == null)
            {
                // With no program, the XML is never loaded and nothing is saved.
                result = false;
            }
            if (result)
            {
                System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
                // program.Xml must be well-formed. LoadXml throws otherwise, and the exception
                // reaches the caller, whose catch in SendToPlayer turns it into First false.
                xmlDoc.LoadXml(program.Xml);

                foreach (Model.DB.TimeLineModel timeline in programModel.TimeLines)
                {
                    // The time line's EleId selects which element node receives its parts, using
                    // the id matching described at FindElementById.
                    System.Xml.XmlNode programNode = FindElementById(xmlDoc, timeline.EleId);

                    //清空时间表节点
                    for (int i = programNode.ChildNodes.Count - 1; i >= 0; i--)
                        programNode.RemoveChild(programNode.ChildNodes[i]);

                    // Gathers a flat copy of every item element across all parts of this time
                    // line. These copies are appended after the parts, once all parts are built.
                    List<System.Xml.XmlNode> xnList = new List<System.Xml.XmlNode>();

                    foreach (Model.DB.TimePartModel timePart in timeline.TimeParts)
                    {
                        // Shape built per part: a part element with beginTime, length, mode,
                        // isTiming and name attributes, holding one resource element per
                        // associated user, each of which holds that user's item elements.
                        System.Xml.XmlElement partEle = xmlDoc.CreateElement("part");
                        partEle.SetAttribute("beginTime", timePart.Begintime.ToString());
                        partEle.SetAttribute("length", timePart.Length.ToString());//分钟
                        partEle.SetAttribute("mode", timePart.Mode);//不定长模式
                        partEle.SetAttribute("isTiming", timePart.IsTiming);//是否定时
                        partEle.SetAttribute("name", timePart.Name);//时间段名
                        // Users come from the time-slot association store, keyed by the part ID.
                        // Each user becomes one resource element, ordered by that user's stored
                        // Order value.
                        List<Models.TimeSlotUserModel> timeUserList = timerShaftService.FindAssociatedUsersByTimeSlotId(timePart.ID);
                        foreach (Models.TimeSlotUserModel uitem in timeUserList)
                        {
                            System.Xml.XmlElement resourceEle = xmlDoc.CreateElement("resource");
                            resourceEle.SetAttribute("order", uitem.Order.ToString());//资源的显示次序
                            // Recipe items are looked up per pair of user and part, so two users
                            // under the same part contribute separate item lists.
                            List<Model.DB.ResourceRecipeItemModel> itemList = resourceRecipeService.FindItemsByUidAndPartId(uitem.UserId, timePart.ID);

                            foreach (Model.DB.ResourceRecipeItemModel recipeItem in itemList)
                            {
                                System.Xml.XmlElement itemEle = xmlDoc.CreateElement("item");
                                itemEle.SetAttribute("src", recipeItem.Path);
                                itemEle.SetAttribute("order", recipeItem.Priority.ToString());
                                itemEle.SetAttribute("len", recipeItem.Length.ToString());
                                itemEle.SetAttribute("volume", recipeItem.Volume.ToString());

                                // For an element, CloneNode(false) copies its attributes, so the
                                // copy carries the same src, order, len and volume values. A
                                // second node is needed because itemEle is about to become a child
                                // of resourceEle, and a node can have only one parent.
                                System.Xml.XmlNode copyNode = itemEle.CloneNode(false);
                                resourceEle.AppendChild(itemEle);

                                xnList.Add(copyNode);
                            }

                            partEle.AppendChild(resourceEle);
                        }
                        
                        // Each part is attached only after all of its resources are complete, so
                        // parts appear in the order of timeline.TimeParts.
                        programNode.AppendChild(partEle);
                    }

                    //所有循环资源，统一插入到时间表最后
                    foreach (System.Xml.XmlNode item in xnList)
                        programNode.AppendChild((System.Xml.XmlElement)item);
                }
                // InnerXml serializes the whole edited document, covering every time line handled
                // above, and the program is then saved in one Modify call.
                program.Xml = xmlDoc.InnerXml;
                programService.Modify(program);
            }

            return result;
        }

        /// <summary>
        /// 按id属性查找element节点
        /// </summary>
        private static System.Xml.XmlNode FindElementById(System.Xml.XmlDocument xmlDoc, string id)
        {
            // Walks every node named element in document order through the XPath //element, and
            // returns the first one whose id attribute (without a namespace) equals the given id.
            // A null id matches an empty id attribute, and no match returns null.
            foreach (System.Xml.XmlNode node in xmlDoc.SelectNodes("//element"))
            {
                System.Xml.XmlAttribute attr = node.Attributes == null ? null : node.Attributes["id", ""];
                if (attr != null && attr.Value == (id ?? string.Empty))
                    return node;
            }
            return null;
        }

        /// <summary>
        /// 加载全部节目面板
        /// </summary>
        /// <param name="request">视图request</param>
        /// <param name="response">视图response</param>
        private void LoadAllProgramLine(HttpRequest request, HttpResponse response)
        {
            // Builds the tree shown by the program panel, in four levels: root "/" holds program
            // lines, which hold time lines, which hold time parts, which hold user leaves. The
            // "ui" parameter and the account decide how deep the tree goes.
            Model.Web.ResponseModel responseModel = new Model.Web.ResponseModel();
            responseModel.First = false;
            Service.TimeLineService timelineService = ServiceManager.GetByType(typeof(Service.TimeLineService)) as Service.TimeLineService;
            Service.TimerShaftService timerShaftService = ServiceManager.GetByType(typeof(Service.TimerShaftService)) as Service.TimerShaftService;

            List<Model.DB.ProgramLineModel> programLineList = null;
            List<Model.DB.TimeSlotUserGridModel> users = null;
            Model.DB.UserModel userModel = HttpContext.Current.Session["USER"] as Model.DB.UserModel;
            //标识是否区分时间段内plan与recipe
            string partCheck = request.Params.Get("ui");
            // flag is true only for ui "recipe", and it adds user leaves under each time part.
            // editFlag is false only for ui "editpart", and it cuts the tree off below the time
            // lines. Any other value, or none, lists time parts as leaves.
            bool flag = !string.IsNullOrEmpty(partCheck) && partCheck == "recipe";
            bool editFlag = (string.IsNullOrEmpty(partCheck) || (partCheck != "editpart"));

            // The session user must be present. Accounts known to SystemUserConfiguration see
            // every program line. Other users see only the lines returned for their user ID, and
            // flag is forced false for them, so they never get user leaves.
            if (SystemUserConfiguration.HasAccount(userModel.Account))
            {
                //拥有节目的权限
                programLineList = timelineService.LoadAllProgramLine(false);
            }
            else
            {
                programLineList = timelineService.LoadProgramLineByUser(userModel.Id);
                flag = false;
            }

            Model.DB.ProgramLineTreeModel rootLine = new Model.DB.ProgramLineTreeModel();
            rootLine.Name = "/";
            // The root gets a fresh GUID on every call, so its Id differs between requests and
            // should not be cached as a key.
            rootLine.Id = Guid.NewGuid().ToString();
            rootLine.Type = "root";
            rootLine.Attr = "";
            foreach (Model.DB.ProgramLineModel item in programLineList)
            {
                Model.DB.ProgramLineTreeModel pline = new Model.DB.ProgramLineTreeModel();
                pline.Name = item.ProgramName;
                pline.Id = item.ID;
                pline.Type = "programLine";

                List<Model.DB.TimeLineModel> timelineList = new List<Model.DB.TimeLineModel>();
                // The empty list created above is replaced at once by the model's own list.
                // TimeLines, and TimeParts below, must be non-null, because their Count is read.
                timelineList = item.TimeLines;
                pline.Attr = item;
                // A program line is a leaf exactly when it has no time lines.
                if (timelineList.Count == 0)
                {
                    pline.Leaf = true;
                }
                else
                {
                    pline.Leaf = false;
                }
                rootLine.Children.Add(pline);


                foreach (Model.DB.TimeLineModel titem in timelineList)
                {
                    Model.DB.ProgramLineTreeModel timelineView = new Model.DB.ProgramLineTreeModel();
                    timelineView.Name = titem.EleName;
                    timelineView.Id = titem.ID;
                    timelineView.Type = "timeLine";
                    
                    List<Model.DB.TimePartModel> timepartList = new List<Model.DB.TimePartModel>();
                    timepartList = titem.TimeParts;
                    timelineView.Attr = titem;
                    timelineView.Father = item;

                    // Leaf reflects whether time parts exist even in "editpart" mode, although
                    // those parts are then left out of Children.
                    if (timepartList.Count == 0)
                    {
                        timelineView.Leaf = true;
                    }
                    else
                    {
                        timelineView.Leaf = false;
                    }

                    pline.Children.Add(timelineView);

                    // In "editpart" mode the time line node is already attached, so skipping here
                    // drops only its part children.
                    if (!editFlag)
                    {
                        continue;
                    }

                    foreach (Model.DB.TimePartModel pitem in timepartList)
                    {
                        Model.DB.ProgramLineTreeModel timepartView = new Model.DB.ProgramLineTreeModel();
                        timepartView.Name = pitem.Name;
                        timepartView.Id = pitem.ID;
                        timepartView.Type = "timePart";
                        timepartView.Attr = pitem;
                        // Time parts are leaves unless user children are being added. In recipe
                        // mode, a part with no associated users is still marked as not a leaf.
                        timepartView.Leaf = !flag;
                        timepartView.Father = titem;

                        timelineView.Children.Add(timepartView);
                        if (flag)
                        {
                            // users is reused across parts, and each assignment replaces the
                            // previous part's list.
                            users = timerShaftService.FindUsersByTimePartId(pitem.ID);
                            foreach (Model.DB.TimeSlotUserGridModel uitem in users)
                            {
                                Model.DB.ProgramLineTreeModel userView = new Model.DB.ProgramLineTreeModel();
                                userView.Name = uitem.UserName;
                                // User nodes get random GUID ids, because the same user can appear
                                // under several parts. Attr keeps the full grid row for the
                                // client.
                                userView.Id = Guid.NewGuid().ToString();
                                userView.Type = "user";
                                userView.Attr = uitem;
                                userView.Leaf = true;

                                timepartView.Children.Add(userView);
                            }
                        }
                    }
                }
            }
            // First is set true whenever the tree is built without an exception, even when the
            // tree has no program lines.
            responseModel.First = true;
            responseModel.Second = rootLine;
            ResponseWrite(responseModel);
        }

        /// <summary>
        /// 加载节目列表
        /// </summary>
        /// <param name="request">视图request</param>
        /// <param name="response">视图response</param>
        private void LoadProgramLine(HttpRequest request, HttpResponse response)
        {
            Model.Web.ResponseModel responseModel = new Model.Web.ResponseModel();
            responseModel.First = false;
            Service.TimeLineService timerShaftService = ServiceManager.GetByType(typeof(Service.TimeLineService)) as Service.TimeLineService;
            // Returns the flat list from LoadAllProgramLine with true, whereas the tree view above
            // passes false. First is set true without any check of the result.
            List<Model.DB.ProgramLineModel> programLineList = timerShaftService.LoadAllProgramLine(true);
            responseModel.First = true;
            responseModel.Second = programLineList;
            ResponseWrite(responseModel);
        }

        /// <summary>
        /// 加载节目时间表
        /// </summary>
        /// <param name="request">视图request</param>
        /// <param name="response">视图response</param>
        private void LoadTimeLine(HttpRequest request, HttpResponse response)
        {
            Model.Web.ResponseModel responseModel = new Model.Web.ResponseModel();
            responseModel.First = false;
            Service.TimeLineService timerShaftService = ServiceManager.GetByType(typeof(Service.TimeLineService)) as Service.TimeLineService;
            // The "id" field is passed as the program line ID for the time line lookup, and the
            // list is returned with First true.
            string id = request["id"];
            List<Model.DB.TimeLineModel> timelineLineList = timerShaftService.LoadTimeLineByProgramLine(id, true);
            responseModel.First = true;
            responseModel.Second = timelineLineList;
            ResponseWrite(responseModel);
        }

        /// <summary>
        /// 调取时间段资源
        /// </summary>
        /// <param name="request">视图request</param>
        /// <param name="response">视图response</param>
        private void LoadTimePart(HttpRequest request, HttpResponse response)
        {
            Model.Web.ResponseModel responseModel = new Model.Web.ResponseModel();
            Service.TimeLineService timelineService = ServiceManager.GetByType(typeof(Service.TimeLineService)) as Service.TimeLineService;
            responseModel.First = true;
            // Passes "id" straight to LoadAllTimePartByLine. First is set before the call, so it
            // is true whenever no exception occurs.
            responseModel.Second = timelineService.LoadAllTimePartByLine(request["id"]);
            ResponseWrite(responseModel);
        }

        /// <summary>
        /// 修改用户关联
        /// </summary>
        /// <param name="request">HttpRequest</param>
        /// <param name="response">response</param>
        private void ModifyAssociatedUsersById(HttpRequest request, HttpResponse response)
        {
            Model.Web.ResponseModel responseModel = new Model.Web.ResponseModel();
            responseModel.First = false;
            // The session user is read only for the log entry after a successful modify.
            Model.DB.UserModel user = HttpContext.Current.Session["USER"] as Model.DB.UserModel;
            Service.TimerShaftService timerShaftService = ServiceManager.GetByType(typeof(Service.TimerShaftService)) as Service.TimerShaftService;
            // "data" is one TimeSlotUserModel JSON object, handed whole to the service. First
            // carries the service's boolean result.
            Models.TimeSlotUserModel timeSlotUserModel = Serialization.JsonHelper.DeserializeObject<Models.TimeSlotUserModel>(request["data"]);
            bool actionResult = timerShaftService.ModifyAssociatedUsersById(timeSlotUserModel);
            responseModel.First = actionResult;
            if (actionResult)
            {
                timerShaftService.AddActionLog(new Model.File.ActionLogModel()
                {
                    Actions = string.Format("{0}:\"{1}\"", Translate("Modify TimerShaft Accociated Users Information"), user.Name),
                    Ip = ClientTool.GetIpAddress(),
                    Time = DateTime.Now,
                    Type = "timerShaftLog",
                    Account = user.Id,
                    UserName = user.Name
                });
            }
            ResponseWrite(responseModel);
        }

        /// <summary>
        /// 修改用户排序
        /// </summary>
        /// <param name="request">视图request</param>
        /// <param name="response">视图response</param>
        private void ModifyOrderById(HttpRequest request, HttpResponse response)
        {
            Model.Web.ResponseModel responseModel = new Model.Web.ResponseModel();
            responseModel.First = false;
            string data = request["data"];
            // "data" is a JSON array of string-to-string objects, passed unchanged to
            // ModifyOrderById, so its keys are whatever that service reads.
            List<Dictionary<string, string>> collection = Serialization.JsonHelper.DeserializeObject<List<Dictionary<string, string>>>(data);
            Model.DB.UserModel user = HttpContext.Current.Session["USER"] as Model.DB.UserModel;
            Service.TimerShaftService timerShaftService = ServiceManager.GetByType(typeof(Service.TimerShaftService)) as Service.TimerShaftService;
            Models.TimeSlotUserModel timeSlotUserModel = new Models.TimeSlotUserModel();
            bool actionResult = timerShaftService.ModifyOrderById(collection);
            responseModel.First = actionResult;
            // Logs only on success, and the log names the session user who changed the order.
            if (actionResult)
            {
                timerShaftService.AddActionLog(new Model.File.ActionLogModel()
                {
                    Actions = string.Format("{0}:\"{1}\"", Translate("Modify TimerShaft Accociated Users Order"), user.Name),
                    Ip = ClientTool.GetIpAddress(),
                    Time = DateTime.Now,
                    Type = "timerShaftLog",
                    Account = user.Id,
                    UserName = user.Name
                });
            }
            ResponseWrite(responseModel);
        }

        /// <summary>
        /// 保存ProgramLine
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void SaveProgramLine(HttpRequest request, HttpResponse response)
        {
            // Stays false when "data" deserializes to null, so First is false without the service
            // being called.
            bool result = false;

            Model.DB.ProgramLineModel programModel = Serialization.JsonHelper.DeserializeObject<Model.DB.ProgramLineModel>(request["data"]);
            // Weeks, PlayerIds and DeviceIds must be non-null, because EndsWith is called on each.
            // Only one trailing comma is removed: "1,2,3," becomes "1,2,3", while "1,2,," becomes
            // "1,2,".
            if (programModel != null)
            {
                //去掉最后的逗号
                if (programModel.Weeks.EndsWith(","))
                    programModel.Weeks = programModel.Weeks.Remove(programModel.Weeks.Length - 1);

                if (programModel.PlayerIds.EndsWith(","))
                    programModel.PlayerIds = programModel.PlayerIds.Remove(programModel.PlayerIds.Length - 1);

                if (programModel.DeviceIds.EndsWith(","))
                    programModel.DeviceIds = programModel.DeviceIds.Remove(programModel.DeviceIds.Length - 1);

                Service.TimeLineService timerShaftService = ServiceManager.GetByType(typeof(Service.TimeLineService)) as Service.TimeLineService;
                //保存方案
                result =timerShaftService.ModifyProgramLine(programModel);
                
            }
            Model.Web.ResponseModel responsModel = new Model.Web.ResponseModel();
            responsModel.First = result;
            ResponseWrite(responsModel);
        }

        /// <summary>
        /// 立即发送资源页面
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void SendToPlayer(HttpRequest request, HttpResponse response)
        {
            // Publishes a program right away. It checks that every listed time part's recipes are
            // in the "checked" state, rebuilds the program XML, creates one send record per
            // planned day and device, stores those records together and then synchronizes the
            // devices. Every outcome ends in a single response.
            Model.Web.ResponseModel responsModel = new Model.Web.ResponseModel();
            try
            {
                Service.TimeLineService timelineService = ServiceManager.GetByType(typeof(Service.TimeLineService)) as Service.TimeLineService;
                string programId = request["programId"];

                string partsstr = request["timePartIds"];
                // timePartIds is a JSON array of time part IDs. Every one must pass
                // CheckByTimepartId with "checked" before anything is written. An empty array
                // skips the loop and allows sending.
                List<string> partsList = Serialization.JsonHelper.DeserializeObject<List<string>>(partsstr);
                Service.ResourceRecipeService resourceRecipeService = ServiceManager.GetByType(typeof(Service.ResourceRecipeService)) as Service.ResourceRecipeService;
                bool canSendAll = true;
                //检查能否发送所有方案（资源是否全部分配）
                foreach (string id in partsList)
                {
                    canSendAll = resourceRecipeService.CheckByTimepartId(id, "checked");
                    if (!canSendAll)
                    {
                        canSendAll = false;
                        break;
                    }
                }

                if (canSendAll)
                {
                    // The program line loaded by program ID supplies ProgramId, the week days, the
                    // device IDs and the begin and end of the send range.
                    Model.DB.ProgramLineModel programLineModel = timelineService.LoadByProgram(programId);

                    //编排节目
                    if (!InsertParogram(programLineModel))
                    {
                        // False from InsertParogram means no program was found. The response is
                        // written here and the method returns, so the final ResponseWrite below is
                        // not reached a second time.
                        responsModel.First = false;
                        ResponseWrite(responsModel);
                        return;
                    }
                    //播放到的播放器
                    string[] weekStrs = programLineModel.Weeks.Split(',');//1,2,3,4,5 逗号分隔)
                    // Weeks holds DayOfWeek numbers as text, from Sunday = 0 to Saturday = 6, and
                    // they are compared as strings below, so an entry such as "7" never matches.
                    // DeviceIds drives both the per-day records and the later synchronization
                    // call.
                    string[] deviceIdsStrs = programLineModel.DeviceIds.Split(',');
                    //发送

                    //根据设置的播放时间，添加发送
                    DateTime allTime = DateTime.Now;
                    // sendLength.Days counts whole days between BeginTime and EndTime, and the
                    // loop runs Days + 1 times, so the day of EndTime is included whenever its
                    // time of day is not earlier than BeginTime's.
                    TimeSpan sendLength = programLineModel.EndTime - programLineModel.BeginTime;

                    Model.DB.UserModel user = HttpContext.Current.Session["USER"] as Model.DB.UserModel;
                    List<Model.DB.ProgramSendModel> sendList = new List<Model.DB.ProgramSendModel>();
                    // For example, a BeginTime on a Monday and an EndTime four days later at a
                    // later hour give Days = 4 and visit Monday to Friday. With Weeks "1,3", only
                    // Monday (1) and Wednesday (3) pass, and two device IDs then yield four
                    // records.
                    for (int i = 0; i <= sendLength.Days; i++)
                    {
                        DateTime temp = programLineModel.BeginTime.AddDays(i);
                        int week = (int)temp.DayOfWeek;
                        if (!weekStrs.Contains(week.ToString()))
                        {
                            //不在计划日期内
                            continue;
                        }
                        else
                        {
                            //每天每period一条
                            foreach (string item in deviceIdsStrs)
                            {
                                // Each record covers one whole calendar day, from midnight to one
                                // second before the next midnight. Each gets its own Batch GUID,
                                // and all share SendTime, CheckTime and the name stamp taken once
                                // from allTime before the loop.
                                Model.DB.ProgramSendModel model = new Model.DB.ProgramSendModel();
                                model.CheckState="checked";
                                model.Batch = Guid.NewGuid().ToString();
                                model.BeginTime = temp.Date;
                                model.CancelTime = DateTime.MinValue;
                                model.CheckTime = allTime;
                                model.CancelUserId = user.Id;
                                model.CheckUserId = user.Id;
                                model.EndTime = temp.Date.AddDays(1).AddSeconds(-1);
                                model.Type = "normal";
                                model.ProgramId = programLineModel.ProgramId;
                                model.SendTime = allTime;
                                model.DeviceId = item;
                                model.Priority = 0;
                                model.Name = programLineModel.ProgramName + allTime.ToString("  yyyy-MM-dd HH:mm:ss");
                                sendList.Add(model);
                            }
                        }
                    }

                    Service.ProgramSendService sendService = ServiceManager.GetByType(typeof(Service.ProgramSendService)) as Service.ProgramSendService;
                    // All records are stored in one RangeAdd call, and its boolean decides whether
                    // synchronization is attempted.
                    bool sendResult = sendService.RangeAdd(sendList);

                    responsModel.First = sendResult;

                    //同步节目
                    if (sendResult)
                    {
                        try
                        {
                            // Synchronization runs only after the records are stored, and its
                            // result replaces First. If it throws, the stored records stay in
                            // place while First becomes false with a translated message.
                            bool synResult = MediaServerTool.SynchronizeProgram(deviceIdsStrs.ToList());
                            responsModel.First = synResult;
                        }
                        catch
                        {
                            responsModel.First = false;
                            responsModel.Fourth = tr("sendtermanalfailed");
                        }
                    }
                    else
                    {
                        responsModel.First = false;
                    }
                }
                else
                {
                    responsModel.First = false;
                    // Reached when any listed time part fails the "checked" test. Nothing is
                    // written in this case.
                    responsModel.Fourth = tr("PartialFailed");
                }
            }
            catch
            {
                // Any other exception, including bad JSON, malformed program XML or a missing
                // session user, becomes First false with no message before the single final write.
                responsModel.First = false;
            }
            ResponseWrite(responsModel);
        }
        /// <summary>
        /// 查看当前用户资源配方
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void ViewCurrentUserResourceRecipe(HttpRequest request, HttpResponse response)
        {
            // The user comes from the "userId" parameter rather than from the session, and the
            // time part from "timePartId".
            string tpId=request.Params.Get("timePartId");
            string uId = request.Params.Get("userId");
            Model.Web.ResponseModel responsModel = new Model.Web.ResponseModel();
            try
            {
                
                Service.ResourceRecipeItemService resourceRecipeItemService = ServiceManager.GetByType(typeof(Service.ResourceRecipeItemService)) as Service.ResourceRecipeItemService;
                Service.ResourceRecipeService resourceRecipeService = ServiceManager.GetByType(typeof(Service.ResourceRecipeService)) as Service.ResourceRecipeService;
                // The recipe for this pair of user and time part is looked up first. Without one,
                // First is false and no message is set.
                Model.DB.ResourceRecipeModel resourceRecipeModel = resourceRecipeService.FindByUserAndTimePart(uId, tpId);
                if (resourceRecipeModel == null)
                {
                    
                    responsModel.First = false;
                   
                }
                else
                {
                    string recipeId=resourceRecipeModel.Id;
                    // Items are fetched by the recipe's own Id and returned in Second. An
                    // exception from either service puts its raw message in Fourth.
                    List<Model.DB.ResourceRecipeItemModel> itemList=resourceRecipeItemService.FindByRecipeId(recipeId);
                    responsModel.Second = itemList;
                    responsModel.First = true;
                    
                }

            }
            catch (Exception ex)
            {
                responsModel.First = false;
                responsModel.Fourth = ex.Message;
            }
             ResponseWrite(responsModel);
        }

    }
}
