using System;

namespace RendaDex.Media.Model.DB
{
    /// <summary>
    /// A duty roster of one terminal for one week (table shiftmanager). Content is the roster the
    /// page edits; Photo a picture as a data URL.
    /// </summary>
    [Serializable]
    public class ShiftManagerModel
    {
        public string ID { get; set; }
        public string TerminalName { get; set; }
        public string Week { get; set; }
        public string Content { get; set; }
        public string Photo { get; set; }
        public DateTime CreateTime { get; set; }
    }
}
