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
    }
}
