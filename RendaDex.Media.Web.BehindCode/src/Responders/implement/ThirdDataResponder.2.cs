/*
 * Saves and reads files for third-party pages by delegating to a ThirdDataService looked up from
 * ServiceManager. Process lowercases the action parameter, so values such as Save or READ are also
 * accepted, and routes it to Save or Read. Both handlers report through a ResponseModel. First is
 * true only when the service returns a non-empty string. Fourth holds the message of any caught
 * exception, which is also logged through nlog. The model is always written back.
 */
using System;
using NLog;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Service;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    /// <summary>
    /// 负责第三方页面的文件保存功能
    /// </summary>
    public class ThirdDataResponder : BaseResponder, IResponder
    {
        public string ID
        {
            get
            {
                return "thirdData";
            }
        }

        public void Process()
        {
            var request = System.Web.HttpContext.Current.Request;
            var response = System.Web.HttpContext.Current.Response;

            string action = request.Params.Get("action").ToLower();

            switch (action)
            {
                case "save":
                    this.Save(request, response);
                    break;
                case "read":
                    this.Read(request, response);
                    break;
            }
        }

        /// <summary>
        /// 将第三方提交的数据保存在本地缓存文件夹，并把路径返回给客户端
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void Save(System.Web.HttpRequest request, System.Web.HttpResponse response)
        { 
            ResponseModel responseModel = new ResponseModel();
            string data = request.Params.Get("data");
            string fileName = request.Params.Get("fileName");

            try
            {
                // If the lookup does not yield a ThirdDataService, the as cast gives null and the
                // next call throws inside the try. That failure is then reported like any other.
                ThirdDataService service = ServiceManager.GetByType(typeof(ThirdDataService)) as ThirdDataService;
               
                var result = service.SaveFile(data, fileName);
                // Only success is reported here. The string returned by SaveFile is not copied
                // into the model, so an empty or null result reads as a failed save.
                responseModel.First = !string.IsNullOrEmpty(result);
            }
            catch (Exception e)
            {
                // The exception is logged on the server before its message is sent to the client
                // in Fourth.
                nlog.Error(e);
                responseModel.First = false;
                responseModel.Fourth = e.Message;
            }
            this.ResponseWrite(responseModel);
        }

        private void Read(System.Web.HttpRequest request, System.Web.HttpResponse response)
        {
            ResponseModel responseModel = new ResponseModel();
            string fileName = request.Params.Get("fileName");

            try
            {
                ThirdDataService service = ServiceManager.GetByType(typeof(ThirdDataService)) as ThirdDataService;

                var result = service.ReadFile(fileName);
                // Second receives the content even when it is empty. For example, a file read back
                // as an empty string yields First false with Second empty, while any non-empty
                // text yields First true.
                responseModel.First = !string.IsNullOrEmpty(result);
                responseModel.Second = result;
            }
            catch (Exception e)
            {
                nlog.Error(e);
                responseModel.First = false;
                responseModel.Fourth = e.Message;
            }
            this.ResponseWrite(responseModel);
        }

    }
}
