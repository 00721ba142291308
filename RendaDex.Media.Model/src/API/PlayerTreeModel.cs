using System;
using System.Collections.Generic;

namespace RendaDex.Media.Model.API
{
    /// <summary>
    /// A node of the player API's tree: a group (IsPlayer false, with Children) or a player.
    /// </summary>
    public class PlayerTreeModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string DeviceId { get; set; }
        public DateTime CreateTime { get; set; }
        public bool IsPlayer { get; set; }
        public bool IsOnline { get; set; }
        public List<PlayerTreeModel> Children { get; set; }
    }
}
