/*
 * Holds an on-demand group for a ward, with scope, order and a default marker. Times read
 * DateTime.MinValue until set, while IsDefault stays null.
 */
using System;

namespace RendaDex.Media.Model.DB.WM
{
    public partial class OnDemandGroupModel
    {
        public string Id {get;set;}                   
        public string Name {get;set;}                 
        public string Belong {get;set;}               
        public string WardCode {get;set;}             
        public string WardName {get;set;}             
        public string OrderNo {get;set;}              
        public DateTime CreateTime {get;set;}        
        public DateTime ModifyTime {get;set;}         
        public string IsDefault {get;set;}
       
    }
}
