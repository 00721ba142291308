/*
 * Holds one hospital information item linked to a category by CategoryId, with CategoryName
 * alongside, plus a resource id, path, remark and order. The resource is referred to by both
 * ResourceId and Path.
 */
using System;

namespace RendaDex.Media.Model.DB.WM
{
    /// <summary>
    /// 挂号模型
    /// </summary>
    public partial class HospitalInfoModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string CategoryId { get; set; }
        public string CategoryName { get; set; }
        public string ResourceId { get; set; }
        public string Path { get; set; }
        public string Remark { get; set; }
        public string OrderNo { get; set; }
        public DateTime CreateTime { get; set; }
        public DateTime ModifyTime { get; set; }
    }
}
