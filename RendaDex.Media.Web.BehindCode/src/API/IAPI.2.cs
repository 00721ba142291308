namespace RendaDex.Media.Web.BehindCode.API
{
    /// <summary>

    /// 接口API

    /// </summary>

    public interface IAPI
    {
        /// <summary>

        /// 响应器标识ID

        /// </summary>

        string ID { get; }
        /// <summary>

        /// 初始化，用于系统启动前的前期配置操作

        /// </summary>

        void Prepare();

        /// <summary>

        /// 处理当前请求

        /// </summary>

        void Process();
    }
}
