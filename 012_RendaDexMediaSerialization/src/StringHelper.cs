using System;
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
    }
}
