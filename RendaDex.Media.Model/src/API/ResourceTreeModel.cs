using System.Collections.Generic;

namespace RendaDex.Media.Model.API
{
    /// <summary>
    /// A node of the resource API's tree: a folder (with its children) or a file, named by its
    /// path under the web root.
    /// </summary>
    public class ResourceTreeModel
    {
        public ResourceTreeModel()
        {
            Children = new List<ResourceTreeModel>();
        }

        public string Name { get; set; }

        public bool IsFile { get; set; }

        public List<ResourceTreeModel> Children { get; set; }
    }
}
