/*
 * Base for the service classes: hands out new, unopened connections built from DbHelper's provider
 * factory and connection string, resolves DAO objects by name through ObjectFactory, creates GUID
 * ids, and offers shared action-log, localization and queue-engine helpers. Subclasses open and
 * dispose each connection themselves, one per call. When SubServerConfiguration marks this process
 * as a sub-server, UpdateToParentServer forwards a method name and its arguments to the configured
 * server in one TCP exchange: request, framed reply, then acknowledgement.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

using RendaDex.DBUtility;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.File;
using RendaDex.Media.Service.Utilities;
using NLog;
using System.Globalization;
using System.Net;
using System.Net.Sockets;



namespace RendaDex.Media.Service
{
    public class BaseService
    {

        /// <summary>
        ///新对象
        /// </summary>
        /// <returns></returns>
        protected DbConnection GetConnection()
        {
            // The connection is returned unopened; the caller opens it and owns its disposal.
            DbConnection con = DbHelper.Provider.Factory.CreateConnection();
            con.ConnectionString = DbHelper.ConnectionString;
            return con;
        }

        /// <summary>
        /// 创建带有超时的数据库链接
        /// </summary>
        /// <param name="timeout">系统超时时间</param>
        /// <returns>数据库连接</returns>
        protected DbConnection GetConnection(TimeSpan timeout)
        {
            DbConnection con = DbHelper.Provider.Factory.CreateConnection();
            // The timeout is appended as whole seconds, with a separator only when needed.
            // Example: "Server=db;Database=media" with 30 s becomes
            // "Server=db;Database=media;Connection Timeout=30;"; a timeout of 2.9 s is truncated
            // to 2.
            string newConnectionString = DbHelper.ConnectionString.EndsWith(";") ? string.Format("{0}Connection Timeout={1};", DbHelper.ConnectionString, (int)timeout.TotalSeconds)
                : string.Format("{0};Connection Timeout={1};", DbHelper.ConnectionString, (int)timeout.TotalSeconds);
            // A connection string that already contains "Connection Timeout" is used unchanged, so
            // the timeout argument is ignored in that case.
            con.ConnectionString = DbHelper.ConnectionString.Contains("Connection Timeout") ? DbHelper.ConnectionString : newConnectionString;
            return con;
        }

        /// <summary>
        /// 新ID
        /// </summary>
        /// <returns></returns>
        protected string NewID()
        {
            // Format "D" gives 32 lowercase hex digits with four hyphens, 36 characters in all;
            // AdListService relies on this when it appends ids to duplicate list names.
            return Guid.NewGuid().ToString("D");
        }

        /// <summary>
        /// 通过反射获取对象
        /// </summary>
        /// <param name="objectID"></param>
        /// <returns></returns>
        protected object GetDAO(string objectID)
        {
            // Callers cast the result with "as", so an object of the wrong type becomes null in
            // the caller rather than an error here.
            return ObjectFactory.GetObject(objectID);
        }

        /// <summary>
        /// 队列引擎地址 (the web sets it from its setting QueueEngineURL)
        /// </summary>
        public static string QueueEngineURL { get; set; }

        /// <summary>
        /// A new client of the queue engine; the caller disposes it.
        /// </summary>
        public static Queue.Engine.API.AppEngineWCF QueueEngine
        {
            // Each read creates a new client for the static QueueEngineURL, which is shared by
            // every service instance.
            get { return new Queue.Engine.API.AppEngineWCF(QueueEngineURL); }
        }

        protected void UpdateToParentServer(string method, params object[] Parametors)
        {
            Socket client = null;
            // Outside sub-server mode the call does nothing, so callers may invoke it
            // unconditionally.
            if (!SubServerConfiguration.IsSubServer)
            {
                return;
            }
            client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
            RendaDex.Media.Model.NetWork.SynchrodataTaskModel syncTask = new RendaDex.Media.Model.NetWork.SynchrodataTaskModel();
            syncTask.HasParameter = true;
            syncTask.ToServer = true;
            syncTask.Id = Guid.NewGuid().ToString("D");
            // The runtime type name is sent, so a call from AdService is tagged "AdService", not
            // "BaseService".
            syncTask.ServerClass = this.GetType().Name;
            syncTask.ServerMethod = method;
            syncTask.ServerParametors = Parametors;
            syncTask.CreateTime = DateTime.Now;
            byte[] sendBytes = Serialization.MessageHelper.Pack((int)RendaDex.Media.Constant.MessageType.C2S_SyncDataTask, syncTask);
            // The configured timeout is in seconds and is converted to milliseconds for both send
            // and receive.
            client.SendTimeout = client.ReceiveTimeout = SubServerConfiguration.Timeout * 1000;
            // IPAddress.Parse needs a literal address, with no host-name lookup, and the socket is
            // created for IPv4.
            IPEndPoint localServerEndPoint = new IPEndPoint(IPAddress.Parse(SubServerConfiguration.Address), SubServerConfiguration.Port);
            client.Connect(localServerEndPoint);
            RendaDex.Media.NetWork.TCPSafeOperator.Send(client, sendBytes);
            sendBytes = RendaDex.Media.NetWork.TCPSafeOperator.Receive(client, 4);
            // The reply header is two 4-byte big-endian integers, message type then body length,
            // converted to host order.
            var type = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(sendBytes, 0));
            sendBytes = RendaDex.Media.NetWork.TCPSafeOperator.Receive(client, 4);
            var messageLength = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(sendBytes, 0));
            sendBytes = null;

            // A body is read only when the length is positive; a zero-length reply leaves
            // sendBytes null.
            if (messageLength > 0)
            {
                sendBytes = RendaDex.Media.NetWork.TCPSafeOperator.Receive(client, messageLength);
            }

            switch (type)
            {
                case 0: break;
                case 1: break;
                case 2: break;
                case 3: break;
                case 4:
                    break;
                case 5: break;
                case 6: break;
                case 7: break;
            }

            // The acknowledgement is sent after the whole reply has been read; the finally block
            // closes the socket on both success and failure.
            client.Send(Serialization.MessageHelper.Pack((int)RendaDex.Media.Constant.MessageType.C2S_Ack));
            }
            finally
            {
                client.Close();
            }
        }

        public virtual string AddActionLog(ActionLogModel model)
        {

            using (DbConnection con = GetConnection())
            {
                if (con.State != ConnectionState.Open)
                {
                    con.Open();
                }
                // Any Id already on the model is overwritten with a new GUID before the insert.
                model.Id = NewID();

                IActionLogDAO ActionLogDAO = GetDAO("ActionLogDAO") as IActionLogDAO;
                return ActionLogDAO.Add(con, model);
            }
        }

        public List<ActionLogModel> FindActionLog(string businessTypes, string keyWord, DateTime beginDate, DateTime endDate, string uname = "")
        {

            using (DbConnection con = GetConnection())
            {
                if (con.State != ConnectionState.Open)
                {
                    con.Open();
                }
                IActionLogDAO ActionLogDAO = GetDAO("ActionLogDAO") as IActionLogDAO;
                // A null or empty keyWord uses the connection-based query filtered by
                // businessTypes; otherwise the keyword overload runs without this connection and
                // without businessTypes.
                if (string.IsNullOrEmpty(keyWord))
                {
                    return ActionLogDAO.Find(con, businessTypes, beginDate, endDate, uname);
                }
                else
                {
                    return ActionLogDAO.Find(keyWord, beginDate, endDate, uname);
                }
            }
        }

        public bool DeleteLog(string businessTypes, DateTime beginDate, DateTime endDate, string uname = "")
        {
            using (DbConnection con = GetConnection())
            {
                if (con.State != ConnectionState.Open)
                {
                    con.Open();
                }
                IActionLogDAO ActionLogDAO = GetDAO("ActionLogDAO") as IActionLogDAO;
                // Deletes through the DAO with the same filters as FindActionLog's keyword-free
                // path and returns its result.
                return ActionLogDAO.delete(con, businessTypes, beginDate, endDate, uname);
            }
        }

        /// <summary>
        /// The static logger is created once for BaseService and shared by all subclasses, so their
        /// entries are logged under the BaseService class name.
        /// </summary>
        protected static Logger nlog = LogManager.GetCurrentClassLogger();

        private string language;

        public string CurrentLanguage
        {
            get
            {
                // Resolved lazily from the current thread's culture on first read; setting null or
                // whitespace makes the next read resolve it again.
                if (string.IsNullOrWhiteSpace(language))
                {
                    var culture = CultureInfo.CurrentCulture;
                    language = culture.Name;
                }
                return language;
            }
            set { language = value; }
        }

        protected string tr(string key)
        {
            // Reads the thread's current culture on every call, so a value assigned to
            // CurrentLanguage does not change what tr returns.
            return Localization.Translate(CultureInfo.CurrentCulture.Name, key);
        }


    }
}
