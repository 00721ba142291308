/*
 * Builds a four-character code from a 32-symbol set that lacks I, O, 0 and 1, and draws it on an
 * 80×30 PNG. The method returns the image bytes and hands the text back through the ref parameter
 * for the caller to keep.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace RendaDex.Media.Web.BehindCode.Utility
{
    /// <summary>
    /// The login page's verification code: four random letters and digits drawn on a PNG.
    /// </summary>
    public static class CodeHelper
    {
        private const string Chars = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
        private static readonly Random random = new Random();

        public static byte[] GetVerifyCode(ref string code)
        {
            code = string.Empty;
            // System.Random is not thread-safe, so the shared instance is used only under a lock
            // on itself.
            lock (random)
            {
                for (int i = 0; i < 4; i++) code += Chars[random.Next(Chars.Length)];
            }
            using (Bitmap image = new Bitmap(80, 30))
            using (Graphics g = Graphics.FromImage(image))
            using (Font font = new Font(FontFamily.GenericSansSerif, 16, FontStyle.Bold))
            using (MemoryStream ms = new MemoryStream())
            {
                g.Clear(Color.White);
                g.DrawString(code, font, Brushes.DarkBlue, 6, 2);
                image.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }
    }
}
