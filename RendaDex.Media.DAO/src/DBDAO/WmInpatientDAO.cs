/*
 * Manages inpatients and their beds: admitting a patient into a bed, editing, moving and
 * discharging, and reading patients, beds and rooms for a terminal or a ward. A patient is in
 * hospital while OutTime is null, and every update touches only such rows, so a discharged record
 * is frozen. The ward code follows the bed, copied from wmwardbed on admission and on every bed
 * change. Terminals (player rows, found by DeviceId) are tied to wards, rooms and beds through
 * wmtvwardref, and a binding with no BedId stands for its whole room.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB.WM.Player.avc.bed;
using RendaDex.Media.Model.DB.WM.Player.avc.inpatient;

namespace RendaDex.Media.DBDAO
{
    /// <summary>
    /// Inpatients (table wminpatient) in the beds (wmwardbed) of the wards' rooms (wmwardroom);
    /// one in hospital has no OutTime. Terminals are bound to beds by wmtvwardref.
    /// </summary>
    public class WmInpatientDAO : BaseDAO, IWmInpatientDAO
    {
        /// <summary>
        /// The inner join drops patients whose bed row is gone. Ward and room names come through
        /// the bed, not through the patient's own WardCode.
        /// </summary>
        private const string Select = "select i.`Id` as id, i.`inHospitalId`, i.`patientName`, i.`sex`, i.`age`, b.`WardCode` as wardCode, w.`WardName` as wardName, i.`deptCode`, d.`DeptName` as deptName, "
            + "b.`RoomId` as roomId, r.`Room` as room, b.`Id` as bedId, b.`Bed` as bed, i.`nurseLevelId`, i.`doctorName`, i.`InTime` as inTime, i.`OutTime` as outTime "
            + "from `wminpatient` i join `wmwardbed` b on b.`Id` = i.`BedId` left join `wmward` w on w.`WardCode` = b.`WardCode` left join `wmwardroom` r on r.`Id` = b.`RoomId` left join `wmdept` d on d.`DeptCode` = i.`deptCode`";

        /// <summary>
        /// True when the bed stands and no other patient in hospital lies in it.
        /// </summary>
        public bool IsBedSpare(string bedId, string inpatientId, DbConnection conn)
        {
            // inpatientId ?? "" matters because Id <> NULL is never true in SQL: a null id would
            // hide every occupant and report any existing bed as spare. Pass the patient's own id
            // when editing, so that patient does not block their own bed.
            return Count(conn, "select count(1) from `wmwardbed` where `Id` = @bed", P("@bed", bedId)) > 0
                && Count(conn, "select count(1) from `wminpatient` where `BedId` = @bed and `OutTime` is null and `Id` <> @id", P("@bed", bedId), P("@id", inpatientId ?? "")) == 0;
        }

        public bool AddInpatient(Inpatient inpatient, DbConnection conn)
        {
            inpatient.id = NewID();
            // The insert reads the bed row, so an unknown bed inserts nothing and returns false,
            // though inpatient.id is already set. WardCode is copied from the bed, and InTime is
            // the database server's clock.
            return Execute(conn, "insert into `wminpatient` (`Id`, `inHospitalId`, `patientName`, `sex`, `age`, `WardCode`, `deptCode`, `BedId`, `nurseLevelId`, `doctorName`, `InTime`) "
                + "select @id, @inHospitalId, @name, @sex, @age, `WardCode`, @dept, `Id`, @nurse, @doctor, now() from `wmwardbed` where `Id` = @bed",
                P("@id", inpatient.id), P("@inHospitalId", inpatient.inHospitalId), P("@name", inpatient.patientName), P("@sex", inpatient.sex), P("@age", inpatient.age),
                P("@dept", inpatient.deptCode), P("@nurse", inpatient.nurseLevelId), P("@doctor", inpatient.doctorName), P("@bed", inpatient.bedId)) > 0;
        }

        public bool ModifyInpatient(Inpatient inpatient, DbConnection conn)
        {
            // The join on @bed makes an unknown bed update nothing, and a discharged patient is
            // not changed either. Whether the bed is free is checked separately by IsBedSpare.
            return Execute(conn, "update `wminpatient` i join `wmwardbed` b on b.`Id` = @bed set i.`inHospitalId` = @inHospitalId, i.`patientName` = @name, i.`sex` = @sex, i.`age` = @age, i.`deptCode` = @dept, "
                + "i.`nurseLevelId` = @nurse, i.`doctorName` = @doctor, i.`BedId` = b.`Id`, i.`WardCode` = b.`WardCode` where i.`Id` = @id and i.`OutTime` is null",
                P("@id", inpatient.id), P("@inHospitalId", inpatient.inHospitalId), P("@name", inpatient.patientName), P("@sex", inpatient.sex), P("@age", inpatient.age),
                P("@dept", inpatient.deptCode), P("@nurse", inpatient.nurseLevelId), P("@doctor", inpatient.doctorName), P("@bed", inpatient.bedId)) > 0;
        }

        public bool MoveInpatient(string id, string bedId, DbConnection conn)
        {
            // The same rules as ModifyInpatient apply: the bed must exist and the patient must be
            // in hospital, and the ward moves with the bed.
            return Execute(conn, "update `wminpatient` i join `wmwardbed` b on b.`Id` = @bed set i.`BedId` = b.`Id`, i.`WardCode` = b.`WardCode` where i.`Id` = @id and i.`OutTime` is null", P("@id", id), P("@bed", bedId)) > 0;
        }

        public bool OutHospital(string id, DbConnection conn)
        {
            // The OutTime guard makes a second discharge return false instead of moving the out
            // time.
            return Execute(conn, "update `wminpatient` set `OutTime` = now() where `Id` = @id and `OutTime` is null", P("@id", id)) > 0;
        }

        /// <summary>
        /// The patients in hospital matching each condition given: the bed or room of the
        /// terminal, the hospital number, the ward, the room's and the bed's names.
        /// </summary>
        public List<Inpatient> GetInpatientsBy(string deviceId, string inHospitalId, string wardCode, string room, string bed, DbConnection conn)
        {
            var parms = new List<DbParameter>();
            string where = " where i.`OutTime` is null";
            if (!string.IsNullOrEmpty(deviceId))
            {
                where += " and exists (select 1 from `wmtvwardref` t join `player` p on p.`Id` = t.`PlayerId` where p.`DeviceId` = @device and (t.`BedId` = b.`Id` or (ifnull(t.`BedId`, '') = '' and t.`RoomId` = b.`RoomId`)))";
                parms.Add(P("@device", deviceId));
            }
            if (!string.IsNullOrEmpty(inHospitalId)) { where += " and i.`inHospitalId` = @inHospitalId"; parms.Add(P("@inHospitalId", inHospitalId)); }
            if (!string.IsNullOrEmpty(wardCode)) { where += " and b.`WardCode` = @ward"; parms.Add(P("@ward", wardCode)); }
            if (!string.IsNullOrEmpty(room)) { where += " and r.`Room` = @room"; parms.Add(P("@room", room)); }
            if (!string.IsNullOrEmpty(bed)) { where += " and b.`Bed` = @bedName"; parms.Add(P("@bedName", bed)); }
            // Beds sort by OrderNo as a number, then by name.
            return Query<Inpatient>(conn, Select + where + " order by b.`OrderNo` + 0, b.`Bed`", parms.ToArray());
        }

        /// <summary>
        /// A page of the ward's beds, each with its terminal and its patient; with a patient
        /// condition (department, nurse level, hospital number, part of the name) only the beds
        /// whose patient meets it.
        /// </summary>
        public List<BedMac> GetBedMacs(string wardCode, string deptCode, string nurseLevelId, string inHospitalId, string patientName, int start, int limit, out int totalCount, DbConnection conn)
        {
            var parms = new List<DbParameter>();
            string where = " where 1 = 1";
            if (!string.IsNullOrEmpty(wardCode)) { where += " and b.`WardCode` = @ward"; parms.Add(P("@ward", wardCode)); }
            if (!string.IsNullOrEmpty(deptCode)) { where += " and i.`deptCode` = @dept"; parms.Add(P("@dept", deptCode)); }
            if (!string.IsNullOrEmpty(nurseLevelId)) { where += " and i.`nurseLevelId` = @nurse"; parms.Add(P("@nurse", nurseLevelId)); }
            if (!string.IsNullOrEmpty(inHospitalId)) { where += " and i.`inHospitalId` = @inHospitalId"; parms.Add(P("@inHospitalId", inHospitalId)); }
            if (!string.IsNullOrEmpty(patientName)) { where += " and i.`patientName` like concat('%', @name, '%')"; parms.Add(P("@name", patientName)); }
            // The in-hospital test sits in the join, not the where, so a bed with no current
            // patient still gives a row with null patient columns. Any patient filter compares
            // those nulls and so leaves empty beds out.
            const string from = " from `wmwardbed` b left join `wminpatient` i on i.`BedId` = b.`Id` and i.`OutTime` is null left join `wmward` w on w.`WardCode` = b.`WardCode` left join `wmwardroom` r on r.`Id` = b.`RoomId`";
            // The count is taken before @start and @limit are added, over the same from and where
            // as the page.
            totalCount = Count(conn, "select count(1)" + from + where, parms.ToArray());
            parms.Add(P("@start", start));
            parms.Add(P("@limit", limit));
            // When several terminals are bound to a bed, the subquery takes one of them.
            List<BedMac> beds = Query<BedMac>(conn, "select b.`WardCode` as wardCode, w.`WardName` as wardName, b.`RoomId` as roomId, r.`Room` as room, b.`Id` as bedId, b.`Bed` as bed, "
                + "(select p.`DeviceId` from `wmtvwardref` t join `player` p on p.`Id` = t.`PlayerId` where t.`BedId` = b.`Id` limit 1) as deviceId"
                + from + where + " order by b.`WardCode`, b.`OrderNo` + 0, b.`Bed` limit @start, @limit", parms.ToArray());
            var bedParms = new List<DbParameter>();
            // A second query loads the current patients of just this page's beds. bedParms is kept
            // separate because parms also holds the paging values.
            List<Inpatient> patients = Query<Inpatient>(conn, Select + " where i.`OutTime` is null and i.`BedId` in (" + InList(beds.Select(b => b.bedId), bedParms) + ")", bedParms.ToArray());
            // A bed without a current patient keeps a null inpatient.
            foreach (BedMac bed in beds) bed.inpatient = patients.FirstOrDefault(p => p.bedId == bed.bedId);
            return beds;
        }
    
        /// <summary>
        /// A page of the rooms of the terminal's wards, each with the terminal bound to the room.
        /// </summary>
        public List<RendaDex.Media.Model.DB.WM.Player.avc.room.RoomMac> GetRoomMacs(string deviceId, int start, int limit, out int totalCount, DbConnection conn)
        {
            // Covers the rooms of every ward the terminal is tied to, not only the rooms it is
            // bound to.
            const string from = " from `wmwardroom` r left join `wmward` w on w.`WardCode` = r.`WardCode` where r.`WardCode` in (select t.`WardCode` from `wmtvwardref` t join `player` p on p.`Id` = t.`PlayerId` where p.`DeviceId` = @device)";
            totalCount = Count(conn, "select count(1)" + from, P("@device", deviceId));
            // deviceId is a terminal bound to the room itself with no bed, so bed terminals are
            // not reported here. With start 0 and limit 20 the first twenty rooms come back, while
            // totalCount counts them all.
            return Query<RendaDex.Media.Model.DB.WM.Player.avc.room.RoomMac>(conn, "select r.`WardCode` as wardCode, w.`WardName` as wardName, r.`Id` as roomId, r.`Room` as room, r.`CallNumber` as callNumber, "
                + "(select p.`DeviceId` from `wmtvwardref` t join `player` p on p.`Id` = t.`PlayerId` where t.`RoomId` = r.`Id` and ifnull(t.`BedId`, '') = '' limit 1) as deviceId"
                + from + " order by r.`OrderNo` + 0, r.`Room` limit @start, @limit", P("@device", deviceId), P("@start", start), P("@limit", limit));
        }
}
}
