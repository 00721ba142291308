/*
 * Stores and queries video-on-demand data: categories, groups of categories, films, and the
 * uploaded video and picture files they point to. The paged lists share one pattern: the ward
 * filter and the name filters fill parms, a count runs with those alone, then @start and @limit
 * are added for the page. Films are read through the shared FilmSelect text, so list and single
 * reads return the same columns. Deletes are split over several methods, and resource rows must be
 * removed while the films that point to them still exist.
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
    /// Video on demand: categories (wmvodcate, for the whole hospital, Belong "0", or a ward),
    /// groups (wmvodgroup) with their categories in order (wmvodgroupref), films (wmfilm) with their
    /// videos (wmfilmvideoref) and the files themselves (wmresource: Category 1 video, 2 picture;
    /// State 1 uploaded, 0 sent to conversion, 2 converted, -1 left on the FTP server; StateCode
    /// 2 waiting for conversion). A film's CheckState is 1 until reviewed.
    /// </summary>
    public class OnDemandServiceDAO : WmRights, IOnDemandServiceDAO
    {
        /// <summary>
        /// Joins each film to its category and to two wmresource rows, v for the video and i for
        /// the icon; the left joins keep a film whose category or resource is missing, with those
        /// columns null. The aliases map columns to model properties, for example FilmName to Name
        /// and VodCateId to CategoryId. Duration is rounded and cast to char, so it arrives as
        /// text, and State and StateDesc describe the video, not the icon.
        /// </summary>
        private const string FilmSelect = "select f.`Id`, f.`FilmName` as Name, c.`Name` as CategoryName, f.`VodCateId` as CategoryId, f.`OrderNo`, i.`Path` as Icon, f.`Year`, f.`Star`, f.`Director`, cast(round(v.`Duration`) as char) as Duration, f.`PlayCount`, "
            + "f.`CreateTime`, f.`ModifyTime`, v.`State`, v.`StateDesc`, f.`Enable`, f.`IconRescourceId` as IconResourceId, f.`FilmRescourceId` as FilmResourceId, v.`Path`, f.`Location` as location, f.`Introduction`, "
            + "f.`CreateId`, f.`ModifyId`, c.`WardCode` as Wardcode, i.`Name` as PictureName, f.`CheckState` "
            + "from `wmfilm` f left join `wmvodcate` c on c.`Id` = f.`VodCateId` left join `wmresource` v on v.`RescourceId` = f.`FilmRescourceId` left join `wmresource` i on i.`RescourceId` = f.`IconRescourceId`";

        /// <summary>
        /// Passes straight to InList, so ids and parms behave exactly as they do there.
        /// </summary>
        private static string Ids(List<string> ids, List<DbParameter> parms)
        {
            return InList(ids, parms);
        }

        #region categories and groups

        public List<OnDemandCategoryModel> GetAllCategoryInfo(int start, int limit, out int count, string categoryName, DbConnection conn, UserModel user)
        {
            var parms = new List<DbParameter>();
            // Categories marked 'all' show to every user; others only when WardRights admits their
            // ward for this user.
            string where = " where (c.`WardCode` = 'all' or " + WardRights("c.`WardCode`", user, parms) + ")" + Like("c.`Name`", categoryName, "@name", parms);
            count = Count(conn, "select count(1) from `wmvodcate` c" + where, parms.ToArray());
            parms.Add(P("@start", start));
            parms.Add(P("@limit", limit));
            // OrderNo + 0 sorts numerically whatever the column's stored type, so "9" comes before
            // "10" even when the values are text.
            return Query<OnDemandCategoryModel>(conn, "select c.*, w.`WardName` from `wmvodcate` c left join `wmward` w on w.`WardCode` = c.`WardCode`" + where + " order by c.`OrderNo` + 0, c.`Name` limit @start, @limit", parms.ToArray());
        }

        public bool AddCategoryInfo(OnDemandCategoryModel model, string userId, DbConnection conn)
        {
            // The model's times are set from the application clock, while the row gets the
            // database's now(), so the two can differ slightly.
            model.CreateTime = model.ModifyTime = DateTime.Now;
            // The Id comes from the caller and is not generated here. Enable defaults to "1" when
            // null, and @user fills both the creating and the modifying user.
            return Execute(conn, "insert into `wmvodcate` (`Id`, `Name`, `Belong`, `WardCode`, `OrderNo`, `Enable`, `CreateId`, `CreateTime`, `ModifyId`, `ModifyTime`) values (@id, @name, @belong, @ward, @order, @enable, @user, now(), @user, now())",
                P("@id", model.Id), P("@name", model.Name), P("@belong", model.Belong), P("@ward", model.WardCode), P("@order", model.OrderNo), P("@enable", model.Enable ?? "1"), P("@user", userId)) > 0;
        }

        public bool ModifyCategoryInfo(OnDemandCategoryModel model, string userId, DbConnection conn)
        {
            // A null Enable keeps the stored value through ifnull, but Name and OrderNo are always
            // overwritten, null included.
            return Execute(conn, "update `wmvodcate` set `Name` = @name, `OrderNo` = @order, `Enable` = ifnull(@enable, `Enable`), `ModifyId` = @user, `ModifyTime` = now() where `Id` = @id",
                P("@id", model.Id), P("@name", model.Name), P("@order", model.OrderNo), P("@enable", model.Enable), P("@user", userId)) > 0;
        }

        public bool DeleteCategoryInfo(List<string> categoryIds, DbConnection conn)
        {
            var parms = new List<DbParameter>();
            // Both statements use the same placeholders, so one parameter array serves them; the
            // group links go first, then the categories. Films in these categories are not
            // touched.
            string ids = Ids(categoryIds, parms);
            Execute(conn, "delete from `wmvodgroupref` where `VodCateId` in (" + ids + ")", parms.ToArray());
            return Execute(conn, "delete from `wmvodcate` where `Id` in (" + ids + ")", parms.ToArray()) > 0;
        }

        public int GetMaxOrderNoCategoryInfo(string wardCode, DbConnection conn)
        {
            // Gives the highest numeric OrderNo in the ward, or 0 when it has no category; OrderNo
            // values "3" and "12" give 12.
            return Count(conn, "select ifnull(max(`OrderNo` + 0), 0) from `wmvodcate` where `WardCode` = @ward", P("@ward", wardCode));
        }

        public List<OnDemandGroupModel> GetAllGroupInfo(int start, int limit, out int count, string groupName, string wardName, DbConnection conn, UserModel user)
        {
            var parms = new List<DbParameter>();
            // The ward-name filter reads w.WardName, which is why the count query below uses the
            // same joined from clause as the page query.
            string where = " where (g.`WardCode` = 'all' or " + WardRights("g.`WardCode`", user, parms) + ")" + Like("g.`Name`", groupName, "@name", parms) + Like("w.`WardName`", wardName, "@wardName", parms);
            const string from = " from `wmvodgroup` g left join `wmward` w on w.`WardCode` = g.`WardCode`";
            count = Count(conn, "select count(1)" + from + where, parms.ToArray());
            parms.Add(P("@start", start));
            parms.Add(P("@limit", limit));
            return Query<OnDemandGroupModel>(conn, "select g.*, w.`WardName`" + from + where + " order by g.`IsDefault` desc, g.`OrderNo` + 0, g.`CreateTime` limit @start, @limit", parms.ToArray());
        }

        /// <summary>
        /// Adds the group, or writes it when it has an id.
        /// </summary>
        public bool AddGroupInfo(OnDemandGroupModel model, string userId, DbConnection conn)
        {
            // With an id the row is rewritten, IsDefault included; true when a row was affected.
            if (!string.IsNullOrEmpty(model.Id))
                return Execute(conn, "update `wmvodgroup` set `Name` = @name, `Belong` = @belong, `WardCode` = @ward, `OrderNo` = @order, `IsDefault` = @default, `ModifyId` = @user, `ModifyTime` = now() where `Id` = @id",
                    P("@id", model.Id), P("@name", model.Name), P("@belong", model.Belong), P("@ward", model.WardCode), P("@order", model.OrderNo), P("@default", model.IsDefault), P("@user", userId)) > 0;
            // Only the insert path generates an id, and it is written into the model so the caller
            // can see it.
            model.Id = NewID();
            return Execute(conn, "insert into `wmvodgroup` (`Id`, `Name`, `Belong`, `WardCode`, `OrderNo`, `IsDefault`, `CreateId`, `CreateTime`, `ModifyId`, `ModifyTime`) values (@id, @name, @belong, @ward, @order, @default, @user, now(), @user, now())",
                P("@id", model.Id), P("@name", model.Name), P("@belong", model.Belong), P("@ward", model.WardCode), P("@order", model.OrderNo), P("@default", model.IsDefault), P("@user", userId)) > 0;
        }

        public void DeleteGroupInfo(List<string> groupIds, DbConnection conn)
        {
            var parms = new List<DbParameter>();
            // Only the group rows go; DeleteGroupOnDemandRel removes a group's category links.
            Execute(conn, "delete from `wmvodgroup` where `Id` in (" + Ids(groupIds, parms) + ")", parms.ToArray());
        }

        /// <summary>
        /// Empties the group; true once done (it may hold no category).
        /// </summary>
        public bool DeleteGroupOnDemandRel(string groupId, DbConnection conn)
        {
            Execute(conn, "delete from `wmvodgroupref` where `GroupId` = @group", P("@group", groupId));
            // Answers true even when nothing was deleted, since an empty group is a normal case.
            return true;
        }

        public bool AddGroupOnDemandRel(int count, string p1, string groupId, string userId, DbConnection conn)
        {
            // count is stored as OrderNo, the position GetAlreadySelectedOnDemand sorts by, and p1
            // as VodCateId.
            return Execute(conn, "insert into `wmvodgroupref` (`Id`, `GroupId`, `VodCateId`, `OrderNo`, `CreateId`, `CreateTime`) values (@id, @group, @cate, @order, @user, now())",
                P("@id", NewID()), P("@group", groupId), P("@cate", p1), P("@order", count), P("@user", userId)) > 0;
        }

        /// <summary>
        /// The group as a category row: its Belong and WardCode.
        /// </summary>
        public OnDemandCategoryModel GetwmVodCateGroupById(string groupId, DbConnection conn)
        {
            // Id and Name come back as GroupId and GroupName; Belong and WardCode are what
            // separate a hospital-wide group from a ward's group.
            return QueryOne<OnDemandCategoryModel>(conn, "select `Id` as GroupId, `Name` as GroupName, `Belong`, `WardCode` from `wmvodgroup` where `Id` = @id", P("@id", groupId));
        }

        /// <summary>
        /// For a hospital-wide group: the hospital-wide categories not in it.
        /// </summary>
        public List<OnDemandCategoryModel> GetCanSelectedOnDemandByPublic(string groupId, string Belong, string WardCode, DbConnection conn)
        {
            // Only categories with Belong '0' qualify, whatever ward the group belongs to.
            return Query<OnDemandCategoryModel>(conn, "select c.* from `wmvodcate` c where c.`Belong` = '0' and not exists (select 1 from `wmvodgroupref` r where r.`VodCateId` = c.`Id` and r.`GroupId` = @group) order by c.`OrderNo` + 0", P("@group", groupId));
        }

        /// <summary>
        /// For a ward's group: the hospital-wide categories and the ward's own, not in it.
        /// </summary>
        public List<OnDemandCategoryModel> GetCanSelectedOnDemandByPrivate(string groupId, string Belong, string WardCode, DbConnection conn)
        {
            // For a group of ward W, a category qualifies when it is hospital-wide or its WardCode
            // is W, and it is not yet in the group.
            return Query<OnDemandCategoryModel>(conn, "select c.*, w.`WardName` from `wmvodcate` c left join `wmward` w on w.`WardCode` = c.`WardCode` where (c.`Belong` = '0' or c.`WardCode` = @ward) and not exists (select 1 from `wmvodgroupref` r where r.`VodCateId` = c.`Id` and r.`GroupId` = @group) order by c.`OrderNo` + 0",
                P("@group", groupId), P("@ward", WardCode));
        }

        public List<OnDemandCategoryModel> GetAlreadySelectedOnDemand(string groupId, DbConnection conn)
        {
            // Sorted by the position stored in the group link, so categories come back in the
            // group's own order.
            return Query<OnDemandCategoryModel>(conn, "select c.*, r.`GroupId` from `wmvodcate` c join `wmvodgroupref` r on r.`VodCateId` = c.`Id` where r.`GroupId` = @group order by r.`OrderNo`", P("@group", groupId));
        }

        public List<WmWardModel> SelectWardByVod(DbConnection conn, UserModel user)
        {
            return Wards(conn, user);
        }

        #endregion

        #region resources

        /// <summary>
        /// Records an uploaded video; answers its new id.
        /// </summary>
        public string AddVideoInfo(WmResourceModel model, DbConnection conn, UserModel user)
        {
            // Always generates a new id, replacing any the model had; with no user the creator and
            // modifier are null.
            model.RescourceId = NewID();
            AddResource(model, user == null ? null : user.Account, conn);
            return model.RescourceId;
        }

        /// <summary>
        /// Records an uploaded picture under its id (a film's icon is replaced in place), or a new id.
        /// </summary>
        public string AddImageInfo(WmResourceModel model, DbConnection conn, UserModel user)
        {
            // Deleting before inserting acts as a replace: a film whose IconRescourceId is this id
            // keeps pointing at the new row. An empty id instead gets a new id, so the delete
            // finds nothing.
            if (string.IsNullOrEmpty(model.RescourceId)) model.RescourceId = NewID();
            Execute(conn, "delete from `wmresource` where `RescourceId` = @id", P("@id", model.RescourceId));
            AddResource(model, user == null ? null : user.Account, conn);
            return model.RescourceId;
        }

        internal static void AddResource(WmResourceModel model, string userId, DbConnection conn)
        {
            // Creation and modification get one user and one application-clock time, and the model
            // keeps both stamps.
            model.CreateId = model.ModifyId = userId;
            model.CreateTime = model.ModifyTime = DateTime.Now;
            Insert(conn, "wmresource", model, "RescourceId", "Name", "Path", "Size", "Extension", "Category", "Duration", "State", "StateDesc", "CreateId", "CreateTime", "ModifyId", "ModifyTime", "StateCode", "LocalPath");
        }

        public bool UpdateWmResourceInfo(WmResourceModel model, DbConnection conn)
        {
            // A null Path keeps the stored one through ifnull; Size, Duration, State, StateDesc
            // and StateCode are always overwritten, null included.
            return Execute(conn, "update `wmresource` set `Path` = ifnull(@path, `Path`), `Size` = @size, `Duration` = @duration, `State` = @state, `StateDesc` = @desc, `StateCode` = @code, `ModifyTime` = now() where `RescourceId` = @id",
                P("@path", model.Path), P("@size", model.Size), P("@duration", model.Duration), P("@state", model.State), P("@desc", model.StateDesc), P("@code", model.StateCode), P("@id", model.RescourceId)) > 0;
        }

        public bool UpdateWmResourceByStateAndStateCode(string State, string StateCode, string RescourceId, DbConnection conn)
        {
            return Execute(conn, "update `wmresource` set `State` = @state, `StateCode` = @code, `ModifyTime` = now() where `RescourceId` = @id", P("@state", State), P("@code", StateCode), P("@id", RescourceId)) > 0;
        }

        /// <summary>
        /// Marks the resources as left on the FTP server (State -1).
        /// </summary>
        public bool UpdateWmResourceByState(List<string> wmIDs, DbConnection conn)
        {
            var parms = new List<DbParameter>();
            // The >= 0 test holds for any affected count, so the answer is true whenever the
            // statement runs, even when no id matched.
            return Execute(conn, "update `wmresource` set `State` = -1, `StateDesc` = 'ftp delete failed' where `RescourceId` in (" + Ids(wmIDs, parms) + ")", parms.ToArray()) >= 0;
        }

        /// <summary>
        /// Deletes the resources with these ids, and the videos and icons of the films with these ids.
        /// </summary>
        public bool DeleteVideoResourceInfo(List<string> rtResourceIds, DbConnection conn)
        {
            var parms = new List<DbParameter>();
            // Every id is tried both as a film id and as a resource id, with one parameter array.
            // The film join runs first, because it needs the film rows to reach their video and
            // icon; these must be deleted before DeleteVideoInfo removes the films.
            string ids = Ids(rtResourceIds, parms);
            Execute(conn, "delete r from `wmresource` r join `wmfilm` f on r.`RescourceId` in (f.`FilmRescourceId`, f.`IconRescourceId`) where f.`Id` in (" + ids + ")", parms.ToArray());
            Execute(conn, "delete from `wmresource` where `RescourceId` in (" + ids + ")", parms.ToArray());
            return true;
        }

        /// <summary>
        /// The video and icon resources of the films.
        /// </summary>
        public List<WmResourceModel> SelectVideoResourceInfo(List<string> videoIds, DbConnection conn)
        {
            var parms = new List<DbParameter>();
            // distinct keeps a resource once when it is both a film's video and its icon, or is
            // shared by several of the listed films.
            return Query<WmResourceModel>(conn, "select distinct r.* from `wmresource` r join `wmfilm` f on r.`RescourceId` in (f.`FilmRescourceId`, f.`IconRescourceId`) where f.`Id` in (" + Ids(videoIds, parms) + ")", parms.ToArray());
        }

        public List<WmResourceModel> SelectIconResourceInfo(List<string> videoId, DbConnection conn)
        {
            var parms = new List<DbParameter>();
            // The ids are matched against RescourceId directly, so they must be resource ids, not
            // film ids.
            return Query<WmResourceModel>(conn, "select * from `wmresource` where `RescourceId` in (" + Ids(videoId, parms) + ")", parms.ToArray());
        }

        /// <summary>
        /// The video of the film with this id.
        /// </summary>
        public WmResourceModel SelectWmResourceByPath(string id, DbConnection conn)
        {
            // Finds the film's video only, through FilmRescourceId; the icon is never returned
            // here.
            return QueryOne<WmResourceModel>(conn, "select r.* from `wmresource` r join `wmfilm` f on f.`FilmRescourceId` = r.`RescourceId` where f.`Id` = @id", P("@id", id));
        }

        /// <summary>
        /// The resource with this id (its conversion state).
        /// </summary>
        public WmResourceModel GetVideoState(string id, DbConnection conn)
        {
            return QueryOne<WmResourceModel>(conn, "select * from `wmresource` where `RescourceId` = @id", P("@id", id));
        }

        /// <summary>
        /// The path of the film's icon, "" when it has none.
        /// </summary>
        public string GetImagePath(string id, DbConnection conn)
        {
            // Convert.ToString turns both a missing row and a null Path into an empty string.
            return Convert.ToString(Scalar(conn, "select r.`Path` from `wmfilm` f join `wmresource` r on r.`RescourceId` = f.`IconRescourceId` where f.`Id` = @id", P("@id", id)));
        }

        #endregion

        #region films

        public List<OnDemandVideoModel> GetAllVideoInfo(int start, int limit, out int count, string id, string videoName, string videoCategory, string videoState, string videoCheckState, DbConnection conn, UserModel user)
        {
            var parms = new List<DbParameter>();
            // The category's ward decides visibility, so a film with no category row has a null
            // WardCode and is shown only if WardRights admits that.
            string where = " where (c.`WardCode` = 'all' or " + WardRights("c.`WardCode`", user, parms) + ")" + Like("f.`FilmName`", videoName, "@name", parms);
            if (!string.IsNullOrEmpty(id)) { where += " and f.`Id` = @id"; parms.Add(P("@id", id)); }
            if (!string.IsNullOrEmpty(videoCategory)) { where += " and f.`VodCateId` = @cate"; parms.Add(P("@cate", videoCategory)); }
            // State filters on the video resource; for example "2" lists only films whose video is
            // converted.
            if (!string.IsNullOrEmpty(videoState)) { where += " and v.`State` = @state"; parms.Add(P("@state", videoState)); }
            if (!string.IsNullOrEmpty(videoCheckState)) { where += " and f.`CheckState` = @check"; parms.Add(P("@check", videoCheckState)); }
            // The count joins only the category and the video, since no filter reads the icon row.
            count = Count(conn, "select count(1) from `wmfilm` f left join `wmvodcate` c on c.`Id` = f.`VodCateId` left join `wmresource` v on v.`RescourceId` = f.`FilmRescourceId`" + where, parms.ToArray());
            parms.Add(P("@start", start));
            parms.Add(P("@limit", limit));
            return Query<OnDemandVideoModel>(conn, FilmSelect + where + " order by f.`VodCateId`, f.`OrderNo` + 0, f.`FilmName` limit @start, @limit", parms.ToArray());
        }

        public OnDemandVideoModel GetVideoInfo(string Id, DbConnection conn, UserModel userModel)
        {
            // The film is read by id alone; no ward restriction applies here.
            return QueryOne<OnDemandVideoModel>(conn, FilmSelect + " where f.`Id` = @id", P("@id", Id));
        }

        /// <summary>
        /// Adds the film (one name a category: a second throws "Duplicate entry").
        /// </summary>
        public OnDemandVideoModel AddWmFilmInfo(OnDemandVideoModel model, DbConnection conn)
        {
            model.Id = NewID();
            // PlayCount always starts at 0, and a null CheckState is stored as "1", so a new film
            // waits for review.
            Execute(conn, "insert into `wmfilm` (`Id`, `VodCateId`, `FilmName`, `IconRescourceId`, `FilmRescourceId`, `Location`, `Star`, `Director`, `Year`, `Introduction`, `Enable`, `PlayCount`, `OrderNo`, `CheckState`, `CreateId`, `CreateTime`, `ModifyId`, `ModifyTime`) "
                + "values (@id, @cate, @name, @icon, @film, @location, @star, @director, @year, @intro, @enable, 0, @order, @check, @createId, now(), @modifyId, now())",
                P("@id", model.Id), P("@cate", model.CategoryId), P("@name", model.Name), P("@icon", model.IconResourceId), P("@film", model.FilmResourceId), P("@location", model.location), P("@star", model.Star),
                P("@director", model.Director), P("@year", model.Year), P("@intro", model.Introduction), P("@enable", model.Enable), P("@order", model.OrderNo), P("@check", model.CheckState ?? "1"), P("@createId", model.CreateId), P("@modifyId", model.ModifyId));
            return model;
        }

        public bool AddWmFilmVideoRefInfo(WmFilmVideoRefModel refModel, DbConnection conn)
        {
            refModel.Id = NewID();
            // OrderNo is always stored as 0.
            return Execute(conn, "insert into `wmfilmvideoref` (`Id`, `FilmId`, `FilmResourceId`, `OrderNo`, `CreateId`, `CreateTime`, `ModifyId`, `ModifyTime`) values (@id, @film, @resource, 0, @createId, now(), @modifyId, now())",
                P("@id", refModel.Id), P("@film", refModel.FilmId), P("@resource", refModel.FilmResourceId), P("@createId", refModel.CreateId), P("@modifyId", refModel.ModifyId)) > 0;
        }

        public bool ModifyVideoInfo(OnDemandVideoModel model, string Account, DbConnection conn)
        {
            // Null category, name, Enable, OrderNo or CheckState keep their stored values through
            // ifnull; the icon, Location, Star, Director, Year and Introduction are always
            // overwritten, null included. FilmRescourceId is not changed here.
            return Execute(conn, "update `wmfilm` set `VodCateId` = ifnull(@cate, `VodCateId`), `FilmName` = ifnull(@name, `FilmName`), `IconRescourceId` = @icon, `Location` = @location, `Star` = @star, `Director` = @director, `Year` = @year, "
                + "`Introduction` = @intro, `Enable` = ifnull(@enable, `Enable`), `OrderNo` = ifnull(@order, `OrderNo`), `CheckState` = ifnull(@check, `CheckState`), `ModifyId` = @user, `ModifyTime` = now() where `Id` = @id",
                P("@id", model.Id), P("@cate", model.CategoryId), P("@name", model.Name), P("@icon", model.IconResourceId), P("@location", model.location), P("@star", model.Star), P("@director", model.Director),
                P("@year", model.Year), P("@intro", model.Introduction), P("@enable", model.Enable), P("@order", model.OrderNo), P("@check", model.CheckState), P("@user", Account)) > 0;
        }

        public bool DeleteVideoInfo(List<string> videoIds, DbConnection conn)
        {
            var parms = new List<DbParameter>();
            // The video links go first, then the films; the resources they point to stay for
            // DeleteVideoResourceInfo.
            string ids = Ids(videoIds, parms);
            Execute(conn, "delete from `wmfilmvideoref` where `FilmId` in (" + ids + ")", parms.ToArray());
            return Execute(conn, "delete from `wmfilm` where `Id` in (" + ids + ")", parms.ToArray()) > 0;
        }

        public bool CheckVideoInfo(DbConnection conn, UserModel user, List<string> filmIds, string checkState, string checkWord)
        {
            // user.Account is read first, so user must not be null; one check state and word go to
            // every listed film.
            var parms = new List<DbParameter> { P("@check", checkState), P("@word", checkWord), P("@user", user.Account) };
            return Execute(conn, "update `wmfilm` set `CheckState` = @check, `CheckWord` = @word, `ModifyId` = @user, `ModifyTime` = now() where `Id` in (" + Ids(filmIds, parms) + ")", parms.ToArray()) > 0;
        }

        public bool CheckVideoExist(DbConnection conn, string cateId, string filmName)
        {
            // The name must match exactly within the category, the same rule that makes
            // AddWmFilmInfo fail on a duplicate.
            return Count(conn, "select count(1) from `wmfilm` where `VodCateId` = @cate and `FilmName` = @name", P("@cate", cateId), P("@name", filmName)) > 0;
        }

        public string GetWmFilmInfoByVodcateId(string vodcateId, string filmName, DbConnection conn)
        {
            // Gives the film's id, or an empty string when the category holds no film of that
            // name.
            return Convert.ToString(Scalar(conn, "select `Id` from `wmfilm` where `VodCateId` = @cate and `FilmName` = @name", P("@cate", vodcateId), P("@name", filmName)));
        }

        public int GetMaxOrderNoFilmByCate(string cateId, DbConnection conn)
        {
            // Highest numeric OrderNo among the category's films, or 0 when it has none.
            return Count(conn, "select ifnull(max(`OrderNo` + 0), 0) from `wmfilm` where `VodCateId` = @cate", P("@cate", cateId));
        }

        public int GetMaxFilmByCate(DbConnection conn)
        {
            // The same maximum taken over every film, whatever its category.
            return Count(conn, "select ifnull(max(`OrderNo` + 0), 0) from `wmfilm`");
        }

        #endregion
    }
}
