/*
 * Returns the system configuration for a player. For action getsystemconfig, it loads the
 * dictionary entries of the device named by DeviceId from WmDictionaryService and sends them
 * wrapped in InterfaceSystemConfig as Second of a ResponseModel.
 */
using System;
using System.Collections.Generic;
using System.Web;
using RendaDex.Media.Model.DB.WM;
using RendaDex.Media.Model.DB.WM.Player;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Serialization;
using RendaDex.Media.Service;
using RendaDex.Media.Constant;
namespace RendaDex.Media.Web.BehindCode.Responders.WardMedia
{
    public class WmPlayerSystemConfigResponder : BaseResponder, IResponder
    {
        public string ID
        {
            get { return "WardMediaSystemConfig"; }
        }
        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            // The action is lowercased, so GetSystemConfig matches, but unlike the other player
            // responders it is not trimmed, so surrounding spaces prevent a match.
            string method = request.Params.Get("action").ToLower();
            switch (method)
            {
                case "getsystemconfig":
                    GetSystemConfig(request, response);
                    break;
            }
        }
        /// <summary>
        /// 查询系统配置信息
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void GetSystemConfig(HttpRequest request, HttpResponse response)
        {
            // The wrapper is filled and attached only on success; on an exception First is false,
            // Fourth holds the message and Success keeps its initial value.
            InterfaceSystemConfig interfaceModel = new InterfaceSystemConfig();
            ResponseModel model = new ResponseModel();
            try
            {
                string deviceId = request.Params["DeviceId"];
                WmDictionaryService service = ServiceManager.GetByType(typeof(WmDictionaryService)) as WmDictionaryService;
                List<WmDictionaryModel> systemConfig = service.GetDictionaryByPlayer(deviceId);
                interfaceModel.systemConfig = systemConfig;
                model.First = true;
                model.Success = true;
                model.Second = interfaceModel;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                model.First = false;
                model.Fourth = ex.Message;
            }
            ResponseWrite(model);
        }
    }
}
