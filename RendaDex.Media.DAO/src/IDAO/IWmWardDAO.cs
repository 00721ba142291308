/*
 * Declares ward queries keyed by lists of ward codes (wards, their departments and spare beds), a
 * paged select with no count, and a lookup of ward-user links by user id.
 */
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.Model.DB.WM;

namespace RendaDex.Media.IDAO
{
    public interface IWmWardDAO
    {
        IList<WmWardModel> Select(DbConnection sconn, int start, int limit, List<string> WardCode);
        List<WmWardModel> FindWards(List<string> wardCodes, DbConnection sconn);
        List<WmWardUserRefModel> FindWardRefs(string userId, DbConnection sconn);
        List<WmDeptModel> SelectDept(List<string> wardCodes, DbConnection sconn);
        List<WmWardBedModel> SelectSpareBed(List<string> wardCodes, DbConnection sconn);
    }
}
