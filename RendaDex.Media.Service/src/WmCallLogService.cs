using System;
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.DB.WM;

namespace RendaDex.Media.Service
{
    /// <summary>
    /// The terminals' call log.
    /// </summary>
    public class WmCallLogService : BaseService
    {
        private IWmCallLogDAO DAO;

        public WmCallLogService()
        {
            DAO = (IWmCallLogDAO)GetDAO("WmCallLogDAO");
        }

        /// <summary>
        /// A page of the calls from from (inclusive) to to (exclusive), of the ward (the user's
        /// wards when none) and of the call type when one is given, newest first.
        /// </summary>
        public IList<WmRtcCallLogModel> GetCallLog(int start, int limit, out int count, string wardCode, string callType, DateTime from, DateTime to, UserModel user)
        {
            using (DbConnection conn = GetConnection())
            {
                return DAO.GetCallLog(start, limit, out count, wardCode, callType, from, to, user, conn);
            }
        }
    }
}
