/*
 * A serializable record of one device's online time on one log date, with OnlineTime held as a
 * long.
 */
using System;

namespace RendaDex.Media.Model.DB
{
    [Serializable]
    public class PlayerOnlineModel
    {
        public string Id { get; set; }
        public string DeviceId { get; set; }
        public DateTime LogDate { get; set; }
        public long OnlineTime { get; set; }
    }
}
