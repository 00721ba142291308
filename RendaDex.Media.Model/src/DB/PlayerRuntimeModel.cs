/*
 * Pairs a per-device runtime record, with Runtime as a long, and a result shape that holds player
 * name, date and runtime as strings.
 */
using System;

namespace RendaDex.Media.Model.DB
{
    [Serializable]
    public class PlayerRuntimeModel
    {
        public string Id { get; set; }
        public string DeviceId { get; set; }
        public DateTime LogDate { get; set; }
        public long Runtime { get; set; }
    }

    [Serializable]
    public class PlayerRuntimeResultModel
    {
        public string PlayerName { get; set; }
        public String LogDate { get; set; }
        public String Runtime { get; set; }

    }
}
