namespace RendaDex.Media.Model.DB.WM
{
    /// <summary>
    /// 问题选项模型
    /// </summary>
    public partial class QuestionOptionModel
    {
        /// <summary>
        /// number defaults to 0 and holds the count for this option, while questionOption holds the
        /// option's text.
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// 问题ID
        /// </summary>
        public string questionId { get; set; }
        /// <summary>
        /// 问题选项
        /// </summary>
        public string questionOption { get; set; }
        /// <summary>
        /// 总数
        /// </summary>
        public int number { get; set; }
    }
}
