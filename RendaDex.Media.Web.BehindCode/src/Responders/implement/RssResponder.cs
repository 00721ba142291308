/*
 * Handles RSS requests: Process reads the "action" parameter and runs the matching handler only
 * when CheckPermission returns true. One handler downloads each listed feed over http or https and
 * joins the titles of its items. The other handlers pass work to RssService to add, delete,
 * update, list or look up stored entries. Every handler fills a ResponseModel with a success flag,
 * a payload in Second and any error message in Fourth, then sends it through ResponseWrite. The
 * service is fetched from ServiceManager on each call, and no state is kept between requests.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Web;
using System.Xml;
using System.Xml.XPath;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Service;
using RendaDex.Media.Web.BehindCode.Utility;
using RendaDex.Media.Serialization;
using RendaDex.Media.NetWork;
using RendaDex.Media.Constant;
using RendaDex.Media.Model.Other;
using RendaDex.Media.Model.SecondaryDB;
using NLog;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    public class RssResponder:BaseResponder,IResponder
    {
        #region Constant
        public string ID
        {
            get { return "RssResponder"; }
        }
        #endregion
        #region Method
        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            // The action is trimmed and lower-cased, so " FindAll " matches "findall"; a missing
            // or unknown action matches no case and nothing is written.
            string action = request.Params.Get("action");
            if(null != action)
			{
				action = action.Trim().ToLower();
			}
            switch (action)
            {
                case "xmldoc":
                    if (CheckPermission(CommonPermission, false)) xmldoc(request, response);
                    break;
                case "add":
                    if (CheckPermission(CommonPermission, false)) add(request, response);
                    break;
                case "delete":
                    if (CheckPermission(CommonPermission, false)) delete(request, response);
                    break;
                case "update":
                    if (CheckPermission(CommonPermission, false)) update(request, response);
                    break;
                case "findall":
                    if (CheckPermission(CommonPermission, false)) FindAll(request,response);
                    break;
                case "findbyname":
                    if (CheckPermission(CommonPermission, false)) FindByName(request,response);
                    break;
            }
        }

        private void xmldoc(HttpRequest request, HttpResponse response)// strRss逗号分隔，结尾多带一个逗号
        {
            string xmlDocAddr = request.Params.Get("strRss");
            xmlDocAddr = xmlDocAddr.Substring(0,xmlDocAddr.Length-1);
            string [] DocAddr = xmlDocAddr.Split(new char[]{','});
            ResponseModel result = new ResponseModel();
            try
            {
				System.Text.StringBuilder builder = new System.Text.StringBuilder();
                foreach(string docaddr in DocAddr)
                {
                    XmlDocument xmldoc = new XmlDocument();
                    // With no resolver and DTDs ignored, external resources named in a feed's
                    // markup are not fetched while loading.
                    xmldoc.XmlResolver = null;
                    XmlReaderSettings settings = new XmlReaderSettings();
                    settings.DtdProcessing = DtdProcessing.Ignore;
                    Uri feedUri;
                    // Only absolute http or https addresses are read; anything else throws, and
                    // the catch below reports failure for the whole request.
                    if (!Uri.TryCreate(docaddr, UriKind.Absolute, out feedUri)
                        || (feedUri.Scheme != Uri.UriSchemeHttp && feedUri.Scheme != Uri.UriSchemeHttps))
                    {
                        throw new ArgumentException("Unsupported RSS address: " + docaddr);
                    }
                    using (XmlReader reader = XmlReader.Create(feedUri.AbsoluteUri, settings))
                    {
                        xmldoc.Load(reader);
                    }
                    // GetElementsByTagName finds "item" elements at any depth, such as those
                    // inside an RSS channel element.
                    XmlNodeList xnlContent = xmldoc.GetElementsByTagName("item");
                    {
                        if (xmldoc.HasChildNodes)// 判断文档是否含有子节点
                        {
                            foreach (XmlNode xn in xnlContent)
                            {
                                if (xn.HasChildNodes)
                                {
                                    XmlNodeList xnlContents = xn.ChildNodes;
                                    foreach (XmlNode xns in xnlContents)
                                    {
                                        // The name is compared in lower case, so "Title" also
                                        // matches; each title is followed by two spaces, so items
                                        // "A" and "B" give "A  B  ".
                                        if (xns.Name.ToLower() == "title")
                                        {
                                            builder.Append(xns.InnerText);builder.Append("  ");
                                        }
                                    }
                                }    
                            }
                        }
                    }
                }
				// Success is set only after every feed has loaded; one failing feed discards the
				// titles gathered from the others and puts its message in Fourth.
				result.First = true;
				result.Second = builder.ToString();
            }
            catch (Exception e)
            {
                result.First = false;
                result.Fourth = e.Message;
            }
            ResponseWrite(result);
        }

        /// <summary>
        /// Adds the value in "data" only when selectByRssName returns false; when it returns true,
        /// Add is skipped and First is still true, so adding the same value twice reports success.
        /// </summary>
        private void add(HttpRequest request, HttpResponse response)
        {
            ResponseModel result = new ResponseModel();
            string name = request.Params.Get("data");
            RssService service = ServiceManager.GetByType(typeof(RssService)) as RssService;
            if(!service.selectByRssName(name))
            {
                result.First = service.Add(name);
            }
            else
            {
                result.First = true;
            }
            ResponseWrite(result);
        }

        /// <summary>
        /// Deletes by the value in "data" and returns the service's result in First.
        /// </summary>
        private void delete(HttpRequest request, HttpResponse response)
        {
            ResponseModel result = new ResponseModel();
            string name = request.Params.Get("data");
            string id = request.Params.Get("data1");
            RssService service = ServiceManager.GetByType(typeof(RssService)) as RssService;
            result.First = service.Delete(name);
            ResponseWrite(result);
        }
        /// <summary>
        /// Parses "data" as JSON into an RssModel and stores it; this action reports its result in
        /// Fifth rather than First, so callers must read Fifth. A parse or update error sets Fifth
        /// to false and its message in Fourth.
        /// </summary>
        public void update(HttpRequest request, HttpResponse response)
        {
            string data = request.Params.Get("data");
            ResponseModel result = new ResponseModel();
            try
            {
                var model = JsonHelper.DeserializeObject1<RssModel>(data, true);
                RssService service = ServiceManager.GetByType(typeof(RssService)) as RssService;
                result.Fifth = service.UpdateRssValue(model);
            }
            catch (Exception e)
            {
                result.Fifth = false;
                result.Fourth = e.Message;
            }
            ResponseWrite(result);
        }
        /// <summary>
        /// Returns every stored entry from LoadAll in Second, with First true; any error sets First
        /// to false and puts the message in Fourth.
        /// </summary>
        public void FindAll(HttpRequest request,HttpResponse response)
        {
            ResponseModel result = new ResponseModel();
            string data = request.Params.Get("data");
            try
            {
                RssService service = ServiceManager.GetByType(typeof(RssService)) as RssService;
                var models =  service.LoadAll();
                result.First = true;
                result.Second = models;
            }
            catch (Exception e)
            {
                result.First = false;
                result.Fourth = e.Message;
            }
            ResponseWrite(result);
        }
        /// <summary>
        /// Looks up the entry named in "data" and returns the string from FindByName in Second;
        /// errors set First to false and put the message in Fourth.
        /// </summary>
        public void FindByName(HttpRequest request,HttpResponse response)
        {
            ResponseModel result = new ResponseModel();
            string data = request.Params.Get("data");
            try
            {
                RssService service = ServiceManager.GetByType(typeof(RssService)) as RssService;
                string rssaddr =  service.FindByName(data);
                result.First = true;
                result.Second = rssaddr;
            }
            catch (Exception e)
            {
                result.First = false;
                result.Fourth = e.Message;
            }
            ResponseWrite(result);
        }
		#endregion
    }
}
