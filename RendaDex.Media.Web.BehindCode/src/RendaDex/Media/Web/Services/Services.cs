/*
 * Exposes two ASMX SOAP services that pass third-party requests on to a business-logic assembly
 * loaded at run time, alongside plain data types, integer command codes and a SOAP header class.
 * Every web method follows the same path: it logs the incoming string, loads the assembly from the
 * bin folder next to the request path, and looks up a class and a method by name. It then creates
 * an instance, invokes the method with the input and an empty string, and returns whatever the
 * call left in the second argument slot. The services keep no state between calls, because each
 * request builds its own instance and argument array.
 */
using System;
using System.Reflection;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using NLog;                         //框架集成的日志组件

namespace RendaDex.Media.Web.Services
{
    /// <summary>
    /// 已登录终端统计类
    /// </summary>
    [Serializable]
    public class Terminal
    {
        /// <summary>
        /// 硬件Id
        /// </summary>
        public string DeviceId { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 屏幕编号
        /// </summary>
        public int Code { get; set; }
        /// <summary>
        /// 屏幕类型
        /// </summary>
        public int Type { get; set; }
        /// <summary>
        /// 终端状态。
        /// 1为 Onlined，已连接AppServer
        /// 2为 Registered，已注册
        /// 同时这两个状态的屏幕为"已登录"状态
        /// </summary>
        public uint State { get; set; }
    }
    /// <summary>
    /// 预约节目请求参数
    /// </summary>
    public class SwitchReserveProgramPara
    {
        /// <summary>
        /// 是否打开预约节目
        /// </summary>
        public int open { get; set; }
        /// <summary>
        /// 是否立即预约
        /// </summary>
        public int force { get; set; }
        /// <summary>
        /// 节目名称
        /// </summary>
        public string programName { get; set; }
    }
    /// <summary>
    /// 人脸同步指令
    /// </summary>
    public class DataSyschModel
    {
        public string Action { get; set; }
        public string Data { get; set; }
    }
    /// <summary>
    /// 发往终端的指令 (transit codes of the exchange family; 30014/30015 are codes of our own)
    /// </summary>
    public static class CommandType
    {
        /// <summary>
        /// Consecutive codes 30012 to 30015 each select one command sent to a terminal, so a new
        /// command needs a value that none of these already uses.
        /// </summary>
        public const int StartExchange = 30012;
        public const int sendExchangeData = 30013;
        public const int Syschface = 30014;
        public const int SwitchReserveProgram = 30015;
    }
    /// <summary>
    /// 交换类型 (DataExchangeModel.Type: 0 标签, 1 表格; DataQueueModel.subType 缺省 Queue)
    /// </summary>
    public enum ExchangeType
    {
        /// <summary>
        /// Explicit values fix the numbers, so reordering members does not change the integer that
        /// is stored or exchanged; Label is also what an uninitialised ExchangeType field holds.
        /// </summary>
        Label = 0,
        Table = 1,
        Queue = 2
    }
    /// <summary>
    /// SOAP 安全验证头
    /// </summary>
    public class SecurityHeader : SoapHeader
    {
        /// <summary>
        /// These are public fields rather than properties, and XmlSerializer writes them as child
        /// elements of the SOAP header, so renaming them changes the header's wire format.
        /// </summary>
        public string UserID;
        public string Password;
    }
}
namespace RendaDex.Media.Web.Services
{
    /// <summary>
    /// 第三方基础数据交互服务
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    [SoapDocumentService(RoutingStyle = SoapServiceRoutingStyle.RequestElement)]
    public class ThirdBaseService : System.Web.Services.WebService
    {
        /// <summary>
        /// ASMX creates a service instance per request, so this logger is fetched each time; NLog
        /// returns the logger named after ThirdBaseService, which keeps every entry from this class
        /// under one logger name.
        /// </summary>
        private NLog.Logger nlog = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// 同步医院。
        /// </summary>
        /// <param name="xmlDepartment">接口参数</param>
        /// <returns>响应结果（详细参见注释）</returns>
        [WebMethod(Description = "同步医院接口")]
        public string Hospital(string xmlDepartment)
        {
            // The full request body is logged before any processing, so it is recorded even when
            // the reflective call below fails.
            nlog.Info("进入第三方his医院院区接口的调用：" + xmlDepartment);
            // Hospital calls GetHospital, not a method named Hospital, so here the web method name
            // and the business-logic method name differ, unlike in the queue methods.
            string DLLClassName = "WIT120.HWG.Server.BLL.CommonBLL.ThirdBaseInterfaceBLL";
            string MethodName = "GetHospital";
            string returnString = "";
            // MapPath resolves ../bin against the folder of the current request, so the DLL is
            // found only when the .asmx sits one level below the application root; LoadFrom
            // returns the already loaded assembly when the same path is asked for again.
            Assembly asm = Assembly.LoadFrom(HttpContext.Current.Server.MapPath("../bin/WIT120.HWG.Server.BLL.dll"));
            // GetType returns null for an unknown class name, which makes the next line throw, and
            // GetMethod throws if the name is overloaded; nothing here catches, so these errors,
            // and any exception from the target wrapped in TargetInvocationException, reach the
            // client as a SOAP fault.
            Type nt = asm.GetType(DLLClassName);
            MethodInfo method = nt.GetMethod(MethodName);
            object BaseTIInstance = asm.CreateInstance(DLLClassName);
            // The second slot starts as an empty string; after Invoke, reflection copies a by-ref
            // or out argument back into this array, and that is the only way the result comes
            // back, because the invoked method's return value is discarded.
            object[] para = new object[] { xmlDepartment, returnString };
            method.Invoke(BaseTIInstance, para);
            // If the target's second parameter is not by-ref, para[1] is still the empty string
            // here, and that is what the service returns.
            nlog.Info("医院院区接口调用完成！返回参数：" + para[1]);
            return (string)para[1];
        }

