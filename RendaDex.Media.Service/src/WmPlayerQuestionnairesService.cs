/*
 * Serves questionnaires to player terminals and records their answers. Reading a questionnaire
 * happens in stages: the header is loaded, then its questions, then their options. Each DAO call
 * takes and returns the Questionnaire object, and a later stage is skipped when an earlier one
 * finds nothing. Submitting runs in one RepeatableRead transaction. It checks that the
 * questionnaire is published, writes one row per option under a shared batch ID with the
 * terminal's ward codes, then updates the answer count once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RendaDex.Media.Model.DB.WM.Player;
using RendaDex.Media.IDAO;
using System.Data.Common;
using System.Data;

namespace RendaDex.Media.Service
{
    /// <summary>
    /// 问卷服务
    /// </summary>
    public class WmPlayerQuestionnairesService : BaseService
    {
        #region 内部变量
        /// <summary>
        /// 问卷接口DAO
        /// </summary>
        private IWmPlayerQuestionnairesDAO wmPlayerQuestionnairesDAO;
        /// <summary>
        /// 播放器DAO
        /// </summary>
        private IPlayerDAO playerDAO;
        /// <summary>
        /// 病区DAO
        /// </summary>
        private IWmAreaDAO wmAreaDAO;
        /// <summary>
        /// 后台问卷接口DAO
        /// </summary>
        private IQuestionnaireServiceDAO questionnaireServiceDAO;
        #endregion

        #region 构造函数
        /// <summary>
        /// 初始化问卷服务
        /// </summary>
        public WmPlayerQuestionnairesService()
        {
            wmPlayerQuestionnairesDAO = (IWmPlayerQuestionnairesDAO)GetDAO("WmPlayerQuestionnairesDAO");
            playerDAO = (IPlayerDAO)GetDAO("PlayerDAO");
            // The as-cast leaves this null instead of throwing when GetDAO returns another type.
            wmAreaDAO = GetDAO("WmAreaDAO") as IWmAreaDAO;
            questionnaireServiceDAO = (IQuestionnaireServiceDAO)GetDAO("QuestionnaireServiceDAO");
        }
        #endregion

        #region 共用部分
        /// <summary>
        /// 获取当前病区问卷列表
        /// </summary>
        /// <param name="deviceId">终端ID</param>
        /// <returns>病房问卷列表</returns>
        public List<Questionnaire> getQuestionnaireList(string deviceId)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                return wmPlayerQuestionnairesDAO.getQuestionnaireList(connection, deviceId);
            }
        }

        /// <summary>
        /// 获取问卷详情
        /// </summary>
        /// <param name="questionnaireId">问卷Id</param>
        /// <param name="deviceId">终端Id</param>
        /// <returns>病房问卷详情</returns>
        public Questionnaire GetInterfaceQuestionnaire(string questionnaireId, string deviceId)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                Questionnaire interfaceQuestionnaire = wmPlayerQuestionnairesDAO.getInterfaceQuestionnaire(connection, questionnaireId, deviceId);
                // Questions are loaded only for a found questionnaire with a non-empty Id.
                // Otherwise the DAO result, possibly null, is returned as is.
                if (interfaceQuestionnaire != null && !String.IsNullOrEmpty(interfaceQuestionnaire.Id))
                {
                    interfaceQuestionnaire = wmPlayerQuestionnairesDAO.getQuesion(connection, interfaceQuestionnaire);
                    List<QuestionModel> queList = interfaceQuestionnaire.QuestionList;
                    // Options are fetched only when at least one question was loaded.
                    if (queList != null && queList.Count != 0)
                    {
                        interfaceQuestionnaire = wmPlayerQuestionnairesDAO.getQuestionOption(connection, interfaceQuestionnaire);
                    }
                }
                return interfaceQuestionnaire;
            }
        }

        /// <summary>
        /// 提交答案
        /// </summary>
        /// <param name="optionIdList">选项Id列表</param>
        /// <param name="deviceId">终端Id</param>
        /// <returns>提交答案是否成功</returns>
        public bool setInterfaceAnswer(List<String> optionIdList, string deviceId)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                using (DbTransaction tran = connection.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    try
                    {
                        // One GUID in "D" form (36 characters with hyphens) marks every row of
                        // this submission as one batch.
                        string batch = Guid.NewGuid().ToString("D");
                        // Ward codes are read once and reused for each option.
                        List<string> wardCodeList = wmAreaDAO.GetWardCodeByPlayer(deviceId, connection);
                        int index = 0;
                        foreach (string optionId in optionIdList)
                        {
                            index++;
                            // Only the first option's questionnaire is checked. A failure throws
                            // before any row is written and is rolled back below.
                            if (index == 1)
                            {
                                if (!wmPlayerQuestionnairesDAO.checkQuestionnaireStateByOptionId(connection, optionId))
                                {
                                    throw new Exception("问卷当前不是发布状态，无法提交答案");
                                }
                            }
                            if (wardCodeList != null && wardCodeList.Count > 0)
                            {
                                // Codes are joined with commas, so ["W1","W2"] becomes "W1,W2"; a
                                // terminal with no ward code gets null instead.
                                wmPlayerQuestionnairesDAO.setInterfaceAnswer(connection, String.Join(",", wardCodeList.ToArray()), deviceId, optionId, batch);
                            }
                            else
                            {
                                wmPlayerQuestionnairesDAO.setInterfaceAnswer(connection, null, deviceId, optionId, batch);
                            }
                        }
                        // The count is updated once per submission through the first option. An
                        // empty list writes nothing and skips the check, yet still commits and
                        // returns true.
                        if (optionIdList.Count > 0)
                        {
                            questionnaireServiceDAO.updateQuestionaireAnswerCount(optionIdList[0], connection);
                        }
                        tran.Commit();
                        return true;
                    }
                    catch (Exception ex)
                    {
                        // The rollback undoes every answer row written so far before the exception
                        // is thrown on.
                        tran.Rollback();
                        throw ex;
                    }
                }

            }
        }


        /// <summary>
        /// Writes the answers (the option chosen for each question) as setInterfaceAnswer does.
        /// </summary>
        public bool setInterfaceAnswer2(List<AnswerModel> answerList, string deviceId)
        {
            // Only each answer's OptionId is kept, so this follows the same path and rules as
            // setInterfaceAnswer; answerList must not be null.
            return setInterfaceAnswer(answerList.Select(a => a.OptionId).ToList(), deviceId);
        }

        #endregion
    }
}
