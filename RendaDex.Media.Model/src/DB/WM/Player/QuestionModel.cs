/*
 * Describes one question: its id, text, an integer option type, an integer HaveTo value and the
 * list of options that may be chosen.
 */
using System.Collections.Generic;

namespace RendaDex.Media.Model.DB.WM.Player
{
    public class QuestionModel
    {
        private string id;
        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        private string question;
        public string Question
        {
            get { return question; }
            set { question = value; }
        }

        private int optionType;
        public int OptionType
        {
            get { return optionType; }
            set { optionType = value; }
        }

        /// <summary>
        /// An int, not a bool, so any value is accepted; it starts at 0.
        /// </summary>
        private int haveTo;
        public int HaveTo
        {
            get { return haveTo; }
            set { haveTo = value; }
        }

        /// <summary>
        /// Null until assigned and returned by reference.
        /// </summary>
        private List<QuestionOption> questionOptionList;
        public List<QuestionOption> QuestionOptionList
        {
            get { return questionOptionList; }
            set { questionOptionList = value; }
        }
    }
}
