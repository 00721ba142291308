/*
 * Stores access tokens in Tokens.xml, with each token's text encrypted through Encrypt.EncryptDES,
 * and serves the enabled ones from the ASP.NET cache keyed by their decrypted value. The document
 * is loaded once into a static XmlDocument. Reads and writes work on it under readWriteLock. Each
 * write saves the whole file and then removes the cache entry, so the next EnableTokens call
 * rebuilds it. The cache entry also depends on the file and expires after thirty minutes without
 * access.
 */
using System;
using System.Web;
using System.Xml;
using System.Collections;
using System.Collections.Generic;

using RendaDex.Media.Web.BehindCode.Models;

namespace RendaDex.Media.Web.BehindCode.Utility
{
    /// <summary>
    /// 令牌
    /// </summary>
    public static class TokenConfiguration
    {
        static string xmlFile = string.Empty;
        static XmlDocument xml = new XmlDocument();

        // 这个一个读写锁，用于保证不会读到不正确的历史数据
        // 问题的基本原因是由于Token存储的实现使用了回写的方式，在操作的时候并不操作文件本身
        // The file dependency's notice comes late, so each write-back drops the cached enabled tokens.
        static readonly object readWriteLock = new object();

        /// <summary>
        /// Needs HttpContext.Current on first use, and captures the application cache that
        /// EnableTokens uses.
        /// </summary>
        static TokenConfiguration()
        {
            xmlFile = HttpContext.Current.Server.MapPath("/xml/SystemConfiguration/Tokens.xml");
            xml.Load(xmlFile);
            httpCache = HttpContext.Current.Cache;
        }

        readonly static string catheKey = "RendaDex.Media.Web.BehindCode.Utility.TokenConfiguration";

        /// <summary>
        /// Static field initialisers run before the static constructor, so this null is replaced
        /// there with the request's cache.
        /// </summary>
        readonly static System.Web.Caching.Cache httpCache = null;
        /// <summary>
        /// 属性可以全局复用，用于快速获取可用令牌而不会导致重复读取
        /// </summary>
        public static Hashtable EnableTokens
        {
            get
            {
                // On a miss the table is rebuilt from the in-memory document. If two requests miss
                // at once, both build a table and the later Insert replaces the earlier one.
                Hashtable returnValue = httpCache[catheKey] as Hashtable;
                if (returnValue == null)
                {
                    returnValue = Hashtable.Synchronized(new Hashtable());

                    List<TokenModel> tokens = FindAllTokens();
                    foreach (TokenModel item in tokens)
                    {
                        // Only enabled tokens are kept, keyed by decrypted token text. If two
                        // enabled entries decrypt to the same text, the later one in the file
                        // wins.
                        if (item.Enable)
                            returnValue[item.Token] = item;
                    }
                    // 插入填充，还可以使用 System.Web.Caching.CacheItemPriority.Default
                    httpCache.Insert(
                        catheKey,
                        returnValue,
                        // 文件依赖
                        new System.Web.Caching.CacheDependency(xmlFile),
                        // 不用绝对时间
                        System.Web.Caching.Cache.NoAbsoluteExpiration,
                        // 一个相对时间，30分钟有效
                        new TimeSpan(0, 30, 0),
                        // 插入优先级
                        System.Web.Caching.CacheItemPriority.Normal,
                        // 删除通知
                        null);
                }
                return returnValue;
            }
        }

        /// <summary>
        /// 返回所有令牌
        /// </summary>
        /// <returns></returns>
        public static List<TokenModel> FindAllTokens()
        {
            List<TokenModel> models = new List<TokenModel>();

            // The lock keeps a read from seeing the document while one of the write methods is
            // partway through changing it.
            lock (readWriteLock)
            {
                XmlNodeList nodes;
                try
                {
                    // Any exception is swallowed and the tokens parsed before it are returned, so
                    // the list stops at the first bad entry. Examples are a missing attribute, a
                    // non-boolean enable value or text that fails to decrypt.
                    nodes = xml.SelectNodes("/Tokens/Token");
                    foreach (XmlNode node in nodes)
                    {
                        models.Add(new TokenModel()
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
                return models;
            }
        }

        /// <summary>
        /// 修改Token信息
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public static bool ModifyToken(TokenModel model)
        {
            XmlNode node;
            lock (readWriteLock)
            {
                try
                {
                    // Only remark and enable change; the id and the encrypted token text stay as
                    // they are. enable is written in lowercase, such as "true", which
                    // Convert.ToBoolean reads back in FindAllTokens.
                    node = FindToken(model.Id);
                    if (node == null)
                        return false;
                    node.Attributes["remark"].Value = model.Remark;
                    node.Attributes["enable"].Value = model.Enable.ToString().ToLower();
                    xml.Save(xmlFile);
                    // Removing the entry right after the save makes the next EnableTokens call
                    // rebuild from the updated document instead of waiting for the file
                    // dependency.
                    httpCache.Remove(catheKey);
                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// 删除令牌
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public static bool RemoveTokens(List<string> ids)
        {
            lock (readWriteLock)
            {
                XmlNode node;
                XmlNode parentNode;
                try
                {
                    // Ids with no matching token are skipped, so the method returns true even when
                    // nothing was removed. A null list throws inside the try and yields false.
                    foreach (string id in ids)
                    {
                        node = FindToken(id);
                        if (node != null)
                        {
                            parentNode = xml.SelectSingleNode("/Tokens");
                            parentNode.RemoveChild(node);
                        }
                    }
                    xml.Save(xmlFile);
                    httpCache.Remove(catheKey);
                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }
        /// <summary>
        /// Matches by comparing the id attribute in code rather than building an XPath expression
        /// from the id, so quotes in an id cannot change the query. It takes no lock itself; every
        /// caller already holds readWriteLock.
        /// </summary>
        private static XmlNode FindToken(string id)
        {
            string expected = id ?? string.Empty;
            XmlNodeList nodes = xml.SelectNodes("/Tokens/Token");
            if (nodes == null) return null;
            foreach (XmlNode n in nodes)
            {
                XmlAttribute a = n.Attributes["id"];
                if (a != null && a.Value == expected) return n;
            }
            return null;
        }
        public static bool AddTokens(TokenModel model)
        {
            lock (readWriteLock)
            {
                XmlNode node;
                XmlElement newNode;
                // Any id supplied by the caller is replaced with a new hyphenated GUID. The model
                // keeps that id even when the method then returns false.
                model.Id = Guid.NewGuid().ToString("D");
                try
                {
                    node = xml.SelectSingleNode("/Tokens");
                    if (node == null)
                        return false;
                    newNode = xml.CreateElement("Token");

                    newNode.SetAttribute("id", model.Id);
                    newNode.SetAttribute("enable", model.Enable.ToString().ToLower());
                    newNode.SetAttribute("remark", model.Remark);
                    // Only the encrypted form of the token is stored in the file; FindAllTokens
                    // decrypts it with Encrypt.DecryptDES.
                    newNode.InnerText = Encrypt.EncryptDES(model.Token);
                    node.AppendChild(newNode);
                    xml.Save(xmlFile);
                    httpCache.Remove(catheKey);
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
