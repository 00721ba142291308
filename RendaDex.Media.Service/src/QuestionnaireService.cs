/*
 * Implements questionnaire administration on top of one DAO: paged listing, removal by state
 * change, publish and review actions with operation log rows, creation, editing with per-text
 * change logging, statistics and ordering. Each public database method opens its own connection;
 * the state-changing ones wrap their DAO calls in a RepeatableRead transaction that rolls back and
 * rethrows on any exception, while compareQuestionaire runs on the connection it is given. Editing
 * is the longest path: it reads the stored questionnaire, logs changed question and option texts,
 * saves the new version, then sets state and check state back to 1 with a matching log entry.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.IDAO;
using System.Data;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.DB.WM;

namespace RendaDex.Media.Service
{
    /// <summary>
    /// Function说明：问卷调查业务
    /// CreateData：2013-06-20
    /// </summary>
    public class QuestionnaireService:BaseService
    {
        /// <summary>
        /// Shared by every method; each call hands it a connection of its own.
        /// </summary>
        private IQuestionnaireServiceDAO questionnaireServiceDAO;

        public QuestionnaireService()
        {
            // The DAO is resolved by name and cast; an object of another type makes the
            // constructor throw InvalidCastException.
            questionnaireServiceDAO = (IQuestionnaireServiceDAO)GetDAO("QuestionnaireServiceDAO");
        }

        /// <summary>
        /// Function说明：根据条件查询问卷调查信息
        /// Createdate：2013-06-20
        /// </summary>
        /// <param name="start">开始位置</param>
        /// <param name="limit">每页显示记录数</param>
        /// <param name="count">总记录数</param>
        /// <param name="questionaireName">问卷名称</param>
        /// <param name="owardName">归属医院</param>
        /// <param name="checkState">审核状态</param>
        /// <param name="state">启用状态</param>
        /// <returns>List<QuestionnaireModel></QuestionnaireModel></returns>
        public List<QuestionnaireModel> GetAllWmQuestionaireInfo(int start, int limit, out int count, string questionaireName, string owardName, string checkState, string state)
        {
            using (DbConnection conn = base.GetConnection())
            {
                // Open is called only when GetConnection did not already return an open
                // connection, since opening an open one throws.
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                // All filters are passed as strings; count is an out value written by the DAO and
                // returned unchanged.
                return questionnaireServiceDAO.getAllWmQuestionaireInfo(start, limit, out count, questionaireName, owardName, checkState, state, conn);
            }
        }

        /// <summary>
        /// Function说明：根据问卷调查IDS删除问卷
        /// Createdate：2013-06-20
        /// </summary>
        /// <param name="questionaireinfoId">问卷Id集合</param>
        /// <returns></returns>
        public void updatequestionaireinfoState(List<string> questionaireinfoId)
        {
            using (DbConnection conn = base.GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                using (DbTransaction tran = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    try
                    {
                        // All ids go to the DAO in one call with the fixed state value 3; an empty
                        // list is still passed through and committed.
                        questionnaireServiceDAO.updatequestionaireinfoState(questionaireinfoId, 3, conn);
                        tran.Commit();
                        return;
                    }
                    catch (Exception ex)
                    {
                        tran.Rollback();
                        throw ex;
                    }
                }
            }
        }

        /// <summary>
        /// Function说明：发布或取消发布问卷
        /// Createdate：2013-06-20
        /// </summary>
        /// <param name="questionaireinfoId">问卷Id</param>
        /// <param name="state">问卷状态</param>
        /// <param name="userModel">用户信息</param>
        /// <returns></returns>
        public string publishQuestionaireInfostate(string questionaireinfoId, int state, UserModel userModel)
        {
            using (DbConnection conn = base.GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                using (DbTransaction tran = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    try
                    {
                        // The DAO's boolean is kept but does not stop the rest: the log row is
                        // written and the transaction committed whether it is true or false.
                        bool isCheckState = questionnaireServiceDAO.publishQuestionaireInfostate(questionaireinfoId, state, userModel, conn);
                        string type = string.Empty;
                        // State 1 is logged as "unpublish"; any other value, such as 0 or 2, is
                        // logged as "publish".
                        if (state == 1)
                        {
                            type = "unpublish";
                        }
                        else
                        {

                            type = "publish";
                        }
                        //添加问卷日志
                        questionnaireServiceDAO.insertQuestionaireLogOperation(questionaireinfoId, type, userModel, conn);
                        tran.Commit();
                        // After commit, a false result becomes the not-reviewed message, so
                        // callers must compare the returned string with "true" to detect success.
                        if (!isCheckState)
                        {
                            return "当前问卷未审核，请审核后发布";
                        }
                        else
                        {
                            return "true";
                        }
                       
                    }
                    catch (Exception ex)
                    {
                        tran.Rollback();
                        throw ex;
                    }
                }
            }
        }

        /// <summary>
        /// Function说明：审核
        /// Createdate：2013-06-20
        /// </summary>
        /// <param name="questionaireinfoId">问卷id</param>
        /// <param name="checkState">审核状态</param>
        /// <param name="checkWord">审核意见</param>
        /// <param name="userModel">用户信息</param>
        public void checkStateQuestionaireinf(string questionaireinfoId, int checkState, string checkWord, UserModel userModel)
        {
            using (DbConnection conn = base.GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                using (DbTransaction tran = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    try
                    {
                        // The review result and its log row are saved in the same transaction, so
                        // a failing log insert also undoes the review through the rollback.
                        questionnaireServiceDAO.checkStateQuestionaireinf(questionaireinfoId, userModel, checkState, checkWord, conn);
                        string type = string.Empty;
                        // Only checkState 2 is logged as "check"; every other value, including 1,
                        // logs "uncheck".
                        if (checkState == 2)
                        {
                            type = "check";
                        }
                        else
                        {
                            type = "uncheck";
                        }
                        //添加问卷日志
                        questionnaireServiceDAO.insertQuestionaireLogOperation(questionaireinfoId, type, userModel, conn);
                        tran.Commit();
                    }
                    catch (Exception ex)
                    {
                        tran.Rollback();
                        throw ex;
                    }
                }
            }
        }

        /// <summary>
        /// Function说明：添加问卷调查信息
        /// Createdate：2013-06-20
        /// </summary>
        /// <param name="questionaireModel">问卷信息实体</param>
        /// <param name="userModel">用户名称</param>
        public void addQuestionaireinfo(QuestionaireModel questionaireModel, UserModel userModel)
        {
            using (DbConnection conn = base.GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                using (DbTransaction tran = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    try
                    {
                        // One DAO call inside the transaction; nothing is returned, so a failure
                        // shows only as a rethrown exception.
                        questionnaireServiceDAO.addQuestionaireinfo(questionaireModel, userModel, conn);
                        tran.Commit();
                    }
                    catch (Exception ex)
                    {
                        tran.Rollback();
                        throw ex;
                    }
                }
            }
        }

        /// <summary>
        /// Function说明：修改问卷调查信息
        /// Createdate：2013-06-20
        /// </summary>
        /// <param name="questionaireModel">问卷信息实体</param>
        /// <param name="userModel">用户名称</param>
        public void updateQuestionaireinfo(QuestionaireModel questionaireModel, UserModel userModel)
        {
            //事务处理开始
            using (DbConnection conn = base.GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                using (DbTransaction tran = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    try
                    {
                        #region 比较原版本与修改后的版本
                        // The stored version must be read before updateQuestionaireinfo overwrites
                        // it, because compareQuestionaire needs its texts and version to write the
                        // change log.
                        QuestionaireModel originQuestionaireQuestion = questionnaireServiceDAO.getQuestionaireinfo(questionaireModel.questionaireId, conn);
                        compareQuestionaire(questionaireModel, originQuestionaireQuestion, userModel, conn);
                        #endregion

                        //修改
                        questionnaireServiceDAO.updateQuestionaireinfo(questionaireModel, userModel, conn);
                        //按问卷id修改审核状态为未审核
                        List<string> ids = new List<string>();
                        // After saving, both the state and the check state of this questionnaire
                        // are set to 1 with an empty check word, so any edit sends it back for
                        // review.
                        ids.Add(questionaireModel.questionaireId);
                        questionnaireServiceDAO.updatequestionaireinfoState(ids, 1, conn);
                        questionnaireServiceDAO.checkStateQuestionaireinf(questionaireModel.questionaireId, userModel, 1, "", conn);
                        // The "uncheck" entry is added only when the old check_state was not
                        // already 1; editing one with check_state 2 logs it, editing one with 1
                        // does not add a duplicate.
                        if (originQuestionaireQuestion.check_state != 1)
                        {
                            questionnaireServiceDAO.insertQuestionaireLogOperation(questionaireModel.questionaireId, "uncheck", userModel, conn);
                        }
                        // This commit covers the change-log rows, the update, the state resets and
                        // the log entry together.
                        tran.Commit();
                    }
                    catch (Exception ex)
                    {
                        tran.Rollback();
                        throw ex;
                    }
                }
            }
        }

        /// <summary>
        /// Function说明：比较修改问卷与原问卷调查信息
        /// Createdate：2013-06-20
        /// </summary>
        /// <param name="questionaireModel">问卷信息实体</param>
        /// <param name="originQuestionaireQuestion">原问卷调查信息</param>
        /// <param name="userModel">用户名称</param>
        /// <param name="conn">连接</param>
        public void compareQuestionaire(QuestionaireModel questionaireModel, QuestionaireModel originQuestionaireQuestion, UserModel userModel, DbConnection conn)
        {
            //修改问卷日志model
            WmQuestionaireLogModel wmQuestionaire = new WmQuestionaireLogModel();
            // Writes only log rows on the caller's connection; it neither opens nor commits, so
            // callers must keep the connection open and decide on commit themselves.
            wmQuestionaire.QuestionaireId = originQuestionaireQuestion.questionaireId;
            // One log object is reused for every insert, so fields a branch does not set keep
            // earlier values; question-text entries, for example, do not set QuestionId or
            // OptionId.
            wmQuestionaire.Version = originQuestionaireQuestion.version;
            // Questions are paired by questionId with nested loops, so questions present only in
            // the old or only in the new version produce no entries; the cost grows with old count
            // times new count.
            for (int i = 0; i < originQuestionaireQuestion.questionaireQuestions.Count; i++)
            {
                for (int j = 0; j < questionaireModel.questionaireQuestions.Count; j++)
                {
                    //当问题ID相同时
                    if (originQuestionaireQuestion.questionaireQuestions[i].questionId == questionaireModel.questionaireQuestions[j].questionId)
                    {
                        //修改问题名称时添加日志
                        if (!originQuestionaireQuestion.questionaireQuestions[i].question.Equals(questionaireModel.questionaireQuestions[j].question))
                        {
                            // A changed question text records its old text as FromContent and the
                            // new one as ToContent.
                            wmQuestionaire.FromContent = originQuestionaireQuestion.questionaireQuestions[i].question;
                            wmQuestionaire.ToContent = questionaireModel.questionaireQuestions[j].question;
                            //添加至问卷调查修改日志
                            questionnaireServiceDAO.insertQuestionaireLog(wmQuestionaire, userModel, conn);
                        }

                        #region 选项对比
                        // Options of a paired question are matched by Id the same way; only text
                        // changes to options present in both versions are logged.
                        for (int x = 0; x < originQuestionaireQuestion.questionaireQuestions[i].questionOptions.Count; x++)
                        {
                            for (int y = 0; y < questionaireModel.questionaireQuestions[j].questionOptions.Count; y++)
                            {
                                //当为修改时判断选项ID
                                if (questionaireModel.questionaireQuestions[j].questionOptions[y].Id == originQuestionaireQuestion.questionaireQuestions[i].questionOptions[x].Id)
                                {
                                    //修改选项内容时添加日志
                                    if (!originQuestionaireQuestion.questionaireQuestions[i].questionOptions[x].questionOption.Equals(questionaireModel.questionaireQuestions[j].questionOptions[y].questionOption))
                                    {
                                        wmQuestionaire.QuestionId = questionaireModel.questionaireQuestions[j].questionId;
                                        wmQuestionaire.OptionId = questionaireModel.questionaireQuestions[j].questionOptions[y].Id;
                                        wmQuestionaire.FromContent = originQuestionaireQuestion.questionaireQuestions[i].questionOptions[x].questionOption;
                                        wmQuestionaire.ToContent = questionaireModel.questionaireQuestions[j].questionOptions[y].questionOption;
                                        //添加至问卷调查修改日志
                                        questionnaireServiceDAO.insertQuestionaireLog(wmQuestionaire, userModel, conn);
                                    }
                                    // Stops at the first new option with a matching Id, so later
                                    // duplicates in the new list are never compared.
                                    break;
                                }
                            }
                        }
                        #endregion
                        // Likewise only the first new question with the same questionId is
                        // compared against each old one.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Function说明：修改时获取问卷信息
        /// Createdate：2013-06-20
        /// </summary>
        /// <param name="QuestionaireinfoId">问卷Id</param>
        /// <returns>QuestionaireModel</returns>
        public QuestionaireModel getQuestionaireinfo(string QuestionaireinfoId)
        {
            using (DbConnection conn = base.GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                // Returns the stored questionnaire; updateQuestionaireinfo reads the same data to
                // compare versions.
                return questionnaireServiceDAO.getQuestionaireinfo(QuestionaireinfoId, conn);
            }
        }

        /// <summary>
        /// Function说明：问卷统计
        /// Createdate：2013-06-20
        /// </summary>
        /// <param name="QuestionaireinfoId">问卷Id</param>
        /// <param name="startTime">开始时间</param>
        /// <param name="endTime">结束时间</param>
        /// <param name="wardcode">病区code</param>
        /// <returns>QuestionaireModel</returns>
        public QuestionaireModel statisticsQuestionaireinfo(string QuestionaireinfoId, string startTime, string endTime, string wardcode)
        {
            using (DbConnection conn = base.GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                // The time range and ward code are passed to the DAO as strings without parsing.
                return questionnaireServiceDAO.statisticsQuestionaireinfo(QuestionaireinfoId, startTime, endTime, wardcode, conn);
            }
        }

        /// <summary>
        /// Function说明：根据问卷Id查询简答题审核信息
        /// Createdate：2013-06-20
        /// </summary>
        /// <param name="questionaireinfoId">问卷Id</param>
        /// <returns></returns>
        public QuestionnaireModel getQuestionOptionCheckWord(string questionaireinfoId)
        {
            using (DbConnection conn = base.GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                // Returns the short-answer review data for one questionnaire straight from the
                // DAO.
                return questionnaireServiceDAO.getQuestionOptionCheckWord(questionaireinfoId, conn);
            }
        }

        /// <summary>
        /// Function说明：修改顺序号
        /// Createdate：2013-06-20
        /// </summary>
        /// <param name="questionaireinfoId">问卷Id</param>
        /// <returns></returns>
        public void updateQuestionnaireOrderNo(string questionaireinfoId, string orderNo, UserModel userModel)
        {
            using (DbConnection conn = base.GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                using (DbTransaction tran = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    try
                    {
                        // The order number is passed through as a string in a single transactional
                        // update.
                        questionnaireServiceDAO.updateQuestionnaireOrderNo(questionaireinfoId, orderNo, conn);
                        tran.Commit();
                        return;
                    }
                    catch (Exception ex)
                    {
                        tran.Rollback();
                        throw ex;
                    }
                }
            }
        }
    }
}
