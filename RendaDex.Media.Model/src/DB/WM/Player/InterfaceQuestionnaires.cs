/*
 * Wraps a list of Questionnaire objects, each carrying its own question list; the list starts
 * null.
 */
using System.Collections.Generic;
namespace RendaDex.Media.Model.DB.WM.Player
{
    public class InterfaceQuestionnaires
    {
        private List<Questionnaire> questionnaireList;
        public List<Questionnaire> QuestionnaireList
        {
            get { return questionnaireList; }
            set { questionnaireList = value; }
        }
    }
}
