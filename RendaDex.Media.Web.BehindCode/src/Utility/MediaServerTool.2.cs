/*
 * Sends commands and queries from the web layer to one media server over TCP, at the address and
 * port in WebConfiguration, opening a fresh socket for each call. Each exchange packs a request
 * with MessageHelper.Pack and writes it with TCPSafeOperator.Send. It then reads a reply frame of
 * a 4-byte type and a 4-byte length in network byte order, followed by that many body bytes, and
 * finishes with a bodyless closing frame such as TransitEnd. Transit, TransitAsyn and TransitSync
 * carry a TransitRequestModel to one or several devices, and the short device commands are thin
 * wrappers over them. Conversion requests skip the network and are written as XML task files under
 * a Tasks folder.
 */
using RendaDex.Media.Constant;
using RendaDex.Media.Model.NetWork;
using RendaDex.Media.Serialization;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Web;
using NLog;
using RendaDex.Media.NetWork;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.Web.BehindCode.Utility
{
    static partial class MediaServerTool
    {
        /// <summary>
        /// Shared by every method of the partial class, including the nested TaskManager, which
        /// logs through this same field.
        /// </summary>
        static Logger nlog = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// 中转
        /// </summary>
        public static TransitResponseModel Transit(int transitType, string deviceId, string content)
        {
            // Socket creation, Connect and the first Send happen before the try block, so a
            // refused connection or a bad address in WebConfiguration throws to the caller instead
            // of producing the null result.
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            TransitRequestModel requestModel = new TransitRequestModel();
            requestModel.To = deviceId;
            requestModel.TransitType = transitType;
            // Every transit request built in this class uses ExpiredSeconds 60 and Flag 0; in the
            // wrappers below, success is judged from the Flag of the reply, not this one.
            requestModel.ExpiredSeconds = 60;
            requestModel.Flag = 0;
            requestModel.Content = content;
            // The outer frame code is RequestSpecific; the command the device should act on
            // travels inside the model as TransitType, so callers such as Stop only vary that
            // field.
            byte[] data = MessageHelper.Pack((int)RendaDex.Media.Constant.Protocols.RequestSpecific, requestModel);

            // WebConfiguration.Timeout is in seconds and the socket wants milliseconds: a Timeout
            // of 10 gives 10000 ms for each blocking send and receive.
            socket.ReceiveTimeout = WebConfiguration.Timeout * 1000;
            socket.SendTimeout = WebConfiguration.Timeout * 1000;

            IPEndPoint ip = new IPEndPoint(IPAddress.Parse(WebConfiguration.Adress), WebConfiguration.Port);
            socket.Connect(ip);
            RendaDex.Media.NetWork.TCPSafeOperator.Send(socket, data);

            // The loop runs once and repeats only when the reply is ProgramNotExist or
            // TransitFailure, because each pass resets the flag and only those two cases set it
            // again; the next frame on the same socket is then read. Any other reply type ends the
            // loop after one frame.
            bool isOver = true;
            TransitResponseModel novRes = null;
            try
            {
                while (isOver)
                {
                    isOver = false;

                    #region 接收数据包

                    // Reply header: 4 bytes of message type, then 4 bytes of body length, both
                    // big-endian. On a little-endian host the bytes 00 00 00 2A become 42 after
                    // NetworkToHostOrder. A length of zero or less leaves data null and no body is
                    // read.
                    data = RendaDex.Media.NetWork.TCPSafeOperator.Receive(socket, 4);
                    int type = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(data, 0));
                    data = RendaDex.Media.NetWork.TCPSafeOperator.Receive(socket, 4);
                    int length = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(data, 0));
                    data = null;
                    if (0 < length)
                    {
                        data = RendaDex.Media.NetWork.TCPSafeOperator.Receive(socket, length);
                    }
                    #endregion
                    // Values with no matching case, and the listed status notifications such as
                    // ClientOff, pass through without setting a result, so novRes stays null and
                    // the loop ends.
                    switch ((RendaDex.Media.Constant.Protocols)type)
                    {
                        case Protocols.ClientOff:
                        case Protocols.ProViewPlay:
                        case Protocols.ProViewPause:
                        case Protocols.ProViewStop:
                        case Protocols.ProRunRntime:
                            break;
                        case Protocols.ProgramNotExist:
                        case Protocols.TransitFailure:
                            isOver = true;
                            break;
                        // Only a TransitSuccess reply with a body produces a response object; a
                        // success frame with length 0 still returns null to the caller.
                        case Protocols.TransitSuccess:
                            if (data != null)
                            {
                                novRes = MessageHelper.Unpack<TransitResponseModel>(data);
                            }
                            break;
                        case Protocols.SendSoftware:
                            break;
                        case Protocols.NotifyClient:
                            break;
                        default:
                            break;
                    }
                }
                // The closing TransitEnd frame goes through Socket.Send directly and carries no
                // body; it is sent after whatever reply ended the loop, failures included.
                socket.Send(MessageHelper.Pack((int)RendaDex.Media.Constant.Protocols.TransitEnd));
                //S结束后 服务端无需返回
            }
            catch
            {

            }
            finally
            {
                // The catch above discards every exception, so null is the only failure signal
                // callers get. Shutdown runs only if the socket connected.
                if (socket != null)
                {
                    if (socket.Connected)
                        socket.Shutdown(SocketShutdown.Both);
                    socket.Close();
                    socket.Dispose();
                }
            }

            return novRes;
        }

        /// <summary>
        /// 中转
        /// </summary>
        public static bool TransitAsyn(int transitType, List<string> deviceIds, string content)
        {
            // An empty list counts as success with no connection made; a null list throws
            // NullReferenceException here.
            if (deviceIds.Count == 0) return true;
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            socket.ReceiveTimeout = WebConfiguration.Timeout * 1000;
            socket.SendTimeout = WebConfiguration.Timeout * 1000;
            // Starts false and is only ever set to true, so one acknowledged device makes the
            // whole call succeed: for three devices where only the second answers
            // TransitAsynRecieved, the result is true.
            bool result = false;
            try
            {
                IPEndPoint ip = new IPEndPoint(IPAddress.Parse(WebConfiguration.Adress), WebConfiguration.Port);
                // One connection serves the whole list; each device gets its own request and the
                // method waits for that device's reply frame before sending the next, so a timeout
                // on one device ends the loop and the remaining devices are not contacted.
                socket.Connect(ip);
                foreach (var deviceId in deviceIds)
                {
                    TransitRequestModel requestModel = new TransitRequestModel();
                    requestModel.To = deviceId;
                    requestModel.TransitType = transitType;
                    requestModel.ExpiredSeconds = 60;
                    requestModel.Flag = 0;
                    requestModel.Content = content;
                    // Frame code TransitAsynRequest; the body of each reply is read so the next
                    // header read starts at the right byte, but it is never unpacked.
                    byte[] data = MessageHelper.Pack((int)RendaDex.Media.Constant.Protocols.TransitAsynRequest, requestModel);
                    RendaDex.Media.NetWork.TCPSafeOperator.Send(socket, data);

                    #region 接收数据包

                    data = RendaDex.Media.NetWork.TCPSafeOperator.Receive(socket, 4);
                    int type = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(data, 0));
                    data = RendaDex.Media.NetWork.TCPSafeOperator.Receive(socket, 4);
                    int length = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(data, 0));
                    data = null;
                    if (0 < length)
                    {
                        data = RendaDex.Media.NetWork.TCPSafeOperator.Receive(socket, length);
                    }
                    #endregion
                    // Only TransitAsynRecieved changes the result; every other reply type leaves
                    // it as it was before this device.
                    switch ((RendaDex.Media.Constant.Protocols)type)
                    {
                        case Protocols.ClientOff:
                        case Protocols.ProViewPlay:
                        case Protocols.ProViewPause:
                        case Protocols.ProViewStop:
                            break;
                        case Protocols.TransitAsynRecieved:
                            result = true;
                            break;

                        default:
                            break;
                    }
                }
                //S结束后 服务端无需返回
                socket.Send(MessageHelper.Pack((int)RendaDex.Media.Constant.Protocols.TransitEnd));
            }
            catch (SocketException SE)
            {
                // Only SocketException is caught and logged; other exceptions, such as a
                // FormatException from IPAddress.Parse, reach the caller after the finally block
                // runs.
                nlog.Error(SE.ToString());
            }
            finally
            {
                // Shutdown and Close run only on a still-connected socket; Dispose runs in every
                // case.
                if (socket != null && socket.Connected)
                {
                    socket.Shutdown(SocketShutdown.Both);
                    socket.Close();
                }

                socket.Dispose();
            }

            return result;
        }

        /// <summary>
        /// 中转
        /// </summary>
        public static bool TransitSync(int transitType, string deviceId, string content,out string outContent)
        {
            // These are the values returned on every failure path: false and an empty string. A
            // null, empty or whitespace deviceId returns them before any socket is created.
            bool result = false;
            outContent = string.Empty;
            if (string.IsNullOrWhiteSpace(deviceId)) return false;
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                TransitRequestModel requestModel = new TransitRequestModel();
                requestModel.To = deviceId;
                requestModel.TransitType = transitType;
                requestModel.ExpiredSeconds = 60;
                requestModel.Flag = 0;
                requestModel.Content = content;
                byte[] data = MessageHelper.Pack((int)RendaDex.Media.Constant.Protocols.RequestSpecific, requestModel);
                // The chained assignment gives both timeouts the same value, Timeout seconds
                // converted to milliseconds.
                socket.ReceiveTimeout = socket.SendTimeout = WebConfiguration.Timeout * 1000;
                IPEndPoint ip = new IPEndPoint(IPAddress.Parse(WebConfiguration.Adress), WebConfiguration.Port);
                // Logs the endpoint and, further down, the length of each received piece and the
                // reply type at Info level on every call.
                nlog.Info(WebConfiguration.Adress + " " + WebConfiguration.Port);
                nlog.Info("data长度1='{0}'", data.Length);
                socket.Connect(ip);
                RendaDex.Media.NetWork.TCPSafeOperator.Send(socket, data);

                bool isOver = true;
                TransitResponseModel novRes = null;
                // Same repeat rule as in Transit: a ProgramNotExist or TransitFailure reply makes
                // it read another frame, anything else stops after one.
                while (isOver)
                {
                    isOver = false;

                    #region 接收数据包

                    data = RendaDex.Media.NetWork.TCPSafeOperator.Receive(socket, 4);
                    nlog.Info("data长度2='{0}'", data.Length);
                    int type = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(data, 0));
                    data = RendaDex.Media.NetWork.TCPSafeOperator.Receive(socket, 4);
                    nlog.Info("data长度3='{0}'", data.Length);
                    int length = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(data, 0));
                    nlog.Info("length值='{0}'", length);
                    data = null;
                    if (0 < length)
                    {
                        data = RendaDex.Media.NetWork.TCPSafeOperator.Receive(socket, length);
                        nlog.Info("data长度4='{0}'", data.Length);
                    }
                    nlog.Info("type值='{0}'", type);
                    #endregion
                    switch ((RendaDex.Media.Constant.Protocols)type)
                    {
                        case Protocols.ClientOff:
                        case Protocols.ProViewPlay:
                        case Protocols.ProViewPause:
                        case Protocols.ProViewStop:
                            break;
                        case Protocols.ProgramNotExist:
                        case Protocols.TransitFailure:
                            isOver = true;
                            break;
                        // Success needs both a TransitSuccess type and a non-empty body; the
                        // response's Content is copied to outContent only then.
                        case Protocols.TransitSuccess:
                            if (data != null)
                            {
                                novRes = MessageHelper.Unpack<TransitResponseModel>(data);
                                result = true;
                                outContent = novRes.Content;
                            }
                            break;
                        default:
                            break;
                    }
                }
                socket.Send(MessageHelper.Pack((int)RendaDex.Media.Constant.Protocols.TransitEnd));
            }
            catch (Exception SE)
            {
                // Every exception type is caught here, unlike TransitAsyn, so connect and parse
                // failures also come back as false with the error logged.
                nlog.Error(SE);
            }
            finally
            {
                if (socket != null)
                {
                    if (socket.Connected)
                        socket.Shutdown(SocketShutdown.Both);
                    socket.Close();
                }
            }

            return result;
        }

        /// <summary>
        /// 中转
        /// </summary>
        public static bool RtcTransitAsyn(int transitType, List<string> deviceIds, string content)
        {
            // Performs the same exchange as TransitAsyn: an empty list returns true, one
            // connection serves all devices, and the result is true once any device answers
            // TransitAsynRecieved.
            if (deviceIds.Count == 0) return true;
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            socket.ReceiveTimeout = WebConfiguration.Timeout * 1000;
            socket.SendTimeout = WebConfiguration.Timeout * 1000;
            bool result = false;
            try
            {
                IPEndPoint ip = new IPEndPoint(IPAddress.Parse(WebConfiguration.Adress), WebConfiguration.Port);
                socket.Connect(ip);
                foreach (var deviceId in deviceIds)
                {
                    TransitRequestModel requestModel = new TransitRequestModel();
                    requestModel.To = deviceId;
                    requestModel.TransitType = transitType;
                    requestModel.ExpiredSeconds = 60;
                    requestModel.Flag = 0;
                    requestModel.Content = content;
                    byte[] data = MessageHelper.Pack((int)RendaDex.Media.Constant.Protocols.TransitAsynRequest, requestModel);
                    RendaDex.Media.NetWork.TCPSafeOperator.Send(socket, data);

                    #region 接收数据包

                    data = RendaDex.Media.NetWork.TCPSafeOperator.Receive(socket, 4);
                    int type = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(data, 0));
                    data = RendaDex.Media.NetWork.TCPSafeOperator.Receive(socket, 4);
                    int length = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(data, 0));
                    data = null;
                    if (0 < length)
                    {
                        data = RendaDex.Media.NetWork.TCPSafeOperator.Receive(socket, length);
                    }
                    #endregion
                    switch ((RendaDex.Media.Constant.Protocols)type)
                    {
                        case Protocols.ClientOff:
                        case Protocols.ProViewPlay:
                        case Protocols.ProViewPause:
                        case Protocols.ProViewStop:
                            break;
                        case Protocols.TransitAsynRecieved:
                            result = true;
                            break;

                        default:
                            break;
                    }
                }
                //S结束后 服务端无需返回
                socket.Send(MessageHelper.Pack((int)RendaDex.Media.Constant.Protocols.TransitEnd));
            }
            catch (SocketException SE)
            {
                // As in TransitAsyn, exceptions other than SocketException are not caught and
                // reach the caller.
                nlog.Error(SE.ToString());
            }
            finally
            {
                if (socket != null && socket.Connected)
                {
                    socket.Shutdown(SocketShutdown.Both);
                    socket.Close();
                }

                socket.Dispose();
            }

            return result;
        }

        /// <summary>
        /// 推送节目
        /// </summary>
        public static bool SynchronizeProgram(string deviceId)
        {
            // Success requires a TransitSuccess reply whose response Flag is nonzero; a null
            // response from Transit, or Flag 0, gives false. The request itself carries no
            // content.
            var res = Transit((int)RendaDex.Media.Constant.Protocols.ProgramChanged, deviceId, null);
            return res != null && res.Flag != 0;
        }

        /// <summary>
        /// The list overload goes through TransitAsyn, so it succeeds when at least one device
        /// acknowledges, and an empty list succeeds immediately.
        /// </summary>
        public static bool SynchronizeProgram(List<string> deviceIds)
        {
            return TransitAsyn((int)(int)RendaDex.Media.Constant.Protocols.ProgramChanged, deviceIds, null);
        }

        /// <summary>
        /// 推送广告列表
        /// </summary>
        public static bool SynchronizeAdList(List<string> deviceIds)
        {
            // The catch covers exceptions TransitAsyn lets through, such as a null list or an
            // unparseable address, turning them into false with a log entry.
            try
            {
                return TransitAsyn((int)RendaDex.Media.Constant.Protocols.AdProgramChanged, deviceIds, null);
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// 插播节目
        /// </summary>
        public static bool EmergencyProgram(string mac, string programName)
        {
            // The program name travels as the request Content and the mac is used as the target
            // device id.
            var res = Transit((int)RendaDex.Media.Constant.Protocols.EmergencyProgram, mac, programName);
            return res != null && res.Flag != 0;
        }

        /// <summary>
        /// 发送通讯通行证更新
        /// </summary>
        public static bool SendFacePass(List<string> deviceIds, string content)
        {
            // The same content is sent unchanged to every device in the list.
            return TransitAsyn((int)RendaDex.Media.Constant.Protocols.FACE_PASS_UPDATE, deviceIds, content);
        }

        /// <summary>
        /// 列出所有在线播放器
        /// </summary>
        public static List<string> GetOnlinePlayers()
        {
            // Starts as an empty list so that the early returns below, taken when a header read
            // yields null, give an empty result rather than null; the finally block still closes
            // the socket.
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            List<string> deviceIds = new List<string>();
            try
            {
                #region 获取列表

                byte[] data = MessageHelper.Pack((int)RendaDex.Media.Constant.Protocols.PlayerQuery);

                socket.SendTimeout = socket.ReceiveTimeout = WebConfiguration.Timeout * 1000;
                IPEndPoint ip = new IPEndPoint(IPAddress.Parse(WebConfiguration.Adress), WebConfiguration.Port);
                socket.Connect(ip);
                RendaDex.Media.NetWork.TCPSafeOperator.Send(socket, data);

                #region 接收数据包

                data = RendaDex.Media.NetWork.TCPSafeOperator.Receive(socket, 4);
                if (data == null)
                    return deviceIds;
                int type = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(data, 0));
                data = RendaDex.Media.NetWork.TCPSafeOperator.Receive(socket, 4);
                if (data == null)
                    return deviceIds;
                int length = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(data, 0));
                data = null;
                // The body is read and unpacked only for a PlayerReturned reply with a positive
                // length; any other reply returns the empty list and leaves its body bytes unread.
                if (0 < length && type == (int)RendaDex.Media.Constant.Protocols.PlayerReturned)
                {
                    data = RendaDex.Media.NetWork.TCPSafeOperator.Receive(socket, length);
                    if (data != null)
                        deviceIds = MessageHelper.Unpack<List<string>>(data);
                }

                #endregion
                // Sends the bodyless PlayerReturnEnded frame before returning, whether or not a
                // list was received.
                RendaDex.Media.NetWork.TCPSafeOperator.Send(socket, MessageHelper.Pack((int)RendaDex.Media.Constant.Protocols.PlayerReturnEnded));

                #endregion
                return deviceIds;
            }
            catch (SocketException SE)
            {
                nlog.Error(SE.ToString());
            }
            catch (Exception E)
            {
                nlog.Error(E);
            }
            finally
            {
                if (socket != null)
                {
                    if (socket.Connected)
                        socket.Shutdown(SocketShutdown.Both);
                    socket.Close();
                    socket.Dispose();
                }
            }

            // Reached only after an exception was logged; every normal path returns from inside
            // the try block.
            return new List<string>();
        }

        /// <summary>
        /// 强制关机
        /// </summary>
        public static bool Stop(string mac)
        {
            // Stop, Play, Pause, Reboot and Shutdown follow this same pattern: a single-device
            // Transit with the command code as TransitType and no content, true only for a success
            // reply with a nonzero Flag.
            var res = Transit((int)RendaDex.Media.Constant.Protocols.ForceStop, mac, null);
            return res != null && res.Flag != 0;
        }

        /// <summary>
        /// 强制开机
        /// </summary>
        public static bool Play(string mac)
        {
            var res = Transit((int)RendaDex.Media.Constant.Protocols.ForcePlay, mac, null);
            return res != null && res.Flag != 0;
        }

        /// <summary>
        /// 强制暂停
        /// </summary>
        public static bool Pause(string mac)
        {
            var res = Transit((int)RendaDex.Media.Constant.Protocols.ForePause, mac, null);
            return res != null && res.Flag != 0;
        }

        /// <summary>
        /// 重新启动
        /// </summary>
        public static bool Reboot(string mac)
        {
            var res = Transit((int)RendaDex.Media.Constant.Protocols.ForceReboot, mac, null);
            return res != null && res.Flag != 0;
        }

        /// <summary>
        /// 关闭系统
        /// </summary>
        public static bool Shutdown(string mac)
        {
            var res = Transit((int)RendaDex.Media.Constant.Protocols.ForceShutdown, mac, null);
            return res != null && res.Flag != 0;
        }

        /// <summary>
        /// 获取音量大小
        /// </summary>
        public static string GetVolume(string mac)
        {
            // Returns the response Content as it came, or null when Transit produced no response.
            var res = Transit((int)RendaDex.Media.Constant.Protocols.VolumeQuery, mac, null);
            if (res != null)
                return res.Content;
            else
                return null;
        }

        /// <summary>
        /// 设置音量大小
        /// </summary>
        public static string SetVolume(string mac, string volumeString)
        {
            // Uses the same VolumeQuery code as GetVolume; the only difference on the wire is that
            // volumeString is sent as Content.
            var res = Transit((int)RendaDex.Media.Constant.Protocols.VolumeQuery, mac, volumeString);
            if (res != null)
                return res.Content;
            else
                return null;
        }

        /// <summary>
        /// 通知播放器节目属性改变
        /// </summary>
        public static bool NotifyPlayerInformationChanged(string deviceId)
        {
            // Same single-device pattern as Stop, with ProgramAttrChanged as the transit type.
            var res = Transit((int)RendaDex.Media.Constant.Protocols.ProgramAttrChanged, deviceId, null);
            return res != null && res.Flag != 0;
        }

        /// <summary>
        /// Multi-device form: delivery through TransitAsyn with the content attached, true if any
        /// device acknowledges.
        /// </summary>
        public static bool NotifyPlayerInformationChanged(List<string> deviceIds, string content)
        {
            return TransitAsyn((int)RendaDex.Media.Constant.Protocols.ProgramAttrChanged, deviceIds, content);
        }


        #region 视频预览转换

        /// <summary>
        /// 任务目录
        /// </summary>
        static string ConvertRootFolder
        {
            // Resolves to a Tasks folder beside the site folder: for a base directory of
            // C:\site\web\, GetParent returns C:\site\web because of the trailing separator, and
            // .Parent gives C:\site, so the result is C:\site\Tasks. FileHelper.CreateFolder is
            // called on every read of the property.
            get
            {
                var path = System.IO.Path.Combine(
                    System.IO.Directory.GetParent(System.AppDomain.CurrentDomain.BaseDirectory).Parent.FullName
                    , "Tasks");
                FileHelper.CreateFolder(path);
                return path;
            }
        }

        static string DocumentConvertFolder
        {
            get
            {
                // Each read also calls FileHelper.CreateFolder on this subfolder and, through
                // ConvertRootFolder, on the root.
                var path = System.IO.Path.Combine(ConvertRootFolder, "DocumentConvert");
                FileHelper.CreateFolder(path);
                return path;
            }
        }

        /// <summary>
        /// 任务目录
        /// </summary>
        static string VideoConvertFolder
        {
            get
            {
                // Built the same way as DocumentConvertFolder, under the same Tasks root.
                var path = System.IO.Path.Combine(ConvertRootFolder, "VideoConvert");
                FileHelper.CreateFolder(path);
                return path;
            }
        }

        /// <summary>
        /// Only queues work: it writes a VideoConvertModel as an XML .tk file into the video task
        /// folder and returns true once that file is written, not when any conversion has run. Any
        /// exception, including one from the folder properties, is logged and returns false.
        /// </summary>
        public static bool MakeConvertTask(string sourceFile, string targetFile)
        {
            try
            {
                //在素材处生成flv和预览图
                var targetFolder = System.IO.Path.GetDirectoryName(targetFile);
                // Output names are derived from targetFile. With ConvertVideoToMp4 on,
                // D:\m\clip.avi gives D:\m\clip.mp4, D:\m\clip.mp4.preview.flv and
                // D:\m\clip.mp4.preview.jpg; with it off, the full name is kept and Mp4 is left
                // unset, giving D:\m\clip.avi.preview.flv and D:\m\clip.avi.preview.jpg.
                var targetFileWithoutExt = System.IO.Path.Combine(
                    targetFolder, System.IO.Path.GetFileNameWithoutExtension(targetFile));
                // Every video task written here sets DeleteSource to true.
                var model = new VideoConvertModel
                {
                    SourceFile = sourceFile,
                    DeleteSource = true,
                };
                if (WebConfiguration.ConvertVideoToMp4)
                {
                    model.Flv = targetFileWithoutExt + ".mp4.preview.flv";
                    model.Mp4 = targetFileWithoutExt + ".mp4";
                    model.Jpg = targetFileWithoutExt + ".mp4.preview.jpg";
                }
                else
                {
                    model.Flv = targetFile + ".preview.flv";
                    model.Jpg = targetFile + ".preview.jpg";
                }

                var taskFile = FileHelper.GetTempFile_TempFolder(VideoConvertFolder) + ".tk";
                XmlHelper.ToFile(model, taskFile);
                return true;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// Same queueing approach as MakeConvertTask: the model holding the source file and output
        /// directory is written as a .tk XML file into the document task folder, and true means
        /// only that the file was written.
        /// </summary>
        public static bool ConvertDocument(string sourceFile, string outputDirectory)
        {
            try
            {
                var model = new DocumentConvertModel()
                {
                    SourceFile = sourceFile,
                    OutputDirectory = outputDirectory,
                };
                var taskFile = FileHelper.GetTempFile_TempFolder(DocumentConvertFolder) + ".tk";
                XmlHelper.ToFile(model, taskFile);
                return true;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                return false;
            }
        }

        #endregion

        #region 背影采集

        /// <summary>
        /// Sends a bodyless CollectQuery and judges success from the reply type alone:
        /// CollectReturned gives true. The reply body, if any, is not read, and CollectReturnEnded
        /// is sent either way.
        /// </summary>
        public static bool CollectArea()
        {
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                byte[] data = MessageHelper.Pack((int)RendaDex.Media.Constant.Protocols.CollectQuery);
                socket.SendTimeout = socket.ReceiveTimeout = WebConfiguration.Timeout * 1000;
                IPEndPoint ip = new IPEndPoint(IPAddress.Parse(WebConfiguration.Adress), WebConfiguration.Port);
                socket.Connect(ip);
                RendaDex.Media.NetWork.TCPSafeOperator.Send(socket, data);

                #region 接收数据包

                data = RendaDex.Media.NetWork.TCPSafeOperator.Receive(socket, 4);
                int type = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(data, 0));
                data = RendaDex.Media.NetWork.TCPSafeOperator.Receive(socket, 4);
                int length = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(data, 0));
                bool result = false;
                if (type == (int)RendaDex.Media.Constant.Protocols.CollectReturned)
                {
                    result = true;
                }
                #endregion
                RendaDex.Media.NetWork.TCPSafeOperator.Send(socket, MessageHelper.Pack((int)RendaDex.Media.Constant.Protocols.CollectReturnEnded));

                return result;
            }
            catch (SocketException SE)
            {
                // Only SocketException is caught; other exceptions leave the method after the
                // finally block closes the socket.
                nlog.Error(SE);
                return false;
            }
            finally
            {
                if (socket != null)
                {
                    if (socket.Connected)
                        socket.Shutdown(SocketShutdown.Both);
                    socket.Close();
                    socket.Dispose();
                }
            }
        }

        /// <summary>
        /// Same exchange as CollectArea, but the CollectQuery frame carries a CollectDataModel with
        /// the given ids and collector names, and every exception type is caught, logged and
        /// returned as false.
        /// </summary>
        public static bool CollectData(List<String> ids, params string[] collectors)
        {
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                // An empty collector list returns false without connecting. The finally block
                // still closes the socket.
                if (collectors.Length == 0) return false;
                // Ids is assigned the caller's list as given, and the collector names are appended
                // to the model's Collectors list.
                var requestModel = new CollectDataModel { Ids = ids };
                requestModel.Collectors.AddRange(collectors);
                byte[] data = MessageHelper.Pack((int)RendaDex.Media.Constant.Protocols.CollectQuery, requestModel);
                socket.SendTimeout = socket.ReceiveTimeout = WebConfiguration.Timeout * 1000;
                IPEndPoint ip = new IPEndPoint(IPAddress.Parse(WebConfiguration.Adress), WebConfiguration.Port);
                socket.Connect(ip);
                RendaDex.Media.NetWork.TCPSafeOperator.Send(socket, data);

                #region 接收数据包

                data = RendaDex.Media.NetWork.TCPSafeOperator.Receive(socket, 4);
                int type = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(data, 0));
                data = RendaDex.Media.NetWork.TCPSafeOperator.Receive(socket, 4);
                int length = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(data, 0));
                bool result = false;
                if (type == (int)RendaDex.Media.Constant.Protocols.CollectReturned)
                {
                    result = true;
                }
                #endregion
                RendaDex.Media.NetWork.TCPSafeOperator.Send(socket, MessageHelper.Pack((int)RendaDex.Media.Constant.Protocols.CollectReturnEnded));

                return result;
            }
            catch (Exception E)
            {
                nlog.Error(E);
                return false;
            }
            finally
            {
                if (socket != null)
                {
                    if (socket.Connected)
                        socket.Shutdown(SocketShutdown.Both);
                    socket.Close();
                    socket.Dispose();
                }
            }
        }

        #endregion

        #region FileInterNet文件互联网

        /// <summary>
        /// 获取LED在线列表
        /// </summary>
        public static List<String> GetOnlineLED()
        {
            try
            {
                // This wrapper adds a catch-all around GetOnlinePlayers, so even an exception
                // raised while closing the socket there gives an empty list.
                return GetOnlinePlayers();
            }
            catch
            {
                return new List<string>();
            }
        }

        /// <summary>
        /// 触发异步请求
        /// </summary>
        public static bool LEDTransitAsyn(int transitType, string deviceId, string sender)
        {
            // Socket setup and IPAddress.Parse run before the try block, so a bad configured
            // address throws to the caller; failures after that point become false.
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            socket.ReceiveTimeout = socket.SendTimeout = WebConfiguration.Timeout * 1000;
            IPEndPoint ip = new IPEndPoint(IPAddress.Parse(WebConfiguration.Adress), WebConfiguration.Port);
            try
            {
                TransitRequestModel requestModel = new TransitRequestModel();
                requestModel.To = deviceId;
                requestModel.TransitType = transitType;
                requestModel.ExpiredSeconds = 60;
                requestModel.Flag = 0;
                requestModel.Content = sender;
                // The frame code is LEDTransitAsynRequest and sender travels as Content; success
                // is judged only from the reply type, which must be LEDTransitAsynReturned, and
                // the body is read but not unpacked.
                byte[] data = MessageHelper.Pack((int)RendaDex.Media.Constant.Protocols.LEDTransitAsynRequest, requestModel);
                socket.Connect(ip);
                RendaDex.Media.NetWork.TCPSafeOperator.Send(socket, data);

                #region 接收数据包

                data = RendaDex.Media.NetWork.TCPSafeOperator.Receive(socket, 4);
                int type = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(data, 0));
                data = RendaDex.Media.NetWork.TCPSafeOperator.Receive(socket, 4);
                int length = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(data, 0));
                data = null;
                if (0 < length)
                {
                    data = RendaDex.Media.NetWork.TCPSafeOperator.Receive(socket, length);
                }
                #endregion
                socket.Send(MessageHelper.Pack((int)RendaDex.Media.Constant.Protocols.TransitEnd));

                // The socket is closed before the finally block runs, so that block skips Shutdown.
                socket.Close();
                return type == (int)RendaDex.Media.Constant.Protocols.LEDTransitAsynReturned;
            }
            catch
            {
                return false;
            }
            finally
            {
                // Any error from Shutdown, Close or Dispose here is discarded, so the value
                // already returned by the try or catch block stands.
                try
                {
                    if (socket != null)
                    {
                        if (socket.Connected)
                            socket.Shutdown(SocketShutdown.Both);
                        socket.Close();
                        socket.Dispose();
                    }
                }
                catch
                { }
            }
        }

        /// <summary>
        /// 触发同步请求
        /// </summary>
        public static bool LEDTransit(int transitType, LEDModel ledModel, string content, ref string errorMessage)
        {
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            // Timeouts are fixed at 70000 ms here instead of being taken from
            // WebConfiguration.Timeout.
            socket.ReceiveTimeout = socket.SendTimeout = 70000;
            IPEndPoint ip = new IPEndPoint(IPAddress.Parse(WebConfiguration.Adress), WebConfiguration.Port);
            try
            {
                TransitRequestModel requestModel = new TransitRequestModel();
                requestModel.To = ledModel.DeviceId;
                requestModel.TransitType = transitType;
                requestModel.ExpiredSeconds = 60;
                requestModel.Flag = 0;
                requestModel.Content = content;
                // Besides Content, the request carries the whole ledModel serialized by
                // ObjectHelper in Data and the site's physical root path in Remark.
                requestModel.Data = ObjectHelper.SerializeObject(ledModel);
                // MapPath needs a live request: outside one, HttpContext.Current is null, the
                // NullReferenceException lands in the bare catch and the method returns false.
                requestModel.Remark = HttpContext.Current.Request.MapPath("/");
                byte[] data = MessageHelper.Pack((int)RendaDex.Media.Constant.Protocols.LEDTransitAsynRequest, requestModel);
                socket.Connect(ip);
                RendaDex.Media.NetWork.TCPSafeOperator.Send(socket, data);

                #region 接收数据包

                data = RendaDex.Media.NetWork.TCPSafeOperator.Receive(socket, 4);
                int type = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(data, 0));
                data = RendaDex.Media.NetWork.TCPSafeOperator.Receive(socket, 4);
                int length = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(data, 0));
                data = null;
                if (0 < length)
                {
                    data = RendaDex.Media.NetWork.TCPSafeOperator.Receive(socket, length);
                    // errorMessage is only overwritten when the reply has a body; otherwise the
                    // caller's value passes through unchanged because the parameter is ref. An
                    // unpack failure here returns false.
                    var resModel = MessageHelper.Unpack<TransitResponseModel>(data);
                    errorMessage = resModel.Remark;
                }
                #endregion
                socket.Send(MessageHelper.Pack((int)RendaDex.Media.Constant.Protocols.TransitEnd));

                socket.Close();
                // The result depends only on the reply type, so a LEDTransitAsynReturned reply
                // that also set errorMessage from its Remark still returns true.
                return type == (int)RendaDex.Media.Constant.Protocols.LEDTransitAsynReturned;
            }
            catch
            {
                return false;
            }
            finally
            {
                try
                {
                    if (socket != null)
                    {
                        if (socket.Connected)
                            socket.Shutdown(SocketShutdown.Both);
                        socket.Close();
                        socket.Dispose();
                    }
                }
                catch
                { }
            }
        }

        /// <summary>
        /// 触发同步请求
        /// </summary>
        /// <returns>如果发生异常返回空</returns>
        public static LEDModel OpenConnection(int transitType, LEDModel ledModel, string content)
        {
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            // Three times the configured timeout: with Timeout at 10 s the socket waits up to
            // 30000 ms on each send and receive.
            socket.ReceiveTimeout = socket.SendTimeout = WebConfiguration.Timeout * 1000*3;
            IPEndPoint ip = new IPEndPoint(IPAddress.Parse(WebConfiguration.Adress), WebConfiguration.Port);
            try
            {
                TransitRequestModel requestModel = new TransitRequestModel();
                requestModel.To = ledModel.DeviceId;
                requestModel.TransitType = transitType;
                requestModel.ExpiredSeconds = 60;
                requestModel.Flag = 0;
                requestModel.Content = content;
                requestModel.Data = ObjectHelper.SerializeObject(ledModel);
                byte[] data = MessageHelper.Pack((int)RendaDex.Media.Constant.Protocols.LEDTransitAsynRequest, requestModel);
                socket.Connect(ip);
                RendaDex.Media.NetWork.TCPSafeOperator.Send(socket, data);

                #region 接收数据包

                data = RendaDex.Media.NetWork.TCPSafeOperator.Receive(socket, 4);
                int type = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(data, 0));
                data = RendaDex.Media.NetWork.TCPSafeOperator.Receive(socket, 4);
                int length = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(data, 0));
                data = null;
                if (0 < length)
                {
                    data = RendaDex.Media.NetWork.TCPSafeOperator.Receive(socket, length);
                }
                #endregion
                socket.Send(MessageHelper.Pack((int)RendaDex.Media.Constant.Protocols.TransitEnd));

                // Closing here, before unpacking, means the finally block skips Shutdown and only
                // repeats Close and Dispose.
                socket.Close();
                // The response's Data bytes are deserialized back into an LEDModel and returned;
                // missing Data gives null, and any exception while unpacking is caught below and
                // also gives null.
                data = MessageHelper.Unpack<TransitResponseModel>(data).Data;

                if (data != null)
                    return ObjectHelper.DeserializeObject<LEDModel>(data);


                return null;
            }
            catch
            {
                return null;
            }
            finally
            {
                try
                {
                    if (socket != null)
                    {
                        if (socket.Connected)
                            socket.Shutdown(SocketShutdown.Both);
                        socket.Close();
                        socket.Dispose();
                    }
                }
                catch
                { }
            }
        }

        #endregion
    }
}
