using System;
using System.Collections.Generic;

namespace RendaDex.Media.Model.DB
{
    /// <summary>
    /// An ad of a playlist (table ad). State is "unchecked", "checked" or "checkfailed"; PlayerIds
    /// (table adplayerref, not a column) are the players the ad's playlist plays on.
    /// </summary>
    [Serializable]
    public class AdModel
    {
        public string Id { get; set; }
        public string AdListId { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public string Type { get; set; }
        public DateTime BeginDate { get; set; }
        public DateTime EndDate { get; set; }
        public DateTime BeginTime { get; set; }
        public bool IsTiming { get; set; }
        public int Length { get; set; }
        public int Volume { get; set; }
        public int Priority { get; set; }
        public string Bak0 { get; set; }
        public string State { get; set; }
        public DateTime SendTime { get; set; }
        public string SendUserId { get; set; }
        public DateTime CheckTime { get; set; }
        public string CheckUserId { get; set; }
        public DateTime UncheckTime { get; set; }
        public string UncheckUserId { get; set; }
        public DateTime ModifyTime { get; set; }
        public string ModifyUserId { get; set; }
        public DateTime ResubmitTime { get; set; }
        public string ResubmitUserId { get; set; }
        public List<string> PlayerIds { get; set; }
    }
}
