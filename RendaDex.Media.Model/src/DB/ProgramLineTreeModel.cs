/*
 * Forms a tree node with type, name and id, untyped Attr and Father slots, and a Children list of
 * further nodes.
 */
using System;
using System.Collections.Generic;

namespace RendaDex.Media.Model.DB
{
    public class ProgramLineTreeModel
    {
        private bool leaf = false;
        private List<ProgramLineTreeModel> children = new List<ProgramLineTreeModel>();

        public string Type { get; set; }

        public string Name { get; set; }

        public string Id { get; set; }

        public object Attr { set; get; }

        public object Father { set; get; }
        /// <summary>
        /// Leaf defaults to false and is not derived from Children, so a node with no children
        /// still reports false unless Leaf is set.
        /// </summary>
        public bool Leaf
        {
            get
            {
                return leaf;
            }
            set
            {
                leaf = value;
            }
        }

        public List<ProgramLineTreeModel> Children
        {
            get { return children; }
            set { children = value; }
        }
    }
}
