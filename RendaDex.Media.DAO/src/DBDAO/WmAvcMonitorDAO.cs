/*
 * Reads and writes the monitors of table wmavcmonitor, each tied to a ward by WardCode. The lists
 * join wmward for the ward's name and sort by OrderNo, then MonitorName, and every method runs on
 * the connection the caller passes in.
 */
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB.WM;

namespace RendaDex.Media.DBDAO
{
    /// <summary>
    /// The wards' monitors (table wmavcmonitor): a name and an address each.
    /// </summary>
    public class WmAvcMonitorDAO : BaseDAO, IWmAvcMonitorDAO
    {
        public List<WmAvcMonitorModel> GetAllWmAvcMonitorInfo(string MonitorName, string WardCode, DbConnection sconn)
        {
            // A null or empty ward or name drops that condition, so GetAllWmAvcMonitorInfo(null,
            // null, conn) lists every monitor. The name matches any part, so "ICU" finds "ICU-2
            // Hall".
            return Query<WmAvcMonitorModel>(sconn, "select m.*, w.`WardName` from `wmavcmonitor` m left join `wmward` w on w.`WardCode` = m.`WardCode` where (@ward is null or @ward = '' or m.`WardCode` = @ward) "
                + "and (@name is null or @name = '' or m.`MonitorName` like concat('%', @name, '%')) order by m.`OrderNo`, m.`MonitorName`", P("@ward", WardCode), P("@name", MonitorName));
        }

        public bool AddWmAvcMonitor(WmAvcMonitorModel model, DbConnection sconn)
        {
            // The new Id is written onto the caller's model before the insert, so the caller holds
            // it afterwards even when the call returns false.
            model.Id = NewID();
            return Insert(sconn, "wmavcmonitor", model, "Id", "WardCode", "MonitorName", "Address", "OrderNo") > 0;
        }

        public bool ModifyWmAvcMonitor(WmAvcMonitorModel model, DbConnection sconn)
        {
            return Update(sconn, "wmavcmonitor", model, "Id", "WardCode", "MonitorName", "Address", "OrderNo") > 0;
        }

        public bool RemoveWmAvcMonitor(List<string> Ids, DbConnection sconn)
        {
            var parms = new List<DbParameter>();
            // parms is handed to InList while the SQL text is built and only turned into an array
            // afterwards. The result is true when at least one row was deleted.
            return Execute(sconn, "delete from `wmavcmonitor` where `Id` in (" + InList(Ids, parms) + ")", parms.ToArray()) > 0;
        }
    
        /// <summary>
        /// The monitors of the wards the terminal is bound to.
        /// </summary>
        public List<WmMonitorModel> GetMonitorsByDeviceId(string deviceId, DbConnection sconn)
        {
            // A terminal's monitors are those of every ward its player is linked to in
            // wmtvwardref, found through player.DeviceId; an unknown device gives an empty list.
            return Query<WmMonitorModel>(sconn, "select m.*, w.`WardName` from `wmavcmonitor` m left join `wmward` w on w.`WardCode` = m.`WardCode` where m.`WardCode` in "
                + "(select t.`WardCode` from `wmtvwardref` t join `player` p on p.`Id` = t.`PlayerId` where p.`DeviceId` = @device) order by m.`OrderNo`, m.`MonitorName`", P("@device", deviceId));
        }
}
}