        /// <summary>
        /// 同步患者队列
        /// </summary>
        /// <param name="callJsonStr">接口参数</param>
        /// <returns>响应结果（详细参见注释）</returns>
        [WebMethod(Description = "同步患者队列接口")]
        public string GetQueue(string callJsonStr)
        {
            // This takes the same forwarding path as Hospital, but the business-logic method on
            // ThirdBaseInterfaceBLL has the same name as the web method.
            nlog.Info("进入第三方his患者队列接口的调用：" + callJsonStr);
            string DLLClassName = "WIT120.HWG.Server.BLL.CommonBLL.ThirdBaseInterfaceBLL";//基础接口类
            string MethodName = "GetQueue";
            string returnString = "";//第二个参数

            //动态调用     带参数
            Assembly asm = Assembly.LoadFrom(HttpContext.Current.Server.MapPath("../bin/WIT120.HWG.Server.BLL.dll"));
            Type nt = asm.GetType(DLLClassName);
            MethodInfo method = nt.GetMethod(MethodName);
            // A new business-logic instance is made per call, so nothing from one request carries
            // over to the next through this object.
            object BaseTIInstance = asm.CreateInstance(DLLClassName);
            object[] para = new object[] { callJsonStr, returnString };
            // The call runs synchronously on the request thread, so the SOAP response is not sent
            // until the target method returns.
            method.Invoke(BaseTIInstance, para);
            nlog.Info("患者队列接口调用完成！返回参数：" + para[1]);
            return (string)para[1];
        }
        /// <summary>
        /// 同步药房队列
        /// </summary>
        /// <param name="callJsonStr">接口参数</param>
        /// <returns>响应结果（详细参见注释）</returns>
        [WebMethod(Description = "同步药房队列接口")]
        public string GetPharmacyQueue(string callJsonStr)
        {
            // The input string is passed through unchanged to GetPharmacyQueue, so its format is
            // whatever that method parses.
            nlog.Info("进入第三方药房队列接口的调用：" + callJsonStr);
            string DLLClassName = "WIT120.HWG.Server.BLL.CommonBLL.ThirdBaseInterfaceBLL";//基础接口类
            string MethodName = "GetPharmacyQueue";
            string returnString = "";//第二个参数

            //动态调用     带参数
            Assembly asm = Assembly.LoadFrom(HttpContext.Current.Server.MapPath("../bin/WIT120.HWG.Server.BLL.dll"));
            Type nt = asm.GetType(DLLClassName);
            MethodInfo method = nt.GetMethod(MethodName);
            object BaseTIInstance = asm.CreateInstance(DLLClassName);
            object[] para = new object[] { callJsonStr, returnString };
            method.Invoke(BaseTIInstance, para);
            nlog.Info("药房队列接口调用完成！返回参数：" + para[1]);
            return (string)para[1];
        }
        /// <summary>
        /// 同步医技队列
        /// </summary>
        /// <param name="callJsonStr">接口参数</param>
        /// <returns>响应结果（详细参见注释）</returns>
        [WebMethod(Description = "同步医技队列接口")]
        public string GetMedicalTechnologyQueue(string callJsonStr)
        {
            // GetMethod matches the name exactly, case included, so this string must equal the
            // public method's name for the lookup to succeed.
            nlog.Info("进入第三方his医技队列接口的调用：" + callJsonStr);
            string DLLClassName = "WIT120.HWG.Server.BLL.CommonBLL.ThirdBaseInterfaceBLL";//基础接口类
            string MethodName = "GetMedicalTechnologyQueue";
            string returnString = "";//第二个参数

            //动态调用     带参数
            Assembly asm = Assembly.LoadFrom(HttpContext.Current.Server.MapPath("../bin/WIT120.HWG.Server.BLL.dll"));
            Type nt = asm.GetType(DLLClassName);
            MethodInfo method = nt.GetMethod(MethodName);
            object BaseTIInstance = asm.CreateInstance(DLLClassName);
            object[] para = new object[] { callJsonStr, returnString };
            method.Invoke(BaseTIInstance, para);
            nlog.Info("医技队列接口调用完成！返回参数：" + para[1]);
            return (string)para[1];
        }
        /// <summary>
        /// 员工信息同步。
        /// </summary>
        /// <param name="xmlEmployee">接口参数</param>
        /// <returns>响应结果（详细参见注释）</returns>
        [WebMethod(Description = "同步医护人员信息接口。")]
        public string Employee(string xmlEmployee)
        {
            // Employee maps to GetEmployeeInfo; because the name is resolved only at run time,
            // renaming either side goes unnoticed until a request arrives and the lookup fails.
            nlog.Info("进入第三方his医护人员接口的调用：" + xmlEmployee);
            string DLLClassName = "WIT120.HWG.Server.BLL.CommonBLL.ThirdBaseInterfaceBLL";
            string MethodName = "GetEmployeeInfo";
            string returnString = "";
            Assembly asm = Assembly.LoadFrom(HttpContext.Current.Server.MapPath("../bin/WIT120.HWG.Server.BLL.dll"));
            Type nt = asm.GetType(DLLClassName);
            MethodInfo method = nt.GetMethod(MethodName);
            object BaseTIInstance = asm.CreateInstance(DLLClassName);
            object[] para = new object[] { xmlEmployee, returnString };
            method.Invoke(BaseTIInstance, para);
            nlog.Info("医护人员接口调用完成！返回参数：" + para[1]);
            return (string)para[1];
        }
        /// <summary>
        /// 科室信息同步。
        /// </summary>
        /// <param name="xmlDepartment">接口参数</param>
        /// <returns>响应结果（详细参见注释）</returns>
        [WebMethod(Description = "同步科室信息接口。")]
        public string Department(string xmlDepartment)
        {
            // Department maps to GetDepartmentInfo; its parameter is named like Hospital's, but
            // the string is passed on untouched.
            nlog.Info("进入第三方his科室接口的调用：" + xmlDepartment);
            string DLLClassName = "WIT120.HWG.Server.BLL.CommonBLL.ThirdBaseInterfaceBLL";
            string MethodName = "GetDepartmentInfo";
            string returnString = "";
            Assembly asm = Assembly.LoadFrom(HttpContext.Current.Server.MapPath("../bin/WIT120.HWG.Server.BLL.dll"));
            Type nt = asm.GetType(DLLClassName);
            MethodInfo method = nt.GetMethod(MethodName);
            object BaseTIInstance = asm.CreateInstance(DLLClassName);
            object[] para = new object[] { xmlDepartment, returnString };
            method.Invoke(BaseTIInstance, para);
            nlog.Info("科室接口调用完成！返回参数：" + para[1]);
            return (string)para[1];
        }

    }


