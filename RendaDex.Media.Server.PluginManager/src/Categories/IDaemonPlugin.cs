namespace RendaDex.Media.Server.PluginManager.Categories
{
    /// <summary>
    /// Plugin with an explicit start and stop lifecycle.
    /// </summary>
    public interface IDaemonPlugin:IPlugin
    {
        /// <summary>
        /// 启动服务
        /// </summary>
        void Start();

        /// <summary>
        /// 停止服务
        /// </summary>
        void Stop();
    }
}
