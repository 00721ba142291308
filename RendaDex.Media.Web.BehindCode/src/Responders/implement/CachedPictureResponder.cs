/*
 * Streams an image stored in the ASP.NET cache under the "id" parameter back to the client as a
 * PNG. The cache entry is removed as it is read, so each image can be fetched only once.
 */
using System;
using System.Collections;
using System.Web;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    public class CachedPictureResponder : BaseResponder, IResponder
    {
        private Hashtable contentTypes = new Hashtable();
        public string ID
        {
            get { return "cachedPicture"; }
        }

        public void Process()
        {
            var request = HttpContext.Current.Request;
            var response = HttpContext.Current.Response;

            string id = request.Params.Get("id");
            // Remove returns the entry it deletes; a missing id, an already fetched id, or a
            // non-Image entry all yield null and a 404.
            var image = HttpContext.Current.Cache.Remove(id) as Image;
            if (null == image)
            {
                response.StatusCode = 404;
                return;
            }
            try
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    // The picture is copied into a new Bitmap so the cached Image can be disposed
                    // before encoding.
                    Bitmap imageBmp = new Bitmap(image);
                    image.Dispose();
                    imageBmp.Save(stream, ImageFormat.Png);
                    response.CacheControl = "private";
                    response.ContentType = "image/png";
                    response.OutputStream.Write(stream.ToArray(), 0, (int)stream.Length);
                    imageBmp.Dispose();
                }
            }
            catch(Exception ex) { nlog.Error(ex); }
        }
    }
}
