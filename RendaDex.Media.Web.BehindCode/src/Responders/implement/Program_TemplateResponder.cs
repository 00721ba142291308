/*
 * Serves program requests. Process reads the action parameter and sends it to one handler, which
 * works through ProgramService and answers with a ResponseModel via ResponseWrite: First is the
 * success flag, Second the payload, Third the total and Fourth the error text. Programs arrive and
 * leave as JSON but are kept in the model's Xml property, so JsonToXml runs before saving and
 * XmlToJson runs before replying. The two converters share a naming rule: a JSON array key such as
 * "items" becomes repeated "item" elements, and XmlToJson gathers those elements back under
 * "items". Create, Update and Destroy also write an action log entry for the session user.
 */
using System;
using System.Collections.Generic;
using System.Web;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Serialization;
using RendaDex.Media.Constant;
using System.Text;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.File;
using RendaDex.Media.Service;
using System.Xml;
using Newtonsoft.Json.Linq;
using RendaDex.Media.Web.BehindCode.Utility;
using RendaDex.Media.Model.ProgramData;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    /// <summary>
    /// Registered under the ID "program". Every handler catches its own exceptions and reports them
    /// as First = false with the exception message in Fourth, so a request always gets a
    /// ResponseModel back.
    /// </summary>
    public class Program_TemplateResponder : BaseResponder, IResponder
    {
        #region IResponder 成员
        public string ID
        {
            get { return "program"; }
        }

        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            // The action is trimmed and lowercased before matching, so "Read" and " read " both
            // reach Read. A missing action stays null, matches no case, and writes nothing.
            string strAction = request.Params.Get("action");
            if (strAction != null)
            {
                strAction = strAction.Trim().ToLower();
            }
            switch (strAction)
            {
                case "read":
                    Read(request, response);
                    break;
                case "findbystate":
                    FindByState(request, response);
                    break;
                case "create":
                    Create(request, response);
                    break;
                case "update":
                    Update(request, response);
                    break;
                // The deletion action is matched by the literal "destory", so clients must send
                // that exact spelling.
                case "destory":
                    Destroy(request, response);
                    break;
                case "getbyid":
                    GetByID(request, response);
                    break;
                case "getbyidlinked":
                    GetByIDLinked(request, response);
                    break;
                case "findjson":
                    GetJson(request, response);
                    break;
                case "previewlinked":
                    PreviewLinked(request, response);
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Builds a preview without saving. It turns the posted JSON into XML, loads every inner
        /// program id that ProgramHelper finds, merges those programs into the XML, and returns the
        /// result as JSON.
        /// </summary>
        private void PreviewLinked(HttpRequest request, HttpResponse response)
        {
            string data = request.Params.Get("data");
            ResponseModel responseModel = new ResponseModel();
            try
            {
                ProgramModel program = JsonHelper.DeserializeObject<ProgramModel>(data);
                // FindInnerProgramId and CombineProgram work on the Xml form, so the posted Json
                // has to be converted first.
                program.Xml = JsonToXml(program.Json);
                var list = ProgramHelper.FindInnerProgramId(program);
                if(list!=null && list.Count>0)
                {
                    ProgramService programService = ServiceManager.GetByType(typeof(ProgramService)) as ProgramService;
                    List<ProgramModel> pms = new List<ProgramModel>();
                    foreach(string s in list)
                    {
                        // Ids with no stored program are skipped, so the merge only receives
                        // programs that exist.
                        var pm = programService.FindByID(s);
                        if (pm != null)
                            pms.Add(pm);
                    }
                    ProgramHelper.CombineProgram(program, pms);
                }
                program.Json = XmlToJson(program.Xml);
                // Xml is cleared after being copied back into Json, so the reply carries the
                // program only as JSON.
                program.Xml = "";
                responseModel.First = true;
                responseModel.Second = program;
            }
            catch (Exception err)
            {
                responseModel.First = false;
                responseModel.Fourth = err.Message;
            }
            ResponseWrite(responseModel, false);
        }

        private void FindByState(HttpRequest request, HttpResponse response)
        {
            ResponseModel responseModel = new ResponseModel();
            string state = request.Params.Get("state");
            try
            {
                ProgramService programService = ServiceManager.GetByType(typeof(ProgramService)) as ProgramService;
                // The second argument is passed as false. Unlike the other read handlers, this one
                // returns the models without converting Xml to Json.
                IList<ProgramModel> programs = programService.FindByState(state,false);
                
                responseModel.First = true;
                responseModel.Second = programs;
            }
            catch (Exception err)
            {
                responseModel.First = false;
                responseModel.Fourth = err.Message;
            }
            ResponseWrite(responseModel, false);
        }

        private void Read(HttpRequest request, HttpResponse response)
        {
            string param = string.Empty;
            // Defaults apply when a parameter is missing or empty: page 1, start 0, limit 1. A
            // non-numeric value makes Convert.ToInt32 throw before the try block, so that
            // exception escapes this handler.
            int page = 1;
            param = request.Params.Get("page");
            if (!string.IsNullOrEmpty(param))
                page = Convert.ToInt32(param);
            int start = 0;
            param = request.Params.Get("start");
            if (!string.IsNullOrEmpty(param))
                start = Convert.ToInt32(param);
            int limit = 1;
            param = request.Params.Get("limit");
            if (!string.IsNullOrEmpty(param))
                limit = Convert.ToInt32(param);

            string sortField = string.Empty;
            string direction = string.Empty;
            FindSorter(request.Params.Get("sort"), out sortField, out direction);

            ResponseModel responseModel = new ResponseModel();
            try
            {
                int total = 0;
                ProgramService programService = ServiceManager.GetByType(typeof(ProgramService)) as ProgramService;
                // PageFind fills total through ref with the full match count, so the client can
                // page even though only limit rows come back.
                IList<ProgramModel> programs = programService.PageFind(page, start, limit, sortField, direction, ref total);
                foreach (ProgramModel model in programs)
                {
                    // Each row's stored XML is converted so that clients always receive the JSON
                    // form.
                    model.Json = XmlToJson(model.Xml);
                }
                responseModel.First = true;
                responseModel.Second = programs;
                responseModel.Third = total;
            }
            catch (Exception err)
            {
                responseModel.First = false;
                responseModel.Fourth = err.Message;
            }
            ResponseWrite(responseModel,false);
        }

        private void Create(HttpRequest request, HttpResponse response)
        {
            string data = request.Params.Get("data");
            ResponseModel responseModel = new ResponseModel();
            try
            {
                // The session user supplies the creator id and the log account. Without a "USER"
                // session entry, userModel is null and the id assignment throws, which is reported
                // as a failed response.
                UserModel userModel = HttpContext.Current.Session["USER"] as UserModel;
                ProgramModel programModel = JsonHelper.DeserializeObject<ProgramModel>(data);
                programModel.Xml = JsonToXml(programModel.Json);

                // Chained assignment gives creation and modification one shared timestamp and one
                // user id.
                programModel.CreateTime = programModel.ModifyTime = DateTime.Now;
                programModel.CreateUserId = programModel.ModifyUserId = userModel.Id;

                ProgramService programService = ServiceManager.GetByType(typeof(ProgramService)) as ProgramService;

                string programId = programService.Add(programModel);
                // The model is cleared and read again by the returned id, so the reply shows the
                // stored record. An empty id leaves it null, which leads to the "not exists"
                // branch.
                programModel = null;
                if (!string.IsNullOrEmpty(programId))
                    programModel = programService.FindByID(programId);

                if (programModel != null)
                {
                    programModel.Json = XmlToJson(programModel.Xml);
                    responseModel.First = true;
                    responseModel.Second = programModel;

                    // The log is written only after the record has been read back, and it uses the
                    // stored name.
                    programService.AddActionLog(new ActionLogModel()
                    {
                        Actions = Translate("New Program") + ": " + programModel.Name,
                        Ip = ClientTool.GetIpAddress(),
                        Time = DateTime.Now,
                        Type = "programLog",
                        Account = userModel.Account,
                        UserName = userModel.Name
                    });
                }
                else
                {
                    responseModel.First = false;
                    responseModel.Fourth = programId + " not exists";
                }
            }
            catch (Exception err)
            {
                responseModel.First = false;
                responseModel.Fourth = err.Message;
            }
            ResponseWrite(responseModel,false);
        }

        private void Update(HttpRequest request, HttpResponse response)
        {
            string data = request.Params.Get("data");
            ResponseModel responseModel = new ResponseModel();
            try
            {
                UserModel userModel = HttpContext.Current.Session["USER"] as UserModel;
                ProgramModel programModel = JsonHelper.DeserializeObject<ProgramModel>(data);
                programModel.Xml = JsonToXml(programModel.Json);

                // Only the modification fields are stamped. CreateTime and CreateUserId are kept
                // as they arrive in the posted JSON.
                programModel.ModifyTime = DateTime.Now;
                programModel.ModifyUserId = userModel.Id;


                ProgramService programService = ServiceManager.GetByType(typeof(ProgramService)) as ProgramService;
                bool isSucceed = programService.Modify(programModel);
                if (isSucceed)
                {
                    responseModel.First = true;
                    // The stored record is read again and converted, but Second is filled from the
                    // posted programModel.
                    ProgramModel pm = programService.FindByID(programModel.Id);
                    pm.Json = XmlToJson(pm.Xml);
                    responseModel.Second = programModel;

                    programService.AddActionLog(new ActionLogModel()
                    {
                        Actions = Translate("Modify Program") + ": " + programModel.Name,
                        Ip = ClientTool.GetIpAddress(),
                        Time = DateTime.Now,
                        Type = "programLog",
                        Account = userModel.Account,
                        UserName = userModel.Name
                    });
                }
                else
                {
                    responseModel.First = false;
                    responseModel.Fourth = "update error";
                }
            }
            catch (Exception err)
            {
                responseModel.First = false;
                responseModel.Fourth = err.Message;
            }
            ResponseWrite(responseModel,false);
        }

        /// <summary>
        /// Expects data to be a JSON array of program ids. The names are gathered before deletion,
        /// because after DeleteByIDSet the records can no longer be read for the log text.
        /// </summary>
        private void Destroy(HttpRequest request, HttpResponse response)
        {
            string data = request.Params.Get("data");
            ResponseModel responseModel = new ResponseModel();
            try
            {
                List<string> ids = JsonHelper.DeserializeObject<List<string>>(data);
                ProgramService programService = ServiceManager.GetByType(typeof(ProgramService)) as ProgramService;

                StringBuilder sb = new StringBuilder();
                foreach (string id in ids)
                {
                    // Each name is followed by a comma, so ids ["a","b"] with names X and Y give
                    // "X,Y," before the last character is removed.
                    sb.AppendFormat("{0},",programService.FindByID(id).Name);
                }
                sb.Remove(sb.Length - 1, 1);
                // All ids are removed in a single DeleteByIDSet call, and the log is written only
                // when that call reports success.
                bool isSucceed = programService.DeleteByIDSet(ids);
                if (isSucceed)
                {
                    responseModel.First = true;
                    UserModel userModel = HttpContext.Current.Session["USER"] as UserModel;

                    programService.AddActionLog(new ActionLogModel()
                    {
                        Actions = Translate("Remove Program") + ": " + sb.ToString(),
                        Ip = ClientTool.GetIpAddress(),
                        Time = DateTime.Now,
                        Type = "programLog",
                        Account = userModel.Account,
                        UserName = userModel.Name
                    });
                }
                else
                {
                    responseModel.First = false;
                    responseModel.Fourth = "update error";
                }
            }
            catch (Exception err)
            {
                responseModel.First = false;
                responseModel.Fourth = err.Message;
            }
            ResponseWrite(responseModel,false);
        }
        /// <summary>
        /// Returns a single program by its id parameter, with Json rebuilt from the stored Xml. A
        /// missing program gives First = false and "&lt;id&gt; not exists".
        /// </summary>
        private void GetByID(HttpRequest request, HttpResponse response)
        {
            string id = request.Params.Get("id");
            ResponseModel responseModel = new ResponseModel();
            try
            {
                ProgramService programService = ServiceManager.GetByType(typeof(ProgramService)) as ProgramService;
                ProgramModel model = programService.FindByID(id);

                if (model != null)
                {
                    model.Json = XmlToJson(model.Xml);
                    responseModel.First = true;
                    responseModel.Second = model;
                }
                else
                {
                    responseModel.First = false;
                    responseModel.Fourth = id + " not exists";
                }
            }
            catch (Exception err)
            {
                responseModel.First = false;
                responseModel.Fourth = err.Message;
            }
            ResponseWrite(responseModel,false);
        }

        private void GetByIDLinked(HttpRequest request, HttpResponse response)
        {
            string id = request.Params.Get("id");
            ResponseModel responseModel = new ResponseModel();
            try
            {
                ProgramService programService = ServiceManager.GetByType(typeof(ProgramService)) as ProgramService;
                // Works like GetByID but loads through FindByIDLinked. Its result is converted and
                // returned in the same way.
                ProgramModel model = programService.FindByIDLinked(id);

                if (model != null)
                {
                    model.Json = XmlToJson(model.Xml);
                    responseModel.First = true;
                    responseModel.Second = model;
                }
                else
                {
                    responseModel.First = false;
                    responseModel.Fourth = id + " not exists";
                }
            }
            catch (Exception err)
            {
                responseModel.First = false;
                responseModel.Fourth = err.Message;
            }
            ResponseWrite(responseModel, false);
        }
        
        private void GetJson(HttpRequest request, HttpResponse response)
        {
            string id = request.Params.Get("id");
            ResponseModel responseModel = new ResponseModel();
            try
            {
                ProgramService programService = ServiceManager.GetByType(typeof(ProgramService)) as ProgramService;
                ProgramModel model = programService.FindByID(id);

                if (model != null)
                {
                    responseModel.First = true;
                    // Unlike GetByID, the payload here is the JSON string itself and not the
                    // model.
                    responseModel.Second = XmlToJson(model.Xml);
                }
                else
                {
                    responseModel.First = false;
                    responseModel.Fourth = id + " not exists";
                }
            }
            catch (Exception err)
            {
                responseModel.First = false;
                responseModel.Fourth = err.Message;
            }
            ResponseWrite(responseModel,false);
        }
        #region "Util"
        /// <summary>
        /// Turns a JSON object into one XML element named "element". Simple values become
        /// attributes and arrays become repeated child elements, and the result is returned as that
        /// element's OuterXml, with no XML declaration.
        /// </summary>
        private string JsonToXml(string json)
        {
            JObject jobject = JObject.Parse(json);
            XmlDocument doc = new XmlDocument();
            XmlNode root = doc.CreateElement("element");
            doc.AppendChild(root);

            Parse(jobject, root, doc);

            return root.OuterXml;
        }

        /// <summary>
        /// Walks the object's properties recursively. A property whose value is an object but not
        /// inside an array matches neither branch and does not appear in the XML.
        /// </summary>
        private void Parse(JObject jobject, XmlNode node,XmlDocument doc)
        {
            foreach (KeyValuePair<string, JToken> pair in jobject)
	        {
                if (pair.Value is JValue)
                {
                    XmlAttribute attr = doc.CreateAttribute(pair.Key);
                    attr.Value = pair.Value.ToString();
                    // JValue.ToString gives "True" or "False" for booleans, so it is lowercased to
                    // "true" or "false" to match JSON spelling.
                    if (pair.Value.Type == JTokenType.Boolean)
                        attr.Value = pair.Value.ToString().ToLower();
                    node.Attributes.Append(attr);
                }
                else if (pair.Value is JArray)
                {
                    string childName = pair.Key;
                    // The last character of the key is dropped to name the child elements: "pages"
                    // gives <page> elements, and XmlToJson adds the "s" back. A key that does not
                    // end in "s" will not round-trip to its original name.
                    childName =childName.Substring(0,childName.Length-1);
                    JArray jarray = pair.Value as JArray;
                    for (int i = 0; i < jarray.Count; i++)
                    {
                        XmlNode childNode = doc.CreateElement(childName);
                        node.AppendChild(childNode);
                        // Each array item is reparsed as a JObject, so the items must be JSON
                        // objects. A plain value in the array makes JObject.Parse throw.
                        JObject jchildObject = JObject.Parse(jarray[i].ToString());
                        Parse(jchildObject, childNode,doc);
                    }
                }
	        }
        }

        /// <summary>
        /// Inverse of JsonToXml. It parses the XML and rebuilds a JSON object from the first node,
        /// which is the root element because JsonToXml writes no declaration.
        /// </summary>
        private string XmlToJson(string xml)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, the document loads without fetching any external DTDs or entities.
            doc.XmlResolver = null;
            doc.LoadXml(xml);

            JObject jobject = new JObject();
            Parse(doc.FirstChild, jobject);
            return jobject.ToString();
        }

        /// <summary>
        /// Copies attributes as properties and groups child elements into arrays keyed by element
        /// name plus "s". Every attribute comes back as a JSON string, so numbers and booleans turn
        /// into text such as "3" or "true".
        /// </summary>
        private void Parse(XmlNode node,JObject jobject)
        {
            for (int i = 0;i< node.Attributes.Count;i++)
            {
                XmlAttribute attr = node.Attributes[i];
                jobject[attr.Name] = attr.Value;
            }
            for (int i = 0;i<node.ChildNodes.Count;i++)
            {
                XmlNode childNode = node.ChildNodes[i];
                // Two <page> children and one <zone> child give "pages" with two objects and
                // "zones" with one. The array is created the first time a name appears and reused
                // after that.
                string keyName = childNode.Name + "s";
			    JArray array = jobject[keyName] as JArray;

                if(array == null)
                {
                    array = new JArray();
                    jobject[keyName] = array;
                }
                
                JObject jchild = new JObject();
                Parse(childNode,jchild);
                array.Add(jchild);
            }
        }
        #endregion
    }
}
