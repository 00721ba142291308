using System.Collections.Generic;

namespace RendaDex.Media.Model.DB.WM
{
    /// <summary>
    /// 问卷模型
    /// </summary>
    public partial class QuestionaireModel
    {
       /// <summary>
       /// 问卷调查ID
       /// </summary>
        public string questionaireId { get; set; }
        /// <summary>
        /// 问卷调查名称
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// 调查开始提示语
        /// </summary>
        public string startWord { get; set; }
        /// <summary>
        /// 结束提示语
        /// </summary>
        public string endWord { get; set; }
        /// <summary>
        /// 问卷的问题列表
        /// </summary>
        public List<QuestionaireQuestionModel> questionaireQuestions { get; set; }
        /// <summary>
        /// 版本
        /// </summary>
        public int version { get; set; }
        /// <summary>
        /// 状态
        /// </summary>
        public int state { get; set; }

        /// <summary>
        /// 审核状态 0 未审核 1审核中 2审核通过 -1 表示审核未通过
        /// </summary>
        public int check_state { get; set; }

    }
}
