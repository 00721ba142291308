/*
 * Extends PlayerModel with tree node fields plus totals of players and online players, so a player
 * hierarchy can be shown with counts at each node.
 */
using System.Collections.Generic;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.Model.Web
{
    public class ExtPlayerTreeNodeModel : PlayerModel
    {
        private string text = string.Empty;
        private bool leaf;
        private bool @checked;
        private List<ExtPlayerTreeNodeModel> children = new List<ExtPlayerTreeNodeModel>();
        private bool online;
        /// <summary>
        /// TotalCount and OnlineCount are plain stored values; they are not computed from Children,
        /// so whoever builds the tree must fill them in.
        /// </summary>
        private int totalCount;
        private int onlineCount;
       
        /// <summary>
        /// Every new node sets the inherited Variation property to 0 before any caller assigns
        /// values.
        /// </summary>
        public ExtPlayerTreeNodeModel()
        {
            Variation = 0;
        }

        public string Text
        {
            get { return text; }
            set { text = value; }
        }

        public bool Leaf
        {
            get { return leaf; }
            set { leaf = value; }
        }

        public bool Checked
        {
            get { return @checked; }
            set { @checked = value; }
        }

        public bool Online
        {
            get { return online; }
            set { online = value; }
        }

        public List<ExtPlayerTreeNodeModel> Children
        {
            get { return children; }
            set { children = value; }
        }

        public int TotalCount
        {
            get { return totalCount; }
            set { totalCount = value; }
        }

        public int OnlineCount
        {
            get { return onlineCount; }
            set { onlineCount = value; }
        }
    }
}
