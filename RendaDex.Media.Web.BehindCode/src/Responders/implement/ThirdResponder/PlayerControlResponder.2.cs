/*
 * Handles player control requests by reading ctrlCode and either answering from the media server's
 * online player list or relaying a command to a device over TCP. Screenshot, play, stop and pause
 * each become a transit type, which is sent in a message framed as type 301 to the address and
 * port from WebConfiguration. DoSocket then reads framed replies until it gets one that does not
 * ask to continue, acknowledges with message type 1, and turns the TransitResponseModel from a 302
 * frame into a ResponseCode. Each handler ends by writing one ResponseCode through ResponseWrite.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.Net;
using RendaDex.Media.Model.NetWork;
using RendaDex.Media.Serialization;
using RendaDex.Media.NetWork;
using System.IO;
using System.Web;
using System.Drawing;
using RendaDex.Media.Web.BehindCode.Utility;
using RendaDex.Media.Web.BehindCode.Models;

namespace RendaDex.Media.Web.BehindCode.Responders.implement.ThirdResponder
{
    public class PlayerControlResponder : BaseResponder, IResponder
    {
        public string ID
        {
            get { return "playerControl"; }
        }

        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;

            string action = request.Params.Get("ctrlCode");
            // A null or unknown ctrlCode falls to default and returns ErrorCode "1". The four
            // device commands differ only in the transit type they pass, e.g. "stop" sends 303.
            switch (action)
            {
                case "checkOnline":
                    CheckOnline(request, response);
                    break;
                case "getOnlinePlayer":
                    GetOnlinePlayer(request, response);
                    break;
                case "screenshot":
                    DoSocket(101, request, response);
                    break;
                case "play":
                    DoSocket(304, request, response);
                    break;
                case "stop":
                    DoSocket(303, request, response);
                    break;
                case "pause":
                    DoSocket(305, request, response);
                    break;
                default:
                    ResponseWrite(new ResponseCode { ErrorCode = "1", ErrorMsg = "控制码不存在" });
                    break;
            }
        }

        private void GetOnlinePlayer(HttpRequest request, HttpResponse response)
        {
            // Returns the whole online list as Data without setting ErrorCode.
            ResponseCode rc = new ResponseCode();
            rc.Data = MediaServerTool.GetOnlinePlayers();
            ResponseWrite(rc);
        }

        /// <summary>
        /// Decodes the reply body as an image and caches it under a new GUID key with a two-minute
        /// absolute expiry and low priority, so the client receives only the key in Data. A decode
        /// or cache failure sets ErrorCode "1" instead. This method does not write the response;
        /// DoSocket's finally block does.
        /// </summary>
        private void Screenshot(TransitResponseModel resp, HttpRequest request, HttpResponse response, ResponseCode rc)
        {
            try
            {
                MemoryStream ms = new MemoryStream(resp.Data);
                Image img = Image.FromStream(ms);
                string keyString = Guid.NewGuid().ToString();

                HttpContext.Current.Cache.Add(keyString, img, null, DateTime.Now.AddMinutes(2), System.Web.Caching.Cache.NoSlidingExpiration, System.Web.Caching.CacheItemPriority.Low, null);
                rc.Data = keyString;
                rc.ErrorCode = "0";
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                rc.ErrorCode = "1";
                rc.ErrorMsg = "图片缓存失败";
                nlog.Error("PlayerControlResponder.cs---" + ex.ToString());
            }
        }

        private void CheckOnline(HttpRequest request, HttpResponse response)
        {
            string deviceId = request.Params.Get("deviceId");
            ResponseCode rc = new ResponseCode();
            try
            {
                // deviceId is matched exactly against the online list, so the result is "online"
                // only when the same string appears there.
                rc.Data = MediaServerTool.GetOnlinePlayers().Contains(deviceId) ? "online" : "offline";
                rc.ErrorCode = "0";
 
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                rc.ErrorCode = "1";
                rc.ErrorMsg = "服务器错误";
                nlog.Error("PlayerControlResponder.cs---" + ex.ToString());
            }
            finally 
            {
                ResponseWrite(rc);
            }
        }

        private void DoSocket(int transitType, HttpRequest request, HttpResponse response)
        {
            ResponseCode rc = new ResponseCode();
 
            string deviceId = request.Params.Get("deviceId");

            // The socket is created outside the try block so that the finally block can always
            // close it.
            Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            try
            {
                TransitRequestModel transitRequest = new TransitRequestModel();
                transitRequest.To = deviceId;
                transitRequest.TransitType = transitType;
                transitRequest.ExpiredSeconds = 60;
                transitRequest.Flag = 0; 
                transitRequest.Content = string.Empty;

                // Only transit type 501 carries content: the left and right parameters joined by a
                // pipe, e.g. left=10 and right=20 give "10|20". All other types send an empty
                // string.
                switch (transitType)
                {
                    case 501: 
                        transitRequest.Content = request.Params.Get("left") + "|" + request.Params.Get("right"); 
                        break;
                }

                byte[] data = MessageHelper.Pack(301, transitRequest);

                // Timeout is in seconds, but the socket expects milliseconds, so a Timeout of 5
                // gives 5000 ms for both send and receive.
                s.SendTimeout = s.ReceiveTimeout = WebConfiguration.Timeout * 1000;
                IPEndPoint serverDesc = new IPEndPoint(IPAddress.Parse(WebConfiguration.Adress), WebConfiguration.Port);
                s.Connect(serverDesc);
                TCPSafeOperator.Send(s, data);

                bool isSafe = true;
                TransitResponseModel trm = null;

                // Each pass reads one frame: a 4-byte type, a 4-byte length, then the body. The
                // loop repeats only when the frame type is 5 or 303; any other type ends it after
                // that frame.
                while (isSafe)
                {
                    isSafe = false;
           
                    //先取出4个字节代表数据的类型：
                    data = TCPSafeOperator.Receive(s, 4);
                    // Header integers arrive big-endian, so bytes 00 00 01 2E become 302 on a
                    // little-endian host.
                    int type = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(data, 0));

                    //取出4个字节代表数据长度：
                    data = TCPSafeOperator.Receive(s, 4);
                    int length = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(data, 0));

                    data = null;

                    // A zero length leaves data null and reads no body.
                    if (0 < length)
                    {
                        //再根据长度去取数据包的主体：
                        data = TCPSafeOperator.Receive(s, length);
                    }

                    switch (type)
                    {
                        case 0:
                        case 2:
                        case 3:
                        case 4:
                            break;
                        case 5:
                        case 303:
                            //通知要求重新保证安全性
                            isSafe = true;
                            break;
                        case 302:
                            // Only a 302 frame sets trm; if the loop ends without one, trm is
                            // still null when the result switch below runs.
                            trm = MessageHelper.Unpack<TransitResponseModel>(data);
                            break;
                        case 1:
                            break;
                    }
                }

                // Acknowledges receipt by sending message type 1 before the result is interpreted.
                s.Send(MessageHelper.Pack(1));


                switch (transitType)
                {
                    case 101:
                        Screenshot(trm, request, response, rc);
                        break;
                    case 204:
                    case 205:
                    case 303:
                    case 304:
                    case 305:
                    case 406:
                    case 407:
                        // A reply Flag of 1 means success and maps to ErrorCode "0"; any other
                        // flag gives "1".
                        rc.ErrorCode = trm.Flag == 1 ? "0" : "1";
                        break;
                    case 212:
                    case 501:
                    case 502:
                        // These query-style types pass the reply Content through unchanged as
                        // Data.
                        rc.Data = trm.Content;
                        break;
                }
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                rc.ErrorCode = "1";
                rc.ErrorMsg = "服务器错误";
                nlog.Error("PlayerControlResponder.cs---"+ex.ToString());
            }
            finally 
            {
                // Closing the socket and then writing means it is released and one ResponseCode is
                // sent whether or not an exception occurred.
                s.Close();
                ResponseWrite(rc);
            }
        }

    }
}
