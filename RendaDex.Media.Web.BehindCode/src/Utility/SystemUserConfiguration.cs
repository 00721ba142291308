/*
 * Stores back-office users as User elements in one XML file, loaded into a shared XmlDocument on
 * first use and saved back after each password change. All lookups go through FindUser, which
 * scans the elements and compares one attribute exactly, and every access to the document holds
 * syncRoot. Passwords are stored as SHA1 hex of the password behind one fixed prefix used for
 * every account. Validate and both change methods hash the plain text the same way before
 * comparing or storing.
 */
using System;
using System.Web;
using System.Xml;
using System.Collections.Generic;
using System.Web.Security;

using RendaDex.Media.Model.DB;

namespace RendaDex.Media.Web.BehindCode.Utility
{
    public class SystemUserConfiguration
    {
        private static XmlDocument xml = new XmlDocument();
        private static string xmlFile = string.Empty;
        private static readonly object syncRoot = new object();
        /// <summary>
        /// Needs HttpContext.Current, so the first use of the class must come during a request. If
        /// loading throws, the type cannot be used afterwards.
        /// </summary>
        static SystemUserConfiguration()
        {
            xmlFile = HttpContext.Current.Server.MapPath("/xml/User/Users.xml");
            xml.Load(xmlFile);
        }
        private static void SaveXml()
        {
            xml.Save(xmlFile);
        }
        /// <summary>
        /// Returns the first User, in document order, whose attribute equals the value ordinally;
        /// elements lacking the attribute are skipped. Null is compared as the empty string, so
        /// HasAccount(null) finds a user whose account is "".
        /// </summary>
        private static XmlNode FindUser(string attribute, string value)
        {
            string expected = value ?? string.Empty;
            // Validate and the change methods call this while already holding syncRoot; C# locks
            // are re-entrant, so the nested lock does not block.
            lock (syncRoot)
            {
                XmlNodeList nodes = xml.SelectNodes("/Users/User");
                if (nodes == null) return null;
                foreach (XmlNode n in nodes)
                {
                    XmlAttribute a = n.Attributes[attribute];
                    if (a != null && a.Value == expected) return n;
                }
                return null;
            }
        }
        /// <summary>
        /// 判断系统账号是否存在
        /// </summary>
        /// <param name="account"></param>
        /// <returns></returns>
        public static bool HasAccount(string account)
        {
            XmlNode xn = FindUser("account", account);
            return (null != xn);
        }

        /// <summary>
        ///  判断系统账号姓名是否存在
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static bool HasName(string name)
        {
            XmlNode xn = FindUser("name", name);
            return (null != xn);
        }


        /// <summary>
        /// 返回所有账户
        /// </summary>
        /// <returns></returns>
        public static List<string> GetSystemUserAccount()
        {
            lock (syncRoot)
            {
            XmlNodeList nodes = xml.SelectNodes(string.Format("/Users/User"));
            if (nodes == null) return new List<string>();

            string account = null;
            List<string> L = new List<string>();
            // The try surrounds the whole loop. One User without an account attribute throws on
            // .Value, and the method then returns an empty list instead of the accounts read so
            // far. The name and id lists work the same way.
            try
            {
                foreach (XmlNode n in nodes)
                {
                    account = n.Attributes["account"].Value;
                    L.Add(account);
                }
                return L;
            }
            catch (Exception e)
            {
                return new List<string>();
            }
            }
        }

        /// <summary>
        /// 返回所有账户名
        /// </summary>
        /// <returns></returns>
        public static List<string> GetSystemUserName()
        {
            lock (syncRoot)
            {
            XmlNodeList nodes = xml.SelectNodes(string.Format("/Users/User"));
            if (nodes == null) return new List<string>();

            string account = null;
            List<string> L = new List<string>();
            try
            {
                foreach (XmlNode n in nodes)
                {
                    account = n.Attributes["name"].Value;
                    L.Add(account);
                }
                return L;
            }
            catch (Exception e)
            {
                return new List<string>();
            }
            }
        }

        /// <summary>
        /// 返回所有账户Id
        /// </summary>
        /// <returns></returns>
        public static List<string> GetSystemUserIds()
        {
            lock (syncRoot)
            {
            XmlNodeList nodes = xml.SelectNodes(string.Format("/Users/User"));
            if (nodes == null) return new List<string>();

            string account = null;
            List<string> L = new List<string>();
            try
            {
                foreach (XmlNode n in nodes)
                {
                    account = n.Attributes["id"].Value;
                    L.Add(account);
                }
                return L;
            }
            catch (Exception e)
            {
                return new List<string>();
            }
            }
        }


        /// <summary>
        ///判断系统账号Id是否存在
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static bool HasId(string id)
        {
            XmlNode xn = FindUser("id", id);
            return (null != xn);
        }
        /// <summary>
        /// 验证账号与密码是否吻合
        /// </summary>
        /// <param name="account"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public static UserModel Validate(string account, string password)
        {
            // Hashing needs no account here, so it is done before taking the lock.
            password = Hash(password);
            lock (syncRoot)
            {
            XmlNode xn = FindUser("account", account);
            if (xn == null) return null;
            else
            {
                string p = xn.Attributes["password"].Value;
                // An ordinal comparison of hash text. HashPasswordForStoringInConfigFile gives
                // uppercase hex, so a lowercase stored value does not match. The returned model
                // holds the hash, not the plain password.
                if (password != p) return null;
                else return new UserModel()
                    {
                        Id = xn.Attributes["id"].Value,
                        Account = xn.Attributes["account"].Value,
                        Password = password,
                        Name = xn.Attributes["name"].Value
                    };
            }
            }
        }
        /// <summary>
        /// 修改密码
        /// </summary>
        /// <param name="id"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public static bool ChangePassword(string id, string password)
        {
            password = Hash(password);
            lock (syncRoot)
            {
            XmlNode xn = FindUser("id", id);
            if (xn == null)
            {
                return false;
            }
            else
            {
                // Saved while still holding the lock, so no other call edits the document between
                // the change and the write.
                xn.Attributes["password"].Value = password;
                xml.Save(xmlFile);
                return true;
            }
            }
        }
        /// <summary>
        /// 通过账户修改密码
        /// </summary>
        /// <param name="account"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public static bool ChangePasswordByAccount(string account, string password)
        {
            password = Hash(password);
            lock (syncRoot)
            {
            XmlNode xn = FindUser("account", account);
            if (xn == null)
            {
                return false;
            }
            else
            {
                xn.Attributes["password"].Value = password;
                xml.Save(xmlFile);
                return true;
            }
            }
        }

        /// <summary>
        /// 加密方式
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string Hash(string value)
        {
            // Every account gets the same prefix, so two users with the same password store the
            // same hash.
            value = "swqh" + value;
            return FormsAuthentication.HashPasswordForStoringInConfigFile(value, "SHA1");
        }
    }
}
