/*
 * Wraps a single Channel object, which is null until assigned.
 */
namespace RendaDex.Media.Model.DB.WM.Player
{
    public class InterfaceChannel
    {
        private Channel channel;
        public Channel Channel
        {
            get { return channel; }
            set { channel = value; }
        }
    }
}
