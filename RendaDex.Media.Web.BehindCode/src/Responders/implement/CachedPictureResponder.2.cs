/*
 * Serves an image that was placed in the ASP.NET cache under the id parameter and sends it as a
 * PNG. The entry is removed as it is read, so each cached image is delivered at most once and a
 * repeated request with the same id gets 404.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using RendaDex.Media.Service;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using NLog;
using RendaDex.Media.Model.Web;
using System.Collections;
using RendaDex.Media.Model.Constant;
using System.Drawing.Drawing2D;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.File;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    public class CachedPictureResponder : BaseResponder, IResponder
    {
        private Hashtable contentTypes = new Hashtable();

        public string ID
        {
            get
            {
                return "cachedPicture";
            }
        }

        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;

            string key = request.Params.Get("id");

            // Cache.Remove returns the removed object, or null when the key is absent. A missing
            // entry and a non-image entry both end in 404.
            Object obj=HttpContext.Current.Cache.Remove(key);
            Image img = obj as Image;
            if (img == null)
            {
                response.StatusCode = 404;
            }
            else
            {
                try
                {
                    using (MemoryStream ms = new MemoryStream())
                    {

                        // The image is copied into a new Bitmap and the original is disposed
                        // before saving, since the cache no longer holds it.
                        Bitmap bitmap = new Bitmap(img);
                        img.Dispose();
                        bitmap.Save(ms, ImageFormat.Png);
                        response.CacheControl = "private";
                        response.ContentType = "image/png";
                        response.OutputStream.Write(ms.ToArray(), 0, (int)ms.Length);
                        bitmap.Dispose();
                    }
                }
                catch(Exception ex)
                {
                    // Encoding or writing errors are only logged, and no error status is set.
                    nlog.Error(ex);
                }
            }
        }
    }
}
