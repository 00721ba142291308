/*
 * Manages directory-package tasks on the media server through the nested TaskManager class, with
 * one short TCP exchange per call to the server named in WebConfiguration. Each call sends a
 * DirectoryPackageTaskModel in a TaskModelRequest frame whose Type selects add, delete or list,
 * reads the 4-byte type and 4-byte length header of the reply, and finishes with a bodyless
 * ReturnEnded frame. A TaskModelReturned reply type means success. Target file paths go to the
 * server as physical paths via MapPath and come back trimmed to site-relative form, so AddTask and
 * ListTask need a current HTTP request to succeed.
 */
using RendaDex.Media.Constant;
using RendaDex.Media.Model.NetWork;
using RendaDex.Media.Serialization;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Web;

namespace RendaDex.Media.Web.BehindCode.Utility
{
    static partial class MediaServerTool
    {
        /// <summary>
        /// Logs through the outer class's nlog field and holds no state of its own.
        /// </summary>
        public static class TaskManager
        {
            /// <summary>
            /// Changes the caller's object before sending: Type becomes Add and the virtual
            /// TargetFile is replaced by the physical path MapPath returns.
            /// </summary>
            public static bool AddTask(DirectoryPackageTaskModel taskModel)
            {
                Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                try
                {
                    taskModel.Type = DirectoryPackageTaskModel.TaskType.Add;
                    taskModel.TargetFile = HttpContext.Current.Request.MapPath(taskModel.TargetFile);
                    byte[] data = MessageHelper.Pack((int)RendaDex.Media.Constant.Protocols.TaskModelRequest, taskModel);

                    socket.SendTimeout = socket.ReceiveTimeout = WebConfiguration.Timeout * 1000;
                    IPEndPoint ip = new IPEndPoint(IPAddress.Parse(WebConfiguration.Adress), WebConfiguration.Port);
                    socket.Connect(ip);
                    RendaDex.Media.NetWork.TCPSafeOperator.Send(socket, data);

                    data = RendaDex.Media.NetWork.TCPSafeOperator.Receive(socket, 4);
                    int type = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(data, 0));
                    data = RendaDex.Media.NetWork.TCPSafeOperator.Receive(socket, 4);
                    int length = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(data, 0));
                    bool result = false;
                    // Success is decided from the reply type alone; the reply body is never read
                    // here.
                    if (type == (int)RendaDex.Media.Constant.Protocols.TaskModelReturned)
                        result = true;
                    RendaDex.Media.NetWork.TCPSafeOperator.Send(socket, MessageHelper.Pack((int)RendaDex.Media.Constant.Protocols.ReturnEnded));

                    return result;
                }
                catch (Exception E)
                {
                    // Any exception, including a missing HttpContext during MapPath, is logged and
                    // reported as false.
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

            /// <summary>
            /// Has no catch block: connection, timeout and parse errors propagate to the caller
            /// once the finally block has closed the socket. The request names the task only by Id.
            /// </summary>
            public static bool Delete(string id)
            {
                bool result = false;

                DirectoryPackageTaskModel taskModel = new DirectoryPackageTaskModel();
                taskModel.Id = id;
                taskModel.Type = DirectoryPackageTaskModel.TaskType.Delete;
                // The request is packed before the socket exists, so a serialization failure
                // throws before any connection is attempted.
                byte[] data = MessageHelper.Pack((int)RendaDex.Media.Constant.Protocols.TaskModelRequest, taskModel);
                Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                try
                {

                    socket.SendTimeout = socket.ReceiveTimeout = WebConfiguration.Timeout * 1000;
                    IPEndPoint ip = new IPEndPoint(IPAddress.Parse(WebConfiguration.Adress), WebConfiguration.Port);
                    socket.Connect(ip);
                    RendaDex.Media.NetWork.TCPSafeOperator.Send(socket, data);

                    data = RendaDex.Media.NetWork.TCPSafeOperator.Receive(socket, 4);
                    int type = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(data, 0));
                    data = RendaDex.Media.NetWork.TCPSafeOperator.Receive(socket, 4);
                    int length = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(data, 0));
                    if (type == (int)RendaDex.Media.Constant.Protocols.TaskModelReturned)
                        result = true;

                    RendaDex.Media.NetWork.TCPSafeOperator.Send(socket, MessageHelper.Pack((int)RendaDex.Media.Constant.Protocols.ReturnEnded));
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

                return result;
            }

            public static List<DirectoryPackageTaskModel> ListTask(string userId)
            {
                Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                try
                {
                    #region 请求数据

                    List<DirectoryPackageTaskModel> tasks = new List<DirectoryPackageTaskModel>();
                    // For a list request the Id field carries the user id and Type GetMyself
                    // selects that user's tasks.
                    DirectoryPackageTaskModel taskModel = new DirectoryPackageTaskModel();
                    taskModel.Id = userId;
                    taskModel.Type = DirectoryPackageTaskModel.TaskType.GetMyself;
                    byte[] data = MessageHelper.Pack((int)RendaDex.Media.Constant.Protocols.TaskModelRequest, taskModel);

                    socket.SendTimeout = socket.ReceiveTimeout = WebConfiguration.Timeout * 1000;
                    IPEndPoint ip = new IPEndPoint(IPAddress.Parse(WebConfiguration.Adress), WebConfiguration.Port);
                    socket.Connect(ip);
                    RendaDex.Media.NetWork.TCPSafeOperator.Send(socket, data);

                    data = RendaDex.Media.NetWork.TCPSafeOperator.Receive(socket, 4);
                    int type = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(data, 0));
                    data = RendaDex.Media.NetWork.TCPSafeOperator.Receive(socket, 4);
                    int length = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(data, 0));
                    data = null;
                    // A body is read and unpacked only for a TaskModelReturned reply with positive
                    // length; otherwise the empty list created above is returned.
                    if (0 < length && type == (int)RendaDex.Media.Constant.Protocols.TaskModelReturned)
                    {
                        data = RendaDex.Media.NetWork.TCPSafeOperator.Receive(socket, length);
                        tasks = MessageHelper.Unpack<List<DirectoryPackageTaskModel>>(data);
                    }
                    RendaDex.Media.NetWork.TCPSafeOperator.Send(socket, MessageHelper.Pack((int)RendaDex.Media.Constant.Protocols.ReturnEnded));

                    #endregion

                    // Turns server-side physical paths back into site-relative URLs. If
                    // MapPath("/") returns D:\site\, the prefix is :\site\ (7 characters, first
                    // character dropped), so D:\site\pkg\a.zip loses its first 7 characters and
                    // becomes /pkg/a.zip with the leading separator kept.
                    string prefix = HttpContext.Current.Request.MapPath("/").Substring(1);
                    for (int i = 0; i < tasks.Count; i++)
                    {
                        // A failure on one entry, such as a null TargetFile or one shorter than
                        // the prefix, is swallowed and leaves that path unchanged.
                        try
                        {
                            tasks[i].TargetFile = tasks[i].TargetFile.Substring(prefix.Length).Replace('\\', '/');
                        }
                        catch { }
                    }

                    return tasks;
                }
                catch
                {
                    // Any failure, including an unreachable server or no current request, yields
                    // an empty list and nothing is logged.
                    return new List<DirectoryPackageTaskModel>();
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

            public static DirectoryPackageTaskModel FindById(string id)
            {
                // Always returns null and makes no request to the server.
                return null;
            }
        }
    }
}
