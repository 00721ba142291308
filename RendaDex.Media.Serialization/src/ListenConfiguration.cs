namespace RendaDex.Media.Serialization
{
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "Configuration", IsNullable = false)]
    public class ListenConfiguration : ConfigurationHelper<ListenConfiguration>
    {
        public ListenConfiguration()
        {
            Enable = true;
            // 1024 is the default listen count.
            ListenCount =1024;
            TimeOut = 60;
            // No unit is given here; TimeOut and RoutineTimeout may use different units.
            RoutineTimeout=6000;
            // 1024 * 10 = 10240.
            MaximumMessageLength = 1024 * 10;
        }

        /// <summary>
        /// 获取或设置 监听数量
        /// </summary>
        public int ListenCount { get; set; }

        /// <summary>
        /// 获取或设置 连接超时时间
        /// </summary>
        public int TimeOut { get; set; }

        /// <summary>
        /// 获取或设置 命令报最大长度
        /// </summary>
        public int MaximumMessageLength { get; set; }

        /// <summary>
        /// 获取或设置 后台线程请求超时时间
        /// </summary>
        public int RoutineTimeout { get; set; }

        /// <summary>
        /// 获取或设置 是否启用监听
        /// </summary>
        public bool Enable { get; set; }
    }
}
