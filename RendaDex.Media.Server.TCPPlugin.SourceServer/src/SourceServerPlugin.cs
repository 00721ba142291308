/*
 * Handles message type 703 by replying with the web server's address, built from the server's IP,
 * web port and page and packed as message 704. If building or sending it throws, the client gets
 * message 3 instead and the exception's message goes to the output.
 */
using System;
using System.Net.Sockets;

using RendaDex.Media.Localization;
using RendaDex.Media.Serialization;
using RendaDex.Media.Server.TCPPlugin.Base;
using RendaDex.Media.NetWork;

namespace RendaDex.Media.Server.TCPPlugin.SourceServer
{
    /// <summary>
    /// 原文件服务地址：the web server whose downloadFile responder lists the source files
    /// (host:port and data page, e.g. 10.77.0.2:6101/sw.aspx), sent as 704.
    /// </summary>
    public class SourceServerPlugin : TCPPluginBase
    {
        public override string Caption
        {
            get { return LocalizationManager.Get("PluginSourceServerCaption"); }
        }

        public override string Name
        {
            get { return "SourceServer"; }
        }

        public override int Type
        {
            get { return 703; }
        }

        public override string MessageName
        {
            get { return "SourceServer"; }
        }

        public override void Do(Socket accept, byte[] data)
        {
            try
            {
                // WebPage is appended straight after the port with no separator, so any slash
                // before the page has to come from WebPage itself.
                String address = String.Format("{0}:{1}{2}", PluginCore.Server.IP, PluginCore.Server.WebPort, PluginCore.Server.WebPage);
                Output(accept.RemoteEndPoint + " " + address);
                TCPSafeOperator.Send(accept, MessageHelper.Pack(704, address));
            }
            catch (Exception ex)
            {
                TCPSafeOperator.Send(accept, MessageHelper.Pack(3));
                Output(ex.Message);
            }
        }
    }
}
