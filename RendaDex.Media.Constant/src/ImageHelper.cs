using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;

namespace RendaDex.Media.Constant.tools
{
    /// <summary>
    /// Pictures: thumbnails.
    /// </summary>
    public static class ImageHelper
    {
        /// <summary>
        /// Writes to destFile a JPEG (at quality 1-100) of sourceFile scaled to fit within
        /// width x height, its proportions kept; a picture already inside the box keeps its size
        /// unless enlarge.
        /// </summary>
        public static void GetPicThumbnail(string sourceFile, string destFile, int width, int height, int quality, bool enlarge)
        {
            using (Image source = Image.FromFile(sourceFile))
            {
                double scale = Math.Min((double)width / source.Width, (double)height / source.Height);
                if (scale > 1 && !enlarge) scale = 1;
                int w = Math.Max(1, (int)(source.Width * scale)), h = Math.Max(1, (int)(source.Height * scale));
                using (Bitmap thumb = new Bitmap(w, h))
                {
                    using (Graphics g = Graphics.FromImage(thumb))
                    {
                        g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                        g.Clear(Color.White);
                        g.DrawImage(source, 0, 0, w, h);
                    }
                    ImageCodecInfo jpeg = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
                    using (EncoderParameters parms = new EncoderParameters(1))
                    {
                        parms.Param[0] = new EncoderParameter(Encoder.Quality, (long)quality);
                        thumb.Save(destFile, jpeg, parms);
                    }
                }
            }
        }
    }
}
