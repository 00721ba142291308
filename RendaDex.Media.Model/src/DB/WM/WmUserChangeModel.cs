/*
 * Records a link between an account and a user code, with who created and changed it and when.
 * Each property maps one to one to a private field with no checks.
 */
using System;

namespace RendaDex.Media.Model.DB.WM
{
	public partial class WmUserChangeModel
	{
        private string id;
        private string account;
        /// <summary>
        /// Held next to account as a plain string; nothing here checks that either value is
        /// present.
        /// </summary>
        private string wmUserCode;
        private string createId;
        /// <summary>
        /// DateTime fields start at DateTime.MinValue until set, since they cannot be null.
        /// </summary>
        private DateTime createTime;
        private string modifyId;
        private DateTime modifyTime;

        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        public string Account
        {
            get { return account; }
            set { account = value; }
        }

        public string WmUserCode
        {
            get { return wmUserCode; }
            set { wmUserCode = value; }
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
