/*
 * Manages synchronised-playback groups and their member players in one table, telling the two
 * kinds of row apart by Value: empty for a group, a device id for a member. Every member query or
 * delete therefore tests Value <> '' and every group query tests Value = '', so one kind is never
 * taken for the other, even when a group's name equals a group id. Members point to their group
 * through Name, so deleting a group takes DeleteSycGroupByGroupId for its own row and
 * DeletePlayerByGroupId for its members.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.DBDAO
{
    /// <summary>
    /// Synchronised-playback groups (table sycgroup, the sysconfig columns). A group is a row with
    /// an empty Value, its TagKey the group id and Name its name; a member is a row whose Value is
    /// the player's device id and Name the group id, State "m" for the master, "b" for the others.
    /// </summary>
    public class SycGroupDAO : BaseDAO, ISycGroupDAO
    {
        private static readonly string[] Columns = { "TagKey", "Value", "Name", "State", "Remark", "CreateTime", "ModifyTime", "CreateUserId", "ModifyUserId" };
        /// <summary>
        /// Selects member rows with their player's id and name and one IP from playerattribute. The
        /// left join keeps members whose device id matches no player, with null player fields, and
        /// limit 1 takes a single ip value when a player has several. The text ends in a where
        /// clause, so callers append and-conditions to it.
        /// </summary>
        private const string Members = "select s.*, p.`Id` as PlayerId, p.`Name` as PlayerName, " +
            "(select a.`Value` from `playerattribute` a where a.`PlayerId` = p.`Id` and a.`Name` = 'ip' limit 1) as PlayerIP " +
            "from `sycgroup` s left join `player` p on p.`DeviceId` = s.`Value` where s.`Value` <> ''";

        public bool AddSycGroup(SycGroupModel model, DbConnection conn)
        {
            if (string.IsNullOrEmpty(model.TagKey)) model.TagKey = NewID();
            // Clearing Value makes the row a group rather than a member; any device id the caller
            // put there is dropped.
            model.Value = string.Empty;
            return Insert(conn, "sycgroup", model, Columns) > 0;
        }

        public void SaveSycGroup(SycGroupModel model, DbConnection conn)
        {
            if (string.IsNullOrEmpty(model.TagKey)) model.TagKey = NewID();
            // Members default to "b"; a caller that wants the master passes "m". Value is not
            // touched, so the caller must already have put the device id there.
            if (string.IsNullOrEmpty(model.State)) model.State = "b";
            model.CreateTime = model.ModifyTime = DateTime.Now;
            Insert(conn, "sycgroup", model, Columns);
        }

        public bool DeletePlayerByDeviceIds(string groupId, List<string> deviceList, DbConnection conn)
        {
            var parms = new List<DbParameter> { P("@groupId", groupId) };
            // Value <> '' keeps the group's own row out even if deviceList holds an empty id; true
            // means at least one member was removed.
            return Execute(conn, "delete from `sycgroup` where `Name` = @groupId and `Value` <> '' and `Value` in (" + InList(deviceList, parms) + ")", parms.ToArray()) > 0;
        }

        public void DeletePlayerByGroupId(string groupId, DbConnection conn)
        {
            Execute(conn, "delete from `sycgroup` where `Name` = @groupId and `Value` <> ''", P("@groupId", groupId));
        }

        public bool DeleteSycGroupByGroupId(string groupId, DbConnection conn)
        {
            return Execute(conn, "delete from `sycgroup` where `TagKey` = @groupId and `Value` = ''", P("@groupId", groupId)) > 0;
        }

        public List<SycGroupModel> FindAllSycGroup(DbConnection conn)
        {
            return Query<SycGroupModel>(conn, "select * from `sycgroup` where `Value` = '' order by `CreateTime`");
        }

        /// <summary>
        /// The members among deviceIds that are in a group already (this one or another).
        /// </summary>
        public List<SycGroupModel> FindExistPlayers(string groupId, List<string> deviceIds, DbConnection conn)
        {
            var parms = new List<DbParameter>();
            return Query<SycGroupModel>(conn, "select * from `sycgroup` where `Value` <> '' and `Value` in (" + InList(deviceIds, parms) + ")", parms.ToArray());
        }

        public SycGroupModel FindPlayerByDeviceId(string deviceId, DbConnection conn)
        {
            // Value <> '' makes an empty deviceId find nothing rather than a group row.
            return QueryOne<SycGroupModel>(conn, "select * from `sycgroup` where `Value` = @deviceId and `Value` <> ''", P("@deviceId", deviceId));
        }

        public List<SycGroupModel> FindPlayerPageByGroupId(string groupId, int start, int limit, string sort, string direction, string filter, DbConnection conn)
        {
            // sort is used only if, trimmed, it names one of Columns ignoring case; otherwise
            // TagKey is used, and " name " orders by name. Only "desc", in any letter case, gives
            // descending order; null or anything else gives asc.
            string order = Array.Exists(Columns, c => c.Equals((sort ?? "").Trim(), StringComparison.OrdinalIgnoreCase)) ? sort.Trim() : "TagKey";
            string dir = "desc".Equals(direction, StringComparison.OrdinalIgnoreCase) ? "desc" : "asc";
            // filter goes after the group condition and before order by, so it must start with "
            // and " and may use the alias s. GetCountByGroupId places it the same way, so the
            // count matches the pages.
            return Query<SycGroupModel>(conn, Members + " and s.`Name` = @groupId" + filter + " order by s.`" + order + "` " + dir + " limit @start, @limit",
                P("@groupId", groupId), P("@start", start), P("@limit", limit));
        }

        public List<SycGroupModel> FindPlayersByGroupId(string Name, DbConnection conn)
        {
            return Query<SycGroupModel>(conn, "select * from `sycgroup` where `Name` = @groupId and `Value` <> '' order by `TagKey`", P("@groupId", Name));
        }

        /// <summary>
        /// The group's members with their players' IP addresses.
        /// </summary>
        public List<SycGroupModel> FindSyncMedicalPlayersByGroupId(string Name, DbConnection conn)
        {
            return Query<SycGroupModel>(conn, Members + " and s.`Name` = @groupId order by s.`TagKey`", P("@groupId", Name));
        }

        public int GetCountByGroupId(string groupId, string filter, DbConnection conn)
        {
            return Count(conn, "select count(1) from `sycgroup` s where s.`Value` <> '' and s.`Name` = @groupId" + filter, P("@groupId", groupId));
        }

        public bool IsExistGroupName(string groupName, DbConnection conn)
        {
            return Count(conn, "select count(1) from `sycgroup` where `Value` = '' and `Name` = @name", P("@name", groupName)) > 0;
        }

        /// <summary>
        /// An empty deviceId sets the state of every member of the group.
        /// </summary>
        public bool UpdateSycGroupState(string groupId, string deviceId, string state, DbConnection conn)
        {
            // A null deviceId is treated like an empty one. In both branches the result is true
            // when at least one row was updated.
            if (string.IsNullOrEmpty(deviceId))
            {
                return Execute(conn, "update `sycgroup` set `State` = @state, `ModifyTime` = @now where `Name` = @groupId and `Value` <> ''",
                    P("@state", state), P("@now", DateTime.Now), P("@groupId", groupId)) > 0;
            }
            return Execute(conn, "update `sycgroup` set `State` = @state, `ModifyTime` = @now where `Name` = @groupId and `Value` = @deviceId",
                P("@state", state), P("@now", DateTime.Now), P("@groupId", groupId), P("@deviceId", deviceId)) > 0;
        }
    }
}
