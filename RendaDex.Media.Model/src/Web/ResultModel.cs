/*
 * Wraps a reply for the web side: a message text, a success flag and a data payload. Obj is a
 * string, so structured data must be turned into text before it is placed here.
 */
namespace RendaDex.Media.Model.Web
{
    /// <summary>
    /// 反回消息对象
    /// </summary>
    public class ResultModel
    {
        private string text;
        /// <summary>
        /// 返回文本内容
        /// </summary>
        public string Text
        {
            get { return text; }
            set { text = value; }
        }
        //false表示失败， true表示成功
        private bool flag;
        /// <summary>
        /// 反回标志位，true表示成功，false表示失败
        /// </summary>
        public bool Flag
        {
            // A new instance reports false until Flag is set, so a result never marked reads as
            // failure.
            get { return flag; }
            set { flag = value; }
        }
        private string obj;
        /// <summary>
        /// 返回数据对象
        /// </summary>
        public string Obj
        {
            get { return obj; }
            set { obj = value; }
        }

    }
}
