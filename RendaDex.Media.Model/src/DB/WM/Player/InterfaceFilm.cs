/*
 * Wraps a single Film, null until a caller assigns one.
 */
namespace RendaDex.Media.Model.DB.WM.Player
{
    public class InterfaceFilm
    {
        private Film film;
        public Film Film
        {
            get { return film; }
            set { film = value; }
        }
    }
}
