/*
 * Offers the same name-based invocation of business-logic methods, bound to the server-side DLL,
 * plus file transfer. UploadFile writes a byte array under a mapped upload folder, but only after
 * checking that the optional subfolder and the file name stay inside that folder and do not carry
 * a blocked extension. DownloadFile returns the .jpg named after an ID from a folder set in app
 * settings, or an empty array.
 */
using System;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Services;

namespace RendaDex.Media.Web.Services
{
    /// <summary>
    /// HWGService 的摘要说明
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    [System.Web.Services.Protocols.SoapDocumentService(RoutingStyle = System.Web.Services.Protocols.SoapServiceRoutingStyle.RequestElement)]
    public class HWGService : System.Web.Services.WebService
    {
        /// <summary>
        /// Callers name the class and method: only the library's business classes, and only the
        /// public instance methods that such a class declares itself, may be called.
        /// </summary>
        private const string BLLNamespace = "NORTATRO.HWG.Server.BLL";
        private const System.Reflection.BindingFlags InterfaceMethod = System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly;

        [WebMethod]
        public string DoHwgMethod(string ClassName, string MethodName, string jsonStr)
        {
            System.Reflection.Assembly assembly = System.Reflection.Assembly.LoadFrom(System.Web.HttpContext.Current.Server.MapPath("../bin/NORTATRO.HWG.Server.BLL.dll"));
            Type type = assembly.GetType(ClassName);
            if (type == null || !type.Namespace.StartsWith(BLLNamespace)) throw new ArgumentException("ClassName");
            System.Reflection.MethodInfo method = type.GetMethod(MethodName, InterfaceMethod);
            object classDynamic = assembly.CreateInstance(ClassName);
            // As in the other invocation operations, Invoke copies a ref or out value of the last
            // parameter back into this array, and the second slot carries the result.
            string[] uploadParam = { jsonStr, "" };
            method.Invoke(classDynamic, uploadParam);
            return uploadParam[1];
        }

        [WebMethod]
        public string DoHwgMethodAndHelpStr(string ClassName, string MethodName, string jsonStr, string HelpStr)
        {
            System.Reflection.Assembly assembly = System.Reflection.Assembly.LoadFrom(System.Web.HttpContext.Current.Server.MapPath("../bin/NORTATRO.HWG.Server.BLL.dll"));
            Type type = assembly.GetType(ClassName);
            if (type == null || !type.Namespace.StartsWith(BLLNamespace)) throw new ArgumentException("ClassName");
            System.Reflection.MethodInfo method = type.GetMethod(MethodName, InterfaceMethod);
            object classDynamic = assembly.CreateInstance(ClassName);
            string[] uploadParam = { jsonStr, HelpStr, "" };
            method.Invoke(classDynamic, uploadParam);
            return uploadParam[2];
        }

        [WebMethod]
        public string DoHwgMethodNoParam(string ClassName, string MethodName)
        {
            System.Reflection.Assembly assembly = System.Reflection.Assembly.LoadFrom(System.Web.HttpContext.Current.Server.MapPath("../bin/NORTATRO.HWG.Server.BLL.dll"));
            Type type = assembly.GetType(ClassName);
            if (type == null || !type.Namespace.StartsWith(BLLNamespace)) throw new ArgumentException("ClassName");
            System.Reflection.MethodInfo method = type.GetMethod(MethodName, InterfaceMethod);
            object classDynamic = assembly.CreateInstance(ClassName);
            string[] uploadParam = { "" };
            method.Invoke(classDynamic, uploadParam);
            return uploadParam[0];
        }

        [WebMethod]
        public bool UploadFile(byte[] fs, string folderName, string uploadFolder, string fileKey, string fileValue)
        {
            bool result = false;
            MemoryStream ms = null;
            FileStream destination = null;
            try
            {
                //上传文件路径
                string serverFolder = Server.MapPath(uploadFolder);
                if (!Directory.Exists(serverFolder)) Directory.CreateDirectory(serverFolder);

                //文件夹
                string serverFolderPath = serverFolder + (folderName == "" ? "" : "\\" + folderName);
                // This check runs before the directory is created, so a name like "..\x" is
                // rejected before anything outside the upload folder is made on disk.
                if (folderName != "" && !IsInsideFolder(serverFolder, serverFolderPath))
                {
                    throw new ArgumentException("folderName");
                }
                if (!Directory.Exists(serverFolderPath)) Directory.CreateDirectory(serverFolderPath);

                string filePath = serverFolderPath + "\\" + fileKey;
                // fileKey is checked against the upload root, not the subfolder. So "..\b.jpg"
                // under folder "a" still passes and lands directly in the upload folder.
                if (!IsInsideFolder(serverFolder, filePath))
                {
                    throw new ArgumentException("fileKey");
                }
                // The extension comes from the normalized full path, which on Windows drops
                // trailing dots and spaces, so "page.aspx." yields ".aspx". Lowercasing makes
                // "PAGE.ASPX" match as well.
                string extension = Path.GetExtension(Path.GetFullPath(filePath)).ToLowerInvariant();
                if (BlockedExtensions.Contains(extension))
                {
                    throw new ArgumentException("fileKey");
                }

                ms = new MemoryStream(fs);
                // FileMode.Create overwrites any existing file of the same name.
                destination = new FileStream(filePath, FileMode.Create);
                ms.WriteTo(destination);
                result = true;
            }
            catch (Exception ex)
            {
                result = false;
                // Any failure, including the path and extension checks, reaches the caller as an
                // exception wrapping the original one, not as a false result.
                throw new Exception("服务器异常:", ex);
            }
            finally
            {
                // The streams are closed whether or not the write succeeded; either may still be
                // null if the failure came before it was opened.
                if (ms != null)
                {
                    ms.Close();
                }
                if (destination != null)
                {
                    destination.Close();
                }
            }
            return result;
        }

        /// <summary>
        /// Extensions for files the web server could run or treat as code or configuration. Entries
        /// must stay lowercase because the check lowercases the extension before comparing.
        /// </summary>
        private static readonly string[] BlockedExtensions = { ".aspx", ".asmx", ".ashx", ".ascx", ".asax", ".asp", ".axd", ".config", ".cshtml", ".vbhtml", ".svc", ".master", ".dll", ".exe", ".cer", ".shtml", ".stm" };

        private static bool IsInsideFolder(string baseFolder, string path)
        {
            string root = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(path);
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase) && full.Length > root.Length;
        }

        [System.Web.Services.WebMethod]
        public byte[] DownloadFile(string doctorID)
        {
            // The file is the ID plus ".jpg" inside the folder named by the HwgPictureFolder app
            // setting, so ID "17" reads ".../17.jpg".
            string imgUrl = Server.MapPath(System.Configuration.ConfigurationManager.AppSettings["HwgPictureFolder"]) + "/" + doctorID + ".jpg";
            FileStream source = null;
            if (File.Exists(imgUrl))
            {
                try
                {
                    source = File.OpenRead(imgUrl);
                    int b;
                    MemoryStream destination = new MemoryStream();
                    // Copies one byte at a time until ReadByte returns -1 at the end of the file.
                    while ((b = source.ReadByte()) != -1)
                    {
                        destination.WriteByte((byte)b);
                    }
                    return destination.ToArray();
                }
                catch
                {
                    // A read failure yields an empty array, the same as a missing file, so callers
                    // see no difference between the two.
                    return new byte[0];
                }
                finally
                {
                    source.Close();
                }
            }
            return new byte[0];
        }
    }
}
