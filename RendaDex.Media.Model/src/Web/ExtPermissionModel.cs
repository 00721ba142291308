/*
 * One node of a permission tree: id, display text, a display name, a remark, leaf and checked
 * flags, and child nodes of the same type for nesting. It stands alone rather than deriving from a
 * DB model as the LED and player tree nodes do.
 */
using System.Collections.Generic;

namespace RendaDex.Media.Model.Web
{
    public class ExtPermissionModel
    {
        private string id = string.Empty;
        private string text = string.Empty;
        private bool leaf = false;
        /// <summary>
        /// Both flags start false, so a new node is an unchecked branch until a caller sets
        /// otherwise.
        /// </summary>
        private bool @checked=false;
        private string displayName = string.Empty;
        /// <summary>
        /// The field and its property both use the spelling Remak, so callers must use it as
        /// written.
        /// </summary>
        private string remak = string.Empty;
        /// <summary>
        /// Starts as an empty, non-null list, so callers can add children without creating one
        /// first.
        /// </summary>
        private List<ExtPermissionModel> children = new List<ExtPermissionModel>();

        public string Id
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
            }
        }

        public string DisplayName
        {
            get
            {
                return displayName;
            }
            set
            {
                displayName = value;
            }
        }

        public string Remak
        {
            get
            {
                return remak;
            }
            set
            {
                remak = value;
            }
        }       

        public List<ExtPermissionModel> Children
        {
            get
            {
                return children;
            }
            set
            {
                children = value;
            }
        }

        public string Text
        {
            get
            {
                return text;
            }
            set
            {
                text = value;
            }
        }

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

        public bool Checked
        {
            get
            {
                return @checked;
            }
            set
            {
                @checked = value;
            }
        }
    }
}
