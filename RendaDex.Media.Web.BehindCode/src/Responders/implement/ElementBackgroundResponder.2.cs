/*
 * Renders a preview image for a program element. Process reads the element "type", the pixel
 * "width" and "height", and a JSON "data" object. It draws an icon watermark and a type-specific
 * background, stores the result in the ASP.NET cache for two minutes under a new GUID, and replies
 * with that key. BuildWatermark returns null for container-like types, so they get no icon.
 * BuildBackground picks a drawing method by type, then overlays name text, through-screen lines
 * and the watermark in that order. Each helper either stretches an image file found through
 * MapPath over the bitmap or draws text sized to fit, and returns without drawing when the JSON
 * lacks what it needs.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.Filter;
using RendaDex.Media.Serialization;
using RendaDex.Media.Service;
using RendaDex.Media.Web.BehindCode.Utility;
using RendaDex.Util;
using System;
using System.Drawing;
using System.Drawing.Text;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    public class ElementBackgroundResponder : BaseResponder, IResponder
    {
        #region IResponder 成员

        public string ID
        {
            get
            {
                return "elementBackground";
            }
        }

        public void Process()
        {
            try
            {
                HttpRequest request = HttpContext.Current.Request;
                HttpResponse response = HttpContext.Current.Response;
                // All four parameters must be present; if any is missing, nothing is written at
                // all.
                if (request.Params.Get("type") != null && request.Params.Get("width") != null && request.Params.Get("height") != null && request.Params.Get("data") != null)
                {
                    string type = request.Params.Get("type");
                    int width = Convert.ToInt32(request.Params.Get("width"));
                    int height = Convert.ToInt32(request.Params.Get("height"));
                    string data = request.Params.Get("data");
                    JObject jobject = JObject.Parse(data);

                    // Both bitmaps are disposed when the using block ends, so a clone is what goes
                    // to the cache. A null watermark is allowed by the using statement and skipped
                    // when drawing.
                    using (Bitmap watermark = BuildWatermark(type, width, height))
                    using (Bitmap background = BuildBackground(watermark, type, width, height, jobject))
                    {
                        SaveToCacheAndResponse((Bitmap)background.Clone());
                    }
                }
            }
            catch
            {
                // Any exception here, such as a non-numeric width or invalid JSON, ends in a reply
                // with First = false and an empty Fourth.
                Model.Web.ResponseModel model = new Model.Web.ResponseModel();
                model.First = false;
                model.Fourth = string.Empty;
                ResponseWrite(model, false);
            }
        }

        /// <summary>
        /// 构建水印图片
        /// </summary>
        /// <param name="type"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        private Bitmap BuildWatermark(string type, int width, int height)
        {
            // A new Bitmap is 32-bit ARGB with every pixel transparent, so only the icon area
            // covers the background when this is drawn over it.
            Bitmap bitmap = new Bitmap(width, height);
            try
            {
                // The listed container types, and any type ending in "container", get no watermark
                // and return null. An empty or whitespace type is not excluded and receives the
                // default icon.
                if (!type.Equals("container") && !type.Equals("inpatientcontainer") 
                    && !type.Equals("wardstatisticsinfocontainer")  && !type.Equals("surgerycontainer")  
                    && !type.Equals("tablecontainer") 
                    && !type.Equals("wardroomcontainer") && !type.Equals("tellercontainer") 
                    && !type.Equals("evaluatecontainer") && !type.Equals("windowscreeninfo") 
                    && !type.Equals("throughscreenwindow") 
                    && (string.IsNullOrWhiteSpace(type) || !type.EndsWith("container")))
                {
                    HttpRequest request = HttpContext.Current.Request;
                    Graphics graphics = Graphics.FromImage(bitmap);
                    int size = width;
                    //注意不为qrcode时，正方形
                    if (string.Compare(type, "qrcode", true) == 0)
                    {
                        size = width;//二维码 则根据宽度屏幕
                    }
                    else
                    {
                        // The icon is a square a quarter of the smaller side: 400x200 gives
                        // min(100, 50) = 50 pixels. For "qrcode", compared ignoring case, the icon
                        // spans the full width instead.
                        size = width / 4;
                        if (size > (height / 4))
                            size = height / 4;
                    }
                    
                    //---------根据不同的程序类型---------//
                    string fileName = request.MapPath("/images/program/" + type + "-48x48.png");
                    if (!File.Exists(fileName))
                        fileName = request.MapPath("/images/program/default-48x48.png");
                    if (File.Exists(fileName))
                    {
                        using (Image image = Image.FromFile(fileName))
                        {
                            graphics.DrawImage(image, new Rectangle(0, 0, size, size), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel);
                        }
                    }
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                // Drawing errors are logged, and the bitmap is still returned with whatever was
                // drawn.
                nlog.Error(ex);
            }
            return bitmap;
        }

        /// <summary>
        /// 构建预览图
        /// </summary>
        /// <param name="type"></param>
        /// <param name="watermark"></param>
        /// <param name="jobject"></param>
        private Bitmap BuildBackground(Bitmap watermark, string type, int width, int height, JObject jobject)
        {
            // The result always has the requested size. A helper failure is logged here, and the
            // partly drawn bitmap is returned.
            Bitmap bitmap = new Bitmap(width, height);
            try
            {
                // Types neither listed nor ending in "container" get no background. For example,
                // "text" stays transparent and only gets DrawName's overlay below.
                switch (type)
                {
                    case "container":
                    case "inpatientcontainer":
                    case "wardstatisticsinfocontainer":
                    case "surgerycontainer":
                    case "wardroomcontainer":
                    case "tablecontainer":
                    case "weixin":
                    case "evaluatecontainer":
                    case "tellercontainer":
                    case "throughscreenwindow":
                    case "windowscreeninfo":
                        BuildContainerBackground(jobject, bitmap);
                        break;
                    case "picture":
                    case "syncpicture":
                    case "ledpicture":
                    case "button":
                    case "buttonevent":
                    case "runapk":
                    case "summary":
                    case "taketicketbutton":
                    case "taketicketgroupbutton":
                        BuildPictureBackground(type, jobject, bitmap);
                        break;
                    case "video":
                        BuildVideoBackground(jobject, bitmap);
                        break;
                    case "flash":
                        BuildFlashBackground(jobject, bitmap);
                        break;
                    case "real-table":
                        BuildRealTableBackground(jobject, bitmap);
                        break;
                    case "document":
                        BuildDocumentBackground(jobject, bitmap);
                        break;
                    case "linked":
                        // FindLinkedProgramName runs first because it writes the program's name
                        // into jobject["name"], which BuildLinkedProgramBackground then draws.
                        FindLinkedProgramName(jobject);
                        BuildLinkedProgramBackground(jobject, bitmap);
                        break;
                    case "real-label":
                        BuildRealLabelBackground(jobject, bitmap);
                        break;
                    default:
                        if (!string.IsNullOrWhiteSpace(type) && type.EndsWith("container"))
                        {
                            BuildContainerBackground(jobject, bitmap);
                        }
                        break;
                }
                // Text overlays are drawn after the background so they appear on top of it.
                if (IsDrawName(type))
                {
                    DrawName(jobject, bitmap);
                }
                if (string.Compare("throughscreenitem", type, true) == 0)
                {
                    DrawThroughScreenItem(jobject, bitmap);
                }
                // The watermark is drawn last, so the icon stays visible over everything. It is
                // null for container types.
                if (watermark != null)
                {
                    using (Graphics g = Graphics.FromImage(bitmap))
                    {
                        g.DrawImage(watermark, 0, 0);
                    }
                }
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }
            return bitmap;
        }

        /// <summary>
        /// Only text, marquee and title elements, compared ignoring case, receive DrawName's
        /// overlay.
        /// </summary>
        private bool IsDrawName(string type)
        {
            if (string.Compare("text", type, true) == 0 ||
            string.Compare("marquee", type, true) == 0 ||
            string.Compare("title", type, true) == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 保存到缓存并返回预览
        /// </summary>
        /// <param name="background"></param>
        private void SaveToCacheAndResponse(Bitmap background)
        {
            Model.Web.ResponseModel model = new Model.Web.ResponseModel();
            // The key is a fresh GUID string returned to the client as Second. The image is cached
            // with absolute expiry two minutes from now and low priority, so it can be read by
            // that key for at most two minutes and may be evicted sooner.
            string cached = Guid.NewGuid().ToString();
            try
            {
                if (background != null)
                {
                    using (MemoryStream memory = new MemoryStream())
                    {
                        Image image = background;
                        HttpContext.Current.Cache.Add(cached, image, null, DateTime.Now.AddMinutes(2), System.Web.Caching.Cache.NoSlidingExpiration, System.Web.Caching.CacheItemPriority.Low, null);
                    }

                    model.First = true;
                    model.Second = cached;
                }
            }
            catch (Exception ex)
            {
                model.First = false;
                // On failure the exception message is returned as Second.
                model.Second = ex.Message;
            }
            ResponseWrite(model, false);
        }

        /// <summary>
        /// 构造图片类预览图
        /// </summary>
        /// <param name="type"></param>
        /// <param name="jobject"></param>
        /// <param name="bitmap"></param>
        private void BuildPictureBackground(string type, JObject jobject, Bitmap bitmap)
        {
            // Uses the "src" of the first entry in "items" and stretches that image over the whole
            // bitmap.
            var jtoken = jobject["items"];
            var jarray = jtoken as JArray;
            string src = string.Empty;
            if (jarray == null || jarray.Count == 0)
            {
                // Only "summary" has a fallback picture when items are missing or empty; other
                // picture types stay blank.
                if (type != "summary")
                {
                    return;
                }
                else
                {
                    src = "/images/program/Profile-default.png";
                }
            }
            else
            {
                JToken item = jarray[0];
                src = item["src"] == null ? string.Empty : item["src"].ToString();
            }
            if (string.IsNullOrEmpty(src))
            {
                return;
            }
            HttpRequest request = HttpContext.Current.Request;
            string fileName = request.MapPath(src);
            if (!File.Exists(fileName))
            {
                return;
            }
            using (Image image = Image.FromFile(fileName))
            {
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    // The source is the whole image and the destination the whole bitmap, so a
                    // 100x50 image on a 400x400 bitmap is stretched 4 times horizontally and 8
                    // times vertically.
                    graphics.DrawImage(image, new Rectangle(0, 0, bitmap.Width, bitmap.Height), new Rectangle(0, 0, image.Width, image.Height), GraphicsUnit.Pixel);
                }
            }
        }

        /// <summary>
        /// 构造浏览预览图
        /// </summary>
        /// <param name="jobject"></param>
        /// <param name="bitmap"></param>
        private void BuildFlashBackground(JObject jobject, Bitmap bitmap)
        {
            // Follows the picture path without a fallback. A src file that GDI+ cannot decode
            // makes Image.FromFile throw, and BuildBackground's catch logs it.
            var jtoken = jobject["items"];
            var jarray = jtoken as JArray;
            if (jarray == null || jarray.Count == 0)
            {
                return;
            }
            JToken item = jarray[0];
            string src = item["src"] == null ? string.Empty : item["src"].ToString();
            if (string.IsNullOrEmpty(src))
            {
                return;
            }
            HttpRequest request = HttpContext.Current.Request;
            string fileName = request.MapPath(src);
            if (!File.Exists(fileName))
            {
                return;
            }
            using (Image image = Image.FromFile(fileName))
            {
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    graphics.DrawImage(image, new Rectangle(0, 0, bitmap.Width, bitmap.Height), new Rectangle(0, 0, image.Width, image.Height), GraphicsUnit.Pixel);
                    graphics.Dispose();
                }
            }
        }

        /// <summary>
        /// 构造视频预览图
        /// </summary>
        /// <param name="jobject"></param>
        /// <param name="bitmap"></param>
        private void BuildVideoBackground(JObject jobject, Bitmap bitmap)
        {
            var jtoken = jobject["items"];
            var jarray = jtoken as JArray;
            if (jarray == null || jarray.Count == 0)
            {
                return;
            }
            JToken item = jarray[0];
            string src = item["src"] == null ? string.Empty : item["src"].ToString();
            if (string.IsNullOrEmpty(src))
            {
                return;
            }
            // Videos are previewed through a sibling image named after the video plus
            // ".preview.jpg": "/media/a.mp4" maps to "/media/a.mp4.preview.jpg". Files with that
            // suffix are left out of the directory listings served by DownloadFileResponder.
            src += ".preview.jpg";
            HttpRequest request = HttpContext.Current.Request;
            string fileName = request.MapPath(src);
            if (!File.Exists(fileName))
            {
                return;
            }
            using (Image image = Image.FromFile(fileName))
            {
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    graphics.DrawImage(image, new Rectangle(0, 0, bitmap.Width, bitmap.Height), new Rectangle(0, 0, image.Width, image.Height), GraphicsUnit.Pixel);
                }
            }
        }

        /// <summary>
        /// 构造容器类预览图
        /// </summary>
        /// <param name="jobject"></param>
        /// <param name="bitmap"></param>
        private void BuildContainerBackground(JObject jobject, Bitmap bitmap)
        {
            // The container's "background" value is a site path to an image stretched over the
            // whole bitmap. A missing key or empty value leaves the bitmap transparent.
            if (jobject["background"] == null)
            {
                return;
            }
            string src = jobject["background"] == null ? string.Empty : jobject["background"].ToString();

            if (string.IsNullOrEmpty(src))
            {
                return;
            }

            HttpRequest request = HttpContext.Current.Request;
            string fileName = request.MapPath(src);
            if (!File.Exists(fileName))
            {
                return;
            }
            using (Image image = Image.FromFile(fileName))
            {
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    graphics.DrawImage(image, new Rectangle(0, 0, bitmap.Width, bitmap.Height), new Rectangle(0, 0, image.Width, image.Height), GraphicsUnit.Pixel);
                }
            }
        }

        /// <summary>
        /// 构造文档类预览图
        /// </summary>
        /// <param name="jobject"></param>
        /// <param name="bitmap"></param>
        private void BuildDocumentBackground(JObject jobject, Bitmap bitmap)
        {
            var items = jobject["items"];
            if (items == null)
            {
                return;
            }
            var itemsArray = items as JArray;
            if (itemsArray == null || itemsArray.Count == 0)
            {
                return;
            }
            JToken item = itemsArray[0];
            string src = item["src"] == null ? string.Empty : item["src"].ToString();
            if (string.IsNullOrEmpty(src))
            {
                return;
            }
            // Documents are previewed from the "<src>.convert" directory. Its files are sorted as
            // strings, so "10.png" comes before "2.png", and the first one is drawn. A missing
            // directory or an empty one throws, and BuildBackground logs it.
            src += ".convert";
            HttpRequest request = HttpContext.Current.Request;
            string fileName = request.MapPath(src);
            string file = Directory.GetFiles(fileName).OrderBy(name => name).First();
            if (!File.Exists(file))
            {
                return;
            }
            using (Image image = Image.FromFile(file))
            {
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    graphics.DrawImage(image, new Rectangle(0, 0, bitmap.Width, bitmap.Height), new Rectangle(0, 0, image.Width, image.Height), GraphicsUnit.Pixel);
                }
            }
        }

        /// <summary>
        /// 构造链接节目预览图
        /// </summary>
        /// <param name="jobject"></param>
        /// <param name="bitmap"></param>
        private void BuildLinkedProgramBackground(JObject jobject, Bitmap bitmap)
        {
            // lineheight is a quarter of the smaller side and marks where the text starts: 400x200
            // gives 50.
            int lineheight = bitmap.Width / 4 > bitmap.Height / 4 ? bitmap.Height / 4 : bitmap.Width / 4;
            string content = jobject["name"] == null ? string.Empty : jobject["name"].ToString();
            if (string.IsNullOrEmpty(content))
            {
                return;
            }
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                Font font = null;
                // Tries pixel sizes from 24 down to 2 and stops at the first whose wrapped height
                // plus lineheight is less than the bitmap height. Example: height 200, lineheight
                // 50 and text 160 pixels tall at size 24 gives 210, which does not fit, so size 23
                // is measured next.
                for (int i = 24; i > 1; i--)
                {
                    font = new Font("@宋体", i, FontStyle.Regular, GraphicsUnit.Pixel);
                    var size = graphics.MeasureString(content, font, bitmap.Width);
                    if (size.Height + lineheight < bitmap.Height)
                    {
                        break;
                    }
                    font.Dispose();
                }
                // The text is white, wraps at the bitmap width, and starts lineheight pixels down.
                graphics.DrawString(content, font, Brushes.White, new RectangleF(0, lineheight, bitmap.Width, bitmap.Height));
                font.Dispose();
            }
        }

        /// <summary>
        /// Replaces jobject["name"] with the stored name when "programId" finds a program.
        /// Otherwise any name sent by the client stays.
        /// </summary>
        private void FindLinkedProgramName(JObject jobject)
        {
            string programId = jobject["programId"] == null ? string.Empty : jobject["programId"].ToString();
            if (string.IsNullOrEmpty(programId))
            {
                return;
            }
            ProgramService programService = ServiceManager.GetByType(typeof(ProgramService)) as ProgramService;
            ProgramModel model = programService.FindByID(programId);
            if (model != null)
            {
                jobject["name"] = model.Name;
            }
        }

        /// <summary>
        /// Overlays the first item's text with its own font, style and colours, starting lineheight
        /// pixels down. It needs a non-empty "name" and at least one item, but the text drawn is
        /// the item's "content". Any missing or malformed property throws, the catch discards it,
        /// and the bitmap keeps what was drawn before.
        /// </summary>
        private void DrawName(JObject jobject, Bitmap bitmap)
        {
            try
            {
                int lineheight = bitmap.Width / 4 > bitmap.Height / 4 ? bitmap.Height / 4 : bitmap.Width / 4;
                if (jobject["name"] == null)
                { return; }
                string content = jobject["name"] == null ? string.Empty : jobject["name"].ToString();
                if (string.IsNullOrEmpty(content))
                { return; }
                var items = jobject["items"] as JArray;
                if (items == null || items.Count < 1)
                { return; }

                string text = content;
                string font = "@宋体";
                bool bold = false;
                bool italic = false;
                bool underline = false;
                bool strikeout = false;
                int fontsize = 20;
                bool transparent = true;
                Color forecolor = Color.Red;
                Color backcolor = Color.Blue;
                if (items.Count > 0)
                {
                    var item = items[0];
                    text = item["content"] == null ? string.Empty : item["content"].ToString();
                    font = item["font"] == null ? string.Empty : item["font"].ToString();
                    bold = bool.Parse(item["bold"].ToString());
                    italic = bool.Parse(item["italic"].ToString());
                    underline = bool.Parse(item["underline"].ToString());
                    strikeout = bool.Parse(item["strikeout"].ToString());
                    transparent = bool.Parse(item["transparent"].ToString());
                    fontsize = int.Parse(item["fontsize"].ToString());
                    // Colours arrive as decimal integers and become "#RRGGBB": 16711680 gives
                    // "ff0000", and 255 gives "ff", padded to "0000ff".
                    forecolor = ColorTranslator.FromHtml("#" + Convert.ToString(int.Parse(item["forecolor"].ToString()), 16).PadLeft(6, '0'));
                    backcolor = ColorTranslator.FromHtml("#" + Convert.ToString(int.Parse(item["backcolor"].ToString()), 16).PadLeft(6, '0'));
                }
                // The bits match the FontStyle flag values Bold 1, Italic 2, Underline 4 and
                // Strikeout 8, so bold with underline gives 5.
                int fontstyle = 0;
                if (bold) fontstyle |= 1;
                if (italic) fontstyle |= 2;
                if (underline) fontstyle |= 4;
                if (strikeout) fontstyle |= 8;
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    Font ftone = null;
                    SizeF size = new SizeF();
                    // Starts at the item's fontsize and shrinks one pixel at a time until the
                    // wrapped text plus lineheight fits the height.
                    for (int i = fontsize; i > 1; i--)
                    {
                        ftone = new Font(font, i, (FontStyle)fontstyle, GraphicsUnit.Pixel);
                        size = graphics.MeasureString(text, ftone, bitmap.Width);
                        if (size.Height + lineheight < bitmap.Height)
                        {
                            break;
                        }
                        ftone.Dispose();
                    }
                    Color c = Color.FromArgb(70, Color.Gray.R, Color.Gray.G, Color.Gray.B);
                    Brush backgroundBrush = new SolidBrush(backcolor);
                    // With transparent set, the band behind the text is gray at alpha 70 of 255
                    // instead of the item's backcolor.
                    if (transparent)
                        backgroundBrush = new SolidBrush(c);
                    Brush forecolorBrush = new SolidBrush(forecolor);
                    // The band covers only the measured text area, starting at lineheight.
                    graphics.FillRectangle(backgroundBrush, 0, lineheight, size.Width, size.Height);
                    graphics.DrawString(text, ftone, forecolorBrush, new RectangleF(0, lineheight, bitmap.Width, bitmap.Height));
                    ftone.Dispose();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Draws a picture from the first item's "src" in the same way as the other picture
        /// helpers. Any failure, including a missing src, is discarded without logging.
        /// </summary>
        private void BuildRealLabelBackground(JObject jobject, Bitmap bitmap)
        {
            try
            {
                var items = jobject["items"];
                var itemArray = items as JArray;
                if (itemArray == null) return;
                if (itemArray.Count == 0) return;
                JToken item = itemArray[0];
                string src = ((JValue)item["src"]).ToString();
                if (string.IsNullOrEmpty(src)) return;
                HttpRequest request = HttpContext.Current.Request;
                string fileName = request.MapPath(src);
                if (!File.Exists(fileName)) return;
                using (Image image = Image.FromFile(fileName))
                {
                    using (Graphics graphics = Graphics.FromImage(bitmap))
                    {
                        graphics.DrawImage(image, new Rectangle(0, 0, bitmap.Width, bitmap.Height), new Rectangle(0, 0, image.Width, image.Height), GraphicsUnit.Pixel);
                    }
                }
            }
            catch
            { }
        }

        /// <summary>
        /// "propertyData" holds a JSON string that is parsed again. Its "free.lines" array lists
        /// text runs, each with its own font, style, colour and hasLineBreak flag, drawn from the
        /// top-left corner onward.
        /// </summary>
        private void DrawThroughScreenItem(JObject jobject, Bitmap bitmap)
        {
            try
            {
                int lineheight = bitmap.Width / 4 > bitmap.Height / 4 ? bitmap.Height / 4 : bitmap.Width / 4;
                string text = jobject["propertyData"].ToString();
                if (jobject["propertyData"] == null)
                { return; }
                JObject jobj = (JObject)JsonConvert.DeserializeObject(text);
                JToken items = jobj["free"];
                if (jobj["free"] == null)
                { return; }
                JArray jlines = jobj["free"]["lines"] as JArray;//穿屏的项
                if (jobj["free"] == null || jlines.Count < 1)
                { return; }
                float oldy = 0;
                float maxHeight = 0;
                float oldx = 0;
                foreach (JToken jitem in jlines)
                {
                    string fontName = ((JValue)jitem["fontName"]).ToString();
                    string fontStyle = ((JValue)jitem["fontStyle"]).ToString();
                    int fontSize = Convert.ToInt32(((JValue)jitem["fontSize"]).ToString());
                    string fontColor = ((JValue)jitem["fontColor"]).ToString();
                    string content = ((JValue)jitem["text"]).ToString();
                    string hasLineBreak = ((JValue)jitem["hasLineBreak"]).ToString();
                    int fontPlainStyle = 0;
                    // At most one style applies per run: "bold", "italic" or "underline", ignoring
                    // case. Anything else is drawn regular.
                    if (fontStyle.ToLower() == "bold")
                    {
                        fontPlainStyle |= 1;
                    }
                    else if (fontStyle.ToLower() == "italic")
                    {
                        fontPlainStyle |= 2;
                    }
                    else if (fontStyle.ToLower() == "underline")
                    {
                        fontPlainStyle |= 4;
                    }
                    using (Graphics graphics = Graphics.FromImage(bitmap))
                    {
                        Font font = null;
                        SizeF size = new SizeF();
                        for (int i = fontSize; i > 1; i--)
                        {
                            font = new Font(fontName, i, (FontStyle)fontPlainStyle, GraphicsUnit.Pixel);
                            size = graphics.MeasureString(content, font, bitmap.Width);
                            if (size.Height + lineheight < bitmap.Height)
                            {
                                break;
                            }
                            font.Dispose();
                        }
                        Color bgColor = Color.FromArgb(0, Color.Gray.R, Color.Gray.G, Color.Gray.B);
                        Brush backgroundBrush = new SolidBrush(bgColor);
                        // fontColor goes through ColorTranslator.FromHtml, which takes forms such
                        // as "#00ff00" or a named colour.
                        Color c = ColorTranslator.FromHtml(fontColor);
                        Color fColor = Color.FromArgb(c.A, c.R, c.G, c.B);
                        Brush forecolorBrush = new SolidBrush(fColor);
                        //bg 背景色随字体高度
                        graphics.FillRectangle(backgroundBrush, oldx, oldy, size.Width, size.Height);
                        graphics.DrawString(content, font, forecolorBrush, new RectangleF(oldx, oldy, bitmap.Width, bitmap.Height));
                        SizeF frameSize = graphics.MeasureString(content, font);
                        font.Dispose();
                        graphics.Dispose();

                        // maxHeight keeps the tallest run measured so far. A run with hasLineBreak
                        // sends the next run to x 0 and down by maxHeight minus 5; otherwise the
                        // next run starts this run's width minus 5 to the right. Example: runs of
                        // 80x30 then 60x40 put the second at x 75, and a break after it moves down
                        // to y 35.
                        maxHeight = Math.Max(maxHeight, frameSize.Height);
                        if (hasLineBreak.ToLower() == "true")
                        {
                            oldx = 0;
                            oldy += (maxHeight - 5); //偏移
                        }
                        else
                        {
                            oldx += (frameSize.Width - 5);//偏移
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Draws an empty grid sized from the HTML in "content". Rows are counted by "&lt;tr&gt;",
        /// and columns are the "&lt;td&gt;" count divided by rows, so 3 rows and 12 cells give 4
        /// columns. Only these exact lowercase tags without attributes are counted.
        /// </summary>
        private void BuildRealTableBackground(JObject jobject, Bitmap bitmap)
        {
            try
            {
                if (jobject == null || jobject["content"] == null)
                {
                    return;
                }

                if (bitmap == null)
                    return;

                string contentText = ((JValue)jobject["content"]).ToString();

                Regex tdRegex = new Regex("<td>");
                Regex tdRegex2 = new Regex("<tr>");

                MatchCollection colMatch = tdRegex.Matches(contentText);
                MatchCollection rowMatch = tdRegex2.Matches(contentText);

                int columnCount = 0;
                int rowCount = 0;
                // When either tag count is zero, nothing is drawn.
                if (colMatch.Count > 0 && rowMatch.Count > 0)
                {
                    rowCount = rowMatch.Count;
                    columnCount = colMatch.Count / rowCount;

                    int fontSize = 9;
                    Font font = new Font("Symbol", fontSize);

                    Point pt1;
                    Point pt2;

                    Pen penGray = Pens.Gray;
                    Pen penRed = Pens.Black;
                    Pen penBlack = Pens.Black;
                    Pen penBlue = penGray;

                    Brush blackBrush = Brushes.Firebrick;

                    //绘制背景颜色
                    SolidBrush myBrush = new SolidBrush(Color.FromArgb(142, 229, 238));

                    // Cell sizes are the inner area, the bitmap less a 2-pixel margin on each
                    // side, divided evenly and floored: height 200 with 3 rows gives floor(196 /
                    // 3) = 65.
                    double rHeight = Math.Floor((((double)bitmap.Height) - 4) / (double)(rowCount));
                    double rWidth = Math.Floor((((double)bitmap.Width) - 4) / (double)columnCount);

                    using (Graphics graphics = Graphics.FromImage(bitmap))
                    {
                        //______________绘制方格______________//
                        using (Pen pen = new Pen(myBrush))
                        {
                            // The outer frame is inset 2 pixels, and it also forms the right edge,
                            // since the vertical lines below stop before it.
                            graphics.DrawRectangle(pen, 2, 2, bitmap.Width - 4, bitmap.Height - 4);
                        }


                        // Draws rowCount + 1 horizontal lines, covering the top and bottom edges.
                        // Vertical lines are drawn for c from 0 to columnCount - 1.
                        for (int r = 0; r <= rowCount; r++)
                        {
                            pt1 = new Point(2, 2 + (int)(rHeight * r));
                            pt2 = new Point(bitmap.Width - 2, 2 + (int)(rHeight * r));
                            graphics.DrawLine(Pens.Red, pt1, pt2);
                        }

                        for (int c = 0; c < columnCount; c++)
                        {
                            pt1 = new Point(2 + (int)(rWidth * c), 2);
                            pt2 = new Point(2 + (int)(rWidth * c), bitmap.Height - 2);
                            graphics.DrawLine(Pens.Red, pt1, pt2);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }
        }
        #endregion
    }
}
