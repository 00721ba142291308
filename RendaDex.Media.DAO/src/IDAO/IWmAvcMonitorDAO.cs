/*
 * Declares add, list, modify and remove operations for monitor records, plus a lookup of monitors
 * by device id. Each call runs on the connection passed as sconn.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.DB.WM;

namespace RendaDex.Media.IDAO
{
    public interface IWmAvcMonitorDAO
    {
        bool AddWmAvcMonitor(WmAvcMonitorModel model, DbConnection sconn);
        List<WmAvcMonitorModel> GetAllWmAvcMonitorInfo(string MonitorName, string WardCode, DbConnection sconn);
        bool ModifyWmAvcMonitor(WmAvcMonitorModel model, DbConnection sconn);
        bool RemoveWmAvcMonitor(List<string> Ids, DbConnection sconn);
        List<WmMonitorModel> GetMonitorsByDeviceId(string deviceId, DbConnection sconn);
    }
}
