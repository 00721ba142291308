/*
 * A serializable data class holding an ad's schedule and playback settings: begin and end dates,
 * an IsTiming flag with BeginTime, length, volume, priority and the ResourceID it refers to.
 */
using System;

namespace RendaDex.Media.Model.AdData
{
    /// <summary>
    /// One ad as a player plays it.
    /// </summary>
    [Serializable]
    public class AdSendModel
    {
        public string Id { get; set; }
        public string Path { get; set; }
        public string Type { get; set; }
        public DateTime BeginDate { get; set; }
        public DateTime EndDate { get; set; }
        public bool IsTiming { get; set; }
        public DateTime BeginTime { get; set; }
        public int Length { get; set; }
        public int Volume { get; set; }
        public int Priority { get; set; }
        public string ResourceID { get; set; }
    }
}
