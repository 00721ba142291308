/*
 * Holds a department record: code, name, type, order, ward name, and who created and changed it
 * and when. Each public property passes straight through to one private field, so reading back
 * returns exactly what was set, null included.
 */
using System;

namespace RendaDex.Media.Model.DB.WM
{
    public partial class WmDeptModel
    {
        private string id;
        private string deptCode;
        private string deptName;
        private string type;
        /// <summary>
        /// Order kept as text: compared as strings, "10" comes before "9", so numeric ordering
        /// needs a parse first.
        /// </summary>
        private string orderNo;
        private string createId;
        /// <summary>
        /// DateTime is a value type, so this starts at DateTime.MinValue rather than null when no
        /// time is given.
        /// </summary>
        private DateTime createTime;
        private string modifyId;
        private DateTime modifyTime;
        private string wardName;

        public string Id
        {
            get { return id; }
            set { id = value; }
        }


        public string DeptCode
        {
            get { return deptCode; }
            set { deptCode = value; }
        }


        public string DeptName
        {
            get { return deptName; }
            set { deptName = value; }
        }

        public string Type
        {
            get { return type; }
            set { type = value; }
        }

        public string OrderNo
        {
            get { return orderNo; }
            set { orderNo = value; }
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

        public string WardName
        {
            get { return wardName; }
            set { wardName = value; }
        }
    }
}
