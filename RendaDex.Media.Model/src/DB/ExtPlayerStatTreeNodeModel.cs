/*
 * A node in a statistics tree that adds display text, id and parent links, a name, a code, a level
 * and a leaf flag to StatModel. Children holds the nested nodes, and DeviceIdS holds the device
 * ids the node carries. IsGroup and IsChecked are strings, not booleans.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.Model.DB
{
    public class ExtPlayerStatTreeNodeModel : StatModel
    {
        public string Text { get; set; }
        public List<ExtPlayerStatTreeNodeModel> Children
        {
            get { return _children; }
            set { _children = value; }
        }
        public string Id { get; set; }
        public string ParentId { get; set; }
        public string Name { get; set; }
        public string IsGroup { get; set; }
        public string IsChecked { get; set; }

        public string Code { get; set; }

        /// <summary>
        /// Counted from DeviceIdS on every read, so it always matches the list; it throws if
        /// DeviceIdS has been set to null.
        /// </summary>
        public int DeviceIdCount { get { return DeviceIdS.Count(); } }

        private bool leaf = false;
        public bool Leaf
        {
            get { return leaf; }
            set { leaf = value; }
        }

        private int _level;
        public int Level { get { return _level; } set { _level = value; } }

        /// <summary>
        /// Starts as an empty list, so Children is not null unless a caller assigns null.
        /// </summary>
        private List<ExtPlayerStatTreeNodeModel> _children = new List<ExtPlayerStatTreeNodeModel>();
        public List<String> DeviceIdS = new List<string>();
    }
}
