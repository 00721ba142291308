/*
 * Serves web requests for LED programs: Process reads the action parameter, checks a permission
 * and dispatches to an add, delete, modify, list or fetch-one handler, and each handler calls
 * LEDProgramService and writes a ResponseModel back through ResponseWrite. Add and Modify
 * deserialize the posted program and fill its Xml field from its Json field with JsonToXml before
 * saving, then record an action log entry for the session user when the save succeeds. FindJSON
 * goes the other way and rebuilds JSON from the stored Xml with XmlToJson. The two recursive Parse
 * overloads map JSON scalar properties to XML attributes and JSON arrays to repeated child
 * elements, dropping or adding a trailing "s" on array names so a round trip restores the keys.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Xml;
using Newtonsoft.Json.Linq;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.File;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Serialization;
using RendaDex.Media.Service;
using RendaDex.Media.Web.BehindCode.Utility;

#endregion

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    public class LEDProgramResponder : BaseResponder, IResponder
    {
        #region IResponder Members

        public string ID
        {
            get { return "LEDProgramResponder"; }
        }


        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;

            // The action is lowercased so matching ignores case; an action that matches none of
            // the cases below writes no response from this method.
            string action = request.Params.Get("action").ToLower();
            switch (action)
            {
                case "add": // 新建节目
                    // Each write action has its own permission name, and the handler runs only
                    // when CheckPermission returns true.
                    if (CheckPermission("LED_NewProgram", true))
                        Add(request, response);
                    break;
                case "delete": // 删除节目
                    if (CheckPermission("LED_RemoveProgram", true))
                        Delete(request, response);
                    break;
                case "modify": // 更新节目
                    if (CheckPermission("LED_ModifyProgram", true))
                        Modify(request, response);
                    break;
                case "findall": // 获取所有节目信息
                    // Listing and fetching by id share CommonPermission from the base class
                    // instead of a dedicated permission.
                    if (CheckPermission(CommonPermission, true))
                        FindAll(request, response);
                    break;
                case "findjson":
                    if (CheckPermission(CommonPermission, true))
                        FindJSON(request, response);
                    break;
            }
        }

        #endregion
        #region ImplementMethod

        /// <summary>
        /// 注册节目实现
        /// </summary>
        /// <param name="request">Request</param>
        /// <param name="response">Response</param>
        private void Add(HttpRequest request, HttpResponse response)
        {
            string json = request.Params.Get("data");
            ResponseModel model = new ResponseModel();
            try
            {
                // The session user supplies the Id stamped on the program and the Account and Name
                // written to the action log.
                UserModel user = HttpContext.Current.Session["USER"] as UserModel;
                LEDProgramModel program = JsonHelper.DeserializeObject<LEDProgramModel>(json);
                // Both the creator and the modifier are set to the current user.
                program.CreateUserId = program.ModifyUserId = user.Id;
                // The XML form is derived from the program's Json before saving, so the stored
                // record carries both forms.
                program.Xml = JsonToXml(program.Json);

                LEDProgramService service =
                    ServiceManager.GetByType(typeof (LEDProgramService)) as LEDProgramService;

                // The service's Add returns a string, and only a non-empty one counts as success.
                bool result = !string.IsNullOrEmpty(service.Add(program));
                model.First = result;
                if (result)
                {
                    // On success the saved program object is echoed back in Second and one log
                    // entry is written; a failed save writes no log.
                    model.Second = program;
                    service.AddActionLog(new ActionLogModel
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
            catch (Exception ex)
            {
                model.First = false;
                // Any exception, including a parse or service error, becomes First = false with
                // the exception message in Fourth, and ResponseWrite still runs afterwards.
                model.Fourth = ex.Message;
            }

            ResponseWrite(model);
        }


        /// <summary>
        /// 批量删除节目实现
        /// </summary>
        /// <param name="request">Request</param>
        /// <param name="response">Response</param>
        private void Delete(HttpRequest request, HttpResponse response)
        {
            string json = request.Params.Get("data");
            ResponseModel model = new ResponseModel();
            try
            {
                // The data parameter is a JSON array of program id strings.
                List<string> idList = JsonHelper.DeserializeObject<List<string>>(json);
                LEDProgramService service = ServiceManager.GetByType(typeof(LEDProgramService)) as LEDProgramService;
                // The programs are fetched before Delete runs so their names are still available
                // for the log entry afterwards.
                List<LEDProgramModel> deleteList = service.FindById(idList, false); 
                bool result = service.Delete(idList);

                model.First = result;
                if (result)
                {
                    UserModel user = HttpContext.Current.Session["USER"] as UserModel;
                    var temp = new StringBuilder();
                    foreach (var deleteModel in deleteList)
                    {
                        temp.AppendFormat("{0},", deleteModel.Name);
                    }
                    // Drops the trailing comma left by the loop, so names A and B give "A,B," and
                    // then "A,B".
                    temp.Remove(temp.Length - 1, 1);
                    service.AddActionLog(new ActionLogModel
                    {
                        Actions = Translate("Delete Program") + ": " + temp,
                        Ip = ClientTool.GetIpAddress(),
                        Time = DateTime.Now,
                        Type = "ledprogramlog",
                        Account = user.Account,
                        UserName = user.Name
                    });
                }
            }
            catch (Exception ex)
            {
                model.First = false;
                model.Fourth = ex.Message;
            }

            ResponseWrite(model);
        }

        /// <summary>
        /// 修改节目实现
        /// </summary>
        /// <param name="request">Request</param>
        /// <param name="response">Response</param>
        private void Modify(HttpRequest request, HttpResponse response)
        {
            string json = request.Params.Get("data");
            ResponseModel model = new ResponseModel();
            try
            {
                UserModel user = HttpContext.Current.Session["USER"] as UserModel;
                LEDProgramModel program = JsonHelper.DeserializeObject<LEDProgramModel>(json);
                // Like Add, this sets both the creator and the modifier ids to the current user.
                program.CreateUserId = program.ModifyUserId = user.Id;
                // The Xml is regenerated from the submitted Json so the two stored forms stay in
                // step after an edit.
                program.Xml = JsonToXml(program.Json);

                LEDProgramService service =
                    ServiceManager.GetByType(typeof (LEDProgramService)) as LEDProgramService;

                bool result = service.Modify(program);
                model.First = result;
                if (result)
                {
                    model.Second = program;
                    service.AddActionLog(new ActionLogModel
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
            catch (Exception ex)
            {
                model.First = false;
                model.Fourth = ex.Message;
            }

            ResponseWrite(model);
        }

        /// <summary>
        ///  获取所有节目信息实现
        /// </summary>
        /// <param name="request">Request</param>
        /// <param name="response">Response</param>
        private void FindAll(HttpRequest request, HttpResponse response)
        {
            ResponseModel resultModel = new ResponseModel();

            try
            {
                LEDProgramService service = ServiceManager.GetByType(typeof (LEDProgramService)) as LEDProgramService;

                resultModel.First = true;
                // Second holds the list returned by the service, and ResponseWrite serializes it
                // for the client.
                resultModel.Second = service.FindAll(false);
            }
            catch (Exception ex)
            {
                resultModel.First = false;
                resultModel.Fourth = ex.Message;
            }

            ResponseWrite(resultModel);

        }

        /// <summary>
        /// Id查找实现
        /// </summary>
        /// <param name="request">Request</param>
        /// <param name="response">Response</param>
        private void FindJSON(HttpRequest request, HttpResponse response)
        {
            string id = request.Params.Get("id");
            ResponseModel resultModel = new ResponseModel();
            try
            {
                LEDProgramService service = ServiceManager.GetByType(typeof(LEDProgramService)) as LEDProgramService;
                var programModel = service.FindById(id);
                // When no program matches the id, First and Second are left unset.
                if(programModel!=null)
                {
                    resultModel.First = true;
                    // The JSON sent back is rebuilt from the stored Xml rather than taken from the
                    // stored Json, so every scalar value comes back as a string.
                    resultModel.Second = XmlToJson(programModel.Xml);
                }
            }
            catch (Exception ex)
            {
                resultModel.First = false;
                resultModel.Fourth = ex.Message;
            }
            ResponseWrite(resultModel);
        }
        /// <summary>
        /// JSON转换XML
        /// </summary>
        /// <param name="json">JSON数据</param>
        /// <returns>XML数据</returns>
        private string JsonToXml(string json)
        {
            JObject jobject = JObject.Parse(json);
            XmlDocument doc = new XmlDocument();
            // Every generated document has a root element named "element"; XmlToJson discards that
            // name when converting back.
            XmlNode root = doc.CreateElement("element");
            doc.AppendChild(root);
            Parse(jobject, root, doc);
            // OuterXml of the root carries no XML declaration, which is why XmlToJson can treat
            // doc.FirstChild as this root element.
            return root.OuterXml;
        }
        /// <summary>
        /// Json解析
        /// </summary>
        /// <param name="jobject">Json对象</param>
        /// <param name="node">根Xml节点</param>
        /// <param name="doc">Xml文档对象</param>
        private void Parse(JObject jobject, XmlNode node,XmlDocument doc)
        {
            
            foreach (var pair in jobject)
            {
                // Scalar properties become attributes on the current node. For example
                // {"name":"P1","loop":true,"areas":[{"x":0}]} becomes <element name="P1"
                // loop="true"><area x="0" /></element>.
                if (pair.Value is JValue)
                {
                    XmlAttribute attr = doc.CreateAttribute(pair.Key);
                    attr.Value = pair.Value.ToString();
                    // JValue.ToString renders a boolean as "True" or "False", so it is lowercased
                    // to "true" or "false" to match the JSON spelling.
                    if (pair.Value.Type == JTokenType.Boolean) attr.Value = pair.Value.ToString().ToLower();
                    node.Attributes.Append(attr);
                }
                else if (pair.Value is JArray)
                {
                    string tempKey = pair.Key;
                    // The last character of the array key is cut off to name each child element,
                    // so "areas" gives one <area> element per array item.
                    tempKey = tempKey.Substring(0, tempKey.Length - 1);
                    var array = pair.Value as JArray;
                    for (int i = 0;i<array.Count;i++)
                    {
                        XmlNode subNode = doc.CreateElement(tempKey);
                        node.AppendChild(subNode);
                        // Each array item is turned back into text and re-parsed as a JObject, so
                        // every item is expected to be a JSON object.
                        JObject subObject = JObject.Parse(array[i].ToString());
                        Parse(subObject, subNode,doc);
                    }
                }
            }
        }
        /// <summary>
        /// XML转换JSON
        /// </summary>
        /// <param name="xml">XML数据</param>
        /// <returns>JSON数据</returns>
        private string XmlToJson(string xml)
        {
            XmlDocument doc = new XmlDocument();
            // LoadXml throws on malformed XML, and FindJSON reports that through its catch block.
            doc.LoadXml(xml);
            JObject jobject = new JObject();
            Parse(doc.FirstChild,jobject);
            return jobject.ToString();
        }
        /// <summary>
        /// Xml解析
        /// </summary>
        /// <param name="node">Xml节点</param>
        /// <param name="jobject">Json对象</param>
        private void Parse(XmlNode node,JObject jobject)
        {
            //设置属性
            for (int i = 0;i<node.Attributes.Count;i++)
            {
                XmlAttribute attr = node.Attributes[i];
                // Every attribute becomes a string property, so the earlier example comes back as
                // {"name":"P1","loop":"true","areas":[{"x":"0"}]}.
                jobject[attr.Name] = attr.Value;
            }
            for(int i  = 0; i < node.ChildNodes.Count; i ++)
            {
                XmlNode subNode = node.ChildNodes[i];
                //需要先查看是否已经创建好该list
                string key = subNode.Name + "s";
                JArray array = jobject[key] as JArray;
                // The array is created on the first child with a given name and reused for later
                // siblings of that name, so repeated elements collect into one array in document
                // order.
                if (null == array)
                {
                    array = new JArray();
                    jobject[key] = array;
                }
                var subJobject = new JObject();
                Parse(subNode, subJobject);
                array.Add(subJobject);
            }
        }
        #endregion
    }
}
