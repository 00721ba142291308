/*
 * Holds one boot advertisement entry: its group, the film resource it plays, a display name, order
 * and duration. GroupName is carried beside GroupId as a separate value.
 */
using System;

namespace RendaDex.Media.Model.DB.WM
{
    public partial class BootAdvertisementModel
    {
        public string Id { get; set; }
        public string GroupId { get; set; }
        public string FilmResourceId { get; set; }
        public string Name { get; set; }
        public string OrderNo { get; set; }
        public DateTime CreateTime { get; set; }
        public DateTime ModifyTime { get; set; }
        public string GroupName { get; set; }
        public string Duration { get; set; }
    }
}
