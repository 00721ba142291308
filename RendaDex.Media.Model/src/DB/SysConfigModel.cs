/*
 * Holds one configuration entry addressed by TagKey, with its value, name, state, remark and
 * creation and modification details, and publishes four key constants.
 */
namespace RendaDex.Media.Model.DB
{
    public class SysConfigModel
    {
        /// <summary>
        /// Three of the four constants end with a hyphen and TAGKEY_QUEUESYNC does not. This class
        /// does not use any of them itself.
        /// </summary>
        public const string TAGKEY_CLIENTINFO = "clientinfo-"; //客户端发送的json信息数组
        public const string TAGKEY_SYCGROUP = "SycGroup-"; //本地分组
        public const string TAGKEY_SYCGROUPPLAYER = "SycGroupPlayer-"; //本地分组和播放器关联
        public const string TAGKEY_QUEUESYNC = "QueueSync";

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
        /// Sets every string to empty and both timestamps to the local clock. State is a string
        /// here, not a number.
        /// </summary>
        public SysConfigModel()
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

            
        }
    }
}
