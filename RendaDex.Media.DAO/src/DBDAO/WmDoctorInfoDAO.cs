/*
 * Keeps the doctor records of table wmdoctorinfo: adding them (refusing a code already used in the
 * department), updating, deleting, paging lists and single lookups of a doctor's path and video
 * resource. Lists share the Columns text for the ward's and department's names. They are cut down
 * to the user's wards by WardRights from the WmRights base, whose condition and parameters go
 * first into the where text and the parameter list. Single-value lookups pass through
 * Convert.ToString, which turns a missing row into an empty string, and the ward and department
 * checks return counts as text.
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
    /// Doctors (table wmdoctorinfo), each in a department (DeptCode) of a ward (WardCode); their
    /// videos are ward-media resources (table wmresource). Lists show the ward's and the
    /// department's names and keep to the user's wards (UserModel.WardCodeList, "all" for every ward).
    /// </summary>
    public class WmDoctorInfoDAO : WmRights, IWmDoctorInfoDAO
    {
        /// <summary>
        /// Left joins keep a doctor listed, with null names, when its ward or department code
        /// matches no row.
        /// </summary>
        private const string Columns = "select d.*, w.`WardName`, p.`DeptName` from `wmdoctorinfo` d left join `wmward` w on w.`WardCode` = d.`WardCode` left join `wmdept` p on p.`DeptCode` = d.`DeptCode`";

        public string AddDoctor(WmDoctorInfoModel model, DbConnection sconn, UserModel userModel)
        {
            // A doctor code may repeat across departments but not within one. On a clash nothing
            // is written, and an empty string comes back instead of an id.
            if (SelectDoctorInfoByDoctorCode(model.DoctorCode, model.DeptCode, sconn) != "") return "";
            model.Id = NewID();
            // Without a user, the record is stored with no creator. CreateTime and ModifyTime take
            // the same instant.
            model.CreateId = userModel == null ? null : userModel.Id;
            model.CreateTime = DateTime.Now;
            model.ModifyTime = model.CreateTime;
            Insert(sconn, "wmdoctorinfo", model, "Id", "DoctorName", "Path", "PictureName", "DoctorCode", "DeptCode", "WardCode", "DoctorType", "DoctorTitle", "Sex", "Introduction", "GoodAt",
                "IconResourceId", "VideoResourceId", "IsDisplay", "OrderNo", "Enable", "CreateId", "CreateTime", "ModifyTime");
            return model.Id;
        }

        public bool UpdateDoctor(WmDoctorInfoModel model, DbConnection sconn)
        {
            // The column list leaves out CreateId and CreateTime, so only the editable fields and
            // the new ModifyTime are passed.
            model.ModifyTime = DateTime.Now;
            return Update(sconn, "wmdoctorinfo", model, "Id", "DoctorName", "Path", "PictureName", "DoctorCode", "DeptCode", "WardCode", "DoctorType", "DoctorTitle", "Sex", "Introduction", "GoodAt",
                "IconResourceId", "VideoResourceId", "IsDisplay", "OrderNo", "Enable", "ModifyTime") > 0;
        }

        public bool DeleteWmDeptInfo(List<string> WmWardIds, DbConnection sconn)
        {
            var parms = new List<DbParameter>();
            // Deletes the wmdoctorinfo rows whose Id is in the list; true when at least one row
            // went.
            return Execute(sconn, "delete from `wmdoctorinfo` where `Id` in (" + InList(WmWardIds, parms) + ")", parms.ToArray()) > 0;
        }

        public IList<WmDoctorInfoModel> GetAllDoctor(DbConnection sconn, int start, int limit, out int count, string wardId, string doctorName, string doctorCode, string deptID, UserModel user)
        {
            // Passing a null doctor type means no type filter.
            return GetDoctor(sconn, start, limit, out count, wardId, doctorName, doctorCode, deptID, null, user);
        }

        /// <summary>
        /// A page of the doctors of the user's wards; each filter given narrows it (names and
        /// codes by a part, ward, department and type exactly).
        /// </summary>
        public IList<WmDoctorInfoModel> GetDoctor(DbConnection sconn, int start, int limit, out int count, string wardCode, string doctorName, string doctorCode, string deptCode, string doctorType, UserModel user)
        {
            var parms = new List<DbParameter>();
            string where = " where " + WardRights("d.`WardCode`", user, parms);
            // The value "all" counts as no ward filter, leaving only the user's ward rights to
            // narrow the list.
            if (!string.IsNullOrEmpty(wardCode) && wardCode != "all") { where += " and d.`WardCode` = @wardCode"; parms.Add(P("@wardCode", wardCode)); }
            if (!string.IsNullOrEmpty(deptCode)) { where += " and d.`DeptCode` = @deptCode"; parms.Add(P("@deptCode", deptCode)); }
            if (!string.IsNullOrEmpty(doctorType)) { where += " and d.`DoctorType` = @doctorType"; parms.Add(P("@doctorType", doctorType)); }
            if (!string.IsNullOrEmpty(doctorName)) { where += " and d.`DoctorName` like concat('%', @doctorName, '%')"; parms.Add(P("@doctorName", doctorName)); }
            if (!string.IsNullOrEmpty(doctorCode)) { where += " and d.`DoctorCode` like concat('%', @doctorCode, '%')"; parms.Add(P("@doctorCode", doctorCode)); }
            // The count is taken before @start and @limit join the list, so it covers every
            // matching doctor and not just the page.
            count = Count(sconn, "select count(1) from `wmdoctorinfo` d" + where, parms.ToArray());
            parms.Add(P("@start", start));
            parms.Add(P("@limit", limit));
            // OrderNo + 0 sorts by number, so "2" comes before "10", where a text sort would put
            // "10" first. With start 20 and limit 10, the page holds matches 21 to 30.
            return Query<WmDoctorInfoModel>(sconn, Columns + where + " order by d.`WardCode`, d.`DeptCode`, d.`OrderNo` + 0, d.`DoctorCode` limit @start, @limit", parms.ToArray());
        }

        public IList<WmDoctorInfoModel> Select(DbConnection sconn, int start, int limit, string wardId)
        {
            // This method applies no rights check and takes no count: it returns one ward's
            // doctors a page at a time, in the same order within the ward as GetDoctor.
            return Query<WmDoctorInfoModel>(sconn, Columns + " where d.`WardCode` = @ward order by d.`OrderNo` + 0, d.`DoctorCode` limit @start, @limit", P("@ward", wardId), P("@start", start), P("@limit", limit));
        }

        /// <summary>
        /// The entries of the dictionary type (e.g. the staff types): code as DoctorType, text as DoctorName.
        /// </summary>
        public IList<WmDoctorInfoModel> GetwmdictionaryByType(DbConnection sconn, int start, int limit, string type)
        {
            // A limit of zero or below drops the limit clause and returns every entry of the type;
            // @start and @limit are then passed but not used.
            return Query<WmDoctorInfoModel>(sconn, "select `Id`, `dicCode` as DoctorType, `dicValue` as DoctorName from `wmdictionary` where `parentCode` = @type order by `dicCode`" + (limit > 0 ? " limit @start, @limit" : ""),
                P("@type", type), P("@start", start), P("@limit", limit));
        }

        public string GetDoctorByPath(DbConnection sconn, string id)
        {
            // A missing row gives an empty string through Convert.ToString.
            return Convert.ToString(Scalar(sconn, "select `Path` from `wmdoctorinfo` where `Id` = @id", P("@id", id)));
        }

        public string GetDoctorInfoImagePath(string id, DbConnection sconn)
        {
            return GetDoctorByPath(sconn, id);
        }

        public string GetDoctorInfoByVideoRescourceId(string id, DbConnection sconn)
        {
            // When several doctors share the video, limit 1 returns just one of them.
            return Convert.ToString(Scalar(sconn, "select `Id` from `wmdoctorinfo` where `VideoResourceId` = @id limit 1", P("@id", id)));
        }

        /// <summary>
        /// The doctor's video resource.
        /// </summary>
        public WmResourceModel SelectWmResourceByDoctorInfo(string id, DbConnection sconn)
        {
            // The join runs from the doctor's VideoResourceId to the resource's RescourceId, so a
            // doctor without a video gives no row.
            return QueryOne<WmResourceModel>(sconn, "select r.* from `wmresource` r join `wmdoctorinfo` d on d.`VideoResourceId` = r.`RescourceId` where d.`Id` = @id", P("@id", id));
        }

        /// <summary>
        /// The doctor's video resource when it is converted (state 2).
        /// </summary>
        public WmResourceModel GetDoctorInfoVideoByState(string id, DbConnection sconn)
        {
            // This is the same join as SelectWmResourceByDoctorInfo with State 2 added, so a video
            // in any other state gives no row.
            return QueryOne<WmResourceModel>(sconn, "select r.* from `wmresource` r join `wmdoctorinfo` d on d.`VideoResourceId` = r.`RescourceId` where d.`Id` = @id and r.`State` = 2", P("@id", id));
        }

        /// <summary>
        /// The id of the doctor with the code in the department, "" when there is none.
        /// </summary>
        public string SelectDoctorInfoByDoctorCode(string doctorCode, string deptCode, DbConnection sconn)
        {
            // AddDoctor relies on this to reject a code already used in the department.
            return Convert.ToString(Scalar(sconn, "select `Id` from `wmdoctorinfo` where `DoctorCode` = @code and `DeptCode` = @dept limit 1", P("@code", doctorCode), P("@dept", deptCode)));
        }

        /// <summary>
        /// How many wards have the code, as text ("0" when none).
        /// </summary>
        public string SelectWardByWardCode(string wardCode, DbConnection sconn)
        {
            return Count(sconn, "select count(1) from `wmward` where `WardCode` = @code", P("@code", wardCode)).ToString();
        }

        public string SelectDeptByDeptCode(string DeptCode, DbConnection sconn)
        {
            // Like SelectWardByWardCode, this returns the number of departments with the code, as
            // text.
            return Count(sconn, "select count(1) from `wmdept` where `DeptCode` = @code", P("@code", DeptCode)).ToString();
        }

        public List<WmWardModel> SelectWardByDoctor(DbConnection sconn, UserModel user)
        {
            return Wards(sconn, user);
        }

        /// <summary>
        /// The departments of the user's wards.
        /// </summary>
        public List<WmDeptModel> SelectDeptByDoctor(DbConnection sconn, UserModel user)
        {
            var parms = new List<DbParameter>();
            // distinct keeps a department linked to several of the user's wards from appearing
            // once per ward. The rights condition applies to the ward's code, reached through
            // wmwarddeptref.
            return Query<WmDeptModel>(sconn, "select distinct p.* from `wmdept` p join `wmwarddeptref` r on r.`DeptId` = p.`Id` join `wmward` w on w.`Id` = r.`WardId` where " + WardRights("w.`WardCode`", user, parms) + " order by p.`OrderNo` + 0, p.`DeptCode`", parms.ToArray());
        }
    }
}
