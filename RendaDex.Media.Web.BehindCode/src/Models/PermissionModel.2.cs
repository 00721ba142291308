/*
 * Describes one permission: its ID, display name, remark, the module it belongs to with that
 * module's display name, and the owning system. Every field starts as an empty string, so reads
 * never return null unless null is assigned.
 */
namespace RendaDex.Media.Web.BehindCode.Models
{
    /// <summary>
    /// 权限描述
    /// </summary>
    public class PermissionModel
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

        private string displayName = string.Empty;
        /// <summary>
        /// 显示名称
        /// </summary>
        public string DisplayName
        {
            get { return displayName; }
            set { displayName = value; }
        }

        /// <summary>
        /// Renaming Remak changes the member name every caller and reflection-based serializer
        /// sees.
        /// </summary>
        private string remak = string.Empty;
        /// <summary>
        /// 备注
        /// </summary>
        public string Remak
        {
            get { return remak; }
            set { remak = value; }
        }

        /// <summary>
        /// ModuleId and ModuleDisplayName carry the same pair that Module exposes as ModuleId and
        /// DisplayName.
        /// </summary>
        private string moduleId = string.Empty;
        /// <summary>
        /// 模块ID
        /// </summary>
        public string ModuleId
        {
            get { return moduleId; }
            set { moduleId = value; }
        }

        private string moduleDisplayName = string.Empty;
        /// <summary>
        /// 模块显示名称
        /// </summary>
        public string ModuleDisplayName
        {
            get { return moduleDisplayName; }
            set { moduleDisplayName = value; }
        }

        /// <summary>
        /// Holds the owning system as free text, exposed as _System like Module's property.
        /// </summary>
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
