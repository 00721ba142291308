using System.Web;

namespace RendaDex.Media.NetWork
{
    public static class HttpExt
    {
        /// <summary>
        /// The whole URL of the request, with its query.
        /// </summary>
        public static string FullUrl(this HttpRequest request)
        {
            return request.Url.AbsoluteUri;
        }
    }
}
