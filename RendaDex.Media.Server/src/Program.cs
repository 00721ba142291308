/*
 * Starts the server process. It validates the configuration and exits with code 1 if the check
 * fails; otherwise it builds one PluginCore, loads the plug-ins, links each plug-in to the core
 * and the core to the list, and then creates the window. Daemon plug-ins start before the TCP and
 * UDP listeners open on the same port. A background thread probes the web service while the
 * message loop runs, and Main returns 0 when the window closes.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using RendaDex.Media.Constant;
using RendaDex.Media.Serialization;
using RendaDex.Media.Server.PluginManager;
using RendaDex.Media.Server.PluginManager.Categories;
using RendaDex.Media.Server.PluginManager.Utilities;

namespace RendaDex.Media.Server
{
    /// <summary>
    /// The media server's start: reads App_Data\ServerConfiguration.xml beside the exe, builds the
    /// plug-in core, loads the plug-ins, shows their consoles and listens on the configured port.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            ServerConfiguration cfg = ServerConfiguration.Current;
            try
            {
                // Only ExSys is caught here, so any other exception from the check ends the
                // process.
                ServerConfiguration.Check(cfg);
            }
            catch (ExSys ex)
            {
                NTrace.LogAppError("Server", ServerConfiguration.CfgPath + ": " + ex.Message);
                Console.Error.WriteLine(ServerConfiguration.CfgPath + ": " + ex.Message);
                return 1;
            }

            PluginCore core = new PluginCore(true);
            List<IPlugin> plugins = PluginLoader.LoadPlugins();
            foreach (IPlugin plugin in plugins)
            {
                plugin.PluginCore = core;
            }
            core.Plugins = plugins;

            MainForm form = new MainForm(cfg, plugins);
            // The core's Plugins and MainForm are both set before the listeners below start taking
            // messages.
            core.MainForm = form;
            form.Output(string.Format("{0} plug-ins loaded from {1}", plugins.Count, AppDomain.CurrentDomain.BaseDirectory));

            foreach (IPlugin plugin in plugins)
            {
                IDaemonPlugin daemon = plugin as IDaemonPlugin;
                if (daemon != null)
                {
                    daemon.Start();
                }
            }

            new TCPServer(core, form).Start(cfg.ListenPort);
            form.Output(string.Format("Listening on TCP {0}:{1}", cfg.IP, cfg.ListenPort));
            new UDPServer(core, form).Start(cfg.ListenPort);
            form.Output(string.Format("Listening on UDP {0}:{1} for the terminals", cfg.IP, cfg.ListenPort));

            // IsBackground lets the process end when the window closes, even while the web request
            // is still pending.
            new Thread(() => CheckWebService(cfg.WebServiceURL, form)) { IsBackground = true }.Start();

            Application.Run(form);
            return 0;
        }

        /// <summary>
        /// Tells in the window and the log whether the web application's DBService.asmx answers;
        /// the server goes on either way.
        /// </summary>
        private static void CheckWebService(string url, MainForm form)
        {
            try
            {
                // Only whether a response arrives matters, and it is disposed at once. An error
                // status or a timeout surfaces as an exception, which is caught below.
                using (WebRequest.Create(url).GetResponse())
                {
                }
                form.Output("Web service " + url + " answers");
            }
            catch (Exception ex)
            {
                NTrace.LogAppError("Server", ex);
                form.Output("Web service " + url + " is not reachable: " + ex.Message);
            }
        }
    }
}
