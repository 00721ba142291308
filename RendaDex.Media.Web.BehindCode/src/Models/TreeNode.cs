/*
 * Generic tree node with an integer id, an optional parent id, a name, a child list and attached
 * business data, plus a depth-first search by id. It has no access modifier, so it is internal to
 * its assembly.
 */
using System.Collections.Generic;

namespace RendaDex.Media.Web.BehindCode.Models
{
    class TreeNode
    {
        private int _id;
        /// <summary>
        /// 节点标识
        /// </summary>
        public int id
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// May be null; this class never reads it, so links between nodes exist only through
        /// children.
        /// </summary>
        private int? _parentid;
        /// <summary>
        /// 父节点标识
        /// </summary>
        public int? parentid
        {
            get { return _parentid; }
            set { _parentid = value; }
        }

        private string _name;
        /// <summary>
        /// 节点显示名称
        /// </summary>
        public string name
        {
            get { return _name; }
            set { _name = value; }
        }

        private List<TreeNode> _children;
        /// <summary>
        /// 节点子集
        /// </summary>
        public List<TreeNode> children
        {
            get { return _children; }
            set { _children = value; }
        }

        /// <summary>
        /// 节点是否是叶子节点，没有子节点则为叶子节点
        /// </summary>
        public bool isleaf
        {
            // Treats a null list and an empty list alike, which lets Search skip the loop when the
            // setter has stored null.
            get { return children == null || children.Count == 0; }
        }

        private object data;
        /// <summary>
        /// 业务数据
        /// </summary>
        public object Data
        {
            get { return data; }
            set { data = value; }
        }

        /// <summary>
        /// 查找节点
        /// </summary>
        /// <param name="id">节点标识</param>
        /// <returns>找到的节点</returns>
        public TreeNode Search(int id)
        {
            // Pre-order depth-first search: this node, then each child subtree in list order,
            // returning the first match. E.g. root 1 with children 2 and 3, where 3 also has a
            // child 2, gives Search(2) the direct child. Returns null when nothing matches.
            if (this.id == id) return this;
            if (!isleaf)
            {
                foreach (TreeNode childNode in children)
                {
                    TreeNode n = childNode.Search(id);
                    if (n != null) return n;
                }
            }
            return null;
        }

        public TreeNode()
        {
            children = new List<TreeNode>();
        }
    }
}
