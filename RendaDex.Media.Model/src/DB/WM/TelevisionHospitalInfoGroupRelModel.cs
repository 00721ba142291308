/*
 * Links a television, by name, to a hospital information group by name, with its ward name and
 * creation and change times.
 */
using System;

namespace RendaDex.Media.Model.DB.WM
{
    public partial class TelevisionHospitalInfoGroupRelModel
    {
        public string Id { get; set; }
        public string TelevisionName { get; set; }
        public string WardName { get; set; }
        public string HospitalInfoGroupName { get; set; }
        public DateTime CreateTime { get; set; }
        public DateTime ModifyTime { get; set; }
    }
}
