/*
 * Plain data holder for one permission: its id, the language resource id of its display name, a
 * note, and the module and system it belongs to. Every string starts empty rather than null, so a
 * model with nothing assigned serializes with empty strings.
 */
namespace RendaDex.Media.Web.BehindCode.Models
{
    /// <summary>
    /// 权限
    /// </summary>
    public class PermissionModel
    {
        private string id = string.Empty;
        /// <summary>
        /// 权限Id
        /// </summary>
        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        private string displayName = string.Empty;
        /// <summary>
        /// 显示名称语言资源Id
        /// </summary>
        public string DisplayName
        {
            get { return displayName; }
            set { displayName = value; }
        }

        private string remak = string.Empty;
        /// <summary>
        /// 备注
        /// </summary>
        public string Remak
        {
            get { return remak; }
            set { remak = value; }
        }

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
        /// 模块显示名称
        /// </summary>
        private string  moduleDisplayName= string.Empty;
        public string ModuleDisplayName
        {
            get { return moduleDisplayName; }
            set { moduleDisplayName = value; }
        }

        private string system = string.Empty;
        /// <summary>
        /// 所属系统
        /// </summary>
        public string _System
        {
            get { return system; }
            set { system = value; }
        }
    }
}
