namespace RendaDex.Media.NetWork
{
    public static class NETWORK
    {
        /// <summary>
        /// Transit codes of the TV and projector requests relayed to a terminal.
        /// </summary>
        public enum TCP_FILE_CENTER_REQ
        {
            FILE_REQ_OPEN_RDA_TV = 9001,
            FILE_REQ_CLOSE_RDA_TV = 9002,
            FILE_REQ_CHANGE_RDA_TV = 9003,

            FILE_REQ_OPEN_TV = 9101,
            FILE_REQ_CLOSE_TV = 9102,
            FILE_REQ_CHANGE_TV = 9103,
            FILE_REQ_LIST_TV_INFO = 9104
        }
    }
}
