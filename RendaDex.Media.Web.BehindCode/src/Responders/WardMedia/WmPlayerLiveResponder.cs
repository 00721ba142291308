/*
 * Serves live channel data to the player: the channel list for a device, and the details of one
 * channel. Process lowercases the action and dispatches it. Each handler gets WmPlayerLiveService
 * from ServiceManager and wraps the result in an Interface model. It writes that model as Second
 * of a ResponseModel, or writes First false with the exception message on failure. No
 * CheckLoginOrNot override appears in this class, so login handling comes from BaseResponder.
 */
using System;
using System.Collections.Generic;
using System.Web;
using RendaDex.Media.Model.DB.WM.Player;
using RendaDex.Media.Service;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Web.BehindCode.Utility;
namespace RendaDex.Media.Web.BehindCode.Responders.WardMedia
{
    /// <summary>
    /// 病房直播响应
    /// 播放器专用
    /// </summary>
    public class WmPlayerLiveResponder : BaseResponder, IResponder
    {
        public string ID
        {
            get { return "WardMediaLive"; }
        }

        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            // The action must be present. Only getchannellist and getchannelurl run a handler; any
            // other value does nothing.
            string action = request.Params.Get("action").ToLower();
            switch (action)
            {
                case "getchannellist":
                    GetChannelList(request, response);
                    break;
               
                case "getchannelurl":
                    GetChannelUrl(request, response);
                    break;
  
                    
                default:
                    break;
            }
        }

        /// <summary>
        /// 获取直播频道列表
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void GetChannelList(HttpRequest request, HttpResponse response)
        {

            InterfaceChannels interfaceChannels = new InterfaceChannels();
            ResponseModel responseModel = new ResponseModel();
            try
            {
                string DeviceId = request.Params["DeviceId"];
                WmPlayerLiveService service = ServiceManager.GetByType(typeof(WmPlayerLiveService)) as WmPlayerLiveService;
                // DeviceId is passed as read and may be null. The returned list is wrapped in
                // InterfaceChannels before it is sent.
                List<Channel> channels = service.GetChannelList(DeviceId);

                interfaceChannels.ChannelList = channels;
                responseModel.First = true;
                responseModel.Second = interfaceChannels;
                responseModel.Success = true;
            }
            catch (Exception e)
            {
                nlog.Error(e);
                responseModel.First = false;
                responseModel.Fourth = e.Message;
            }
            ResponseWrite(responseModel, false);
        }

        /// <summary>
        /// 获取频道详情
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void GetChannelUrl(HttpRequest request, HttpResponse response)
        {
            ResponseModel responseModel = new ResponseModel();
            InterfaceChannel interfaceChannel = new InterfaceChannel();
            try
            {
                string ChannelId = request.Params["ChannelId"];
                string DeviceId = request.Params["DeviceId"];

                WmPlayerLiveService service = ServiceManager.GetByType(typeof(WmPlayerLiveService)) as WmPlayerLiveService;

                // Both ChannelId and DeviceId go to the service. Unlike GetChannelList, this path
                // sets First but not Success when it succeeds.
                Channel channel = service.GetChannelUrl(ChannelId, DeviceId);
                interfaceChannel.Channel = channel;

                responseModel.First = true;
                responseModel.Second = interfaceChannel;
            }
            catch (Exception e)
            {
                nlog.Error(e);
                responseModel.First = false;
                responseModel.Fourth = e.Message;
            }
            ResponseWrite(responseModel, false);
        }
    }
}
