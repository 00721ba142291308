using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB;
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

        /// <summary>
        /// A page of the wards among WardCode (the user's ward rights).
        /// </summary>
        public List<WmWardModel> SelectWard(int start, int limit, List<string> WardCode)
        {
            return new List<WmWardModel>(Select(start, limit, WardCode));
        }

        /// <summary>
        /// The departments of the ward, or of the user's wards when none is named.
        /// </summary>
        public List<WmDeptModel> SelectDeptByWard(string wardCode, UserModel user)
        {
            using (DbConnection sconn = GetConnection())
            {
                return WmWardDAO.SelectDept(Wards(wardCode, user), sconn);
            }
        }

        /// <summary>
        /// The departments of the user's wards.
        /// </summary>
        public List<WmDeptModel> SelectDept(UserModel user)
        {
            return SelectDeptByWard(null, user);
        }

        /// <summary>
        /// The beds no inpatient lies in, of the ward or of the user's wards when none is named.
        /// </summary>
        public List<WmWardBedModel> SelectSpareBed(string wardCode, UserModel user)
        {
            using (DbConnection sconn = GetConnection())
            {
                return WmWardDAO.SelectSpareBed(Wards(wardCode, user), sconn);
            }
        }

        /// <summary>
        /// The wards of all the wards (system accounts), or of the wards in the user's rights.
        /// </summary>
        public List<WmWardModel> FindWards(string userId)
        {
            using (DbConnection sconn = GetConnection())
            {
                if (userId == null) return WmWardDAO.FindWards(null, sconn);
                return WmWardDAO.FindWards(WmWardDAO.FindWardRefs(userId, sconn).ConvertAll(r => r.WardCode), sconn);
            }
        }

        /// <summary>
        /// The named ward when the user has its rights (none otherwise), else the user's wards.
        /// </summary>
        private static List<string> Wards(string wardCode, UserModel user)
        {
            List<string> rights = user == null ? new List<string>() : user.WardCodeList ?? new List<string>();
            if (string.IsNullOrEmpty(wardCode) || wardCode == "all") return rights;
            return rights.Contains("all") || rights.Contains(wardCode) ? new List<string> { wardCode } : new List<string>();
        }
    }
}
