/*
 * Lists the live channels of the group chosen for a terminal and looks up one of them, both
 * through one select that builds each stream address in SQL.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB.WM.Player;

namespace RendaDex.Media.DBDAO
{
    /// <summary>
    /// The channels of the terminal's ward's channel group (else the default group), in order,
    /// each with its stream address on its server: protocol://ip:port/publish path/channel path.
    /// </summary>
    public class WmPlayerLiveDAO : WmPlayerDAO, IWmPlayerLiveDAO
    {
        /// <summary>
        /// Slashes are trimmed and empty parts turned into null, so concat_ws skips them:
        /// PublishPath '/live/' and Path 'ch1' give 'live/ch1' after the port. Protocol defaults to
        /// http, and a channel without a server gets a null address.
        /// </summary>
        private const string Select = "select c.`Id` as ChannelId, c.`ChannelName`, concat(ifnull(s.`Protocol`, 'http'), '://', s.`Ip`, ':', s.`Port`, '/', concat_ws('/', nullif(trim(both '/' from s.`PublishPath`), ''), nullif(trim(both '/' from c.`Path`), ''))) as ChannelUrl, "
            + "ifnull(r.`OrderNo`, 0) as ChannelOrder, k.`Name` as CateName, ifnull(k.`OrderNo` + 0, 0) as CateOrder from `wmchannel` c join `wmchannelgroupref` r on r.`ChannelId` = c.`Id` "
            + "left join `wmchannelserver` s on s.`Id` = c.`ServerId` left join `wmchannelcategory` k on k.`Id` = c.`ChannelCateId` where ifnull(c.`Enable`, '1') <> '0' and r.`GroupId` = (select g.`Id` from `wmchannelgroup` g "
            + "where g.`WardCode` in " + DeviceWards + " or g.`IsDefault` = '1' order by g.`WardCode` in " + DeviceWards + " desc limit 1)";

        public List<Channel> GetChannelList(DbConnection conn, string DeviceId)
        {
            return Query<Channel>(conn, Select + " order by r.`OrderNo`", P("@device", DeviceId));
        }

        public Channel GetChannelUrl(DbConnection conn, string ChannelId, string DeviceId)
        {
            // The channel must also belong to the terminal's group, so an id from another group
            // returns no row.
            return QueryOne<Channel>(conn, Select + " and c.`Id` = @id", P("@device", DeviceId), P("@id", ChannelId));
        }
    }
}
