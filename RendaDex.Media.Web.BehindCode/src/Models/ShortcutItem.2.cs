/*
 * Describes one shortcut entry with a name, an icon style class, the module it belongs to and
 * whether it is a common item.
 */
namespace RendaDex.Media.Web.BehindCode.Models
{
    /// <summary>
    /// 快捷方式项
    /// </summary>
    public class ShortcutItem
    {
        /// <summary>
        /// Unlike the other models, the string fields here start as null rather than empty.
        /// </summary>
        private string name;
        /// <summary>
        /// 名称
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        private string iconCls;
        /// <summary>
        /// 图标样式
        /// </summary>
        public string IconCls
        {
            get { return iconCls; }
            set { iconCls = value; }
        }

        private string module;
        /// <summary>
        /// 属于模块
        /// </summary>
        public string Module
        {
            get { return module; }
            set { module = value; }
        }

        /// <summary>
        /// Defaults to false until set.
        /// </summary>
        private bool isCommon = false;
        /// <summary>
        /// 是否常用项
        /// </summary>
        public bool IsCommon
        {
            get { return isCommon; }
            set { isCommon = value; }
        }
    }
}
