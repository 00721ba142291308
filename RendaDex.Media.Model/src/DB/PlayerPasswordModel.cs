/*
 * Holds a player's current and previous password with their times and an Enable flag;
 * PlayerPasswordResult repeats those fields and adds PlayerName. Both are serializable property
 * bags.
 */
using System;

namespace RendaDex.Media.Model.DB
{
    [Serializable]
    public class PlayerPasswordModel
    {
        public string DeviceID { get; set; }
        public string LastPassword { get; set; }
        public DateTime LastTime { get; set; }
        public string Password { get; set; }
        public DateTime CreateTime { get; set; }
        public int Enable { get; set; }
    }

    [Serializable]
    public class PlayerPasswordResult
    {
        public string DeviceID { get; set; }
        public string LastPassword { get; set; }
        public DateTime LastTime { get; set; }
        public string Password { get; set; }
        public DateTime CreateTime { get; set; }
        public int Enable { get; set; }
        public string PlayerName { get; set; }
    }
}
