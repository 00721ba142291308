using System;

namespace RendaDex.Media.Model.DB.WM
{
    /// <summary>
    /// 模块设置
    /// </summary>
    public partial class WmTvModuleModel
    {
        /// <summary>
        /// 获取或设置 id
        /// </summary>
        private string id;
        /// <summary>
        /// 获取或设置 moduleCode
        /// </summary>
        private string moduleCode;
        /// <summary>
        /// 获取或设置 moduleName
        /// </summary>
        private string moduleName;
        /// <summary>
        /// 获取或设置 moduleValue
        /// </summary>
        private string moduleValue;
        /// <summary>
        /// 获取或设置 moduleIcon
        /// </summary>
        private string moduleIcon;
        /// <summary>
        /// 获取或设置 enable
        /// </summary>
        private int enable;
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
            // Module settings for the TV side. Properties pass straight to their fields without
            // checks, so unset strings stay null and unset times stay DateTime.MinValue.
            get { return id; }
            set { id = value; }
        }
        /// <summary>
        /// 获取或设置 moduleCode
        /// </summary>       
        public string ModuleCode
        {
            get { return moduleCode; }
            set { moduleCode = value; }
        }
        /// <summary>
        /// 获取或设置 moduleName
        /// </summary>       
        public string ModuleName
        {
            get { return moduleName; }
            set { moduleName = value; }
        }
        /// <summary>
        /// 获取或设置 moduleValue
        /// </summary>       
        public string ModuleValue
        {
            // ModuleValue is free text, and nothing here ties its format to ModuleCode.
            get { return moduleValue; }
            set { moduleValue = value; }
        }
        /// <summary>
        /// 获取或设置 moduleIcon
        /// </summary>       
        public string ModuleIcon
        {
            get { return moduleIcon; }
            set { moduleIcon = value; }
        }
        /// <summary>
        /// 获取或设置 enable
        /// </summary>       
        public int Enable
        {
            // Enable is an int here, while ModuleInfoModel keeps Enable as a string. A new
            // instance starts at 0, so set it explicitly when another value is meant.
            get { return enable; }
            set { enable = value; }
        }
        /// <summary>
        /// 获取或设置 orderNo
        /// </summary>       
        public int OrderNo
        {
            // OrderNo is numeric, so 9 sorts before 10. It defaults to 0 until set.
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
    }
}
