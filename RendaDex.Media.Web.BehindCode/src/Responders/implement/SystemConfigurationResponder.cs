/*
 * Handles the "systemConfiguration" requests that read and update program element type settings.
 * Process chooses a handler from the "action" parameter and runs it only when CheckPermission
 * passes for CommonPermission. Each handler fills a ResponseModel, using First as the success
 * flag, Second as the payload and Fourth as the exception message. It then writes the model with
 * ResponseWrite.
 */
using System;
using System.Collections.Generic;
using System.Web;

using RendaDex.Media.Model.Web;
using RendaDex.Media.Service;
using RendaDex.Media.Serialization;
using RendaDex.Media.Web.BehindCode.Models;
using RendaDex.Media.Web.BehindCode.Utility;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    /// <summary>
    /// 系统设置响应器
    /// </summary>
    public class SystemConfigurationResponder : BaseResponder,IResponder
    {
        /// <summary>
        /// 响应器标识
        /// </summary>
        public string ID
        {
            get{return "systemConfiguration";}
        }

        /// <summary>
        /// 处理
        /// </summary>
        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            string action = request.Params.Get("action");
            // Matching is exact and case-sensitive. An unknown or missing action, or a failed
            // permission check, finishes without this class writing any response.
            switch (action)
            {
                case "getprogramelementtype":
                    if (this.CheckPermission(this.CommonPermission))
                        this.GetProgramElementType(request, response);
                    break;
                case "saveprogramelementtype":
                    if (this.CheckPermission(this.CommonPermission))
                        this.SaveProgramElementType(request, response);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 保存节目元素类型
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void SaveProgramElementType(HttpRequest request, HttpResponse response)
        {
            ResponseModel rm = new ResponseModel();
            string data = request.Params.Get("data");
            try
            {
                // The "data" parameter must be a JSON array of ProgramElementTypeModel. A
                // malformed body throws here and goes to the catch, so SetElementTypeVisible is
                // never called.
                List<ProgramElementTypeModel> specs = JsonHelper.DeserializeObject<List<ProgramElementTypeModel>>(data);
                rm.Second = ProgramElementTypeConfiguration.SetElementTypeVisible(specs);
                // First is set only after SetElementTypeVisible returns, so any exception leaves
                // it false and puts the message in Fourth.
                rm.First = true;
            }
            catch (Exception e)
            {
                rm.First = false;
                rm.Fourth = e.Message;
            }
            this.ResponseWrite(rm);
        }

        /// <summary>
        /// 获取节目元素类型
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void GetProgramElementType(HttpRequest request, HttpResponse response)
        {
            ResponseModel rm = new ResponseModel();
            try
            {
                // The whole list from GetAll goes back in Second, with no filtering here.
                rm.Second = ProgramElementTypeConfiguration.GetAll();
                rm.First = true;
            }
            catch (Exception e)
            {
                rm.First = false;
                rm.Fourth = e.Message;
            }
            this.ResponseWrite(rm);
        }
    }
}
