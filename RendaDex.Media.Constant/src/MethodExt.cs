using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace RendaDex.Media.Constant
{
    public static class MethodExt
    {
        /// <summary>
        /// Appends one time-stamped line from any thread (through the control's own thread once it
        /// has a handle) and keeps only the last maxLines lines.
        /// </summary>
        public static void SafeAppendLogLine(this TextBox textBox, string message, int maxLines)
        {
            if (textBox.InvokeRequired)
            {
                textBox.BeginInvoke(new Action(() => SafeAppendLogLine(textBox, message, maxLines)));
                return;
            }
            List<string> lines = new List<string>(textBox.Lines);
            lines.Add(DateTime.Now.ToString("HH:mm:ss ") + message);
            if (lines.Count > maxLines)
            {
                lines.RemoveRange(0, lines.Count - maxLines);
            }
            textBox.Lines = lines.ToArray();
            textBox.SelectionStart = textBox.TextLength;
            textBox.ScrollToCaret();
        }

        /// <summary>
        /// True when the text is a whole number of digits (e.g. a room number "305").
        /// </summary>
        public static bool isNumber(string text)
        {
            return !string.IsNullOrEmpty(text) && text.All(char.IsDigit);
        }
    }
}
