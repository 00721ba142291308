/*
 * Renders request text into a PNG of the requested pixel size and writes it as the response body.
 * Process lets only the "text" action through, and only after the common permission check;
 * GenerateTextPreview then reads the text, width and height request parameters.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Web;

using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Web.BehindCode.Utility;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    public class PreviewResponder : BaseResponder, IResponder
    {
        public string ID
        {
            get { return "preview"; }
        }

        public void Process()
        {
            var request = System.Web.HttpContext.Current.Request;
            var response = System.Web.HttpContext.Current.Response;
            // A missing action parameter makes ToLower throw here, and an unrecognised action
            // matches no case, so no handler runs.
            string action = request.Params.Get("action").ToLower();
            switch (action)
            {
                case "text":
                    {
                        if (CheckPermission(CommonPermission, true))
                        {
                            GenerateTextPreview(request, response);
                        }
                        break;
                    }
            }
        }

        private void GenerateTextPreview(System.Web.HttpRequest request, System.Web.HttpResponse response)
        {
            string text = request.Params.Get("text");
            // Sizes are parsed as doubles and then truncated, so "120.7" gives 120. A non-numeric
            // value throws, and so does a zero size once the Bitmap is built; nothing here catches
            // either.
            int width = (int)double.Parse(request.Params.Get("width"));
            int height = (int)double.Parse(request.Params.Get("height"));
            // The font's pixel size is half the image height, so height 40 gives 20-pixel glyphs.
            // DrawString wraps the text inside the full width-by-height rectangle.
            using (Bitmap image = new Bitmap(width, height))
            using (Graphics graphics = Graphics.FromImage(image))
            using (Font font = new Font("宋体", height / 2f, FontStyle.Regular, GraphicsUnit.Pixel))
            using (MemoryStream stream = new MemoryStream())
            {
                graphics.DrawString(text, font, Brushes.Black, new RectangleF(0, 0, width, height));
                image.Save(stream, ImageFormat.Png);
                response.ContentType = "image/png";
                response.OutputStream.Write(stream.ToArray(), 0, (int)stream.Length);
            }
        }
    }
}
