/*
 * Serves queue-print template configuration actions through HwgQueuePrintConfigService, choosing
 * the action by the action request parameter. Each action fills a ResponseModel: First is the
 * success flag, Second the payload and Fourth the error message. The model is written through
 * BaseResponder's ResponseWrite. Template content is stored as XML but exchanged as JSON:
 * GetJSONByID converts stored XML to JSON, and Save converts incoming JSON back to XML. Both use
 * recursive Parse overloads in which child elements become arrays keyed by element name plus "s".
 */
using System;
using System.Xml;
using System.Linq;
using Newtonsoft.Json.Linq;
using RendaDex.Media.Serialization;
using RendaDex.Media.Service;
using RendaDex.Media.Web.BehindCode.Models;
using RendaDex.Media.Model.Web;
using System.Collections.Generic;
using RendaDex.Media.Model.DB;
using System.Web;


namespace RendaDex.Media.Web.BehindCode.Responders.HWG.QueuePrint
{
    /// <summary>
    /// HWGQueuePrint配置Responser
    /// 队列打印配置
    /// </summary>
    public class HwgQueuePrintConfigResponder : BaseResponder, IResponder
    {
        /// <summary>
        /// The fixed key this responder is known by.
        /// </summary>
        public string ID
        {
            get { return "hwgqueuemonitoring"; }
        }

        /// <summary>
        /// 执行处理命令
        /// </summary>
        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;

            // A missing action parameter makes ToLower throw; an unknown action falls to the
            // default case and writes nothing.
            string actionName = request.Params.Get("action").ToLower();
            switch (actionName)
            {
                case "findallsimple":
                    this.FindAllSimple(request, response);
                    break;
                case "getjsonbyid":
                    this.GetJSONByID(request, response);
                    break;
                case "save":
                    this.Save(request, response);
                    break;
                case "getprinttemplatebyid":
                    this.GetPrintTemplateById(request, response);
                    break;
                case "delete":
                    this.Delete(request, response);
                    break;
                case "enabled":
                    this.Enabled(request, response);
                    break;
                default:
                    break;
            }
        }

        private void FindAllSimple(HttpRequest request, HttpResponse response)
        {
            var rm = new ResponseModel();

            try
            {
                // Each action fetches the service by type and casts it; a null result makes the
                // next call throw, and the catch reports that message.
                var service = ServiceManager.GetByType(typeof(HwgQueuePrintConfigService)) as HwgQueuePrintConfigService;
                var list = service.FindAllSimple();

                rm.First = true;
                rm.Second = list;
            }
            catch (Exception ex)
            {
                rm.First = false;
                rm.Fourth = ex.Message;
            }

            ResponseWrite(rm, false);
        }

        private void GetJSONByID(HttpRequest request, HttpResponse response)
        {
            var rm = new ResponseModel();

            try
            {
                string id = request.Params.Get("id");
                var service = ServiceManager.GetByType(typeof(HwgQueuePrintConfigService)) as HwgQueuePrintConfigService;
                var resp = service.GetByID(id);
                if (resp != null)
                {
                    // Only a found record is converted; a null result is still reported with First
                    // true.
                    resp.Content = XmlToJson(resp.Content);
                }

                rm.First = true;
                rm.Second = resp;
            }
            catch (Exception ex)
            {
                rm.First = false;
                rm.Fourth = ex.Message;
            }

            ResponseWrite(rm, false);
        }

        private void Save(HttpRequest request, HttpResponse response)
        {
            string data = request.Params.Get("data");
            var rm = new ResponseModel();
            try
            {
                var model = JsonHelper.DeserializeObject<Queueprintconfig>(data);
                // Converted before the name check and Save, so the service receives XML.
                model.Content = JsonToXml(model.Content);

                var service = ServiceManager.GetByType(typeof(HwgQueuePrintConfigService)) as HwgQueuePrintConfigService;
                var res = service.FindAllSimple();

                // Names (C1) must be unique across all templates: a save whose C1 matches another
                // record is refused.
                if (res != null && res.Where(a => a.C1 == model.C1 && a.ID != model.ID).ToList().Count() > 0)
                {
                    rm.First = false;
                    rm.Fourth = "不允许有重名的模板名称！";
                }
                else
                {
                    // Save reports the stored record's ID through the ref argument, and that ID is
                    // sent back as Second.
                    string saveId = null;
                    bool result = service.Save(model, ref saveId);

                    rm.First = result;
                    rm.Second = saveId;
                }
            }
            catch (Exception ex)
            {
                rm.First = false;
                rm.Fourth = ex.Message;
            }

            ResponseWrite(rm, false);
        }

        public void GetPrintTemplateById(HttpRequest request, HttpResponse response)
        {
            var rm = new ResponseModel();

            try
            {
                string id = request.Params.Get("id");
                var service = ServiceManager.GetByType(typeof(HwgQueuePrintConfigService)) as HwgQueuePrintConfigService;
                var resp = service.GetByID(id);
                if (resp != null)
                {
                    // Content is returned as stored, without the JSON conversion GetJSONByID
                    // applies.
                    resp.Content = resp.Content;
                }

                rm.First = true;
                rm.Second = resp;
            }
            catch (Exception ex)
            {
                rm.First = false;
                rm.Fourth = ex.Message;
            }

            ResponseWrite(rm, false);
        }

