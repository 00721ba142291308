/*
 * Decrypts the query string of an incoming request and forwards it with a server-side transfer to
 * the login page or the sw page, chosen by its responderid value. The text after the first '?' is
 * DES-decrypted with the key from the LoginSecretKey app setting and split into key=value pairs.
 * The first recognised responderid triggers Server.Transfer, passing the decrypted query plus
 * fixed extra parameters. Failures are sent back as a serialized ResponseModel with First set to
 * false and the message in Fourth.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Threading;
using RendaDex.Media.Web.BehindCode.API;
using RendaDex.Media.Web.BehindCode.Responders;
using RendaDex.Media.Web.BehindCode.Utility;
using System.Configuration;

namespace RendaDex.Media.Web
{
    public partial class Action : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                string[] arr;
                string rawUrl = Request.RawUrl;
                if (string.IsNullOrEmpty(rawUrl))
                { return; }
                // With no '?' there is nothing to decrypt, so the request ends with an empty
                // response.
                if (rawUrl.Split('?').Length < 2)
                { return; }
                try
                {
                    // Only the part between the first and second '?' is decrypted. A decryption
                    // failure writes its own error model and returns, so it never reaches the
                    // outer handler.
                    rawUrl = Shane_DES.DES_Decrypt(rawUrl.Split('?')[1], GetSecretKey());
                }
                catch (Exception)
                {
                    //返回消息
                    Model.Web.ResponseModel result = new Model.Web.ResponseModel();
                    result.First = false;
                    result.Fourth = "url解密失败！";
                    Response.Write(Serialization.JsonHelper.SerializeObject(result));
                    return;
                }
                arr = rawUrl.Split('&');
                foreach (string str in arr)
                {
                    // A pair without '=' is skipped. For 'a=b=c' only 'b' becomes the value,
                    // because only the second element of the split is read.
                    string[] tempArr = str.Split('=');
                    if (2 > tempArr.Length)
                    { continue; }
                    string key = tempArr[0];
                    string value = tempArr[1];
                    if (string.IsNullOrEmpty(key)) { continue; }

                    // The key match ignores case, but the value match below is exact, so 'Login'
                    // matches no case and the loop simply goes on.
                    if (key.ToLower() == "responderid")
                    {
                        switch (value)
                        {
                            case "login":
                                {
                                    // Server.Transfer ends the request by throwing
                                    // ThreadAbortException, which the outer catch swallows, so the
                                    // pairs after a match are never examined.
                                    Server.Transfer(string.Format("/login.aspx?{0}{1}", rawUrl, "&language=zh-Hans&remember=true"));
                                }
                                break;
                            case "activesession":
                            case "check":
                            case "logout":
                                {
                                    Server.Transfer(string.Format("/login.aspx?{0}", rawUrl));
                                }
                                break;
                            case "user":
                            case "role":
                                {
                                    Server.Transfer(string.Format("/sw.aspx?{0}{1}", rawUrl, "&limit=999999"));
                                }
                                break;
                        }
                    }
                }

            }
            catch (ThreadAbortException)
            { }
            catch (Exception ex)
            {
                // Clear drops anything already buffered, so the body holds only the JSON error.
                Response.Clear();
                Model.Web.ResponseModel result = new Model.Web.ResponseModel();
                result.First = false;
                result.Fourth = ex.Message;
                Response.Write(Serialization.JsonHelper.SerializeObject(result));
            }
        }
       
        /// <summary>
        /// Reads the key from appSettings. A missing setting makes ToString throw, and the catch
        /// turns that into an empty string instead of an exception.
        /// </summary>
        private string GetSecretKey()
        {
            try
            {
                string key = ConfigurationManager.AppSettings["LoginSecretKey"].ToString();
                return key;
            }
            catch (Exception)
            {
                return "";
            }
        }
    }
}
