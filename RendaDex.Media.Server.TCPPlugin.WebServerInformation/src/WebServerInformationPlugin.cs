/*
 * Answers a request by building a semicolon-separated key=value string with the web server's
 * protocol, port, data page and download address. It packs that string as message 702 and sends it
 * back on the accepted socket. Every value comes from the server settings on the plugin core, and
 * the incoming data is not read. Any exception is written to output and not rethrown.
 */
using System;
using System.Net.Sockets;

using RendaDex.Media.Localization;
using RendaDex.Media.Serialization;
using RendaDex.Media.Server.TCPPlugin.Base;
using RendaDex.Media.NetWork;

namespace RendaDex.Media.Server.TCPPlugin.WebServerInformation
{
    /// <summary>
    /// 网页服务器信息获取：协议、端口、数据页面、下载地址
    /// </summary>
    public class WebServerInformationPlugin : TCPPluginBase
    {
        #region 构造

        public WebServerInformationPlugin()
        {

        }

        #endregion

        #region 属性

        /// <summary>
        /// 显示名称
        /// </summary>
        override public String Caption
        {
            get
            {
                return LocalizationManager.Get("PluginWebServerInformationCaption");
            }
        }

        public override string Name
        {
            get
            {
                return "WebServerInformation";
            }
        }

        public override int Type
        {
            get
            {
                return 701;
            }
        }

        public override string MessageName
        {
            get
            {
                return "WebServerInformation";
            }
        }
        #endregion

        #region 方法

        public override void Do(Socket accept, byte[] data)
        {
            try
            {
                // Logs the client endpoint before the reply is built.
                Output(accept.RemoteEndPoint.ToString());
                //内网取Cache服务器
                String webDownloadServer = String.Format("{0}:{1}{2}", base.PluginCore.Server.IP,
                    base.PluginCore.Server.WebPort, base.PluginCore.Server.WebPage);
                if (!string.IsNullOrEmpty(base.PluginCore.Server.CacheServerIP))
                {
                    webDownloadServer = String.Format("{0}:{1}{2}", base.PluginCore.Server.CacheServerIP,
                        base.PluginCore.Server.CacheServerPort, base.PluginCore.Server.WebPage);
                }
                String ftpServer = string.Empty;

                // Each field ends with a semicolon, so optional fields can be appended. For
                // example, http, 80 and /d give webProtocol=http;port=80;webDataPage=/d;
                String content = String.Format("webProtocol={0};port={1};webDataPage={2};", base.PluginCore.Server.WebProtocol, 
			      base.PluginCore.Server.WebPort, base.PluginCore.Server.WebPage);
                if (!String.IsNullOrWhiteSpace(webDownloadServer))
                {
                    content += "downloadServer=" + webDownloadServer + ";";
                }
                if (!String.IsNullOrWhiteSpace(ftpServer))
                {
                    content += "ftpServer=" + ftpServer + ";";
                }

                Output(content);
                // The data parameter is reused to hold the packed reply.
                data = MessageHelper.Pack(702, content);

                TCPSafeOperator.Send(accept, data);
            }
            catch (Exception ex)
            { Output(ex.Message); }
        }
        #endregion
    }
}
