/*
 * Defines the models returned to players. RoomMac is one room row with its ward, room, call number
 * and bound device id. The paged wrappers for room rows and bed rows carry start, limit and
 * totalCount next to their list, and one more wrapper holds a single inpatient.
 */
using System.Collections.Generic;

namespace RendaDex.Media.Model.DB.WM.Player.avc.room
{
    /// <summary>
    /// A room of the terminal's ward, with the terminal bound to it.
    /// </summary>
    public class RoomMac
    {
        public string wardCode { get; set; }
        public string wardName { get; set; }
        public string roomId { get; set; }
        public string room { get; set; }
        public string callNumber { get; set; }
        public string deviceId { get; set; }
    }

    public class InterfaceRoomMacs
    {
        public int start { get; set; }
        public int limit { get; set; }
        public int totalCount { get; set; }
        public List<RoomMac> roomMacs { get; set; }
    }
}

namespace RendaDex.Media.Model.DB.WM.Player.avc.bed
{
    public class InterfaceBedMacs
    {
        public int start { get; set; }
        public int limit { get; set; }
        public int totalCount { get; set; }
        public List<BedMac> bedMacs { get; set; }
    }
}

namespace RendaDex.Media.Model.DB.WM.Player.avc.inpatient
{
    public class InterfaceInpatient
    {
        public Inpatient inpatient { get; set; }
    }
}
