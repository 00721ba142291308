using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB.WM.Player.avc.bed;
using RendaDex.Media.Model.DB.WM.Player.avc.inpatient;
using RendaDex.Media.Model.DB.WM.Player.avc.room;

namespace RendaDex.Media.Service
{
    /// <summary>
    /// What a bedside terminal reads of its ward: the rooms and beds with their terminals, and the
    /// patients in hospital by bed, room and hospital number.
    /// </summary>
    public class WmPlayerInpatientService : BaseService
    {
        private IWmInpatientDAO DAO;
        private IWmAreaDAO areaDAO;

        public WmPlayerInpatientService()
        {
            DAO = (IWmInpatientDAO)GetDAO("WmInpatientDAO");
            areaDAO = (IWmAreaDAO)GetDAO("WmAreaDAO");
        }

        public List<RoomMac> GetRoomMacs(string deviceId, int start, int limit, ref int totalCount)
        {
            using (DbConnection conn = GetConnection())
            {
                return DAO.GetRoomMacs(deviceId, start, limit, out totalCount, conn);
            }
        }

        /// <summary>
        /// A page of the beds of the terminal's ward, each with its terminal and patient.
        /// </summary>
        public InterfaceBedMacs GetBedMacs(string deviceId, int start, int limit)
        {
            using (DbConnection conn = GetConnection())
            {
                InterfaceBedMacs result = new InterfaceBedMacs { start = start, limit = limit };
                string wardCode = areaDAO.GetWardCodeByPlayer(deviceId, conn).FirstOrDefault();
                int totalCount = 0;
                result.bedMacs = wardCode == null ? new List<BedMac>() : DAO.GetBedMacs(wardCode, null, null, null, null, start, limit, out totalCount, conn);
                result.totalCount = totalCount;
                return result;
            }
        }

        /// <summary>
        /// The beds of the ward (the terminal's when none is given) named by room and bed, with their patients.
        /// </summary>
        public InterfaceBedMacs GetBedInpatients(string deviceId, string wardCode, string room, string bed, string pictureDir)
        {
            using (DbConnection conn = GetConnection())
            {
                if (string.IsNullOrEmpty(wardCode)) wardCode = areaDAO.GetWardCodeByPlayer(deviceId, conn).FirstOrDefault();
                int totalCount = 0;
                List<BedMac> beds = wardCode == null ? new List<BedMac>() : DAO.GetBedMacs(wardCode, null, null, null, null, 0, int.MaxValue, out totalCount, conn)
                    .Where(b => (string.IsNullOrEmpty(room) || b.room == room) && (string.IsNullOrEmpty(bed) || b.bed == bed)).ToList();
                return new InterfaceBedMacs { start = 0, limit = beds.Count, totalCount = beds.Count, bedMacs = beds };
            }
        }

        public List<Inpatient> GetInpatientsBy(string deviceId, string inHospitalId, string wardCode, string room, string bed, string pictureDir)
        {
            using (DbConnection conn = GetConnection())
            {
                return DAO.GetInpatientsBy(deviceId, inHospitalId, wardCode, room, bed, conn);
            }
        }

        public Inpatient GetInpatientByInHospitalId(string deviceId, string inHospitalId, string pictureDir)
        {
            return GetInpatientsByInHospitalId(inHospitalId);
        }

        /// <summary>
        /// The patient in hospital with this hospital number; null when none.
        /// </summary>
        public Inpatient GetInpatientsByInHospitalId(string inHospitalId)
        {
            using (DbConnection conn = GetConnection())
            {
                return DAO.GetInpatientsBy(null, inHospitalId, null, null, null, conn).FirstOrDefault();
            }
        }
    }
}
