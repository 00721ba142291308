/*
 * Serves call terminals and outside systems by forwarding each request to fixed classes in the
 * server business assemblies, loaded by reflection from the bin folder. Every forwarding method
 * follows the same contract. It passes a two-element string array of the input and an empty output
 * slot, then returns what the target wrote to element 1. Most methods log the input and the
 * returned value. DBData lets the caller choose the method name. TestDoCall only runs a validation
 * call and returns a fixed notice.
 */
using System;
using System.Web;
using System.Web.Services;
using NORTATRO.HWG.Server.Common;

namespace RendaDex.Media.Web.Services
{
    /// <summary>
    /// HWGCallService 给呼叫终端提供的web api
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    [System.Web.Services.Protocols.SoapDocumentService(RoutingStyle = System.Web.Services.Protocols.SoapServiceRoutingStyle.RequestElement)]
    public class HWGCallService : System.Web.Services.WebService
    {
        /// <summary>
        /// 用反射来调用自定义的DoCall方法
        /// </summary>
        [WebMethod]
        public string DoCall(string callJsonStr)
        {
            Log.Debug("进入第三方呼叫接口的调用，调用参数：" + callJsonStr);
            string ClassName = "NORTATRO.HWG.Server.BLL.CommonBLL.CallInterfaceBLL";
            string MethodName = "DoCall";
            // LoadFrom repeats on each request. The path is resolved relative to the current
            // request, one folder above this service.
            System.Reflection.Assembly assembly = System.Reflection.Assembly.LoadFrom(System.Web.HttpContext.Current.Server.MapPath("../bin/NORTATRO.HWG.Server.BLL.dll"));
            Type type = assembly.GetType(ClassName);
            System.Reflection.MethodInfo method = type.GetMethod(MethodName);
            object classDynamic = assembly.CreateInstance(ClassName);
            string helpStr = "";
            string[] uploadParam = { callJsonStr, helpStr };
            // Any exception thrown by the target arrives wrapped in a reflection invocation
            // exception and becomes a SOAP fault; nothing here catches it.
            method.Invoke(classDynamic, uploadParam);
            Log.Debug("调用完成！返回参数：" + uploadParam[1]);
            return uploadParam[1];
        }

        /// <summary>
        /// 用反射来调用自定义的DoCallBing方法
        /// </summary>
        [WebMethod]
        public string DoCallBing(string callJsonStr)
        {
            Log.Debug("进入第三方呼叫接口(DoCallBing)的调用，调用参数：" + callJsonStr);
            string ClassName = "NORTATRO.HWG.Server.BLL.CommonBLL.CallInterfaceBLL";
            string MethodName = "DoCallBing";
            System.Reflection.Assembly assembly = System.Reflection.Assembly.LoadFrom(System.Web.HttpContext.Current.Server.MapPath("../bin/NORTATRO.HWG.Server.BLL.dll"));
            Type type = assembly.GetType(ClassName);
            System.Reflection.MethodInfo method = type.GetMethod(MethodName);
            object classDynamic = assembly.CreateInstance(ClassName);
            string helpStr = "";
            string[] uploadParam = { callJsonStr, helpStr };
            // Same contract as DoCall, only the method name differs.
            method.Invoke(classDynamic, uploadParam);
            Log.Debug("调用完成！返回参数：" + uploadParam[1]);
            return uploadParam[1];
        }

        /// <summary>
        /// 用反射来调用自定义的第三方数据接口方法
        /// </summary>
        [WebMethod]
        public string DBData(string JsonStrType, string JsonStr)
        {
            Log.Debug("进入第三方数据接口调用完成！调用参数==》JsonStrType：" + JsonStrType + "，JsonStr：" + JsonStr);
            string ClassName = "NORTATRO.HWG.Server.BLL.CommonBLL.QueueDataInterfaceBLL";
            string MethodName = string.Empty;

            // Both branches produce the same name, so JsonStrType is used verbatim as the method
            // name on the queue-data class. For example, "GetQueue" invokes its GetQueue method.
            if (JsonStrType == "QueueData")
            {
                MethodName = "QueueData";
            }
            else
            {
                MethodName = JsonStrType;
            }
            System.Reflection.Assembly assembly = System.Reflection.Assembly.LoadFrom(System.Web.HttpContext.Current.Server.MapPath("../bin/NORTATRO.HWG.Server.BLL.dll"));
            Type type = assembly.GetType(ClassName);
            // A name with no matching public method makes GetMethod return null, and Invoke then
            // throws.
            System.Reflection.MethodInfo method = type.GetMethod(MethodName);
            object classDynamic = assembly.CreateInstance(ClassName);
            string helpStr = "";
            string[] uploadParam = { JsonStr, helpStr };
            method.Invoke(classDynamic, uploadParam);
            Log.Debug("第三方数据接口调用完成！返回参数：" + uploadParam[1]);
            return uploadParam[1];
        }

