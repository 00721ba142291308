using System;
using System.Text.RegularExpressions;
using System.Threading;

namespace RendaDex.Media.Serialization
{
    /// <summary>
    /// Names for uploaded files.
    /// </summary>
    public static class StringHelper
    {
        private static int counter;

        /// <summary>
        /// A file name (no extension) unlikely to repeat: the time to the millisecond and a counter.
        /// </summary>
        public static string GetRadomFileName()
        {
            return DateTime.Now.ToString("yyyyMMddHHmmssfff") + (Interlocked.Increment(ref counter) % 10000).ToString("0000");
        }
    
        /// <summary>
        /// The first part of input that matches pattern; null when none does.
        /// </summary>
        public static string GetFirstMatch(string input, string pattern)
        {
            Match match = Regex.Match(input ?? "", pattern);
            return match.Success ? match.Value : null;
        }

        /// <summary>
        /// Today as a folder path: yyyy/MM/dd.
        /// </summary>
        public static string GetDateAsDir()
        {
            return DateTime.Now.ToString("yyyy/MM/dd");
        }
    }
}
