namespace RendaDex.Media.Model.DB.WM
{
    /// <summary>
    /// A call's recording a terminal uploaded: the call (session) id and the file under RecordDir.
    /// </summary>
    public class UploadRecordFileModel
    {
        public string sessionId { get; set; }
        public string path { get; set; }
        public long size { get; set; }
        public string extension { get; set; }
        public string deviceId { get; set; }
    }
}
