/*
 * Describes one shortcut entry: its display name, its icon CSS class, the menu module it maps to,
 * and whether it belongs to the common group.
 */
namespace RendaDex.Media.Web.BehindCode.Models
{
    /// <summary>
    /// 快捷方式Item模型
    /// </summary>
    public class ShortcutItem
    {
        /// <summary>
        /// Unlike IsCommon, the string fields have no initializer, so they are null until assigned.
        /// </summary>
        private string name;
        /// <summary>
        ///显示名称
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        private string iconCls;
        /// <summary>
        /// 图标Class
        /// </summary>
        public string IconCls
        {
            get { return iconCls; }
            set { iconCls = value; }
        }

        private string module;
        /// <summary>
        /// 对应菜单Item的model属性
        /// </summary>
        public string Module
        {
            get { return module; }
            set { module = value; }
        }
        /// <summary>
        /// 是否加入常用组
        /// </summary>
        private bool isCommon = false;
        /// <summary>
        /// Defaults to false, so a new shortcut is outside the common group until this is set.
        /// </summary>
        public bool IsCommon
        {
            get
            {
                return isCommon;
            }
            set
            {
                isCommon = value;
            }
        }
    }

}
