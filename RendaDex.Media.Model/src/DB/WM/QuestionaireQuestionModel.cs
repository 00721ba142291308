using System.Collections.Generic;

namespace RendaDex.Media.Model.DB.WM
{
    /// <summary>
    /// 问卷问题模型
    /// </summary>
    public partial class  QuestionaireQuestionModel
    {
        /// <summary>
        /// 问题ID
        /// </summary>
        public string questionId { get; set; }
        /// <summary>
        /// 问卷调查ID
        /// </summary>
        public string questionaireId { get; set; }
        /// <summary>
        /// 问题
        /// </summary>
        public string question { get; set; }
        /// <summary>
        /// 是否为多选题,0单选，1多选
        /// </summary>
        public int optionType { get; set; }
        /// <summary>
        /// 回答人数
        /// </summary>
        public int countNumber { get; set; }
        /// <summary>
        /// 问题选项列表
        /// </summary>
        public List<QuestionOptionModel> questionOptions { get; set; }
    }
}
