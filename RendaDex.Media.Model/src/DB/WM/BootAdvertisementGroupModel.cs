/*
 * Describes a group of boot advertisements tied to a ward by code and name, with scope, order,
 * category and a default marker. OrderNo and IsDefault are strings, so as text "10" sorts before
 * "9".
 */
using System;

namespace RendaDex.Media.Model.DB.WM
{
    public partial class BootAdvertisementGroupModel
    {
        public string Id { get; set; }              
        public string Name { get; set; }             
        public string Belong { get; set; }           
        public string WardCode { get; set; }         
        public string WardName { get; set; }         
        public string OrderNo { get; set; }          
        public DateTime CreateTime { get; set; }     
        public DateTime ModifyTime { get; set; }     
        public string Category { get; set; }         
        public string IsDefault { get; set; }
  
    }
}
