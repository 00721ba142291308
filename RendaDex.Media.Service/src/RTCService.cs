/*
 * Keeps the database side of audio and video calls between devices: which devices a call reaches,
 * the pending call rows per target device, and a call log keyed by serial number. A call starts
 * with GetDevicesToCall to find targets and StartCall to store one row per target plus a log
 * entry. Answers, transfers, cancellations, heartbeats and endings then update rows or the log by
 * serial number. UpdateRtcCallLog receives a code chosen here: 1 for AnswerCall, 2 in EndCall, 3
 * for transfers, 4 for CancelCall, 5 for RefuseCall, 6 for TimeoutCall and 7 in ExceptionCall. No
 * method uses a transaction, so each DAO call stands on its own, and a failure midway leaves the
 * earlier steps in place.
 */
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.Service
{
    /// <summary>
    /// RTC服务
    /// </summary>
    public class RTCService : BaseService
    {
        /// <summary>
        /// Readonly, so the DAO fetched in the constructor stays the same for the life of the
        /// instance.
        /// </summary>
        private readonly IRTCServiceDAO DAO;

        /// <summary>
        /// 构造方法
        /// </summary>
        public RTCService()
        {
            DAO = (IRTCServiceDAO) GetDAO("RTCServiceDAO");
        }

        /// <summary>
        /// 发起音视频业务
        /// </summary>
        /// <param name="rtcCallModel"></param>
        /// <returns></returns>
        public List<string> GetDevicesToCall(RtcCallModel rtcCallModel)
        {
            using (var conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }
                // Only FromDevice is used to find targets; StartCall later stores the rest of the
                // model.
                return DAO.GetDevicesToCall(rtcCallModel.FromDevice, conn);
            }
        }

        public List<string> GetDevicesToTransfer(string deviceId, string serial_no)
        {
            using (var conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }
                // The code-3 log update runs before the lookup and its result is discarded, so the
                // log changes even when no transfer target is found.
                DAO.UpdateRtcCallLog(deviceId, serial_no, 3, conn);
                return DAO.GetDevicesToTransfer(deviceId, conn);
            }
        }

        /// <summary>
        /// 异常呼叫-DB设备
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="serial_no"></param>
        public bool ExceptionCall(string deviceId, string serial_no)
        {
            using (var conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }
                // Returns the DAO's update result directly.
                return DAO.UpdateRtcCallLog(deviceId, serial_no, 7, conn);
            }
        }


        /// <summary>
        /// 接受业务、取消业务、拒绝业务、超时业务
        /// </summary>
        /// <param name="action"></param>
        /// <param name="DeviceId"></param>
        /// <param name="rtcCallModel"></param>
        /// <returns></returns>
        public List<string> GetCancelDevicesByDealCall(string action, string DeviceId, RtcCallModel rtcCallModel)
        {
            using (var conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }
                // Actions are matched exactly and case-sensitively, and a null action throws
                // NullReferenceException. An unknown action writes no log entry but still returns
                // the device list. Example: "RefuseCall" writes code 5 for DeviceId, then
                // GetDevicesToCancelCall runs for the same device and serial.
                if (action.Equals("AnswerCall"))
                {
                    DAO.UpdateRtcCallLog(DeviceId, rtcCallModel.SerialNo, 1, conn);
                }
                if (action.Equals("CancelCall"))
                {
                    DAO.UpdateRtcCallLog(DeviceId, rtcCallModel.SerialNo, 4, conn);
                }
                if (action.Equals("RefuseCall"))
                {
                    DAO.UpdateRtcCallLog(DeviceId, rtcCallModel.SerialNo, 5, conn);
                }
                if (action.Equals("TimeoutCall"))
                {
                    DAO.UpdateRtcCallLog(DeviceId, rtcCallModel.SerialNo, 6, conn);
                }

                return DAO.GetDevicesToCancelCall(DeviceId, rtcCallModel.SerialNo, conn);
            }
        }

        /// <summary>
        /// 结束业务
        /// </summary>
        /// <param name="serial_no"></param>
        /// <returns></returns>
        public bool EndCall(string deviceId, string serial_no)
        {
            using (var conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }
                // The log update comes before the row removal. Both results are discarded, and the
                // method returns true whenever neither call throws.
                DAO.UpdateRtcCallLog(deviceId, serial_no, 2, conn);
                DAO.RemoveRtcCall(serial_no, conn);
            }
            return true;
        }

        /// <summary>
        /// 响应音视频呼叫
        /// </summary>
        /// <param name="rtcCallModel">响应业务数据</param>
        /// <returns></returns>
        public bool StartCall(List<string> deviceIdSet, RtcCallModel rtcCallModel)
        {
            using (DbConnection conn = this.GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }
                // Rows already stored for the calling device are removed first, then one row is
                // added per target, and the log entry comes last. With an empty deviceIdSet only
                // the removal and the log entry happen.
                DAO.RemoveRtcCallByDeviceId(rtcCallModel.FromDevice, conn);
                foreach (var rtcAlert in deviceIdSet)
                {
                    DAO.AddRtcCall(rtcAlert, rtcCallModel, conn);
                }
                DAO.AddRtcCallLog(rtcCallModel,conn);
            }
            return true;
        }

        /// <summary>
        /// 保持心跳
        /// </summary>
        /// <param name="serial_no"></param>
        public List<string> KeepRtcCall(string serial_no)
        {
            using (DbConnection conn = this.GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }
                // The heartbeat update for this serial runs before GetRtcCallNoResponse reads on
                // the same connection.
                DAO.KeepRtcCall(serial_no, conn);
                return DAO.GetRtcCallNoResponse(serial_no, conn);
            }
        }
        
        /// <summary>
        /// 删除呼叫对应的所有业务
        /// </summary>
        /// <param name="rtcCallModel"></param>
        public bool RemoveCall(RtcCallModel rtcCallModel)
        {
            using (DbConnection conn = this.GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }
                // Removes rows by serial number only, the same removal EndCall does, but without a
                // log update.
                return DAO.RemoveRtcCall(rtcCallModel.SerialNo, conn);
            }
        }

        /// <summary>
        /// 转接
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="deviceIdSet"></param>
        /// <param name="rtcCallModel"></param>
        /// <returns></returns>
        public bool transferCall(string deviceId, List<string> deviceIdSet, RtcCallModel rtcCallModel)
        {
            using (DbConnection conn = this.GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }
                // Adds rows for the new targets without removing the call's existing rows, then
                // logs code 3 for deviceId. Returns true whenever no exception occurs.
                foreach (var rtcAlert in deviceIdSet)
                {
                    DAO.AddRtcCall(rtcAlert, rtcCallModel, conn);
                }
                DAO.UpdateRtcCallLog(deviceId, rtcCallModel.SerialNo, 3, conn);
            }
            return true;
        }

        /// <summary>
        /// 获取此设备是否存在未接业务
        /// </summary>
        /// <param name="toDeviceId"></param>
        /// <param name="serial_no"></param>
        /// <returns></returns>
        public string IsLiveCall(string toDeviceId, string serial_no)
        {
            using (var conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }
                // Returns the DAO's string unchanged.
                return DAO.IsLiveCall(toDeviceId, serial_no, conn);
            }
        }

        /// <summary>
        /// 标记此设备已接收
        /// </summary>
        /// <param name="toDeviceId"></param>
        /// <param name="serial_no"></param>
        /// <returns></returns>
        public bool ReceiveCall(string toDeviceId, string serial_no)
        {
            using (var conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }
                // Returns the DAO's result for marking this device and serial as received, with no
                // other state changed here.
                return DAO.ReceiveCall(toDeviceId, serial_no, conn);
            }
        }
    }
}
