using System;
using System.Collections.Generic;

namespace RendaDex.Media.Model.AdData
{
    /// <summary>
    /// The playlist a player plays: its checked ads of the day.
    /// </summary>
    [Serializable]
    public class AdListSendModel
    {
        private List<AdSendModel> items = new List<AdSendModel>();

        public string Id { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public DateTime UpdateTime { get; set; }

        public List<AdSendModel> Items
        {
            get { return items; }
            set { items = value; }
        }
    }
}
