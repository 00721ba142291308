using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB.WM.Player;

namespace RendaDex.Media.Service
{
    /// <summary>
    /// The terminals' video intercom: whom a terminal may call, and the calls they report (rtccalllog).
    /// </summary>
    public class WmRTCService : BaseService
    {
        private IWmCallLogDAO DAO;

        public WmRTCService()
        {
            DAO = (IWmCallLogDAO)GetDAO("WmCallLogDAO");
        }

        public List<PlayerInfo> GetDevicesToCall(string deviceId, string code)
        {
            using (DbConnection conn = GetConnection())
            {
                return DAO.GetDevicesToCall(deviceId, code, conn);
            }
        }

        /// <summary>
        /// Writes the calls in one transaction; false when there are none.
        /// </summary>
        public bool UploadCallLog(List<CallServerLog> callServerLogs)
        {
            if (callServerLogs == null || callServerLogs.Count == 0) return false;
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open) conn.Open();
                using (DbTransaction tran = conn.BeginTransaction())
                {
                    foreach (CallServerLog log in callServerLogs) DAO.AddCallLog(log, conn);
                    tran.Commit();
                    return true;
                }
            }
        }
    }
}
