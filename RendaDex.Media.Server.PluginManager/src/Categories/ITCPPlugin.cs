/*
 * Plugin for one TCP message type; PluginCore keeps these by Type for GetTCPPlugin.
 */
using System;
using System.Net.Sockets;

using RendaDex.Media.Server.PluginManager.Utilities;

namespace RendaDex.Media.Server.PluginManager.Categories
{
    public interface ITCPPlugin:IPlugin
    {
         
        /// <summary>
        /// If two plugins share a Type, the later one in the list wins.
        /// </summary>
        int Type { get;}

        string MessageName { get; }

        void Do(Socket accept, byte[] data);
    }
}
