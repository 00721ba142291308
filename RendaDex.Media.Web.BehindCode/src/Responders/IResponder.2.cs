namespace RendaDex.Media.Web.BehindCode.Responders
{
    /// <summary>

    /// 响应器接口

    /// </summary>

    public interface IResponder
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

        /// <summary>

        /// （通用）检测用户是否已经登录

        /// </summary>

        /// <returns>已经登录返回ture，否则返回false</returns>

        bool CheckLoginOrNot(); 
    }
}
