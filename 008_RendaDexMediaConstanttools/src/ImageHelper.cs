using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;

namespace RendaDex.Media.Constant.tools
{
    public static class ImageHelper
    {
        /// <summary>
        /// Writes a JPEG thumbnail of the picture at source to target, of the given quality
        /// (0-100): within width x height keeping its proportions, or exactly that size when
        /// stretch is set. Returns false when the picture cannot be read or written.
        /// </summary>
        public static bool GetPicThumbnail(string source, string target, int height, int width, int quality, bool stretch)
        {
            try
            {
                using (Image image = Image.FromFile(source))
                {
                    double scale = Math.Min(1.0, Math.Min((double)width / image.Width, (double)height / image.Height));
                    int w = stretch ? width : Math.Max(1, (int)(image.Width * scale));
                    int h = stretch ? height : Math.Max(1, (int)(image.Height * scale));
                    using (Bitmap thumb = new Bitmap(w, h))
                    {
                        using (Graphics g = Graphics.FromImage(thumb))
                        {
                            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                            g.DrawImage(image, 0, 0, w, h);
                        }
                        ImageCodecInfo jpeg = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
                        EncoderParameters parms = new EncoderParameters(1);
                        parms.Param[0] = new EncoderParameter(Encoder.Quality, (long)quality);
                        thumb.Save(target, jpeg, parms);
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                NTrace.LogError(e);
                return false;
            }
        }
    }
}
