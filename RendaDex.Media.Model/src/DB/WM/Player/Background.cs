/*
 * Holds one image address as a plain settable value, with no checks applied.
 */
namespace RendaDex.Media.Model.DB.WM.Player
{
    public class Background
    {
        private string imgUrl;
        public string ImgUrl
        {
            get { return imgUrl; }
            set { imgUrl = value; }
        }
    }
}
