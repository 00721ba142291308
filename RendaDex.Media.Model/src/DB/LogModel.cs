/*
 * Holds one playback log line with device, program, category, URL and type; LogDate is kept as a
 * string and Len as a long.
 */
using System;

namespace RendaDex.Media.Model.DB
{
    public class LogModel
    {
        public string DeviceId { get; set; }
        public string ProgramId { get; set; }
        public string PlayerName { get; set; }
        public string ProgramName { get; set; }
        public string LogDate { get; set; }
        public string Category { get; set; }
        public string Url { get; set; }
        public String Type { get; set; }
        public long Len { get; set; }
    }
}
