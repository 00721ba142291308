using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace RendaDex.Media.Constant
{
    /// <summary>
    /// The text of an HTTP answer; null when there was none.
    /// </summary>
    public class HttpResponseModel
    {
        public string ResponseText { get; set; }
    }

    /// <summary>
    /// A plain HTTP client: GET, or POST of a UTF-8 JSON body, giving the answer's text.
    /// </summary>
    public class HttpClient
    {
        public HttpResponseModel Get(string url)
        {
            return Send((HttpWebRequest)WebRequest.Create(url), null);
        }

        public HttpResponseModel Post(string url, string body)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "application/json; charset=utf-8";
            return Send(request, Encoding.UTF8.GetBytes(body ?? string.Empty));
        }

        private static HttpResponseModel Send(HttpWebRequest request, byte[] body)
        {
            if (body != null)
            {
                using (Stream s = request.GetRequestStream()) s.Write(body, 0, body.Length);
            }
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return new HttpResponseModel { ResponseText = reader.ReadToEnd() };
            }
        }
    }

    /// <summary>
    /// GET with query fields, giving the response itself (an error status too) for the caller to
    /// read and dispose.
    /// </summary>
    public static class HttpClient2
    {
        public static HttpWebResponse Get(string url, List<KeyValuePair<string, string>> fields)
        {
            string query = string.Join("&", fields.Select(f => WebUtility.UrlEncode(f.Key) + "=" + WebUtility.UrlEncode(f.Value ?? string.Empty)));
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url + (url.Contains("?") ? "&" : "?") + query);
            try
            {
                return (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex)
            {
                if (ex.Response == null) throw;
                return (HttpWebResponse)ex.Response;
            }
        }
    }
}
