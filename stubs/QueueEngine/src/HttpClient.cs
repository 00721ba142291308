// Stand-in for the queue product's HTTP helper (Queue.Helper), an outside product: the members
// QueueSyncResponder calls (the other queue server's answers as text).
using System.Net;
using System.Text;

namespace Queue.Helper
{
    /// <summary>
    /// A plain HTTP client: the body of a GET, or of a form POST, as UTF-8 text.
    /// </summary>
    public class HttpClient
    {
        public string Get(string url)
        {
            using (WebClient client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                return client.DownloadString(url);
            }
        }

        public string Post(string url, string paramString)
        {
            using (WebClient client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                return client.UploadString(url, paramString ?? string.Empty);
            }
        }
    }
}
