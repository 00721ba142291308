/*
 * Delegate types for ConnectionSet's events, plus string constants naming server settings such as
 * ports, the resource server's web and FTP details and the master address.
 */
using System.Collections.Generic;
using System.Net.Sockets;

namespace RendaDex.Media.Server.PluginManager.Utilities
{
    /// <summary>
    /// Gets the keys that one cleanup scan removed; the list can be empty.
    /// </summary>
    public delegate void ConnectionCleanHandler(List<string> keys);

    public delegate void ConnectionRemoveHandler(string key);

    /// <summary>
    /// ConnectionSet raises this only when Add sees a key that is not already stored.
    /// </summary>
    public delegate void ConnnectionAddHandler(string key);

    public static class VariableNames
    {
        public const string MAIN_PORT = "MainPort";
        public const string WEB_PORT = "WebPort";
        public const string WEB_DATA_PAGE = "WebDataPage";
        public const string SOURCE_SERVER_ENABLE = "SourceServerEnable";//资源服务器启用
        public const string SOURCE_SERVER_IP = "SourceServerIp";//资源服务器IP
        public const string SOURCE_SERVER_WEBPORT = "SourceServerWebPort";//资源服务器WEB端口
        public const string SOURCE_SERVER_WEBPAGE = "SourceServerWebPage";//资源服务器WEB应用路径
        public const string SOURCE_SERVER_FTPPORT = "SourceServerFtpPort";//资源服务器ftp端口
        public const string SOURCE_SERVER_FTPUSER = "SourceServerFtpUser";//资源服务器ftp用户
        public const string SOURCE_SERVER_FTPPWD = "SourceServerFtpPsw";//资源服务器ftp密码
        public const string MASTER_IP = "MasterIP";
        public const string MASTER_PORT = "MasterPort";
    }
}
