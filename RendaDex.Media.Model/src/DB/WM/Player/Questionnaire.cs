/*
 * Describes one questionnaire by id and name, with opening and closing text and an ordered list of
 * QuestionModel entries, each holding its own options.
 */
using System.Collections.Generic;
namespace RendaDex.Media.Model.DB.WM.Player
{
    public class Questionnaire
    {
        private string id;
        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        private string name;
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        private string startWord;
        public string StartWord
        {
            get { return startWord; }
            set { startWord = value; }
        }

        private string endWord;
        public string EndWord
        {
            get { return endWord; }
            set { endWord = value; }
        }

        /// <summary>
        /// Null until assigned and handed out by reference, so edits through the getter change this
        /// object.
        /// </summary>
        private List<QuestionModel> questionList;
        public List<QuestionModel> QuestionList
        {
            get { return questionList; }
            set { questionList = value; }
        }
    }
}
