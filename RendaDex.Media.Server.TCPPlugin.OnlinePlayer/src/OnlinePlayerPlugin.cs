/*
 * Answers a request on an accepted socket with the IDs of the players now online, logging how many
 * there are, and falls back to an error reply if any step throws.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using RendaDex.Media.Localization;
using RendaDex.Media.NetWork;
using RendaDex.Media.Serialization;
using RendaDex.Media.Server.TCPPlugin.Base;

namespace RendaDex.Media.Server.TCPPlugin.OnlinePlayer
{
    public class OnlinePlayerPlugin : TCPPluginBase
    {
        public override string Caption
        {
            get { return LocalizationManager.Get("PluginOnlinePlayerCaption"); }
        }

        public override string Name
        {
            get { return "OnlinePlayer"; }
        }

        public override int Type
        {
            get { return 601; }
        }

        public override string MessageName
        {
            get { return "OnlinePlayer"; }
        }

        public override void Do(Socket accept, byte[] data)
        {
            try
            {
                var olCount = PluginCore.Players.OnlinePlayers.Count();
                Output(string.Format("目前在线终端{0}个",olCount));

                // The incoming request bytes are overwritten here; the reply carries only the
                // player IDs, packed under type 602 rather than this plugin's own Type.
                data = MessageHelper.Pack(602, PluginCore.Players.OnlinePlayers.Select(c => c.ID));

                TCPSafeOperator.Send(accept, data);
            }
            catch (Exception ex)
            {
                // A failure while counting, packing or sending lands here, so the client still
                // gets a bare type-3 packet before the message is logged.
                TCPSafeOperator.Send(accept, MessageHelper.Pack(3));

                Output(ex.Message);
            }
        }
    }
}
