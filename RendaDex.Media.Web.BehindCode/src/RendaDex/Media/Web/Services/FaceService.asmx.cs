/*
 * Lets a SOAP caller run a business-logic method by naming its class and method, passing up to two
 * strings and getting one string back. Each operation loads the business-logic DLL from the bin
 * folder and resolves the class, rejecting any class outside the allowed namespace. It then picks
 * a public instance method the class declares itself, creates an instance and invokes it. The
 * three operations differ only in how many input strings they pass, and each reads its result from
 * the last argument slot.
 */
using System;
using System.Web;
using System.Web.Services;
using System.Reflection;

namespace RendaDex.Media.Web.Services
{
    /// <summary>
    /// FaceService 的摘要说明
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    [System.Web.Services.Protocols.SoapDocumentService(RoutingStyle = System.Web.Services.Protocols.SoapServiceRoutingStyle.RequestElement)]
    public class FaceService : System.Web.Services.WebService
    {
        /// <summary>
        /// Callers name the class and method: only the library's business classes, and only the
        /// public instance methods that such a class declares itself, may be called.
        /// </summary>
        private const string BLLNamespace = "NORTATRO.HWG.Face.BLL";
        /// <summary>
        /// DeclaredOnly leaves out inherited members, so methods such as ToString or GetHashCode
        /// that come from Object cannot be reached this way.
        /// </summary>
        private const BindingFlags InterfaceMethod = BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly;

        [WebMethod]
        public string DoFaceMethod(string ClassName, string MethodName, string jsonStr)
        {
            // MapPath resolves "../bin" relative to the requested service's virtual path, so the
            // DLL must sit one folder above it, in bin.
            Assembly assembly = System.Reflection.Assembly.LoadFrom(System.Web.HttpContext.Current.Server.MapPath("../bin/NORTATRO.HWG.Face.BLL.dll"));
            System.Type type = assembly.GetType(ClassName);
            // The namespace test is a prefix match, so classes in namespaces nested below the
            // allowed one are accepted too.
            if (type == null || !type.Namespace.StartsWith(BLLNamespace)) throw new ArgumentException("ClassName");
            // Looking up by name alone throws AmbiguousMatchException if the class declares
            // several public overloads with that name.
            System.Reflection.MethodInfo method = type.GetMethod(MethodName, InterfaceMethod);
            // CreateInstance needs a public parameterless constructor on the class.
            object classDynamic = assembly.CreateInstance(ClassName);
            // The last element is an output slot. When the invoked method declares that parameter
            // as ref or out, Invoke writes the assigned value back into this array, so the result
            // is read from here and Invoke's own return value is ignored.
            string[] uploadParam = { jsonStr, "" };
            method.Invoke(classDynamic, uploadParam);
            return uploadParam[1];
        }

        [WebMethod]
        public string DoFaceMethodAndHelpStr(string ClassName, string MethodName, string jsonStr, string HelpStr)
        {
            Assembly assembly = System.Reflection.Assembly.LoadFrom(System.Web.HttpContext.Current.Server.MapPath("../bin/NORTATRO.HWG.Face.BLL.dll"));
            System.Type type = assembly.GetType(ClassName);
            if (type == null || !type.Namespace.StartsWith(BLLNamespace)) throw new ArgumentException("ClassName");
            System.Reflection.MethodInfo method = type.GetMethod(MethodName, InterfaceMethod);
            object classDynamic = assembly.CreateInstance(ClassName);
            string[] uploadParam = { jsonStr, HelpStr, "" };
            method.Invoke(classDynamic, uploadParam);
            return uploadParam[2];
        }

        [WebMethod]
        public string DoFaceMethodNoParam(string ClassName, string MethodName)
        {
            Assembly assembly = Assembly.LoadFrom(System.Web.HttpContext.Current.Server.MapPath("../bin/NORTATRO.HWG.Face.BLL.dll"));
            Type type = assembly.GetType(ClassName);
            if (type == null || !type.Namespace.StartsWith(BLLNamespace)) throw new ArgumentException("ClassName");
            MethodInfo method = type.GetMethod(MethodName, InterfaceMethod);
            object classDynamic = assembly.CreateInstance(ClassName);
            string[] uploadParam = { "" };
            method.Invoke(classDynamic, uploadParam);
            return uploadParam[0];
        }
    }
}