        /// <summary>
        /// 新接入供应商1号接口（已作废）
        /// </summary>        
        [WebMethod]
        public string TestDoCall(string SerNo, string RoomId, string DoctorId, int ModelId, string BtnState)
        {
            // Whatever the validation does, its result is ignored. The method returns the fixed
            // notice unless this call throws.
            MSValidate.TestRemoteValidate();
            return "本接口已作废";
        }

        /// <summary>
        /// 新接入供应商1号接口
        /// </summary>        
        [WebMethod]
        public string GetQueue(string callJsonStr)
        {
            // Same target class and method that DBData reaches when JsonStrType is "GetQueue", but
            // without logging.
            string ClassName = "NORTATRO.HWG.Server.BLL.CommonBLL.QueueDataInterfaceBLL";
            string MethodName = "GetQueue";
            string helpStr = "";
            System.Reflection.Assembly assembly = System.Reflection.Assembly.LoadFrom(System.Web.HttpContext.Current.Server.MapPath("../bin/NORTATRO.HWG.Server.BLL.dll"));
            Type type = assembly.GetType(ClassName);
            System.Reflection.MethodInfo method = type.GetMethod(MethodName);
            object classDynamic = assembly.CreateInstance(ClassName);
            string[] uploadParam = { callJsonStr, helpStr };
            method.Invoke(classDynamic, uploadParam);
            return uploadParam[1];
        }

        /// <summary>
        /// 三甲医院接入供应商接口 - 报到接口(关联微信公众号的报到接口)
        /// </summary>        
        [WebMethod]
        public string CheckIn(string PatiInfoID, string DepartmentID, string SerialNumber)
        {
            Log.Debug("进入第三方报到接口的调用，调用参数==》PatiInfoID：" + PatiInfoID + ",DepartmentID:" + DepartmentID + ",SerialNumber:" + SerialNumber);
            string ClassName = "NORTATRO.HWG.Server.BLL.CommonBLL.QueueDataInterfaceCheckIn";
            string MethodName = "webCheckIn";
            string helpStr = "";
            System.Reflection.Assembly assembly = System.Reflection.Assembly.LoadFrom(System.Web.HttpContext.Current.Server.MapPath("../bin/NORTATRO.HWG.Server.BLL.dll"));
            Type type = assembly.GetType(ClassName);
            System.Reflection.MethodInfo method = type.GetMethod(MethodName);
            object classDynamic = assembly.CreateInstance(ClassName);
            // Builds the JSON by plain concatenation, inserting values as they are. For example,
            // P1, D2 and S3 give {"PatiInfoID":"P1","DepartmentID":"D2","SerialNumber":"S3"}.
            string JsonStr1 = "{\"PatiInfoID\":\"" + PatiInfoID + "\",\"DepartmentID\":\"" + DepartmentID + "\",\"SerialNumber\":\"" + SerialNumber + "\"}";
            Log.Debug("进入第三方报到接口的调用，后台拼接好的入参：" + JsonStr1);
            string[] uploadParam = { JsonStr1, helpStr };
            method.Invoke(classDynamic, uploadParam);
            Log.Debug("第三方报到接口调用完成！返回参数：" + uploadParam[1]);
            return uploadParam[1];
        }

        /// <summary>
        /// 三甲医院接入供应商接口（查询患者所有的队列及位置）
        /// </summary>        
        [WebMethod]
        public string GetQueueByPatiInfoidAndPatiInfoName(string JsonStr)
        {
            Log.Debug("进入第三方查询患者所有的队列及位置，调用参数：" + JsonStr);
            string ClassName = "NORTATRO.HWG.Interface.WeChatInterface";
            string MethodName = "GetQueueByPatiInfoidAndPatiInfoName";
            string helpStr = "";
            // Unlike the other methods, this one loads the interface assembly instead of the
            // server business assembly.
            System.Reflection.Assembly assembly = System.Reflection.Assembly.LoadFrom(System.Web.HttpContext.Current.Server.MapPath("../bin/NORTATRO.HWG.Interface.dll"));
            Type type = assembly.GetType(ClassName);
            System.Reflection.MethodInfo method = type.GetMethod(MethodName);
            object classDynamic = assembly.CreateInstance(ClassName);
            string[] uploadParam = { JsonStr, helpStr };
            method.Invoke(classDynamic, uploadParam);
            Log.Debug("查询患者所有的队列及位置调用完成！返回参数：" + uploadParam[1]);
            return uploadParam[1];
        }
    }
}
