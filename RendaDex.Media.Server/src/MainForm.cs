using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using RendaDex.Media.Constant;
using RendaDex.Media.Serialization;
using RendaDex.Media.Server.PluginManager;
using RendaDex.Media.Server.PluginManager.PluginDefine;

namespace RendaDex.Media.Server
{
    /// <summary>
    /// The main window: one tab for the server's own messages, then one tab per plug-in console.
    /// </summary>
    public class MainForm : Form
    {
        private TextBox console = new TextBox();

        public MainForm(ServerConfiguration cfg, List<IPlugin> plugins)
        {
            Text = string.Format("Media server - {0}:{1}", cfg.IP, cfg.ListenPort);
            Size = new Size(900, 560);

            TabControl tabs = new TabControl();
            tabs.Dock = DockStyle.Fill;

            console.Multiline = true;
            console.ReadOnly = true;
            console.ScrollBars = ScrollBars.Vertical;
            AddTab(tabs, "Server", console);

            foreach (IPlugin plugin in plugins)
            {
                IOutputable output = plugin as IOutputable;
                if (output != null)
                {
                    AddTab(tabs, output.Caption, output.Console);
                }
            }
            Controls.Add(tabs);
        }

        private static void AddTab(TabControl tabs, string caption, Control control)
        {
            TabPage page = new TabPage(caption);
            control.Dock = DockStyle.Fill;
            page.Controls.Add(control);
            tabs.TabPages.Add(page);
            // The handle is made here, on the window's thread, so that a line written from a
            // listener thread goes through BeginInvoke instead of racing this thread.
            IntPtr handle = control.Handle;
        }

        /// <summary>
        /// Writes a line to the server tab and the "Server" log, from any thread.
        /// </summary>
        public void Output(string message)
        {
            NTrace.LogAppMessage("Server", message);
            console.SafeAppendLogLine(message, 100);
        }
    }
}
