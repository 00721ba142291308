/*
 * Keeps back-office users as User elements in one XML file, loaded into a shared XmlDocument on
 * first use and written back after each password change. Lookups build XPath queries whose values
 * are quoted by XPathLiteral, and every read or write of the document runs under syncRoot.
 * Passwords are stored as salted SHA1 hex, with a different salt prefix for the superadmin
 * account. So Validate and both ChangePassword methods must hash through Hash with the account the
 * stored value belongs to.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Xml;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.Web.BehindCode.Utility
{
    public class SystemUserConfiguration
    {
        private static XmlDocument xml = new XmlDocument();
        private static string xmlFile = String.Empty;
        private static readonly object syncRoot = new object();
        private const string SUPER_ADMIN = "superadmin";

        /// <summary>
        /// Ordinal, case-sensitive match against "superadmin"; null gives false.
        /// </summary>
        public static bool isSuperAdmin(string account)
        {
            return SUPER_ADMIN.Equals(account);
        }
        /// <summary>
        /// Runs on first use of the class and needs HttpContext.Current, so that first use must
        /// happen inside a request. If loading throws, the type cannot be used afterwards.
        /// </summary>
        static SystemUserConfiguration()
        {
            xmlFile = HttpContext.Current.Server.MapPath("/xml/User/Users.xml");
            xml.Load(xmlFile);
        }

        /// <summary>
        /// 保存XML
        /// </summary>
        private static void SaveXml()
        {
            xml.Save(xmlFile);
        }

        /// <summary>
        /// 将值转换为XPath字符串字面量
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string XPathLiteral(string value)
        {
            // Picks quotes the value does not contain. bob gives 'bob' and o'neil gives "o'neil".
            // a'b"c, which has both, is split at each apostrophe into concat('a',"'",'b"c'). Null
            // becomes the empty literal.
            if (value == null) return "''";
            if (!value.Contains("'")) return "'" + value + "'";
            if (!value.Contains("\"")) return "\"" + value + "\"";
            return "concat('" + value.Replace("'", "',\"'\",'") + "')";
        }

        /// <summary>
        /// 是否存在此账户
        /// </summary>
        /// <param name="account"></param>
        /// <returns></returns>
        public static bool HasAccount(string account)
        {
            lock (syncRoot)
            {
            // Only the first matching User is looked at; duplicates are not detected.
            XmlNode node = xml.SelectSingleNode(string.Format("/Users/User[@account={0}]", XPathLiteral(account)));
            return node != null;
            }
        }

        /// <summary>
        /// 是否存在此姓名
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static bool HasName(string name)
        {
            lock (syncRoot)
            {
            XmlNode node = xml.SelectSingleNode(string.Format("/Users/User[@name={0}]", XPathLiteral(name)));
            return node != null;
            }
        }

        /// <summary>
        /// 查询已存储的后台用户
        /// </summary>
        /// <returns></returns>
        public static List<string> GetSystemUserAccount()
        {
            lock (syncRoot)
            {
            XmlNodeList nodeList = xml.SelectNodes(string.Format("/Users/User"));
            if (nodeList == null) return new List<string>();

            string item = null;
            List<string> _userList = new List<string>();
            foreach (XmlNode node in nodeList)
            {
                try
                {
                    // A User without this attribute makes the indexer return null, so .Value
                    // throws. The catch then returns an empty list instead of the accounts
                    // gathered so far. The name and id lists below behave the same way.
                    item = node.Attributes["account"].Value;
                    _userList.Add(item);
                }
                catch
                {
                    return new List<string>() ;
                }
            }
            return _userList;            
            }
        }


        public static List<string> GetSystemUserName()
        {
            lock (syncRoot)
            {
            XmlNodeList nodeList = xml.SelectNodes(string.Format("/Users/User"));
            if (nodeList == null) return new List<string>();

            string item = null;
            List<string> _userList = new List<string>();
            foreach (XmlNode node in nodeList)
            {
                try
                {
                    item = node.Attributes["name"].Value;
                    _userList.Add(item);
                }
                catch
                {
                    return new List<string>();
                }
            }
            return _userList;
            }
        }

        public static List<string> GetSystemUserIds()
        {
            lock (syncRoot)
            {
            XmlNodeList nodeList = xml.SelectNodes(string.Format("/Users/User"));
            if (nodeList == null) return new List<string>();

            string item = null;
            List<string> _userList = new List<string>();
            foreach (XmlNode node in nodeList)
            {
                try
                {
                    item = node.Attributes["id"].Value;
                    _userList.Add(item);
                }
                catch
                {
                    return new List<string>();
                }
            }
            return _userList;
            }
        }

        /// <summary>
        /// 是否存在此ID
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static bool HasId(string id)
        {
            lock (syncRoot)
            {
            XmlNode node = xml.SelectSingleNode(string.Format("/Users/User[@id={0}]", XPathLiteral(id)));
            return node != null;
            }
        }

        /// <summary>
        /// 用户登录验证
        /// </summary>
        /// <param name="account"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public static UserModel Validate(string account, string password)
        {
            // Hashed before the lock because the salt depends only on the given account. The
            // stored value must match the hash text exactly, uppercase hex included.
            password = Hash(account,password);
            lock (syncRoot)
            {
            XmlNode node = xml.SelectSingleNode(string.Format("/Users/User[@account={0}]", XPathLiteral(account)));
            if (node == null) return null;
            string pwd = node.Attributes["password"].Value;
            if (password != pwd) return null;
            UserModel model = new UserModel();
            model.Id = node.Attributes["id"].Value;
            model.Account = node.Attributes["account"].Value;
            // The model carries the hashed password, not the plain one.
            model.Password = password;
            model.Name = node.Attributes["name"].Value;
            return model;
            }
        }

        /// <summary>
        /// 用户修改密码
        /// </summary>
        /// <param name="id"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public static bool ChangePassword(string id, string password)
        {
            lock (syncRoot)
            {
            XmlNode node = xml.SelectSingleNode(string.Format("/Users/User[@id={0}]", XPathLiteral(id)));
            if (node == null)
            {
                return false;
            }
            // Hashed only after the lookup, because the salt depends on the account read from the
            // node.
            password = Hash(node.Attributes["account"].Value, password);

            node.Attributes["password"].Value = password;
            // Saved while still holding the lock, so no other call edits the document between the
            // change and the write.
            xml.Save(xmlFile);
            return true;
            }
        }

        /// <summary>
        /// 根据账户修改密码
        /// </summary>
        /// <param name="account"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public static bool ChangePasswordByAccount(string account, string password)
        {
            password = Hash(account,password);
            lock (syncRoot)
            {
            XmlNode node = xml.SelectSingleNode(string.Format("/Users/User[@account={0}]", XPathLiteral(account)));
            if (node == null)
            {
                return false;
            }

            node.Attributes["password"].Value = password;
            xml.Save(xmlFile);
            return true;
            }
        }

        /// <summary>
        /// 加密密码
        /// </summary>
        /// <param name="account"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string Hash(string account,string value)
        {
            // The superadmin account gets its own salt prefix, so its stored hash differs from
            // another account's with the same password.
            if (isSuperAdmin(account))
            {
                value = "swqh1" + value;
                return FormsAuthentication.HashPasswordForStoringInConfigFile(value, "SHA1");    
            }
            value = "swqh" + value;
            return FormsAuthentication.HashPasswordForStoringInConfigFile(value, "SHA1");
        }
    }
}