        private void Delete(HttpRequest request, HttpResponse response)
        {
            string ids = request.Params.Get("ids");
            var rm = new ResponseModel();
            try
            {
                // ids must be a JSON array of strings, e.g. ["a","b"]; anything else throws and is
                // reported in Fourth.
                var ids2 = JsonHelper.DeserializeObject<List<string>>(ids);
                var service = ServiceManager.GetByType(typeof(HwgQueuePrintConfigService)) as HwgQueuePrintConfigService;
                service.DeleteByID(ids2);

                rm.First = true;
            }
            catch (Exception ex)
            {
                rm.First = false;
                rm.Fourth = ex.Message;
            }

            ResponseWrite(rm, false);
        }

        private void Enabled(HttpRequest request, HttpResponse response)
        {
            var rm = new ResponseModel();

            string id = request.Params.Get("id");

            // Blank or missing IDs are rejected before the service is fetched, so no service call
            // is made.
            if (string.IsNullOrWhiteSpace(id))
            {
                rm.First = false;
                rm.Fourth = "id is empty";
                ResponseWrite(rm, false);

                return;
            }

            try
            {
                var service = ServiceManager.GetByType(typeof(HwgQueuePrintConfigService)) as HwgQueuePrintConfigService;
                service.Enabled(id);

                rm.First = true;
            }
            catch (Exception ex)
            {
                rm.First = false;
                rm.Fourth = ex.Message;
            }

            ResponseWrite(rm, false);
        }

        #region xml json 转换

        private string XmlToJson(string xml)
        {
            XmlDocument xd = new XmlDocument();
            // With no resolver, external DTDs and entities are not fetched while loading.
            xd.XmlResolver = null;
            xd.LoadXml(xml);

            JObject jo = new JObject();

            // Starts at the first child node, so that node's attributes become top-level JSON
            // properties.
            Parse(xd.FirstChild, jo);

            return jo.ToString();
        }

        private void Parse(XmlNode node, JObject jobject)
        {
            // E.g. <element a="1"><item b="2"/><item b="3"/></element> gives
            // {"a":"1","items":[{"b":"2"},{"b":"3"}]}.
            for (int i = 0; i < node.Attributes.Count; i++)
            {
                XmlAttribute att = node.Attributes[i];
                jobject[att.Name] = att.Value;
            }

            for (int i = 0; i < node.ChildNodes.Count; i++)
            {
                XmlNode child = node.ChildNodes[i];
                // Repeated elements with the same name collect into one array, which keeps their
                // order.
                string key = child.Name + "s";
                JArray childNodeJarr = jobject[key] as JArray;
                if (childNodeJarr == null)
                {
                    childNodeJarr = new JArray();
                    jobject[key] = childNodeJarr;
                }

                JObject childJobj = new JObject();
                Parse(child, childJobj);

                childNodeJarr.Add(childJobj);
            }
        }

        /// <summary>
        /// The root is always named "element", whatever root name the original XML had.
        /// </summary>
        private string JsonToXml(string json)
        {
            JObject jobject = JObject.Parse(json);

            XmlDocument doc = new XmlDocument();
            XmlNode element = doc.CreateElement("element");
            doc.AppendChild(element);

            Parse(jobject, element, doc);

            return element.OuterXml;
        }

        private void Parse(JObject jobject, XmlNode node, XmlDocument doc)
        {
            foreach (KeyValuePair<string, JToken> kv in jobject)
            {
                // Scalar values become attributes; booleans are lower-cased because
                // JValue.ToString gives "True" or "False".
                if (kv.Value is JValue)
                {
                    XmlAttribute att = doc.CreateAttribute(kv.Key);
                    att.Value = kv.Value.ToString();
                    if (kv.Value.Type == JTokenType.Boolean)
                        att.Value = kv.Value.ToString().ToLower();
                    node.Attributes.Append(att);
                }
                else if (kv.Value is JArray)
                {
                    string key = kv.Key;
                    // Removes the last character to undo the "s" that XmlToJson adds, e.g. "items"
                    // becomes "item". A nested object outside an array matches neither branch and
                    // is left out.
                    key = key.Substring(0, key.Length - 1);
                    JArray childNodeJarr = kv.Value as JArray;
                    for (int i = 0; i < childNodeJarr.Count; i++)
                    {
                        XmlNode childNode = doc.CreateElement(key);
                        node.AppendChild(childNode);
                        // Each array entry must be a JSON object, or JObject.Parse throws and Save
                        // reports the message.
                        JObject childJobj = JObject.Parse(childNodeJarr[i].ToString());
                        Parse(childJobj, childNode, doc);
                    }
                }
            }
        }

        #endregion
    }
}
