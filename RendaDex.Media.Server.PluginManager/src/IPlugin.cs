/*
 * Base contract PluginLoader looks for: a friendly name plus a settable link to PluginCore.
 */
using RendaDex.Media.Server.PluginManager.Utilities;

namespace RendaDex.Media.Server.PluginManager
{
    public interface IPlugin
    {
        /// <summary>
        /// 获得友好的名称
        /// </summary>
        string Name { get; }

        PluginCore PluginCore { get; set; }
    }
}
