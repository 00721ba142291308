using RendaDex.Media.Model.SecondaryDB;

namespace RendaDex.Media.Model.Web
{
    /// <summary>
    /// Tree node of the area (city) tree: an area with the text and check box of the tree.
    /// </summary>
    public class ExtAreaTreeNodeModel : AreaModel
    {
        public string Text { get; set; }
        public bool Checked { get; set; }
    }
}
