/*
 * Resizes images onto a fixed-size transparent canvas, and reduces an image's colours to a small
 * fixed palette by nearest-colour matching. CreateIndexedImage copies the bitmap, locks its pixel
 * bytes and replaces each pixel through getNearest, which ranks palette entries by getErr's
 * squared RGB distance. It then writes the bytes back. Palette choice depends on the Palete enum's
 * order matching the palettes array row by row.
 */
using NLog;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace RendaDex.Media.Web.BehindCode.Utility
{
    public class ImageTool
    {
        /// <summary>
        /// Each member's numeric value indexes the palettes array, so adding or reordering members
        /// needs the same change there.
        /// </summary>
        public enum Palete
        {
            BW,
            BWR,
            BWG,
            BERG,
            BW_2,
            BWY,
            NONE,
            COLORFUL
        }
        public static Image GetThumbnail(Image image, int width, int height, bool keepRatio = false)
        {
            int targetWidth = width;
            int targetHeight = height;
            var originWidth = image.Width;
            var originHeight = image.Height;

            // Only the longer side is fitted, and the other side is scaled by integer division.
            // Example: 400x200 into 100x100 gives a 100x50 picture centred at y = 25. The canvas
            // always stays width by height.
            if (keepRatio)
            {
                if (originWidth > originHeight)
                {
                    targetHeight = image.Height * width / image.Width;
                }
                else
                {
                    targetWidth = image.Width * height / image.Height;
                }
            }

            // Graphics.FromImage cannot draw on indexed pixel formats, so those sources get a
            // 32-bit ARGB canvas; other formats keep their own.
            var displayImage = new Bitmap(width, height, (image.PixelFormat & PixelFormat.Indexed) != 0 ? PixelFormat.Format32bppArgb : image.PixelFormat);
            var displayGraphics = Graphics.FromImage(displayImage);
            displayGraphics.InterpolationMode = InterpolationMode.High;
            displayGraphics.SmoothingMode = SmoothingMode.HighQuality;
            displayGraphics.Clear(Color.Transparent);
            try
            {
                displayGraphics.DrawImage(image, new Rectangle((width - targetWidth) / 2, (height - targetHeight) / 2, targetWidth, targetHeight),
                               0, 0, originWidth, originHeight, GraphicsUnit.Pixel);
                // The caller owns the returned bitmap and must dispose it; only the Graphics is
                // disposed here.
                return displayImage;
            }
            finally
            {
                displayGraphics.Dispose();
            }
        }

        static readonly Color[][] palettes = new Color[][] {
            new Color[] {Color.Black,Color.White},
            new Color[] {Color.Black,Color.White,Color.Red},
            new Color[] {Color.Black,Color.White,Color.Gray},
            new Color[] {Color.Black,Color.White,Color.Gray,Color.Red},
            new Color[] {Color.Black,Color.White},
            new Color[] {Color.Black,Color.White,Color.Yellow},
            new Color[] {},
            new Color[] {Color.Black,Color.White,Color.FromArgb(0,255,0),Color.FromArgb(0,0,255),Color.FromArgb(255,255,0),Color.FromArgb(255,128,0)}
        };

        /// <summary>
        /// Squared Euclidean distance in RGB, ignoring alpha. Example: (10, 20, 30) against black
        /// gives 100 + 400 + 900 = 1400.
        /// </summary>
        public static double getErr(int r, int g, int b, Color stdCol)
        {
            double ar = r - stdCol.R;
            double ag = g - stdCol.G;
            double ab = b - stdCol.B;

            return (ar * ar) + (ag * ag) + (ab * ab);
        }


        /// <summary>
        /// Adds k/16 of each channel value to the three slots of pixel i, in a flat array laid out
        /// r, g, b per pixel. Example: i = 2, k = 7, r = 16 adds 7 to e[6].
        /// </summary>
        private static void addVal(double[] e, int i, double r, double g, double b, double k)
        {
            if (e == null || e.Length < 3)
                throw new ArgumentException();

            int d = i * 3;
            e[d] += (r * k / 16.0);
            e[d + 1] += (g * k / 16.0);
            e[d + 2] += (b * k / 16.0);
        }

        public static Image CreateIndexedImage(Image originImage, bool isLevel, Palete palete)
        {
            // Works on a copy, so originImage is left untouched. When isLevel is false the copy is
            // returned unchanged.
            Bitmap s_image = new Bitmap(originImage);
            Color[] s_colors = ImageTool.palettes[(int)palete];
            PixelFormat format = s_image.PixelFormat;
            BitmapData bd = s_image.LockBits(new Rectangle(0, 0, s_image.Width, s_image.Height),System.Drawing.Imaging.ImageLockMode.ReadWrite, format);
            int size = Math.Abs(bd.Stride) * bd.Height;
            byte[] pixels = new byte[size];
            int bitsPerPixel = Image.GetPixelFormatSize(format);
            Marshal.Copy(bd.Scan0, pixels, 0, size);
            if (isLevel)
            {
                int increase = 0;
                switch (bitsPerPixel)
                {
                    case 8: increase = 1; break;
                    case 16: increase = 2; break;
                    case 24: increase = 3; break;
                    case 32: increase = 4; break;
                    default: throw new NotImplementedException(string.Format("unsupport pixelformat {0}", format));
                }
                // Steps one pixel at a time through the locked bytes. GDI+ stores each pixel as
                // blue, green, red and then alpha, so index i is blue and i + 2 is red. The alpha
                // bytes of 32-bit images are never changed.
                for (int i = 0; i < pixels.Length; i += increase)
                {
                    Color newcol = getNearest(pixels[i + 2], pixels[i + 1], pixels[i], s_colors);
                    pixels[i + 2] = newcol.R;
                    pixels[i + 1] = newcol.G;
                    pixels[i] = newcol.B;
                }
                Marshal.Copy(pixels, 0, bd.Scan0, size);
            }
            s_image.UnlockBits(bd);
            return s_image;
        }
        public static byte[] Compress(Image image)
        {
            return null;
        }
        /// <summary>
        /// Ties keep the earlier palette entry, because only a strictly smaller error replaces the
        /// current best. Example: pure red on BWR scores 65025 against black, 130050 against white
        /// and 0 against red, so red is returned.
        /// </summary>
        static Color getNearest(int r, int g, int b, Color[] pal)
        {
            int mid = 0;
            double mindist = getErr(r, g, b, pal[0]);

            for (int i = 1; i < pal.Length; i++)
            {
                double err = getErr(r, g, b, pal[i]);
                if (err < mindist)
                {
                    mindist = err;
                    mid = i;
                }
            }

            return pal[mid];
        }
    }
}
