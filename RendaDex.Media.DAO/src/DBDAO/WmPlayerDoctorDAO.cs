/*
 * Serves a bedside terminal its wards' departments, their doctors a page at a time, and one
 * doctor, each read with SQL through the query helpers of BaseDAO. Every ward-scoped query embeds
 * the DeviceWards subquery as text, so it must bind @device to the terminal's device id.
 * WmPlayerDoctorDAO keeps one shared select with its visibility filter and adds a where clause per
 * call. It then passes each row's photo and video paths through Url, so the terminal gets
 * addresses on the web server. Paging numbers go through Number, so bad or missing input falls
 * back to page 1 of size 10.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB.WM.Player;

namespace RendaDex.Media.DBDAO
{
    /// <summary>
    /// What a bedside terminal shows of its ward: the wards it is bound to (wmtvwardref), a file's
    /// address on the web and pages of a list.
    /// </summary>
    public class WmPlayerDAO : BaseDAO
    {
        protected const string DeviceWards = "(select t.`WardCode` from `wmtvwardref` t join `player` p on p.`Id` = t.`PlayerId` where p.`DeviceId` = @device)";

        /// <summary>
        /// A path under the web root as an address on the web server; other addresses as they are.
        /// </summary>
        protected static string Url(string Adress, int WebPort, string path)
        {
            // Null or empty paths, and paths that already carry a scheme, come back unchanged, so
            // a null photo stays null.
            if (string.IsNullOrEmpty(path) || path.Contains("://")) return path;
            // A slash is inserted only when the path lacks one: 'a.jpg' and '/a.jpg' both end as
            // ':port/a.jpg' after the host.
            return "http://" + Adress + ":" + WebPort + (path.StartsWith("/") ? "" : "/") + path;
        }

        /// <summary>
        /// Parses a positive count: "3" gives 3, while "0", "-2", "x" or null give otherwise.
        /// </summary>
        protected static int Number(string value, int otherwise)
        {
            int n;
            return int.TryParse(value, out n) && n > 0 ? n : otherwise;
        }
    }

    /// <summary>
    /// The departments of the terminal's wards (wmwarddeptref) and their doctors (wmdoctorinfo), each
    /// with its photo where the doctors' screen keeps it (/wardmedia/doctor/picture).
    /// </summary>
    public class WmPlayerDoctorDAO : WmPlayerDAO, IWmPlayerDoctorDAO
    {
        /// <summary>
        /// Shared by the list, its count and the single lookup. A null Enable or IsDisplay counts
        /// as shown, and only '0' hides a doctor. ImgUrl takes Path when it is non-empty, else the
        /// photo folder plus PictureName, which comes out null when PictureName is null.
        /// </summary>
        private const string Select = "select d.`DoctorCode`, d.`DoctorName`, d.`DeptCode`, e.`DeptName`, d.`WardCode`, w.`WardName`, d.`Sex`, d.`DoctorTitle`, d.`DoctorType`, d.`Introduction`, "
            + "ifnull(nullif(d.`Path`, ''), concat('/wardmedia/doctor/picture/', d.`PictureName`)) as ImgUrl, v.`Path` as VideoUrl from `wmdoctorinfo` d left join `wmdept` e on e.`DeptCode` = d.`DeptCode` "
            + "left join `wmward` w on w.`WardCode` = d.`WardCode` left join `wmresource` v on v.`RescourceId` = d.`VideoResourceId` where ifnull(d.`Enable`, '1') <> '0' and ifnull(d.`IsDisplay`, '1') <> '0'";

        /// <summary>
        /// Returns each department linked to any of the terminal's wards once, ordered by code;
        /// departments of unbound wards are left out.
        /// </summary>
        public InterfaceDepts GetDeptList(string DeviceId, DbConnection connection)
        {
            return new InterfaceDepts
            {
                DeptList = Query<Dept>(connection, "select distinct d.`DeptCode`, d.`DeptName` from `wmdept` d join `wmwarddeptref` r on r.`DeptId` = d.`Id` join `wmward` w on w.`Id` = r.`WardId` "
                    + "where w.`WardCode` in " + DeviceWards + " order by d.`DeptCode`", P("@device", DeviceId))
            };
        }

        public InterfaceDoctorInfos GetDoctorList(string deptId, string DeviceId, string curPage, string pageSize, string Adress, int WebPort, DbConnection connection)
        {
            // Page 3 of size 10 becomes offset (3 - 1) * 10 = 20 in the limit below.
            int page = Number(curPage, 1), size = Number(pageSize, 10);
            // Without a department, doctors are limited to the departments of the terminal's
            // wards. With one, only that department counts and the terminal's wards are not
            // checked.
            string where = string.IsNullOrEmpty(deptId)
                ? " and d.`DeptCode` in (select e.`DeptCode` from `wmdept` e join `wmwarddeptref` r on r.`DeptId` = e.`Id` join `wmward` w on w.`Id` = r.`WardId` where w.`WardCode` in " + DeviceWards + ")"
                : " and d.`DeptCode` = @dept";
            InterfaceDoctorInfos result = new InterfaceDoctorInfos { CurPage = page, PageSize = size };
            // The count wraps the same select and filter, so Total matches the rows the pages walk
            // through; @device and @dept are both bound whichever filter is in use.
            result.Total = Count(connection, "select count(1) from (" + Select + where + ") c", P("@device", DeviceId), P("@dept", deptId));
            // OrderNo + 0 sorts numerically, so 10 follows 9; the doctor name breaks ties.
            result.DoctorInfoList = Query<DoctorInfo>(connection, Select + where + " order by d.`OrderNo` + 0, d.`DoctorName` limit @start, @limit",
                P("@device", DeviceId), P("@dept", deptId), P("@start", (page - 1) * size), P("@limit", size));
            // Each doctor's photo and video paths become addresses on the web server given by
            // Adress and WebPort.
            result.DoctorInfoList.ForEach(d => { d.ImgUrl = Url(Adress, WebPort, d.ImgUrl); d.VideoUrl = Url(Adress, WebPort, d.VideoUrl); });
            return result;
        }

        public InterfaceDoctor GetDoctor(string doctorCode, string deptId, string wardId, string DeviceId, string Adress, int WebPort, DbConnection connection)
        {
            // A null or empty department or ward skips that check, so a code alone finds the
            // doctor; the terminal's wards are not consulted here.
            DoctorInfo doctor = QueryOne<DoctorInfo>(connection, Select + " and d.`DoctorCode` = @code and (ifnull(@dept, '') = '' or d.`DeptCode` = @dept) and (ifnull(@ward, '') = '' or d.`WardCode` = @ward)",
                P("@code", doctorCode), P("@dept", deptId), P("@ward", wardId));
            // When no row matches, DoctorInfo is left null in the returned wrapper instead of
            // throwing.
            if (doctor != null)
            {
                doctor.ImgUrl = Url(Adress, WebPort, doctor.ImgUrl);
                doctor.VideoUrl = Url(Adress, WebPort, doctor.VideoUrl);
            }
            return new InterfaceDoctor { DoctorInfo = doctor };
        }
    }
}
