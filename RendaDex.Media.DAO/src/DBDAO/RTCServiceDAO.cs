/*
 * Tracks video calls and their log. AddRtcCall writes one rtccall row per called device, and
 * answering, keep-alives and removal then act on those rows by SerialNo. The rtccalllog rows keep
 * each call's state after its rtccall rows are deleted. The device lists come back as plain id
 * strings.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.DBDAO
{
    /// <summary>
    /// Devices' video calls: one row a called device in rtccall (Received 1 once it answered,
    /// KeepTime its last keep-alive), one row a call and device in rtccalllog with the call's state
    /// (0 calling, 1 answer, 2 end, 3 transfer, 4 cancel, 5 refuse, 6 timeout, 7 exception).
    /// </summary>
    public class RTCServiceDAO : BaseDAO, IRTCServiceDAO
    {
        public void AddRtcCall(string rtcAlert, RtcCallModel rtcCallModel, DbConnection conn)
        {
            // ToDevice comes from rtcAlert rather than the model, so one model can be added once
            // for each device called. Every row starts unanswered, with KeepTime set to now.
            Execute(conn, "insert into `rtccall` (`SerialNo`,`FromDevice`,`FromIP`,`CallType`,`ToDevice`,`CallTime`,`CallName`,`ServiceType`,`Received`,`KeepTime`) " +
                "values (@serialNo,@from,@fromIp,@callType,@to,@callTime,@callName,@serviceType,0,@now)",
                P("@serialNo", rtcCallModel.SerialNo), P("@from", rtcCallModel.FromDevice), P("@fromIp", rtcCallModel.FromIP), P("@callType", rtcCallModel.CallType),
                P("@to", rtcAlert), P("@callTime", rtcCallModel.CallTime), P("@callName", rtcCallModel.CallName), P("@serviceType", rtcCallModel.ServiceType), P("@now", DateTime.Now));
        }

        public void AddRtcCallLog(RtcCallModel rtcCallModel, DbConnection conn)
        {
            // DeviceId starts as the caller and State starts at 0 (calling). UpdateRtcCallLog
            // later overwrites both.
            Execute(conn, "insert into `rtccalllog` (`Id`,`SerialNo`,`FromDevice`,`ToDevice`,`CallType`,`CallTime`,`DeviceId`,`State`,`UpdateTime`) values (@id,@serialNo,@from,@to,@callType,@callTime,@from,0,@now)",
                P("@id", NewID()), P("@serialNo", rtcCallModel.SerialNo), P("@from", rtcCallModel.FromDevice), P("@to", rtcCallModel.ToDevice),
                P("@callType", rtcCallModel.CallType), P("@callTime", rtcCallModel.CallTime), P("@now", DateTime.Now));
        }

        /// <summary>
        /// Every other registered device may be called.
        /// </summary>
        public List<string> GetDevicesToCall(string FromDevice, DbConnection conn)
        {
            // Null is replaced because, in SQL, <> against a null parameter is never true, and no
            // device would be returned.
            return Strings(conn, "select `DeviceId` from `player` where `DeviceId` <> @from order by `Name`", P("@from", FromDevice ?? string.Empty));
        }

        /// <summary>
        /// The call's other devices: the caller and the called ones, less deviceId.
        /// </summary>
        public List<string> GetDevicesToCancelCall(string DeviceId, string SerialNo, DbConnection conn)
        {
            // union drops duplicates, so the caller, stored in every row of the call, appears only
            // once. For example, a call from A to B and C, asked for by B, gives A and C.
            return Strings(conn, "select `ToDevice` from `rtccall` where `SerialNo` = @serialNo and `ToDevice` <> @device union " +
                "select `FromDevice` from `rtccall` where `SerialNo` = @serialNo and `FromDevice` <> @device", P("@serialNo", SerialNo), P("@device", DeviceId ?? string.Empty));
        }

        public List<string> GetDevicesToTransfer(string deviceId, DbConnection conn)
        {
            // Transfer targets are the same list as call targets: every registered device except
            // this one.
            return GetDevicesToCall(deviceId, conn);
        }

        public List<string> GetRtcCallNoResponse(string serial_no, DbConnection conn)
        {
            // Returns the devices of the call that still have Received 0.
            return Strings(conn, "select `ToDevice` from `rtccall` where `SerialNo` = @serialNo and `Received` = 0", P("@serialNo", serial_no));
        }

        /// <summary>
        /// "1" when the device has answered the call, "0" while it rings, "-1" when there is no such call.
        /// </summary>
        public string IsLiveCall(string toDeviceId, string serial_no, DbConnection conn)
        {
            object received = Scalar(conn, "select `Received` from `rtccall` where `SerialNo` = @serialNo and `ToDevice` = @to limit 1", P("@serialNo", serial_no), P("@to", toDeviceId));
            // A null or DBNull from Scalar means no row matched. Any other value is Received
            // turned into its text.
            return received == null || received is DBNull ? "-1" : Convert.ToString(received);
        }

        public void KeepRtcCall(string serial_no, DbConnection conn)
        {
            // Every called device's row of this call gets the new time.
            Execute(conn, "update `rtccall` set `KeepTime` = @now where `SerialNo` = @serialNo", P("@now", DateTime.Now), P("@serialNo", serial_no));
        }

        public bool ReceiveCall(string toDeviceId, string serial_no, DbConnection conn)
        {
            // Answering also refreshes KeepTime. The result is false when Execute reports no row,
            // for example after the call was removed.
            return Execute(conn, "update `rtccall` set `Received` = 1, `KeepTime` = @now where `SerialNo` = @serialNo and `ToDevice` = @to",
                P("@now", DateTime.Now), P("@serialNo", serial_no), P("@to", toDeviceId)) > 0;
        }

        public bool RemoveRtcCall(string serial_no, DbConnection conn)
        {
            // Deletes every device's row of the call; its rtccalllog rows stay.
            return Execute(conn, "delete from `rtccall` where `SerialNo` = @serialNo", P("@serialNo", serial_no)) > 0;
        }

        public void RemoveRtcCallByDeviceId(string FromDevice, DbConnection conn)
        {
            // Deletes the rows of every call the device started, whatever their serial numbers.
            Execute(conn, "delete from `rtccall` where `FromDevice` = @from", P("@from", FromDevice));
        }

        public bool UpdateRtcCallLog(string deviceId, string SerialNo, int state, DbConnection conn)
        {
            // All log rows of the call take the new state, and DeviceId records the device given
            // here.
            return Execute(conn, "update `rtccalllog` set `State` = @state, `DeviceId` = @device, `UpdateTime` = @now where `SerialNo` = @serialNo",
                P("@state", state), P("@device", deviceId), P("@now", DateTime.Now), P("@serialNo", SerialNo)) > 0;
        }
    }
}
