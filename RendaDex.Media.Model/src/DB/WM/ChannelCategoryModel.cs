/*
 * Holds a channel category's id, name and sort order, with who created and last changed it and
 * when.
 */
using System;

namespace RendaDex.Media.Model.DB.WM
{
    public partial class ChannelCategoryModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string OrderNo { get; set; }
        public DateTime CreateTime { get; set; }
        public DateTime ModifyTime { get; set; }
        public string CreateId { get; set; }
        public string ModifyId { get; set; }
    }
}
