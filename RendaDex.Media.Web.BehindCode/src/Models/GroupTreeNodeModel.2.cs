/*
 * Extends GroupModel with the fields a tree view needs: a list of child nodes, display text, a
 * leaf flag and a checked flag. A group can then be built into a nested tree.
 */
using System.Collections.Generic;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.Web.BehindCode.Models
{
    /// <summary>
    /// 分组树节点
    /// </summary>
    public class GroupTreeNodeModel : GroupModel
    {
        /// <summary>
        /// 子分组列表
        /// </summary>
        public List<GroupTreeNodeModel> Children
        {
            get { return children; }
            set { children = value; }
        }
        /// <summary>
        /// Starts as an empty list, so children can be added without a null check unless the setter
        /// has replaced the list with null.
        /// </summary>
        private List<GroupTreeNodeModel> children = new List<GroupTreeNodeModel>();

        /// <summary>
        /// 显示文本
        /// </summary>
        public string Text
        {
            get { return text; }
            set { text = value; }
        }
        /// <summary>
        /// Text starts empty, and Leaf and Checked start false until a caller sets them.
        /// </summary>
        private string text = string.Empty;

        /// <summary>
        /// 是否叶子节点
        /// </summary>
        public bool Leaf
        {
            get { return leaf; }
            set { leaf = value; }
        }
        private bool leaf = false;


        /// <summary>
        /// 是否被选中
        /// </summary>
        public bool Checked
        {
            get { return _checked; }
            set { _checked = value; }
        }
        private bool _checked = false;
    }
}
