/*
 * Splits text into non-empty lines on the platform newline or a bare line feed; null or empty
 * input returns null, not an empty collection.
 */
using System;
using System.Collections.Generic;

namespace RendaDex.Media.Service
{
    public static class StringEx
    {
        public static ICollection<string> ToLines(this string content)
        {
            if (string.IsNullOrEmpty(content))
                return null;
            return content.Split(new string[] { Environment.NewLine, "\n" }, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
