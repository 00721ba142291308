/*
 * A plain data class describing one module: its ID, CSS class, display name, icon class, remark,
 * owning system and an enable flag held as a string. Every field starts as an empty string rather
 * than null.
 */
namespace RendaDex.Media.Web.BehindCode.Models
{
    /// <summary>
    /// 模块定义
    /// </summary>
    public class Module
    {
        /// <summary>
        /// 开启
        /// </summary>
        public const string ENABLE_OPEN = "1";
        /// <summary>
        /// 禁止
        /// </summary>
        public const string ENABLE_CLOSE = "0";

        private string moduleId = string.Empty;
        /// <summary>
        /// 模块ID
        /// </summary>
        public string ModuleId
        {
            get { return moduleId; }
            set { moduleId = value; }
        }


        /// <summary>
        /// The field is named _class because class is a C# keyword; the property can be called
        /// Class because C# keywords are case-sensitive.
        /// </summary>
        private string _class = string.Empty;
        /// <summary>
        /// 模块Class
        /// </summary>
        public string Class
        {
            get { return _class; }
            set { _class = value; }
        }

        private string displayName = string.Empty;
        /// <summary>
        /// 模块名称
        /// </summary>
        public string DisplayName
        {
            get { return displayName; }
            set { displayName = value; }
        }

        private string iconClass = string.Empty;
        /// <summary>
        /// Icon样式
        /// </summary>
        public string IconClass
        {
            get { return iconClass; }
            set { iconClass = value; }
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

        /// <summary>
        /// The comment on the property lists IMS and CDS as values; nothing here restricts the
        /// text.
        /// </summary>
        private string system = string.Empty;
        /// <summary>
        /// 属于哪个系统
        /// IMS/CDS
        /// </summary>
        public string _System
        {
            get { return system; }
            set { system = value; }
        }

        /// <summary>
        /// Compared as text against ENABLE_OPEN "1" and ENABLE_CLOSE "0"; the empty default matches
        /// neither.
        /// </summary>
        private string enable = string.Empty;
        /// <summary>
        /// 是否允许
        /// </summary>
        public string Enable
        {
            get { return enable; }
            set { enable = value; }
        }
    }
}
