/*
 * Records one answer: the option a player picked for a question, identified by QuestionId,
 * OptionId and PlayerId, with audit data. Each record carries one OptionId string, which this
 * class neither splits nor checks.
 */
using System;

namespace RendaDex.Media.Model.DB.WM
{
    /// <summary>
    /// 问卷答案模型
    /// </summary>
	public partial class WmQuestionaireAnswerModel
	{		
        private string id;
        private string questionId;
        private string optionId;
        private string playerId;		
        private string createId;
		/// <summary>
		/// createTime and modifyTime are DateTime, so they start at DateTime.MinValue, not null.
		/// </summary>
		private DateTime createTime;		
        private string modifyId;
		private DateTime modifyTime;

        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        public string QuestionId
        {
            get { return questionId; }
            set { questionId = value; }
        }

        public string OptionId
        {
            get { return optionId; }
            set { optionId = value; }
        }

        public string PlayerId
        {
            get { return playerId; }
            set { playerId = value; }
        }

        public string CreateId
        {
            get { return createId; }
            set { createId = value; }
        }

        public DateTime CreateTime
        {
            get { return createTime; }
            set { createTime = value; }
        }

        public string ModifyId
        {
            get { return modifyId; }
            set { modifyId = value; }
        }

        public DateTime ModifyTime
        {
            get { return modifyTime; }
            set { modifyTime = value; }
        }
	}
}
