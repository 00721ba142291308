/*
 * Declares call log access: a paged read filtered by ward code, call type, a from-to time range
 * and a UserModel; a lookup of devices to call; and inserts of log entries and record files.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.DB.WM;

namespace RendaDex.Media.IDAO
{
    public interface IWmCallLogDAO
    {
        IList<WmRtcCallLogModel> GetCallLog(int start, int limit, out int count, string wardCode, string callType, DateTime from, DateTime to, UserModel user, DbConnection conn);
        List<RendaDex.Media.Model.DB.WM.Player.PlayerInfo> GetDevicesToCall(string deviceId, string code, DbConnection conn);
        void AddCallLog(RendaDex.Media.Model.DB.WM.Player.CallServerLog log, DbConnection conn);
        void AddRecordFile(UploadRecordFileModel model, DbConnection conn);
    }
}
