namespace RendaDex.Media.Model.API
{
    /// <summary>
    /// Text to show on an LED screen, posted to the programsend API: Datas holds the rows, comma
    /// separated; DisplayMode 1 shows them row by row, DisplayRow rows at a time, DisplayInteval
    /// milliseconds apart (0: 3 s).
    /// </summary>
    public class ProgramSendAPIModel
    {
        public string DeviceId { get; set; }
        public string Datas { get; set; }
        public int DisplayMode { get; set; }
        public int DisplayRow { get; set; }
        public int DisplayInteval { get; set; }
    }
}
