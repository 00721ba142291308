using System;

namespace RendaDex.Media.Model.File
{
    /// <summary>
    /// 日志公共模型
    /// </summary>
    public class ActionLogModel
    {


        /// <summary>
        /// Consts.LogType holds the string values stored in Type. Readers match on these exact
        /// strings, so changing a value splits old logs from new ones.
        /// </summary>
        public static class Consts
        {
            public static class LogType
            {
                /// <summary>
                /// 节目日志
                /// </summary>
                public const string ProgramLog = "programLog";

                /// <summary>
                /// 播放器日志
                /// </summary>
                public const string PlayerLog = "playerLog";

                /// <summary>
                /// 发布日志
                /// </summary>
                public const string SendLog = "sendLog";

                /// <summary>
                /// 审核日志
                /// </summary>
                public const string CheckLog = "checkLog";

                /// <summary>
                /// 资源日志
                /// </summary>
                public const string ResourceLog = "resourceLog";

                /// <summary>
                /// 设备分组日志
                /// </summary>
                public const string GroupLog = "groupLog";

                /// <summary>
                /// 角色日志
                /// </summary>
                public const string RoleLog = "roleLog";

                /// <summary>
                /// 用户日志
                /// </summary>
                public const string UserLog = "userLog";

                /// <summary>
                /// 广告列表日志
                /// </summary>
                public const string AdListLog = "adListLog";

                /// <summary>
                /// 广告日志
                /// </summary>
                public const string AdLog = "adLog";

                /// <summary>
                /// 天气日志
                /// </summary>
                public const string WeatherLog = "weatherLog";

                /// <summary>
                /// 分类日志
                /// </summary>
                public const string CategoryLog = "categoryLog";

                /// <summary>
                /// 登录日志
                /// </summary>
                public const string LoginLog = "loginLog";
                public const string LoginLogFalse = "loginLogFalse";
                public const string LoginLogActiveSession = "loginLogActiveSession";

                /// <summary>
                /// IP策略表日志
                /// </summary>
                public const string SchedulingLog = "schedulingLog";
                /// <summary>
                /// LED控制器日志
                /// </summary>
                public const string LEDLog = "ledlog";
                /// <summary>
                /// LED控制器任务日志
                /// </summary>
                public const string LEDProgramLog = "ledprogramlog";
                /// <summary>
                /// LED控制器资源模板日志
                /// </summary>
                public const string ResourceRecipeLog = "resourcerecipelog";

                /// <summary>
                /// (新,未使用)时间节点日志
                /// </summary>
                public const string TimerShaftLog = "timerShaftLog";

                /// <summary>
                /// 同步分组 日志
                /// </summary>
                public const string SycGroupLog = "sycGroupLog";
            }
        }

        // PROPERTY: 编号
        public string Id { get; set; }

        // PROPERTY: 日志类型
        public string Type { get; set; }

        // PROPERTY: 登录用户
        public string Account { get; set; }

        // PROPERTY: 登录用户姓名
        public string UserName { get; set; }

        // PROPERTY: 登录IP
        public string Ip { get; set; }

        // PROPERTY: 具体操作
        public string Actions { get; set; }

        /// <summary>
        /// 操作时间
        /// </summary>
        public DateTime Time { get; set; }

    }
    
 
    
    
    /// <summary>
    /// 登录日志记录内容对象
    /// </summary>
    public class LoginLogModel : ActionLogModel
    {
        // FIELD: 登陆成功
        private bool success = false;
        // PROPERTY: 登陆成功
        public bool Success
        {
            // Success starts false, so a login record counts as failed until it is set.
            get { return success; }
            set { success = value; }
        }
        // FIELD: 错误原因

        private string reason = string.Empty;
        // PROPERTY: 错误原因
        public string Reason
        {
            // Reason starts empty; the property comment marks it as the error cause.
            get { return reason; }
            set { reason = value; }
        }
    }
}
