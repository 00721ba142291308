/*
 * Carries a list of player MAC strings, one server MAC string and an online flag that starts
 * false. The list starts empty, but its setter can replace it, even with null.
 */
using System.Collections.Generic;

namespace RendaDex.Media.Model.NetWork
{
    public class BeatModel
    {
        // FIELD: PlayerMacs
        private List<string> playerMacs = new List<string>();
        // PROPERTY: PlayerMacs
        public List<string> PlayerMacs { get { return playerMacs; } set { playerMacs = value; } }

        // FIELD: ServerMac
        private string serverMac = string.Empty;
        // PROPERTY: ServerMac
        public string ServerMac { get { return serverMac; } set { serverMac = value; } }

        // FIELD: IsOnline
        private bool isOnline = false;
        // PROPERTY: IsOnline
        public bool IsOnline { get { return isOnline; } set { isOnline = value; } }
    }
}
