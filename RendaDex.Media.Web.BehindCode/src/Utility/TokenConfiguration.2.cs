/*
 * Keeps a list of access tokens in an XML file. Each token's text is stored through
 * Encrypt.EncryptDES and read back through Encrypt.DecryptDES. The static constructor loads the
 * file into a shared document. Reads and writes of that document are serialized by readWriteLock,
 * and each write saves the whole document back to the file. EnableTokens builds a table of enabled
 * entries keyed by token text and caches it in the ASP.NET cache with a dependency on the file, so
 * any save drops the cached table and the next access rebuilds it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.Caching;
using System.Xml;
using RendaDex.Media.Web.BehindCode.Models;

namespace RendaDex.Media.Web.BehindCode.Utility
{
    public static class TokenConfiguration
    {
        static string xmlFile = String.Empty;
        static XmlDocument xml = new XmlDocument();
        static readonly object readWriteLock = new object();
        private static readonly string catheKey= "RendaDex.Media.Web.BehindCode.Utility.TokenConfiguration";
        private static readonly Cache httpCache = null;

        /// <summary>
        /// Needs an active request on first use, for MapPath and for the application cache.
        /// </summary>
        static TokenConfiguration()
        {
            xmlFile = HttpContext.Current.Server.MapPath("/xml/SystemConfiguration/Tokens.xml");
            xml.Load(xmlFile);
            httpCache = HttpContext.Current.Cache;
        }

        /// <summary>
        /// 将值转换为XPath字符串字面量
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string XPathLiteral(string value)
        {
            // Builds an XPath literal for any string: single quotes when it has no apostrophe,
            // double quotes when it has no double quote, otherwise a concat of pieces. For
            // example, a'b"c becomes concat('a',"'",'b"c').
            if (value == null) return "''";
            if (!value.Contains("'")) return "'" + value + "'";
            if (!value.Contains("\"")) return "\"" + value + "\"";
            return "concat('" + value.Replace("'", "',\"'\",'") + "')";
        }

        /// <summary>
        /// 获取有效的TOKEN
        /// </summary>
        public static Hashtable EnableTokens
        {
            get
            {
                // The cache lookup is outside readWriteLock, so two requests may both rebuild the
                // table; the later Insert replaces the earlier one.
                Hashtable enable = httpCache[catheKey] as Hashtable;
                if (enable == null)
                {
                    enable = Hashtable.Synchronized(new Hashtable());
                    foreach (var item in FindAllTokens())
                    {
                        // Disabled tokens are left out; when two entries decrypt to the same
                        // token, the later one wins.
                        if(item.Enable)
                            enable[item.Token] = item;
                    }
                    // The entry is evicted when Tokens.xml changes on disk, or after 30 minutes
                    // without access (sliding expiration).
                    httpCache.Insert(catheKey, enable, new CacheDependency(xmlFile),
                                     System.Web.Caching.Cache.NoAbsoluteExpiration, TimeSpan.FromSeconds(30 * 60),
                                     CacheItemPriority.Normal,
                                     null);
                }
                return enable;
            }
        }

        /// <summary>
        /// 读取所有TOKEN
        /// </summary>
        /// <returns></returns>
        public static List<TokenModel> FindAllTokens()
        {
            var lst = new List<TokenModel>();

            lock (readWriteLock)
            {
                // A missing attribute, an enable value that is not a boolean, or a decryption
                // error ends the loop quietly, and the tokens read before it are returned.
                try
                {
                    XmlNodeList nodeList = xml.SelectNodes("/Tokens/Token");
                    foreach (XmlNode node in nodeList)
                    {
                        lst.Add(new TokenModel()
                        {
                            Id = node.Attributes["id"].Value,
                            Enable = Convert.ToBoolean(node.Attributes["enable"].Value),
                            Remark = node.Attributes["remark"].Value,
                            Token = Encrypt.DecryptDES(node.InnerText)
                        });
                    }
                }
                catch
                {
                }
            }
            return lst;
        }

        /// <summary>
        ///  修改
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public static bool ModifyToken(TokenModel model)
        {
            lock (readWriteLock)
            {
                try
                {
                    // Only remark and enable change; the stored token text is kept. Returns false
                    // when no token has model.Id, or on any error.
                    XmlNode node =
                        xml.SelectSingleNode(string.Format("/Tokens/Token[@id={0}]", XPathLiteral(model.Id)));
                    if (node == null) return false;
                    node.Attributes["remark"].Value = model.Remark;
                    // Stored as lowercase "true"/"false", which Convert.ToBoolean reads back in
                    // FindAllTokens.
                    node.Attributes["enable"].Value = model.Enable.ToString().ToLower();
                    xml.Save(xmlFile);
                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public static bool RemoveTokens(List<string> ids)
        {
            lock (readWriteLock)
            {
                try
                {
                    // Unknown ids are skipped. The file is saved once after all removals, so a
                    // failure partway returns false with the earlier removals already made in
                    // memory but not saved.
                    foreach (string id in ids)
                    {
                        XmlNode node = xml.SelectSingleNode(string.Format("/Tokens/Token[@id={0}]", XPathLiteral(id)));
                        if (node != null)
                        {
                            XmlNode pNode = xml.SelectSingleNode("/Tokens");
                            pNode.RemoveChild(node);
                        }
                    }
                    xml.Save(xmlFile);
                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// 添加
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public static bool AddTokens(TokenModel model)
        {
            lock (readWriteLock)
            {
                // A fresh GUID replaces any id the caller set, and the caller's model carries it
                // after the call, even if the save fails.
                model.Id = Guid.NewGuid().ToString("D");
                try
                {
                    XmlNode root = xml.SelectSingleNode("/Tokens");
                    if (root == null) return false;
                    var element = xml.CreateElement("Token");
                    element.SetAttribute("id", model.Id);
                    element.SetAttribute("enable", model.Enable.ToString().ToLower());
                    element.SetAttribute("remark", model.Remark);
                    element.InnerText = Encrypt.EncryptDES(model.Token);
                    root.AppendChild(element);
                    xml.Save(xmlFile);
                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }
    }
}
