using System;
using System.Threading;

namespace RendaDex.Media.Constant
{
    public static class IDHelper
    {
        private static long lastID;

        /// <summary>
        /// A new number id: the current time in ticks, made larger than every id given before.
        /// </summary>
        public static long NewID()
        {
            while (true)
            {
                long last = Interlocked.Read(ref lastID);
                long next = Math.Max(DateTime.Now.Ticks, last + 1);
                if (Interlocked.CompareExchange(ref lastID, next, last) == last)
                {
                    return next;
                }
            }
        }

        /// <summary>
        /// The earliest date that the database stores.
        /// </summary>
        public static DateTime GetDateMinTime()
        {
            return new DateTime(1900, 1, 1);
        }

        /// <summary>
        /// The latest date that the database stores.
        /// </summary>
        public static DateTime GetDateMaxTime()
        {
            return new DateTime(9999, 12, 31, 23, 59, 59);
        }
    }
}
