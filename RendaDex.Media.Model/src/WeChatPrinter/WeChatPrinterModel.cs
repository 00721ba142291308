/*
 * Tree node: Children starts as an empty list, so children can be added at once, though its setter
 * also accepts null. CreateTime defaults to DateTime.MinValue.
 */
using System;
using System.Collections.Generic;
namespace RendaDex.Media.Model.WeChatPrinter
{
    public class WeChatPrinterModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string DeviceId { get; set; }
        public DateTime CreateTime { get; set; }

        private List<WeChatPrinterModel> children = new List<WeChatPrinterModel>();
        public List<WeChatPrinterModel> Children
        {
            get { return children; }
            set { children = value; }
        }
    }
}
