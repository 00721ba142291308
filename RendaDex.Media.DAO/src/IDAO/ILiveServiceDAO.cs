/*
 * Declares storage for live channel categories, channel info, servers and channel groups. Groups
 * are tied to channels through the rel methods, paged listings report totals through an out count,
 * and most writes return a bool and take the acting user's id.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.DB.WM;

namespace RendaDex.Media.IDAO
{
    public interface ILiveServiceDAO
    {
        bool AddCategory(ChannelCategoryModel model, string userId, DbConnection sconn);
        bool AddChannelInfo(ChannelInfoModel model, string userId, DbConnection sconn);
        bool AddGroup(ChannelGroupModel model, string userId, DbConnection sconn);
        /// <summary>
        /// Returns void, unlike the other Add methods here, so no outcome flag comes back. i and p1
        /// are passed through under those names.
        /// </summary>
        void AddGroupChannelRel(int i, string p1, string groupId, string userId, DbConnection sconn);
        bool AddServerInfo(ChannelServerModel model, string userId, DbConnection sconn);
        bool DeleteCategory(List<string> categoryIds, DbConnection sconn);
        bool DeleteChannelGroupRel(List<string> channelIds, DbConnection sconn);
        bool DeleteChannelInfo(List<string> channelIds, DbConnection sconn);
        void DeleteGroup(List<string> groupIds, DbConnection sconn);
        /// <summary>
        /// Both overloads remove group channel links: this one for several groups, the next for a
        /// single group.
        /// </summary>
        void DeleteGroupChannelRel(List<string> groupIds, DbConnection sconn);
        void DeleteGroupChannelRel(string groupId, DbConnection sconn);
        bool DeleteServerInfo(List<string> serverIds, DbConnection sconn);
        /// <summary>
        /// Paged listings share one shape. start and limit pick the page, count gives the total,
        /// and the last string filters by name.
        /// </summary>
        List<ChannelCategoryModel> GetAllCategory(int start, int limit, out int count, string categoryName, DbConnection sconn);
        List<ChannelInfoModel> GetAllChannelInfo(int start, int limit, out int count, string channelName, DbConnection sconn);
        List<ChannelGroupModel> GetAllGroup(int start, int limit, out int count, string groupName, DbConnection sconn, UserModel user);
        List<ChannelServerModel> GetAllServerInfo(int start, int limit, out int count, string serverName, string serverType, DbConnection sconn);
        /// <summary>
        /// Together with GetCanSelectedChannel this splits channels for one group into those
        /// already chosen and those still open to choose.
        /// </summary>
        List<ChannelInfoModel> GetAlreadySelectedChannel(string groupId, DbConnection sconn);
        List<ChannelInfoModel> GetCanSelectedChannel(string groupId, DbConnection sconn);
        bool ModifyCategory(ChannelCategoryModel model, string userId, DbConnection sconn);
        bool ModifyChannelInfo(ChannelInfoModel model, string userId, DbConnection sconn);
        bool ModifyServerInfo(ChannelServerModel model, string userId, DbConnection sconn);
        List<WmWardModel> SelectWardByLive(DbConnection sconn, UserModel user);
    }
}
