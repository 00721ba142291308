/*
 * Holds one schedule's header: id, name, creator and modifier with their times, remark, and
 * category id and name. Every string starts empty and both times start at the local construction
 * time, so a new schedule looks created and modified at the same instant.
 */
using System;

namespace RendaDex.Media.Model.DB
{
    [Serializable]//实现可序列化的  特性
    public class SchedulingModel
    {
        private string id = string.Empty;
        private string name = string.Empty;
        private string createUserId = string.Empty;
        private DateTime createTime = DateTime.Now;
        private string modifyUserId = string.Empty;
        private DateTime modifyTime = DateTime.Now;
        private string remark = string.Empty;
        /// <summary>
        /// CategoryName is stored beside CategoryId; nothing here looks it up or keeps the two
        /// consistent.
        /// </summary>
        private string categoryId = string.Empty;
        private string categoryName = string.Empty;

        public string Id
        {
            get { return id; }
            set { id = value; }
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

        public DateTime CreateTime
        {
            get { return createTime; }
            set { createTime = value; }
        }

        public string ModifyUserId
        {
            get { return modifyUserId; }
            set { modifyUserId = value; }
        }

        public DateTime ModifyTime
        {
            get { return modifyTime; }
            set { modifyTime = value; }
        }

        /// <summary>
        /// Remark starts as string.Empty, so it is not null unless null is assigned.
        /// </summary>
        public string Remark
        {
            get { return remark; }
            set { remark = value; }
        }

        public string CategoryId
        {
            get { return categoryId; }
            set { categoryId = value; }
        }

        public string CategoryName
        {
            get { return categoryName; }
            set { categoryName = value; }
        }
    }
}
