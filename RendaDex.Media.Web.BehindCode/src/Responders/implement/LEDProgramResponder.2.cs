/*
 * Handles create, delete, modify and lookup requests for LED programs, dispatching on a
 * lower-cased "action" parameter and answering through ResponseModel and ResponseWrite. Programs
 * arrive as JSON in which the client's layout is itself a JSON string. On add and modify,
 * JsonToXml converts that layout into XML stored on the program, and FindJSON turns the stored XML
 * back into JSON with XmlToJson. Successful add, delete and modify calls also record an action log
 * entry carrying the session user and client IP.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.File;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Serialization;
using RendaDex.Media.Service;
using System;
using System.Collections.Generic;
using System.Xml;
using System.Text;
using RendaDex.Media.Web.BehindCode.Utility;
using System.Web;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    /// <summary>
    /// LED异形屏
    /// </summary>
    public class LEDProgramResponder : BaseResponder, IResponder
    {
        public string ID
        {
            get { return "LEDProgramResponder"; }
        }

        public void Process()
        {
            var request = HttpContext.Current.Request;
            var response = HttpContext.Current.Response;

            // Lower-casing makes action matching case-insensitive. The call is outside any try
            // block, so a request with no action parameter throws here.
            var action = request.Params.Get("action").ToLower();

            switch (action)
            {
                case "add":
                    Add(request, response);
                    break;
                case "delete":
                    Delete(request, response);
                    break;
                case "modify":
                    Modify(request, response);
                    break;
                case "findall":
                    FindAll(request, response);
                    break;
                case "findjson":
                    FindJSON(request, response);
                    break;
            }
        }

        private void Add(HttpRequest request, HttpResponse response)
        {
            var data = request.Params.Get("data");

            var resposeModel = new ResponseModel();

            try
            {
                // The logged-in user is read from the "USER" session entry and supplies both the
                // audit ids and the log's account and name.
                var user = HttpContext.Current.Session["USER"] as UserModel;
                var program = JsonHelper.DeserializeObject<LEDProgramModel>(data);
                // The submitting user becomes both creator and modifier.
                program.CreateUserId = program.ModifyUserId = user.Id;
                // The XML form is rebuilt from the JSON layout before saving, so the two stored
                // representations describe the same layout.
                program.Xml = JsonToXml(program.Json);

                var service = ServiceManager.GetByType(typeof(LEDProgramService)) as LEDProgramService;
                // Add returns a string, and any non-empty value counts as success.
                var result = !string.IsNullOrEmpty(service.Add(program));

                resposeModel.First = result;

                if (result)
                {
                    resposeModel.Second = program;

                    // The action log is written only when the add succeeded.
                    service.AddActionLog(new ActionLogModel()
                    {
                        Actions = Translate("New Program") + ": " + program.Name,
                        Ip = ClientTool.GetIpAddress(),
                        Time = DateTime.Now,
                        Type = "ledprogramlog",
                        Account = user.Account,
                        UserName = user.Name
                    });
                }

            }
            catch (Exception e)
            {
                resposeModel.First = false;
                resposeModel.Fourth = e.Message;
            }

            ResponseWrite(resposeModel, false);
        }

        private void Delete(HttpRequest request, HttpResponse response)
        {
            var data = request.Params.Get("data");

            var resposeModel = new ResponseModel();

            try
            {
                var ids = JsonHelper.DeserializeObject<List<string>>(data);
                var service = ServiceManager.GetByType(typeof(LEDProgramService)) as LEDProgramService;
                // Programs are loaded before deletion so their names are still available for the
                // log message afterwards.
                var programs = service.FindById(ids,false);
                var result = service.Delete(ids);

                resposeModel.First = result;

                if (result)
                {
                    var user = HttpContext.Current.Session["USER"] as UserModel;
                    var logs = new StringBuilder();
                    foreach (var p in programs)
                    {
                        logs.AppendFormat("{0},", p.Name);
                    }
                    // Drops the trailing comma left by the loop, so "A,B," becomes "A,B".
                    logs.Remove(logs.Length - 1, 1);
                    service.AddActionLog(new ActionLogModel()
                    {
                        Actions = Translate("Delete Program") + ": " + logs,
                        Ip = ClientTool.GetIpAddress(),
                        Time = DateTime.Now,
                        Type = "ledprogramlog",
                        Account = user.Account,
                        UserName = user.Name
                    });
                }
            }
            catch (Exception e)
            {
                resposeModel.First = false;
                resposeModel.Fourth = e.Message;
            }

            ResponseWrite(resposeModel, false);
        }

        private void Modify(HttpRequest request, HttpResponse response)
        {
            var data = request.Params.Get("data");

            var resposeModel = new ResponseModel();

            try
            {
                var user = HttpContext.Current.Session["USER"] as UserModel;
                var program = JsonHelper.DeserializeObject<LEDProgramModel>(data);
                // As in Add, both creator and modifier are set to the current user, and the XML is
                // regenerated from the submitted JSON.
                program.CreateUserId = program.ModifyUserId = user.Id;
                program.Xml = JsonToXml(program.Json);

                var service = ServiceManager.GetByType(typeof(LEDProgramService)) as LEDProgramService;
                var result = service.Modify(program);

                resposeModel.First = result;

                if (result)
                {
                    resposeModel.Second = program;

                    service.AddActionLog(new ActionLogModel()
                    {
                        Actions = Translate("Modify Program") + ": " + program.Name,
                        Ip = ClientTool.GetIpAddress(),
                        Time = DateTime.Now,
                        Type = "ledprogramlog",
                        Account = user.Account,
                        UserName = user.Name
                    });
                }
            }
            catch (Exception e)
            {
                resposeModel.First = false;
                resposeModel.Fourth = e.Message;
            }

            ResponseWrite(resposeModel, false);
        }

        private void FindAll(HttpRequest request, HttpResponse response)
        {
            var resposeModel = new ResponseModel();

            try
            {
                var service = ServiceManager.GetByType(typeof(LEDProgramService)) as LEDProgramService;
                resposeModel.First = true;
                resposeModel.Second = service.FindAll(false);
            }
            catch (Exception e)
            {
                resposeModel.First = false;
                resposeModel.Fourth = e.Message;
            }

            ResponseWrite(resposeModel, false);
        }

        private void FindJSON(HttpRequest request, HttpResponse response)
        {
            var id = request.Params.Get("id");
            var resposeModel = new ResponseModel();
            try
            {
                var service = ServiceManager.GetByType(typeof(LEDProgramService)) as LEDProgramService;
                var program = service.FindById(id);
                // When no program matches the id, neither First nor Second is set here.
                if (program != null)
                {
                    resposeModel.First = true;
                    resposeModel.Second = XmlToJson(program.Xml);
                }
            }
            catch (Exception e)
            {
                resposeModel.First = false;
                resposeModel.Fourth = e.Message;
            }

            ResponseWrite(resposeModel, false);
        }

        private string JsonToXml(string json)
        {
            // For example, {"w":1,"items":[{"x":2}]} becomes <element w="1"><item x="2"
            // /></element>, with "element" always used as the root name.
            var jobject = JObject.Parse(json);

            var xmlDoc = new System.Xml.XmlDocument();

            var xmlNode = xmlDoc.CreateElement("element");
            xmlDoc.AppendChild(xmlNode);

            Parse(jobject, xmlNode, xmlDoc);

            return xmlNode.OuterXml;
        }


        /// <summary>
        /// Scalar properties become attributes on node, and each array becomes repeated child
        /// elements. Object-valued properties that are not arrays match neither branch and are
        /// dropped.
        /// </summary>
        private void Parse(JObject jobject, XmlNode node, XmlDocument doc)
        {
            foreach (var jo in jobject)
            {
                if (jo.Value is JValue)
                {
                    var attr = doc.CreateAttribute(jo.Key);
                    attr.Value = jo.Value.ToString();
                    if (jo.Value.Type == JTokenType.Boolean)
                        attr.Value = jo.Value.ToString().ToLower();

                    node.Attributes.Append(attr);
                }
                else if (jo.Value is JArray)
                {
                    var key = jo.Key;
                    // The element name is the array key minus its last character, so "items"
                    // yields <item>. XmlToJson appends "s" to restore the key.
                    key = key.Substring(0, key.Length - 1);

                    var jarr = jo.Value as JArray;
                    for (int i = 0; i < jarr.Count; i++)
                    {
                        var element = doc.CreateElement(key);
                        node.AppendChild(element);

                        // Each array entry is re-parsed as a JObject. Arrays are therefore
                        // expected to hold objects, and a scalar entry makes JObject.Parse throw.
                        var obj = JObject.Parse(jarr[i].ToString());

                        Parse(obj, element, doc);
                    }
                }
            }
        }

        private string XmlToJson(string xml)
        {
            var xmlDoc = new System.Xml.XmlDocument();
            // With no resolver, loading does not fetch external DTDs or entity files.
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(xml);

            var jobject = new JObject();
            // FirstChild is the root element produced by JsonToXml, because its OuterXml carries
            // no XML declaration.
            Parse(xmlDoc.FirstChild, jobject);
            return jobject.ToString();
        }

        private void Parse(XmlNode node, JObject jobject)
        {
            for (int i = 0; i < node.Attributes.Count; i++)
            {
                var attr = node.Attributes[i];
                // Attribute values become JSON strings, so numbers and booleans return as text,
                // for example "1" rather than 1.
                jobject[attr.Name] = attr.Value;
            }

            for (int i = 0; i < node.ChildNodes.Count; i++)
            {
                var childNode = node.ChildNodes[i];
                // Child names get an "s" appended to rebuild the array key. A key that did not end
                // in "s" therefore comes back renamed: "data" becomes "dat", which returns as
                // "dats".
                var name = childNode.Name + "s";
                var jarr = (jobject[name] as JArray);

                // Siblings with the same element name are gathered into one array. The first such
                // child creates it, and later ones append to it.
                if (jarr == null)
                {
                    jarr = new JArray();
                    jobject[name] = jarr;
                }

                var jo = new JObject();
                Parse(childNode, jo);

                jarr.Add(jo);
            }
        }
    }
}
