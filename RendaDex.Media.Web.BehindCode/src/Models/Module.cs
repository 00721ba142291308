/*
 * Plain data holder for one module entry, whose string properties only store and return their
 * values without checks or conversion.
 */
namespace RendaDex.Media.Web.BehindCode.Models
{
    /// <summary>
    /// 模块
    /// </summary>
    public class Module
    {
        /// <summary>
        /// Every backing field starts as string.Empty, so a property that was never set reads as an
        /// empty string rather than null; assigning null does store null.
        /// </summary>
        private string moduleId = string.Empty;
        /// <summary>
        /// 模块Id
        /// </summary>
        public string ModuleId
        {
            get { return moduleId; }
            set { moduleId = value; }
        }

        /// <summary>
        /// The @ prefix lets the C# keyword class serve as a field name; the public property
        /// exposes it as Class.
        /// </summary>
        private string @class = string.Empty;
        /// <summary>
        /// 全类名
        /// </summary>
        public string Class
        {
            get { return @class; }
            set { @class = value; }
        }

        private string displayName = string.Empty;
        /// <summary>
        /// 在主界面显示的名称语言资源Id
        /// </summary>
        public string DisplayName
        {
            get { return displayName; }
            set { displayName = value; }
        }

        private string iconClass = string.Empty;
        /// <summary>
        /// 图标外观类名
        /// </summary>
        public string IconClass
        {
            get { return iconClass; }
            set { iconClass = value; }
        }

        private string system = string.Empty;
        /// <summary>
        /// 属于哪个系统
        /// </summary>
        public string _System
        {
            get { return system; }
            set { system = value; }
        }
        /// <summary>
        /// Enable is kept as text rather than bool, so any string, not only "1" or "0", is accepted
        /// and stored unchanged.
        /// </summary>
        private string enable = string.Empty;
        /// <summary>
        /// 是否允许: "1" 开启, "0" 禁止
        /// </summary>
        public string Enable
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

    }
}
