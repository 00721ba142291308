/*
 * Holds a doctor's profile: identity codes, the department and ward they belong to by code and
 * name, title and type, sex, introduction, specialties, picture and video resources, display and
 * enable flags, order, and audit data. Every property passes straight through to its own private
 * field with no checks, so the class does no formatting or validation and returns null for
 * anything never set.
 */
using System;

namespace RendaDex.Media.Model.DB.WM
{
    /// <summary>
    /// 医生管理
    /// </summary>
	public partial class WmDoctorInfoModel
	{
        private string id;
        private string doctorName;
        /// <summary>
        /// path and pictureName sit beside iconResourceId, so a picture can be referred to both by
        /// location and by resource id; nothing in this class keeps them in agreement.
        /// </summary>
        private string path;
        private string pictureName;
        private string doctorCode;
        /// <summary>
        /// Codes and the matching names below are stored separately, so changing deptCode or
        /// wardCode leaves deptName and wardName as they were.
        /// </summary>
        private string deptCode;
        private string wardCode;
        private string deptName;
        private string wardName;
        private string doctorType;
        private string sex;
        private string introduction;
        private string goodAt;
        private string iconResourceId;
        private string videoResourceId;
        /// <summary>
        /// isDisplay and enable are strings, so these flags are compared as text, and null means
        /// never set rather than false.
        /// </summary>
        private string isDisplay;
        /// <summary>
        /// Sort order is text, so "10" sorts before "9" unless it is parsed to a number first.
        /// </summary>
        private string orderNo;
        private string enable;
        private string createId;
        /// <summary>
        /// Value-type times start at DateTime.MinValue, so an unset createTime or modifyTime is
        /// never null.
        /// </summary>
        private DateTime createTime;
        private string modifyId;
        private string doctorTitle;
        private DateTime modifyTime;

        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        public string DoctorName
        {
            get { return doctorName; }
            set { doctorName = value; }
        }

        public string Path
        {
            get { return path; }
            set { path = value; }
        }

        public string PictureName
        {
            get { return pictureName; }
            set { pictureName = value; }
        }

        public string DoctorCode
        {
            get { return doctorCode; }
            set { doctorCode = value; }
        }

        public string DeptCode
        {
            get { return deptCode; }
            set { deptCode = value; }
        }

        public string WardCode
        {
            get { return wardCode; }
            set { wardCode = value; }
        }

        public string DeptName
        {
            get { return deptName; }
            set { deptName = value; }
        }

        public string WardName
        {
            get { return wardName; }
            set { wardName = value; }
        }

        public string DoctorType
        {
            get { return doctorType; }
            set { doctorType = value; }
        }

        public string Sex
        {
            get { return sex; }
            set { sex = value; }
        }

        public string Introduction
        {
            get { return introduction; }
            set { introduction = value; }
        }

        public string GoodAt
        {
            get { return goodAt; }
            set { goodAt = value; }
        }

        public string IconResourceId
        {
            get { return iconResourceId; }
            set { iconResourceId = value; }
        }

        public string VideoResourceId
        {
            get { return videoResourceId; }
            set { videoResourceId = value; }
        }

        public string IsDisplay
        {
            get { return isDisplay; }
            set { isDisplay = value; }
        }

        public string OrderNo
        {
            get { return orderNo; }
            set { orderNo = value; }
        }

        public string Enable
        {
            get { return enable; }
            set { enable = value; }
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

        public string DoctorTitle
        {
            get { return doctorTitle; }
            set { doctorTitle = value; }
        }

        public DateTime ModifyTime
        {
            get { return modifyTime; }
            set { modifyTime = value; }
        }
	}
}
