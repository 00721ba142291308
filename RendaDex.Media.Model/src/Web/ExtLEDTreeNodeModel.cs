/*
 * Extends LEDModel with what a tree view node needs: label text, leaf and checked flags, an online
 * flag and child nodes of the same type, so LED entries can be nested into a tree.
 */
using System.Collections.Generic;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.Model.Web
{
    public class ExtLEDTreeNodeModel : LEDModel
    {
        private string text = string.Empty;
        private bool leaf;
        /// <summary>
        /// The @ prefix lets the C# keyword checked serve as a field name.
        /// </summary>
        private bool @checked;
        private List<ExtLEDTreeNodeModel> children = new List<ExtLEDTreeNodeModel>();
        private bool online;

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

        public List<ExtLEDTreeNodeModel> Children
        {
            get { return children; }
            set { children = value; }
        }
    }
}
