/*
 * Reads the published questionnaires for a terminal and records its answers. A questionnaire is
 * filled in three calls, in this order: getInterfaceQuestionnaire (or the list) gives its header,
 * getQuesion adds the questions, and getQuestionOption adds each question's options. The last call
 * needs QuestionList to be set already. An answer is checked with
 * checkQuestionnaireStateByOptionId and stored by setInterfaceAnswer.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB.WM.Player;

namespace RendaDex.Media.DBDAO
{
    /// <summary>
    /// The published questionnaires (state 2) a terminal shows, their questions and options, and
    /// the options it chose (wmquestionaireanswer, under the terminal's player id).
    /// </summary>
    public class WmPlayerQuestionnairesDAO : WmPlayerDAO, IWmPlayerQuestionnairesDAO
    {
        /// <summary>
        /// Only state 2 rows are read, here and in every query built on this select.
        /// </summary>
        private const string Select = "select q.`questionaireId` as Id, q.`name` as Name, q.`startWord` as StartWord, q.`endWord` as EndWord from `wmquestionaire` q where q.`state` = 2";

        public List<Questionnaire> getQuestionnaireList(DbConnection connection, string deviceId)
        {
            // OrderNo + 0 sorts numerically; creation time breaks ties.
            return Query<Questionnaire>(connection, Select + " order by q.`OrderNo` + 0, q.`CreateTime`");
        }

        public Questionnaire getInterfaceQuestionnaire(DbConnection connection, string questionnaireId, string deviceId)
        {
            return QueryOne<Questionnaire>(connection, Select + " and q.`questionaireId` = @id", P("@id", questionnaireId));
        }

        public Questionnaire getQuesion(DbConnection connection, Questionnaire questionnaire)
        {
            // A null optionType reads as 0. The same object that was passed in is filled and
            // returned.
            questionnaire.QuestionList = Query<QuestionModel>(connection, "select `questionId` as Id, `question` as Question, ifnull(`optionType`, 0) as OptionType from `wmquestion` where `questionaireId` = @id order by `OrderNo`", P("@id", questionnaire.Id));
            return questionnaire;
        }

        public Questionnaire getQuestionOption(DbConnection connection, Questionnaire questionnaire)
        {
            var parms = new List<DbParameter>();
            // InList is handed parms before parms.ToArray() runs, because arguments are evaluated
            // left to right, so the placeholders it writes and the values it adds stay in step.
            List<QuestionOptionRow> options = Query<QuestionOptionRow>(connection, "select `Id`, `questionOption` as `Option`, `questionId` as QuestionId from `wmquestionoption` where `questionId` in ("
                + InList(questionnaire.QuestionList.Select(q => q.Id), parms) + ") order by `OrderNo`", parms.ToArray());
            // All options come from one query and are shared out by QuestionId, keeping OrderNo
            // order within each question.
            foreach (QuestionModel question in questionnaire.QuestionList)
                question.QuestionOptionList = options.Where(o => o.QuestionId == question.Id).Select(o => new QuestionOption { Id = o.Id, Option = o.Option }).ToList();
            return questionnaire;
        }

        public bool checkQuestionnaireStateByOptionId(DbConnection connection, string optionId)
        {
            // True only when the option exists and its questionnaire is still in state 2.
            return Count(connection, "select count(1) from `wmquestionoption` o join `wmquestion` k on k.`questionId` = o.`questionId` join `wmquestionaire` q on q.`questionaireId` = k.`questionaireId` where o.`Id` = @id and q.`state` = 2", P("@id", optionId)) > 0;
        }

        public void setInterfaceAnswer(DbConnection connection, string wardCodes, string deviceId, string optionId, string batch)
        {
            // The insert copies from the option row, so an unknown optionId inserts nothing. The
            // player id is null when no player has this device id, and the device id itself is
            // stored as CreateId.
            Execute(connection, "insert into `wmquestionaireanswer` (`Id`, `QuestionId`, `OptionId`, `PlayerId`, `Batch`, `CreateId`, `CreateTime`) select @newId, o.`questionId`, o.`Id`, "
                + "(select p.`Id` from `player` p where p.`DeviceId` = @device limit 1), @batch, @device, now() from `wmquestionoption` o where o.`Id` = @id",
                P("@newId", NewID()), P("@device", deviceId), P("@batch", batch), P("@id", optionId));
        }

        /// <summary>
        /// Row shape that carries QuestionId, so options can be grouped by question before being
        /// copied into QuestionOption.
        /// </summary>
        private class QuestionOptionRow
        {
            public string Id { get; set; }
            public string Option { get; set; }
            public string QuestionId { get; set; }
        }
    }
}
