/*
 * The JSON reply envelope written by APIManager and BaseAPI. It holds an error code and message as
 * strings and an optional data payload.
 */
namespace RendaDex.Media.Web.BehindCode.Models
{
    /// <summary>
    /// 响应状态码
    /// </summary>
    public class ResponseCode
    {
        private string errorCode = string.Empty;
        /// <summary>
        /// 返回码
        /// </summary>
        public string ErrorCode
        {
            get { return errorCode; }
            set { errorCode = value; }
        }
        private string errorMsg = string.Empty;
        /// <summary>
        /// 返回信息
        /// </summary>
        public string ErrorMsg
        {
            get { return errorMsg; }
            set { errorMsg = value; }
        }

        /// <summary>
        /// Null unless set; the replies built in APIManager and BaseAPI fill only the code and
        /// message.
        /// </summary>
        private object data = null;
        /// <summary>
        /// 数据
        /// </summary>
        public object Data
        {
            get { return data; }
            set { data = value; }
        }

    }
}
