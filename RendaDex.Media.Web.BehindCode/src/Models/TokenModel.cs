/*
 * Data holder for one token record: its id, an enable flag, a remark and the token value itself.
 * Strings start empty and Enable starts false, so a newly built token is disabled until it is
 * enabled explicitly.
 */
namespace RendaDex.Media.Web.BehindCode.Models
{    
    /// <summary>
    /// Token数据模型
    /// </summary>
    public class TokenModel
    {
        private string id=string.Empty;
        /// <summary>
        /// Token Id
        /// </summary>
        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        private bool enable = false;
        /// <summary>
        /// 有效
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
        /// Token 值
        /// </summary>
        public string Token
        {
            get { return token; }
            set { token = value; }
        }
    }
}
