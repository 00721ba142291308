/*
 * Serves system configuration requests for program element types. Process picks a handler from the
 * "action" request parameter and runs it only if the common permission check passes. The handler
 * reads or saves the element type settings through ProgramElementTypeConfiguration. Each handler
 * fills a ResponseModel, with First as the success flag, Second as the payload and Fourth as the
 * exception message, and writes it with ResponseWrite.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Serialization;
using RendaDex.Media.Service;
using RendaDex.Media.Utility.Tool;
using RendaDex.Media.Web.BehindCode.Models;
using RendaDex.Media.Web.BehindCode.Utility;
using RendaDex.Media.Web.BehindCode.Utility.Web;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    public class SystemConfigurationResponder : BaseResponder, IResponder
    {
        public string ID
        {
            get
            {
                return "systemConfiguration";
            }
        }

        /// <summary>
        /// 处理请求
        /// </summary>
        public void Process()
        {
            HttpRequest request = System.Web.HttpContext.Current.Request;
            HttpResponse response = System.Web.HttpContext.Current.Response;

            // Action names are matched case-sensitively. Any other value, including null, falls
            // through the switch, and this method writes no response.
            string action = request.Params.Get("action");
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
                
            }
        }


        private void SaveProgramElementType(HttpRequest request, HttpResponse response)
        {
            ResponseModel model = new ResponseModel();
            string data = request.Params.Get("data");

            try
            {
                // The "data" parameter must be a JSON array of element type entries. If
                // deserialization fails, the catch reports the message through Fourth and sets
                // First to false.
                var n = JsonHelper.DeserializeObject<List<ProgramElementTypeModel>>(data);

                // Whatever SetElementTypeVisible returns is sent back unchanged in Second. First
                // is set only after that call returns without throwing.
                model.Second = ProgramElementTypeConfiguration.SetElementTypeVisible(n);
                model.First = true;
            }
            catch (Exception e)
            {
                model.First = false;
                model.Fourth = e.Message;
            }
            this.ResponseWrite(model);
        }
        private void GetProgramElementType(HttpRequest request, HttpResponse response)
        {
            ResponseModel model = new ResponseModel();
            try
            {
                // The full set of element types is returned in Second. No request parameter other
                // than the action is read.
                model.Second =  ProgramElementTypeConfiguration.GetAll();
                model.First = true;
            }
            catch (Exception e)
            {
                model.First = false;
                model.Fourth = e.Message;
            }
            this.ResponseWrite(model);
        }
    }
}
