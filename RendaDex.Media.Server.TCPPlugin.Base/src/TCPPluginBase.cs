/*
 * Abstract base for TCP plugins: subclasses supply the identity properties and handle incoming
 * socket data in Do. The base keeps a plugin core and log path that outside code sets, plus a
 * read-only multiline text box that Output appends to, FlushLog clears and Console exposes for
 * display.
 */
using RendaDex.Media.Constant;
using NLog;
using System;
using System.Net.Sockets;
using System.Windows.Forms;
using RendaDex.Media.Server.PluginManager;
using RendaDex.Media.Server.PluginManager.Categories;
using RendaDex.Media.Server.PluginManager.PluginDefine;
using RendaDex.Media.Server.PluginManager.Utilities;

namespace RendaDex.Media.Server.TCPPlugin.Base
{
    public abstract class TCPPluginBase : ITCPPlugin, IPlugin, ILogable, IOutputable
    {
        private PluginCore pluginCore;
        private string logPath;
        public abstract string Caption { get; }
        public abstract string Name { get; }
        public abstract int Type { get; }
        public abstract string MessageName { get; }

        /// <summary>
        /// Each subclass decides how to act on the accepted socket and the bytes passed with it.
        /// </summary>
        public abstract void Do(Socket accept, byte[] data);

        private TextBox textBox = new TextBox();

        public TCPPluginBase()
        {
            // Read-only keeps users from editing the log, and vertical scrolling keeps long output
            // reachable.
            textBox.Multiline = true;
            textBox.ReadOnly = true;
            textBox.ScrollBars = ScrollBars.Vertical;
        }

        public PluginCore PluginCore
        {
            get { return pluginCore; }
            set { pluginCore = value; }
        }

        public string LogPath
        {
            get
            {
                return logPath;
            }
            set
            {
                logPath = value;
            }
        }

        public Control Console
        {
            get
            {
                return textBox;
            }
        }

        public void FlushLog()
        {
            textBox.Clear();
        }

        protected void Output(string message)
        {
            textBox.SafeAppendLogLine(message, 100);
        }

        /// <summary>
        /// GetCurrentClassLogger names this logger after TCPPluginBase, so every subclass shares it
        /// under that name.
        /// </summary>
        public static ILogger Log = LogManager.GetCurrentClassLogger();
    }
}
