using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB.WM;

namespace RendaDex.Media.DBDAO
{
    /// <summary>
    /// Wards (table wmward) as the pickers see them. A list of ward codes filters: null or one
    /// holding "all" means every ward, else the wards it names (none when empty).
    /// </summary>
    public class WmWardDAO : BaseDAO, IWmWardDAO
    {
        private static string WardFilter(string column, List<string> wardCodes, List<DbParameter> parms)
        {
            if (wardCodes == null || wardCodes.Contains("all")) return "1 = 1";
            return column + " in (" + InList(wardCodes, parms) + ")";
        }

        public IList<WmWardModel> Select(DbConnection sconn, int start, int limit, List<string> WardCode)
        {
            var parms = new List<DbParameter> { P("@start", start), P("@limit", limit) };
            return Query<WmWardModel>(sconn, "select * from `wmward` w where " + WardFilter("w.`WardCode`", WardCode, parms) + " order by w.`OrderNo` + 0, w.`WardCode` limit @start, @limit", parms.ToArray());
        }

        public List<WmWardModel> FindWards(List<string> wardCodes, DbConnection sconn)
        {
            var parms = new List<DbParameter>();
            return Query<WmWardModel>(sconn, "select * from `wmward` w where " + WardFilter("w.`WardCode`", wardCodes, parms) + " order by w.`OrderNo` + 0, w.`WardCode`", parms.ToArray());
        }

        public List<WmWardUserRefModel> FindWardRefs(string userId, DbConnection sconn)
        {
            return Query<WmWardUserRefModel>(sconn, "select r.* from `wmwarduserref` r join `wmward` w on w.`WardCode` = r.`WardCode` where r.`UserId` = @userId order by w.`OrderNo` + 0, w.`WardCode`", P("@userId", userId));
        }

        /// <summary>
        /// The departments of the wards (through wmwarddeptref), each with its ward's name.
        /// </summary>
        public List<WmDeptModel> SelectDept(List<string> wardCodes, DbConnection sconn)
        {
            var parms = new List<DbParameter>();
            return Query<WmDeptModel>(sconn, "select distinct d.*, w.`WardName` from `wmdept` d join `wmwarddeptref` r on r.`DeptId` = d.`Id` join `wmward` w on w.`Id` = r.`WardId` where " + WardFilter("w.`WardCode`", wardCodes, parms) + " order by d.`OrderNo` + 0, d.`DeptCode`", parms.ToArray());
        }

        /// <summary>
        /// The beds of the wards that no inpatient in hospital lies in.
        /// </summary>
        public List<WmWardBedModel> SelectSpareBed(List<string> wardCodes, DbConnection sconn)
        {
            var parms = new List<DbParameter>();
            return Query<WmWardBedModel>(sconn, "select b.*, w.`WardName`, r.`Room` as RoomName from `wmwardbed` b join `wmward` w on w.`WardCode` = b.`WardCode` left join `wmwardroom` r on r.`Id` = b.`RoomId` where " + WardFilter("b.`WardCode`", wardCodes, parms)
                + " and not exists (select 1 from `wminpatient` i where i.`BedId` = b.`Id` and i.`OutTime` is null) order by b.`OrderNo` + 0, b.`Bed`", parms.ToArray());
        }
    }
}
