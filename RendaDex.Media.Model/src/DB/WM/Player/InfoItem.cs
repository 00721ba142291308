/*
 * Describes one information entry: its own id, the id of the category it sits in, a resource path,
 * a name, a numeric category and a remark.
 */
namespace RendaDex.Media.Model.DB.WM.Player
{
    public class InfoItem
    {
        private string infoItemId;
        public string InfoItemId
        {
            get { return infoItemId; }
            set { infoItemId = value; }
        }

        /// <summary>
        /// Links the item to a category by id only; no reference to an InfoCate object is held.
        /// </summary>
        private string infoCateId;
        public string InfoCateId
        {
            get { return infoCateId; }
            set { infoCateId = value; }
        }

        private string resourcePath;
        public string ResourcePath
        {
            get { return resourcePath; }
            set { resourcePath = value; }
        }

        private string infoName;
        public string InfoName
        {
            get { return infoName; }
            set { infoName = value; }
        }

        /// <summary>
        /// Starts at 0 when unset.
        /// </summary>
        private int category;
        public int Category
        {
            get { return category; }
            set { category = value; }
        }

        private string remark;
        public string Remark
        {
            get { return remark; }
            set { remark = value; }
        }
    }
}
