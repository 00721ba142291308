using System;

namespace RendaDex.Media.Model.DB.WM
{
    /// <summary>
    /// One entry of a ward-media dictionary (table wmdictionary): its code and its text; parentCode
    /// is the code of its dictionary, or of the ward whose configuration item it is.
    /// </summary>
    [Serializable]
    public class WmDictionaryModel
    {
        public string Id { get; set; }
        public string dicCode { get; set; }
        public string dicValue { get; set; }
        public string parentCode { get; set; }
    }
}
