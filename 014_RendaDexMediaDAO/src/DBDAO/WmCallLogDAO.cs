using System;
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.DB.WM;

namespace RendaDex.Media.DBDAO
{
    /// <summary>
    /// The terminals' call log (table rtccalllog), each call in the ward of the calling terminal
    /// (wmtvwardref), kept to the user's wards.
    /// </summary>
    public class WmCallLogDAO : WmRights, IWmCallLogDAO
    {
        public IList<WmRtcCallLogModel> GetCallLog(int start, int limit, out int count, string wardCode, string callType, DateTime from, DateTime to, UserModel user, DbConnection conn)
        {
            var parms = new List<DbParameter> { P("@from", from), P("@to", to) };
            string where = " where l.`CallTime` >= @from and l.`CallTime` < @to and " + WardRights("t.`WardCode`", user, parms);
            if (!string.IsNullOrEmpty(wardCode) && wardCode != "all") { where += " and t.`WardCode` = @ward"; parms.Add(P("@ward", wardCode)); }
            if (!string.IsNullOrEmpty(callType)) { where += " and l.`CallType` = @type"; parms.Add(P("@type", callType)); }
            const string from_ = " from `rtccalllog` l left join `player` f on f.`DeviceId` = l.`FromDevice` left join `player` o on o.`DeviceId` = l.`ToDevice` left join `wmtvwardref` t on t.`PlayerId` = f.`Id` left join `wmward` w on w.`WardCode` = t.`WardCode`";
            count = Count(conn, "select count(1)" + from_ + where, parms.ToArray());
            parms.Add(P("@start", start));
            parms.Add(P("@limit", limit));
            return Query<WmRtcCallLogModel>(conn, "select l.*, f.`Name` as FromName, o.`Name` as ToName, t.`WardCode`, w.`WardName`" + from_ + where + " order by l.`CallTime` desc limit @start, @limit", parms.ToArray());
        }
    }
}
