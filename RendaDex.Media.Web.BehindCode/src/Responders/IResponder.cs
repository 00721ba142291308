namespace RendaDex.Media.Web.BehindCode.Responders
{
    /// <summary>
    /// 响应器接口
    /// </summary>
    public interface IResponder
    {
        /// <summary>
        /// 响应器标识
        /// </summary>
        string ID { get; }

        void Prepare();

        /// <summary>
        /// Takes no arguments and returns nothing, so input and output travel through state outside
        /// the call.
        /// </summary>
        void Process();

        /// <returns>已经登录返回ture，否则返回false</returns>
        bool CheckLoginOrNot();
    }
}
