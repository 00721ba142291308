using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.DB.WM.Player.avc.bed;
using RendaDex.Media.Model.DB.WM.Player.avc.inpatient;

namespace RendaDex.Media.Service
{
    /// <summary>
    /// Inpatients: admitted to a spare bed, moved to another spare bed, edited (a new bed moves
    /// them), discharged; listed by bed cards and by terminal, hospital number, ward, room and bed.
    /// </summary>
    public class WmInpatientService : BaseService
    {
        private IWmInpatientDAO DAO;

        public WmInpatientService()
        {
            DAO = (IWmInpatientDAO)GetDAO("WmInpatientDAO");
        }

        /// <summary>
        /// Admits the patient to the bed; false when the bed is taken or unknown.
        /// </summary>
        public bool addInpatientInfo(Inpatient inpatient, UserModel user)
        {
            return InTransaction(conn => DAO.IsBedSpare(inpatient.bedId, null, conn) && DAO.AddInpatient(inpatient, conn));
        }

        /// <summary>
        /// Writes the patient's data; a bed other than the spare ones or its own gives false.
        /// </summary>
        public bool modifyInpatientInfo(Inpatient inpatient, UserModel user)
        {
            return InTransaction(conn => DAO.IsBedSpare(inpatient.bedId, inpatient.id, conn) && DAO.ModifyInpatient(inpatient, conn));
        }

        /// <summary>
        /// Moves the patient to the spare bed bedId; false when it is taken.
        /// </summary>
        public bool SwitchWardBed(Inpatient inpatient, UserModel user)
        {
            return InTransaction(conn => DAO.IsBedSpare(inpatient.bedId, inpatient.id, conn) && DAO.MoveInpatient(inpatient.id, inpatient.bedId, conn));
        }

        /// <summary>
        /// Discharges the patient; false when already out.
        /// </summary>
        public bool OutHospital(Inpatient inpatient, UserModel user)
        {
            return InTransaction(conn => DAO.OutHospital(inpatient.id, conn));
        }

        /// <summary>
        /// The patients in hospital matching the conditions given; pictureDir is where the
        /// screens keep their pictures (the rows carry none).
        /// </summary>
        public List<Inpatient> GetInpatientsBy(string deviceId, string inHospitalId, string wardCode, string room, string bed, string pictureDir)
        {
            using (DbConnection conn = GetConnection())
            {
                return DAO.GetInpatientsBy(deviceId, inHospitalId, wardCode, room, bed, conn);
            }
        }

        public List<BedMac> GetBedMacs(string wardCode, string deptCode, string nurseLevelId, string inHospitalId, string patientName, int start, int limit, out int totalCount)
        {
            using (DbConnection conn = GetConnection())
            {
                return DAO.GetBedMacs(wardCode, deptCode, nurseLevelId, inHospitalId, patientName, start, limit, out totalCount, conn);
            }
        }

        private bool InTransaction(System.Func<DbConnection, bool> work)
        {
            using (DbConnection conn = GetConnection())
            {
                conn.Open();
                using (DbTransaction tran = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    if (!work(conn)) return false;
                    tran.Commit();
                    return true;
                }
            }
        }
    }
}
