/*
 * Result envelope holding an error code, an error message and an optional payload. Both strings
 * default to empty, which their comments define as success, and Data stays null when there is
 * nothing to return.
 */
namespace RendaDex.Media.Web.BehindCode.Models
{
    public class ResponseCode
    {       
        private string errorCode = string.Empty;
        /// <summary>
        /// 错误代码，操作成功为空
        /// </summary>
        public string ErrorCode
        {
            get { return errorCode; }
            set { errorCode = value; }
        }

        private string errorMsg =string.Empty;
        /// <summary>
        /// 错误消息，操作成功为空
        /// </summary>
        public string ErrorMsg
        {
            get { return errorMsg; }
            set { errorMsg = value; }
        }

        private object data = null;
        /// <summary>
        /// 操作请求的结果数据，有则需填，无则为空
        /// </summary>
        public object Data
        {
            get { return data; }
            set { data = value; }
        }
    }
}
