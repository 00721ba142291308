/*
 * Reads and writes the bedside terminal's module setup: the module list, module groups, the
 * ordered modules of each group and the televisions bound to each group. Paged lists run a count
 * query first with the filter parameters only, then add @start and @limit for the page itself. A
 * group's contents are rewritten by clearing them with DeleteGroupModuleRel and adding them again
 * through AddGroupModuleRel, whose index becomes each module's position. Deleting a group leaves
 * its module and television links to the separate delete methods.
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
    /// The bedside terminal's modules (wmtvmodule, a fixed list), module groups (wmtvmodulegroup)
    /// with their modules in order (wmtvmodulegroupref), and the televisions (players) each group
    /// is bound to (wmtvmodulegrouptv, one group a television).
    /// </summary>
    public class ModuleServiceDAO : WmRights, IModuleServiceDAO
    {
        public List<WmTvModuleModel> GetAllModuleInfo(int start, int limit, out int count, string moduleName, DbConnection connection)
        {
            var parms = new List<DbParameter>();
            string where = " where 1 = 1" + Like("`ModuleName`", moduleName, "@name", parms);
            // count is the total of matches, taken before @start and @limit join parms, so it
            // ignores paging.
            count = Count(connection, "select count(1) from `wmtvmodule`" + where, parms.ToArray());
            parms.Add(P("@start", start));
            parms.Add(P("@limit", limit));
            // limit @start, @limit skips start rows and returns up to limit rows: start 20 with
            // limit 10 gives matches 21 to 30.
            return Query<WmTvModuleModel>(connection, "select * from `wmtvmodule`" + where + " order by `OrderNo`, `ModuleCode` limit @start, @limit", parms.ToArray());
        }

        public bool ModifyModuleInfo(WmTvModuleModel model, string userId, DbConnection connection)
        {
            // The model is stamped before the write, so the caller's object carries the same
            // ModifyId and ModifyTime as the row.
            model.ModifyId = userId;
            model.ModifyTime = DateTime.Now;
            return Update(connection, "wmtvmodule", model, "Id", "ModuleName", "ModuleValue", "ModuleIcon", "Enable", "OrderNo", "ModifyId", "ModifyTime") > 0;
        }

        public List<ModuleInfoModel> GetModuleCanSelectedChannel(string groupId, DbConnection connection)
        {
            // Offers only enabled modules that the group does not yet hold, in the module list's
            // own order.
            return Query<ModuleInfoModel>(connection, "select m.* from `wmtvmodule` m where m.`Enable` = 1 and not exists (select 1 from `wmtvmodulegroupref` r where r.`ModuleId` = m.`Id` and r.`GroupId` = @group) order by m.`OrderNo`", P("@group", groupId));
        }

        public List<ModuleInfoModel> GetModuleAlreadySelectedChannel(string groupId, DbConnection connection)
        {
            // Sorted by the position stored in the group link, not by the module's OrderNo, and
            // modules that have since been disabled still appear.
            return Query<ModuleInfoModel>(connection, "select m.* from `wmtvmodule` m join `wmtvmodulegroupref` r on r.`ModuleId` = m.`Id` where r.`GroupId` = @group order by r.`OrderNo`", P("@group", groupId));
        }

        public List<WmTvModuleGroupModel> GetAllModuleGroup(int start, int limit, out int count, string groupName, DbConnection connection, UserModel user)
        {
            var parms = new List<DbParameter>();
            // Groups marked 'all' show to every user; any other group shows only when WardRights
            // admits its ward for this user.
            string where = " where (g.`WardCode` = 'all' or " + WardRights("g.`WardCode`", user, parms) + ")" + Like("g.`Name`", groupName, "@name", parms);
            count = Count(connection, "select count(1) from `wmtvmodulegroup` g" + where, parms.ToArray());
            parms.Add(P("@start", start));
            parms.Add(P("@limit", limit));
            // The ward's current name from wmward wins, and the name stored on the group is used
            // only when no ward row matches. Default groups come first.
            return Query<WmTvModuleGroupModel>(connection, "select g.*, ifnull(w.`WardName`, g.`WardName`) as WardName from `wmtvmodulegroup` g left join `wmward` w on w.`WardCode` = g.`WardCode`" + where + " order by g.`IsDefault` desc, g.`OrderNo`, g.`CreateTime` limit @start, @limit", parms.ToArray());
        }

        public bool AddModuleGroup(WmTvModuleGroupModel model, string userId, DbConnection connection)
        {
            // A new id is always assigned, replacing any the model had, and creation and
            // modification share one user and one time.
            model.Id = NewID();
            model.CreateId = model.ModifyId = userId;
            model.CreateTime = model.ModifyTime = DateTime.Now;
            return Insert(connection, "wmtvmodulegroup", model, "Id", "Name", "IsDefault", "OrderNo", "Belong", "WardCode", "WardName", "CreateId", "CreateTime", "ModifyId", "ModifyTime") > 0;
        }

        public bool ModifyModuleGroup(WmTvModuleGroupModel model, string userId, DbConnection connection)
        {
            model.ModifyId = userId;
            model.ModifyTime = DateTime.Now;
            // IsDefault and the creation fields are left out of the column list, so an edit never
            // changes them.
            return Update(connection, "wmtvmodulegroup", model, "Id", "Name", "OrderNo", "Belong", "WardCode", "WardName", "ModifyId", "ModifyTime") > 0;
        }

        public void DeleteModuleGroup(List<string> groupIds, DbConnection connection)
        {
            var parms = new List<DbParameter>();
            // Only the group rows go; DeleteGroupModuleRel and DeleteModuleGroupTelevisionRel
            // remove the group's links.
            Execute(connection, "delete from `wmtvmodulegroup` where `Id` in (" + InList(groupIds, parms) + ")", parms.ToArray());
        }

        public void DeleteGroupModuleRel(List<string> groupIds, DbConnection connection)
        {
            var parms = new List<DbParameter>();
            Execute(connection, "delete from `wmtvmodulegroupref` where `GroupId` in (" + InList(groupIds, parms) + ")", parms.ToArray());
        }

        public void AddGroupModuleRel(int i, string p1, string groupId, string userId, DbConnection connection)
        {
            // i is stored as OrderNo, the position GetModuleAlreadySelectedChannel sorts by, and
            // p1 as ModuleId; the time comes from the database clock through now(), not from
            // DateTime.Now.
            Execute(connection, "insert into `wmtvmodulegroupref` (`Id`, `GroupId`, `ModuleId`, `OrderNo`, `CreateId`, `CreateTime`) values (@id, @group, @module, @order, @user, now())",
                P("@id", NewID()), P("@group", groupId), P("@module", p1), P("@order", i), P("@user", userId));
        }

        /// <summary>
        /// Unbinds every television of the group; true once done (it may have none).
        /// </summary>
        public bool DeleteModuleGroupTelevisionRel(string groupId, DbConnection connection)
        {
            Execute(connection, "delete from `wmtvmodulegrouptv` where `GroupId` = @group", P("@group", groupId));
            // Answers true even when no row was deleted, since a group without televisions is a
            // normal case.
            return true;
        }

        /// <summary>
        /// Unbinds the televisions from whatever group they were in; true once done.
        /// </summary>
        public bool DeleteModuleGroupTelevisionRelByTelevisionId(List<string> televisionIds, DbConnection connection)
        {
            var parms = new List<DbParameter>();
            Execute(connection, "delete from `wmtvmodulegrouptv` where `TelevisionId` in (" + InList(televisionIds, parms) + ")", parms.ToArray());
            return true;
        }

        public bool AddModuleGroupTelevisionRel(string p0, string groupId, string userId, DbConnection connection)
        {
            // p0 is the television's id. No existing binding is checked here; the one-group rule
            // holds as long as televisions come from GetModuleCanSelectedTelevision or are first
            // unbound by DeleteModuleGroupTelevisionRelByTelevisionId.
            return Execute(connection, "insert into `wmtvmodulegrouptv` (`Id`, `GroupId`, `TelevisionId`, `CreateId`, `CreateTime`) values (@id, @group, @tv, @user, now())",
                P("@id", NewID()), P("@group", groupId), P("@tv", p0), P("@user", userId)) > 0;
        }

        public bool DeleteTelevisionModuleGroupRel(List<string> dataIds, DbConnection connection)
        {
            var parms = new List<DbParameter>();
            // Matches the binding rows' own Id, not the television id, and answers false when no
            // row matched.
            return Execute(connection, "delete from `wmtvmodulegrouptv` where `Id` in (" + InList(dataIds, parms) + ")", parms.ToArray()) > 0;
        }

        public List<PlayerModel> GetModuleCanSelectedTelevision(DbConnection connection)
        {
            // Lists players bound to no group at all, so every television offered is free for any
            // group.
            return Query<PlayerModel>(connection, "select p.* from `player` p where not exists (select 1 from `wmtvmodulegrouptv` t where t.`TelevisionId` = p.`Id`) order by p.`Name`");
        }

        public List<PlayerModel> GetModuleAlreadySelectedTelevision(string groupId, DbConnection connection)
        {
            return Query<PlayerModel>(connection, "select p.* from `player` p join `wmtvmodulegrouptv` t on t.`TelevisionId` = p.`Id` where t.`GroupId` = @group order by p.`Name`", P("@group", groupId));
        }

        public List<WmWardModel> SelectWardByModule(DbConnection connection, UserModel user)
        {
            return Wards(connection, user);
        }
    }
}
