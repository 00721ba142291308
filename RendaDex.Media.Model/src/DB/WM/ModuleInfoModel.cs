/*
 * Holds one module entry with code, name, value, icon, enable flag and order, plus who created and
 * changed it and when. Enable and OrderNo are strings, so any text is accepted.
 */
using System;

namespace RendaDex.Media.Model.DB.WM
{
    public partial class ModuleInfoModel
    {
        public string Id { get; set; }
        public string ModuleCode { get; set; }
        public string ModuleName { get; set; }
        public string ModuleValue { get; set; }
        public string ModuleIcon { get; set; }
        public string Enable { get; set; }
        public DateTime CreateTime { get; set; }
        public DateTime ModifyTime { get; set; }
        public string CreateId { get; set; }
        public string ModifyId { get; set; }
        public string OrderNo { get; set; }
    }
}
