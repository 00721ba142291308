/*
 * Shared hub that plugins and media tasks reference. It owns the expiring stores for UDP
 * endpoints, TCP sockets and terminal answers, the message pool of queued transits, a players pool
 * and a lazily built DB web-service client, and it indexes TCP plugins by message type. The
 * constructor reads ScanInterval and the web settings from the current ServerConfiguration and
 * starts a background dispatcher that drains the pool to terminals over Udp. It also starts the
 * message and task centres, with three monitors subscribed. Terminals are looked up by id in
 * UdpSet, with PlayerServerSet as a fallback to a server's entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using RendaDex.Media.Server.PluginManager.Categories;
using RendaDex.Media.Serialization;
using System.Net;
using System.Net.Sockets;
using NLog;
using System.Windows.Forms;
using System.Timers;
using RendaDex.Media.Server.PluginManager.Memory;
using DBServiceClient.DBClient;
using RendaDex.Media.Model;
using System.Web;
using RendaDex.Media.Model.NetWork;

namespace RendaDex.Media.Server.PluginManager.Utilities
{
    public class PluginCore
    {
        /// <summary>
        /// Filled with WebProtocol, WebIP4Server and WebPort in that order. The result only feeds
        /// the players pool, while DB takes Server.WebServiceURL instead.
        /// </summary>
        private const string DBServiceURL = "{0}://{1}:{2}/Services/DBService.asmx";

        public bool LogEnable { get; set; }

        public ConnectionSet<IPEndPoint> UdpSet { get { return udpSet; } }
        public ConnectionSet<System.Net.Sockets.Socket> TcpSet { get { return tcpSet; } }
        public MessagePool MessagePool { get { return messagePool; } }

        /// <summary>
        /// The server's UDP socket on ListenPort, set by the server's start: the terminals' heartbeats
        /// come in on it and the transits go out on it to them.
        /// </summary>
        public UdpClient Udp { get; set; }

        /// <summary>
        /// The terminals' answers (their 302 datagrams) by device id and transit type
        /// ("deviceId/type"), until the transit waiting for them takes them.
        /// </summary>
        public ConnectionSet<TransitResponseModel> Answers { get { return answers; } }
        private ConnectionSet<TransitResponseModel> answers;

        public PlayersPool Players { get { return _playersPool; } }

        /// <summary>
        /// Returns ConfigurationHelper's Current each time it is read.
        /// </summary>
        public ServerConfiguration Server { get { return ConfigurationHelper<ServerConfiguration>.Current; } }

        private ConnectionSet<IPEndPoint> udpSet;
        private ConnectionSet<Socket> tcpSet;
        private MessagePool messagePool;

        private List<IPlugin> plugins;

        public List<IPlugin> Plugins
        {
            get { return plugins; }
            set
            {
                plugins = value;
                //生成TCP插件描述
                List<IPlugin> tcpPlugins = plugins.FindAll(p => { return p is ITCPPlugin; });

                ITCPPlugin tp;

                foreach (IPlugin p in tcpPlugins)
                {
                    tp = p as ITCPPlugin;

                    // If two plugins share the same Type, the later one in the list wins.
                    this.tcpPlugins[tp.Type] = tp;
                }
            }
        }

        private DBService _db;

        public DBService DB
        {
            get
            {
                if (_db == null)
                {
                    // Built on first use; WebServiceURL is read only then, so later changes to it
                    // don't reach this client.
                    _db = new DBService();
                    _db.Timeout = 300000;
                    _db.Url = Server.WebServiceURL;
                }
                return _db;
            }
        }

        public bool IsNetworkCanUsed { get; private set; }
        private Hashtable tcpPlugins = new Hashtable();
        /// <summary>
        /// Each read asks NLog for the logger named after this class.
        /// </summary>
        public Logger log { get { return LogManager.GetCurrentClassLogger(); } }

        private Form mainForm;
        /// <summary>
        /// 主窗体
        /// </summary>
        public Form MainForm
        {
            get { return mainForm; }
            set { mainForm = value; }
        }

        /// <summary>
        /// 定时器
        /// </summary>
        private System.Timers.Timer taskTimer;

        private bool taskingEnable = false;



        private ElapsedEventHandler taskTimerHandler;

        public Hashtable Variables { get { return variables; } }

        /// <summary>
        /// The Synchronized wrapper makes single reads and writes thread-safe; enumerating it still
        /// needs the caller's own locking.
        /// </summary>
        private Hashtable variables = System.Collections.Hashtable.Synchronized(new Hashtable());

        private PlayersPool _playersPool;

        /// <summary>
        /// 连接了播放器的代理服务器列表
        /// playerId=>serverId
        /// </summary>
        private Hashtable playerServerSet = System.Collections.Hashtable.Synchronized(new Hashtable());

        public Hashtable PlayerServerSet
        {
            get { return playerServerSet; }
            set { playerServerSet = value; }
        }

        public PluginCore(bool logEnable)
        {
            LogEnable = logEnable;

            // All three ConnectionSets and the MessagePool scan at the same configured
            // ScanInterval, in seconds.
            udpSet = new ConnectionSet<IPEndPoint>(ConfigurationHelper<ServerConfiguration>.Current.ScanInterval);
            udpSet.OnConnectionAdd += new ConnnectionAddHandler(udpSet_OnConnectionAdd);
            udpSet.OnConnectionClean += new ConnectionCleanHandler(udpSet_OnConnectionClean);

            tcpSet = new ConnectionSet<Socket>(ConfigurationHelper<ServerConfiguration>.Current.ScanInterval);
            messagePool = new MessagePool(ConfigurationHelper<ServerConfiguration>.Current.ScanInterval);
            answers = new ConnectionSet<TransitResponseModel>(ConfigurationHelper<ServerConfiguration>.Current.ScanInterval);
            // The dispatcher runs on a background thread, so it doesn't keep the process alive.
            // Until Udp is set, every send fails and transits are only delayed.
            new System.Threading.Thread(Dispatch) { IsBackground = true }.Start();

            string strUrl = string.Format(DBServiceURL, ConfigurationHelper<ServerConfiguration>.Current.WebProtocol, ConfigurationHelper<ServerConfiguration>.Current.WebIP4Server, ConfigurationHelper<ServerConfiguration>.Current.WebPort);

            _playersPool = new PlayersPool();
            // Init gets the DBService URL built from the web settings above.
            _playersPool.Init(strUrl);

            //启动消息中心
            MessageCenter.Instance.Start(this);

            ClearMonitor cm = new ClearMonitor(this);

            SystemCusumeMonitor scm = new SystemCusumeMonitor(this);


            LogCusumeMonitor log = new LogCusumeMonitor(this);
            

            // The three monitors are subscribed after MessageCenter has started, and TaskCenter
            // starts last.
            MessageCenter.Instance.Subscribe(cm);
            MessageCenter.Instance.Subscribe(scm);
            MessageCenter.Instance.Subscribe(log);
           

            TaskCenter.Instance.Start(this);
        }

        void udpSet_OnConnectionClean(List<string> keys)
        {

        }

        void udpSet_OnConnectionAdd(string key)
        {
        }

        /// <summary>
        /// Returns null for a message type that no plugin registered.
        /// </summary>
        public ITCPPlugin GetTCPPlugin(int messageType)
        {
            if (tcpPlugins.ContainsKey(messageType))
            {
                object o = tcpPlugins[messageType];

                return o as ITCPPlugin;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 获得终端的IP连接信息，如果给出的是用户ID，会查用户是否关联了Server，然后发给对应的Server，否则则直接发送
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public IPEndPoint GetIPEndpoint(string target)
        {
            IPEndPoint target_IPE = null;

            // Example: if "p1" is not in UdpSet but PlayerServerSet["p1"] is "s1", the endpoint
            // stored under "s1" is returned. Only one such hop is tried, and a null or empty
            // target gives null.
            if (!string.IsNullOrEmpty(target))
            {
                target_IPE = UdpSet.GetByKey(target);

                if (target_IPE == null)
                {
                    target = PlayerServerSet[target] as string;

                    if (!string.IsNullOrEmpty(target))
                    {
                        target_IPE = UdpSet.GetByKey(target);
                    }
                }
            }
            return target_IPE;
        }


        /// <summary>
        /// Sends the transit to its terminal as a 301 datagram frame. False when the terminal's
        /// endpoint is unknown (it has not beaten yet, or the UDP socket is not open).
        /// </summary>
        public bool SendToTerminal(TransitRequestModel transit)
        {
            IPEndPoint endpoint = GetIPEndpoint(transit.To);
            UdpClient udp = Udp;
            if (endpoint == null || udp == null)
            {
                return false;
            }
            byte[] frame = MessageHelper.Pack(301, transit);
            // A socket error from Send is not caught here. Dispatch logs it and retries the same
            // transit about 500 ms later, because it was neither fetched nor delayed.
            udp.Send(frame, frame.Length, endpoint);
            return true;
        }

        /// <summary>
        /// The dispatcher: takes the queued transits out of the message pool and sends each to its
        /// terminal; one whose terminal is unknown waits in the pool for its next heartbeat.
        /// </summary>
        private void Dispatch()
        {
            while (true)
            {
                try
                {
                    // Blocks while the pool is empty; returns null when every message is held
                    // back, which ends in the 500 ms sleep below.
                    MessagePool.MessageMeta message = messagePool.GetOne();
                    TransitRequestModel transit = message == null ? null : message.Message as TransitRequestModel;
                    if (transit == null)
                    {
                        // A message that isn't a transit is removed and dropped.
                        if (message != null) messagePool.Fetch(message.Key);
                        System.Threading.Thread.Sleep(500);
                        continue;
                    }
                    if (SendToTerminal(transit))
                    {
                        messagePool.Fetch(message.Key);
                    }
                    else
                    {
                        // A failed send holds the transit for 13 s (10 s plus GetOne's 3 s) and
                        // adds 10 s to its Expiration, so each round loses at least 3 s. A default
                        // 600 s transit for an absent terminal therefore lasts up to about 2600 s
                        // (200 rounds of 13 s) before the scan removes it.
                        messagePool.DelayMessage(message.Key, 10);
                    }
                }
                catch (Exception ex)
                {
                    log.Error(ex);
                    System.Threading.Thread.Sleep(500);
                }
            }
        }

        public static string ToVirualPath(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                
                throw new Constant.ExSys("ToVirualPath=>path is empty!");
            }

            // Lower-cases the whole path, file name included, and turns backslashes into slashes;
            // e.g. "D:\Data\Opt\Resources\A.MP4" gives "/opt/resources/a.mp4".
            string lower = path.ToLower().Replace("\\", "/");

            int index = lower.IndexOf("/opt/resources/");

            // Throws when the folder appears nowhere in the path; otherwise the first match is
            // used.
            if (index == -1)
            {
                throw new Constant.ExSys("文件路径无效！{0}",path);
            }

            return lower.Substring(index);
        }

    }
}
