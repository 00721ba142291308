/*
 * Exposes a fixed greeting method and a callback that forwards its XML argument, by reflection, to
 * a method in the face business assembly in the site's bin folder. The invoked method receives a
 * two-element string array: the input and an output slot. The web method returns whatever the
 * invoked method left in that second slot.
 */
using System;
using System.Web;
using System.Web.Services;

namespace RendaDex.Media.Web.Services
{
    /// <summary>
    /// FaceIntfService 的摘要说明
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    [System.Web.Services.Protocols.SoapDocumentService(RoutingStyle = System.Web.Services.Protocols.SoapServiceRoutingStyle.RequestElement)]
    public class FaceIntfService : System.Web.Services.WebService
    {

        [WebMethod]
        public string HelloWorld()
        {
            return "Hello World";
        }

        [WebMethod]
        public string face_appointmentresult_callback(string inXmlParams)
        {
            string ClassName = "";
            string MethodName = "";
            string jsonStr = "";            
            // MapPath resolves relative to the current request, so this depends on the .asmx
            // sitting one folder below the site root.
            System.Reflection.Assembly assembly = System.Reflection.Assembly.LoadFrom(System.Web.HttpContext.Current.Server.MapPath("../bin/NORTATRO.HWG.Face.BLL.dll"));
            Type type = assembly.GetType(ClassName);
            System.Reflection.MethodInfo method = type.GetMethod(MethodName);
            object classDynamic = assembly.CreateInstance(ClassName);
            // Reflection copies ref and out arguments back into this array, which is how the
            // target's output reaches element 1.
            string[] uploadParam = { inXmlParams, jsonStr };
            method.Invoke(classDynamic, uploadParam);
            return uploadParam[1];
        }
    }
}
