/*
 * Answers preview requests. Process reads the action parameter from the current HTTP request,
 * lower-cases it, and sends the value "text" to GenerateTextPreview, which reads the text, width
 * and height parameters.
 */
#region

using System;
using System.Web;
using RendaDex.Media.Constant;
using RendaDex.Media.Serialization;
using RendaDex.Media.Service;

#endregion

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    /// <summary>
    /// 预览请求的响应类
    /// </summary>
    public class PreviewResponder : BaseResponder, IResponder
    {
        #region Implementation of IHandler

        /// <summary>
        /// 获取响应类的标识
        /// </summary>
        public string ID
        {
            // Returns the constant key "preview" as this responder's identifier.
            get { return "preview"; }
        }

        /// <summary>
        /// 响应类的处理方法
        /// </summary>
        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;

            // The action value is lower-cased first, so matching ignores case; any action other
            // than "text" leaves the switch and writes nothing.
            string action = request.Params.Get("action").ToLower();
            switch (action)
            {
                case "text":
                    GenerateTextPreview(request, response);
                    break;
            }
        }

        #endregion

        #region Private Methods

        private void GenerateTextPreview(HttpRequest request, HttpResponse response)
        {
            string text = request.Params.Get("text");

            // Width and height are parsed as doubles and then truncated toward zero, so "120.7"
            // becomes 120.
            int width = (int)Double.Parse(request.Params.Get("width"));
            int height = (int)Double.Parse(request.Params.Get("height"));
        }

        #endregion
    }
}
