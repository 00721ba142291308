/*
 * Wraps a list of Channel objects; the list is null until assigned and returned by reference.
 */
using System.Collections.Generic;
namespace RendaDex.Media.Model.DB.WM.Player
{
    public class InterfaceChannels
    {
        private List<Channel> channelList;
        public List<Channel> ChannelList
        {
            get { return channelList; }
            set { channelList = value; }
        }
    }
}
