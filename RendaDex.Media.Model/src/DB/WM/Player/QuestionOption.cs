/*
 * Pairs an option id with its display text; both are strings that start as null.
 */
namespace RendaDex.Media.Model.DB.WM.Player
{
    public class QuestionOption
    {
        private string id;
        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        private string option;
        public string Option
        {
            get { return option; }
            set { option = value; }
        }
    }
}
