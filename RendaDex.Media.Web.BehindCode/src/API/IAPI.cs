namespace RendaDex.Media.Web.BehindCode.API
{
    /// <summary>
    /// API接口
    /// </summary>
    public interface IAPI
    {
        /// <summary>
        /// API标识
        /// </summary>
        string ID { get; }

        void Prepare();

        /// <summary>
        /// Takes no arguments and returns nothing, so input and output travel through state outside
        /// the call.
        /// </summary>
        void Process();
    }
}
