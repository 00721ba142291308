/*
 * Describes one ad entry by id, resource path and an integer resource category.
 */
namespace RendaDex.Media.Model.DB.WM.Player
{
    public class PowerOnAdItem
    {
        private string adId;
        public string AdId
        {
            get { return adId; }
            set { adId = value; }
        }

        private string resourcePath;
        public string ResourcePath
        {
            get { return resourcePath; }
            set { resourcePath = value; }
        }

        /// <summary>
        /// Starts at 0 when unset; the meaning of each value is not defined in this class.
        /// </summary>
        private int resourceCategory;
        public int ResourceCategory
        {
            get { return resourceCategory; }
            set { resourceCategory = value; }
        }
    }
}
