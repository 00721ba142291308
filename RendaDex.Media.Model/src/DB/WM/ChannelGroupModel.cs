/*
 * Holds a channel group tied to a ward, with scope, a default marker and creation and change
 * records. CreateTime and ModifyTime read DateTime.MinValue until set, because DateTime cannot be
 * null.
 */
using System;

namespace RendaDex.Media.Model.DB.WM
{
    public partial class ChannelGroupModel
    {
        public string Id { get; set; }                
        public string Name { get; set; }              
        public string Belong { get; set; }            
        public string WardCode { get; set; }          
        public string WardName { get; set; }          
        public DateTime CreateTime { get; set; }      
        public DateTime ModifyTime { get; set; }      
        public string CreateId { get; set; }          
        public string ModifyId { get; set; }           
        public string IsDefault { get; set; }
        
    }
}
