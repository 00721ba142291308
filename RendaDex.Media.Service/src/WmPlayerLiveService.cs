/*
 * Serves the live channel list and one channel's play address for a device. The constructor looks
 * up the DAO by name. Each call hands the DAO an open connection, and the connection is disposed
 * when the call ends.
 */
using System.Collections.Generic;

using System.Data;
using System.Data.Common;
using RendaDex.Media.DBDAO;
using RendaDex.Media.IDAO;

using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.DB.WM.Player;

namespace RendaDex.Media.Service
{
    public class WmPlayerLiveService : BaseService
    {
        private IWmPlayerLiveDAO WmPlayerLiveDAO;

        public WmPlayerLiveService()
            : base()
        {

            // The DAO is found by a name string. If the object returned does not implement
            // IWmPlayerLiveDAO, the cast throws InvalidCastException when the service is
            // constructed.
            WmPlayerLiveDAO = (IWmPlayerLiveDAO)GetDAO("WmPlayerLiveDAO"); 
        }

        /// <summary>
        /// 获取直播频道列表
        /// </summary>
        public List<Channel> GetChannelList(string DeviceId)
        {
            using (DbConnection conn = GetConnection())
            {
                // The connection is opened only if GetConnection returns it unopened, so the DAO
                // always receives an open connection.
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                return WmPlayerLiveDAO.GetChannelList(conn, DeviceId);
            }
        }

        /// <summary>
        /// 根据频道主键获取播出地址
        /// </summary>
        public Channel GetChannelUrl(string ChannelId,string DeviceId)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }

                // Both the channel ID and the device ID are passed to the DAO, which does the
                // lookup.
                return WmPlayerLiveDAO.GetChannelUrl(conn, ChannelId,DeviceId);
            }
        }

    }
}
