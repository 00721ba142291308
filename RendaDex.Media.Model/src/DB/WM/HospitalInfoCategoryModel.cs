/*
 * Holds one node of a category tree: ParentId points to the parent node and Children holds the
 * nodes below. Leaf, a bool, and Isparent, a string, are separate flags, and nothing here keeps
 * them consistent with Children.
 */
using System;
using System.Collections.Generic;

namespace RendaDex.Media.Model.DB.WM
{
    public partial class HospitalInfoCategoryModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string ParentId { get; set; }
        public string GroupId { get; set; }
        public string Belong { get; set; }
        public string WardCode { get; set; }
        public string OrderNo { get; set; }
        public string Text { get; set; }
        public bool Leaf { get; set; }
        public string Category { get; set; }
        public string Enable { get; set; }
        public DateTime CreateTime { get; set; }
        public DateTime ModifyTime { get; set; }
        public string WardName { get; set; }
        public string Isparent { get; set; }
        /// <summary>
        /// Null until filled, so code walking the tree must test for null as well as for an empty
        /// list.
        /// </summary>
        public List<HospitalInfoCategoryModel> Children { get; set; }
    }
}
