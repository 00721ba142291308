/*
 * Manages questionnaires from end to end: filtered and paged listing, creation and editing with
 * their questions and options, the check and publishing, log rows, and counts of answers per
 * option. A questionnaire is one wmquestionaire row plus the question and option rows that
 * SaveQuestions writes in list order. getQuestionaireinfo reads them back into the same tree, and
 * statisticsQuestionaireinfo fills that tree with counts. Editing replaces all question and option
 * rows but keeps their ids. The version rises on each edit, and the log rows copy it.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.DB.WM;

namespace RendaDex.Media.DBDAO
{
    /// <summary>
    /// Patient questionnaires (wmquestionaire), their questions (wmquestion) and options
    /// (wmquestionoption) in order, the answers terminals send (wmquestionaireanswer, one row an
    /// option chosen) and the log of edits and operations (wmquestionairelog).
    /// state: 1 not published, 2 published, 3 deleted; check_state: 1 not reviewed, 2 passed.
    /// </summary>
    public class QuestionnaireServiceDAO : WmRights, IQuestionnaireServiceDAO
    {
        /// <summary>
        /// The count and the page share one where clause and parameter list, so the total always
        /// matches the page's filter. Deleted questionnaires (state 3) are never listed, even when
        /// state 3 is asked for.
        /// </summary>
        public List<QuestionnaireModel> getAllWmQuestionaireInfo(int start, int limit, out int count, string questionaireName, string owardName, string checkState, string state, DbConnection conn)
        {
            var parms = new List<DbParameter>();
            // Like is given parms along with the column and the text, so its condition and any
            // parameter it adds share this list.
            string where = " where q.`state` <> 3" + Like("q.`name`", questionaireName, "@name", parms);
            if (!string.IsNullOrEmpty(checkState)) { where += " and q.`check_state` = @check"; parms.Add(P("@check", checkState)); }
            if (!string.IsNullOrEmpty(state)) { where += " and q.`state` = @state"; parms.Add(P("@state", state)); }
            // A questionnaire passes when at least one answer to one of its questions came from a
            // player tied to a ward whose name contains owardName. Because exists is used, the
            // questionnaire still appears once, however many answers match.
            if (!string.IsNullOrEmpty(owardName))
            {
                // answered by a terminal of the ward
                where += " and exists (select 1 from `wmquestionaireanswer` a join `wmquestion` k on k.`questionId` = a.`QuestionId` join `wmtvwardref` t on t.`PlayerId` = a.`PlayerId` join `wmward` w on w.`WardCode` = t.`WardCode`"
                    + " where k.`questionaireId` = q.`questionaireId` and w.`WardName` like concat('%', @ward, '%'))";
                parms.Add(P("@ward", owardName));
            }
            // Count runs before @start and @limit are added, because its statement has no paging
            // placeholders.
            count = Count(conn, "select count(1) from `wmquestionaire` q" + where, parms.ToArray());
            parms.Add(P("@start", start));
            parms.Add(P("@limit", limit));
            // MySQL reads limit @start, @limit as an offset and a row count, so start 20 with
            // limit 10 gives rows 21 to 30. OrderNo + 0 sorts as a number, so an OrderNo of 10
            // comes after 9 rather than before 2. Ties show the newest created first.
            return Query<QuestionnaireModel>(conn, "select q.`questionaireId` as Id, q.`name` as Name, q.`state` as State, q.`check_state` as CheckState, q.`Count`, q.`OrderNo`, q.`LastPublishTime`, q.`LastPublishName`, q.`ModifyTime`, q.`ModifyName`, q.`CheckWord` from `wmquestionaire` q"
                + where + " order by q.`OrderNo` + 0, q.`CreateTime` desc limit @start, @limit", parms.ToArray());
        }

        /// <summary>
        /// Sets one state on every listed questionnaire in a single statement. Unlike
        /// publishQuestionaireInfostate, it does not look at check_state.
        /// </summary>
        public void updatequestionaireinfoState(List<string> questionaireinfoId, int p1, DbConnection conn)
        {
            var parms = new List<DbParameter> { P("@state", p1) };
            Execute(conn, "update `wmquestionaire` set `state` = @state where `questionaireId` in (" + InList(questionaireinfoId, parms) + ")", parms.ToArray());
        }

        /// <summary>
        /// Publishes (or withdraws) the questionnaire when it has passed review; false, and nothing
        /// changed, when it has not.
        /// </summary>
        public bool publishQuestionaireInfostate(string questionaireinfoId, int state, UserModel userModel, DbConnection conn)
        {
            // A count of zero covers both an unknown id and a check_state other than 2. In either
            // case nothing is written.
            if (Count(conn, "select count(1) from `wmquestionaire` where `questionaireId` = @id and `check_state` = 2", P("@id", questionaireinfoId)) == 0) return false;
            // The state is written as given, so the same call publishes or withdraws. The publish
            // time comes from the database clock as formatted text. The user's Name, not their
            // Account, is recorded.
            Execute(conn, "update `wmquestionaire` set `state` = @state, `LastPublishTime` = date_format(now(), '%Y-%m-%d %H:%i:%s'), `LastPublishName` = @user where `questionaireId` = @id",
                P("@state", state), P("@user", userModel.Name), P("@id", questionaireinfoId));
            return true;
        }

        public void checkStateQuestionaireinf(string questionaireinfoId, UserModel userModel, int checkState, string checkWord, DbConnection conn)
        {
            // Only the check fields change and state is left alone, so passing the check does not
            // publish anything by itself.
            Execute(conn, "update `wmquestionaire` set `check_state` = @check, `CheckWord` = @word where `questionaireId` = @id", P("@check", checkState), P("@word", checkWord), P("@id", questionaireinfoId));
        }

        public void insertQuestionaireLogOperation(string questionaireinfoId, string type, UserModel userModel, DbConnection conn)
        {
            // The insert copies the questionnaire's current version from its own row, so the log
            // shows the version the operation met. When no questionnaire has that id, no log row
            // is written.
            Execute(conn, "insert into `wmquestionairelog` (`Id`, `QuestionaireId`, `Type`, `Version`, `CreateId`, `CreateTime`) select @logId, `questionaireId`, @type, `version`, @user, now() from `wmquestionaire` where `questionaireId` = @id",
                P("@logId", NewID()), P("@type", type), P("@user", userModel.Account), P("@id", questionaireinfoId));
        }

        public void insertQuestionaireLog(WmQuestionaireLogModel wmQuestionaire, UserModel userModel, DbConnection conn)
        {
            // Edit rows are always typed 'modify', and they take the version from the model, not
            // from the questionnaire row.
            Execute(conn, "insert into `wmquestionairelog` (`Id`, `QuestionaireId`, `QuestionId`, `OptionId`, `FromContent`, `ToContent`, `Type`, `Version`, `CreateId`, `CreateTime`) values (@id, @q, @question, @option, @from, @to, 'modify', @version, @user, now())",
                P("@id", NewID()), P("@q", wmQuestionaire.QuestionaireId), P("@question", wmQuestionaire.QuestionId), P("@option", wmQuestionaire.OptionId),
                P("@from", wmQuestionaire.FromContent), P("@to", wmQuestionaire.ToContent), P("@version", wmQuestionaire.Version), P("@user", userModel.Account));
        }

        public void addQuestionaireinfo(QuestionaireModel questionaireModel, UserModel userModel, DbConnection conn)
        {
            // The new id is set on the model before SaveQuestions runs, because every question row
            // is keyed by it. The caller can also read the id back from the model.
            questionaireModel.questionaireId = NewID();
            // A new questionnaire starts at version 1, unpublished (state 1), unchecked
            // (check_state 1) and with a Count of 0.
            Execute(conn, "insert into `wmquestionaire` (`questionaireId`, `name`, `startWord`, `endWord`, `version`, `state`, `check_state`, `Count`, `CreateId`, `CreateTime`, `ModifyTime`, `ModifyName`) values (@id, @name, @start, @end, 1, 1, 1, 0, @user, now(), now(), @userName)",
                P("@id", questionaireModel.questionaireId), P("@name", questionaireModel.name), P("@start", questionaireModel.startWord), P("@end", questionaireModel.endWord), P("@user", userModel.Account), P("@userName", userModel.Name));
            SaveQuestions(questionaireModel, conn);
        }

        /// <summary>
        /// Writes the texts and a new version; the questions and options are written again in
        /// their new order, keeping the ids they have (so answers stay with their options).
        /// </summary>
        public void updateQuestionaireinfo(QuestionaireModel questionaireModel, UserModel userModel, DbConnection conn)
        {
            // The version rises by one on every save, even when nothing changed, so log rows
            // written afterwards carry the new number.
            Execute(conn, "update `wmquestionaire` set `name` = @name, `startWord` = @start, `endWord` = @end, `version` = `version` + 1, `ModifyTime` = now(), `ModifyName` = @userName where `questionaireId` = @id",
                P("@id", questionaireModel.questionaireId), P("@name", questionaireModel.name), P("@start", questionaireModel.startWord), P("@end", questionaireModel.endWord), P("@userName", userModel.Name));
            // Options go first because they are found through the join to wmquestion. If the
            // questions were deleted first, the join would find nothing and the options would
            // remain.
            Execute(conn, "delete o from `wmquestionoption` o join `wmquestion` q on q.`questionId` = o.`questionId` where q.`questionaireId` = @id", P("@id", questionaireModel.questionaireId));
            Execute(conn, "delete from `wmquestion` where `questionaireId` = @id", P("@id", questionaireModel.questionaireId));
            // Items that arrive without an id get a new one, so options added in this edit start
            // with no answers.
            SaveQuestions(questionaireModel, conn);
        }

        private static void SaveQuestions(QuestionaireModel model, DbConnection conn)
        {
            // A null question list writes no questions, and the questionnaire row is left with
            // none.
            List<QuestionaireQuestionModel> questions = model.questionaireQuestions ?? new List<QuestionaireQuestionModel>();
            for (int i = 0; i < questions.Count; i++)
            {
                QuestionaireQuestionModel question = questions[i];
                // The id is written back into the model, so after an add or an update the caller's
                // objects hold the ids that were stored.
                question.questionId = string.IsNullOrEmpty(question.questionId) ? NewID() : question.questionId;
                question.questionaireId = model.questionaireId;
                // OrderNo is the list index from 0, and getQuestionaireinfo sorts on it to rebuild
                // the order. For example, the third question gets 2.
                Execute(conn, "insert into `wmquestion` (`questionId`, `questionaireId`, `question`, `optionType`, `OrderNo`) values (@id, @q, @text, @type, @order)",
                    P("@id", question.questionId), P("@q", model.questionaireId), P("@text", question.question), P("@type", question.optionType), P("@order", i));
                List<QuestionOptionModel> options = question.questionOptions ?? new List<QuestionOptionModel>();
                for (int j = 0; j < options.Count; j++)
                {
                    // Options follow the same id rule. Their OrderNo counts from 0 within each
                    // question.
                    options[j].Id = string.IsNullOrEmpty(options[j].Id) ? NewID() : options[j].Id;
                    options[j].questionId = question.questionId;
                    Execute(conn, "insert into `wmquestionoption` (`Id`, `questionId`, `questionOption`, `OrderNo`) values (@id, @question, @text, @order)",
                        P("@id", options[j].Id), P("@question", question.questionId), P("@text", options[j].questionOption), P("@order", j));
                }
            }
        }

        public QuestionaireModel getQuestionaireinfo(string questionaireId, DbConnection conn)
        {
            QuestionaireModel model = QueryOne<QuestionaireModel>(conn, "select * from `wmquestionaire` where `questionaireId` = @id", P("@id", questionaireId));
            // With no questionnaire row, null is returned before the question and option queries
            // run.
            if (model == null) return null;
            model.questionaireQuestions = Query<QuestionaireQuestionModel>(conn, "select * from `wmquestion` where `questionaireId` = @id order by `OrderNo`", P("@id", questionaireId));
            // All options of the questionnaire come in one query and are shared out in memory by
            // questionId. Where keeps their OrderNo order, and a question with no options gets an
            // empty list, never null.
            List<QuestionOptionModel> options = Query<QuestionOptionModel>(conn, "select o.* from `wmquestionoption` o join `wmquestion` q on q.`questionId` = o.`questionId` where q.`questionaireId` = @id order by o.`OrderNo`", P("@id", questionaireId));
            foreach (QuestionaireQuestionModel question in model.questionaireQuestions)
                question.questionOptions = options.Where(o => o.questionId == question.questionId).ToList();
            return model;
        }

        /// <summary>
        /// The questionnaire with, for each option, how often it was chosen between the times
        /// (yyyy-MM-dd[ HH:mm:ss], a day alone to its end; either may be empty) by the terminals of the ward (any ward when
        /// none or "all" is named), and for each question its answers in all.
        /// </summary>
        public QuestionaireModel statisticsQuestionaireinfo(string QuestionaireinfoId, string startTime, string endTime, string wardcode, DbConnection conn)
        {
            // Builds on getQuestionaireinfo, so an unknown id returns null and the counts are
            // written into the same question and option objects.
            QuestionaireModel model = getQuestionaireinfo(QuestionaireinfoId, conn);
            if (model == null) return null;
            var parms = new List<DbParameter> { P("@id", QuestionaireinfoId) };
            string where = " where q.`questionaireId` = @id";
            // DateTime.Parse throws FormatException on text it cannot read, so a bad time fails
            // the whole call.
            if (!string.IsNullOrEmpty(startTime)) { where += " and a.`CreateTime` >= @startTime"; parms.Add(P("@startTime", DateTime.Parse(startTime))); }
            if (!string.IsNullOrEmpty(endTime))
            {
                // a day alone counts to its end
                DateTime end = DateTime.Parse(endTime);
                where += " and a.`CreateTime` < @endTime";
                // Text of 10 characters or fewer is a day alone, and the bound moves to the next
                // midnight. Longer text gets one second added, so a time given to the second
                // includes that whole second.
                parms.Add(P("@endTime", endTime.Trim().Length <= 10 ? end.AddDays(1) : end.AddSeconds(1)));
            }
            // This filter compares the exact WardCode, while the list's filter matches part of a
            // WardName.
            if (!string.IsNullOrEmpty(wardcode) && wardcode != "all")
            {
                where += " and exists (select 1 from `wmtvwardref` t where t.`PlayerId` = a.`PlayerId` and t.`WardCode` = @ward)";
                parms.Add(P("@ward", wardcode));
            }
            // One grouped query gives the number of answer rows for each chosen option id within
            // the filters.
            List<QuestionOptionModel> counts = Query<QuestionOptionModel>(conn, "select a.`OptionId` as Id, count(1) as number from `wmquestionaireanswer` a join `wmquestion` q on q.`questionId` = a.`QuestionId`" + where + " group by a.`OptionId`", parms.ToArray());
            foreach (QuestionaireQuestionModel question in model.questionaireQuestions)
            {
                // An option nobody chose has no row in counts, so FirstOrDefault gives 0.
                foreach (QuestionOptionModel option in question.questionOptions)
                    option.number = counts.Where(c => c.Id == option.Id).Select(c => c.number).FirstOrDefault();
                // countNumber is the sum over the question's options, so options chosen 3 and 5
                // times give 8.
                question.countNumber = question.questionOptions.Sum(o => o.number);
            }
            return model;
        }

        public QuestionnaireModel getQuestionOptionCheckWord(string questionaireinfoId, DbConnection conn)
        {
            return QueryOne<QuestionnaireModel>(conn, "select `questionaireId` as Id, `name` as Name, `state` as State, `check_state` as CheckState, `CheckWord` from `wmquestionaire` where `questionaireId` = @id", P("@id", questionaireinfoId));
        }

        public void updateQuestionnaireOrderNo(string questionaireinfoId, string orderNo, DbConnection conn)
        {
            // OrderNo is stored as the given text, and the list turns it into a number when it
            // sorts.
            Execute(conn, "update `wmquestionaire` set `OrderNo` = @order where `questionaireId` = @id", P("@order", orderNo), P("@id", questionaireinfoId));
        }

        public void updateQuestionaireAnswerCount(string p0, DbConnection connection)
        {
            // p0 may be a questionnaire id or an option id. The first test matches a questionnaire
            // directly, and the subquery finds the questionnaire an option belongs to. Either way,
            // that row's Count rises by one for each call.
            Execute(connection, "update `wmquestionaire` set `Count` = `Count` + 1 where `questionaireId` = @id or `questionaireId` = (select k.`questionaireId` from `wmquestionoption` o join `wmquestion` k on k.`questionId` = o.`questionId` where o.`Id` = @id)", P("@id", p0));
        }
    }
}
