/*
 * Pairs a video category id with its name; both start as null, and nothing keeps them in step.
 */
namespace RendaDex.Media.Model.DB.WM.Player
{
    public class VodCate
    {
        private string vodCateId;
        public string VodCateId
        {
            get { return vodCateId; }
            set { vodCateId = value; }
        }

        private string vodCateName;
        public string VodCateName
        {
            get { return vodCateName; }
            set { vodCateName = value; }
        }
    }
}
