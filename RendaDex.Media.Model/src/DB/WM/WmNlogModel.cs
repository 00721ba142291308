using System;

namespace RendaDex.Media.Model.DB.WM
{
    /// <summary>
    /// One record of the ward-media log (table wmnlog, in NLog's database-target layout): its
    /// time, level, logger, message and exception, and its state.
    /// </summary>
    [Serializable]
    public class WmNlogModel
    {
        public long Id { get; set; }
        public DateTime Logged { get; set; }
        public string Level { get; set; }
        public string Logger { get; set; }
        public string Message { get; set; }
        public string Exception { get; set; }
        public int State { get; set; }
    }
}
