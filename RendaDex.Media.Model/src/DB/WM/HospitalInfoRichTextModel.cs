using System;

namespace RendaDex.Media.Model.DB.WM
{
    /// <summary>
    /// A rich-text page of hospital information (table wmhospitalinforichtext): its name and its
    /// HTML, whose pictures and videos are ward-media files.
    /// </summary>
    [Serializable]
    public class HospitalInfoRichTextModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Content { get; set; }
        public string CategoryId { get; set; }
        public string OrderNo { get; set; }
        public string Enable { get; set; }
        public DateTime CreateTime { get; set; }
        public DateTime ModifyTime { get; set; }
    }
}
