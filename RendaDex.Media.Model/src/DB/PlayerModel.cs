using System;
using System.Collections.Generic;
using System.Linq;

namespace RendaDex.Media.Model.DB
{
    //播放器实体类
    [Serializable]
    public class PlayerModel
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string DeviceId { get; set; }

        public DateTime CreateTime { get; set; }

        public DateTime RefreshTime { get; set; }

        /// <summary>
        /// PlayerState value: 1 is online.
        /// </summary>
        public uint State { get; set; }

        public int Variation { get; set; }

        public string Platform { get; set; }

        public string bk1 { get; set; }

        /// <summary>
        /// State of the player's last update task.
        /// </summary>
        public string UpdateState { get; set; }

        public List<PlayerAttributeModel> Attributes { get; set; }

        public PlayerModel()
        {
            Attributes = new List<PlayerAttributeModel>();
        }

        /// <summary>
        /// The value of the named attribute, or an empty string when the player has none.
        /// </summary>
        public string GetAttributeValueByName(string name)
        {
            if (Attributes == null) return string.Empty;
            PlayerAttributeModel attr = Attributes.FirstOrDefault(x => x.Name == name);
            return attr == null || attr.Value == null ? string.Empty : attr.Value;
        }

        /// <summary>
        /// Copies the attributes that the player also holds as properties from Attributes.
        /// </summary>
        public void ListToEntity()
        {
            string platform = GetAttributeValueByName(PlayerAttributeModel.PLATFORM);
            if (!string.IsNullOrEmpty(platform))
            {
                Platform = platform;
            }
        }
    }
}
