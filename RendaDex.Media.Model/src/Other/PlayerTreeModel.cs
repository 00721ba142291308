/*
 * Serializable record describing one player node in a tree: its identity, device, group, platform,
 * state and times. The string fields start as "" rather than null, and CreateTime defaults to the
 * moment the object is built.
 */
using System;

namespace RendaDex.Media.Model.Other
{
    /// <summary>
    /// 播放器树的Model
    /// </summary>
    [Serializable]
    public class PlayerTreeModel
    {
        /// <summary>
        /// Starting from "" means Id reads as empty, not null, until it is assigned.
        /// </summary>
        private string id = "";
        /// <summary>
        /// 播放器记录主键
        /// </summary>
        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        private string name = "";
        /// <summary>
        /// 名称
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        private string deviceId = "";
        /// <summary>
        /// 设备Id
        /// </summary>
        public string DeviceId
        {
            get { return deviceId; }
            set { deviceId = value; }
        }

        /// <summary>
        /// Set when the object is constructed, so a deserialized or copied record keeps its stored
        /// time only if the setter assigns it.
        /// </summary>
        private DateTime createTime = DateTime.Now;
        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime CreateTime
        {
            get { return createTime; }
            set { createTime = value; }
        }

        /// <summary>
        /// 刷新时间
        /// </summary>
        public DateTime RefreshTime { get; set; }

        /// <summary>
        /// Unsigned, so State can never hold a negative value.
        /// </summary>
        private uint state;
        /// <summary>
        /// 状态
        /// </summary>
        public uint State
        {
            get { return state; }
            set { state = value; }
        }

        private int variation;
        /// <summary>
        /// 标记
        /// </summary>
        public int Variation
        {
            get { return variation; }
            set { variation = value; }
        }

        private string groupId = "";
        /// <summary>
        /// 分组Id
        /// </summary>
        public string GroupId
        {
            get { return groupId; }
            set { groupId = value; }
        }

        private string platform = "";
        public string Platform
        {
            get { return platform; }
            set { platform = value; }
        }

    }
}
