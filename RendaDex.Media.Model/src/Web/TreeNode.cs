using System.Collections.Generic;

namespace RendaDex.Media.Model.Web
{
    /// <summary>
    /// 树节点模型
    /// </summary>
    public class TreeNode
    {
        /// <summary>
        /// 默认根节点编号
        /// </summary>
        public static readonly int RootId=-1;

        /// <summary>
        /// 编号
        /// </summary>
        public int? id { get; set; }
        /// <summary>
        /// 父编号
        /// </summary>
        public int? parentid { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// 子节点
        /// </summary>
        public List<TreeNode> children { get; private set; }

        /// <summary>
        /// 附属数据
        /// </summary>
        public object Data  { get; set; }

        /// <summary>
        /// 是否为叶子节点
        /// </summary>
        public bool isleaf { get { return children == null || children.Count == 0; } }

        /// <summary>
        /// 查找节点
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public TreeNode Search(int id)
        {
            // Comparing a nullable id with an int is false when id is null, so such a node never
            // matches.
            if (this.id == id)
            {
                return this;
            }

            // isleaf is also true for an empty list, so a leaf skips the loop.
            if (!this.isleaf)
            {
                // The search is depth-first in list order, so when ids repeat, the first match
                // found wins.
                foreach (var item in children)
                {
                    var re = item.Search(id);
                    if(re!=null)
                    {
                        return re;
                    }
                }
            }

            // Null means no node in this subtree has the id.
            return null;
        }



        /// <summary>
        /// children starts as an empty list and its setter is private, so outside code can add
        /// nodes but cannot replace the list.
        /// </summary>
        public TreeNode()
        {
            children = new List<TreeNode>();
        }
    }
}
