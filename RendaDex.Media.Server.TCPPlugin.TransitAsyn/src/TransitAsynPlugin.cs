/*
 * Handles message type 304 from a client. It decodes the body as a TransitRequestModel, replies at
 * once, and hands the request to TransitAsynEx to forward to the server's own listening port, so
 * the client does not wait for the forward. It also supplies a menu and a read-only text box; the
 * client address and status lines are appended to the box, and the flush menu item clears it.
 * PluginCore must be set before Do runs, since Do reads the listening port through it.
 */
using System;
using System.Net.Sockets;
using System.Windows.Forms;
using RendaDex.Media.Server.PluginManager.Categories;
using RendaDex.Media.Server.PluginManager.Utilities;
using RendaDex.Media.Server.PluginManager.PluginDefine;
using RendaDex.Media.Model.NetWork;
using RendaDex.Media.Serialization;
using RendaDex.Media.NetWork;
using RendaDex.Media.Localization;
using RendaDex.Media.Constant;

namespace RendaDex.Media.Server.TCPPlugin.TransitAsyn
{
    public class TransitAsynPlugin : ITCPPlugin, IOutputable
    {
        private delegate void OutputHandler(string message, bool saveAll);

        #region 变量
        private PluginCore pluginCore;
        private string logPath;    /// 日志路径
        /// <summary>
        /// Read-only multiline log view, returned by Console and cleared by FlushLog.
        /// </summary>
        private TextBox textBox = new TextBox();    /// 文本框

        /// 插件菜单
        private ToolStripMenuItem menuMain;
        private ToolStripMenuItem menuFlushLog;

        int max_Count = 1000;
        #endregion

        #region 构造函数
        public TransitAsynPlugin()
        {
            textBox.Multiline = true;
            textBox.ReadOnly = true;
            textBox.ScrollBars = ScrollBars.Vertical;

            menuMain = new ToolStripMenuItem();
            // The caption is read from LocalizationManager once, at construction; the (&B) suffix
            // makes B the menu's access key.
            menuMain.Text = this.Caption + @"(&B)";/// 声明插件菜单

            menuFlushLog = new ToolStripMenuItem();
            menuFlushLog.Text = LocalizationManager.Get("FlushLog") + @"(&F)";       /// 日志刷新菜单
            menuFlushLog.Click += new EventHandler(menuFlushLog_Click);

            menuMain.DropDownItems.Add(menuFlushLog);

        }
        #endregion


        #region 插件属性
        public int Type
        {
            // Message type this plugin answers; its replies use 305 for accepted, 7 for an
            // undecodable body and 3 for an exception.
            get { return 304; }
        }

        public string MessageName
        {
            get { return "RequestTransitAsyn"; }
        }
        #endregion

        #region 插件方法
        public void Do(Socket accept, byte[] data)
        {
            try
            {
                NTrace.LogAppMessage("Server", "1234556=======>1");
                String ip = accept.RemoteEndPoint.ToString();
                this.Output(ip);

                NTrace.LogAppMessage("Server", "1234556=======>2");
                TransitRequestModel item = MessageHelper.Unpack<TransitRequestModel>(data);
                // A body that does not decode is answered with 7 and never queued.
                if (item == null)
                {
                    NTrace.LogAppMessage("Server", "1234556=======>4");
                    TCPSafeOperator.Send(accept, MessageHelper.Pack(7));
                    this.Output(ip + " " + LocalizationManager.Get("ParseFialure"));
                    return;
                }
                NTrace.LogAppMessage("Server", "1234556=======>3");
                this.Output("+TransitType=" + item.TransitType + "to=" + item.To);

                // The 305 acknowledgement goes out before queuing, so the client hears acceptance
                // even if TransitAsynEx later drops the request because its queue is full or
                // forwarding fails.
                data = MessageHelper.Pack(305);
                TCPSafeOperator.Send(accept, data);

                NTrace.LogAppMessage("Server", "1234556=======>5");
                // Passing the server's own listen port means the request comes back into this
                // server over loopback as message 301.
                TransitAsynEx.Start(this.pluginCore.Server.ListenPort, item);
            }
            catch (Exception ex)
            {
                NTrace.LogAppError("Server", ex);
                // Any exception, including a failed send of 305, is answered with 3; if this send
                // throws too, the exception leaves Do.
                TCPSafeOperator.Send(accept, MessageHelper.Pack(3));
                this.Output(ex.Message);
            }
        }

        public PluginCore PluginCore
        {
            get
            {
                return pluginCore;
            }
            set
            {
                pluginCore = value;
            }
        }

        public string Name
        {
            get
            {
                return "RequestTransitAsyn";
            }
        }

        public string LogPath
        {
            get
            {
                return this.logPath;
            }
            set
            {
                this.logPath = value;
            }
        }


        /// <summary>
        /// Clears only the on-screen text; logPath is left as it is.
        /// </summary>
        public void FlushLog()
        {
            textBox.Clear();
        }

        public ToolStripMenuItem Menu
        {
            get { return menuMain; }
        }

        #region 事件
        private void menuFlushLog_Click(object sender, EventArgs e)
        {
            this.FlushLog();
        }
        #endregion 事件

        #endregion 插件方法

        #region IOutputable

        public Control Console
        {
            get { return this.textBox; }
        }

        public string Caption
        {
            get { return LocalizationManager.Get("TransitAsyn"); }
        }


        #endregion

        private void Output(string message)
        {

            // Every status line from Do reaches the text box through this call.
            MethodExt.SafeAppendLogLine(textBox, message, 100);
        }

    }
}