    /// <summary>
    /// 呼叫控件与第三方服务交互。
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    [SoapDocumentService(RoutingStyle = SoapServiceRoutingStyle.RequestElement)]
    public class ThirdCallService : System.Web.Services.WebService
    {
        /// <summary>
        /// 呼叫控件与第三方服务交互，包括登录、退出。
        /// </summary>
        /// <param name="callJsonStr">接口参数</param>
        /// <returns>接口返回值</returns>
        [WebMethod(Description = "呼叫、登录、退出接口调用")]
        public string DoCall(string callJsonStr)
        {
            // ThirdCallService writes its logs through WIT120.HWG.Server.Common.Log at Debug
            // level, not through the NLog logger that ThirdBaseService uses.
            WIT120.HWG.Server.Common.Log.Debug("进入第三方呼叫接口的调用，调用参数：" + callJsonStr);
            // All three call methods target ThirdCallInterfaceBLL and differ only in the method
            // name; otherwise each is the same reflective invoke as in ThirdBaseService.
            string DLLClassName = "WIT120.HWG.Server.BLL.CommonBLL.ThirdCallInterfaceBLL";
            string MethodName = "DoCall";
            Assembly asm = System.Reflection.Assembly.LoadFrom(System.Web.HttpContext.Current.Server.MapPath("../bin/WIT120.HWG.Server.BLL.dll"));
            Type nt = asm.GetType(DLLClassName);
            MethodInfo method = nt.GetMethod(MethodName);
            object thirdTIInstance = asm.CreateInstance(DLLClassName);
            string returnString = "";
            object[] para = new object[] { callJsonStr, returnString };
            // para[1] is read after this call, so the target's second parameter must be by-ref or
            // out for anything other than the empty string to be returned.
            method.Invoke(thirdTIInstance, para);
            WIT120.HWG.Server.Common.Log.Debug("调用完成！返回参数：" + para[1]);
            return (string)para[1];
        }

