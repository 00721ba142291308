namespace RendaDex.Media.Constant
{
    /// <summary>
    /// The web's error log line, written to the application log (NTrace).
    /// </summary>
    public static class LogHelper
    {
        public static void WriteLog(string message)
        {
            NTrace.LogAppError("Application", message);
        }
    }
}
