/*
 * Holds one news feed entry as a numeric id, a name, a content string and an update time, with no
 * logic beyond get and set.
 */
using System;

namespace RendaDex.Media.Model.SecondaryDB
{
    public class RssModel
    {
        /// <summary>
        /// Unlike the string ids in the sibling models, this id is an int that defaults to 0.
        /// </summary>
        private int rssID = 0;
        private string rssName = string.Empty;
        private string rssValue = string.Empty;
        /// <summary>
        /// Defaults to construction time, so an entry not given a time appears just updated.
        /// </summary>
        private DateTime updateTime = DateTime.Now;

        public int RssID
        {
            get
            {
                return rssID;
            }
            set
            {
                rssID = value;
            }
        }

        /// <summary>
        /// 新闻名称
        /// </summary>
        public string RssName
        {
            get
            {
                return rssName;
            }
            set
            {
                rssName = value;
            }
        }

        /// <summary>
        /// 新闻内容
        /// </summary>
        public string RssValue
        {
            get
            {
                return rssValue;
            }
            set
            {
                rssValue = value;
            }
        }
        /// <summary>
        /// 更新时间
        /// </summary>
        public DateTime UpdateTime
        {
            get
            {
                return updateTime;
            }
            set
            {
                updateTime = value;
            }
        }
    }
}
