/*
 * Keeps the hospital information tree in MySQL: categories, the items under them with their file
 * records, and the groups that list top categories in order. Category and group listings are
 * limited by WardRights for the user, and rows whose WardCode is 'all' are always shown. Each
 * listing counts with the same where clause before the page parameters are added. Several changes
 * take more than one call in a set order: a category's file records must be read before
 * DeleteCategory removes the items they join through, DeleteResource must run before
 * DeleteHospitalInfo, and links are deleted before the rows they point to.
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
    /// Hospital information: categories (wmhospitalinfocate, a tree by ParentId, "" at the top;
    /// hospital-wide, Belong "0", or a ward's), their items (wmhospitalinfo, a picture or video of
    /// wmresource each), and groups (wmhospitalinfogroup, one the default) holding categories in
    /// order (wmhospitalinfogroupref).
    /// </summary>
    public class HospitalInfoServiceDAO : WmRights, IHospitalInfoServiceDAO
    {
        /// <summary>
        /// GroupId is the first group link found for the category, only one even if it sits in
        /// several groups; Leaf is 1 when no category has this one as its parent. The ward join is
        /// a left join, so categories with no matching ward still appear, with WardName null.
        /// </summary>
        private const string CategorySelect = "select c.*, c.`Name` as Text, w.`WardName`, (select r.`GroupId` from `wmhospitalinfogroupref` r where r.`CategoryId` = c.`Id` limit 1) as GroupId, "
            + "not exists (select 1 from `wmhospitalinfocate` k where k.`ParentId` = c.`Id`) as Leaf from `wmhospitalinfocate` c left join `wmward` w on w.`WardCode` = c.`WardCode`";

        #region categories

        public List<HospitalInfoCategoryModel> GetAllCategoryInfo(DbConnection conn)
        {
            return Query<HospitalInfoCategoryModel>(conn, CategorySelect + " order by c.`OrderNo` + 0, c.`Name`");
        }

        public List<HospitalInfoCategoryModel> GetHospitalAllCategoryInfo(int start, int limit, out int count, string hospitalInfoName, string wardcode, DbConnection conn, UserModel user)
        {
            var parms = new List<DbParameter>();
            // The ward condition is bracketed so that the 'all' rows and the user's wards form one
            // choice before the name filter is and-ed on.
            string where = " where (c.`WardCode` = 'all' or " + WardRights("c.`WardCode`", user, parms) + ")" + Like("c.`Name`", hospitalInfoName, "@name", parms);
            // "all" or an empty wardcode means no single-ward filter.
            if (!string.IsNullOrEmpty(wardcode) && wardcode != "all") { where += " and c.`WardCode` = @wardcode"; parms.Add(P("@wardcode", wardcode)); }
            // The total runs before @start and @limit are added, so it covers every matching row,
            // not just the page.
            count = Count(conn, "select count(1) from `wmhospitalinfocate` c" + where, parms.ToArray());
            parms.Add(P("@start", start));
            parms.Add(P("@limit", limit));
            return Query<HospitalInfoCategoryModel>(conn, CategorySelect + where + " order by c.`OrderNo` + 0, c.`Name` limit @start, @limit", parms.ToArray());
        }

        public int GetMaxOrderNoHospitalCategoryInfo(string belong, string wardCode, string parentId, DbConnection conn)
        {
            // OrderNo + 0 compares as a number, and ifnull gives 0 when the level is empty. ifnull
            // on both sides treats a null ParentId and "" alike, so a top-level category matches
            // either; Count here just reads back that single value.
            return Count(conn, "select ifnull(max(`OrderNo` + 0), 0) from `wmhospitalinfocate` where `Belong` = @belong and `WardCode` = @ward and ifnull(`ParentId`, '') = ifnull(@parent, '')",
                P("@belong", belong), P("@ward", wardCode), P("@parent", parentId));
        }

        public bool AddCategory(HospitalInfoCategoryModel model, string userId, DbConnection conn)
        {
            // The Id is taken from the model as given, unlike items and groups, which get a new
            // one. A null ParentId is stored as "", the top-level mark, and a null Enable as '1';
            // the user is recorded as both creator and modifier.
            return Execute(conn, "insert into `wmhospitalinfocate` (`Id`, `Name`, `ParentId`, `Belong`, `WardCode`, `OrderNo`, `Category`, `Enable`, `CreateId`, `CreateTime`, `ModifyId`, `ModifyTime`) values (@id, @name, ifnull(@parent, ''), @belong, @ward, @order, @category, ifnull(@enable, '1'), @user, now(), @user, now())",
                P("@id", model.Id), P("@name", model.Name), P("@parent", model.ParentId), P("@belong", model.Belong), P("@ward", model.WardCode), P("@order", model.OrderNo), P("@category", model.Category), P("@enable", model.Enable), P("@user", userId)) > 0;
        }

        public bool ModifyCategory(HospitalInfoCategoryModel model, string userId, DbConnection conn)
        {
            // Name is always written; the other fields keep their stored values when the model
            // leaves them null, and ParentId is never changed here.
            return Execute(conn, "update `wmhospitalinfocate` set `Name` = @name, `Belong` = ifnull(@belong, `Belong`), `WardCode` = ifnull(@ward, `WardCode`), `OrderNo` = ifnull(@order, `OrderNo`), `Category` = ifnull(@category, `Category`), `Enable` = ifnull(@enable, `Enable`), `ModifyId` = @user, `ModifyTime` = now() where `Id` = @id",
                P("@id", model.Id), P("@name", model.Name), P("@belong", model.Belong), P("@ward", model.WardCode), P("@order", model.OrderNo), P("@category", model.Category), P("@enable", model.Enable), P("@user", userId)) > 0;
        }

        /// <summary>
        /// The category's children take its ward and its being hospital-wide; true once done.
        /// </summary>
        public bool ModifyChildCategory(HospitalInfoCategoryModel model, string userId, DbConnection conn)
        {
            // The self-join copies the parent's values onto its direct children only;
            // grandchildren are not reached.
            Execute(conn, "update `wmhospitalinfocate` k join `wmhospitalinfocate` c on c.`Id` = k.`ParentId` set k.`Belong` = c.`Belong`, k.`WardCode` = c.`WardCode`, k.`ModifyId` = @user, k.`ModifyTime` = now() where c.`Id` = @id",
                P("@id", model.Id), P("@user", userId));
            return true;
        }

        /// <summary>
        /// Puts the category into its GroupId's group (none when it names none); true once done.
        /// </summary>
        public bool AddCategoryGroupRel(HospitalInfoCategoryModel model, string userId, DbConnection conn)
        {
            if (string.IsNullOrEmpty(model.GroupId)) return true;
            // The current number of links in the group becomes the new link's OrderNo, placing it
            // last: with three categories already in the group it gets 3.
            return AddGroupHospitalInfoRel(Count(conn, "select count(1) from `wmhospitalinfogroupref` where `GroupId` = @group", P("@group", model.GroupId)), model.Id, model.GroupId, userId, conn);
        }

        /// <summary>
        /// Takes the category out of every group; true once done.
        /// </summary>
        public bool DeleteCategoryGroupRel(HospitalInfoCategoryModel model, DbConnection conn)
        {
            Execute(conn, "delete from `wmhospitalinfogroupref` where `CategoryId` = @id", P("@id", model.Id));
            return true;
        }

        /// <summary>
        /// Deletes the categories, their sub-categories and their items.
        /// </summary>
        public bool DeleteCategory(List<string> ids, DbConnection conn)
        {
            var parms = new List<DbParameter>();
            string list = InList(ids, parms);
            // Items go first because this join finds them through the categories, which the next
            // two deletes remove. The same parameter list serves all three statements, and list
            // appears twice in this one. Only direct children count as sub-categories: deleting A,
            // whose child is B, removes the items of A and B, then B, then A.
            Execute(conn, "delete i from `wmhospitalinfo` i join `wmhospitalinfocate` c on c.`Id` = i.`CategoryId` where c.`Id` in (" + list + ") or c.`ParentId` in (" + list + ")", parms.ToArray());
            Execute(conn, "delete from `wmhospitalinfocate` where `ParentId` in (" + list + ")", parms.ToArray());
            // The return value reflects only this last delete.
            return Execute(conn, "delete from `wmhospitalinfocate` where `Id` in (" + list + ")", parms.ToArray()) > 0;
        }

        /// <summary>
        /// The files of the items of the categories and their sub-categories.
        /// </summary>
        public List<WmResourceModel> GetWmHospitalInfoItemById(List<string> ids, DbConnection conn)
        {
            var parms = new List<DbParameter>();
            string list = InList(ids, parms);
            // Joins through wmhospitalinfo, so it must run before DeleteCategory; once the items
            // are gone it finds nothing. Sub-categories here are direct children only.
            return Query<WmResourceModel>(conn, "select r.* from `wmresource` r join `wmhospitalinfo` i on i.`ResourceId` = r.`RescourceId` join `wmhospitalinfocate` c on c.`Id` = i.`CategoryId` where c.`Id` in (" + list + ") or c.`ParentId` in (" + list + ")", parms.ToArray());
        }

        #endregion

        #region items

        /// <summary>
        /// A page of the items of the category groupid (all when none), by part of their name.
        /// </summary>
        public List<HospitalInfoModel> GetAllHospitalInfo(string hospitalInfoName, int start, int limit, out int count, string groupid, DbConnection conn)
        {
            var parms = new List<DbParameter>();
            // 1 = 1 gives the clause a start onto which each filter appends with "and".
            string where = " where 1 = 1" + Like("i.`Name`", hospitalInfoName, "@name", parms);
            // groupid is matched against the item's CategoryId.
            if (!string.IsNullOrEmpty(groupid)) { where += " and i.`CategoryId` = @cate"; parms.Add(P("@cate", groupid)); }
            // The count runs before the page parameters are added, so it covers every match.
            count = Count(conn, "select count(1) from `wmhospitalinfo` i" + where, parms.ToArray());
            parms.Add(P("@start", start));
            parms.Add(P("@limit", limit));
            // Left joins keep items whose category or file record is missing, with those columns
            // null.
            return Query<HospitalInfoModel>(conn, "select i.*, c.`Name` as CategoryName, r.`Path` from `wmhospitalinfo` i left join `wmhospitalinfocate` c on c.`Id` = i.`CategoryId` left join `wmresource` r on r.`RescourceId` = i.`ResourceId`"
                + where + " order by i.`OrderNo` + 0, i.`CreateTime` limit @start, @limit", parms.ToArray());
        }

        public int GetMaxOrderNoHospitalInfoItem(string groupid, DbConnection conn)
        {
            // Returns 0 when the category has no items yet.
            return Count(conn, "select ifnull(max(`OrderNo` + 0), 0) from `wmhospitalinfo` where `CategoryId` = @cate", P("@cate", groupid));
        }

        public bool AddHospitalInfo(HospitalInfoModel model, string userId, DbConnection conn)
        {
            model.Id = NewID();
            // A new Id is always made and written back into the model, so the caller can read it
            // after the call.
            return Execute(conn, "insert into `wmhospitalinfo` (`Id`, `Name`, `CategoryId`, `ResourceId`, `Remark`, `OrderNo`, `CreateId`, `CreateTime`, `ModifyId`, `ModifyTime`) values (@id, @name, @cate, @resource, @remark, @order, @user, now(), @user, now())",
                P("@id", model.Id), P("@name", model.Name), P("@cate", model.CategoryId), P("@resource", model.ResourceId), P("@remark", model.Remark), P("@order", model.OrderNo), P("@user", userId)) > 0;
        }

        public bool ModifyHospitalInfo(HospitalInfoModel model, string userId, DbConnection conn)
        {
            // Name and Remark are always written, even when null; the other fields keep their
            // stored values when null.
            return Execute(conn, "update `wmhospitalinfo` set `Name` = @name, `CategoryId` = ifnull(@cate, `CategoryId`), `ResourceId` = ifnull(@resource, `ResourceId`), `Remark` = @remark, `OrderNo` = ifnull(@order, `OrderNo`), `ModifyId` = @user, `ModifyTime` = now() where `Id` = @id",
                P("@id", model.Id), P("@name", model.Name), P("@cate", model.CategoryId), P("@resource", model.ResourceId), P("@remark", model.Remark), P("@order", model.OrderNo), P("@user", userId)) > 0;
        }

        /// <summary>
        /// Keeps the items in the order of ids (OrderNo 1, 2, ...).
        /// </summary>
        public bool SaveHospitalInfos(List<string> ids, DbConnection conn)
        {
            // Each id gets its 1-based place as text, so [x, y, z] gives x "1", y "2" and z "3".
            // Items left out of ids keep their number, and one update runs per id.
            for (int i = 0; i < ids.Count; i++)
                Execute(conn, "update `wmhospitalinfo` set `OrderNo` = @order where `Id` = @id", P("@order", (i + 1).ToString()), P("@id", ids[i]));
            return true;
        }

        /// <summary>
        /// Deletes the files' records of the items; true once done.
        /// </summary>
        public bool DeleteResource(List<string> ids, DbConnection conn)
        {
            var parms = new List<DbParameter>();
            // Removes only the wmresource rows; it joins through the items, so it must run before
            // DeleteHospitalInfo.
            Execute(conn, "delete r from `wmresource` r join `wmhospitalinfo` i on i.`ResourceId` = r.`RescourceId` where i.`Id` in (" + InList(ids, parms) + ")", parms.ToArray());
            return true;
        }

        public bool DeleteHospitalInfo(List<string> ids, DbConnection conn)
        {
            var parms = new List<DbParameter>();
            return Execute(conn, "delete from `wmhospitalinfo` where `Id` in (" + InList(ids, parms) + ")", parms.ToArray()) > 0;
        }

        #endregion

        #region groups

        public List<HospitalInfoGroupModel> GetAllGroupInfo(int start, int limit, out int count, string groupName, DbConnection conn, UserModel user)
        {
            var parms = new List<DbParameter>();
            string where = " where (g.`WardCode` = 'all' or " + WardRights("g.`WardCode`", user, parms) + ")" + Like("g.`Name`", groupName, "@name", parms);
            count = Count(conn, "select count(1) from `wmhospitalinfogroup` g" + where, parms.ToArray());
            parms.Add(P("@start", start));
            parms.Add(P("@limit", limit));
            // IsDefault desc puts the default group ('1') at the top of the page; the rest follow
            // by numeric OrderNo.
            return Query<HospitalInfoGroupModel>(conn, "select g.*, w.`WardName` from `wmhospitalinfogroup` g left join `wmward` w on w.`WardCode` = g.`WardCode`" + where + " order by g.`IsDefault` desc, g.`OrderNo` + 0 limit @start, @limit", parms.ToArray());
        }

        public bool AddGroupInfo(HospitalInfoGroupModel model, string userId, DbConnection conn)
        {
            model.Id = NewID();
            // IsDefault is stored as given; keeping a single default is done by
            // UodateGroupInfoisdefaul.
            return Execute(conn, "insert into `wmhospitalinfogroup` (`Id`, `Name`, `IsDefault`, `OrderNo`, `WardCode`, `Belong`, `CreateId`, `CreateTime`, `ModifyId`, `ModifyTime`) values (@id, @name, @default, @order, @ward, @belong, @user, now(), @user, now())",
                P("@id", model.Id), P("@name", model.Name), P("@default", model.IsDefault), P("@order", model.OrderNo), P("@ward", model.WardCode), P("@belong", model.Belong), P("@user", userId)) > 0;
        }

        public bool ModifyGroupInfo(HospitalInfoGroupModel model, string userId, DbConnection conn)
        {
            // Name, IsDefault and OrderNo are always written; WardCode and Belong keep their
            // stored values when null.
            return Execute(conn, "update `wmhospitalinfogroup` set `Name` = @name, `IsDefault` = @default, `OrderNo` = @order, `WardCode` = ifnull(@ward, `WardCode`), `Belong` = ifnull(@belong, `Belong`), `ModifyId` = @user, `ModifyTime` = now() where `Id` = @id",
                P("@id", model.Id), P("@name", model.Name), P("@default", model.IsDefault), P("@order", model.OrderNo), P("@ward", model.WardCode), P("@belong", model.Belong), P("@user", userId)) > 0;
        }

        public void DeleteGroupInfo(List<string> ids, DbConnection conn)
        {
            var parms = new List<DbParameter>();
            string list = InList(ids, parms);
            // The links go before the groups so that no link is left pointing at a deleted group;
            // the same parameters serve both statements.
            Execute(conn, "delete from `wmhospitalinfogroupref` where `GroupId` in (" + list + ")", parms.ToArray());
            Execute(conn, "delete from `wmhospitalinfogroup` where `Id` in (" + list + ")", parms.ToArray());
        }

        public bool SetAllNotDefault(DbConnection conn)
        {
            // There is no where clause, so every group is cleared.
            Execute(conn, "update `wmhospitalinfogroup` set `IsDefault` = '0'");
            return true;
        }

        /// <summary>
        /// Makes the group the default one.
        /// </summary>
        public bool UodateGroupInfoisdefaul(string Id, DbConnection conn)
        {
            // Clearing all groups first keeps a single default; when Id matches no group, none is
            // left as default and false is returned.
            SetAllNotDefault(conn);
            return Execute(conn, "update `wmhospitalinfogroup` set `IsDefault` = '1' where `Id` = @id", P("@id", Id)) > 0;
        }

        /// <summary>
        /// The group as a category row: its Belong and WardCode.
        /// </summary>
        public HospitalInfoCategoryModel GetWmHospitalInfoGroupById(string groupId, DbConnection conn)
        {
            // Mapped onto the category model, the group's Id comes back as GroupId, and a null
            // Belong reads as '0', hospital-wide.
            return QueryOne<HospitalInfoCategoryModel>(conn, "select `Id` as GroupId, `Name`, ifnull(`Belong`, '0') as Belong, `WardCode` from `wmhospitalinfogroup` where `Id` = @id", P("@id", groupId));
        }

        /// <summary>
        /// For a hospital-wide group: the hospital-wide top categories not in it.
        /// </summary>
        public List<HospitalInfoCategoryModel> GetCanSelectedHospitalInfoByPublic(string groupId, string Belong, string WardCode, DbConnection conn)
        {
            // Only top-level categories (ParentId "") are offered, and not exists drops those
            // already linked to this group.
            return Query<HospitalInfoCategoryModel>(conn, CategorySelect + " where c.`Belong` = '0' and c.`ParentId` = '' and not exists (select 1 from `wmhospitalinfogroupref` r where r.`CategoryId` = c.`Id` and r.`GroupId` = @group) order by c.`OrderNo` + 0", P("@group", groupId));
        }

        /// <summary>
        /// For a ward's group: the hospital-wide top categories and the ward's own, not in it.
        /// </summary>
        public List<HospitalInfoCategoryModel> GetCanSelectedHospitalInfoByPrivate(string groupId, string Belong, string WardCode, DbConnection conn)
        {
            // A ward's group may take the hospital-wide top categories as well as the ward's own.
            return Query<HospitalInfoCategoryModel>(conn, CategorySelect + " where (c.`Belong` = '0' or c.`WardCode` = @ward) and c.`ParentId` = '' and not exists (select 1 from `wmhospitalinfogroupref` r where r.`CategoryId` = c.`Id` and r.`GroupId` = @group) order by c.`OrderNo` + 0",
                P("@group", groupId), P("@ward", WardCode));
        }

        public List<HospitalInfoCategoryModel> GetAlreadySelectedHospitalInfo(string groupId, DbConnection conn)
        {
            // Joined through the links, the rows come back in the group's own OrderNo order.
            return Query<HospitalInfoCategoryModel>(conn, CategorySelect + " join `wmhospitalinfogroupref` o on o.`CategoryId` = c.`Id` where o.`GroupId` = @group order by o.`OrderNo`", P("@group", groupId));
        }

        /// <summary>
        /// Empties the group; true once done.
        /// </summary>
        public bool DeleteGroupHospitalInfoRel(string groupId, DbConnection conn)
        {
            // Only the links are removed; the categories stay.
            Execute(conn, "delete from `wmhospitalinfogroupref` where `GroupId` = @group", P("@group", groupId));
            return true;
        }

        public bool AddGroupHospitalInfoRel(int i, string p1, string groupId, string userId, DbConnection conn)
        {
            // i becomes the link's OrderNo and p1 the category id. Every call adds a new link with
            // a new Id, so adding a category twice links it twice.
            return Execute(conn, "insert into `wmhospitalinfogroupref` (`Id`, `GroupId`, `CategoryId`, `OrderNo`, `CreateId`, `CreateTime`) values (@id, @group, @cate, @order, @user, now())",
                P("@id", NewID()), P("@group", groupId), P("@cate", p1), P("@order", i), P("@user", userId)) > 0;
        }

        public List<WmWardModel> SelectWardByHospitalInfo(DbConnection conn, UserModel user)
        {
            // Delegates to Wards with the user.
            return Wards(conn, user);
        }

        #endregion
    }
}
