/*
 * Answers a time request over TCP: the plugin names itself by caption, name and message type, and
 * Do logs the caller's endpoint, formats the local clock as text, packs it as a ResponseTime
 * message and sends it on the accepted socket. If anything throws, a RefuseRequest message goes
 * back instead and the exception text is logged.
 */
using System;
using RendaDex.Media.NetWork;
using RendaDex.Media.Constant;
using System.Net.Sockets;
using RendaDex.Media.Serialization;
using RendaDex.Media.Localization;

namespace RendaDex.Media.Server.TCPPlugin.RequestTime
{
    public class RequestTimePlugin:RendaDex.Media.Server.TCPPlugin.Base.TCPPluginBase
    {
        #region Properties Definitions

        public override string Caption
        {
            get
            {
                return LocalizationManager.Get("CheckTime"); ;
            }
        }

        public override string Name
        {
            get
            {
                return "RequestTime";
            }
        }

        /// <summary>
        /// Type is the integer value of MessageType.RequestTime, the request this plugin answers.
        /// </summary>
        public override int Type
        {
            get
            {
                return (int)MessageType.RequestTime; ;
            }
        }

        public override string MessageName
        {
            get
            {
                return MessageType.RequestTime.ToString();
            }
        }


        #endregion
        public override void Do(Socket accept, byte[] data)
        {
            try
            {
                this.Output(accept.RemoteEndPoint.ToString());

                DateTime now = DateTime.Now;

                // Time parts are joined by hyphens rather than colons, and the six
                // fractional-second digits follow the bracketed UTC offset.
                String message = now.ToString("yyyy-MM-dd HH-mm-ss [zzz].ffffff"); //测试支持到微秒
                

                byte[] sendData = MessageHelper.Pack((int)MessageType.ResponseTime, message);
                TCPSafeOperator.Send(accept, sendData);
                this.Output("send:" + message);
            }
            catch (Exception ex)
            {
                // The refusal is packed with only a message type and no text.
                TCPSafeOperator.Send(accept, MessageHelper.Pack((int)MessageType.RefuseRequest));
                this.Output(ex.Message);
            }
        }
    }
}
