/*
 * Declares the data access for questionnaires: adding and updating them, checking and publishing
 * them, counting answers, ordering, statistics and log entries. Writes that act for a person take
 * a UserModel alongside the data.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.DB.WM;

namespace RendaDex.Media.IDAO
{
    public interface IQuestionnaireServiceDAO
    {
        void addQuestionaireinfo(QuestionaireModel questionaireModel, UserModel userModel, DbConnection conn);
        void checkStateQuestionaireinf(string questionaireinfoId, UserModel userModel, int checkState, string checkWord, DbConnection conn);
        /// <summary>
        /// Returns one page chosen by start and limit, and sends the total number of matches back
        /// through the out count parameter. The name, ward, check state and state strings narrow
        /// the search.
        /// </summary>
        List<QuestionnaireModel> getAllWmQuestionaireInfo(int start, int limit, out int count, string questionaireName, string owardName, string checkState, string state, DbConnection conn);
        QuestionnaireModel getQuestionOptionCheckWord(string questionaireinfoId, DbConnection conn);
        QuestionaireModel getQuestionaireinfo(string questionaireId, DbConnection conn);
        void insertQuestionaireLog(WmQuestionaireLogModel wmQuestionaire, UserModel userModel, DbConnection conn);
        void insertQuestionaireLogOperation(string questionaireinfoId, string type, UserModel userModel, DbConnection conn);
        bool publishQuestionaireInfostate(string questionaireinfoId, int state, UserModel userModel, DbConnection conn);
        /// <summary>
        /// Takes the start and end times as strings rather than DateTime, together with a ward
        /// code.
        /// </summary>
        QuestionaireModel statisticsQuestionaireinfo(string QuestionaireinfoId, string startTime, string endTime, string wardcode, DbConnection conn);
        void updateQuestionaireAnswerCount(string p0, DbConnection connection);
        void updateQuestionaireinfo(QuestionaireModel questionaireModel, UserModel userModel, DbConnection conn);
        void updateQuestionnaireOrderNo(string questionaireinfoId, string orderNo, DbConnection conn);
        void updatequestionaireinfoState(List<string> questionaireinfoId, int p1, DbConnection conn);
    }
}
