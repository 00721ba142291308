/*
 * Gives the monitor operations of WmAvcMonitorService the names the area screen uses. Each method
 * passes its arguments unchanged to the inherited method and returns that method's result, so any
 * rule on names, wards or ids lives in the base class.
 */
using System.Collections.Generic;
using RendaDex.Media.Model.DB.WM;

namespace RendaDex.Media.Service
{
    /// <summary>
    /// The wards' monitors as the area screen names them: the monitor service WmAvcMonitorService.
    /// </summary>
    public class WmMonitorService : WmAvcMonitorService
    {
        public List<WmAvcMonitorModel> GetAllWmMonitorInfo(string monitorName, string wardCode)
        {
            return GetAllWmAvcMonitorInfo(monitorName, wardCode);
        }

        public bool AddWmMonitor(WmMonitorModel model)
        {
            return AddWmAvcMonitor(model);
        }

        public bool ModifyWmMonitor(WmMonitorModel model)
        {
            return ModifyWmAvcMonitor(model);
        }

        public bool RemoveWmMonitor(List<string> ids)
        {
            return RemoveWmAvcMonitor(ids);
        }
    }
}
