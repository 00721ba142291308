/*
 * Declares inpatient access on a supplied connection: checking a bed against an inpatient, adding,
 * modifying, moving to another bed and discharging through OutHospital, plus lookups by device,
 * ward, room and bed.
 */
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.Model.DB.WM.Player.avc.bed;
using RendaDex.Media.Model.DB.WM.Player.avc.inpatient;

namespace RendaDex.Media.IDAO
{
    public interface IWmInpatientDAO
    {
        bool IsBedSpare(string bedId, string inpatientId, DbConnection conn);
        bool AddInpatient(Inpatient inpatient, DbConnection conn);
        bool ModifyInpatient(Inpatient inpatient, DbConnection conn);
        bool MoveInpatient(string id, string bedId, DbConnection conn);
        bool OutHospital(string id, DbConnection conn);
        List<Inpatient> GetInpatientsBy(string deviceId, string inHospitalId, string wardCode, string room, string bed, DbConnection conn);
        /// <summary>
        /// GetBedMacs and GetRoomMacs page with start and limit and return totalCount through out,
        /// matching the fields of InterfaceBedMacs and InterfaceRoomMacs.
        /// </summary>
        List<BedMac> GetBedMacs(string wardCode, string deptCode, string nurseLevelId, string inHospitalId, string patientName, int start, int limit, out int totalCount, DbConnection conn);
        List<RendaDex.Media.Model.DB.WM.Player.avc.room.RoomMac> GetRoomMacs(string deviceId, int start, int limit, out int totalCount, DbConnection conn);
    }
}
