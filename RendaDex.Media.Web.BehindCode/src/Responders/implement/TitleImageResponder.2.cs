/*
 * Builds banner images on the fly from fixed files under /images/titleImage/sampleBrand and
 * returns them as PNG. The trimmed, lower-cased "name" parameter picks the 1200×38 module banner
 * or the 1200×125 login banner. Both methods draw a background, then a logo and artwork onto one
 * bitmap in that order, so later layers cover earlier ones. The result is encoded to memory and
 * written with private caching. Any failure, such as a missing file, is swallowed and leaves the
 * response empty.
 */
using System;
using System.Linq;
using RendaDex.Media.Model.Web;
using System.Web;
using RendaDex.Media.Web.BehindCode.Utility;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Service;
using RendaDex.Media.Constant;
using RendaDex.Media.Serialization;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    public class TitleImageResponder : BaseResponder, IResponder
    {
        public string ID
        {
            get { return "titleImage"; }
        }

        /// <summary>
        /// Overriding with an empty body means none of BaseResponder's Prepare logic runs for this
        /// responder.
        /// </summary>
        public override void Prepare()
        {

        }
        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;

            string name = request.Params.Get("name");

            if (name != null)
            {
                name = name.Trim().ToLower();
            }

            switch (name)
            {
                case "module":
                    GetModuleTitle(request, response);
                    break;
                case "login":
                    GetLoginTitle(request, response);
                    break;
            }
        }

        private void GetModuleTitle(HttpRequest request, HttpResponse response)
        {
            try
            {
                Image image = new Bitmap(1200, 38);
                Graphics g = Graphics.FromImage(image);

                // HTShadow 剪切图像的边缘数据
                ImageAttributes attrs = new ImageAttributes();
                // Where the 1200×38 source rectangle below reaches past the background file's
                // bounds, this wrap mode fills the rest with mirrored tiles instead of leaving it
                // blank.
                attrs.SetWrapMode(WrapMode.TileFlipXY);

                // 背景图片
                string path = "/images/titleImage/sampleBrand/01.jpg";
                path = request.MapPath(path);
                using (Image want = System.Drawing.Image.FromFile(path))
                {

                    g.DrawImage(want, new Rectangle(0, 0, image.Width, image.Height),
                      0, 0, image.Width, image.Height, GraphicsUnit.Pixel, attrs); // 空图片

                }

                // logo图片
                path = "/images/titleImage/sampleBrand/04.png";
                path = request.MapPath(path);
                using (Image want = System.Drawing.Image.FromFile(path))
                {

                    // The height is derived from the banner: 38 - 6 = 32, so the 80-pixel-wide
                    // logo keeps a 3-pixel margin above and below.
                    g.DrawImage(want, 50, 3, 80, image.Height - 6); // 空图片

                }

                // 眼睛
                path = "/images/titleImage/sampleBrand/03.png";
                path = request.MapPath(path);
                using (Image want = System.Drawing.Image.FromFile(path))
                {

                    // Drawn 250×24 at x 450, leaving 7 pixels above and below; the next layer uses
                    // the same height at x 1000.
                    g.DrawImage(want, 450, 7, 250, image.Height - 14); // 空图片

                }

                // 文字字样
                path = "/images/titleImage/sampleBrand/02.png";
                path = request.MapPath(path);
                using (Image want = System.Drawing.Image.FromFile(path))
                {

                    g.DrawImage(want, 1000, 7, 155, image.Height - 14); // 空图片

                }

                MemoryStream ms = new MemoryStream();

                // The bitmap is encoded before it is disposed, because the PNG bytes are read from
                // ms afterwards.
                image.Save(ms, ImageFormat.Png);

                image.Dispose();

                response.CacheControl = "private";
                response.ContentType = "image/png";
                response.OutputStream.Write(ms.ToArray(), 0, (int)ms.Length);
            }
            catch { }
        }

        private void GetLoginTitle(HttpRequest request, HttpResponse response)
        {
            try
            {
                Image image = new Bitmap(1200, 125);
                Graphics g = Graphics.FromImage(image);

                // 背景图片
                string path = "/images/titleImage/sampleBrand/01.jpg";
                path = request.MapPath(path);
                using (Image want = System.Drawing.Image.FromFile(path))
                {
                    // Lays strips across the 1200-pixel width, stepping by the source image's
                    // width and copying a 4×125 strip from its left edge each time; a 4-pixel-wide
                    // source fills the banner with 300 adjacent strips.
                    for (int i = 0; i < 1200; i += want.Width)
                    {
                        g.DrawImage(want, new Rectangle(i, 0, 4, image.Height),
                        0, 0, 4, image.Height, GraphicsUnit.Pixel);  // 空图片
                    }
                }

                // logo
                path = "/images/titleImage/sampleBrand/04.png";
                path = request.MapPath(path);
                using (Image want = System.Drawing.Image.FromFile(path))
                {

                    // The source and destination rectangles are the same size, so the logo's
                    // top-left 272×113 pixels are copied unscaled, ending at x 282, y 119.
                    g.DrawImage(want, new Rectangle(10, 6, 272, 113),
                      0, 0, 272, 113, GraphicsUnit.Pixel);  // 空图片
                }

                // 文字字样
                path = "/images/titleImage/sampleBrand/02.png";
                path = request.MapPath(path);
                using (Image want = System.Drawing.Image.FromFile(path))
                {

                    // The text artwork lands unscaled between x 600 and 1166 and between y 17 and
                    // 108.
                    g.DrawImage(want, new Rectangle(600, 17, 566, 91),
                      0, 0, 566, 91, GraphicsUnit.Pixel);  // 空图片
                }

                MemoryStream ms = new MemoryStream();

                image.Save(ms, ImageFormat.Png);

                image.Dispose();

                response.CacheControl = "private";
                response.ContentType = "image/png";
                response.OutputStream.Write(ms.ToArray(), 0, (int)ms.Length);
            }
            catch { }
        }
    }
}
