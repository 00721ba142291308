/*
 * Builds a preview image for one layout element from the request's type, width, height and JSON
 * data, puts it in the ASP.NET cache under a new GUID key, and writes that key back in a
 * ResponseModel. Process makes a transparent icon watermark (none for container-like types), then
 * a background of the same size chosen by type, then draws name or caption text and finally lays
 * the watermark over the top. Most background builders take a site-relative path from the JSON,
 * resolve it with MapPath and stretch that image over the whole bitmap. Drawing errors are logged
 * or swallowed, so a partly drawn image is still cached. Everything reads HttpContext.Current, so
 * it must run on a request thread.
 */
using System;
using System.IO;
using System.Web.Caching;
using System.Web;
using RendaDex.Media.Model.Web;
using System.Drawing;
using RendaDex.Media.Service;
using Newtonsoft.Json.Linq;
using RendaDex.Media.Web.BehindCode.Utility;
using System.Linq;
using System.Text.RegularExpressions;
using RendaDex.Media.Constant;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    /// <summary>
    /// Responder whose only entry point is Process; it keeps no state between calls, and each
    /// request builds its own bitmaps.
    /// </summary>
    public class ElementBackgroundResponder : BaseResponder, IResponder
    {
        #region IResponder Members

        public string ID
        {
            get { return "elementBackground"; }
        }

        /// <summary>
        /// Reads the four request parameters, builds the image and replies. A non-numeric size,
        /// invalid JSON or a zero size reaches the catch below as a failure reply. For example,
        /// width=0 makes the Bitmap constructor in BuildWatermark throw, because that line sits
        /// outside its try.
        /// </summary>
        public void Process()
        {
            try
            {
                HttpRequest request = HttpContext.Current.Request;
                HttpResponse response = HttpContext.Current.Response;
                // All four parameters are required; if any is missing, the method returns without
                // writing any response.
                if (null != request.Params.Get("type") && null != request.Params.Get("width") && null != request.Params.Get("height") && null != request.Params.Get("data"))
                {
                    string type = request.Params.Get("type");
                    int width = Convert.ToInt32(request.Params.Get("width"));
                    int height = Convert.ToInt32(request.Params.Get("height"));
                    string data = request.Params.Get("data");
                    JObject jobject = JObject.Parse(data);
                    // BuildWatermark returns null for container types; a using block accepts a
                    // null resource and skips Dispose.
                    using (Bitmap watermark = BuildWatermark(type, width, height))
                    {
                        using (Bitmap background = BuildBackground(watermark, type, width, height, jobject))
                        {
                            // The clone is needed because the using block disposes background,
                            // while the cached copy must outlive this request for the two-minute
                            // cache window.
                            SaveToCacheAndResponse((Bitmap)background.Clone());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failure is reported with First false and an empty Fourth. Errors raised inside
                // SaveToCacheAndResponse are handled there and never reach this catch.
                ResponseModel message = new ResponseModel();
                message.First = false;
                message.Fourth = string.Empty;
                this.ResponseWrite(message);
            }
        }

        #endregion

        /// <summary>
        /// Returns a transparent bitmap of the element's size with the type's icon in a square at
        /// the top-left. It returns null for container-like types, so BuildBackground draws no
        /// overlay for them. The square is a quarter of the smaller side: width 400 and height 200
        /// give 100, then 200/4 = 50, so 50. For qrcode the square is the full width.
        /// </summary>
        private Bitmap BuildWatermark(string type, int width, int height)
        {
            Bitmap watermark = new Bitmap(width, height);
            try
            {
                // This list mirrors the container group in BuildBackground, plus any type ending
                // in "container". "weixin" gets a container background there but is not in this
                // list, so it still gets an icon.
                if (type == "container" || 
                    type == "control" || 
                    type == "shiftinfo" || 
                    type == "currentmeetingcontainer" ||
                    type == "currentmediationcontainer" ||
                    type == "customizationmeetinglist" ||
                    type == "informationitemcontainer" ||
                    type == "bandcontainer" ||
                    type == "windowscreeninfo" ||
                    type == "throughscreenwindow" ||
                    (!string.IsNullOrWhiteSpace(type) && type.EndsWith("container")))
                {
                    return null;
                }
                HttpRequest request = HttpContext.Current.Request;
                Graphics graphic = Graphics.FromImage(watermark);
                int size = width;
                // This compare ignores case, unlike the case-sensitive switch in BuildBackground.
                if (string.Compare(type, "qrcode", true) == 0)
                {
                    size = width;
                }
                else
                {
                    size = (width / 4);
                    if (size > height / 4)
                        size = height / 4;
                }
                // The icon file name comes from the type. If that file is missing, the default
                // icon is used; if both are missing, the watermark stays fully transparent.
                string iconPath = request.MapPath("/images/program/" + type + "-48x48.png");
                if (!File.Exists(iconPath))
                    iconPath = request.MapPath("/images/program/default-48x48.png");
                if (File.Exists(iconPath))
                {
                    using (Image icon = Image.FromFile(iconPath))
                    {
                        // Stretches the whole icon, whatever its pixel size, into the size-by-size
                        // square at the origin.
                        graphic.DrawImage(
                            icon,
                            new Rectangle(0, 0, size, size),
                            0, 0, icon.Width, icon.Height,
                            GraphicsUnit.Pixel);
                    }
                }
            }
            catch (Exception ex)
            {
                // A failed icon load is only logged; the blank or partly drawn watermark is still
                // returned and overlaid.
                nlog.Error(ex);
            }
            return watermark;
        }

        /// <summary>
        /// Picks a background routine by exact, case-sensitive type, then adds name text and
        /// through-screen lines when they apply, and draws the watermark last so the icon stays on
        /// top. Types that match no case leave the new bitmap transparent. Any exception is logged,
        /// and the bitmap is returned as drawn so far.
        /// </summary>
        private Bitmap BuildBackground(Bitmap watermark, string type, int width, int height, JObject jobject)
        {
            Bitmap background = new Bitmap(width, height);
            try
            {
                switch (type)
                {
                    case "container":
                    case "control":
                    case "bandcontainer":
                    case "currentmeetingcontainer":
                    case "currentmediationcontainer":
                    case "customizationmeetinglist":
                    case "informationitemcontainer":
                    case "shiftinfo":
                    case "weixin":
                    case "throughscreenwindow":
                    case "windowscreeninfo":
                        // Container types use the top-level "background" path instead of the
                        // "items" array.
                        BuildContainerBackground(jobject, background);
                        break;
                    case "picture":
                    case "syncpicture":
                    case "ledpicture":
                    case "button":
                    case "runapk":
                    case "summary":
                    case "inkscreenpicture":
                    case "buttonevent":
                    case "taketicketbutton":
                    case "taketicketgroupbutton":
                        BuildPictureBackground(type, jobject, background);
                        break;
                    case "video":
                        BuildVideoBackground(jobject, background);
                        break;
                    case "flash":
                        BuildFlashBackground(jobject, background);
                        break;
                    case "document":
                        // Both document and pdf show the first page image from the conversion
                        // folder next to the source file.
                        BuildDocumentBackground(jobject, background);
                        break;
                    case "pdf":
                        BuildDocumentBackground(jobject, background);
                        break;
                    case "linked":
                        // Must run first: it writes the linked program's Name into
                        // jobject["name"], which the next call reads.
                        FindLinkedProgramName(jobject);
                        BuildLinkedProgramBackground(jobject, background);
                        break;
                    case "real-label":
                        BuildRealLabelBackground(jobject, background);
                        break;
                    case "real-table":
                        BuildRealTableBackground(jobject, background);
                        break;
                    default:
                        // Matches the suffix rule in BuildWatermark, so any other "...container"
                        // type also gets a container background and no icon.
                        if (!string.IsNullOrWhiteSpace(type) && type.EndsWith("container"))
                        {
                            BuildContainerBackground(jobject, background);
                        }
                        break;
                }
                if (this.IsDrawName(type))
                {
                    DrawName(jobject, background);
                }
                if (string.Compare("throughscreenitem", type, true) == 0)
                {
                    DrawThroughScreenItem(jobject, background);
                }

                // The watermark is drawn at its own size at 0,0; it has the same dimensions as
                // background, so it lines up.
                if (null != watermark)
                {
                    using (Graphics graphic = Graphics.FromImage(background))
                    {
                        graphic.DrawImage(watermark, 0, 0);
                    }
                }
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }
            return background;
        }

        /// <summary>
        /// True for text, marquee and title, ignoring case; only these types get DrawName.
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
        /// Takes ownership of the bitmap passed in and hands it to the cache instead of disposing
        /// it. The entry expires two minutes after being added, has low priority, and is keyed by a
        /// fresh GUID, so Cache.Add never collides with an existing entry. On success the reply
        /// carries First true and the key in Second.
        /// </summary>
        private void SaveToCacheAndResponse(Bitmap background)
        {
            ResponseModel message = new ResponseModel();
            string imageKey = Guid.NewGuid().ToString();
            try
            {
                if (null != background)
                {
                    using (MemoryStream memeoryStrem = new MemoryStream())
                    {
                        System.Drawing.Image img = background;
                        HttpContext.Current.Cache.Add(imageKey, img, null, DateTime.Now.AddMinutes(2), Cache.NoSlidingExpiration, CacheItemPriority.Low, null);
                    }
                    message.First = true;
                    message.Second = imageKey;
                }
            }
            catch (Exception ex)
            {
                // If caching fails, the exception message goes back in Second in place of the key.
                message.First = false;
                message.Second = ex.Message;
            }
            this.ResponseWrite(message);
        }

        /// <summary>
        /// Stretches the image at items[0].src over the whole bitmap. For example, items
        /// [{"src":"/upload/a.png"}] draws the file that MapPath resolves for /upload/a.png.
        /// </summary>
        private void BuildPictureBackground(string type, JObject jobject, Bitmap bitmap)
        {
            JToken jitems = jobject["items"];
            JArray jarrayItems = jitems as JArray;
            string path = string.Empty;
            if ((null == jarrayItems || jarrayItems.Count == 0))
            {
                // Only summary has a fallback when items is missing or empty: a default profile
                // image. Other picture types stay transparent.
                if (type != "summary")
                {
                    return;
                }

                path = "/images/program/Profile-default.png";
            }
            else
            {
                JToken jitem = jarrayItems[0];
                // A missing src becomes an empty path, and the method returns without drawing.
                path = null == jitem["src"] ? string.Empty : jitem["src"].ToString();
            }
            if (string.IsNullOrEmpty(path))
            {
                return;
            }
            HttpRequest request = HttpContext.Current.Request;
            string imagePath = request.MapPath(path);
            if (!File.Exists(imagePath))
            {
                return;
            }
            using (Image image = Image.FromFile(imagePath))
            {
              
                using (Graphics graphic = Graphics.FromImage(bitmap))
                {
                    // Source and target rectangles differ, so the image is scaled to the element
                    // size without keeping its aspect ratio.
                    graphic.DrawImage(
                        image,
                        new Rectangle(0, 0, bitmap.Width, bitmap.Height),
                        new Rectangle(0, 0, image.Width, image.Height),
                        GraphicsUnit.Pixel);
                }
            }
        }

        /// <summary>
        /// Draws the file at items[0].src directly as an image. If that file is not a format GDI+
        /// can load, Image.FromFile throws, and BuildBackground logs it.
        /// </summary>
        private void BuildFlashBackground(JObject jobject, Bitmap bitmap)
        {
            JToken jitems = jobject["items"];
            JArray jarrayItems = jitems as JArray;
            if (null == jarrayItems || jarrayItems.Count == 0)
            {
                return;
            }
            JToken jitem = jarrayItems[0];
            string path = null == jitem["src"] ? string.Empty : jitem["src"].ToString();
            if (string.IsNullOrEmpty(path))
            {
                return;
            }
            HttpRequest request = HttpContext.Current.Request;
            string videoFirstIamgePreviewPath = request.MapPath(path);
            if (!File.Exists(videoFirstIamgePreviewPath))
            {
                return;
            }
            using (Image image = Image.FromFile(videoFirstIamgePreviewPath))
            {
                using (Graphics graphic = Graphics.FromImage(bitmap))
                {
                    graphic.DrawImage(
                        image,
                        new Rectangle(0, 0, bitmap.Width, bitmap.Height),
                        new Rectangle(0, 0, image.Width, image.Height),
                        GraphicsUnit.Pixel);
                    graphic.Dispose();
                }
            }
        }

        /// <summary>
        /// Draws a preview frame stored beside the video, named by appending ".preview.jpg" to src.
        /// For example, /media/clip.mp4 becomes /media/clip.mp4.preview.jpg. With no preview file,
        /// nothing is drawn.
        /// </summary>
        private void BuildVideoBackground(JObject jobject, Bitmap bitmap)
        {
            JToken jitems = jobject["items"];
            JArray jarrayItems = jitems as JArray;
            if (null == jarrayItems || jarrayItems.Count == 0)
            {
                return;
            }
            JToken jitem = jarrayItems[0];
            string path = null == jitem["src"] ? string.Empty : jitem["src"].ToString();
            if (string.IsNullOrEmpty(path))
            {
                return;
            }
            path = path + ".preview.jpg";
            HttpRequest request = HttpContext.Current.Request;
            string videoFirstIamgePreviewPath = request.MapPath(path);
            if (!File.Exists(videoFirstIamgePreviewPath))
            {
                return;
            }
            using (Image image = Image.FromFile(videoFirstIamgePreviewPath))
            {
                using (Graphics graphic = Graphics.FromImage(bitmap))
                {
                    graphic.DrawImage(
                        image,
                        new Rectangle(0, 0, bitmap.Width, bitmap.Height),
                        new Rectangle(0, 0, image.Width, image.Height),
                        GraphicsUnit.Pixel);
                }
            }
        }

        /// <summary>
        /// Reads a single image path from the top-level "background" property and stretches it over
        /// the bitmap; a missing, empty or nonexistent path leaves the bitmap unchanged.
        /// </summary>
        private void BuildContainerBackground(JObject jobject, Bitmap bitmap)
        {
            if (null == jobject["background"])
            {
                return;
            }
            string path = null == jobject["background"] ? string.Empty : jobject["background"].ToString();
            if (string.IsNullOrEmpty(path))
            {
                return;
            }
            HttpRequest request = HttpContext.Current.Request;
            string imagePath = request.MapPath(path);
            if (!File.Exists(imagePath))
            {
                return;
            }
            using (Image image = Image.FromFile(imagePath))
            {
                using (Graphics graphic = Graphics.FromImage(bitmap))
                {
                    graphic.DrawImage(
                        image,
                        new Rectangle(0, 0, bitmap.Width, bitmap.Height),
                        new Rectangle(0, 0, image.Width, image.Height),
                        GraphicsUnit.Pixel);
                }
            }
        }

        /// <summary>
        /// Shows the first converted page of a document. The folder is src plus ".convert", e.g.
        /// /docs/a.pdf becomes /docs/a.pdf.convert.
        /// </summary>
        private void BuildDocumentBackground(JObject jobject, Bitmap bitmap)
        {
            JToken jitems = jobject["items"];
            if (null == jitems)
            {
                return;
            }
            JArray jarrayItems = jitems as JArray;
            if (null == jarrayItems || jarrayItems.Count == 0)
            {
                return;
            }
            JToken jitem = jarrayItems[0];
            string path = null == jitem["src"] ? string.Empty : jitem["src"].ToString();
            if (string.IsNullOrEmpty(path))
            {
                return;
            }
            path = path + ".convert";
            HttpRequest request = HttpContext.Current.Request;
            string documentFolder = request.MapPath(path);
            // Takes the first file in string order, so page10.png sorts before page2.png. A
            // missing folder or an empty folder throws here, and BuildBackground logs it.
            string file = Directory.GetFiles(documentFolder).OrderBy(name => name).First();
            if (!File.Exists(file))
            {
                return;
            }
            using (Image image = Image.FromFile(file))
            {
                using (Graphics graphic = Graphics.FromImage(bitmap))
                {
                    graphic.DrawImage(
                        image,
                        new Rectangle(0, 0, bitmap.Width, bitmap.Height),
                        new Rectangle(0, 0, image.Width, image.Height),
                        GraphicsUnit.Pixel);
                }
            }
        }

        /// <summary>
        /// Writes the linked program's name in white, starting below the icon square. The font is
        /// tried from 24 px down and the first size whose wrapped height fits is kept. For example,
        /// 200x100 gives size = min(50, 25) = 25, so the text must measure under 75 px tall.
        /// </summary>
        private void BuildLinkedProgramBackground(JObject jobject, Bitmap bitmap)
        {
            int size = (bitmap.Width / 4) > (bitmap.Height / 4) ? (bitmap.Height / 4) : (bitmap.Width / 4);
            string name = null == jobject["name"] ? string.Empty : jobject["name"].ToString();
            if (string.IsNullOrEmpty(name))
            {
                return;
            }
            using (Graphics graphic = Graphics.FromImage(bitmap))
            {
                Font font = null;
                for (int i = 24; i > 1; i--)
                {
                    font = new Font("@宋体", i, FontStyle.Regular, GraphicsUnit.Pixel);
                    // Wraps at the bitmap width, then checks the text height plus the icon square
                    // against the bitmap height.
                    if ((graphic.MeasureString(name, font, bitmap.Width).Height + size) < bitmap.Height)
                    {
                        break;
                    }
                    font.Dispose();
                }
                graphic.DrawString(
                    name,
                    font,
                    Brushes.White,
                    new RectangleF(0, size, bitmap.Width, bitmap.Height));
                font.Dispose();
            }
        }

        /// <summary>
        /// Looks up the program named by programId through ServiceManager and copies its Name into
        /// jobject["name"]. A missing id or an unknown program leaves jobject unchanged, and then
        /// the linked background draws nothing.
        /// </summary>
        private void FindLinkedProgramName(JObject jobject)
        {
            string id = null == jobject["programId"] ? string.Empty : jobject["programId"].ToString();
            if (string.IsNullOrEmpty(id))
            {
                return;
            }
            ProgramService programService = ServiceManager.GetByType(
                typeof(ProgramService)) as ProgramService;
            Model.DB.ProgramModel programModel = programService.FindByID(id);
            if (null == programModel)
            {
                return;
            }
            jobject["name"] = programModel.Name;
        }

        /// <summary>
        /// Draws the element's caption in the style given by items[0], on a box that starts just
        /// below the icon square. It needs a non-empty name and at least one item. A missing or
        /// unparsable style field throws, and the empty catch below skips the text without any log.
        /// </summary>
        private void DrawName(JObject jobject, Bitmap bitmap)
        {
            try
            {
                int size = (bitmap.Width / 4) > (bitmap.Height / 4) ? (bitmap.Height / 4) : (bitmap.Width / 4);
                if (null == jobject["name"])
                {
                    return;
                }
                string name = null == jobject["name"] ? string.Empty : jobject["name"].ToString();
                if (string.IsNullOrEmpty(name))
                {
                    return;
                }
                JArray items = jobject["items"] as JArray;
                if (null == items || items.Count < 1)
                {
                    return;
                }
                string content = name;
                string font = "@宋体";
                bool bold = false;
                bool italic = false;
                bool underline = false;
                bool strikeOut = false;
                int fontSize = 20;
                bool transparent = true;
                Color forecolor = Color.Red;
                Color backcolor = Color.Blue;
                // This is always true after the check above, so the defaults are replaced: the
                // drawn text is items[0].content, not name.
                if (items.Count > 0)
                {
                    content = null == items[0]["content"] ? string.Empty : items[0]["content"].ToString();
                    font = null == items[0]["font"] ? string.Empty : items[0]["font"].ToString();
                    bold = bool.Parse(items[0]["bold"].ToString());
                    italic = bool.Parse(items[0]["italic"].ToString());
                    underline = bool.Parse(items[0]["underline"].ToString());
                    strikeOut = bool.Parse(items[0]["strikeout"].ToString());
                    transparent = bool.Parse(items[0]["transparent"].ToString());
                    fontSize = int.Parse(items[0]["fontsize"].ToString());
                    // Colors arrive as integers and are turned into #RRGGBB. For example, 255
                    // becomes "ff", is padded to "#0000ff" and gives blue; 16711680 gives
                    // "#ff0000", which is red.
                    forecolor = ColorTranslator.FromHtml("#" + Convert.ToString(int.Parse(items[0]["forecolor"].ToString()), 16).PadLeft(6, '0'));
                    backcolor = ColorTranslator.FromHtml("#" + Convert.ToString(int.Parse(items[0]["backcolor"].ToString()), 16).PadLeft(6, '0'));
                }
                // These bit values equal FontStyle Bold (1), Italic (2), Underline (4) and
                // Strikeout (8), so they can be cast straight to FontStyle.
                int style = 0;
                if (bold)
                    style |= 1;
                if (italic)
                    style |= 2;
                if (underline)
                    style |= 4;
                if (strikeOut)
                    style |= 8;
                Graphics graphic = Graphics.FromImage(bitmap);
                Font durFont = null;
                SizeF tSize = default(SizeF);
                // Shrinks from the requested size until the wrapped text plus the icon square fits
                // the bitmap height, the same rule as BuildLinkedProgramBackground.
                for (int i = fontSize; i > 1; i--)
                {
                    durFont = new Font(font, i, (System.Drawing.FontStyle)style, GraphicsUnit.Pixel);
                    tSize = graphic.MeasureString(content, durFont, bitmap.Width);
                    if ((tSize.Height + size) < bitmap.Height)
                    {
                        break;
                    }
                    durFont.Dispose();
                }

                Color halfTransparent = Color.FromArgb(70, Color.Gray.R, Color.Gray.G, Color.Gray.B);
                Brush backcolorBrush = new SolidBrush(backcolor);
                // A transparent item gets a light grey box with alpha 70 behind the text instead
                // of its backcolor.
                if (transparent)
                    backcolorBrush = new SolidBrush(halfTransparent);
                Brush textBrush = new SolidBrush(forecolor);

                // The box covers only the measured text area at y = size, not the full width.
                graphic.FillRectangle(backcolorBrush, 0, size, tSize.Width, tSize.Height);
                graphic.DrawString(
                    content,
                    durFont,
                    textBrush, new RectangleF(0, size, bitmap.Width, bitmap.Height));
                durFont.Dispose();
                graphic.Dispose();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same stretch-to-fit drawing as BuildPictureBackground, using items[0].src. A missing src
        /// throws here, and the empty catch leaves the bitmap blank without any log.
        /// </summary>
        private void BuildRealLabelBackground(JObject jobject, Bitmap bitmap)
        {
            try
            {
                JToken jitems = jobject["items"];
                JArray jarrayItems = jitems as JArray;
                if (null == jarrayItems) return;
                if (jarrayItems.Count == 0) return;
                JToken jitem = jarrayItems[0];
                string path = jitem["src"].ToString();
                if (string.IsNullOrEmpty(path)) return;
                HttpRequest request = HttpContext.Current.Request;
                string imagePath = request.MapPath(path);
                if (!File.Exists(imagePath)) return;
                using (Image image = Image.FromFile(imagePath))
                {
                    using (Graphics graphic = Graphics.FromImage(bitmap))
                    {
                        graphic.DrawImage(
                            image,
                            new Rectangle(0, 0, bitmap.Width, bitmap.Height),
                            new Rectangle(0, 0, image.Width, image.Height),
                            GraphicsUnit.Pixel);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Draws the lines of a through-screen item one after another from a running cursor.
        /// propertyData holds a JSON string whose free.lines array gives each line's text, font
        /// name, style, size, color and line-break flag. Each line either moves the cursor right or
        /// starts a new row.
        /// </summary>
        private void DrawThroughScreenItem(JObject jobject, Bitmap bitmap)
        {
            try
            {
                int lineheight = bitmap.Width / 4 > bitmap.Height / 4 ? bitmap.Height / 4 : bitmap.Width / 4;
                string text = jobject["propertyData"].ToString();
                if (jobject["propertyData"] == null)
                { return; }
                JObject jobj = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(text);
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
                    // Only one style is applied per line; bold is checked first, so a value such
                    // as "bold italic" gets no style.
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
                            // Uses the same fit rule as DrawName: each line shrinks until its
                            // wrapped height plus a quarter of the smaller side fits in the
                            // bitmap.
                            if (size.Height + lineheight < bitmap.Height)
                            {
                                break;
                            }
                            font.Dispose();
                        }
                        // Alpha 0 makes this fill invisible, so each line is drawn over whatever
                        // is already there.
                        Color bgColor = Color.FromArgb(0, Color.Gray.R, Color.Gray.G, Color.Gray.B);
                        Brush backgroundBrush = new SolidBrush(bgColor);
                        // fontColor is an HTML color string such as "#ff0000" or a color name, not
                        // the integer form used by DrawName.
                        Color c = ColorTranslator.FromHtml(fontColor);
                        Color fColor = Color.FromArgb(c.A, c.R, c.G, c.B);
                        Brush forecolorBrush = new SolidBrush(fColor);
                        //bg 背景色随字体高度
                        graphics.FillRectangle(backgroundBrush, oldx, oldy, size.Width, size.Height);
                        graphics.DrawString(content, font, forecolorBrush, new RectangleF(oldx, oldy, bitmap.Width, bitmap.Height));
                        // Measured again without a wrap width; this unwrapped size drives the
                        // cursor movement below.
                        SizeF frameSize = graphics.MeasureString(content, font);
                        font.Dispose();
                        graphics.Dispose();

                        // maxHeight is never reset, so each new row moves down by the tallest line
                        // seen so far, minus 5. For example, a 20-px line followed by a 24-px line
                        // with a break puts the next row at y = 19.
                        maxHeight = Math.Max(maxHeight, frameSize.Height);
                        if (hasLineBreak.ToLower() == "true")
                        {
                            oldx = 0;
                            oldy += (maxHeight - 5); //偏移
                        }
                        else
                        {
                            // Without a break, the next line starts at this line's width minus 5
                            // px. For example, an 80-px-wide line moves x to 75.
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
        /// Draws an empty grid sized to match an HTML table in "content". It counts literal
        /// "&lt;tr&gt;" and "&lt;td&gt;" tags, so tags with attributes such as &lt;td class="x"&gt;
        /// are not counted. For example, 3 rows and 12 cells give 4 columns.
        /// </summary>
        private void BuildRealTableBackground(JObject jobject, Bitmap bitmap)
        {
            try
            {
                if (null == jobject || null == jobject["content"] || null == bitmap) return;
                string content = jobject["content"].ToString();
                Regex colRegex = new Regex("<td>");
                Regex rowRegex = new Regex("<tr>");
                MatchCollection matchcCol = colRegex.Matches(content);
                MatchCollection matchcRow = rowRegex.Matches(content);
                int nCol = 0;
                int nRow = 0;
                if (matchcCol.Count > 0 && matchcRow.Count > 0)
                {
                    nRow = matchcRow.Count;
                    // Integer division: 3 rows and 10 cells give 3 columns, and the remainder is
                    // dropped.
                    nCol = matchcCol.Count / nRow;
                    int fontSize = 9;
                    Font myFont = new Font("Symbol", fontSize);
                    Point startP;
                    Point endP;
                    Pen backGroundpen = System.Drawing.Pens.Gray;
                    Pen gridRowPen = System.Drawing.Pens.Black;
                    Pen gridColPen = System.Drawing.Pens.Black;
                    Pen tableBorderPen = backGroundpen;
                    Brush brush = System.Drawing.Brushes.Firebrick;
                    SolidBrush bgbrush = new SolidBrush(Color.FromArgb(142, 229, 238));
                    // stepX is the row spacing (vertical) and stepY the column spacing
                    // (horizontal). The size inside the 2-px margin is divided with integers, so a
                    // height of 104 and 3 rows give 33.
                    double stepX = Math.Floor((double)((bitmap.Height - 4) / (nRow)));
                    double stepY = Math.Floor((double)((bitmap.Width - 4) / nCol));


                    Graphics graph = Graphics.FromImage(bitmap);
                    using (Pen pen = new Pen(bgbrush))
                    {
                        // The outer border uses the light cyan color, inset 2 px on every side; it
                        // also forms the right edge, which the column loop never draws.
                        graph.DrawRectangle(pen, 2, 2, bitmap.Width - 4, bitmap.Height - 4);
                    }
                    // Draws nRow + 1 horizontal lines so the grid has both a top and a bottom
                    // rule; columns get only nCol lines, starting at the left margin.
                    for (int i = 0; i <= nRow; i++)
                    {
                        startP = new Point(2, 2 + (int)(stepX * i));
                        endP = new Point(bitmap.Width - 2, 2 + (int)(stepX * i));
                        graph.DrawLine(Pens.Red, startP, endP);
                    }

                    for (int i = 0; i < nCol; i++)
                    {
                        startP = new Point(2 + (int)(stepY * i), 2);
                        endP = new Point(2 + (int)(stepY * i), bitmap.Height - 2);
                        graph.DrawLine(Pens.Red, startP, endP);
                    }
                    graph.Dispose();
                }
            }
            catch (System.Exception ex)
            { nlog.Error(ex); }
        }
    }
}
