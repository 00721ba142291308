using System.Collections.Concurrent;
using System.Net;
using RendaDex.Media.Model.NetWork;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Server.PluginManager.Utilities;
using System;
using RendaDex.Media.Constant;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using RendaDex.Media.Model.Web;

namespace RendaDex.Media.Server.PluginManager.Memory
{
    public class PlayerItem
    {
        /// <summary>
        /// A new item starts offline, with no drops or beats, no UDP endpoint, and a last-online
        /// time of DateTime.MinValue. RefreshTime is the construction time.
        /// </summary>
        public PlayerItem()
        {
            DroppedTimes = 0;
            ID = string.Empty;
            IsOnline = false;
            LastOnlineTime = DateTime.MinValue;
            Name = string.Empty;
            Variation = 0;
            BeatTimes = 0;
            RemoteUDP = null;
            RefreshTime = DateTime.Now;
        }

        public int DroppedTimes { get; set; }
        public string ID { get; set; }
        public IPEndPoint RemoteUDP { get; set; }
        public bool IsOnline { get; set; }
        public DateTime LastOnlineTime { get; set; }
        public string Name { get; set; }
        public SByte Variation { get; set; }
        public int BeatTimes { get; set; }
        public DateTime RefreshTime { get; set; }
    }
}
