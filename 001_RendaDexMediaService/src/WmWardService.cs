using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Media.Constant;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB.WM;

namespace RendaDex.Media.Service
{
    /// <summary>
    /// WM_WARD
    /// </summary>
    public class WmWardService : BaseService
    {
        private IWmWardDAO WmWardDAO;
        public WmWardService()
        {
            // Looked up by name. The cast throws if the object does not implement IWmWardDAO.
            WmWardDAO = (IWmWardDAO)GetDAO("WmWardDAO");
        }

        /// <summary>
        /// 分页查询WM_Ward
        /// </summary>
        /// <param name="start">起始索引</param>
        /// <param name="limit">截取数量</param>
        /// <returns>List<WmWardModel></returns>
        public IList<WmWardModel> Select(int start, int limit, List<string> WardCode)
        {
            using (DbConnection sconn = GetConnection())
            {
                if (sconn.State != ConnectionState.Open)
                {
                    sconn.Open();
                }
                // The whole WardCode list is handed to the DAO, which decides how an empty or null
                // list filters the page.
                return WmWardDAO.Select(sconn, start, limit, WardCode);
            }
        }
    }
}
