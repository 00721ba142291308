using System;
using System.Collections.Generic;

namespace RendaDex.Media.Model.DB.WM.Player.avc.inpatient
{
    /// <summary>
    /// A patient in hospital (table wminpatient) in a bed of a ward's room; outTime is set at discharge.
    /// </summary>
    public class Inpatient
    {
        public string id { get; set; }
        public string inHospitalId { get; set; }
        public string patientName { get; set; }
        public string sex { get; set; }
        public string age { get; set; }
        public string wardCode { get; set; }
        public string wardName { get; set; }
        public string deptCode { get; set; }
        public string deptName { get; set; }
        public string roomId { get; set; }
        public string room { get; set; }
        public string bedId { get; set; }
        public string bed { get; set; }
        public string nurseLevelId { get; set; }
        public string doctorName { get; set; }
        public DateTime? inTime { get; set; }
        public DateTime? outTime { get; set; }
    }

    public class InterfaceInpatients
    {
        public List<Inpatient> inpatients { get; set; }
    }
}

namespace RendaDex.Media.Model.DB.WM.Player.avc.bed
{
    /// <summary>
    /// A bed's card: the bed, the terminal bound to it and the patient lying in it (none when spare).
    /// </summary>
    public class BedMac
    {
        public string wardCode { get; set; }
        public string wardName { get; set; }
        public string roomId { get; set; }
        public string room { get; set; }
        public string bedId { get; set; }
        public string bed { get; set; }
        public string deviceId { get; set; }
        public inpatient.Inpatient inpatient { get; set; }
    }
}
