/*
 * Manages live TV data: channel categories, stream servers, channels, and channel groups that hold
 * ordered channel lists through wmchannelgroupref. Paged lists run a count and then a page query
 * over one shared where clause and parameter list, adding @start and @limit only after counting.
 * Deleting groups or channels leaves their wmchannelgroupref rows, which callers remove with
 * DeleteGroupChannelRel or DeleteChannelGroupRel. Group visibility and the ward list come from the
 * WmRights base, through the current user.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.DB.WM;

namespace RendaDex.Media.DBDAO
{
    /// <summary>
    /// Live TV: channel categories (wmchannelcategory), stream servers (wmchannelserver),
    /// channels (wmchannel) and channel groups (wmchannelgroup, one for the whole hospital and one
    /// a ward) with their channels in order (wmchannelgroupref).
    /// </summary>
    public class LiveServiceDAO : WmRights, ILiveServiceDAO
    {
        /// <summary>
        /// Returns the text placed inside in (...) and adds its parameters to parms, which is why
        /// each caller passes that same list to the statement.
        /// </summary>
        private static string Ids(List<string> ids, List<DbParameter> parms)
        {
            return InList(ids, parms);
        }

        public List<ChannelGroupModel> GetAllGroup(int start, int limit, out int count, string groupName, DbConnection sconn, UserModel user)
        {
            var parms = new List<DbParameter>();
            // A group is visible when it serves the whole hospital (WardCode 'all') or a ward the
            // user has rights for. The name filter is added to the same clause and the same
            // parameter list.
            string where = " where (g.`WardCode` = 'all' or " + WardRights("g.`WardCode`", user, parms) + ")" + Like("g.`Name`", groupName, "@name", parms);
            // The count runs before @start and @limit join parms, so it covers all matches and not
            // just one page.
            count = Count(sconn, "select count(1) from `wmchannelgroup` g" + where, parms.ToArray());
            parms.Add(P("@start", start));
            parms.Add(P("@limit", limit));
            // start is a row offset, not a page number: start 20 with limit 10 returns rows 21 to
            // 30. The ward's current name from wmward wins over the copy stored on the group, and
            // default groups come first.
            return Query<ChannelGroupModel>(sconn, "select g.*, ifnull(w.`WardName`, g.`WardName`) as WardName from `wmchannelgroup` g left join `wmward` w on w.`WardCode` = g.`WardCode`" + where + " order by g.`IsDefault` desc, g.`CreateTime` limit @start, @limit", parms.ToArray());
        }

        /// <summary>
        /// Adds the group, or renames it when it has an id; false when another group already
        /// stands for its ward (or for the whole hospital).
        /// </summary>
        public bool AddGroup(ChannelGroupModel model, string userId, DbConnection sconn)
        {
            // A new group has no Id, so '' is compared and every existing group counts, while an
            // existing group skips itself. For example, renaming a ward's group passes, but a
            // second group with the same Belong and WardCode returns false before anything is
            // written.
            if (Count(sconn, "select count(1) from `wmchannelgroup` where `Belong` = @belong and `WardCode` = @ward and `Id` <> @id", P("@belong", model.Belong), P("@ward", model.WardCode), P("@id", model.Id ?? "")) > 0)
                return false;
            model.ModifyId = userId;
            model.ModifyTime = DateTime.Now;
            // A non-empty Id means a rename, and the create fields are left as they were.
            if (!string.IsNullOrEmpty(model.Id))
                return Update(sconn, "wmchannelgroup", model, "Id", "Name", "Belong", "WardCode", "WardName", "IsDefault", "ModifyId", "ModifyTime") > 0;
            model.Id = NewID();
            model.CreateId = userId;
            // CreateTime takes ModifyTime, so both record the same instant.
            model.CreateTime = model.ModifyTime;
            return Insert(sconn, "wmchannelgroup", model, "Id", "Name", "Belong", "WardCode", "WardName", "IsDefault", "CreateId", "CreateTime", "ModifyId", "ModifyTime") > 0;
        }

        public void DeleteGroup(List<string> groupIds, DbConnection sconn)
        {
            var parms = new List<DbParameter>();
            // Only group rows are deleted; their channel links stay until DeleteGroupChannelRel
            // removes them.
            Execute(sconn, "delete from `wmchannelgroup` where `Id` in (" + Ids(groupIds, parms) + ")", parms.ToArray());
        }

        public void DeleteGroupChannelRel(List<string> groupIds, DbConnection sconn)
        {
            var parms = new List<DbParameter>();
            Execute(sconn, "delete from `wmchannelgroupref` where `GroupId` in (" + Ids(groupIds, parms) + ")", parms.ToArray());
        }

        public void DeleteGroupChannelRel(string groupId, DbConnection sconn)
        {
            DeleteGroupChannelRel(new List<string> { groupId }, sconn);
        }

        public void AddGroupChannelRel(int i, string p1, string groupId, string userId, DbConnection sconn)
        {
            // i becomes OrderNo, the channel's place in the group that GetAlreadySelectedChannel
            // sorts by, and p1 is the channel id. The row is only inserted, so rewriting a group's
            // order means deleting its links first.
            Execute(sconn, "insert into `wmchannelgroupref` (`Id`, `GroupId`, `ChannelId`, `OrderNo`, `CreateId`, `CreateTime`) values (@id, @group, @channel, @order, @user, now())",
                P("@id", NewID()), P("@group", groupId), P("@channel", p1), P("@order", i), P("@user", userId));
        }

        /// <summary>
        /// Drops the channels from every group; true once done (a channel may be in none).
        /// </summary>
        public bool DeleteChannelGroupRel(List<string> channelIds, DbConnection sconn)
        {
            var parms = new List<DbParameter>();
            Execute(sconn, "delete from `wmchannelgroupref` where `ChannelId` in (" + Ids(channelIds, parms) + ")", parms.ToArray());
            // Returns true even when no link existed, since the delete's row count is not checked.
            return true;
        }

        /// <summary>
        /// group_concat joins a channel's group ids and group names with commas, both ordered by
        /// GroupId, so the nth name belongs to the nth id. Both are NULL for a channel that is in
        /// no group.
        /// </summary>
        private const string ChannelSelect = "select c.*, t.`Name` as ChannelCateName, s.`Name` as ServerName, (select group_concat(r.`GroupId` order by r.`GroupId`) from `wmchannelgroupref` r where r.`ChannelId` = c.`Id`) as GroupIds, "
            + "(select group_concat(g.`Name` order by r.`GroupId`) from `wmchannelgroupref` r join `wmchannelgroup` g on g.`Id` = r.`GroupId` where r.`ChannelId` = c.`Id`) as GroupNames "
            + "from `wmchannel` c left join `wmchannelcategory` t on t.`Id` = c.`ChannelCateId` left join `wmchannelserver` s on s.`Id` = c.`ServerId`";

        public List<ChannelInfoModel> GetCanSelectedChannel(string groupId, DbConnection sconn)
        {
            // Lists the channels not yet in the group. `OrderNo` + 0 makes MySQL sort it as a
            // number, so 9 comes before 10 even when it is stored as text.
            return Query<ChannelInfoModel>(sconn, ChannelSelect + " where not exists (select 1 from `wmchannelgroupref` r where r.`ChannelId` = c.`Id` and r.`GroupId` = @group) order by c.`OrderNo` + 0, c.`ChannelName`", P("@group", groupId));
        }

        public List<ChannelInfoModel> GetAlreadySelectedChannel(string groupId, DbConnection sconn)
        {
            // The join keeps only the group's channels and sorts them by their place in the group,
            // not by the channel's own OrderNo.
            return Query<ChannelInfoModel>(sconn, ChannelSelect + " join `wmchannelgroupref` o on o.`ChannelId` = c.`Id` and o.`GroupId` = @group order by o.`OrderNo`", P("@group", groupId));
        }

        public List<ChannelCategoryModel> GetAllCategory(int start, int limit, out int count, string categoryName, DbConnection sconn)
        {
            var parms = new List<DbParameter>();
            // where 1 = 1 gives the name filter a clause to join, whether or not it adds a
            // condition.
            string where = " where 1 = 1" + Like("`Name`", categoryName, "@name", parms);
            count = Count(sconn, "select count(1) from `wmchannelcategory`" + where, parms.ToArray());
            parms.Add(P("@start", start));
            parms.Add(P("@limit", limit));
            return Query<ChannelCategoryModel>(sconn, "select * from `wmchannelcategory`" + where + " order by `OrderNo` + 0, `Name` limit @start, @limit", parms.ToArray());
        }

        public bool AddCategory(ChannelCategoryModel model, string userId, DbConnection sconn)
        {
            // Any Id already on the model is replaced, and creator and modifier start as the same
            // user and time.
            model.Id = NewID();
            model.CreateId = model.ModifyId = userId;
            model.CreateTime = model.ModifyTime = DateTime.Now;
            return Insert(sconn, "wmchannelcategory", model, "Id", "Name", "OrderNo", "CreateId", "CreateTime", "ModifyId", "ModifyTime") > 0;
        }

        public bool ModifyCategory(ChannelCategoryModel model, string userId, DbConnection sconn)
        {
            model.ModifyId = userId;
            model.ModifyTime = DateTime.Now;
            // Create fields are not written, so they keep their first values.
            return Update(sconn, "wmchannelcategory", model, "Id", "Name", "OrderNo", "ModifyId", "ModifyTime") > 0;
        }

        public bool DeleteCategory(List<string> categoryIds, DbConnection sconn)
        {
            var parms = new List<DbParameter>();
            // Returns false when none of the ids matched a row.
            return Execute(sconn, "delete from `wmchannelcategory` where `Id` in (" + Ids(categoryIds, parms) + ")", parms.ToArray()) > 0;
        }

        public List<ChannelServerModel> GetAllServerInfo(int start, int limit, out int count, string serverName, string serverType, DbConnection sconn)
        {
            var parms = new List<DbParameter>();
            string where = " where 1 = 1" + Like("`Name`", serverName, "@name", parms);
            // The type filter is an exact match and applies only when serverType is given.
            if (!string.IsNullOrEmpty(serverType)) { where += " and `Type` = @type"; parms.Add(P("@type", serverType)); }
            count = Count(sconn, "select count(1) from `wmchannelserver`" + where, parms.ToArray());
            parms.Add(P("@start", start));
            parms.Add(P("@limit", limit));
            return Query<ChannelServerModel>(sconn, "select * from `wmchannelserver`" + where + " order by `OrderNo` + 0, `Name` limit @start, @limit", parms.ToArray());
        }

        public bool AddServerInfo(ChannelServerModel model, string userId, DbConnection sconn)
        {
            model.Id = NewID();
            model.CreateId = model.ModifyId = userId;
            model.CreateTime = model.ModifyTime = DateTime.Now;
            return Insert(sconn, "wmchannelserver", model, "Id", "Name", "Ip", "Port", "PublishPath", "Type", "Protocol", "Enable", "OrderNo", "CreateId", "CreateTime", "ModifyId", "ModifyTime") > 0;
        }

        public bool ModifyServerInfo(ChannelServerModel model, string userId, DbConnection sconn)
        {
            model.ModifyId = userId;
            model.ModifyTime = DateTime.Now;
            return Update(sconn, "wmchannelserver", model, "Id", "Name", "Ip", "Port", "PublishPath", "Type", "Protocol", "Enable", "OrderNo", "ModifyId", "ModifyTime") > 0;
        }

        public bool DeleteServerInfo(List<string> serverIds, DbConnection sconn)
        {
            var parms = new List<DbParameter>();
            return Execute(sconn, "delete from `wmchannelserver` where `Id` in (" + Ids(serverIds, parms) + ")", parms.ToArray()) > 0;
        }

        public List<ChannelInfoModel> GetAllChannelInfo(int start, int limit, out int count, string channelName, DbConnection sconn)
        {
            var parms = new List<DbParameter>();
            string where = " where 1 = 1" + Like("c.`ChannelName`", channelName, "@name", parms);
            count = Count(sconn, "select count(1) from `wmchannel` c" + where, parms.ToArray());
            parms.Add(P("@start", start));
            parms.Add(P("@limit", limit));
            // Pages ChannelSelect with the channel-name filter; the count and the page share one
            // where clause.
            return Query<ChannelInfoModel>(sconn, ChannelSelect + where + " order by c.`OrderNo` + 0, c.`ChannelName` limit @start, @limit", parms.ToArray());
        }

        public bool AddChannelInfo(ChannelInfoModel model, string userId, DbConnection sconn)
        {
            model.Id = NewID();
            model.CreateId = model.ModifyId = userId;
            model.CreateTime = model.ModifyTime = DateTime.Now;
            return Insert(sconn, "wmchannel", model, "Id", "ServiceName", "ChannelName", "ChannelCateId", "ServerId", "Enable", "OrderNo", "Path", "CreateId", "CreateTime", "ModifyId", "ModifyTime") > 0;
        }

        public bool ModifyChannelInfo(ChannelInfoModel model, string userId, DbConnection sconn)
        {
            model.ModifyId = userId;
            model.ModifyTime = DateTime.Now;
            return Update(sconn, "wmchannel", model, "Id", "ServiceName", "ChannelName", "ChannelCateId", "ServerId", "Enable", "OrderNo", "Path", "ModifyId", "ModifyTime") > 0;
        }

        public bool DeleteChannelInfo(List<string> channelIds, DbConnection sconn)
        {
            var parms = new List<DbParameter>();
            // Links in wmchannelgroupref are not removed here; DeleteChannelGroupRel does that.
            return Execute(sconn, "delete from `wmchannel` where `Id` in (" + Ids(channelIds, parms) + ")", parms.ToArray()) > 0;
        }

        public List<WmWardModel> SelectWardByLive(DbConnection sconn, UserModel user)
        {
            return Wards(sconn, user);
        }
    }
}
