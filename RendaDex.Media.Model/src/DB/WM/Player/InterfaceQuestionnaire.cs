/*
 * Wraps a single Questionnaire with its nested questions and options; null until assigned.
 */
namespace RendaDex.Media.Model.DB.WM.Player
{
    public class InterfaceQuestionnaire
    {
        private Questionnaire questionnaire;
        public Questionnaire Questionnaire
        {
            get { return questionnaire; }
            set { questionnaire = value; }
        }
    }
}
