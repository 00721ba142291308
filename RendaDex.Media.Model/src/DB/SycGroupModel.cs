/*
 * Holds a tagged entry with a key, value, name, state, remark and creation and modification
 * details, plus the id, name and IP of a player. The constructor sets every string to empty and
 * both timestamps to the local time, so a new instance has no null strings.
 */
namespace RendaDex.Media.Model.DB
{
    public class SycGroupModel
    {
        public string TagKey { get; set; }
        public string Value { get; set; }
        public string Name { get; set; }
        public string State { get; set; }
        public string Remark { get; set; }
        public System.DateTime CreateTime { get; set; }
        public System.DateTime ModifyTime { get; set; }
        public string CreateUserId { get; set; }
        public string ModifyUserId { get; set; }


        /// <summary>
        /// These three player fields are all this class adds to the field set of SysConfigModel.
        /// </summary>
        public string PlayerId { get; set; }
        public string PlayerName { get; set; }
        public string PlayerIP { get; set; }
        public SycGroupModel()
        {
            this.TagKey = string.Empty;
            this.Value = string.Empty;
            this.Name = string.Empty;
            this.State = string.Empty;
            this.Remark = string.Empty;
            this.CreateTime = System.DateTime.Now;
            this.ModifyTime = System.DateTime.Now;
            this.CreateUserId = string.Empty;
            this.ModifyUserId = string.Empty;
            this.PlayerId = string.Empty;
            this.PlayerName = string.Empty;
            this.PlayerIP = string.Empty;
        }
    }
}
