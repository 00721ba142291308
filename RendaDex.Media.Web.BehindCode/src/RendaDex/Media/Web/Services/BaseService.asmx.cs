/*
 * SOAP web service through which an outside system sends department, employee and
 * operation-schedule data. Each web method logs its input, loads the business-logic assembly from
 * the site's bin folder by path and creates BaseInterfaceBLL by reflection. It then invokes the
 * matching Get method with the input and an empty message string. The string returned to the
 * caller is the second slot of the argument array. If that parameter is declared ref or out,
 * Invoke writes its final value back into the array; otherwise the empty string comes back.
 */
using System;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using WIT120.HWG.Server.Common;

namespace RendaDex.Media.Web.Services
{
    /// <summary>
    /// BaseService 的摘要说明
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    [SoapDocumentService(RoutingStyle = SoapServiceRoutingStyle.RequestElement)]
    public class BaseService : System.Web.Services.WebService
    {
        /// <summary>
        /// 科室数据同步接口由第三方定义具体实现
        /// </summary>
        /// <param name="xmlDepartment">科室xml字符串</param>
        /// <returns>返回同步结果字符串,{"data":"OK","code":"00","message":""},返回code为"00"表示成功</returns>
        [WebMethod]
        public string Department(string xmlDepartment)
        {
            // Logs the raw XML before any processing, so the input is recorded even when the
            // reflection call fails.
            Log.Debug("进入第三方科室数据接口的调用，调用参数：" + xmlDepartment);
            string strClassName = "WIT120.HWG.Server.BLL.CommonBLL.BaseInterfaceBLL";
            string strMethodName = "GetDepartment";
            string strErrMsg = "";
            // MapPath resolves '../bin' relative to the folder of the current request, so the path
            // is right only while this service sits one level below the site root.
            System.Reflection.Assembly myAssembly = System.Reflection.Assembly.LoadFrom(HttpContext.Current.Server.MapPath("../bin/WIT120.HWG.Server.BLL.dll"));
            Type myType = myAssembly.GetType(strClassName);
            // GetType returns null for an unknown class name. GetMethod by name alone throws
            // AmbiguousMatchException if the class has overloads with that name.
            System.Reflection.MethodInfo mything = myType.GetMethod(strMethodName);
            // CreateInstance uses the public parameterless constructor, and the method is then
            // invoked on this new instance.
            object myObject = myAssembly.CreateInstance(strClassName);
            // The argument order must match the invoked method: input first, message second.
            // objs[1] holds whatever Invoke copies back.
            string[] objs = new string[] { xmlDepartment, strErrMsg };
            object result = mything.Invoke(myObject, objs);
            Log.Debug("调用完成！返回参数：" + objs[1]);
            return objs[1];
        }
        /// <summary>
        /// 职工数据同步接口由第三方定义具体实现,传入xml字符串
        /// </summary>
        /// <param name="xmlEmployee">员工xml格式的定义如下,英文字段为xml的属性名称：code,name,code,status,departmentCode,roleCode,operation</param>
        /// <returns>返回同步结果字符串,{"data":"OK","code":"00","message":""},返回code为"00"表示成功</returns>
        [WebMethod]
        public string Employee(string xmlEmployee)
        {
            // Same reflection call as Department, but it invokes GetEmployee with the employee
            // XML.
            Log.Debug("进入第三方职工数据接口的调用，调用参数：" + xmlEmployee);
            string strClassName = "WIT120.HWG.Server.BLL.CommonBLL.BaseInterfaceBLL";
            string strMethodName = "GetEmployee";
            string strErrMsg = "";
            System.Reflection.Assembly myAssembly = System.Reflection.Assembly.LoadFrom(HttpContext.Current.Server.MapPath("../bin/WIT120.HWG.Server.BLL.dll"));
            Type myType = myAssembly.GetType(strClassName);
            System.Reflection.MethodInfo mything = myType.GetMethod(strMethodName);
            object myObject = myAssembly.CreateInstance(strClassName);
            string[] objs = new string[] { xmlEmployee, strErrMsg };
            object result = mything.Invoke(myObject, objs);
            Log.Debug("调用完成！返回参数：" + objs[1]);
            return objs[1];
        }
        /// <summary>
        /// 手术排班数据同步接口由第三方定义具体实现,传入xml字符串
        /// </summary>
        /// <param name="Operation_xml">xml字符串</param>
        /// <returns>返回同步结果字符串,{"data":"OK","code":"00","message":""},返回code为"00"表示成功</returns>
        [WebMethod]
        public string Operation_xml(string Operation_xml)
        {
            // Same pattern with GetOperation_xml. The parameter shares the method's name, which C#
            // allows.
            Log.Debug("进入第三方手术排班数据接口的调用，调用参数：" + Operation_xml);
            string strClassName = "WIT120.HWG.Server.BLL.CommonBLL.BaseInterfaceBLL";
            string strMethodName = "GetOperation_xml";
            string strErrMsg = "";
            System.Reflection.Assembly myAssembly = System.Reflection.Assembly.LoadFrom(HttpContext.Current.Server.MapPath("../bin/WIT120.HWG.Server.BLL.dll"));
            Type myType = myAssembly.GetType(strClassName);
            System.Reflection.MethodInfo mything = myType.GetMethod(strMethodName);
            object myObject = myAssembly.CreateInstance(strClassName);
            string[] objs = new string[] { Operation_xml, strErrMsg };
            object result = mything.Invoke(myObject, objs);
            Log.Debug("调用完成！返回参数：" + objs[1]);
            return objs[1];
        }



        /// <summary>
        /// 手术排班数据同步接口由第三方定义具体实现,传入Json字符串
        /// </summary>
        /// <param name="Operation_json">字符串</param>
        /// <returns>返回同步结果字符串,{"data":"OK","code":"00","message":""},返回code为"00"表示成功</returns>
        [WebMethod]
        public string Operation_json(string Operation_json)
        {
            // Same pattern with GetOperation_json, passing the JSON text unchanged.
            Log.Debug("进入第三方手术排班数据接口的调用，调用参数：" + Operation_json);
            string strClassName = "WIT120.HWG.Server.BLL.CommonBLL.BaseInterfaceBLL";
            string strMethodName = "GetOperation_json";
            string strErrMsg = "";
            System.Reflection.Assembly myAssembly = System.Reflection.Assembly.LoadFrom(HttpContext.Current.Server.MapPath("../bin/WIT120.HWG.Server.BLL.dll"));
            Type myType = myAssembly.GetType(strClassName);
            System.Reflection.MethodInfo mything = myType.GetMethod(strMethodName);
            object myObject = myAssembly.CreateInstance(strClassName);
            string[] objs = new string[] { Operation_json, strErrMsg };
            object result = mything.Invoke(myObject, objs);
            Log.Debug("调用完成！返回参数：" + objs[1]);
            return objs[1];
        }

    }
}
