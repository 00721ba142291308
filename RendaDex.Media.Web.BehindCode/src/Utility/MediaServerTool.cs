/*
 * Talks to a media server over short TCP connections. It relays commands to playback devices,
 * queries online devices, starts data collection, drives LED devices and manages directory-package
 * tasks. It also queues document and video conversions by writing task files to disk. Each network
 * method opens a socket to WebConfiguration.Adress and Port and sends one packed request. It then
 * reads replies framed as a 4-byte code, a 4-byte length and that many payload bytes, sends a
 * message packed with code 1 and closes the socket in finally. Most public methods only choose a
 * TransitType and content for Transit or TransitAsyn, and most turn failures into false, null or
 * an empty list.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Web;
using System.IO;
using RendaDex.Media.Constant;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.NetWork;
using NLog;
using RendaDex.Media.NetWork;
using RendaDex.Media.Serialization;

namespace RendaDex.Media.Web.BehindCode.Utility
{
    internal static class MediaServerTool
    {
        /// <summary>
        /// Shared logger used by the catch blocks that log before returning a failure value.
        /// </summary>
        static Logger nlog = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// 转发同步消息请求（同步）
        /// </summary>
        /// <returns>请求结果</returns>
        public static TransitResponseModel Transit(int transitType, string deviceId, string content)
        {
            Socket sKet = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            //构造与服务器通讯的对象
            TransitRequestModel transitRequest = new TransitRequestModel();
            transitRequest.To = deviceId;
            transitRequest.TransitType = transitType;
            // Every relayed request asks for a 60-second expiry and starts with Flag 0. Callers
            // judge success from the reply's Flag and Content.
            transitRequest.ExpiredSeconds = 60;
            transitRequest.Flag = 0;
            transitRequest.Content = content;
            // Frame code 301 asks for a relayed request whose answer arrives as frame code 302.
            byte[] sendData = MessageHelper.Pack(301, transitRequest);

            // WebConfiguration.Timeout is in seconds and socket timeouts are in milliseconds, so a
            // setting of 30 becomes 30000.
            sKet.SendTimeout = sKet.ReceiveTimeout = WebConfiguration.Timeout * 1000;
            IPEndPoint rEndPoint = new IPEndPoint(IPAddress.Parse(WebConfiguration.Adress), WebConfiguration.Port);
            // Connect and this first Send are outside the try, so their exceptions reach the
            // caller instead of becoming a null result.
            sKet.Connect(rEndPoint);
            TCPSafeOperator.Send(sKet, sendData);

            bool isContinue = true;//是否进行接收进度数据
            TransitResponseModel result = null;
            try
            {
                // Frames with codes 5 and 303 are skipped and reading continues. Code 302 is
                // parsed, and any other code ends the loop with result still null.
                while (isContinue)
                {
                    isContinue = false;
                    //获取接收的数据
                    sendData = TCPSafeOperator.Receive(sKet, 4);
                    // Each reply starts with a 4-byte code and a 4-byte payload length in network
                    // byte order. For example, NetworkToHostOrder turns bytes 00 00 01 2E into
                    // 302.
                    int iHead = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(sendData, 0));

                    sendData = TCPSafeOperator.Receive(sKet, 4);
                    int iSize = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(sendData, 0));

                    sendData = null;
                    // A length of zero or less means there is no payload. sendData then stays
                    // null, so a 302 reply without a body leaves result null.
                    if (0 < iSize)
                    {
                        sendData = TCPSafeOperator.Receive(sKet, iSize);
                    }

                    switch (iHead)
                    {
                        case 5:
                        case 303:
                            isContinue = true;
                            break;
                        case 302://同步请求应答
                            //解析服务器返回的数据
                            if (sendData != null)
                            {
                                result = MessageHelper.Unpack<TransitResponseModel>(sendData);
                            }
                            break;
                    }
                }
                //结束连接
                sKet.Send(MessageHelper.Pack(1));
            }
            catch
            {
                //此处统一处理了错误
            }
            finally
            {
                // Runs after both normal and failed exchanges. Shutdown is valid only on a
                // connected socket, hence the check.
                if (sKet != null)
                {
                    if (sKet.Connected)
                        sKet.Shutdown(SocketShutdown.Both);
                    sKet.Close();
                    sKet.Dispose();
                }
            }
            // Null covers every failure here: a timeout, a socket error, an unexpected code or an
            // empty 302 payload.
            return result;
        }

        /// <summary>
        /// 转发消息请求（异步）
        /// </summary>
        /// <returns>请求结果</returns>
        public static bool TransitAsyn(int transitType, List<string> deviceIds, string content = null)
        {
            // An empty list returns true without connecting.
            if (deviceIds.Count == 0) return true;
            Socket sKet = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            sKet.SendTimeout = sKet.ReceiveTimeout = WebConfiguration.Timeout * 1000;
            // The first 305 reply sets this to true and nothing resets it. The method therefore
            // returns true once at least one device's request is acknowledged.
            bool result = false;
            try
            {
                IPEndPoint rEndPoint = new IPEndPoint(IPAddress.Parse(WebConfiguration.Adress), WebConfiguration.Port);
                sKet.Connect(rEndPoint);
                // All devices share one connection. Each device gets its own 304 request, and
                // exactly one reply frame is read before the next request is sent.
                foreach (var deviceId in deviceIds)
                {
                    //构造与服务器通讯的对象
                    TransitRequestModel transitRequest = new TransitRequestModel();
                    transitRequest.To = deviceId;
                    transitRequest.TransitType = transitType;
                    transitRequest.ExpiredSeconds = 60;
                    transitRequest.Flag = 0;
                    transitRequest.Content = content;
                    byte[] sendData = MessageHelper.Pack(304, transitRequest);
                    TCPSafeOperator.Send(sKet, sendData);

                    //获取接收的数据
                    sendData = TCPSafeOperator.Receive(sKet, 4);
                    int iHead = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(sendData, 0));

                    sendData = TCPSafeOperator.Receive(sKet, 4);
                    int iSize = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(sendData, 0));

                    sendData = null;
                    if (0 < iSize)
                    {
                        sendData = TCPSafeOperator.Receive(sKet, iSize);
                    }

                    // Codes other than 305 are read and ignored. No reply payload is parsed here,
                    // unlike in Transit.
                    switch (iHead)
                    {
                        case 305://同步请求应答
                            //解析服务器返回的数据
                            result = true;
                            break;
                    }
                }
                //结束连接
                sKet.Send(MessageHelper.Pack(1));
            }
            catch (SocketException se)
            {
                // Only SocketException is caught. Other exceptions leave through finally to the
                // caller, which is why SynchronizeAdList wraps its call.
                nlog.Error(se.ToString());
            }
            finally
            {
                // Shutdown and Close run only while the socket is connected, but Dispose runs in
                // every case.
                if (sKet != null && sKet.Connected)
                {
                    sKet.Shutdown(SocketShutdown.Both);
                    sKet.Close();
                }
                sKet.Dispose();
            }
            return result;
        }

        /// <summary>
        /// 同步编辑项
        /// </summary>
        /// <param name="deviceId">播放终端ID</param>
        /// <returns>同步的结果</returns>
        public static bool SynchronizeProgram(string deviceId)
        {
            // A reply with a nonzero Flag counts as success. Null from Transit, meaning any
            // failure, counts as failure.
            var result = Transit(201, deviceId, null);
            return result != null && result.Flag != 0;
        }

        /// <summary>
        /// 批量同步编辑项
        /// </summary>
        public static bool SynchronizeProgram(List<string> deviceIds)
        {
            // Uses the same transit type 201 as the single-device overload, but through
            // TransitAsyn. Success therefore means at least one 305 acknowledgement rather than a
            // nonzero Flag.
            return TransitAsyn(201, deviceIds, null);
        }

        /// <summary>
        /// 同步广告列表
        /// </summary>
        /// <returns>同步结果</returns>
        public static bool SynchronizeAdList(List<string> deviceIds)
        {
            // Catches whatever TransitAsyn lets through, anything other than SocketException, so
            // callers only ever see false.
            try
            {
                return TransitAsyn(701, deviceIds, null);
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                return false;
            }

        }

        /// <summary>
        /// 紧急插播
        /// </summary>
        /// <param name="mac">播放终端MAC地址</param>
        /// <param name="programName">节目的名称</param>
        /// <returns>紧急插播回复结果</returns>
        public static bool EmergencyProgram(string mac, string programName)
        {
            // The MAC address goes in the request's To field and the program name in its Content.
            var result = Transit(203, mac, programName);
            return result != null && result.Flag != 0;
        }

        /// <summary>
        /// 发送面单
        /// </summary>
        /// <param name="deviceIds"></param>
        /// <param name="content">面单数据</param>
        /// <returns></returns>
        public static bool SendFacePass(List<string> deviceIds, string content)
        {
            // Sends the same content to each listed device with transit type 801.
            return TransitAsyn(801, deviceIds, content);
        }

        /// <summary>
        /// Sends a video call's data (or "!" and its serial number to cancel it) to the devices,
        /// like the other asynchronous transits; 1501 is the call's transit type.
        /// </summary>
        public static bool AsynchronizeRtc(List<string> deviceIds, string content)
        {
            return TransitAsyn(1501, deviceIds, content);
        }

        /// <summary>
        /// 获取所有的在线播放终端
        /// </summary>
        public static List<string> GetOnlinePlayers()
        {
            Socket sKet = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            List<string> playerMacList = new List<string>();

            try
            {
                // Code 601 has no body. A reply with code 602 carries the device list as its
                // payload.
                byte[] sendData = MessageHelper.Pack(601);
                sKet.SendTimeout = sKet.ReceiveTimeout = WebConfiguration.Timeout * 1000;
                IPEndPoint rEndPoint = new IPEndPoint(IPAddress.Parse(WebConfiguration.Adress), WebConfiguration.Port);
                sKet.Connect(rEndPoint);
                TCPSafeOperator.Send(sKet, sendData);

                //获取接收的数据
                sendData = TCPSafeOperator.Receive(sKet, 4);
                // A null read returns early with the list, which is still empty at this point.
                if (sendData == null) return playerMacList;

                int iHead = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(sendData, 0));

                sendData = TCPSafeOperator.Receive(sKet, 4);
                if (sendData == null) return playerMacList;

                int iSize = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(sendData, 0));

                sendData = null;
                if (0 < iSize)
                {
                    // The payload is read only for a 602 reply. Any other code or an empty payload
                    // gives an empty list.
                    if (iHead == 602)
                    {
                        sendData = TCPSafeOperator.Receive(sKet, iSize);
                        if (sendData != null)
                        {
                            playerMacList = MessageHelper.Unpack<List<string>>(sendData);
                        }
                    }
                }

                //连接结束
                TCPSafeOperator.Send(sKet, MessageHelper.Pack(1));
                // The finally block still closes the socket before this list reaches the caller.
                return playerMacList;
            }
            catch (SocketException se)
            {
                nlog.Error(se.ToString());
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }
            finally
            {
                if (sKet != null)
                {
                    if (sKet.Connected)
                        sKet.Shutdown(SocketShutdown.Both);
                    sKet.Close();
                    sKet.Dispose();
                }
            }
            // Reached only after an exception has been logged, so a failure looks the same as
            // having no devices online.
            return new List<string>();
        }


        #region 播放控制

        /// <summary>
        /// 停止播放
        /// </summary>
        /// <param name="mac">播放终端MAC地址</param>
        /// <returns>播放终端的响应结果</returns>
        public static bool Stop(string mac)
        {
            // The 303 here is the command in TransitType. It is separate from the frame code 303
            // that Transit skips while reading replies.
            var result = Transit(303, mac, null);
            return result != null && result.Flag != 0;
        }

        /// <summary>
        /// 播放
        /// </summary>
        /// <param name="mac">播放终端MAC地址</param>
        /// <returns>播放终端的响应结果</returns>
        public static bool Play(string mac)
        {
            // The 304 here is the device command in TransitType, not the frame code 304 that
            // TransitAsyn sends.
            var result = Transit(304, mac, null);
            return result != null && result.Flag != 0;
        }

        /// <summary>
        /// 暂停
        /// </summary>
        /// <param name="mac">播放终端MAC地址</param>
        /// <returns>播放终端的响应结果</returns>
        public static bool Pause(string mac)
        {
            var result = Transit(305, mac, null);
            return result != null && result.Flag != 0;
        }

        /// <summary>
        /// 重启播放
        /// </summary>
        /// <param name="mac">播放终端MAC地址</param>
        /// <returns>播放终端的响应结果</returns>
        public static bool Reboot(string mac)
        {
            var result = Transit(406, mac, null);
            return result != null && result.Flag != 0;
        }

        /// <summary>
        /// 批量重启播放
        /// </summary>
        public static bool Reboot(List<string> deviceIds)
        {
            // Batch form: sends the same 406 command to each device over one TransitAsyn
            // connection.
            return TransitAsyn(406, deviceIds, null);
        }

        /// <summary>
        /// 关机播放
        /// </summary>
        /// <param name="mac">播放终端MAC地址</param>
        /// <returns>播放终端的响应结果</returns>
        public static bool Shutdown(string mac)
        {
            var result = Transit(407, mac, null);
            return result != null && result.Flag != 0;
        }

        /// <summary>
        /// 取得屏幕音量
        /// </summary>
        /// <param name="mac">播放终端MAC地址</param>
        /// <returns>播放终端的响应结果</returns>
        public static string GetVolume(string mac)
        {
            // Returns the reply's Content, or null on any failure. GetVolume and SetVolume both
            // send type 502 and differ only in Content, which is null here.
            var result = Transit(502, mac, null);
            if (null != result) return result.Content;
            return null;
        }

        /// <summary>
        /// 设置屏幕音量
        /// </summary>
        /// <param name="mac">播放终端MAC地址</param>
        /// <param name="volumeString">0到100之间数字</param>
        /// <returns>播放终端的响应结果</returns>
        public static string SetVolume(string mac, string volumeString)
        {
            // Same 502 command as GetVolume. A non-null Content carries the new volume, documented
            // as 0 to 100, and is passed on without checking.
            var result = Transit(502, mac, volumeString);
            if (null != result) return result.Content;
            return null;
        }

        /// <summary>
        /// 通知播放器自己的信息已被修改 用于保证播放插件信息的同步
        /// </summary>
        /// <param name="deviceId"></param>
        public static bool NotifyPlayerInformationChanged(string deviceId)
        {
            // Decides success by the reply's Flag, while the list overload below decides by
            // acknowledgements.
            var result = Transit(409, deviceId, null);
            return result != null && result.Flag != 0;
        }

        /// <summary>
        /// True for an empty list; otherwise true once any device's request is acknowledged.
        /// </summary>
        public static bool NotifyPlayerInformationChanged(List<string> deviceIds)
        {
            return TransitAsyn(409, deviceIds, null);
        }
        #endregion

        #region 文档转换

        private static string ConvertRootFolder
        {
            get
            {
                // Each read recomputes the path and creates the folder if needed. GetParent of a
                // base directory ending in a separator returns that same directory, so .Parent
                // makes Tasks its sibling. For example, D:\web\site\ gives D:\web\Tasks.
                string task = Path.Combine(Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory).Parent.FullName, "Tasks");
                FileHelper.CreateFolder(task);
                return task;
            }
        }
        /// <summary>
        /// Subfolders of Tasks, each created on demand at every access just like the root.
        /// </summary>
        private static string DocumentConvertFolder
        {
            get
            {
                string task = Path.Combine(ConvertRootFolder, "DocumentConvert");
                FileHelper.CreateFolder(task);
                return task;
            }
        }
        private static string VideoConvertFolder
        {
            get
            {
                string task = Path.Combine(ConvertRootFolder, "VideoConvert");
                FileHelper.CreateFolder(task);
                return task;
            }
        }
        /// <summary>
        /// Queues a conversion only by writing a task description; nothing is converted here. True
        /// means only that the task file was written.
        /// </summary>
        public static bool MakeConvertTask(string sourceFile, string targetFile)
        {
            try
            {
                string targetFolder = Path.Combine(Path.GetDirectoryName(targetFile),Path.GetFileNameWithoutExtension(targetFile));
                // Output names are built by appending to the full target name, so a.mov gives
                // a.mov.preview.mp4 and a.mov.preview.jpg. The source file is kept.
                VideoConvertModel model = new VideoConvertModel
                {
                    SourceFile = sourceFile,
                    DeleteSource = false,
                    Mp4 = targetFile + ".preview.mp4",
                    Jpg = targetFile + ".preview.jpg"
                };
                // A temporary name in the VideoConvert folder plus .tk makes each task its own
                // file, which XmlHelper.ToFile then fills with the model.
                string tskFile = FileHelper.GetTempFile_TempFolder(VideoConvertFolder) + ".tk";
                XmlHelper.ToFile(model, tskFile);
                return true;
            }
            catch (Exception err)
            {
                nlog.Error(err);
                return false;
            }
        }

        /// <summary>
        /// Uses the same file-based queueing as MakeConvertTask, but writes to the DocumentConvert
        /// folder with the source path and output directory.
        /// </summary>
        public static bool ConvertDocument(string sourceFile, string outputDirectory)
        {
            try
            {
                DocumentConvertModel model = new DocumentConvertModel
                {
                    SourceFile = sourceFile,
                    OutputDirectory = outputDirectory
                };
                string tskFile = FileHelper.GetTempFile_TempFolder(DocumentConvertFolder) + ".tk";
                XmlHelper.ToFile(model, tskFile);
                return true;
            }
            catch (Exception err)
            {
                nlog.Error(err);
                return false;
            }
        }
        #endregion

        /// <summary>
        /// Sends code 1201 with no body and succeeds only on a 1202 reply code. The reply length is
        /// read, but no payload is consumed before the closing message.
        /// </summary>
        public static bool CollectArea()
        {
            var sKet = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            try
            {
                byte[] sendData = MessageHelper.Pack(1201);

                sKet.SendTimeout = sKet.ReceiveTimeout = WebConfiguration.Timeout * 1000;
                IPEndPoint rEndPoint = new IPEndPoint(IPAddress.Parse(WebConfiguration.Adress), WebConfiguration.Port);
                sKet.Connect(rEndPoint);
                TCPSafeOperator.Send(sKet, sendData);

                sendData = TCPSafeOperator.Receive(sKet, 4);
                int iHead = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(sendData, 0));

                sendData = TCPSafeOperator.Receive(sKet, 4);
                int iSize = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(sendData, 0));


                bool result = false;
                //数据执行成功 1202
                if (iHead == 1202)
                {
                    result = true;
                }
                TCPSafeOperator.Send(sKet, MessageHelper.Pack(1));
                return result;
            }
            catch (SocketException err)
            {
                // Only SocketException becomes false here. Other exceptions reach the caller after
                // finally closes the socket.
                nlog.Error(err);
                return false;
            }
            finally
            {
                if (sKet != null)
                {
                    if (sKet.Connected)
                        sKet.Shutdown(SocketShutdown.Both);
                    sKet.Close();
                    sKet.Dispose();
                }
            }
        }

        /// <summary>
        /// Sends the same 1201 code as CollectArea, but with a CollectDataModel body listing the
        /// ids and collector names. Any exception becomes false.
        /// </summary>
        public static bool CollectData(List<string> ids, params string[] collectors)
        {
            var sKet = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                // With no collector names, false is returned before connecting, and finally still
                // disposes the unused socket.
                if (collectors.Length == 0) return false;
                var collect = new CollectDataModel();
                collect.Ids = ids;
                collect.Collectors.AddRange(collectors);

                var sendData = MessageHelper.Pack(1201, collect);
                sKet.SendTimeout = sKet.ReceiveTimeout = WebConfiguration.Timeout * 1000;
                IPEndPoint rEndPoint = new IPEndPoint(IPAddress.Parse(WebConfiguration.Adress), WebConfiguration.Port);
                sKet.Connect(rEndPoint);
                TCPSafeOperator.Send(sKet, sendData);

                //获取接收的数据
                sendData = TCPSafeOperator.Receive(sKet, 4);
                int iHead = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(sendData, 0));

                sendData = TCPSafeOperator.Receive(sKet, 4);
                int iSize = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(sendData, 0));


                bool result = false;
                //数据执行成功 1202
                if (iHead == 1202)
                {
                    result = true;
                }
                TCPSafeOperator.Send(sKet, MessageHelper.Pack(1));
                return result;
            }
            catch (Exception err)
            {
                nlog.Error(err);
                return false;
            }
            finally
            {
                if (sKet != null)
                {
                    if (sKet.Connected)
                        sKet.Shutdown(SocketShutdown.Both);
                    sKet.Close();
                    sKet.Dispose();
                }
            }
        }

        #region LED播放

        /// <summary>
        /// 获取在线的LED列表
        /// </summary>
        /// <returns></returns>
        public static List<string> GetOnlineLED()
        {
            try
            {
                // Returns exactly what GetOnlinePlayers returns; that method already turns its own
                // errors into an empty list.
                return GetOnlinePlayers();
            }
            catch
            {
                return new List<string>();
            }
        }

        /// <summary>
        /// 转发LED控制
        /// </summary>
        /// <param name="transitType"></param>
        /// <param name="deviceId"></param>
        /// <param name="sender"></param>
        /// <returns></returns>
        public static bool LEDTransitAsyn(int transitType, string deviceId, string sender)
        {
            // Sends one command with frame code 1301 and succeeds only on a 1302 reply code. Any
            // payload is read off the socket and dropped. The sender string goes in Content, and
            // no LED model is attached.
            Socket sKet = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            sKet.SendTimeout = sKet.ReceiveTimeout = WebConfiguration.Timeout * 1000;
            IPEndPoint rEndPoint = new IPEndPoint(IPAddress.Parse(WebConfiguration.Adress), WebConfiguration.Port);
            try
            {
                //构造与服务器通讯的对象
                TransitRequestModel transitRequest = new TransitRequestModel();
                transitRequest.To = deviceId;
                transitRequest.TransitType = transitType;
                transitRequest.ExpiredSeconds = 60;
                transitRequest.Flag = 0;
                transitRequest.Content = sender;
                byte[] sendData = MessageHelper.Pack(1301, transitRequest);

                sKet.Connect(rEndPoint);
                TCPSafeOperator.Send(sKet, sendData);

                //获取接收的数据
                sendData = TCPSafeOperator.Receive(sKet, 4);
                int iHead = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(sendData, 0));

                sendData = TCPSafeOperator.Receive(sKet, 4);
                int iSize = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(sendData, 0));

                sendData = null;
                if (0 < iSize)
                {
                    sendData = TCPSafeOperator.Receive(sKet, iSize);
                }

                //结束连接
                sKet.Send(MessageHelper.Pack(1));
                // The socket is closed here, before finally runs, so finally skips Shutdown.
                sKet.Close();
                return iHead == 1302;
            }
            catch
            {
                // Any exception, including a failed Connect, becomes false.
                return false;
            }
            finally
            {
                // The inner try swallows errors from closing a socket that the try block already
                // closed.
                try
                {
                    if (sKet != null)
                    {
                        if (sKet.Connected)
                            sKet.Shutdown(SocketShutdown.Both);
                        sKet.Close();
                        sKet.Dispose();
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// 转发LED控制
        /// </summary>
        /// <param name="transitType"></param>
        /// <param name="ledModel"></param>
        /// <param name="content"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        public static bool LEDTransit(int transitType, LEDModel ledModel, string content, ref string errorMessage)
        {
            Socket sKet = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            // Uses a fixed 70-second timeout instead of WebConfiguration.Timeout, 10 seconds
            // longer than the request's 60-second ExpiredSeconds.
            sKet.SendTimeout = sKet.ReceiveTimeout = 70 * 1000;
            IPEndPoint rEndPoint = new IPEndPoint(IPAddress.Parse(WebConfiguration.Adress), WebConfiguration.Port);
            try
            {
                //构造与服务器通讯的对象
                TransitRequestModel transitRequest = new TransitRequestModel();
                transitRequest.To = ledModel.DeviceId;
                transitRequest.TransitType = transitType;
                transitRequest.ExpiredSeconds = 60;
                transitRequest.Flag = 0;
                transitRequest.Content = content;
                // Data carries the serialized LED model, and Remark carries the physical path of
                // the site root as mapped by HostingEnvironment.
                transitRequest.Data = ObjectHelper.SerializeObject(ledModel);
                transitRequest.Remark = System.Web.Hosting.HostingEnvironment.MapPath("/");
                byte[] sendData = MessageHelper.Pack(1301, transitRequest);

                sKet.Connect(rEndPoint);
                TCPSafeOperator.Send(sKet, sendData);

                //获取接收的数据
                sendData = TCPSafeOperator.Receive(sKet, 4);
                int iHead = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(sendData, 0));

                sendData = TCPSafeOperator.Receive(sKet, 4);
                int iSize = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(sendData, 0));

                sendData = null;
                // Only a reply with a payload is unpacked, and its Remark is copied to
                // errorMessage. Without a payload, errorMessage keeps the caller's value.
                if (0 < iSize)
                {
                    sendData = TCPSafeOperator.Receive(sKet, iSize);
                    var reply = MessageHelper.Unpack<TransitResponseModel>(sendData);
                    errorMessage = reply.Remark;
                }

                //结束连接
                sKet.Send(MessageHelper.Pack(1));
                // Closing here means finally finds the socket disconnected and only repeats Close
                // and Dispose.
                sKet.Close();
                return iHead == 1302;
            }
            catch
            {
                // Any failure, including an unpack error, returns false and leaves errorMessage as
                // it was last set.
                return false;
            }
            finally
            {
                try
                {
                    if (sKet != null)
                    {
                        if (sKet.Connected)
                            sKet.Shutdown(SocketShutdown.Both);
                        sKet.Close();
                        sKet.Dispose();
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// 打开与LED通讯
        /// </summary>
        /// <param name="transitType"></param>
        /// <param name="ledModel"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        public static LEDModel OpenConnection(int transitType, LEDModel ledModel, string content)
        {
            Socket sKet = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            // Three times the configured timeout: a setting of 30 seconds gives 90000 ms.
            sKet.SendTimeout = sKet.ReceiveTimeout = WebConfiguration.Timeout * 1000 * 3;
            IPEndPoint rEndPoint = new IPEndPoint(IPAddress.Parse(WebConfiguration.Adress), WebConfiguration.Port);

            try
            {
                //构造与服务器通讯的对象
                TransitRequestModel transitRequest = new TransitRequestModel();
                transitRequest.To = ledModel.DeviceId;
                transitRequest.TransitType = transitType;
                transitRequest.ExpiredSeconds = 60;
                transitRequest.Flag = 0;
                transitRequest.Content = content;
                transitRequest.Data = ObjectHelper.SerializeObject(ledModel);
                byte[] sendData = MessageHelper.Pack(1301, transitRequest);

                sKet.Connect(rEndPoint);

                TCPSafeOperator.Send(sKet, sendData);

                //获取接收的数据
                sendData = TCPSafeOperator.Receive(sKet, 4);
                int iHead = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(sendData, 0));

                sendData = TCPSafeOperator.Receive(sKet, 4);
                int iSize = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(sendData, 0));

                sendData = null;
                if (0 < iSize)
                {
                    sendData = TCPSafeOperator.Receive(sKet, iSize);
                }

                //结束连接
                sKet.Send(MessageHelper.Pack(1));
                sKet.Close();
                // The reply is unpacked after the socket is closed. Its Data field holds a
                // serialized LED model, which is turned back into a new LEDModel.
                sendData = MessageHelper.Unpack<TransitResponseModel>(sendData).Data;

                // Null Data gives null. An empty payload leaves sendData null before Unpack, and
                // any exception that follows is caught below and also gives null.
                if (sendData != null) return ObjectHelper.DeserializeObject<LEDModel>(sendData);
                return null;
            }
            catch
            {
                // A failed connection and a reply without Data both give null, so callers cannot
                // tell them apart.
                return null;
            }
            finally
            {
                // The socket may be closed already: Shutdown runs only on a connected socket.
                try
                {
                    if (sKet != null)
                    {
                        if (sKet.Connected)
                            sKet.Shutdown(SocketShutdown.Both);
                        sKet.Close();
                        sKet.Dispose();
                    }
                }
                catch { }
            }
        }
        #endregion

        #region 任务管理

        /// <summary>
        /// Sends DirectoryPackageTaskModel requests with frame code 1001, choosing the operation
        /// through the model's Type. A 1002 reply code counts as success.
        /// </summary>
        public static class TaskManager
        {
            public static bool AddTask(DirectoryPackageTaskModel taskModel)
            {
                var sKet = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                try
                {
                    // Type is always overwritten to NewTask, whatever the caller set.
                    taskModel.Type = DirectoryPackageTaskModel.TaskType.NewTask;
                    // Maps the site-relative TargetFile to a physical path, which needs a current
                    // HTTP request.
                    taskModel.TargetFile = HttpContext.Current.Request.MapPath(taskModel.TargetFile);
                    byte[] sendData = MessageHelper.Pack(1001, taskModel);

                    sKet.SendTimeout = sKet.ReceiveTimeout = WebConfiguration.Timeout * 1000;
                    IPEndPoint rEndPoint = new IPEndPoint(IPAddress.Parse(WebConfiguration.Adress), WebConfiguration.Port);
                    sKet.Connect(rEndPoint);
                    TCPSafeOperator.Send(sKet, sendData);

                    sendData = TCPSafeOperator.Receive(sKet, 4);
                    int iHead = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(sendData, 0));

                    sendData = TCPSafeOperator.Receive(sKet, 4);
                    int iSize = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(sendData, 0));

                    // The reply length is read but no payload is, so only the code decides the
                    // result.
                    bool result = false;
                    if (iHead == 1002)
                    {
                        result = true;
                    }
                    TCPSafeOperator.Send(sKet, MessageHelper.Pack(1));
                    return result;
                }
                catch (Exception err)
                {
                    nlog.Error(err);
                    return false;
                }
                finally
                {
                    if (sKet != null)
                    {
                        if (sKet.Connected)
                            sKet.Shutdown(SocketShutdown.Both);
                        sKet.Close();
                        sKet.Dispose();
                    }
                }
            }
            /// <summary>
            /// Has no catch, so errors from Connect, Send or Receive reach the caller after finally
            /// closes the socket. Any reply code other than 1002 gives false.
            /// </summary>
            public static bool Delete(string id)
            {
                bool result = false;
                DirectoryPackageTaskModel task = new DirectoryPackageTaskModel();
                task.Id = id;
                // The task id alone identifies what to delete, and Type selects the delete
                // operation.
                task.Type = DirectoryPackageTaskModel.TaskType.DeleteTask;
                byte[] sendData = MessageHelper.Pack(1001, task);
                Socket sKet = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                try
                {
                    sKet.SendTimeout = sKet.ReceiveTimeout = WebConfiguration.Timeout * 1000;
                    IPEndPoint rEndPoint = new IPEndPoint(IPAddress.Parse(WebConfiguration.Adress), WebConfiguration.Port);
                    sKet.Connect(rEndPoint);
                    TCPSafeOperator.Send(sKet, sendData);

                    sendData = TCPSafeOperator.Receive(sKet, 4);
                    int iHead = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(sendData, 0));

                    sendData = TCPSafeOperator.Receive(sKet, 4);
                    int iSize = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(sendData, 0));

                    if (iHead == 1002)
                    {
                        result = true;
                    }

                    TCPSafeOperator.Send(sKet, MessageHelper.Pack(1));
                }
                finally
                {
                    if (sKet != null)
                    {
                        if (sKet.Connected)
                            sKet.Shutdown(SocketShutdown.Both);
                        sKet.Close();
                        sKet.Dispose();
                    }

                }
                return result;

            }
            public static List<DirectoryPackageTaskModel> ListTask(string userId)
            {

                Socket sKet = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                try
                {
                    List<DirectoryPackageTaskModel> result = new List<DirectoryPackageTaskModel>();
                    DirectoryPackageTaskModel task = new DirectoryPackageTaskModel();
                    // The user id is sent in the model's Id field, with Type set to ListTask.
                    task.Id = userId;
                    task.Type = DirectoryPackageTaskModel.TaskType.ListTask;
                    byte[] sendData = MessageHelper.Pack(1001, task);

                    sKet.SendTimeout = sKet.ReceiveTimeout = WebConfiguration.Timeout * 1000;
                    IPEndPoint rEndPoint = new IPEndPoint(IPAddress.Parse(WebConfiguration.Adress), WebConfiguration.Port);
                    sKet.Connect(rEndPoint);

                    TCPSafeOperator.Send(sKet, sendData);

                    sendData = TCPSafeOperator.Receive(sKet, 4);
                    int iHead = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(sendData, 0));

                    sendData = TCPSafeOperator.Receive(sKet, 4);
                    int iSize = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(sendData, 0));

                    sendData = null;
                    if (0 < iSize)
                    {
                        // Only a 1002 reply with a payload is unpacked; otherwise the empty list
                        // is returned.
                        if (iHead == 1002)
                        {
                            sendData = TCPSafeOperator.Receive(sKet, iSize);
                            result = MessageHelper.Unpack<List<DirectoryPackageTaskModel>>(sendData);
                        }
                    }

                    TCPSafeOperator.Send(sKet, MessageHelper.Pack(1));

                    // Drops the first character of the site root's physical path, and the loop
                    // cuts that many characters off each TargetFile. For a root of D:\web\ this
                    // gives :\web\ (6 characters). D:\web\pkg\a.zip then becomes \pkg\a.zip, then
                    // /pkg/a.zip, keeping the leading slash.
                    string webFolder= HttpContext.Current.Request.MapPath("/").Substring(1);
                    //去掉查询结果中多余的网站地址部分
                    for (int i = 0; i < result.Count; i++)
                    {
                        // An entry whose TargetFile is null or shorter than the prefix throws here
                        // and is kept unchanged.
                        try
                        {
                            result[i].TargetFile = result[i].TargetFile.Substring(webFolder.Length).Replace('\\', '/');

                        }
                        catch
                        {
                        }
                    }

                    return result;
                }
                catch
                {
                    // Any failure, including one during unpacking, returns an empty list.
                    return new List<DirectoryPackageTaskModel>();
                }
                finally
                {
                    if (sKet != null)
                    {
                        if (sKet.Connected)
                            sKet.Shutdown(SocketShutdown.Both);
                        sKet.Close();
                        sKet.Dispose();
                    }
                }
            }
            public static DirectoryPackageTaskModel FindById(string id)
            {
                // Lists tasks with an empty user id and searches that list in memory. List.Find
                // returns null when no task has the id.
                return ListTask("").Find(t => t.Id == id);
            }
        }
        #endregion
    }
}
