/*
 * Mutable serializable user record. Every string field starts empty, State starts as "1",
 * CreateTime and ModifyTime take the local clock at construction, and ExpiredTime starts at
 * DateTime.MaxValue. The properties pass values through unchanged, with Bak0 to Bak9 backed by
 * fields that carry an m_ prefix. WardCodeList has no initializer and stays null until a caller
 * assigns it, so code reading it must check for null before looking for "all".
 */
using System.Collections.Generic;
using System;

namespace RendaDex.Media.Model.DB
{
    [Serializable]
    public class UserModel
    {
        private string id = "";
        private string account = "";
        /// <summary>
        /// The setter stores the string exactly as given; this class does not change or check it.
        /// </summary>
        private string password = "";
        private string code = "";
        private string name = "";
        /// <summary>
        /// The default "1" is a string, so comparisons must use "1" and not the integer 1.
        /// </summary>
        private string state = "1";
        /// <summary>
        /// Each stamp calls DateTime.Now separately at construction, in local time, so the two can
        /// differ by a few ticks.
        /// </summary>
        private DateTime createTime = DateTime.Now;
        private DateTime modifyTime = DateTime.Now;
        private string createUserId = "";
        private string modifyUserId = "";
        private string m_bak0 = "";
        private string m_bak1 = "";
        private string m_bak2 = "";
        private string m_bak3 = "";
        private string m_bak4 = "";
        private string m_bak5 = "";
        private string m_bak6 = "";
        private string m_bak7 = "";
        private string m_bak8 = "";
        private string m_bak9 = "";
        private string remark = "";
        /// <summary>
        /// Holds a single group id; GroupUserRefModel separately pairs a UserId with a GroupId.
        /// </summary>
        private string groupId = "";
        /// <summary>
        /// No expiry (the database column is empty) reads as DateTime.MaxValue.
        /// </summary>
        private DateTime expiredTime = DateTime.MaxValue;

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
        public string Password
        {
            get { return password; }
            set { password = value; }
        }
        public string Code
        {
            get { return code; }
            set { code = value; }
        }
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        public string State
        {
            get { return state; }
            set { state = value; }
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
        public string Bak0
        {
            get { return m_bak0; }
            set { m_bak0 = value; }
        }
        public string Bak1
        {
            get { return m_bak1; }
            set { m_bak1 = value; }
        }
        public string Bak2
        {
            get { return m_bak2; }
            set { m_bak2 = value; }
        }
        public string Bak3
        {
            get { return m_bak3; }
            set { m_bak3 = value; }
        }
        public string Bak4
        {
            get { return m_bak4; }
            set { m_bak4 = value; }
        }
        public string Bak5
        {
            get { return m_bak5; }
            set { m_bak5 = value; }
        }
        public string Bak6
        {
            get { return m_bak6; }
            set { m_bak6 = value; }
        }
        public string Bak7
        {
            get { return m_bak7; }
            set { m_bak7 = value; }
        }
        public string Bak8
        {
            get { return m_bak8; }
            set { m_bak8 = value; }
        }
        public string Bak9
        {
            get { return m_bak9; }
            set { m_bak9 = value; }
        }
        public string Remark
        {
            get { return remark; }
            set { remark = value; }
        }
        public string GroupId
        {
            get { return groupId; }
            set { groupId = value; }
        }
        /// <summary>
        /// Comparing the default MaxValue with DateTime.Now reads as not yet expired. Adding time
        /// to it, for example ExpiredTime.AddDays(1), throws ArgumentOutOfRangeException.
        /// </summary>
        public DateTime ExpiredTime
        {
            get { return expiredTime; }
            set { expiredTime = value; }
        }
        /// <summary>
        /// The codes of the wards the user may manage, set at login; "all" first for the whole hospital.
        /// </summary>
        public List<string> WardCodeList { get; set; }
    }
}
