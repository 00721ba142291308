/*
 * Gathers one doctor's code, name, sex, title, type, introduction and media addresses with the
 * department and ward they are listed under. The department and ward each appear as a
 * code-and-name pair held side by side. No member keeps a code in step with its name, so whoever
 * fills the object must set both. Every field is a string that starts as null.
 */
namespace RendaDex.Media.Model.DB.WM.Player
{
    public class DoctorInfo
    {
        private string doctorCode;
        public string DoctorCode
        {
            get { return doctorCode; }
            set { doctorCode = value; }
        }

        private string doctorName;
        public string DoctorName
        {
            get { return doctorName; }
            set { doctorName = value; }
        }

        /// <summary>
        /// Set separately from DeptName; changing one leaves the other untouched.
        /// </summary>
        private string deptCode;
        public string DeptCode
        {
            get { return deptCode; }
            set { deptCode = value; }
        }

        private string deptName;
        public string DeptName
        {
            get { return deptName; }
            set { deptName = value; }
        }

        /// <summary>
        /// Same pairing as the department fields: WardName is not derived from this code.
        /// </summary>
        private string wardCode;
        public string WardCode
        {
            get { return wardCode; }
            set { wardCode = value; }
        }

        private string wardName;
        public string WardName
        {
            get { return wardName; }
            set { wardName = value; }
        }

        private string sex;
        public string Sex
        {
            get { return sex; }
            set { sex = value; }
        }

        private string doctorTitle;
        public string DoctorTitle
        {
            get { return doctorTitle; }
            set { doctorTitle = value; }
        }

        private string doctorType;
        public string DoctorType
        {
            get { return doctorType; }
            set { doctorType = value; }
        }

        private string introduction;
        public string Introduction
        {
            get { return introduction; }
            set { introduction = value; }
        }

        private string imgUrl;
        public string ImgUrl
        {
            get { return imgUrl; }
            set { imgUrl = value; }
        }

        private string videoUrl;
        public string VideoUrl
        {
            get { return videoUrl; }
            set { videoUrl = value; }
        }
    }
}
