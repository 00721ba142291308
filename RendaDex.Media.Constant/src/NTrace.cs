/*
 * Writes application log entries through NLog, looking up the logger named by the category on
 * every call; LogError sends exceptions to the "Application" category.
 */
using System;
using NLog;

namespace RendaDex.Media.Constant
{
    /// <summary>
    /// Application log: one NLog logger for each category ("Server", "Player", ...).
    /// </summary>
    public static class NTrace
    {
        public static void LogAppError(string category, string msg)
        {
            LogManager.GetLogger(category).Error(msg);
        }

        public static void LogAppError(string category, Exception ex)
        {
            // A null exception is still logged, with an empty message.
            LogManager.GetLogger(category).Error(ex, ex == null ? string.Empty : ex.Message);
        }

        public static void LogAppMessage(string category, string format, params object[] args)
        {
            // Without args the text goes out as given, so braces in a plain message are never read
            // as format placeholders, which string.Format could reject.
            LogManager.GetLogger(category).Info(args == null || args.Length == 0 ? format : string.Format(format, args));
        }

        public static void LogError(Exception ex)
        {
            LogAppError("Application", ex);
        }
    }
}