        /// <summary>
        /// 呼叫控件与第三方服务交互，医技超声呼叫
        /// </summary>
        /// <param name="callJsonStr">接口参数</param>
        /// <returns>接口返回值</returns>
        [WebMethod(Description = "医技超声呼叫")]
        public string MedicalTechnologyCall(string callJsonStr)
        {
            WIT120.HWG.Server.Common.Log.Debug("进入第三方呼叫接口的调用，调用参数：" + callJsonStr);
            string DLLClassName = "WIT120.HWG.Server.BLL.CommonBLL.ThirdCallInterfaceBLL";
            // The log lines are the same as DoCall's, so the log alone does not show which of the
            // three call methods ran.
            string MethodName = "MedicalTechnologyCall";
            Assembly asm = System.Reflection.Assembly.LoadFrom(System.Web.HttpContext.Current.Server.MapPath("../bin/WIT120.HWG.Server.BLL.dll"));
            Type nt = asm.GetType(DLLClassName);
            MethodInfo method = nt.GetMethod(MethodName);
            object thirdTIInstance = asm.CreateInstance(DLLClassName);
            string returnString = "";
            object[] para = new object[] { callJsonStr, returnString };
            method.Invoke(thirdTIInstance, para);
            WIT120.HWG.Server.Common.Log.Debug("调用完成！返回参数：" + para[1]);
            return (string)para[1];
        }

        /// <summary>
        /// 呼叫控件与第三方服务交互，药房呼叫
        /// </summary>
        /// <param name="callJsonStr">接口参数</param>
        /// <returns>接口返回值</returns>
        [WebMethod(Description = "药房呼叫")]
        public string DrugCall(string callJsonStr)
        {
            WIT120.HWG.Server.Common.Log.Debug("进入第三方呼叫接口的调用，调用参数：" + callJsonStr);
            string DLLClassName = "WIT120.HWG.Server.BLL.CommonBLL.ThirdCallInterfaceBLL";
            // This calls DrugCall on the same class, with the same two-slot argument array.
            string MethodName = "DrugCall";
            Assembly asm = System.Reflection.Assembly.LoadFrom(System.Web.HttpContext.Current.Server.MapPath("../bin/WIT120.HWG.Server.BLL.dll"));
            Type nt = asm.GetType(DLLClassName);
            MethodInfo method = nt.GetMethod(MethodName);
            object thirdTIInstance = asm.CreateInstance(DLLClassName);
            string returnString = "";
            object[] para = new object[] { callJsonStr, returnString };
            method.Invoke(thirdTIInstance, para);
            WIT120.HWG.Server.Common.Log.Debug("调用完成！返回参数：" + para[1]);
            return (string)para[1];
        }
    }
}
