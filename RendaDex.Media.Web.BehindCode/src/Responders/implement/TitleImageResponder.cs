/*
 * Renders title banners as PNG images on each request. Process picks the "module" or "login"
 * layout from the name parameter, not from action. Each handler layers images from
 * /images/titleImage/meltaTo onto a new bitmap, mapping each file to a disk path, drawing it at
 * fixed pixel positions and disposing it right after drawing. The finished bitmap is encoded into
 * a memory stream and written straight to the output stream under a private cache header. The
 * empty catch swallows every failure, so the response then gets no image bytes from these
 * handlers.
 */
using System;
using System.Web;
using System.Web.SessionState;
using Newtonsoft.Json.Linq;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Serialization;
using RendaDex.Media.Constant;
using RendaDex.Media.Service;
using RendaDex.Media.Web.BehindCode.Utility;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    public class TitleImageResponder : BaseResponder, IResponder
    {
        public string ID
        {
            get { return "titleImage"; }
        }

        /// <summary>
        /// The empty override means whatever BaseResponder.Prepare does is skipped for this
        /// responder.
        /// </summary>
        public override void Prepare()
        {
        }

        public void Process()
        {
            var request = HttpContext.Current.Request;
            var response = HttpContext.Current.Response;

            var action = request.Params.Get("name");
            if (null != action)
            {
                action = action.Trim().ToLower();
            }

            switch (action)
            {
                case "module":
                    if (CheckPermission(this.CommonPermission, true))
                        GetModuleTitle(request, response);
                    break;
                case "login":
                    if (CheckPermission(this.CommonPermission, true))
                        GetLoginTitle(request, response);
                    break;
                default:
                    break;
            }
        }

        private void GetModuleTitle(HttpRequest request, HttpResponse response)
        {
            try
            {
                Image image = new Bitmap(1200, 38);
                Graphics graphics = Graphics.FromImage(image);

                ImageAttributes attribute = new ImageAttributes();
                // With TileFlipXY, where the 1200×38 source rectangle read from 01.jpg extends
                // past the file's own size, the area is filled with mirrored copies of the image.
                attribute.SetWrapMode(System.Drawing.Drawing2D.WrapMode.TileFlipXY);

                string path = "/images/titleImage/meltaTo/01.jpg";
                path = request.MapPath(path);
                Image temp = Image.FromFile(path);
                graphics.DrawImage(temp, new Rectangle(0, 0, image.Width, image.Height), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, attribute);
                temp.Dispose();

                path = "/images/titleImage/meltaTo/04.png";
                path = request.MapPath(path);
                temp = Image.FromFile(path);
                // The overlays keep a margin inside the 38-pixel height. 04.png has 3 pixels above
                // and below, so it is 38 - 6 = 32 px high at x = 50. 03.png and 02.png have 7
                // pixels, so they are 38 - 14 = 24 px high, at x = 450 and x = 1000.
                graphics.DrawImage(temp, 50, 3, 80, image.Height - 6);
                temp.Dispose();

                path = "/images/titleImage/meltaTo/03.png";
                path = request.MapPath(path);
                temp = Image.FromFile(path);
                graphics.DrawImage(temp, 450, 7, 250, image.Height - 14);
                temp.Dispose();

                path = "/images/titleImage/meltaTo/02.png";
                path = request.MapPath(path);
                temp = Image.FromFile(path);
                graphics.DrawImage(temp, 1000, 7, 155, image.Height - 14);
                temp.Dispose();

                MemoryStream stream = new MemoryStream();
                image.Save(stream, ImageFormat.Png);
                image.Dispose();
                // A private Cache-Control lets the browser cache the banner while marking it
                // unsuitable for shared caches.
                response.CacheControl = "private";
                response.ContentType = "image/png";
                response.OutputStream.Write(stream.ToArray(), 0, (int)stream.Length);
            }
            catch
            {
            }
        }

        private void GetLoginTitle(HttpRequest request, HttpResponse response)
        {
            try
            {
                Image image = new Bitmap(1200, 125);
                Graphics graphics = Graphics.FromImage(image);
                string path = "/images/titleImage/meltaTo/01.jpg";
                path = request.MapPath(path);
                Image temp = Image.FromFile(path);
                // Tiles the background across the width. The step is the source image's width, but
                // each pass copies only a 4×125 strip from its left edge. For example, a 01.jpg 4
                // pixels wide fills columns 0 to 1199 in 300 passes.
                for (int i = 0; i < 1200; i += temp.Width)
                {
                    graphics.DrawImage(temp, new Rectangle(i, 0, 4, 125), 0, 0, 4, 125, GraphicsUnit.Pixel);
                }
                temp.Dispose();

                path = "/images/titleImage/meltaTo/04.png";
                path = request.MapPath(path);
                temp = Image.FromFile(path);
                // The logo and title art are copied at their native size from their top-left
                // corners: 272×113 from 04.png at (10, 6), then 566×91 from 02.png at (600, 17).
                graphics.DrawImage(temp, new Rectangle(10, 6, 272, 113), 0, 0, 272, 113, GraphicsUnit.Pixel);
                temp.Dispose();

                path = "/images/titleImage/meltaTo/02.png";
                path = request.MapPath(path);
                temp = Image.FromFile(path);
                graphics.DrawImage(temp, new Rectangle(600, 17, 566, 91), 0, 0, 566, 91, GraphicsUnit.Pixel);
                temp.Dispose();

                MemoryStream stream = new MemoryStream();
                image.Save(stream, ImageFormat.Png);
                image.Dispose();
                response.CacheControl = "private";
                response.ContentType = "image/png";
                response.OutputStream.Write(stream.ToArray(), 0, (int)stream.Length);
            }
            catch
            {
            }
        }
    }
}
