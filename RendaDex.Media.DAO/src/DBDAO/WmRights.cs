using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.DBDAO
{
    /// <summary>
    /// The ward-media DAOs' filter by the user's ward rights (UserModel.WardCodeList, set at
    /// login; "all" first for the whole hospital).
    /// </summary>
    public abstract class WmRights : BaseDAO
    {
        /// <summary>
        /// "1 = 1" for a user with "all", else "column in (the user's wards)".
        /// </summary>
        protected static string WardRights(string column, UserModel user, List<DbParameter> parms)
        {
            List<string> codes = user == null ? null : user.WardCodeList;
            if (codes != null && codes.Contains("all")) return "1 = 1";
            return column + " in (" + InList(codes ?? new List<string>(), parms, "@ward") + ")";
        }

        /// <summary>
        /// The wards in the user's rights.
        /// </summary>
        protected static List<Model.DB.WM.WmWardModel> Wards(DbConnection conn, UserModel user)
        {
            var parms = new List<DbParameter>();
            return Query<Model.DB.WM.WmWardModel>(conn, "select * from `wmward` where " + WardRights("`WardCode`", user, parms) + " order by `OrderNo` + 0, `WardCode`", parms.ToArray());
        }

        protected static string Like(string column, string name, string parm, List<DbParameter> parms)
        {
            if (string.IsNullOrEmpty(name)) return string.Empty;
            parms.Add(P(parm, name));
            return " and " + column + " like concat('%', " + parm + ", '%')";
        }
    }
}
