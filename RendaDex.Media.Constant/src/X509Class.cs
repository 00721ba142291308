/*
 * Manages X.509 certificates on Windows. It binds a certificate to an HTTP.sys SSL endpoint by
 * running netsh commands through system_cmd.RunCmdByInput and reading their text output, adds
 * certificates to a named store, and searches stores by subject name. The static constructor
 * caches every StoreLocation value so that the search without a location can try each one in turn
 * and stop at the first match. The netsh methods judge success only by whether the certificate
 * thumbprint appears in the command output.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Security;
using RendaDex.Media.Win32;
namespace RendaDex.Media.Constant.tools
{
    public static class X509Class
    {
        /// <summary>
        /// Filled once by the static constructor and read by the search that takes no location. It
        /// stays null only if StoreLocation had no values.
        /// </summary>
        private static readonly StoreLocation[] storeLocations;

        static X509Class()
        {
            Array locationsArray = Enum.GetValues(typeof(StoreLocation));
            if (locationsArray!=null && locationsArray.Length>0)
            {
                storeLocations = new StoreLocation[locationsArray.Length];
                for (int i = 0; i < locationsArray.Length; i++)
                {
                    storeLocations[i]=(StoreLocation)locationsArray.GetValue(i);
                }
            }
        }

        public static bool CheckCertPort(int port,X509Certificate2 cert,out string msg)
        {
            string cmdText = string.Format("netsh http show sslcert 0.0.0.0:{0}", port);
            string result = RendaDex.Media.Win32.system_cmd.RunCmdByInput(cmdText);
            msg = result;
            bool ifExists = result != null && result.IndexOf(cert.Thumbprint, StringComparison.OrdinalIgnoreCase)>=0;
            return ifExists;
        }

        /// <summary>
        /// https://msdn.microsoft.com/zh-cn/library/ms731353.aspx
        /// </summary>
        public static bool BindSSLPort(int port, X509Certificate2 cert, string guid,out string msg)
        {
            bool isBingSuccess = false;

            Guid parsedGuid;
            // The text is only checked here and is then passed on as written, so it must already
            // be a form that netsh accepts inside braces.
            if (!Guid.TryParse(guid, out parsedGuid))
            {
                msg = "appid格式不正确";
                return false;
            }

            string cmdText = "netsh http show sslcert 0.0.0.0:" + port;
            string result = RendaDex.Media.Win32.system_cmd.RunCmdByInput(cmdText);
            // If a binding with this thumbprint exists, it is deleted only when it also names the
            // same appid. When it names another appid, the method returns false with the show
            // output in msg, and the add step below never runs.
            if (result.IndexOf(cert.Thumbprint, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                if (result.IndexOf(guid, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    string deleteCertTxt = "netsh http delete sslcert ipport=0.0.0.0:" + port;
                    RendaDex.Media.Win32.system_cmd.RunCmdByInput(deleteCertTxt);
                }else
                {
                    msg = result;
                    return false;
                }
            }
            // The triple braces produce literal braces around the appid, as in appid={guid}. When
            // the port's existing binding uses a different thumbprint, nothing is deleted first
            // and the add is still attempted.
            cmdText = string.Format("netsh http add sslcert ipport=0.0.0.0:{0} certhash={1} appid={{{2}}} clientcertnegotiation=enable", port,cert.Thumbprint,guid);
            result = system_cmd.RunCmdByInput(cmdText);
            // Success is judged only by the thumbprint appearing in the add command's output.
            if (result.IndexOf(cert.Thumbprint, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                isBingSuccess = true;
            }
            msg = result;
            return isBingSuccess;
        }

        #region 保存证书到证书索引库
        public static void AddToStore(X509Certificate2 certificate, string storeName, StoreLocation storeLocation)
        {
            X509Store cerStore = new X509Store(storeName, storeLocation);

            try
            {
                cerStore.Open(OpenFlags.ReadWrite);
                // The certificate is exported to PFX and re-imported, so the copy added to the
                // store carries the Exportable and PersistKeySet flags.
                byte[] pfxData = certificate.Export(X509ContentType.Pfx);
                cerStore.Add(new X509Certificate2(pfxData, (string)null, X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet));
                cerStore.Close();
            }
            finally
            {
                cerStore.Close();
            }
        }
        #endregion

        #region 获取HPC数字签名证书
        /// <summary>
        /// 检查是否有证书
        /// </summary>
        public static X509Certificate2 CheckIfCertificateExists(string subjectName, string storeName)
        {
            X509Certificate2 existCert = null;
            // Locations are tried in enum value order, so CurrentUser comes before LocalMachine.
            // The overload below throws ArgumentNullException for an empty name, and that
            // exception is not caught here.
            if (storeLocations!=null)
            {
                foreach(var location in storeLocations)
                {
                    existCert = CheckIfCertificateExists(subjectName,storeName, location);
                    if (existCert !=null)
                    {
                        break;
                    }
                }
            }
            return existCert;
        }
        public static X509Certificate2 CheckIfCertificateExists(string subjectName,string storeName, StoreLocation storeLocation)
        {
            if (string.IsNullOrEmpty(storeName) || string.IsNullOrEmpty(subjectName))
            {
                throw new ArgumentNullException("证书使用者或证书存储名称为空");
            }
            X509Store cerStore = new X509Store(storeName, storeLocation);
            X509Certificate2 existCert = null;

            try
            {
                cerStore.Open(OpenFlags.ReadOnly);
                // Find with validOnly false also returns expired or untrusted certificates.
                // Subject-name matching here is looser than an exact match, so the loops below
                // filter the results exactly.
                X509Certificate2Collection existCerts = cerStore.Certificates.Find(X509FindType.FindBySubjectName, subjectName, false);
                if (existCerts != null && existCerts.Count > 0)
                {
                    //以CN开头时按完整使用者名称匹配
                    if (subjectName.StartsWith("CN",StringComparison.OrdinalIgnoreCase))
                    {
                        foreach(var m in existCerts)
                        {
                            // Compares the full Subject. The loop does not break, so if several
                            // certificates match, the last one in the collection is returned.
                            if (m.Subject.Equals(subjectName, StringComparison.OrdinalIgnoreCase))
                            {
                                existCert = m;
                            }
                        }
                    }else
                    {
                        foreach (var m in existCerts)
                        {
                            // Splitting on '=' turns "CN=Server" into ["CN", "Server"], and
                            // "Server" is compared. A subject with two or more '=' signs, such as
                            // "CN=a, O=b", splits into three or more parts and is never matched.
                            var arrSName = m.Subject.Split('=');
                            string subjectUserName = null;
                            if (arrSName.Length == 1)
                            {
                                subjectUserName = arrSName[0].Trim();
                            }else if (arrSName.Length == 2)
                            {
                                subjectUserName = arrSName[1].Trim();
                            }
                            if (subjectUserName != null && subjectUserName.Equals(subjectName, StringComparison.OrdinalIgnoreCase))
                            {
                                existCert = m;
                            }
                        }
                    }
                }
            }catch
            {
                //HPC证书没有安装时会出现异常
            }
            finally
            {
                cerStore.Close();
            }
            return existCert;
        }
        #endregion
    }
}
