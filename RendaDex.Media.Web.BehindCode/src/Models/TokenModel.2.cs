/*
 * Describes one access token with an ID, an enable flag, a remark and the token string. Strings
 * start empty and Enable starts false.
 */
namespace RendaDex.Media.Web.BehindCode.Models
{
    /// <summary>
    /// Token
    /// </summary>
    public class TokenModel
    {
        private string id = string.Empty;
        /// <summary>
        /// ID
        /// </summary>
        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        /// <summary>
        /// Defaults to false, so a new model reads as disabled until set.
        /// </summary>
        private bool enable = false;
        /// <summary>
        /// 是否开启
        /// </summary>
        public bool Enable
        {
            get { return enable; }
            set { enable = value; }
        }

        private string remark = string.Empty;
        /// <summary>
        /// 备注
        /// </summary>
        public string Remark
        {
            get { return remark; }
            set { remark = value; }
        }

        private string token = string.Empty;
        /// <summary>
        /// Token
        /// </summary>
        public string Token
        {
            get { return token; }
            set { token = value; }
        }
    }
}
