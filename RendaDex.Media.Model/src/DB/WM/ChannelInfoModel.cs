/*
 * Holds one channel with its category, server and group links, each as an id with a display name
 * beside it. Group membership appears twice: as the strings GroupIds and GroupNames, and as the
 * list ReturnGroupIds.
 */
using System;
using System.Collections.Generic;

namespace RendaDex.Media.Model.DB.WM
{
    public partial class ChannelInfoModel
    {
        public string Id { get; set; }
        public string ServiceName { get; set; }
        public string ChannelName { get; set; }
        public string ChannelCateId { get; set; }
        public string ChannelCateName { get; set; }
        public string ServerId { get; set; }
        public string ServerName { get; set; }
        public string GroupIds { get; set; }
        /// <summary>
        /// Starts as null, not an empty list, so it must be assigned before items are added.
        /// </summary>
        public List<string> ReturnGroupIds { get; set; } // 返回GroupId数组
        public string GroupNames { get; set; }
        public string Enable { get; set; }
        public DateTime CreateTime { get; set; }
        public DateTime ModifyTime { get; set; }
        public string CreateId { get; set; }
        public string ModifyId { get; set; }
        public string OrderNo { get; set; }
        public string Path { get; set; }
    }
}
