using System;

namespace RendaDex.Media.Model.DB.WM
{
    public partial class OnDemandVideoModel
    {
        public string Id {get;set;}//  'ID'
        public string Name {get;set;}//  标题
        public string CategoryName {get;set;}//  系列名
        public string CategoryId {get;set;}//  系列ID
        public string OrderNo {get;set;}//  排序号
        public string Icon {get;set;}//  缩略图
        public string Year {get;set;}//  年份
        public string Star {get;set;}//  主演
        public string Director {get;set;}//  导演
        public string Duration {get;set;}//  时长
        public string PlayCount {get;set;}//  播放次数
        public DateTime CreateTime {get;set;}//  创建时间
        public DateTime ModifyTime {get;set;}//  修改时间
        public string State {get;set;}//  状态：未上架，已上架
        public string StateDesc { get; set; }//  状态中文：未上架，已上架
        public string Enable { get; set; }//  是否可删除 0表示禁止删除；1表示允许删除
        public string IconResourceId {get;set;}//  缩略图资源ID
        public string FilmResourceId { get; set; }//  电影资源ID
        public string Path {get;set;}//  Path
        public string location {get;set;}//  视频地址
        public string Introduction {get;set;}//  简介
        public string CreateId {get;set;}//  创建人
        public string ModifyId {get;set;}//  修改人
        public string Wardcode {get;set;}//  病区code
        public string PictureName {get;set;}//  图片的展示名称
        public string CheckState {get;set;}//  审核状态 0 未审核 1审核中 2审核通过 -1 表示审核未通过
        /// <summary>
        /// Two videos are equal when Name, Director, Year, Star, CategoryId, IconResourceId and
        /// Introduction match. Id, Path, State and the times are ignored. The runtime types must be
        /// identical, so a subclass instance never equals a base instance.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj ==null)
            {
                return false;
            }
            else if (!obj.GetType().Equals(this.GetType()))
            {
                return false;
            }
            OnDemandVideoModel p = (OnDemandVideoModel)obj;

            // These steps write empty strings into this instance's own null fields, so calling
            // Equals changes the object. The other side's null fields are read as empty strings
            // without being changed, so null and "" compare equal on both sides.
            if (this.Name==null)
            {
                Name = "";
            }
            if (this.CategoryId == null)
            {
                CategoryId = "";
            }
            if (this.IconResourceId == null)
            {
                IconResourceId = "";
            }
            if (this.Introduction == null)
            {
                Introduction = "";
            }
            if (this.Director == null)
            {
                Director = "";
            }
            if (this.Year ==null)
            {
                Year = "";
            }
            if (this.Star == null)
            {
                Star = "";
            }
            return this.Name.Equals(p.Name ?? "") && this.Director.Equals(p.Director ?? "") && this.Year.Equals(p.Year ?? "") && this.Star.Equals(p.Star ?? "")
                    && this.CategoryId.Equals(p.CategoryId ?? "") && this.IconResourceId.Equals(p.IconResourceId ?? "") && this.Introduction.Equals(p.Introduction ?? "");
        }
    }
}
