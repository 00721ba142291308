/*
 * Serves "thirdData" requests that store and fetch text files through ThirdDataService. Process
 * lowercases the "action" parameter, so "Save" and "save" both match, and requires
 * CommonPermission for both actions. Save passes the "data" and "fileName" parameters to SaveFile,
 * and Read passes "fileName" to ReadFile as a relative path. Both log any exception, put its
 * message in Fourth and always end with ResponseWrite.
 */
using System;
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
using RendaDex.Media.CommonLibrary;

using RendaDex.Media.Constant;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    /// <summary>
    /// 第三方数据响应器
    /// </summary>
    public class ThirdDataResponder : BaseResponder,IResponder
    {
        /// <summary>
        /// 响应器唯一标识
        /// </summary>
        public string ID
        {
            get {return "thirdData";}
        }



        /// <summary>
        /// 处理
        /// </summary>
        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            string action = request.Params.Get("action").ToLower();
            switch (action)
            {
                case "save":
                    if (this.CheckPermission(this.CommonPermission))
                        this.Save(request, response);
                    break;
                case "read":
                    if (this.CheckPermission(this.CommonPermission))
                        this.Read(request, response);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 保存文件
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void Save(HttpRequest request, HttpResponse response)
        {
            ResponseModel rm = new ResponseModel();

            //客户端发送文件的固定参数
            string content = request.Params.Get("data");
            string fileName = request.Params.Get("fileName");

            try
            {
                // The service is looked up from ServiceManager on every call. If the lookup gives
                // no ThirdDataService, the as-cast yields null, the next call throws, and the
                // catch reports it as a failure.
                ThirdDataService service = ServiceManager.GetByType(typeof(ThirdDataService)) as ThirdDataService;
                string fileDetail = service.SaveFile(content, fileName);
                // Success means SaveFile returned a non-empty string. That string itself is not
                // sent back to the client.
                rm.First = !string.IsNullOrEmpty(fileDetail);
            }
            catch (Exception e)
            {
                nlog.Error(e);
                rm.First = false;
                rm.Fourth = e.Message;                
            }

            this.ResponseWrite(rm);
        }


        /// <summary>
        /// 读取文件
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void Read(HttpRequest request, HttpResponse response)
        {
            ResponseModel rm = new ResponseModel();

            //客户端发送文件的固定参数
            string relativePath = request.Params.Get("fileName");

            try
            {
                ThirdDataService service = ServiceManager.GetByType(typeof(ThirdDataService)) as ThirdDataService;
                // The client's "fileName" value reaches ReadFile unchanged; any resolution of the
                // path happens inside the service.
                string fileContent = service.ReadFile(relativePath);
                // An empty result counts as failure, so an empty string gives First false while
                // Second still carries that empty string.
                rm.First = !string.IsNullOrEmpty(fileContent);
                rm.Second = fileContent;
            }
            catch (Exception e)
            {
                nlog.Error(e);
                rm.First = false;
                rm.Fourth = e.Message; 
            }

            this.ResponseWrite(rm);
        }
    }
}
