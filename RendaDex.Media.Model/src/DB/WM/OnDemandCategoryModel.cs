/*
 * Holds an on-demand category placed in a group, with ward and scope fields. Enable is a string,
 * so a value other than "0" or "1" is stored without complaint and left for callers to interpret.
 */
using System;

namespace RendaDex.Media.Model.DB.WM
{
    public partial class OnDemandCategoryModel
    {
        public string Id {get;set;}  
        public string Name {get;set;}        
        public string GroupId {get;set;}     
        public string GroupName {get;set;}
        public string Belong {get;set;}      
        public string WardCode {get;set;}    
        public string WardName {get;set;}    
        public string OrderNo {get;set;}     
        public string Enable { get; set; }//  是否可删除 0表示禁止删除；1表示允许删除
        public DateTime CreateTime {get;set;}
        public DateTime ModifyTime {get;set;}
        
    }
}
