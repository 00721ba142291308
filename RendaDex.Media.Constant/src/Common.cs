using System;
using System.Reflection;

namespace RendaDex.Media.Constant
{
    public static class Common
    {
        /// <summary>
        /// The local time, to the second.
        /// </summary>
        public static DateTime Now
        {
            get
            {
                DateTime now = DateTime.Now;
                return now.AddTicks(-(now.Ticks % TimeSpan.TicksPerSecond));
            }
        }

        /// <summary>
        /// The local time with its fraction of a second.
        /// </summary>
        public static DateTime NowWithM
        {
            get { return DateTime.Now; }
        }

        /// <summary>
        /// The product's version: the version of this assembly.
        /// </summary>
        public static string Version
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        }
    }
}
