/*
 * Describes a media server a channel is published from: address as Ip and Port, a publish path,
 * type, protocol, enable flag and order. Port is a string, so no range check happens here and any
 * text is stored.
 */
using System;

namespace RendaDex.Media.Model.DB.WM
{
    public partial class ChannelServerModel
    {
        public string Id { get; set; }                    
        public string Name { get; set; }                  
        public DateTime CreateTime { get; set; }          
        public DateTime ModifyTime { get; set; }          
        public string CreateId { get; set; }              
        public string ModifyId { get; set; }              
        public string Ip { get; set; }                    
        public string Port { get; set; }                  
        public string PublishPath { get; set; }           
        public string Type { get; set; }                  
        public string Protocol { get; set; }              
        public string Enable { get; set; }                
        public string OrderNo { get; set; }
       
    }
}
