/*
 * Looks up the monitors for one device id through the DAO registered as WmAvcMonitorDAO, opening a
 * connection for that single query and disposing it when the list comes back.
 */
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB.WM;

namespace RendaDex.Media.Service
{
    /// <summary>
    /// The monitors a bedside terminal shows: those of its wards.
    /// </summary>
    public class WmPlayerMonitorService : BaseService
    {
        private IWmAvcMonitorDAO DAO;

        public WmPlayerMonitorService()
        {
            DAO = (IWmAvcMonitorDAO)GetDAO("WmAvcMonitorDAO");
        }

        public List<WmMonitorModel> GetMonitorsByDeviceId(string deviceId)
        {
            using (DbConnection conn = GetConnection())
            {
                return DAO.GetMonitorsByDeviceId(deviceId, conn);
            }
        }
    }
}
