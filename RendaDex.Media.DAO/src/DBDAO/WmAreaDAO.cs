/*
 * Manages wards, departments, the links between wards and departments, rooms, beds, and the
 * bindings of player terminals to them. Each list method builds one where clause and one parameter
 * list, runs a count and then the same query with limit, so the count describes the whole filter
 * and not just the page. Ids turns a list into an in-list, and Page appends @start and @limit
 * last. Deletes clear link rows or detach beds before removing the rows those point at, and
 * setting a host rebinds a player that has no row in that ward.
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
    /// Wards (wmward), departments (wmdept) joined to wards by wmwarddeptref, rooms (wmwardroom),
    /// beds (wmwardbed) and the terminals (players) bound to a ward, its room or bed, with the host
    /// terminal they call (wmtvwardref). A terminal stands in one ward at a time.
    /// </summary>
    public class WmAreaDAO : BaseDAO, IWmAreaDAO
    {
        /// <summary>
        /// null becomes an empty list, so callers may pass null; the in-list text and its values
        /// are both filled from this one call.
        /// </summary>
        private static string Ids(List<string> ids, List<DbParameter> parms)
        {
            return InList(ids ?? new List<string>(), parms);
        }

        /// <summary>
        /// Appends the paging values to the same list and returns it, so they follow any filter
        /// values; start is the offset and limit the row count.
        /// </summary>
        private static List<DbParameter> Page(List<DbParameter> parms, int start, int limit)
        {
            parms.Add(P("@start", start));
            parms.Add(P("@limit", limit));
            return parms;
        }

        #region wards and departments

        public List<WmWardModel> GetAllWmWardInfo(int start, int limit, out int count, string moduleName, List<string> WardCode, DbConnection connection)
        {
            var parms = new List<DbParameter>();
            // 1 = 1 lets every filter below begin with "and", whichever of them apply.
            string where = " where 1 = 1";
            // A list holding "all" lifts the ward restriction; otherwise only the listed codes are
            // kept.
            if (WardCode == null || !WardCode.Contains("all")) where += " and w.`WardCode` in (" + Ids(WardCode, parms) + ")";
            if (!string.IsNullOrEmpty(moduleName)) { where += " and w.`WardName` like concat('%', @name, '%')"; parms.Add(P("@name", moduleName)); }
            count = Count(connection, "select count(1) from `wmward` w" + where, parms.ToArray());
            // DeptName holds the ward's department names joined by group_concat with its default
            // comma, in link order. OrderNo + 0 sorts numerically, so a text value of 10 comes
            // after 9.
            return Query<WmWardModel>(connection, "select w.*, (select group_concat(d.`DeptName` order by r.`OrderNo`) from `wmwarddeptref` r join `wmdept` d on d.`Id` = r.`DeptId` where r.`WardId` = w.`Id`) as DeptName from `wmward` w"
                + where + " order by w.`OrderNo` + 0, w.`WardCode` limit @start, @limit", Page(parms, start, limit).ToArray());
        }

        public bool AddWmWardInfo(WmWardModel model, string userId, DbConnection connection)
        {
            model.Id = NewID();
            model.Name = model.Name ?? model.WardName;
            model.CreateId = model.ModifyId = userId;
            model.CreateTime = model.ModifyTime = DateTime.Now;
            // Only the listed properties are written; true when the row went in.
            return Insert(connection, "wmward", model, "Id", "WardCode", "Name", "WardName", "Type", "OrderNo", "CreateId", "CreateTime", "ModifyId", "ModifyTime") > 0;
        }

        public bool ModifyWmWardInfo(WmWardModel model, string userId, DbConnection connection)
        {
            model.ModifyId = userId;
            model.ModifyTime = DateTime.Now;
            // A null WardCode keeps the stored code through ifnull; WardName is written to both
            // WardName and Name, and the modify time comes from the database's now().
            return Execute(connection, "update `wmward` set `WardCode` = ifnull(@code, `WardCode`), `WardName` = @name, `Name` = @name, `Type` = @type, `OrderNo` = @order, `ModifyId` = @user, `ModifyTime` = now() where `Id` = @id",
                P("@id", model.Id), P("@code", model.WardCode), P("@name", model.WardName), P("@type", model.Type), P("@order", model.OrderNo), P("@user", userId)) > 0;
        }

        public bool DeleteWmWardInfo(List<string> WmWardIds, DbConnection connection)
        {
            var parms = new List<DbParameter>();
            string ids = Ids(WmWardIds, parms);
            // One parms array serves both statements because they use the same placeholders; the
            // links go first so none are left naming a removed ward. True only when at least one
            // ward row is deleted.
            Execute(connection, "delete from `wmwarddeptref` where `WardId` in (" + ids + ")", parms.ToArray());
            return Execute(connection, "delete from `wmward` where `Id` in (" + ids + ")", parms.ToArray()) > 0;
        }

        public int GetWardRefInfoMaxOrderNO(DbConnection connection)
        {
            // ifnull gives 0 for an empty table; + 0 takes the maximum numerically, so between 9
            // and 10 it returns 10.
            return Count(connection, "select ifnull(max(`OrderNo` + 0), 0) from `wmward`");
        }

        public List<WmDeptModel> GetAllWmDeptInfo(int start, int limit, out int count, string categoryName, DbConnection connection)
        {
            var parms = new List<DbParameter>();
            string where = string.IsNullOrEmpty(categoryName) ? "" : " where d.`DeptName` like concat('%', @name, '%')";
            // @name is added only along with its filter; the paging values follow through Page.
            if (where != "") parms.Add(P("@name", categoryName));
            count = Count(connection, "select count(1) from `wmdept` d" + where, parms.ToArray());
            // WardName lists the department's wards, comma-joined in link order.
            return Query<WmDeptModel>(connection, "select d.*, (select group_concat(w.`WardName` order by r.`OrderNo`) from `wmwarddeptref` r join `wmward` w on w.`Id` = r.`WardId` where r.`DeptId` = d.`Id`) as WardName from `wmdept` d"
                + where + " order by d.`OrderNo` + 0, d.`DeptCode` limit @start, @limit", Page(parms, start, limit).ToArray());
        }

        public bool AddWmDeptInfo(WmDeptModel model, string userId, DbConnection connection)
        {
            model.Id = NewID();
            model.CreateId = model.ModifyId = userId;
            model.CreateTime = model.ModifyTime = DateTime.Now;
            return Insert(connection, "wmdept", model, "Id", "DeptCode", "DeptName", "Type", "OrderNo", "CreateId", "CreateTime", "ModifyId", "ModifyTime") > 0;
        }

        public bool ModifyWmDeptInfo(WmDeptModel model, string userId, DbConnection connection)
        {
            // As with wards, a null DeptCode keeps the stored code.
            return Execute(connection, "update `wmdept` set `DeptCode` = ifnull(@code, `DeptCode`), `DeptName` = @name, `Type` = @type, `OrderNo` = @order, `ModifyId` = @user, `ModifyTime` = now() where `Id` = @id",
                P("@id", model.Id), P("@code", model.DeptCode), P("@name", model.DeptName), P("@type", model.Type), P("@order", model.OrderNo), P("@user", userId)) > 0;
        }

        public bool DeleteWmDeptInfo(List<string> WmWardIds, DbConnection connection)
        {
            var parms = new List<DbParameter>();
            string ids = Ids(WmWardIds, parms);
            // Clears the department links before the departments themselves; the ids are
            // department ids whatever the parameter is called.
            Execute(connection, "delete from `wmwarddeptref` where `DeptId` in (" + ids + ")", parms.ToArray());
            return Execute(connection, "delete from `wmdept` where `Id` in (" + ids + ")", parms.ToArray()) > 0;
        }

        public int GetDeptInfoMaxOrderNO(DbConnection connection)
        {
            return Count(connection, "select ifnull(max(`OrderNo` + 0), 0) from `wmdept`");
        }

        /// <summary>
        /// Empties the ward of departments; true once done.
        /// </summary>
        public bool DeleteWmWardRel(string WmWardId, DbConnection connection)
        {
            Execute(connection, "delete from `wmwarddeptref` where `WardId` = @id", P("@id", WmWardId));
            return true;
        }

        /// <summary>
        /// Takes the department out of every ward; true once done.
        /// </summary>
        public bool DeleteWmDeptRel(string WmDeptId, DbConnection connection)
        {
            Execute(connection, "delete from `wmwarddeptref` where `DeptId` = @id", P("@id", WmDeptId));
            return true;
        }

        public bool AddWmWardRel(int i, string p1, string WmWardId, string userId, DbConnection connection)
        {
            // p1 goes in as the department id and WmWardId as the ward; i becomes the link's
            // OrderNo, which orders the selected lists and the group_concat names.
            return AddRel(i, WmWardId, p1, userId, connection);
        }

        public bool AddWmDeptRel(int i, string p1, string WmDeptId, string userId, DbConnection connection)
        {
            // Here p1 is the ward id and WmDeptId the department, the reverse of AddWmWardRel.
            return AddRel(i, p1, WmDeptId, userId, connection);
        }

        private static bool AddRel(int i, string wardId, string deptId, string userId, DbConnection connection)
        {
            // Each call adds a new link row with its own id; nothing here looks for an existing
            // link of the same pair.
            return Execute(connection, "insert into `wmwarddeptref` (`Id`, `WardId`, `DeptId`, `OrderNo`, `CreateId`, `CreateTime`) values (@id, @ward, @dept, @order, @user, now())",
                P("@id", NewID()), P("@ward", wardId), P("@dept", deptId), P("@order", i), P("@user", userId)) > 0;
        }

        /// <summary>
        /// The departments (as Id and Name) not in the ward.
        /// </summary>
        public List<PlayerModel> GetCanSelectedDept(string WardCodeId, DbConnection connection)
        {
            // not exists keeps departments with no link to this ward, including those linked only
            // to other wards, ordered numerically by the department's own OrderNo.
            return Query<PlayerModel>(connection, "select d.`Id`, d.`DeptName` as Name from `wmdept` d where not exists (select 1 from `wmwarddeptref` r where r.`DeptId` = d.`Id` and r.`WardId` = @id) order by d.`OrderNo` + 0", P("@id", WardCodeId));
        }

        public List<PlayerModel> GetAlreadySelectedDept(string WardCodeId, DbConnection connection)
        {
            // Ordered by the link's OrderNo, the order given when the department was added to the
            // ward.
            return Query<PlayerModel>(connection, "select d.`Id`, d.`DeptName` as Name from `wmdept` d join `wmwarddeptref` r on r.`DeptId` = d.`Id` where r.`WardId` = @id order by r.`OrderNo`", P("@id", WardCodeId));
        }

        /// <summary>
        /// The wards (as Id and Name) the department is not in.
        /// </summary>
        public List<PlayerModel> GetCanSelectedWard(string DeptCodeId, DbConnection connection)
        {
            // The same selection as GetCanSelectedDept, seen from the department's side.
            return Query<PlayerModel>(connection, "select w.`Id`, w.`WardName` as Name from `wmward` w where not exists (select 1 from `wmwarddeptref` r where r.`WardId` = w.`Id` and r.`DeptId` = @id) order by w.`OrderNo` + 0", P("@id", DeptCodeId));
        }

        public List<PlayerModel> GetAlreadySelectedWard(string DeptCodeId, DbConnection connection)
        {
            return Query<PlayerModel>(connection, "select w.`Id`, w.`WardName` as Name from `wmward` w join `wmwarddeptref` r on r.`WardId` = w.`Id` where r.`DeptId` = @id order by r.`OrderNo`", P("@id", DeptCodeId));
        }

        #endregion

        #region rooms and beds

        public List<WmWardRoomModel> GetAllWmWardRoomInfo(int start, int limit, out int count, string categoryName, string WardCode, DbConnection connection)
        {
            var parms = new List<DbParameter>();
            // Each filter adds its own parameter, so only the values the where names are bound.
            string where = " where 1 = 1";
            if (!string.IsNullOrEmpty(WardCode)) { where += " and r.`WardCode` = @ward"; parms.Add(P("@ward", WardCode)); }
            if (!string.IsNullOrEmpty(categoryName)) { where += " and r.`Room` like concat('%', @name, '%')"; parms.Add(P("@name", categoryName)); }
            count = Count(connection, "select count(1) from `wmwardroom` r" + where, parms.ToArray());
            // BedName joins the room's bed names in numeric bed order; the left join keeps a room
            // whose ward code has no ward, with WardName null.
            return Query<WmWardRoomModel>(connection, "select r.*, w.`WardName`, (select group_concat(b.`Bed` order by b.`OrderNo` + 0) from `wmwardbed` b where b.`RoomId` = r.`Id`) as BedName from `wmwardroom` r left join `wmward` w on w.`WardCode` = r.`WardCode`"
                + where + " order by r.`WardCode`, r.`OrderNo` + 0, r.`Room` limit @start, @limit", Page(parms, start, limit).ToArray());
        }

        /// <summary>
        /// Adds the room; "" when the ward has a room of its number already.
        /// </summary>
        public string AddWmWardRoomInfo(WmWardRoomModel model, string userId, DbConnection connection)
        {
            // The room number is matched within WardCode only, so another ward may use the same
            // number.
            if (Count(connection, "select count(1) from `wmwardroom` where `WardCode` = @ward and `Room` = @room", P("@ward", model.WardCode), P("@room", model.Room)) > 0) return "";
            model.Id = NewID();
            // RoomId defaults to the new Id when the caller gave none.
            model.RoomId = model.RoomId ?? model.Id;
            model.CreateId = model.ModifyId = userId;
            model.CreateTime = model.ModifyTime = DateTime.Now;
            Insert(connection, "wmwardroom", model, "Id", "RoomId", "WardCode", "Room", "Enable", "OrderNo", "CallNumber", "CreateId", "CreateTime", "ModifyId", "ModifyTime");
            return model.Id;
        }

        public bool ModifyWmWardRoomInfo(WmWardRoomModel model, string userId, DbConnection connection)
        {
            // A null WardCode keeps the stored ward; the other columns are overwritten, nulls
            // included.
            return Execute(connection, "update `wmwardroom` set `WardCode` = ifnull(@ward, `WardCode`), `Room` = @room, `Enable` = @enable, `OrderNo` = @order, `CallNumber` = @call, `ModifyId` = @user, `ModifyTime` = now() where `Id` = @id",
                P("@id", model.Id), P("@ward", model.WardCode), P("@room", model.Room), P("@enable", model.Enable), P("@order", model.OrderNo), P("@call", model.CallNumber), P("@user", userId)) > 0;
        }

        public bool DeleteWmWardRoomInfo(List<string> WmWardRoomIds, DbConnection connection)
        {
            var parms = new List<DbParameter>();
            string ids = Ids(WmWardRoomIds, parms);
            // The rooms' beds are detached first, so they survive with no room rather than
            // pointing at a deleted one.
            Execute(connection, "update `wmwardbed` set `RoomId` = null where `RoomId` in (" + ids + ")", parms.ToArray());
            return Execute(connection, "delete from `wmwardroom` where `Id` in (" + ids + ")", parms.ToArray()) > 0;
        }

        /// <summary>
        /// Puts the beds into the room; true once done (also for none).
        /// </summary>
        public bool ModifyWmWardBedByBedId(string Id, List<string> BedIds, DbConnection connection)
        {
            // Returns before any SQL when there are no beds, so no empty in-list is built.
            if (BedIds == null || BedIds.Count == 0) return true;
            // @room goes into the list that Ids then fills, so one array carries both the room and
            // the bed ids.
            var parms = new List<DbParameter> { P("@room", Id) };
            Execute(connection, "update `wmwardbed` set `RoomId` = @room where `Id` in (" + Ids(BedIds, parms) + ")", parms.ToArray());
            return true;
        }

        /// <summary>
        /// Empties the room of beds; true once done.
        /// </summary>
        public bool ModifyWmWardBedByRoomId(string Id, DbConnection connection)
        {
            // Every bed of the room gets a null RoomId; the beds themselves stay.
            Execute(connection, "update `wmwardbed` set `RoomId` = null where `RoomId` = @room", P("@room", Id));
            return true;
        }

        public List<WmWardBedModel> GetAllWmWardBedInfo(int start, int limit, out int count, string wardCode, DbConnection connection)
        {
            var parms = new List<DbParameter>();
            string where = string.IsNullOrEmpty(wardCode) ? "" : " where b.`WardCode` = @ward";
            if (where != "") parms.Add(P("@ward", wardCode));
            count = Count(connection, "select count(1) from `wmwardbed` b" + where, parms.ToArray());
            // RoomName comes from the bed's room through RoomId, and is null for a bed in no room.
            return Query<WmWardBedModel>(connection, "select b.*, w.`WardName`, r.`Room` as RoomName from `wmwardbed` b left join `wmward` w on w.`WardCode` = b.`WardCode` left join `wmwardroom` r on r.`Id` = b.`RoomId`"
                + where + " order by b.`WardCode`, b.`OrderNo` + 0, b.`Bed` limit @start, @limit", Page(parms, start, limit).ToArray());
        }

        public bool AddWmWardBedInfo(WmWardBedModel model, string userId, DbConnection connection)
        {
            // Bed names are unique within a ward: a repeat returns false without inserting.
            if (Count(connection, "select count(1) from `wmwardbed` where `WardCode` = @ward and `Bed` = @bed", P("@ward", model.WardCode), P("@bed", model.Bed)) > 0) return false;
            model.Id = NewID();
            model.CreateId = model.ModifyId = userId;
            model.CreateTime = model.ModifyTime = DateTime.Now;
            return Insert(connection, "wmwardbed", model, "Id", "WardCode", "Bed", "RoomId", "OrderNo", "CreateId", "CreateTime", "ModifyId", "ModifyTime") > 0;
        }

        public bool ModifyWmWardBedInfo(WmWardBedModel model, string userId, DbConnection connection)
        {
            // A null WardCode keeps the ward; RoomId is written as given, so null takes the bed
            // out of its room.
            return Execute(connection, "update `wmwardbed` set `WardCode` = ifnull(@ward, `WardCode`), `Bed` = @bed, `RoomId` = @room, `OrderNo` = @order, `ModifyId` = @user, `ModifyTime` = now() where `Id` = @id",
                P("@id", model.Id), P("@ward", model.WardCode), P("@bed", model.Bed), P("@room", model.RoomId), P("@order", model.OrderNo), P("@user", userId)) > 0;
        }

        public bool DeleteWmWardBedInfo(List<string> WmWardBedIds, DbConnection connection)
        {
            var parms = new List<DbParameter>();
            // Beds are deleted outright; terminal bindings that name them are left as they are.
            return Execute(connection, "delete from `wmwardbed` where `Id` in (" + Ids(WmWardBedIds, parms) + ")", parms.ToArray()) > 0;
        }

        #endregion

        #region terminals

        /// <summary>
        /// A page of the terminals of the wards of codeList (every ward when it is empty or holds
        /// "all") and the ones bound to none, with their ward, room and bed; narrowed by ward, player groups
        /// ("defaultGroup" for those in none) and part of the name.
        /// </summary>
        public List<WmTvWardRefModel> GetAllWmTvWardRefInfo(int start, int limit, out int count, List<string> codeList, string wardcode, List<string> groupIdList, string TvName, DbConnection connection)
        {
            var parms = new List<DbParameter>();
            string where = " where 1 = 1";
            // Unbound terminals, which have no wmtvwardref row and so a null WardCode, pass this
            // filter along with those in the listed wards; an empty list, or one holding "all",
            // skips it.
            if (codeList != null && codeList.Count > 0 && !codeList.Contains("all")) where += " and (t.`WardCode` is null or t.`WardCode` in (" + Ids(codeList, parms) + "))";
            // Choosing one ward drops the unbound terminals, whose WardCode is null; "all" is
            // ignored.
            if (!string.IsNullOrEmpty(wardcode) && wardcode != "all") { where += " and t.`WardCode` = @ward"; parms.Add(P("@ward", wardcode)); }
            // The clause opens a parenthesis that is closed either by the default-group test or by
            // a lone ")". With groups g1 and defaultGroup, a player passes when it is in g1 or in
            // no group at all.
            if (groupIdList != null && groupIdList.Count > 0)
            {
                // "defaultGroup" stands for the players in no group
                where += " and (exists (select 1 from `groupplayerref` g where g.`PlayerId` = p.`Id` and g.`GroupId` in (" + Ids(groupIdList, parms) + "))"
                    + (groupIdList.Contains("defaultGroup") ? " or not exists (select 1 from `groupplayerref` g where g.`PlayerId` = p.`Id`))" : ")");
            }
            if (!string.IsNullOrEmpty(TvName)) { where += " and p.`Name` like concat('%', @name, '%')"; parms.Add(P("@name", TvName)); }
            // Starting from player with left joins keeps players bound to nothing; the count and
            // the page share this from and where.
            const string from = " from `player` p left join `wmtvwardref` t on t.`PlayerId` = p.`Id` left join `wmward` w on w.`WardCode` = t.`WardCode` left join `wmwardroom` r on r.`Id` = t.`RoomId` left join `wmwardbed` b on b.`Id` = t.`BedId`";
            count = Count(connection, "select count(1)" + from + where, parms.ToArray());
            // concat_ws skips nulls, so a terminal with no bed shows only its ward name.
            return Query<WmTvWardRefModel>(connection, "select t.`Id`, p.`Id` as PlayerId, p.`Name` as PlayerName, t.`WardCode`, t.`RoomId`, t.`BedId`, t.`CallNumber`, t.`Enable`, t.`CreateId`, t.`CreateTime`, t.`ModifyId`, t.`ModifyTime`, "
                + "w.`WardName`, r.`Room`, b.`Bed` as BedName, concat_ws(' ', w.`WardName`, b.`Bed`) as WardNameAndBedName" + from + where + " order by p.`Name` limit @start, @limit", Page(parms, start, limit).ToArray());
        }

        /// <summary>
        /// Unbinds the terminals from their wards (the wardCode they are bound to anew).
        /// </summary>
        public void DeleteWmTvWardRefInfo(List<string> deviceIds, string WardCode, DbConnection connection)
        {
            var parms = new List<DbParameter>();
            // Removes every binding row of the listed players, in whatever ward.
            Execute(connection, "delete from `wmtvwardref` where `PlayerId` in (" + Ids(deviceIds, parms) + ")", parms.ToArray());
        }

        public void DeleteWmTvWardRefInfo(string deviceId, DbConnection connection)
        {
            Execute(connection, "delete from `wmtvwardref` where `PlayerId` = @id", P("@id", deviceId));
        }

        public bool DelWmTvWardRef(List<string> deviceIds, DbConnection connection)
        {
            var parms = new List<DbParameter>();
            Execute(connection, "delete from `wmtvwardref` where `PlayerId` in (" + Ids(deviceIds, parms) + ")", parms.ToArray());
            // true whatever the number of rows removed.
            return true;
        }

        public void AddWmTvWardRefInfo(string deviceId, string WardCode, string userId, string roomId, string callNumber, string enable, DbConnection connection)
        {
            // Adds a row without removing the player's existing ones; an empty roomId is stored as
            // null, no bed is set, and CreateId and ModifyId both take userId.
            Execute(connection, "insert into `wmtvwardref` (`Id`, `PlayerId`, `WardCode`, `RoomId`, `CallNumber`, `Enable`, `CreateId`, `CreateTime`, `ModifyId`, `ModifyTime`) values (@id, @player, @ward, @room, @call, @enable, @user, now(), @user, now())",
                P("@id", NewID()), P("@player", deviceId), P("@ward", WardCode), P("@room", string.IsNullOrEmpty(roomId) ? null : roomId), P("@call", callNumber), P("@enable", enable), P("@user", userId));
        }

        /// <summary>
        /// Binds the terminal to the bed p3 (p2 its name), in the bed's room unless roomId names one.
        /// </summary>
        public void AddWmTvWardBedRefInfo(string deviceId, string wardCode, string p2, string p3, string userId, string roomId, string callNumber, string enable, DbConnection connection)
        {
            // Inserts from a select on the bed, so an unknown bed id inserts nothing. A null or
            // empty roomId takes the bed's own room through ifnull; WardCode is the one passed in,
            // not read from the bed.
            Execute(connection, "insert into `wmtvwardref` (`Id`, `PlayerId`, `WardCode`, `RoomId`, `BedId`, `CallNumber`, `Enable`, `CreateId`, `CreateTime`, `ModifyId`, `ModifyTime`) "
                + "select @id, @player, @ward, ifnull(@room, b.`RoomId`), b.`Id`, @call, @enable, @user, now(), @user, now() from `wmwardbed` b where b.`Id` = @bed",
                P("@id", NewID()), P("@player", deviceId), P("@ward", wardCode), P("@room", string.IsNullOrEmpty(roomId) ? null : roomId), P("@bed", p3), P("@call", callNumber), P("@enable", enable), P("@user", userId));
        }

        /// <summary>
        /// Makes hostId the host the terminal calls, binding the terminal to the ward when it is
        /// bound to none.
        /// </summary>
        public bool SetWmTvWardHost(string deviceId, string wardCode, string hostId, string userId, DbConnection connection)
        {
            // Done when the player already has a row in this ward; the host is set on that row.
            if (Execute(connection, "update `wmtvwardref` set `HostId` = @host, `ModifyId` = @user, `ModifyTime` = now() where `PlayerId` = @id and `WardCode` = @ward", P("@host", hostId), P("@user", userId), P("@id", deviceId), P("@ward", wardCode)) > 0) return true;
            // Otherwise every binding of the player is removed, in any ward, and a fresh one to
            // this ward is added, enabled and with no room, before the host is set on it.
            DeleteWmTvWardRefInfo(deviceId, connection);
            AddWmTvWardRefInfo(deviceId, wardCode, userId, null, null, "1", connection);
            return Execute(connection, "update `wmtvwardref` set `HostId` = @host where `PlayerId` = @id", P("@host", hostId), P("@id", deviceId)) > 0;
        }

        /// <summary>
        /// A page of the ward's host terminals (those its terminals call).
        /// </summary>
        public List<WmTvWardRefModel> GetAllWmWardHostInfo(int start, int limit, out int count, string wardCode, DbConnection connection)
        {
            // The join on wmward supplies the ward's name and gives no rows for an unknown code;
            // exists picks the players that some binding in the ward names as its host, each once.
            const string from = " from `player` p join `wmward` w on w.`WardCode` = @ward where exists (select 1 from `wmtvwardref` t where t.`HostId` = p.`Id` and t.`WardCode` = @ward)";
            count = Count(connection, "select count(1)" + from, P("@ward", wardCode));
            // @ward fills both places in from; the paging values are bound here directly, not
            // through Page.
            return Query<WmTvWardRefModel>(connection, "select p.`Id` as PlayerId, p.`Name` as PlayerName, w.`WardCode`, w.`WardName`" + from + " order by p.`Name` limit @start, @limit", P("@ward", wardCode), P("@start", start), P("@limit", limit));
        }

        /// <summary>
        /// The codes of the wards the terminal (its player id or device id) is bound to.
        /// </summary>
        public List<string> GetWardCodeByPlayer(string deviceId, DbConnection connection)
        {
            // deviceId is matched against both the player's Id and its DeviceId; distinct folds
            // repeated bindings to one ward into one code.
            return Strings(connection, "select distinct t.`WardCode` from `wmtvwardref` t join `player` p on p.`Id` = t.`PlayerId` where p.`Id` = @id or p.`DeviceId` = @id", P("@id", deviceId));
        }

        #endregion
    }
}
