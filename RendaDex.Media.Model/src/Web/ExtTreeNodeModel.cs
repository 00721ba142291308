/*
 * Tree node model for a folder or resource tree: id, text, type, leaf flag, a user-root flag, four
 * spare text slots and child nodes of the same type. The constructor reassigns through the
 * properties the same defaults the field initializers already give and also sets ResourceId, while
 * Path just returns the id.
 */
using System;
using System.Collections.Generic;

namespace RendaDex.Media.Model.Web
{
    /// <summary>
    /// Ext树节点
    /// </summary>
    public class ExtTreeNodeModel
    {
        public ExtTreeNodeModel()
        {
            UserRootFolder = false;
            Type = string.Empty;
            Id = string.Empty;
            Text = string.Empty;
            Leaf = false;
            // Replaces the list made by the field initializer with a new empty one, so each node
            // starts with its own empty children.
            Children = new List<ExtTreeNodeModel>();
            // Only ResourceId is set here; resourceID is a separate auto property and stays null.
            ResourceId = string.Empty;
            Bak0 = string.Empty;
            Bak1 = string.Empty;
            Bak2 = string.Empty;
            Bak3 = string.Empty;
        }

        /// <summary>
        /// C# names are case-sensitive, so resourceID and ResourceId are two properties with
        /// separate values, and writing one does not change the other.
        /// </summary>
        public string resourceID
        {
            get; set;
        }

        private string id = string.Empty;
        private string text = string.Empty;
        private bool leaf;
        private bool userRootFolder;
        private string type = string.Empty;
        private string bak0 = string.Empty;
        private string bak1 = string.Empty;
        private string bak2 = string.Empty;
        private string bak3 = string.Empty;
        private List<ExtTreeNodeModel> children=new List<ExtTreeNodeModel>();

        /// <summary>
        /// 是否是用户根目录
        /// </summary>
        public bool UserRootFolder
        {
            get
            {
                return userRootFolder;
            }
            set
            {
                userRootFolder = value;
            }
        }

        public string Type
        {
            get
            {
                return type;
            }
            set
            {
                type = value;
            }
        }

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

        public string Bak0
        {
            get
            {
                return bak0;
            }
            set
            {
                bak0 = value;
            }
        }

        public string Bak1
        {
            get
            {
                return bak1;
            }
            set
            {
                bak1 = value;
            }
        }

        public string Bak2
        {
            get
            {
                return bak2;
            }
            set
            {
                bak2 = value;
            }
        }

        public string Bak3
        {
            get
            {
                return bak3;
            }
            set
            {
                bak3 = value;
            }
        }

        public List<ExtTreeNodeModel> Children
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


        public string ResourceId { get; set; }
      
        /// <summary>
        /// Read-only view of the id field with no storage of its own: a node's path is whatever Id
        /// was last set to.
        /// </summary>
        public string Path
        {
            get
            {
                return id;
            }
        }
    }
}
