/*
 * Logs one change to a questionnaire: which questionnaire, question and option it touched, the
 * content before and after, the version, and who made it and when. FromContent and ToContent hold
 * the old and new text exactly as given.
 */
using System;

namespace RendaDex.Media.Model.DB.WM
{
    /// <summary>
    /// 问卷日志实体
    /// </summary>
    public partial class WmQuestionaireLogModel
    {
        private string id;
        private string questionaireId;
        private string questionId;
        private string optionId;
        private string fromContent;
        private string toContent;
        /// <summary>
        /// An int, so a log entry whose version was never set reads 0.
        /// </summary>
        private int version;
        private string createId;
        /// <summary>
        /// Held as a string rather than a DateTime, so it stores whatever text was supplied and
        /// this class never parses or checks it.
        /// </summary>
        private string createTime;

        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        public string QuestionaireId
        {
            get { return questionaireId; }
            set { questionaireId = value; }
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

        public string FromContent
        {
            get { return fromContent; }
            set { fromContent = value; }
        }

        public string ToContent
        {
            get { return toContent; }
            set { toContent = value; }
        }

        public int Version
        {
            get { return version; }
            set { version = value; }
        }

        public string CreateId
        {
            get { return createId; }
            set { createId = value; }
        }

        public string CreateTime
        {
            get { return createTime; }
            set { createTime = value; }
        }
    }
}
