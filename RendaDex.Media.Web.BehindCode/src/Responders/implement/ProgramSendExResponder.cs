/*
 * Handles program-send records over HTTP: Process reads the "action" parameter, checks a
 * permission and dispatches to one handler. Each handler parses JSON request parameters and calls
 * ProgramSendService to add, query, check, dismiss, cancel or delete records, then writes one
 * action log on success. It replies with a ResponseModel whose First is the success flag, Second
 * the data and Fourth the error message. Actions that change what devices play (auto-checked
 * sends, check, cancel, delete) then call SynchronizeProgram for the affected device ids, outside
 * the main try, so a sync error never changes the reported result. For text-type programs,
 * JsonToXml and Parse turn the JSON data into XML before it is stored.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using System.Web;

using Newtonsoft.Json.Linq;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.File;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Serialization;
using RendaDex.Media.Service;
using RendaDex.Media.Web.BehindCode.Utility;
using System.Xml;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    /// <summary>
    /// Every handler except Read and RetryCheck reads the session's "USER" UserModel for audit
    /// fields. With no user in the session, that dereference throws inside the handler's try, and
    /// the client gets First=false with the exception message in Fourth.
    /// </summary>
    public class ProgramSendExResponder : BaseResponder, IResponder
    {
        #region IResponder Members

        public string ID
        {
            get { return "programSendEx"; }
        }

        public void Process()
        {
            #region Preparation

            HttpRequest request = HttpContext.Current.Request;

            HttpResponse response = HttpContext.Current.Response;

            #endregion

            string action = request.Params.Get("action");
            // Trimming and lowercasing let "SendMulti " match "sendmulti". A missing action stays
            // null and falls to default, which writes no response at all.
            if (action != null) action = action.Trim().ToLower();

            switch (action)
            {
                #region Create

                // Sending needs program_Send, deleting needs program_Remove, and the read, check,
                // dismiss and cancel actions need only CommonPermission.
                case "sendmulti":

                    if (CheckPermission("program_Send", true))
                    {
                        SendMulti(request, response);
                    }
                    break;

                #endregion

                #region Modify
                case "read":
                    if (CheckPermission(CommonPermission, true))
                    {
                        Read(request, response);
                    }
                    break;
                case "check":
                    if (CheckPermission(CommonPermission, true))
                    {
                        Check(request, response);
                    }
                    break;
                case "dismiss":
                    if (CheckPermission(CommonPermission, true))
                    {
                        Dismiss(request, response);
                    }
                    break;
                case "cancel":
                    if (CheckPermission(CommonPermission, true))
                    {
                        Cancel(request, response);
                    }
                    break;
                case "cancelbybatches":
                    if (CheckPermission(CommonPermission, true))
                    {
                        CancelByBatch(request, response);
                    }
                    break;

                #endregion

                #region Other
                case "destroy":
                    if (CheckPermission("program_Remove", true))
                    {
                        Destroy(request, response);
                    }
                    break;
                case "destroybybatches":
                    if (CheckPermission("program_Remove", true))
                    {
                        DestroyByBatches(request, response);
                    }
                    break;
                case "retrycheck":
                    // retrycheck is the only action that passes false as CheckPermission's second
                    // argument.
                    if(CheckPermission(CommonPermission, false)) RetryCheck(request, response);
                    break;
                    #endregion
                default:
                    break;
            }
        }

        #endregion

        #region CRUD

        /// <summary>
        /// "data" is a JSON array of ProgramSendModel. Each record has its state, user and time
        /// fields overwritten from the session user, and all records are stored in one RangeAdd
        /// call. Devices are synchronised in the background only when autoCheck is set, and one
        /// action log is written per record.
        /// </summary>
        private void SendMulti(HttpRequest request, HttpResponse response)
        {
            string data = request.Params.Get("data");

            bool autoCheck = false;
            // A missing or unparsable value leaves autoCheck false. For example, "yes" gives
            // false, while "True" or "true" gives true.
            bool.TryParse(request.Params.Get("autoCheck"), out autoCheck);

            ResponseModel responseObject = new ResponseModel();
            // Taken once, so every record in the request shares the same SendTime, and the same
            // CheckTime when auto-checked.
            DateTime now = DateTime.Now;
            try
            {
                List<ProgramSendModel> programSendList = JsonHelper.DeserializeObject<List<ProgramSendModel>>(data);
                UserModel adminUserModel = HttpContext.Current.Session["USER"] as UserModel;
                List<string> deviceIdSet = new List<string>();
                foreach (ProgramSendModel programSendModel in programSendList)
                {
                    // Whatever state, user ids and times the client sent are replaced here. A new
                    // record is always unsent and unchecked, with empty user ids and
                    // DateTime.MinValue standing for "not yet" on the check, uncheck and cancel
                    // times.
                    programSendModel.SendState = "unsent";
                    programSendModel.CheckState = "unchecked";
                    programSendModel.SendUserId = adminUserModel.Id;
                    programSendModel.CheckUserId = String.Empty;
                    programSendModel.UncheckUserId = String.Empty;
                    programSendModel.CancelUserId = String.Empty;
                    programSendModel.SendTime = now;
                    programSendModel.CheckTime = DateTime.MinValue;
                    programSendModel.UncheckTime = DateTime.MinValue;
                    programSendModel.CancelTime = DateTime.MinValue;
                    programSendModel.Account = adminUserModel.Account;
                    programSendModel.UserName = adminUserModel.Name;

                    if (autoCheck)
                    {
                        programSendModel.CheckState = "checked";
                        programSendModel.CheckUserId = adminUserModel.Id;
                        programSendModel.CheckTime = now;
                    }
                    // Only "text" programs carry JSON in Data that is converted to XML. Invalid
                    // JSON throws here, before RangeAdd, so the catch reports failure and nothing
                    // is stored.
                    if(programSendModel.Type == "text")
                    {
                        programSendModel.Data = JsonToXml(programSendModel.Data);
                    }
                    // Device ids are kept unique, so three records for the same device cause one
                    // synchronisation of that device.
                    if (!deviceIdSet.Contains(programSendModel.DeviceId)) deviceIdSet.Add(programSendModel.DeviceId);
                }

                ProgramSendService programSendService = ServiceManager.GetByType(typeof(ProgramSendService)) as ProgramSendService;
                bool first=false;
                // If RangeAdd throws, control goes straight to the catch, so first is true
                // whenever the lines below run.
                programSendService.RangeAdd(programSendList);
                first = true;
                responseObject.First = first;

                nlog.Debug("1.SendMulti");
                if (first && autoCheck)
                {
                    nlog.Debug("2.SendMulti");
                    // The synchronisation runs on a thread-pool task, so the response does not
                    // wait for it. An exception inside the task never reaches this method's catch.
                    // Unchecked sends are not synchronised, since only checked programs are pushed
                    // here.
                    Task.Factory.StartNew(() => {
                        nlog.Debug("3.SendMulti");
                        SynchronizeProgram(deviceIdSet);
                        nlog.Debug("4.SendMulti");
                    });
                    nlog.Debug("5.SendMulti");
                }

                if (first)
                {
                    PlayerService playerService = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;
                    // One log entry per record, naming the program and the device's player name.
                    // An exception in this loop lands in the catch, which sets First to false
                    // although RangeAdd has already stored the records.
                    foreach (var programSendModel in programSendList)
                    {
                        programSendService.AddActionLog(new ActionLogModel()
                        {
                            Actions = Translate("Send") + " \"" + programSendModel.Name + "\" " +
                                      Translate("to") + " \"" + playerService.FindByDeviceId(programSendModel.DeviceId).Name + " \"",
                            Ip = ClientTool.GetIpAddress(),
                            Time = DateTime.Now,
                            Type = "sendLog",
                            Account = adminUserModel.Id,
                            UserName = adminUserModel.Name
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                nlog.Error(ex);

                responseObject.First = false;

                responseObject.Fourth = ex.Message;
            }
            ResponseWrite(responseObject);
        }

        /// <summary>
        /// Turns the "filter" JSON array of {property, value} pairs into a SQL condition string
        /// joined with " and ", plus a parameter list, and passes both with the sort to
        /// ProgramSendService.Find. For example,
        /// [{"property":"name","value":"news*"},{"property":"checkState","value":"checked"}]
        /// becomes "ps.name like '%news%' and checkState='checked'".
        /// </summary>
        private void Read(HttpRequest request, HttpResponse response)
        {
            #region 变量声明及解析

            string sortName = String.Empty;
            string sortOrder = String.Empty;
            // FindSorter splits the "sort" parameter into the column and direction handed to Find.
            FindSorter(request.Params.Get("sort"), out sortName, out sortOrder);

            string filter = request.Params.Get("filter");
            List<String> conditions = new List<string>();
            List<System.Data.Common.DbParameter> parms = new List<System.Data.Common.DbParameter>();
            if (!string.IsNullOrEmpty(filter))
            {
                JArray filterObject = JsonHelper.DeserializeObject<dynamic>(filter) as JArray;
                foreach (var filter1 in filterObject)
                {
                    // Entries that lack property or value, or that are blank after trimming, are
                    // skipped rather than rejected.
                    if (filter1["property"] == null || filter1["value"] == null) continue;
                    string property = filter1["property"].ToString().Trim();
                    string value = filter1["value"].ToString().Trim();
                    if (value == String.Empty || property == String.Empty) continue;
                    // Single quotes are doubled so a value such as O'Brien stays inside its quoted
                    // literal as O''Brien.
                    value = value.Replace("'", "''");
                    // Property names match without regard to case, and any property not listed
                    // below is ignored. The checkstate and name cases reuse the property text as
                    // sent when building the column name.
                    switch (property.ToLower())
                    {
                        case "checkstate":
                            conditions.Add(property + "='" + value + "'");
                            break;
                        case "name":
                            // A trailing asterisk asks for a contains match: "news*" becomes like
                            // '%news%', while "news" becomes an exact comparison.
                            if (value.EndsWith("*"))
                            {
                                conditions.Add("ps." + property + " like '%" + value.Remove(value.Length - 1) + "%'");
                            }
                            else
                            {
                                conditions.Add("ps." + property + " = '" + value + "'");
                            }
                            break;
                        // senddate1 is an inclusive lower bound and senddate2 an exclusive upper
                        // bound on sendTime.
                        case "senddate1":
                            conditions.Add("sendTime>='" + value + "'");
                            break;
                        case "senddate2":
                            conditions.Add("sendTime<'" + value + "'");
                            break;
                        case "terminal":
                            if (value.EndsWith("*"))
                            {
                                conditions.Add("p.name like '%" + value.Remove(value.Length - 1) + "%'");
                            }
                            else
                            {
                                conditions.Add("p.name = '" + value + "'");
                            }
                            break;
                        // Together these keep records whose beginTime..endTime window overlaps the
                        // given range: the window must end after effectivedate1 and begin before
                        // effectivedate2.
                        case "effectivedate1":
                            conditions.Add("endTime>'" + value + "'");
                            break;
                        case "effectivedate2":
                            conditions.Add("beginTime<'" + value + "'");
                            break;
                        case "deviceid":
                            conditions.Add("p.deviceId='" + value + "'");
                            break;
                        case "priority":
                            // Priority is bound as the @priority parameter instead of being
                            // written into the SQL text.
                            conditions.Add("ps.Priority=@priority");
                            parms.Add(RendaDex.DBUtility.DbHelper.MakeInParameter("@priority", value));
                            break;
                        case "deviceids":
                            // The value is itself a JSON array, read from the raw token and not
                            // from the quote-escaped string. Each id gets its own parameter, so
                            // ["a","b"] becomes p.deviceId in (@deviceId0,@deviceId1). An empty or
                            // null list adds no condition.
                            List<string> deviceIds = JsonHelper.DeserializeObject<List<string>>(filter1["value"].ToString());
                            if (deviceIds != null && deviceIds.Count > 0)
                            {
                                List<string> names = new List<string>();
                                for (int i = 0; i < deviceIds.Count; i++)
                                {
                                    names.Add("@deviceId" + i);
                                    parms.Add(RendaDex.DBUtility.DbHelper.MakeInParameter(names[i], deviceIds[i]));
                                }
                                conditions.Add("p.deviceId in (" + string.Join(",", names) + ")");
                            }
                            break;
                        case "type":
                            conditions.Add("type='" + value + "'");
                            break;
                    }
                }
            }
            // With no usable entries, filterString is empty and parms is empty.
            string filterString = string.Join(" and ", conditions.ToArray());

            #endregion

            #region Find

            ResponseModel responseObject = new ResponseModel();
            try
            {
                // The matching records go back in Second. Any query error is logged and its
                // message returned in Fourth.
                ProgramSendService programSendService = ServiceManager.GetByType(typeof(ProgramSendService)) as ProgramSendService;
                IList<ProgramSendModel> programSendModels =
                    programSendService.Find(sortName, sortOrder, filterString, parms.ToArray());

                responseObject.First = true;

                responseObject.Second = programSendModels;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);

                responseObject.First = false;

                responseObject.Fourth = ex.Message;
            }
            ResponseWrite(responseObject);

            #endregion
        }

        /// <summary>
        /// Marks the records listed in "ids" as checked by the session user and logs their names.
        /// It then synchronises the devices listed in the separate "deviceIds" parameter, whether
        /// or not the check succeeded.
        /// </summary>
        private void Check(HttpRequest request, HttpResponse response)
        {
            String ids = request.Params.Get("ids");
            string deviceIds = request.Params.Get("deviceIds");

            ResponseModel responseObject = new ResponseModel();
            try
            {
                List<String> idList = (List<String>)JsonHelper.DeserializeObject<List<String>>(ids);
                UserModel adminUserModel = HttpContext.Current.Session["USER"] as UserModel;

                ProgramSendService programSendService = ServiceManager.GetByType(typeof(ProgramSendService)) as ProgramSendService;
                bool first = programSendService.CheckByIDSet(idList, adminUserModel.Id);
                responseObject.First = first;
                if (first)
                {
                    StringBuilder programNameListBuilder = new StringBuilder();
                    foreach (string id in idList)
                    {
                        ProgramSendModel programSendModel = programSendService.FindById(id);
                        programNameListBuilder.AppendFormat("\"{0}\",", programSendModel.Name);
                    }
                    // The loop builds "A","B", with a trailing comma that is removed here. An
                    // empty id list leaves the builder empty, so Remove at index -1 throws and the
                    // catch reports First=false.
                    programNameListBuilder.Remove(programNameListBuilder.Length - 1, 1);
                    // Unlike Dismiss and Cancel, the check log wraps the list in one more pair of
                    // quotes, giving Check:""A","B"".
                    ActionLogModel actionLogModel = new ActionLogModel()
                    {
                        Actions = String.Format("{0}:\"{1}\"", Translate("Check"),
                            programNameListBuilder.ToString()),
                        Ip = ClientTool.GetIpAddress(),
                        Time = DateTime.Now,
                        Type = "sendLog",
                        Account = adminUserModel.Id,
                        UserName = adminUserModel.Name,
                    };
                    programSendService.AddActionLog(actionLogModel);
                }
            }
            catch (Exception ex)
            {
                nlog.Error(ex);

                responseObject.First = false;

                responseObject.Fourth = ex.Message;


            }
            try
            {
                // The device list comes from the client, not from the checked records. Any parse
                // or sync error here is swallowed without logging, and the response keeps the
                // result of the check.
                List<String> deviceIdList = (List<String>)JsonHelper.DeserializeObject<List<String>>(deviceIds);
                SynchronizeProgram(deviceIdList);
            }
            catch { }


            ResponseWrite(responseObject);

        }

        /// <summary>
        /// Asks the service for the device ids that need another attempt and synchronises them in
        /// this request, not in the background. On success, Second carries the tr("retrysend") text
        /// followed by the server's current time.
        /// </summary>
        private void RetryCheck(HttpRequest request, HttpResponse response)
        {
            ResponseModel responseObject = new ResponseModel();
            try
            {
                ProgramSendService programSendService = ServiceManager.GetByType(typeof(ProgramSendService)) as ProgramSendService;
                List<string> deviceIdList = programSendService.FindRetryDeviceIds();
                SynchronizeProgram(deviceIdList);
                responseObject.First = true;
                responseObject.Second = tr("retrysend") + DateTime.Now.ToString();
            }
            catch (Exception ex)
            {
                nlog.Error(ex);

                responseObject.First = false;

                responseObject.Fourth = ex.Message;
            }
            ResponseWrite(responseObject);

        }

        /// <summary>
        /// Marks the records in "ids" as dismissed by the session user and logs their names. Unlike
        /// Check and Cancel, it triggers no device synchronisation.
        /// </summary>
        private void Dismiss(HttpRequest request, HttpResponse response)
        {
            String ids = request.Params.Get("ids");

            ResponseModel responseObject = new ResponseModel();
            try
            {
                List<String> idList = (List<String>)JsonHelper.DeserializeObject<List<String>>(ids);
                UserModel adminUserModel = HttpContext.Current.Session["USER"] as UserModel;

                ProgramSendService programSendService = ServiceManager.GetByType(typeof(ProgramSendService)) as ProgramSendService;
                bool first = programSendService.DismissByIDSet(idList, adminUserModel.Id);
                responseObject.First = first;
                if (first)
                {
                    StringBuilder programNameListBuilder = new StringBuilder();
                    foreach (string id in idList)
                    {
                        ProgramSendModel programSendModel = programSendService.FindById(id);
                        programNameListBuilder.AppendFormat("\"{0}\",", programSendModel.Name);
                    }
                    // An empty id list makes this Remove throw, which the catch reports as
                    // First=false.
                    programNameListBuilder.Remove(programNameListBuilder.Length - 1, 1);
                    ActionLogModel actionLogModel = new ActionLogModel()
                    {
                        Actions = String.Format("{0}:{1}", Translate("Dismiss"),
                            programNameListBuilder.ToString()),
                        Ip = ClientTool.GetIpAddress(),
                        Time = DateTime.Now,
                        Type = "sendLog",
                        Account = adminUserModel.Id,
                        UserName = adminUserModel.Name
                    };
                    programSendService.AddActionLog(actionLogModel);
                }
            }
            catch (Exception ex)
            {
                nlog.Error(ex);

                responseObject.First = false;

                responseObject.Fourth = ex.Message;
            }
            ResponseWrite(responseObject);
        }

        /// <summary>
        /// Cancels the records in "ids" for the session user and logs their names. It then
        /// synchronises the client-supplied "deviceIds", logging but not reporting any sync error.
        /// </summary>
        private void Cancel(HttpRequest request, HttpResponse response)
        {
            String ids = request.Params.Get("ids");
            string deviceIds = request.Params.Get("deviceIds");
            ResponseModel responseObject = new ResponseModel();
            try
            {
                List<String> idList = (List<String>)JsonHelper.DeserializeObject<List<String>>(ids);
                UserModel adminUserModel = HttpContext.Current.Session["USER"] as UserModel;

                ProgramSendService programSendService = ServiceManager.GetByType(typeof(ProgramSendService)) as ProgramSendService;
                bool first = programSendService.CancelByIDSet(idList, adminUserModel.Id);
                responseObject.First = first;
                if (first)
                {
                    StringBuilder programNameListBuilder = new StringBuilder();
                    foreach (string id in idList)
                    {
                        ProgramSendModel programSendModel = programSendService.FindById(id);
                        programNameListBuilder.AppendFormat("\"{0}\",", programSendModel.Name);
                    }
                    // An empty id list makes this Remove throw, which the catch reports as
                    // First=false.
                    programNameListBuilder.Remove(programNameListBuilder.Length - 1, 1);
                    ActionLogModel actionLogModel = new ActionLogModel()
                    {
                        Actions = String.Format("{0}:{1}", Translate("Cancel"),
                            programNameListBuilder.ToString()),
                        Ip = ClientTool.GetIpAddress(),
                        Time = DateTime.Now,
                        Type = "sendLog",
                        Account = adminUserModel.Id,
                        UserName = adminUserModel.Name,
                    };
                    programSendService.AddActionLog(actionLogModel);
                }
            }
            catch (Exception ex)
            {
                nlog.Error(ex);

                responseObject.First = false;

                responseObject.Fourth = ex.Message;
            }
            try
            {
                List<String> deviceIdList = (List<String>)JsonHelper.DeserializeObject<List<String>>(deviceIds);
                SynchronizeProgram(deviceIdList);
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }
            ResponseWrite(responseObject);
        }

        /// <summary>
        /// Resolves the "batches" ids to their records through FindByBatch and cancels all of them
        /// in one CancelByIDSet call. The devices of those records are then synchronised.
        /// </summary>
        private void CancelByBatch(HttpRequest request, HttpResponse response)
        {
            String batches = request.Params.Get("batches");
            ResponseModel responseObject = new ResponseModel();
            // Declared outside the try so the sync step below still gets whatever device ids were
            // collected when the cancel part fails. Ids are not deduplicated here, unlike in
            // SendMulti, so a device with two records in the batch appears twice.
            List<string> deviceIdSet= new List<string>();
            try
            {
                List<String> batchesList = (List<String>)JsonHelper.DeserializeObject<List<String>>(batches);
                UserModel adminUserModel = HttpContext.Current.Session["USER"] as UserModel;

                ProgramSendService programSendService = ServiceManager.GetByType(typeof(ProgramSendService)) as ProgramSendService;
                IList<ProgramSendModel> programSendModels = programSendService.FindByBatch(batchesList);

                List<String> idList = new List<string>();
                foreach (ProgramSendModel programSend in programSendModels)
                {
                    var _programSendModel = programSend;
                    idList.Add(_programSendModel.Id);
                    deviceIdSet.Add(_programSendModel.DeviceId);
                }
                bool first = programSendService.CancelByIDSet(idList, adminUserModel.Id);
                responseObject.First = first;
                if (first)
                {
                    StringBuilder programNameListBuilder = new StringBuilder();
                    foreach (ProgramSendModel programSendModel in programSendModels)
                    {
                        var _programSendModel = programSendModel;
                        programNameListBuilder.AppendFormat("\"{0}\",", _programSendModel.Name);
                    }
                    // Batches that match no records leave the builder empty, so Remove throws and
                    // First becomes false.
                    programNameListBuilder.Remove(programNameListBuilder.Length - 1, 1);
                    ActionLogModel actionLogModel = new ActionLogModel()
                    {
                        Actions = String.Format("{0}:{1}", Translate("Cancel"),
                            programNameListBuilder.ToString()),
                        Ip = ClientTool.GetIpAddress(),
                        Time = DateTime.Now,
                        Type = "sendLog",
                        Account = adminUserModel.Id,
                        UserName = adminUserModel.Name,
                    };
                    programSendService.AddActionLog(actionLogModel);
                }
            }
            catch (Exception ex)
            {
                nlog.Error(ex);

                responseObject.First = false;

                responseObject.Fourth = ex.Message;
            }
            try
            {
                SynchronizeProgram(deviceIdSet);
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }
            ResponseWrite(responseObject);
        }

        /// <summary>
        /// Deletes the records in "ids" and synchronises the client-supplied "deviceIds".
        /// </summary>
        private void Destroy(HttpRequest request, HttpResponse response)
        {
            String ids = request.Params.Get("ids");
            string deviceIds = request.Params.Get("deviceIds");
            ResponseModel responseObject = new ResponseModel();
            try
            {
                List<String> idList = (List<String>)JsonHelper.DeserializeObject<List<String>>(ids);
                UserModel adminUserModel = HttpContext.Current.Session["USER"] as UserModel;

                ProgramSendService programSendService = ServiceManager.GetByType(typeof(ProgramSendService)) as ProgramSendService;

                // Names are read before DeleteByIDSet runs because the records cannot be looked up
                // once deleted. A missing id makes FindById's result throw here, so nothing is
                // deleted.
                StringBuilder programNameListBuilder = new StringBuilder();
                foreach (string id in idList)
                {
                    string programName = programSendService.FindById(id).Name;
                    programNameListBuilder.AppendFormat("\"{0}\",", programName);
                }
                programNameListBuilder.Remove(programNameListBuilder.Length - 1, 1);

                bool first = programSendService.DeleteByIDSet(idList);
                responseObject.First = first;
                if (first)
                {
                    var actionLogModel = new ActionLogModel()
                    {
                        Actions = String.Format("{0}:{1}", Translate("Delete"),
                            programNameListBuilder.ToString()),
                        Ip = ClientTool.GetIpAddress(),
                        Time = DateTime.Now,
                        Type = "sendLog",
                        Account = adminUserModel.Id,
                        UserName = adminUserModel.Name,
                    };
                    programSendService.AddActionLog(actionLogModel);
                }
            }
            catch (Exception ex)
            {
                nlog.Error(ex);

                responseObject.First = false;

                responseObject.Fourth = ex.Message;
            }
            try
            {
                List<String> deviceIdList = (List<String>)JsonHelper.DeserializeObject<List<String>>(deviceIds);
                SynchronizeProgram(deviceIdList);
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }
            ResponseWrite(responseObject);
        }

        /// <summary>
        /// Deletes every record in the given batches, logs their names and synchronises the devices
        /// the records belonged to.
        /// </summary>
        private void DestroyByBatches(HttpRequest request, HttpResponse response)
        {
            String batches = request.Params.Get("batches");
            ResponseModel responseObject = new ResponseModel();
            List<string> deviceIdSet = new List<string>();
            try
            {
                List<String> batchesList = (List<String>)JsonHelper.DeserializeObject<List<String>>(batches);
                UserModel adminUserModel = HttpContext.Current.Session["USER"] as UserModel;

                ProgramSendService programSendService = ServiceManager.GetByType(typeof(ProgramSendService)) as ProgramSendService;
                IList<ProgramSendModel> programSendModels = programSendService.FindByBatch(batchesList);

                List<String> idList = new List<string>();
                var programNameListBuilder = new StringBuilder();
                // A single pass collects ids, device ids and names before deletion, for the same
                // reason as in Destroy.
                foreach (ProgramSendModel programSend in programSendModels)
                {
                    var _programSendModel = programSend;
                    idList.Add(_programSendModel.Id);
                    deviceIdSet.Add(_programSendModel.DeviceId);
                    programNameListBuilder.AppendFormat("\"{0}\",", _programSendModel.Name);
                }
                programNameListBuilder.Remove(programNameListBuilder.Length - 1, 1);

                bool first = programSendService.DeleteByIDSet(idList);
                responseObject.First = first;
                if (first)
                {
                    ActionLogModel actionLogModel = new ActionLogModel()
                    {
                        Actions = String.Format("{0}:{1}", Translate("Delete"),
                            string.Join(",", new[] { programNameListBuilder.ToString() })),
                        Ip = ClientTool.GetIpAddress(),
                        Time = DateTime.Now,
                        Type = "sendLog",
                        Account = adminUserModel.Id,
                        UserName = adminUserModel.Name
                    };
                    programSendService.AddActionLog(actionLogModel);
                }
            }
            catch (Exception ex)
            {
                nlog.Error(ex);

                responseObject.First = false;

                responseObject.Fourth = ex.Message;
            }
            try
            {
                SynchronizeProgram(deviceIdSet);
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }
            ResponseWrite(responseObject);
        }
        #endregion
        #region Util
        /// <summary>
        /// Logs around MediaServerTool.SynchronizeProgram and lets its exceptions reach the caller.
        /// Each caller decides whether to log them, swallow them, or lose them inside a background
        /// task.
        /// </summary>
        private void SynchronizeProgram(List<string> deviceIdSet)
        {
            nlog.Info("1.SynchronizeProgram");
            MediaServerTool.SynchronizeProgram(deviceIdSet);
            nlog.Info("2.SynchronizeProgram");

        }

        /// <summary>
        /// Converts a JSON object into one XML element named "element". For example,
        /// {"text":"Hi","bold":true,"items":[{"x":1}]} becomes &lt;element text="Hi"
        /// bold="true"&gt;&lt;item x="1" /&gt;&lt;/element&gt;.
        /// </summary>
        private String JsonToXml(String json)
        {
            // JObject.Parse throws when the text is not a JSON object, such as an array or
            // malformed input, and SendMulti's catch reports that as failure.
            JObject jObject = JObject.Parse(json);

            XmlDocument doc = new XmlDocument();
            XmlNode root = doc.CreateElement("element");
            doc.AppendChild(root);

            Parse(jObject, root, doc);
            return root.OuterXml;
        }

        /// <summary>
        /// Recursively maps a JObject onto node. Scalar properties become attributes. Array
        /// properties become one child element per item, named after the key without its last
        /// character, so "items" gives &lt;item&gt; elements. Properties whose value is a nested
        /// object, not inside an array, are skipped.
        /// </summary>
        private void Parse(JObject jobject, XmlNode node, XmlDocument doc)
        {
            foreach (var property in jobject)
            {
                if (property.Value is JValue)
                {
                    XmlAttribute newAttribute = doc.CreateAttribute(property.Key);
                    newAttribute.Value = property.Value.ToString();
                    // Json.NET prints booleans as "True" or "False", so they are lowercased to
                    // "true" or "false". Other scalars keep their string form, and a JSON null
                    // becomes an empty attribute.
                    if(property.Value.Type == JTokenType.Boolean)newAttribute.Value = property.Value.ToString().ToLower();
                    node.Attributes.Append(newAttribute);
                }
                else if (property.Value is JArray)
                {
                    string key = property.Key;
                    // Dropping the final character relies on plural keys: "lines" becomes "line".
                    key = key.Substring(0, key.Length - 1);
                    JArray jArray = property.Value as JArray;
                    for (int i = 0; i < jArray.Count; i++)
                    {
                        XmlNode nextNode = doc.CreateElement(key);
                        node.AppendChild(nextNode);

                        // Each item is re-parsed as an object, so arrays of objects work, while an
                        // item such as 5 or "a" throws and fails the whole conversion.
                        JObject nextJObject = JObject.Parse(jArray[i].ToString());
                        Parse(nextJObject, nextNode, doc);
                    }
                }
            }
        }
        #endregion
    }
}
