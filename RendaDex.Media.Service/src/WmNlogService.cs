/*
 * Reads the log records for a state through IWmNlogDAO, opening a fresh connection for that single
 * query and disposing it once the list is returned.
 */
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB.WM;

namespace RendaDex.Media.Service
{
    /// <summary>
    /// The ward-media log records.
    /// </summary>
    public class WmNlogService : BaseService
    {
        private IWmNlogDAO DAO;

        public WmNlogService()
        {
            DAO = (IWmNlogDAO)GetDAO("WmNlogDAO");
        }

        public List<WmNlogModel> GetWmNlog(string state)
        {
            using (DbConnection conn = GetConnection())
            {
                return DAO.GetWmNlog(state, conn);
            }
        }
    }
}
