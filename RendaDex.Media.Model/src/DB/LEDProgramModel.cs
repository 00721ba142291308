/*
 * Holds one LED playlist with its name, type, creator and modifier, timestamps, category and the
 * playlist content in both XML and JSON text form. Strings start empty and both times start at the
 * local construction time; no code here keeps Xml and Json in step.
 */
using System;

namespace RendaDex.Media.Model.DB
{
    //LED播放列表实体类
    public class LEDProgramModel
    {
        private string id = string.Empty;
        private string name = string.Empty;
        private string type = string.Empty;
        private string createUserId = string.Empty;
        private string modifyUserId = string.Empty;
        /// <summary>
        /// CreateTime and ModifyTime default to the same construction moment, so a new playlist
        /// looks unmodified until ModifyTime is set.
        /// </summary>
        private DateTime createTime = DateTime.Now;
        private DateTime modifyTime = DateTime.Now;
        private string categoryId = string.Empty;
        private string xml = string.Empty;
        private string json = string.Empty;
        //播放列表的分类名称
        private String categoryName = "";

        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        public string Type
        {
            get { return type; }
            set { type = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string CreateUserId
        {
            get { return createUserId; }
            set { createUserId = value; }
        }

        public string ModifyUserId
        {
            get { return modifyUserId; }
            set { modifyUserId = value; }
        }

        public DateTime CreateTime
        {
            get { return createTime; }
            set { createTime = value; }
        }

        public DateTime ModifyTime
        {
            get { return modifyTime; }
            set { modifyTime = value; }
        }

        public string CategoryId
        {
            get { return categoryId; }
            set { categoryId = value; }
        }

        public string Xml
        {
            get { return xml; }
            set { xml = value; }
        }

        public string Json
        {
            get { return json; }
            set { json = value; }
        }

        /// <summary>
        /// CategoryName is carried alongside CategoryId; this class does not look it up, so it
        /// stays empty unless the loader sets it.
        /// </summary>
        public String CategoryName
        {
            get { return categoryName; }
            set { categoryName = value; }
        }
    }
}
