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
    
        /// <summary>
        /// The terminals the terminal may call: its host terminal (wmtvwardref.HostId) and, for a
        /// host, the terminals that call it; with a code, those whose call number it is.
        /// </summary>
        public List<RendaDex.Media.Model.DB.WM.Player.PlayerInfo> GetDevicesToCall(string deviceId, string code, DbConnection conn)
        {
            return Query<RendaDex.Media.Model.DB.WM.Player.PlayerInfo>(conn, "select distinct p.`DeviceId`, p.`Name`, t.`WardCode`, w.`WardName`, r.`Room`, b.`Bed`, t.`CallNumber` from `player` p "
                + "join `player` me on me.`DeviceId` = @device left join `wmtvwardref` t on t.`PlayerId` = p.`Id` left join `wmward` w on w.`WardCode` = t.`WardCode` left join `wmwardroom` r on r.`Id` = t.`RoomId` "
                + "left join `wmwardbed` b on b.`Id` = t.`BedId` where p.`Id` <> me.`Id` and (p.`Id` in (select h.`HostId` from `wmtvwardref` h where h.`PlayerId` = me.`Id`) or t.`HostId` = me.`Id`) "
                + "and (ifnull(@code, '') = '' or t.`CallNumber` = @code) order by p.`Name`", P("@device", deviceId), P("@code", code));
        }

        /// <summary>
        /// Writes a call the terminal reports; a row its recording made first (no callee yet) takes it.
        /// </summary>
        public void AddCallLog(RendaDex.Media.Model.DB.WM.Player.CallServerLog log, DbConnection conn)
        {
            DbParameter[] parms = { P("@serial", log.SerialNo), P("@from", log.FromDevice), P("@ip", log.FromIP), P("@to", log.ToDevice), P("@type", log.CallType), P("@time", log.CallTime),
                P("@name", log.CallName), P("@service", log.ServiceType), P("@device", log.DeviceId), P("@state", log.State) };
            if (Execute(conn, "update `rtccalllog` set `FromDevice` = @from, `FromIP` = @ip, `ToDevice` = @to, `CallType` = @type, `CallTime` = @time, `CallName` = @name, `ServiceType` = @service, "
                + "`DeviceId` = @device, `State` = @state, `UpdateTime` = now() where `SerialNo` = @serial and `ToDevice` is null", parms) == 0)
                Execute(conn, "insert into `rtccalllog` (`Id`, `SerialNo`, `FromDevice`, `FromIP`, `ToDevice`, `CallType`, `CallTime`, `CallName`, `ServiceType`, `DeviceId`, `State`, `UpdateTime`) "
                    + "values (uuid(), @serial, @from, @ip, @to, @type, @time, @name, @service, @device, @state, now())", parms);
        }

        /// <summary>
        /// Sets the recording of the call (its serial number); a call not reported yet gets a row.
        /// </summary>
        public void AddRecordFile(UploadRecordFileModel model, DbConnection conn)
        {
            if (Execute(conn, "update `rtccalllog` set `RecordFile` = @path, `UpdateTime` = now() where `SerialNo` = @serial", P("@path", model.path), P("@serial", model.sessionId)) == 0)
                Execute(conn, "insert into `rtccalllog` (`Id`, `SerialNo`, `DeviceId`, `RecordFile`, `UpdateTime`) values (uuid(), @serial, @device, @path, now())",
                    P("@serial", model.sessionId), P("@device", model.deviceId), P("@path", model.path));
        }
}
}
