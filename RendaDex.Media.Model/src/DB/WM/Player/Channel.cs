/*
 * Carries one channel's id, name, address and display order, together with the name and order of
 * the category it belongs to. Every property only stores and returns its backing field, so nothing
 * is validated or normalised.
 */
namespace RendaDex.Media.Model.DB.WM.Player
{
    public class Channel
    {
        private string channelId;
        public string ChannelId
        {
            get { return channelId; }
            set { channelId = value; }
        }

        private string channelName;
        public string ChannelName
        {
            get { return channelName; }
            set { channelName = value; }
        }

        private string channelUrl;
        public string ChannelUrl
        {
            get { return channelUrl; }
            set { channelUrl = value; }
        }

        /// <summary>
        /// Defaults to 0 when never set, so an unset order cannot be told apart from an explicit
        /// zero.
        /// </summary>
        private int channelOrder;
        public int ChannelOrder
        {
            get { return channelOrder; }
            set { channelOrder = value; }
        }

        private string cateName;
        public string CateName
        {
            get { return cateName; }
            set { cateName = value; }
        }

        private int cateOrder;
        public int CateOrder
        {
            get { return cateOrder; }
            set { cateOrder = value; }
        }

    }
}
