using System;

namespace RendaDex.Media.Model.DB.WM
{
    /// <summary>
    /// One call between terminals (table rtccalllog): who called whom and when, its type and state,
    /// the caller's ward, and the recording's path under the web's WmRecordDir.
    /// </summary>
    [Serializable]
    public class WmRtcCallLogModel
    {
        public string SerialNo { get; set; }
        public string FromDevice { get; set; }
        public string FromName { get; set; }
        public string ToDevice { get; set; }
        public string ToName { get; set; }
        public string CallName { get; set; }
        public int CallType { get; set; }
        public DateTime CallTime { get; set; }
        public int State { get; set; }
        public string WardCode { get; set; }
        public string WardName { get; set; }
        public string RecordFile { get; set; }
    }
}
