/*
 * Lets web clients query and control player devices. Process dispatches on "ctrlCode": checkOnline
 * and getOnlinePlayer answer from MediaServerTool's online list. Screenshot, play, stop and pause
 * go through DoSocket, which sends one packed request over TCP to the server set in
 * WebConfiguration, reads framed replies until a closing frame, and maps the reply into a
 * ResponseCode. Screenshot is a helper called by DoSocket that turns returned image bytes into a
 * cached Image keyed by a GUID. Every path writes one ResponseCode.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Web;
using Newtonsoft.Json;

using RendaDex.Media.Model.Web;
using RendaDex.Media.Service;

using RendaDex.Media.Web.BehindCode.Models;
using RendaDex.Media.NetWork;
using NLog;
using RendaDex.Media.Web.BehindCode.Utility;
using RendaDex.Media.Model;
using RendaDex.Media.Model.NetWork;
using RendaDex.Media.Serialization;

using RendaDex.Media.Constant;

namespace RendaDex.Media.Web.BehindCode.Responders.implement.ThirdResponder
{
    /// <summary>
    /// 播放端控制响应器
    /// </summary>
    public class PlayerControlResponder : BaseResponder ,IResponder
    {
        /// <summary>
        /// 响应器的唯一ID
        /// </summary>
        public string ID
        {
            get{return "playerControl";}
        }

        /// <summary>
        /// 处理
        /// </summary>
        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;

            //获取控制码
            string ctrlCode = request.Params.Get("ctrlCode");

            // The control code is matched case-sensitively. An unknown code returns ErrorCode "1"
            // with the translated "ControlnotExist" message.
            switch (ctrlCode)
            {
                case "checkOnline": //播放端在线检测
                    this.CheckOnline(request, response);
                    break;
                case "getOnlinePlayer": //获取所有在线播放端
                    this.GetOnlinePlayer(request, response);
                    break;
                case "screenshot":
                    this.DoSocket(101, request, response); //播放端截屏
                    break;
                case "play":    //继续播放
                    this.DoSocket(304, request, response);
                    break;
                case "stop":              //停止播放
                    this.DoSocket(303, request, response);
                    break;
                case "pause":               //暂停
                    this.DoSocket(305, request, response);
                    break;
                default:
                    this.ResponseWrite(new ResponseCode(){ErrorCode="1",ErrorMsg=this.tr("ControlnotExist")}); //控制码不存在
                    break;
            }
        }

        private void GetOnlinePlayer(HttpRequest request, HttpResponse response)
        {
            ResponseCode rc = new ResponseCode();

            // The whole online list goes into Data and ErrorCode is left unset. There is no try
            // here, so an exception from GetOnlinePlayers leaves Process.
            rc.Data = MediaServerTool.GetOnlinePlayers();
            this.ResponseWrite(rc);
        }

        /// <summary>
        /// 播放端截屏
        /// </summary>
        /// <param name="resp"></param>
        /// <param name="request"></param>
        /// <param name="response"></param>
        /// <param name="rc"></param>
        private void Screenshot(TransitResponseModel resp,HttpRequest request, HttpResponse response, ResponseCode rc)
        {
            //直接将数据转成图片写在Cache，
            //保存到不同电脑的tmp文件夹里会弄乱数据，因为共享一台服务器上的tmp文件夹
            try
            {
                // If resp is null or its bytes are not a readable image, the exception lands in
                // the catch. The catch sets ErrorCode "1" and the "Imagecachefailed" message.
                MemoryStream ms = new MemoryStream(resp.Data);
                Image large = Image.FromStream(ms);
                string guid = Guid.NewGuid().ToString();
                // The image goes into the shared ASP.NET cache under a fresh GUID with a
                // two-minute absolute expiry and low priority, so memory pressure may remove it
                // sooner. Only the key is put into Data.
                HttpContext.Current.Cache.Add(guid, large, null, DateTime.Now.AddMinutes(2),
                    System.Web.Caching.Cache.NoSlidingExpiration,
                    System.Web.Caching.CacheItemPriority.Low, null);
                rc.Data = guid;
                rc.ErrorCode = "0";
            }
            catch(Exception e)
            {
                nlog.Error(e);
                rc.ErrorCode = "1";
                rc.ErrorMsg = this.tr("Imagecachefailed");//"server端图像缓存失败";
                nlog.Error("PlayerControlResponder.cs---"+ e.ToString());
            }
        }

        /// <summary>
        /// 检测播放端是否在线
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void CheckOnline(HttpRequest request, HttpResponse response)
        {
            string deviceId = request.Params.Get("deviceId");
            ResponseCode rc = new ResponseCode();
            try{
                // A device counts as online only when its exact deviceId string is found in the
                // current online list.
                rc.Data = MediaServerTool.GetOnlinePlayers().Contains(deviceId) ? "online" : "offline";
                rc.ErrorCode = "0";
            }catch(Exception e)
            {
                nlog.Error(e);
                rc.ErrorCode = "1";
                rc.ErrorMsg = this.tr("ServerError");
                nlog.Error("PlayerControlResponder.cs---"+ e.ToString());
            }
            this.ResponseWrite(rc);
        }

        private void DoSocket(int transitType,HttpRequest request, HttpResponse response)
        {
            ResponseCode rc = new ResponseCode();
            TransitRequestModel trm = new TransitRequestModel();

            string deviceId = request.Params.Get("deviceId");

            // The socket is created before the try so that the finally block always closes it,
            // even when Connect or Send throws.
            Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp); 
            try
            {
                trm.To = deviceId;
                trm.TransitType = transitType;
                trm.ExpiredSeconds = 60;
                trm.Flag = 0;
                trm.Content = string.Empty;
                //客户端发起连接请求

                switch (transitType)
                {
                    case 501:
                        //校正端
                        trm.Content = request.Params.Get("left") + "|" + request.Params.Get("right");
                        break;
                   
                }
                // The request addressed to deviceId, with a 60-second expiry and Flag 0, is packed
                // under message type 301.
                byte[] sBuffer = MessageHelper.Pack(301, trm); 
                // Timeout is multiplied by 1000 because socket timeouts are in milliseconds; for
                // example, 30 becomes 30000 ms for both sending and receiving.
                s.SendTimeout = s.ReceiveTimeout = WebConfiguration.Timeout * 1000;
                IPEndPoint endPoint = new IPEndPoint(IPAddress.Parse(WebConfiguration.Adress), WebConfiguration.Port); 
                s.Connect(endPoint); 
                
                TCPSafeOperator.Send(s, sBuffer); 

                bool doContinue = true;
                TransitResponseModel resp = null;
                while (doContinue)
                {
                    doContinue = false;
                    //获取消息类型
                    sBuffer = TCPSafeOperator.Receive( s,4); 
                    // Each reply frame starts with a 4-byte type and a 4-byte length, both
                    // big-endian, so NetworkToHostOrder converts them; the bytes 00 00 01 2E read
                    // as 302.
                    int messageType = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(sBuffer, 0)); 

                    //获取内容尺寸
                    sBuffer = TCPSafeOperator.Receive( s,4); 
                    int contentLength = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(sBuffer, 0)); 

                    //获取内容
                    sBuffer = null;
                    // A zero or negative length leaves sBuffer null, so no body is read for that
                    // frame.
                    if (0 < contentLength)
                    {
                        sBuffer = TCPSafeOperator.Receive( s,contentLength);
                    }

                    //解析内容
                    switch (messageType)
                    {
                        case 0:
                        case 2:
                        case 3:
                        case 4:
                            break;
                        // Types 5 and 303 make the loop read another frame. Every other type,
                        // unknown ones included, ends the loop after that frame, and only a 302
                        // frame fills resp.
                        case 5:
                        case 303:
                            doContinue = true;
                            break;
                        case 302:
                            resp = MessageHelper.Unpack<TransitResponseModel>(sBuffer);
                            break;
                        case 1:
                            break;
                    }
                }
                // After the loop ends, a message packed from 1 is sent on the same socket before
                // the reply is interpreted.
                s.Send(MessageHelper.Pack(1));

                //判断接收的消息类型
                switch (transitType)
                {
                    case 101:
                        this.Screenshot(resp, request, response, rc);
                        break;
                    case 204:
                    case 205:
                    case 303:
                    case 304:
                    case 305:
                    case 406:
                    case 407:
                        // These codes report success only when the reply Flag is 1. If no 302
                        // frame arrived, resp is null, the Flag read throws, and the catch turns
                        // that into ErrorCode "1" with "ServerError".
                        rc.ErrorCode = resp.Flag == 1 ? "0" : "1";
                        break;
                    case 212:
                    case 501:
                    case 502:
                        rc.Data = resp.Content;
                        break;
                    
                }
                
            }
            catch (Exception e)
            {
                nlog.Error(e);
                rc.ErrorCode = "1";
                rc.ErrorMsg = this.tr("ServerError");
                nlog.Error("PlayerControlResponder.cs---"+ e.ToString());
            }
            finally 
            { 
                // The socket is closed on every path, and the response is written afterwards,
                // outside the try.
                s.Close();
            }

            this.ResponseWrite(rc);
        }
    }
}
