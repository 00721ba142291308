namespace RendaDex.Media.Constant.tools
{
    /// <summary>
    /// 打印纸类型
    /// </summary>
    public enum Palete:int
    {
        /// <summary>
        /// 黑白
        /// </summary>
        BW,
        /// <summary>
        /// 黑白红
        /// </summary>
        BWR,
        /// <summary>
        /// 黑白绿
        /// </summary>
        BWG,
        BERG,
        /// <summary>
        /// 黑白（无变色层）
        /// </summary>
        BW_2,
        BWY,
        /// <summary>
        /// Values are implicit from BW as 0, so NONE is 6. Reordering members changes the stored
        /// numbers.
        /// </summary>
        NONE,
        /// <summary>
        /// 彩色
        /// </summary>
        COLORFUL
    }
}
