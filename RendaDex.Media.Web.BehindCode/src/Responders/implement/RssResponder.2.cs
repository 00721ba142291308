/*
 * Serves RSS requests. Process reads the action parameter, normalises it and passes the current
 * request to one handler. Each handler fetches RssService from ServiceManager, performs one
 * operation and writes a single ResponseModel through ResponseWrite. First carries the success
 * flag, Second the payload and Fourth an exception message, while update reports its result in
 * Fifth instead. The xmldoc action works differently from the rest: it downloads each listed feed
 * itself and returns all item titles joined into one string.
 */
namespace RendaDex.Media.Web.BehindCode.Responders.implement {
    using RendaDex.Media.Model.Web;
    using RendaDex.Media.Serialization;
    using RendaDex.Media.Service;
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Web;
    using System.Xml;

    public class RssResponder : BaseResponder, IResponder {
        private void add(HttpRequest request, HttpResponse response) {
            ResponseModel model = new ResponseModel();
            string newValue = request.Params.Get("data");
            RssService service = ServiceManager.GetByType(typeof(RssService)) as RssService;
            // An existing name counts as success, so repeating the same add leaves one entry and
            // still returns First true.
            if (!service.selectByRssName(newValue)) {
                model.First = service.Add(newValue);
            }
            else {
                model.First = true;
            }
            this.ResponseWrite(model, false);
        }

        private void delete(HttpRequest request, HttpResponse response) {
            ResponseModel model = new ResponseModel();
            string str = request.Params.Get("data");
            string str2 = request.Params.Get("data1");
            RssService service = ServiceManager.GetByType(typeof(RssService)) as RssService;
            // The boolean returned by Delete becomes First directly; only the data value
            // identifies the entry to remove.
            model.First = service.Delete(str);
            this.ResponseWrite(model, false);
        }

        public void FindAll(HttpRequest request, HttpResponse response) {
            ResponseModel model = new ResponseModel();
            string str = request.Params.Get("data");
            try {
                // On success Second holds the full list from LoadAll; any exception becomes First
                // false with its message in Fourth.
                IList<RendaDex.Media.Model.SecondaryDB.RssModel> second = (ServiceManager.GetByType(typeof(RssService)) as RssService).LoadAll();
                model.First = true;
                model.Second = second;
            }
            catch (Exception exception) {
                model.First = false;
                model.Fourth = exception.Message;
            }
            this.ResponseWrite(model, false);
        }

        public void FindByName(HttpRequest request, HttpResponse response) {
            ResponseModel model = new ResponseModel();
            string rssName = request.Params.Get("data");
            try {
                // Second receives the stored value for the given name, so the client gets a single
                // string rather than a model.
                string rssValue = (ServiceManager.GetByType(typeof(RssService)) as RssService).FindByName(rssName);
                model.First = true;
                model.Second = rssValue;
            }
            catch (Exception exception) {
                model.First = false;
                model.Fourth = exception.Message;
            }
            this.ResponseWrite(model, false);
        }

        public string ID =>
            "RssResponder";

        public void Process() {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            string str = request.Params.Get("action");
            // Trimming and lowercasing make the match case-insensitive, so " FindAll " selects
            // findall. A missing action stays null, matches no case, and nothing is written.
            if (str != null) {
                str = str.Trim().ToLower();
            }
            switch (str) {
                case "xmldoc":
                    this.xmldoc(request, response);
                    break;

                case "add":
                    this.add(request, response);
                    break;

                case "delete":
                    this.delete(request, response);
                    break;

                case "update":
                    this.update(request, response);
                    break;

                case "findall":
                    this.FindAll(request, response);
                    break;

                case "findbyname":
                    this.FindByName(request, response);
                    break;
            }
        }

        public void update(HttpRequest request, HttpResponse response) {
            string json = request.Params.Get("data");
            ResponseModel model = new ResponseModel();
            try {
                // The JSON in data becomes one RssModel, and the boolean from UpdateRssValue is
                // reported in Fifth rather than First.
                RendaDex.Media.Model.SecondaryDB.RssModel objs = JsonHelper.DeserializeObject1<RendaDex.Media.Model.SecondaryDB.RssModel>(json, true);
                RssService service = ServiceManager.GetByType(typeof(RssService)) as RssService;
                model.Fifth = service.UpdateRssValue(objs);
            }
            catch (Exception exception) {
                model.Fifth = false;
                model.Fourth = exception.Message;
            }
            this.ResponseWrite(model, false);
        }

        private void xmldoc(HttpRequest request, HttpResponse response) {
            string str = request.Params.Get("strRss");
            // Drops the last character because the list is expected to end with a comma: "u1,u2,"
            // becomes "u1,u2" and splits into two addresses.
            str = str.Substring(0, str.Length - 1);
            string[] strArray = str.Split(new char[] { ',' });
            ResponseModel model = new ResponseModel();
            try {
                StringBuilder builder = new StringBuilder();
                foreach (string str2 in strArray) {
                    Uri feedUri;
                    // Each entry is trimmed and must parse as an absolute http or https URI.
                    // Anything else throws, and the catch below turns that into First false, so
                    // one bad address fails the whole request.
                    if (!Uri.TryCreate(str2.Trim(), UriKind.Absolute, out feedUri)
                        || (feedUri.Scheme != Uri.UriSchemeHttp && feedUri.Scheme != Uri.UriSchemeHttps)) {
                        throw new ArgumentException("Invalid RSS address: " + str2);
                    }
                    XmlDocument document = new XmlDocument();
                    // With no resolver, DTDs and external entities referenced inside the feed are
                    // not fetched while the document is parsed.
                    document.XmlResolver = null;
                    document.Load(feedUri.AbsoluteUri);
                    XmlNodeList elementsByTagName = document.GetElementsByTagName("item");
                    if (document.HasChildNodes) {
                        foreach (XmlNode node in elementsByTagName) {
                            if (node.HasChildNodes) {
                                XmlNodeList childNodes = node.ChildNodes;
                                foreach (XmlNode node2 in childNodes) {
                                    // Only direct children of each item are examined, and the name
                                    // check ignores case, so Title and TITLE also match.
                                    if ((node2.Name.ToLower() == "title")) {
                                        builder.Append(node2.InnerText);
                                        // Two spaces follow every title, and titles from all feeds
                                        // accumulate in one builder: items A and B give "A  B  ".
                                        builder.Append("  ");
                                    }
                                }
                            }
                        }
                    }
                }
                model.First = true;
                model.Second = builder.ToString();
            }
            catch (Exception exception) {
                model.First = false;
                model.Fourth = exception.Message;
            }
            this.ResponseWrite(model, false);
        }
    }
}
