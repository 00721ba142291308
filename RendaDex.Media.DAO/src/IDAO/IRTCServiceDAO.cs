/*
 * Declares the data access for RTC calls: recording a call and its log, and finding the devices to
 * call, cancel or transfer to. It also tracks a call by its serial number as the call is received,
 * kept alive or removed.
 */
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.IDAO
{
    public interface IRTCServiceDAO
    {
        void AddRtcCall(string rtcAlert, RtcCallModel rtcCallModel, DbConnection conn);
        void AddRtcCallLog(RtcCallModel rtcCallModel, DbConnection conn);
        List<string> GetDevicesToCall(string FromDevice, DbConnection conn);
        List<string> GetDevicesToCancelCall(string DeviceId, string SerialNo, DbConnection conn);
        List<string> GetDevicesToTransfer(string deviceId, DbConnection conn);
        List<string> GetRtcCallNoResponse(string serial_no, DbConnection conn);
        string IsLiveCall(string toDeviceId, string serial_no, DbConnection conn);
        void KeepRtcCall(string serial_no, DbConnection conn);
        /// <summary>
        /// ReceiveCall and RemoveRtcCall return a bool, and IsLiveCall returns a string, each for a
        /// call named by its serial number.
        /// </summary>
        bool ReceiveCall(string toDeviceId, string serial_no, DbConnection conn);
        bool RemoveRtcCall(string serial_no, DbConnection conn);
        void RemoveRtcCallByDeviceId(string FromDevice, DbConnection conn);
        bool UpdateRtcCallLog(string deviceId, string SerialNo, int state, DbConnection conn);
    }
}
