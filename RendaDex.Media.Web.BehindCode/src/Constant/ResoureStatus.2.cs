namespace RendaDex.Media.Web.BehindCode.Constant
{
    /// <summary>

    /// 素材状态

    /// </summary>

    public enum ResoureStatus
    {
        /// <summary>

        /// 未知

        /// </summary>

        Unkown = 0,

        /// <summary>

        /// 当前可用

        /// </summary>

        CanUsed = 1,
    }
}
