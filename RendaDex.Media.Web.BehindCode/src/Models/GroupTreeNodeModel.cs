/*
 * Extends the group model with the fields a tree view node needs: child nodes, display text, a
 * leaf flag and a checked flag. Groups can then be nested and sent as a tree.
 */
using System.Collections.Generic;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.Web.BehindCode.Models
{
    /// <summary>
    /// 组结点模型
    /// </summary>
    public class GroupTreeNodeModel : GroupModel
    {
        /// <summary>
        /// Starts as an empty list so children can be added without a null check; the setter can
        /// still replace it with another list or with null.
        /// </summary>
        private List<GroupTreeNodeModel> children = new List<GroupTreeNodeModel>();
        /// <summary>
        /// 子节点
        /// </summary>
        public List<GroupTreeNodeModel> Children
        {
            get { return children; }
            set { children = value; }
        }
       
        private string text = string.Empty;
        /// <summary>
        /// 显示内容
        /// </summary>
        public string Text
        {
            get { return text; }
            set { text = value; }
        }

        private bool leaf = false;
        /// <summary>
        /// 是否为叶子节点
        /// </summary>
        public bool Leaf
        {
            get { return leaf; }
            set { leaf = value; }
        }

        private bool @checked = false;
        /// <summary>
        /// 是否被选中
        /// </summary>
        public bool Checked
        {
            get { return @checked; }
            set { @checked = value; }
        }
    }
}
