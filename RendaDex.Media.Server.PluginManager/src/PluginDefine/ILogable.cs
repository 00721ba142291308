/*
 * Optional plugin capability: a settable log working directory and a FlushLog call.
 */
using System.Windows.Forms;

namespace RendaDex.Media.Server.PluginManager.PluginDefine
{
    public interface ILogable
    {
        /// <summary>
        /// 获得日志的工作目录
        /// </summary>
        string LogPath { get; set; }

        void FlushLog();
    }
}
