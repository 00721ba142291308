/*
 * Holds a hospital information group with its default marker, sort order, ward code and name, and
 * scope; the properties only store values.
 */
using System;

namespace RendaDex.Media.Model.DB.WM
{
    public partial class HospitalInfoGroupModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string IsDefault { get; set; }
        public string OrderNo { get; set; }
        public DateTime CreateTime { get; set; }
        public DateTime ModifyTime { get; set; }
        public string WardCode { get; set; }
        public string WardName { get; set; }
        public string Belong { get; set; }
    }
}
