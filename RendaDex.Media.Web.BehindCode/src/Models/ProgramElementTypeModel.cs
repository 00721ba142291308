/*
 * Describes one kind of element that can be placed in a program: its id, type, thumbnail, title,
 * supported platform and whether it may be inserted. All strings default to empty, and Visible
 * defaults to false, so a type cannot be inserted until Visible is set.
 */
namespace RendaDex.Media.Web.BehindCode.Models
{    
    public class ProgramElementTypeModel
    {
        private string id=string.Empty;
        /// <summary>
        /// 标识，如singletext
        /// </summary>
        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        private string type = string.Empty;
        /// <summary>
        /// 类型,如singletext
        /// </summary>
        public string Type
        {
            get { return type; }
            set { type = value; }
        }

        private string image = string.Empty;
        /// <summary>
        /// 缩略图
        /// </summary>
        public string Image
        {
            get { return image; }
            set { image = value; }
        }         

        private string title = string.Empty;
        /// <summary>
        /// 标题
        /// </summary>
        public string Title
        {
            get { return title; }
            set { title = value; }
        }

        private string platform = string.Empty;
        /// <summary>
        /// 支持平台
        /// </summary>
        public string Platform
        {
            get { return platform; }
            set { platform = value; }
        }

        private bool visible = false;
        /// <summary>
        /// 能否插入
        /// </summary>
        public bool Visible
        {
            get { return visible; }
            set { visible = value; }
        }
    }
}
