/*
 * Holds one counted answer: the questionnaire name, the question, the chosen option text and how
 * many times it was picked.
 */
namespace RendaDex.Media.Model.DB.WM
{
    /*
     * 问卷答案统计Model，与问卷调查列表一一对应
     */
    public partial class QuestionAnswerStatisticsModel
    {
        public string name { get; set; }
        public string question { get; set; }
        public string questionOption { get; set; }
        public int number { get; set; }
    }
}
