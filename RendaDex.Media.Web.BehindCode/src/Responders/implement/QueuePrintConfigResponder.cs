/*
 * Serves the queueprintconfig requests. Process reads the action parameter and dispatches to one
 * handler. That handler gets QueuePrintConfigService from ServiceManager, calls it, and writes a
 * ResponseModel: First holds the success flag, Second the payload and Fourth the exception
 * message. Print-config content travels to the client as JSON but is stored as XML. Save converts
 * it with JsonToXml, and GetJSONByID converts it back with XmlToJson; the two Parse overloads
 * recurse through objects and elements, mapping array keys to element names by dropping or adding
 * a trailing s. Upload turns a posted image into a 1-bit BMP and returns it as Base64, removing
 * its temporary files afterwards.
 */
using Newtonsoft.Json.Linq;
using FileHelper = RendaDex.Media.Constant.FileHelper;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Serialization;
using RendaDex.Media.Service;
using RendaDex.Media.Web.BehindCode.Models;
using Queue.Helper;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Web;
using System.Xml;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    /// <summary>
    /// queueprintconfig表 接收数据响应类
    /// </summary>
    public class QueuePrintConfigResponder : BaseResponder, IResponder
    
    {
        /// <summary>
        /// 接收请求的别名
        /// </summary>
        public string ID { get { return "queueprintconfig"; } }

        /// <summary>
        /// 处理处理方法
        /// 实际上会在其中判断action 动态调用方法
        /// </summary>
        public void Process()
    {
        //获得请求对象 response 对象
        HttpRequest request = HttpContext.Current.Request;
        HttpResponse response = HttpContext.Current.Response;

        //获得参数 action
        string action = request.Params["action"].ToLower();

        //判断action
        switch (action)
        {
            case "findall":
                FindAll(request, response);
                break;
            case "findallsimple":
                FindAllSimple(request, response);
                break;
            case "getbyid":
                GetByID(request, response);
                break;
            case "getenabled":
                GetEnabled(request, response);
                break;
            case "getjsonbyid":
                GetJSONByID(request, response);
                break;
            case "delete":
                Delete(request, response);
                break;
            case "enabled":
                Enabled(request, response);
                break;
            case "save":
                Save(request, response);
                break;
            case "upload":
                Upload(request, response);
                break;
        }
    }
    /// <summary>
    /// 返回所有
    /// </summary>
    /// <param name="request"></param>
    /// <param name="response"></param>
    private void FindAll(HttpRequest request, HttpResponse response)
    {
        ResponseModel rm = new ResponseModel();
        try
        {
            // 创建iscconfigservice
            QueuePrintConfigService iscconfigServie = ServiceManager.GetByType(typeof(QueuePrintConfigService)) as QueuePrintConfigService;

            // 获得 返回所有的iscconfig
            var list = iscconfigServie.FindAll();

            // 设置返回 对象
            rm.First = true;
            rm.Second = list;
        }
        catch (Exception ex)
        {
            rm.First = false;
            rm.Fourth = ex.Message;
        }

        // The ResponseModel is written whether the service call succeeded or threw, so the client
        // always receives a reply carrying First.
        ResponseWrite(rm,false);
    }

    /// <summary>
    /// Same flow as FindAll, but it calls FindAllSimple on the service.
    /// </summary>
    private void FindAllSimple(HttpRequest request, HttpResponse response)
    {
        ResponseModel rm = new ResponseModel();
        try
        {
            // 创建iscconfigservice
            QueuePrintConfigService iscconfigServie = ServiceManager.GetByType(typeof(QueuePrintConfigService)) as QueuePrintConfigService;

            // 获得 返回所有的iscconfig
            var list = iscconfigServie.FindAllSimple();

            // 设置返回 对象
            rm.First = true;
            rm.Second = list;
        }
        catch (Exception ex)
        {
            rm.First = false;
            rm.Fourth = ex.Message;
        }

        ResponseWrite(rm,false);
    }

    private void GetByID(HttpRequest request, HttpResponse response)
    {
        ResponseModel rm = new ResponseModel();
        try
        {
            string id = request.Params["id"];
            // A missing or blank id is answered at once with First false and no service call. The
            // early return keeps the final ResponseWrite from sending a second reply.
            if (string.IsNullOrWhiteSpace(id))
            {
                rm.First = false;
                rm.Fourth = "id is empty";
                ResponseWrite(rm,false);
                return;
            }
            // 创建iscconfigservice
            QueuePrintConfigService iscconfigServie = ServiceManager.GetByType(typeof(QueuePrintConfigService)) as QueuePrintConfigService;

            var model = iscconfigServie.GetByID(id);

            // 设置返回 对象
            rm.First = true;
            rm.Second = model;
        }
        catch (Exception ex)
        {
            rm.First = false;
            rm.Fourth = ex.Message;
        }
        ResponseWrite(rm,false);
    }

    /// <summary>
    /// Takes no request parameters and returns whatever the service reports from GetEnabled.
    /// </summary>
    private void GetEnabled(HttpRequest request, HttpResponse response)
    {
        ResponseModel rm = new ResponseModel();
        try
        {
            // 创建iscconfigservice
            QueuePrintConfigService iscconfigServie = ServiceManager.GetByType(typeof(QueuePrintConfigService)) as QueuePrintConfigService;

            var model = iscconfigServie.GetEnabled();

            // 设置返回 对象
            rm.First = true;
            rm.Second = model;
        }
        catch (Exception ex)
        {
            rm.First = false;
            rm.Fourth = ex.Message;
        }

        ResponseWrite(rm,false);
    }

    /// <summary>
    /// 返回询队打印json
    /// </summary>
    /// <param name="request"></param>
    /// <param name="response"></param>
    private void GetJSONByID(HttpRequest request, HttpResponse response)
    {
        ResponseModel rm = new ResponseModel();

        try
        {
            // Unlike GetByID, the id is not checked here. If the service returns null, the reply
            // still has First true with a null Second.
            string id = request.Params["id"];

            // 创建iscconfigservice
            QueuePrintConfigService iscconfigServie = ServiceManager.GetByType(typeof(QueuePrintConfigService)) as QueuePrintConfigService;

            var model = iscconfigServie.GetByID(id);
            if (model != null)
            {
                // Stored content is XML and is converted so the client gets JSON, e.g. <element
                // a="1"><row b="true"/></element> becomes {"a":"1","rows":[{"b":"true"}]}, with
                // every attribute value coming back as a string.
                model.Content = XmlToJson(model.Content);
            }

            // 设置返回 对象
            rm.First = true;
            rm.Second = model;
        }
        catch (Exception ex)
        {
            rm.First = false;
            rm.Fourth = ex.Message;
        }
        ResponseWrite(rm, false);
    }

    /// <summary>
    /// 删除式询队配置
    /// </summary>
    /// <param name="request"></param>
    /// <param name="response"></param>
    private void Delete(HttpRequest request, HttpResponse response)
    {
        string ids = request.Params["ids"];
        ResponseModel rm = new ResponseModel();

        try
        {
            // ids must be a JSON array of strings such as ["a","b"]. Malformed JSON throws and is
            // reported through Fourth.
            List<string> idList = JsonHelper.DeserializeObject<List<string>>(ids);

            // 创建iscconfigservice
            QueuePrintConfigService iscconfigServie = ServiceManager.GetByType(typeof(QueuePrintConfigService)) as QueuePrintConfigService;

            iscconfigServie.DeleteByID(idList);

            // 设置返回 对象
            rm.First = true;
        }
        catch (Exception ex)
        {
            rm.First = false;
            rm.Fourth = ex.Message;
        }
        ResponseWrite(rm, false);
    }


    /// <summary>
    /// 启用一个询队打印设置
    /// </summary>
    /// <param name="request"></param>
    /// <param name="response"></param>
    private void Enabled(HttpRequest request, HttpResponse response)
    {
        ResponseModel rm = new ResponseModel();
        string id = request.Params["id"];

        // The blank-id check runs before the try, so it is answered without touching the service.
        if (string.IsNullOrWhiteSpace(id))
        {
            rm.First = false;
            rm.Fourth = "id is empty";
            ResponseWrite(rm, false);
            return;
        }

        try
        {
            // 创建iscconfigservice
            QueuePrintConfigService iscconfigServie = ServiceManager.GetByType(typeof(QueuePrintConfigService)) as QueuePrintConfigService;

            iscconfigServie.Enabled(id);

            // 设置返回 对象
            rm.First = true;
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
        string data = request.Params["data"];

        ResponseModel rm = new ResponseModel();
        try
        {
            queueprintconfig model = JsonHelper.DeserializeObject<queueprintconfig>(data);

                    // Content arrives as JSON text and is stored as XML, the inverse of the
                    // conversion in GetJSONByID. Content that is not a JSON object throws from
                    // JObject.Parse and ends up in Fourth.
                    model.Content = JsonToXml(model.Content);
                    // 创建iscconfigservice
                    QueuePrintConfigService iscconfigServie = ServiceManager.GetByType(typeof(QueuePrintConfigService)) as QueuePrintConfigService;

                    string errMsg = null;
            bool success = iscconfigServie.Save(model, out errMsg);

            // 设置返回 对象
            rm.First = success;
            // errMsg from the service is returned in Second whether or not Save reported success.
            rm.Second = errMsg;
        }
        catch (Exception ex)
        {
            rm.First = false;
            rm.Fourth = ex.Message;
        }
        ResponseWrite(rm, false);
    }
    /// <summary>
    /// 上传文件
    /// </summary>
    /// <param name="request"></param>
    /// <param name="response"></param>
    private void Upload(HttpRequest request, HttpResponse response)
    {
        // 设置文件目录
        string path = @"/opt/temp";
        // 创建文件管理器
        ResourceService strService = ServiceManager.GetByType(typeof(ResourceService)) as ResourceService;

        bool auth = false;
        string imgBase64 = string.Empty;
        if (!auth)
        {
            List<string> suffix = new List<string>();
            string fn = null;

            try
            {
                // With no posted file the method skips to the end and reports success with an
                // empty Base64 string.
                if (request.Files.Count > 0)
                {

                    HttpPostedFile file = request.Files[0];

                    // 65535 * 100 is 6,553,500 bytes. The declared length is checked before
                    // saving, and the saved file's real length is checked again below.
                    if (file.ContentLength > 65535 * 100)
                    {
                        ResponseWrite(new Tuple<bool, string>(false, "can't exceed to be greater than 64kb"));
                        return;
                    }

                    string name = Path.GetFileName(file.FileName);
                    // The stored name is a fresh ID plus .tmp, so the client's file name never
                    // reaches the disk path.
                    name = IDHelper.NewID().ToString() + ".tmp";
                    string vpath = path + "/" + name;

                    // MapPath resolves the fixed path against the application, and the upload is
                    // written there.
                    string spath = HttpContext.Current.Request.MapPath(path);
                    fn = Path.Combine(spath, name);

                    file.SaveAs(fn);

                    FileInfo fileInfo = new FileInfo(fn);

                    if (fileInfo.Length > 65535 * 100)
                    {
                        FileHelper.DeleteFile(fn);
                        ResponseWrite(new Tuple<bool, string>(false, "can't exceed to be greater than 64kb"));
                        return;
                    }

                   
                    string newfn = "";

                    // new Bitmap throws if the saved file is not a readable image; the catch below
                    // then deletes the temporary upload.
                    using (Bitmap sourceBitmap = new Bitmap(fn))
                    {
                        using (Bitmap bitmap = BitmapTo1Bpp(sourceBitmap))
                        {
                          
                            // Path.GetExtension(name) is .tmp here, so the converted file also
                            // gets a .tmp name although its content is written as BMP.
                            newfn = Path.Combine(spath, (IDHelper.NewID().ToString() + Path.GetExtension(name)));
                            bitmap.Save(newfn, ImageFormat.Bmp);
                        }
                    }

                    // The BMP bytes are read back and Base64-encoded before both temporary files
                    // are deleted.
                    imgBase64 = Convert.ToBase64String(System.IO.File.ReadAllBytes(newfn));

                    FileHelper.DeleteFile(fn);
                    FileHelper.DeleteFile(newfn);
                }

            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                if (fn != null && File.Exists(fn))
                    FileHelper.DeleteFile(fn);

                // Failures are logged with nlog and reported to the client only as UploadFailed.
                ResponseWrite(new Tuple<bool, string>(false, "UploadFailed"));
                return;
            }

        }
        ResponseWrite(new Tuple<bool, string>(true, imgBase64));

    }

        /// <summary>
        /// Thresholds each pixel on its HSL brightness: 0.5 or more sets the bit to palette index
        /// 1, and anything darker leaves index 0. Pixels are packed eight per byte, most
        /// significant bit first, so x = 10 goes to byte 1 with mask 0x80 &gt;&gt; 2 = 0x20. The
        /// caller owns the returned bitmap and must dispose it, as Upload does with using.
        /// </summary>
        public static Bitmap BitmapTo1Bpp(Bitmap img)
        {
            int w = img.Width;
            int h = img.Height;
            Bitmap bmp = new Bitmap(w, h, PixelFormat.Format1bppIndexed);
            BitmapData data = bmp.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadWrite, PixelFormat.Format1bppIndexed);
            for (int y = 0; y < h; y++)
            {

                // A row needs (w + 7) / 8 bytes, rounded up; w = 10 gives 2.
                byte[] scan = new byte[(w + 7) / 8];
                for (int x = 0; x < w; x++)
                {


                    if (img.GetPixel(x, y).GetBrightness() >= 0.5) scan[x / 8] |= (byte)(0x80 >> (x % 8));
                }
                // Rows in the locked buffer are Stride bytes apart, and Stride is padded to a
                // multiple of four. Each row is therefore copied to Scan0 + Stride * y, writing
                // only the scan bytes; for w = 10 that is 2 of 4 bytes.
                Marshal.Copy(scan, 0, (IntPtr)(data.Scan0.ToInt64() + data.Stride * y), scan.Length);
            }
            // UnlockBits commits the written rows into the bitmap before it is returned.
            bmp.UnlockBits(data);
            return bmp;
        }

        private string JsonToXml(string json)
        {
            // The JSON must be an object. Its top-level properties land on a fixed root element
            // named element, and the returned string is that root's OuterXml, with no XML
            // declaration.
            JObject jobject = JObject.Parse(json);
            XmlDocument document = new XmlDocument();
            XmlNode root = document.CreateElement("element");
            document.AppendChild(root);
            Parse(jobject, root, document);
            return root.OuterXml;
        }

        private void Parse(JObject jobject, XmlNode node, XmlDocument doc)
        {
            foreach (var key in jobject)
            {
                if (key.Value is JValue)
                {
                    // Scalars become attributes on the current node, keyed by the property name.
                    XmlAttribute attr = doc.CreateAttribute(key.Key);
                    attr.Value = key.Value.ToString();
                    // Booleans are lowercased, so True becomes true, matching XML convention.
                    if (key.Value.Type == JTokenType.Boolean)
                        attr.Value = key.Value.ToString().ToLower();
                    node.Attributes.Append(attr);
                }
                else if (key.Value is JArray)
                {
                    string nodeName = key.Key;
                    // The element name is the key minus its last character, so an array under rows
                    // becomes a sequence of row elements; XmlToJson adds the s back. A key of
                    // length zero would make Substring throw.
                    nodeName = nodeName.Substring(0, nodeName.Length - 1);
                    JArray array = key.Value as JArray;
                    for (int i = 0; i < array.Count; i++)
                    {
                        XmlNode arrayNode = doc.CreateElement(nodeName);
                        node.AppendChild(arrayNode);
                        // Each array item is reparsed as an object, so arrays must hold objects; a
                        // scalar item throws. Properties that are nested objects rather than
                        // arrays match neither branch and produce nothing in the XML.
                        JObject arrayItem = JObject.Parse(array[i].ToString());
                        Parse(arrayItem, arrayNode, doc);
                    }
                }
            }
        }

        private string XmlToJson(string xml)
        {
            XmlDocument document = new XmlDocument();
            // With XmlResolver null, LoadXml does not resolve external entities or DTD references.
            document.XmlResolver = null;
            document.LoadXml(xml);
            JObject jobject = new JObject();
            // Only document.FirstChild is converted, so the stored XML is expected to start with
            // its root element. The root's own name is not kept in the JSON.
            Parse(document.FirstChild, jobject);
            return jobject.ToString();
        }

        private void Parse(XmlNode node, JObject jobject)
        {
            //Parse Attribute
            for (int i = 0; i < node.Attributes.Count; i++)
            {
                XmlAttribute attr = node.Attributes[i];
                // Every attribute value is written as a JSON string, whatever type it had before
                // JsonToXml.
                jobject[attr.Name] = attr.Value;
            }

            //Parse Child Node
            for (int i = 0; i < node.ChildNodes.Count; i++)
            {
                XmlNode child = node.ChildNodes[i];
                // Children with the same name are gathered into one array under the name plus s,
                // e.g. two row elements become rows with two objects. This matches the suffix
                // JsonToXml removes.
                string nodeName = child.Name + "s";
                JArray array = jobject[nodeName] as JArray;
                if (array == null)
                {
                    array = new JArray();
                    jobject[nodeName] = array;
                }

                JObject item = new JObject();
                Parse(child, item);
                array.Add(item);
            }
        }
    }
}
