/*
 * Puts fields of a column and of one video side by side in one flat row: Name and State describe
 * the column, while the lowercase video properties hold the video's own name, category and state.
 * Only CreateTime is kept, with no change time.
 */
using System;

namespace RendaDex.Media.Model.DB.WM
{
    public partial class OnDemandMaintainModel
    {
        public string Id {get;set;}//  'ID'
        public string Name {get;set;}//  标题
        public string OrderNo {get;set;}//  排序号
        public string Icon {get;set;}//  缩略图
        public string Year {get;set;}//  年份
        public string Star { get; set; }//  主演
        public string Duration {get;set;}//  时长
        public string PlayCount {get;set;}//  播放次数
        public DateTime CreateTime {get;set;}//  创建时间
        public string State { get; set; }//  栏目状态：未审核，已审核
        public string videoName { get; set; }//  视频名字
        public string videoCategory { get; set; }//  视频类别
        public string videoState { get; set; }//  视频状态
    }
}
