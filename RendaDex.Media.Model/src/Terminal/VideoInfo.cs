/*
 * Plain description of a video item: id, address, source, volume level and a numeric EleId.
 */
namespace RendaDex.Media.Model.Terminal
{
    public class VideoInfo
    {
        public string Id { get; set; }
        public string Url { get; set; }
        public string Src { get; set; }
        public int Volume { get; set; }
        public long EleId { get; set; }
    }
}
