/*
 * Dispatches program-send actions chosen by the "action" parameter. The handlers create, list,
 * check, dismiss, cancel and delete send records through ProgramSendService. Each handler writes a
 * ResponseModel in which First is the success flag, Second carries data and Fourth carries an
 * exception message. The acting user comes from the session "USER" entry and is stamped on records
 * and action-log entries. Most mutating actions then pass the affected device ids to
 * MediaServerTool.SynchronizeProgram. Text programs arrive as JSON, and JsonToXml and Parse turn
 * them into XML before storage.
 */
namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    using Newtonsoft.Json.Linq;
    using RendaDex.Media.Model.DB;
    using RendaDex.Media.Model.File;
    using RendaDex.Media.Model.Web;
    using RendaDex.Media.Serialization;
    using RendaDex.Media.Service;
    using RendaDex.Media.Web.BehindCode.Utility;
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Threading.Tasks;
    using System.Web;
    using System.Xml;

    public class ProgramSendExResponder : BaseResponder, IResponder
    {
        /// <summary>
        /// The handlers below read the session user and dereference it, so they rely on a logged-in
        /// session.
        /// </summary>
        public override bool CheckLoginOrNot()
        {
            return true;
        }

        public string ID
        {
            get
            {
                return "programSendEx";
            }
        }

        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            // Trimming and lowercasing make the action match regardless of case, so " SendMulti "
            // reaches SendMulti; a null or unknown action matches no case and nothing is written.
            string str = request.Params.Get("action");
            if (str != null)
            {
                str = str.Trim().ToLower();
            }
            switch (str)
            {
                case "sendmulti":
                    this.SendMulti(request, response);
                    return;

                case "read":
                    this.Read(request, response);
                    return;

                case "check":
                    this.Check(request, response);
                    return;

                case "dismiss":
                    this.Dismiss(request, response);
                    return;

                case "cancel":
                    this.Cancel(request, response);
                    return;

                case "cancelbybatches":
                    this.CancelByBatch(request, response);
                    return;

                case "destroy":
                    this.Destroy(request, response);
                    return;

                case "destroybybatches":
                    this.DestroyByBatches(request, response);
                    return;

                case "retrycheck":
                    this.RetryCheck(request, response);
                    return;
            }
        }

        /// <summary>
        /// Creates the records posted as a JSON array in "data" and resets their workflow fields on
        /// the server. With autoCheck they are stored already checked and device synchronization
        /// starts in the background. Any failure, including bad JSON or a missing session user, is
        /// reported through First=false and Fourth.
        /// </summary>
        private void SendMulti(HttpRequest request, HttpResponse response)
        {
            string s = request.Params.Get("data");
            bool result = false;
            // TryParse leaves result false for a missing or unparsable value, so only "true" in
            // any letter case turns auto-check on.
            bool.TryParse(request.Params.Get("autoCheck"), out result);
            ResponseModel model = new ResponseModel();
            // One timestamp is taken before the loop, so every record from this call shares the
            // same SendTime, and the same CheckTime when auto-checked.
            DateTime now = DateTime.Now;
            try
            {
                List<string> deviceIdSet = new List<string>();
                List<ProgramSendModel> list2 = JsonHelper.DeserializeObject<List<ProgramSendModel>>(s);
                UserModel model2 = HttpContext.Current.Session["USER"] as UserModel;
                using (List<ProgramSendModel>.Enumerator enumerator = list2.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        ProgramSendModel current = enumerator.Current;
                        // These assignments overwrite whatever state, user ids and times the
                        // client sent, so a new record always starts as unsent and unchecked.
                        current.SendState = "unsent";
                        current.CheckState = "unchecked";
                        current.SendUserId = model2.Id;
                        current.CheckUserId = string.Empty;
                        current.UncheckUserId = string.Empty;
                        current.CancelUserId = string.Empty;
                        current.SendTime = now;
                        // DateTime.MinValue marks the check, uncheck and cancel events as not yet
                        // having happened.
                        current.CheckTime = DateTime.MinValue;
                        current.UncheckTime = DateTime.MinValue;
                        current.CancelTime = DateTime.MinValue;
                        // Auto-check records the sending user as the checker, at the same moment
                        // as the send.
                        if (result)
                        {
                            current.CheckState = "checked";
                            current.CheckUserId = model2.Id;
                            current.CheckTime = now;
                        }
                        // Only records of type "text" have Data rewritten from JSON to XML; other
                        // types are stored exactly as posted, and text data that is not a JSON
                        // object makes the call fail.
                        if (current.Type == "text")
                        {
                            current.Data = this.JsonToXml(current.Data);
                        }
                        // The Contains test keeps each device once, so three records for device A
                        // and one for device B give the list [A, B].
                        if (!deviceIdSet.Contains(current.DeviceId))
                        {
                            deviceIdSet.Add(current.DeviceId);
                        }
                    }
                }
                ProgramSendService byType = ServiceManager.GetByType(typeof(ProgramSendService)) as ProgramSendService;
                bool isFirst = false;
                // RangeAdd stores the whole list in one call. If it throws, control jumps to the
                // catch and the flag below is never set.
                byType.RangeAdd(list2);
                isFirst = true;
                model.First = isFirst;
                if (isFirst & result)
                {
                    // The synchronization runs on a thread-pool task, so the response is written
                    // without waiting for it. Exceptions thrown inside the task do not reach this
                    // method's catch.
                    Task.Factory.StartNew(delegate
                    {
                        this.SynchronizeProgram(deviceIdSet);
                    });
                }
            }
            catch (Exception exception)
            {
                BaseResponder.nlog.Error<Exception>(exception);
                model.First = false;
                model.Fourth = exception.Message;
            }
            base.ResponseWrite(model, false);
        }

        /// <summary>
        /// Lists send records. "sort" is split by FindSorter into the two values passed to Find,
        /// and "filter" is a JSON array of {property, value} objects that becomes a SQL condition
        /// string joined with " and ". Entries with a missing or blank property or value, or an
        /// unknown property, are skipped.
        /// </summary>
        private void Read(HttpRequest request, HttpResponse response)
        {
            string str;
            string str2;
            base.FindSorter(request.Params.Get("sort"), out str, out str2);
            string str3 = request.Params.Get("filter");
            bool flag = false;
            List<string> item = new List<string>();
            string str4 = string.Empty;
            if (!string.IsNullOrEmpty(str3))
            {
                foreach (JToken token in JsonHelper.DeserializeObject<object>(str3) as JArray)
                {
                    if ((token["property"] == null) || (token["value"] == null))
                    {
                        continue;
                    }
                    // Property and value are trimmed first, so a value made only of spaces counts
                    // as empty and is dropped.
                    string str5 = token["property"].ToString().Trim();
                    string value = token["value"].ToString().Trim();
                    if ((value == string.Empty) || (str5 == string.Empty))
                    {
                        continue;
                    }
                    // Matching ignores case, but checkstate and priority insert the property name
                    // as the client typed it, so "CheckState"="checked" becomes
                    // CheckState='checked'.
                    switch (str5.ToLower())
                    {
                        case "checkstate":
                            item.Add(str5 + "='" + EscapeSqlValue(value) + "'");
                            break;

                        case "priority":
                            if (!string.IsNullOrWhiteSpace(value))
                            {
                                item.Add(str5 + "='" + EscapeSqlValue(value) + "'");
                            }
                            break;

                        // A trailing "*" means contains, not prefix: "news*" becomes ps.name like
                        // '%news%', while "news" becomes ps.name = 'news'. The ps. and p. prefixes
                        // in this switch must match aliases in the query that Find runs.
                        case "name":
                            if (value.EndsWith("*"))
                            {
                                item.Add("ps." + str5 + " like '%" + EscapeSqlValue(value.Remove(value.Length - 1)) + "%'");
                            }
                            else
                            {
                                item.Add("ps." + str5 + " = '" + EscapeSqlValue(value) + "'");
                            }
                            break;

                        // senddate1 and senddate2 form a half-open range, so 2024-01-01 and
                        // 2024-01-02 give sendTime>='2024-01-01' and sendTime<'2024-01-02'.
                        case "senddate1":
                            item.Add("sendTime>='" + EscapeSqlValue(value) + "'");
                            break;

                        case "senddate2":
                            item.Add("sendTime<'" + EscapeSqlValue(value) + "'");
                            break;

                        case "terminal":
                            if (value.EndsWith("*"))
                            {
                                item.Add("p.name like '%" + EscapeSqlValue(value.Remove(value.Length - 1)) + "%'");
                            }
                            else
                            {
                                item.Add("p.name = '" + EscapeSqlValue(value) + "'");
                            }
                            break;

                        // The effective dates test for overlap, not containment: a record matches
                        // when it ends after the first date and begins before the second.
                        case "effectivedate1":
                            item.Add("endTime>'" + EscapeSqlValue(value) + "'");
                            break;

                        case "effectivedate2":
                            item.Add("beginTime<'" + EscapeSqlValue(value) + "'");
                            break;

                        case "deviceid":
                            item.Add("p.deviceId='" + EscapeSqlValue(value) + "'");
                            flag = true;
                            break;

                        // The value is itself a JSON string array; ["d1","d2"] becomes p.deviceId
                        // in ('d1','d2'), and an empty or null list adds no condition.
                        case "deviceids":
                            {
                                List<string> list2 = JsonHelper.DeserializeObject<List<string>>(value);
                                if ((list2 != null) && (list2.Count > 0))
                                {
                                    item.Add("p.deviceId in ('" + string.Join("','", list2.ConvertAll<string>(EscapeSqlValue).ToArray()) + "')");
                                    flag = true;
                                }
                                break;
                            }
                        case "type":
                            item.Add("type='" + EscapeSqlValue(value) + "'");
                            break;
                    }
                }
            }
            // With no usable filters the condition string is empty, and Find receives that empty
            // string.
            str4 = string.Join(" and ", item.ToArray());
            ResponseModel model = new ResponseModel();
            try
            {
                ProgramSendService byType = ServiceManager.GetByType(typeof(ProgramSendService)) as ProgramSendService;
                IList<ProgramSendModel> first = byType.Find(str, str2, str4);
                model.First = true;
                model.Second = first;
            }
            catch (Exception exception)
            {
                BaseResponder.nlog.Error<Exception>(exception);
                model.First = false;
                model.Fourth = exception.Message;
            }
            base.ResponseWrite(model, false);
        }

        /// <summary>
        /// Doubles every single quote, so O'Neil becomes O''Neil and stays inside the quoted
        /// literal built around it. A null value is returned unchanged.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return (value == null) ? value : value.Replace("'", "''");
        }

        /// <summary>
        /// Marks the records listed in "ids" (a JSON string array) as checked by the session user.
        /// On success it logs their names and then synchronizes the devices in "deviceIds". The
        /// synchronization runs whether or not the check succeeded.
        /// </summary>
        private void Check(HttpRequest request, HttpResponse response)
        {
            string s = request.Params.Get("ids");
            string str2 = request.Params.Get("deviceIds");
            ResponseModel model = new ResponseModel();
            try
            {
                List<string> list = JsonHelper.DeserializeObject<List<string>>(s);
                UserModel model2 = HttpContext.Current.Session["USER"] as UserModel;
                ProgramSendService byType = ServiceManager.GetByType(typeof(ProgramSendService)) as ProgramSendService;
                bool first = byType.CheckByIDSet(list, model2.Id);
                model.First = first;
                if (first)
                {
                    StringBuilder builder = new StringBuilder();
                    // Names are fetched one record at a time after the check, each formatted as
                    // "name", and the trailing comma is then removed. Two records give "a","b".
                    foreach (string str3 in list)
                    {
                        ProgramSendModel model3 = byType.FindById(str3);
                        builder.AppendFormat("\"{0}\",", model3.Name);
                    }
                    builder.Remove(builder.Length - 1, 1);
                    // Only Check wraps the name list in an extra pair of quotes in the log text;
                    // the other actions use {0}:{1}.
                    byType.AddActionLog(new ActionLogModel { Actions = string.Format("{0}:\"{1}\"", this.Translate("Check"), builder.ToString()), Ip = ClientTool.GetIpAddress(), Time = DateTime.Now, Type = "sendLog", Account = model2.Id, UserName = model2.Name });
                }
            }
            catch (Exception exception)
            {
                BaseResponder.nlog.Error<Exception>(exception);
                model.First = false;
                model.Fourth = exception.Message;
            }
            // This block is separate from the one above, so a bad deviceIds value cannot change
            // the reported result. Its exceptions are discarded without logging, unlike in Cancel
            // and Destroy.
            try
            {
                List<string> deviceIdSet = JsonHelper.DeserializeObject<List<string>>(str2);
                this.SynchronizeProgram(deviceIdSet);
            }
            catch
            {
            }
            base.ResponseWrite(model, false);
        }

        /// <summary>
        /// Asks the service for the device ids that need a retry and synchronizes them at once, in
        /// this request. On success Second holds a fixed label followed by the current local time.
        /// </summary>
        private void RetryCheck(HttpRequest request, HttpResponse response)
        {
            ResponseModel model = new ResponseModel();
            try
            {
                ProgramSendService byType = ServiceManager.GetByType(typeof(ProgramSendService)) as ProgramSendService;
                List<string> deviceIdSet = byType.FindRetryDeviceIds();
                this.SynchronizeProgram(deviceIdSet);
                model.First = true;
                model.Second = "重试发送" + DateTime.Now.ToString();
            }
            catch (Exception exception)
            {
                BaseResponder.nlog.Error<Exception>(exception);
                model.First = false;
                model.Fourth = exception.Message;
            }
            base.ResponseWrite(model, false);
        }

        /// <summary>
        /// Dismisses the records listed in "ids" for the session user and logs their names on
        /// success. Unlike check, cancel and delete, it starts no device synchronization.
        /// </summary>
        private void Dismiss(HttpRequest request, HttpResponse response)
        {
            string s = request.Params.Get("ids");
            ResponseModel model = new ResponseModel();
            try
            {
                List<string> list = JsonHelper.DeserializeObject<List<string>>(s);
                UserModel model2 = HttpContext.Current.Session["USER"] as UserModel;
                ProgramSendService byType = ServiceManager.GetByType(typeof(ProgramSendService)) as ProgramSendService;
                bool first = byType.DismissByIDSet(list, model2.Id);
                model.First = first;
                if (first)
                {
                    StringBuilder builder = new StringBuilder();
                    foreach (string str2 in list)
                    {
                        ProgramSendModel model3 = byType.FindById(str2);
                        builder.AppendFormat("\"{0}\",", model3.Name);
                    }
                    builder.Remove(builder.Length - 1, 1);
                    byType.AddActionLog(new ActionLogModel { Actions = string.Format("{0}:{1}", this.Translate("Dismiss"), builder.ToString()), Ip = ClientTool.GetIpAddress(), Time = DateTime.Now, Type = "sendLog", Account = model2.Id, UserName = model2.Name });
                }
            }
            catch (Exception exception)
            {
                BaseResponder.nlog.Error<Exception>(exception);
                model.First = false;
                model.Fourth = exception.Message;
            }
            base.ResponseWrite(model, false);
        }

        /// <summary>
        /// Cancels the records listed in "ids" for the session user and logs their names on
        /// success. It then synchronizes the "deviceIds" devices; a failure there is logged but
        /// leaves the reported result unchanged.
        /// </summary>
        private void Cancel(HttpRequest request, HttpResponse response)
        {
            string s = request.Params.Get("ids");
            string str2 = request.Params.Get("deviceIds");
            ResponseModel model = new ResponseModel();
            try
            {
                List<string> list = JsonHelper.DeserializeObject<List<string>>(s);
                UserModel model2 = HttpContext.Current.Session["USER"] as UserModel;
                ProgramSendService byType = ServiceManager.GetByType(typeof(ProgramSendService)) as ProgramSendService;
                bool first = byType.CancelByIDSet(list, model2.Id);
                model.First = first;
                if (first)
                {
                    StringBuilder builder = new StringBuilder();
                    foreach (string str3 in list)
                    {
                        ProgramSendModel model3 = byType.FindById(str3);
                        builder.AppendFormat("\"{0}\",", model3.Name);
                    }
                    builder.Remove(builder.Length - 1, 1);
                    byType.AddActionLog(new ActionLogModel { Actions = string.Format("{0}:{1}", this.Translate("Cancel"), builder.ToString()), Ip = ClientTool.GetIpAddress(), Time = DateTime.Now, Type = "sendLog", Account = model2.Id, UserName = model2.Name });
                }
            }
            catch (Exception exception)
            {
                BaseResponder.nlog.Error<Exception>(exception);
                model.First = false;
                model.Fourth = exception.Message;
            }
            try
            {
                List<string> deviceIdSet = JsonHelper.DeserializeObject<List<string>>(str2);
                this.SynchronizeProgram(deviceIdSet);
            }
            catch (Exception exception2)
            {
                BaseResponder.nlog.Error<Exception>(exception2);
            }
            base.ResponseWrite(model, false);
        }

        /// <summary>
        /// Cancels every record belonging to the batch ids in "batches". The record ids and device
        /// ids come from the records found, not from the client.
        /// </summary>
        private void CancelByBatch(HttpRequest request, HttpResponse response)
        {
            string s = request.Params.Get("batches");
            ResponseModel model = new ResponseModel();
            // deviceIdSet is declared outside the try, so devices gathered before a later failure
            // are still synchronized below. It is not deduplicated, so a device with several
            // records appears several times.
            List<string> deviceIdSet = new List<string>();
            try
            {
                List<string> batches = JsonHelper.DeserializeObject<List<string>>(s);
                UserModel model2 = HttpContext.Current.Session["USER"] as UserModel;
                ProgramSendService byType = ServiceManager.GetByType(typeof(ProgramSendService)) as ProgramSendService;
                IList<ProgramSendModel> list2 = byType.FindByBatch(batches);
                List<string> idSet = new List<string>();
                foreach (ProgramSendModel model3 in list2)
                {
                    idSet.Add(model3.Id);
                    deviceIdSet.Add(model3.DeviceId);
                }
                bool first = byType.CancelByIDSet(idSet, model2.Id);
                model.First = first;
                if (first)
                {
                    StringBuilder builder = new StringBuilder();
                    // The names come from the records already loaded by FindByBatch, so no per-id
                    // lookup is needed.
                    foreach (ProgramSendModel model4 in list2)
                    {
                        builder.AppendFormat("\"{0}\",", model4.Name);
                    }
                    builder.Remove(builder.Length - 1, 1);
                    byType.AddActionLog(new ActionLogModel { Actions = string.Format("{0}:{1}", this.Translate("Cancel"), builder.ToString()), Ip = ClientTool.GetIpAddress(), Time = DateTime.Now, Type = "sendLog", Account = model2.Id, UserName = model2.Name });
                }
            }
            catch (Exception exception)
            {
                BaseResponder.nlog.Error<Exception>(exception);
                model.First = false;
                model.Fourth = exception.Message;
            }
            try
            {
                this.SynchronizeProgram(deviceIdSet);
            }
            catch (Exception exception2)
            {
                BaseResponder.nlog.Error<Exception>(exception2);
            }
            base.ResponseWrite(model, false);
        }

        /// <summary>
        /// Deletes the records listed in "ids", then synchronizes the "deviceIds" devices. The log
        /// names are gathered before the delete, while the records can still be found by id.
        /// </summary>
        private void Destroy(HttpRequest request, HttpResponse response)
        {
            string s = request.Params.Get("ids");
            string str2 = request.Params.Get("deviceIds");
            ResponseModel model = new ResponseModel();
            try
            {
                List<string> list = JsonHelper.DeserializeObject<List<string>>(s);
                UserModel model2 = HttpContext.Current.Session["USER"] as UserModel;
                ProgramSendService byType = ServiceManager.GetByType(typeof(ProgramSendService)) as ProgramSendService;
                StringBuilder builder = new StringBuilder();
                foreach (string str3 in list)
                {
                    ProgramSendModel model3 = byType.FindById(str3);
                    builder.AppendFormat("\"{0}\",", model3.Name);
                }
                // An empty id list leaves the builder empty, so this Remove throws before
                // DeleteByIDSet runs. Nothing is deleted and the exception message is returned.
                builder.Remove(builder.Length - 1, 1);
                bool first = byType.DeleteByIDSet(list);
                model.First = first;
                if (first)
                {
                    byType.AddActionLog(new ActionLogModel { Actions = string.Format("{0}:{1}", this.Translate("Delete"), builder.ToString()), Ip = ClientTool.GetIpAddress(), Time = DateTime.Now, Type = "sendLog", Account = model2.Id, UserName = model2.Name });
                }
            }
            catch (Exception exception)
            {
                BaseResponder.nlog.Error<Exception>(exception);
                model.First = false;
                model.Fourth = exception.Message;
            }
            try
            {
                List<string> deviceIdSet = JsonHelper.DeserializeObject<List<string>>(str2);
                this.SynchronizeProgram(deviceIdSet);
            }
            catch (Exception exception2)
            {
                BaseResponder.nlog.Error<Exception>(exception2);
            }
            base.ResponseWrite(model, false);
        }

        /// <summary>
        /// Deletes every record of the given batches and logs their names. It synchronizes the
        /// devices of the records found, even when the delete reports failure.
        /// </summary>
        private void DestroyByBatches(HttpRequest request, HttpResponse response)
        {
            string s = request.Params.Get("batches");
            ResponseModel model = new ResponseModel();
            List<string> deviceIdSet = new List<string>();
            try
            {
                List<string> batches = JsonHelper.DeserializeObject<List<string>>(s);
                UserModel model2 = HttpContext.Current.Session["USER"] as UserModel;
                ProgramSendService byType = ServiceManager.GetByType(typeof(ProgramSendService)) as ProgramSendService;
                IList<ProgramSendModel> list2 = byType.FindByBatch(batches);
                List<string> idSet = new List<string>();
                StringBuilder builder = new StringBuilder();
                foreach (ProgramSendModel model3 in list2)
                {
                    idSet.Add(model3.Id);
                    deviceIdSet.Add(model3.DeviceId);
                    builder.AppendFormat("\"{0}\",", model3.Name);
                }
                builder.Remove(builder.Length - 1, 1);
                bool first = byType.DeleteByIDSet(idSet);
                model.First = first;
                if (first)
                {
                    // string.Join over a one-element array returns that element, so the log text
                    // is the same as the builder's content.
                    byType.AddActionLog(new ActionLogModel { Actions = string.Format("{0}:{1}", this.Translate("Delete"), string.Join(",", new string[] { builder.ToString() })), Ip = ClientTool.GetIpAddress(), Time = DateTime.Now, Type = "sendLog", Account = model2.Id, UserName = model2.Name });
                }
            }
            catch (Exception exception)
            {
                BaseResponder.nlog.Error<Exception>(exception);
                model.First = false;
                model.Fourth = exception.Message;
            }
            try
            {
                this.SynchronizeProgram(deviceIdSet);
            }
            catch (Exception exception2)
            {
                BaseResponder.nlog.Error<Exception>(exception2);
            }
            base.ResponseWrite(model, false);
        }

        /// <summary>
        /// Every synchronization in this responder goes through this wrapper, whether started
        /// synchronously or from SendMulti's background task.
        /// </summary>
        private void SynchronizeProgram(List<string> deviceIdSet)
        {
            MediaServerTool.SynchronizeProgram(deviceIdSet);
        }

        /// <summary>
        /// Wraps the converted object in a root named "element". For example,
        /// {"a":1,"on":true,"items":[{"x":"y"}]} becomes &lt;element a="1" on="true"&gt;&lt;item
        /// x="y" /&gt;&lt;/element&gt;. Input that is not a JSON object makes JObject.Parse throw.
        /// </summary>
        private string JsonToXml(string json)
        {
            JObject jobject = JObject.Parse(json);
            XmlDocument doc = new XmlDocument();
            XmlNode node = doc.CreateElement("element");
            doc.AppendChild(node);
            this.Parse(jobject, node, doc);
            return node.OuterXml;
        }

        /// <summary>
        /// Walks one JSON object into node. Scalar members become attributes and array members
        /// become repeated child elements. A member whose value is a nested object (not inside an
        /// array) is skipped. Keys must be valid XML names, or the element or attribute creation
        /// throws.
        /// </summary>
        private void Parse(JObject jobject, XmlNode node, XmlDocument doc)
        {
            foreach (KeyValuePair<string, JToken> pair in jobject)
            {
                if (pair.Value is JValue)
                {
                    XmlAttribute attribute = doc.CreateAttribute(pair.Key);
                    attribute.Value = pair.Value.ToString();
                    // JValue.ToString writes booleans as "True" and "False", so they are
                    // lowercased to "true" and "false".
                    if (pair.Value.Type == JTokenType.Boolean)
                    {
                        attribute.Value = pair.Value.ToString().ToLower();
                    }
                    node.Attributes.Append(attribute);
                    continue;
                }
                if (pair.Value is JArray)
                {
                    string str = pair.Key;
                    // The child element name is the key minus its last character, so "items" gives
                    // <item> and "slides" gives <slide>. A key one character long gives an empty
                    // name, which CreateElement rejects.
                    str = str.Substring(0, str.Length - 1);
                    JArray array = pair.Value as JArray;
                    for (int i = 0; i < array.Count; i++)
                    {
                        XmlNode node2 = doc.CreateElement(str);
                        node.AppendChild(node2);
                        // Each array entry is re-parsed as a JSON object and converted
                        // recursively. A scalar entry such as a number makes JObject.Parse throw.
                        JObject jobject2 = JObject.Parse(array[i].ToString());
                        this.Parse(jobject2, node2, doc);
                    }
                }
            }
        }
    }
}
