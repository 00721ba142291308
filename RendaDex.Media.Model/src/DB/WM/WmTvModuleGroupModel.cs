using System;

namespace RendaDex.Media.Model.DB.WM
{
    public partial class WmTvModuleGroupModel
    {
        /// <summary>
        /// 获取或设置 id
        /// </summary>
        private string id;
        /// <summary>
        /// 获取或设置 name
        /// </summary>
        private string name;
        /// <summary>
        /// 获取或设置 isDefault
        /// </summary>
        private string isDefault;
        /// <summary>
        /// 获取或设置 orderNo
        /// </summary>
        private int orderNo;
        /// <summary>
        /// 获取或设置 createId
        /// </summary>
        private string createId;
        /// <summary>
        /// 获取或设置 createTime
        /// </summary>
        private DateTime createTime;
        /// <summary>
        /// 获取或设置 modifyId
        /// </summary>
        private string modifyId;
        /// <summary>
        /// 获取或设置 modifyTime
        /// </summary>
        private DateTime modifyTime;

        /// <summary>
        /// 获取或设置 id
        /// </summary>       
        public string Id
        {
            // Each property passes straight to its field. No value is checked, so unset strings
            // stay null and unset times stay DateTime.MinValue.
            get { return id; }
            set { id = value; }
        }
        /// <summary>
        /// 获取或设置 name
        /// </summary>       
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        /// <summary>
        /// 获取或设置 isDefault
        /// </summary>       
        public string IsDefault
        {
            // IsDefault is a string, so any text is accepted and flag tests must compare text.
            get { return isDefault; }
            set { isDefault = value; }
        }
        /// <summary>
        /// 获取或设置 orderNo
        /// </summary>       
        public int OrderNo
        {
            // OrderNo is an int here, so it sorts numerically, unlike the string OrderNo on the
            // other group models. A new instance starts at 0.
            get { return orderNo; }
            set { orderNo = value; }
        }
        /// <summary>
        /// 获取或设置 createId
        /// </summary>       
        public string CreateId
        {
            get { return createId; }
            set { createId = value; }
        }
        /// <summary>
        /// 获取或设置 createTime
        /// </summary>       
        public DateTime CreateTime
        {
            get { return createTime; }
            set { createTime = value; }
        }
        /// <summary>
        /// 获取或设置 modifyId
        /// </summary>       
        public string ModifyId
        {
            get { return modifyId; }
            set { modifyId = value; }
        }
        /// <summary>
        /// 获取或设置 modifyTime
        /// </summary>       
        public DateTime ModifyTime
        {
            get { return modifyTime; }
            set { modifyTime = value; }
        }

        /// <summary>
        /// 所属作用域
        /// </summary>
        public string Belong { get; set; }

        /// <summary>
        /// 病区编号
        /// </summary>
        public string WardCode { get; set; }

        /// <summary>
        /// 病区名称
        /// </summary>
        public string WardName { get; set; }
    }
}
