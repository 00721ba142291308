// Stand-in for the hospital guidance system's common library (NORTATRO.HWG.Server.Common), an
// outside product: only its log, which EvaluatorService.asmx writes to; it hands on to NLog.
namespace NORTATRO.HWG.Server.Common
{
    public static class Log
    {
        private static readonly NLog.Logger logger = NLog.LogManager.GetLogger("HWG");

        public static void Debug(string message)
        {
            logger.Debug(message);
        }
    }
}
