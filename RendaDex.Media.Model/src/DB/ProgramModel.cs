/*
 * Mutable serializable record for a program. Every string field starts as an empty string except
 * State, which starts as "n", the same value as the nested Consts.Type.Normal. CreateTime and
 * ModifyTime take the local clock when the object is built. The properties pass values through
 * with no validation, so callers must keep values such as State in line with Consts.Type
 * themselves.
 */
using System;

namespace RendaDex.Media.Model.DB
{
    [Serializable]
    public class ProgramModel
    {
        /// <summary>
        /// Because every string field has an initializer, a fresh instance never returns null from
        /// a string property; only an explicit null passed to a setter produces one.
        /// </summary>
        private string id = "";
        private string name = "";
        private string state = "n";
        private string bak0 = "";
        private string bak1 = "";
        private string bak2 = "";
        private string bak3 = "";
        private string bak4 = "";
        private string bak5 = "";
        private string bak6 = "";
        private string bak7 = "";
        private string bak8 = "";
        private string bak9 = "";
        private string remark = "";
        /// <summary>
        /// DateTime.Now is evaluated separately for each field at construction, in local time, so
        /// the two stamps can differ by a few ticks. Neither stamp follows later edits unless its
        /// setter is called.
        /// </summary>
        private DateTime createTime = DateTime.Now;
        private DateTime modifyTime = DateTime.Now;
        private string createUserId = "";
        private string modifyUserId = "";
        private string categoryId = "";
        private string xml = string.Empty;
        private string json = string.Empty;
        private string categoryName = "";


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
        /// <summary>
        /// Accepts any string; nothing here checks it against Consts.Type, so a typo such as "N" is
        /// stored as given.
        /// </summary>
        public string State
        {
            get { return state; }
            set { state = value; }
        }
        public string Bak0
        {
            get { return bak0; }
            set { bak0 = value; }
        }
        public string Bak1
        {
            get { return bak1; }
            set { bak1 = value; }
        }
        public string Bak2
        {
            get { return bak2; }
            set { bak2 = value; }
        }
        public string Bak3
        {
            get { return bak3; }
            set { bak3 = value; }
        }
        public string Bak4
        {
            get { return bak4; }
            set { bak4 = value; }
        }
        public string Bak5
        {
            get { return bak5; }
            set { bak5 = value; }
        }
        public string Bak6
        {
            get { return bak6; }
            set { bak6 = value; }
        }
        public string Bak7
        {
            get { return bak7; }
            set { bak7 = value; }
        }
        public string Bak8
        {
            get { return bak8; }
            set { bak8 = value; }
        }
        public string Bak9
        {
            get { return bak9; }
            set { bak9 = value; }
        }
        public string Remark
        {
            get { return remark; }
            set { remark = value; }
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
            set
            {
                json = value;
            }
        }

        public string CategoryName
        {
            get { return categoryName; }
            set { categoryName = value; }
        }

        /// <summary>
        /// String codes for State: "n" is the constructor default, and "l" and "i" are the other
        /// two values. Compare with these constants rather than with literals, because the set in
        /// ProgramSendModel.Consts.Type uses different strings.
        /// </summary>
        public static class Consts
        {
            public static class Type { public const string Normal = "n"; public const string Linked = "l"; public const string Interation = "i"; }
        }
    }
}
