using System;

namespace RendaDex.Media.Web.Services
{
    /// <summary>
    /// Serializable so instances can go through binary serialization; any property added later must
    /// also be serializable.
    /// </summary>
    [Serializable]
    public class Terminal
    {
        /// <summary>
        /// 设备ID
        /// </summary>
        public String DeviceId { get; set; }
        /// <summary>
        /// 或网站名称
        /// </summary>
        public String Name { get; set; }
        /// <summary>
        /// 设备ID的编码，用于缓存
        /// </summary>
        public int Code { get; set; }
        /// <summary>
        /// 显示屏，单机或者网站
        /// </summary>
        public int Type { get; set; }
        /// <summary>
        /// 终端的状态
        /// </summary>
        public uint State { get; set; }

    }
}
