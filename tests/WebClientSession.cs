/*
 * Gives the tests a browser-like client: a single HttpClient whose cookie container keeps the
 * login session cookie across every request from one instance. Each call blocks on the async HTTP
 * call, posts to the site's root plus the page name, and returns the raw response, its text or the
 * parsed JSON. Login has to succeed before the session can call the admin responders. Disposing
 * the session drops its cookies and with them the login.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;

namespace RendaDex.Media.Tests
{
    /// <summary>
    /// A browser-like client of the web application that test.sh starts on the test host: one
    /// cookie jar, requests to its pages with form fields.
    /// </summary>
    public class WebClientSession : IDisposable
    {
        public const string Site = "http://10.77.0.2:6101";

        /// <summary>A name no earlier run used: the prefix and 8 hex digits.</summary>
        internal static string Unique(string prefix)
        {
            // The "N" format gives 32 hex digits with no hyphens, and the first 8 are kept, so "g"
            // becomes a nine-character name.
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 8);
        }
        public const string AdminAccount = "admin";
        public const string AdminPassword = "Admin@123";

        private readonly HttpClient client;

        public WebClientSession()
        {
            // The cookie container is what ties the requests of one session to one server-side
            // login. The 90-second timeout bounds each request.
            client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }) { Timeout = TimeSpan.FromSeconds(90) };
        }

        public HttpResponseMessage Send(string page, params string[] fields)
        {
            var form = new List<KeyValuePair<string, string>>();
            // Fields alternate name, value, name, value; if the count is odd, the last name has no
            // value and is dropped.
            for (int i = 0; i + 1 < fields.Length; i += 2) form.Add(new KeyValuePair<string, string>(fields[i], fields[i + 1]));
            return client.PostAsync(Site + "/" + page, new FormUrlEncodedContent(form)).Result;
        }

        public HttpResponseMessage Send(string page, HttpContent content)
        {
            return client.PostAsync(Site + "/" + page, content).Result;
        }

        public string Text(string page, params string[] fields)
        {
            return Send(page, fields).Content.ReadAsStringAsync().Result;
        }

        public string Post(string page, HttpContent content)
        {
            return client.PostAsync(Site + "/" + page, content).Result.Content.ReadAsStringAsync().Result;
        }

        public JObject Json(string page, params string[] fields)
        {
            string text = Text(page, fields);
            // A reply that is not JSON is rethrown with the page, the fields and the response
            // text, so a failing test shows what the server actually sent.
            try { return JObject.Parse(text); } catch (Exception) { throw new Exception(page + " " + string.Join(",", fields) + " => " + text); }
        }

        /// <summary>
        /// A multipart form post, as a browser's file upload: the files (one form field each) and
        /// the fields.
        /// </summary>
        public string Upload(string page, string[] files, params string[] fields)
        {
            var form = new MultipartFormDataContent();
            for (int i = 0; i + 1 < fields.Length; i += 2) form.Add(new StringContent(fields[i + 1]), fields[i]);
            // Each file becomes its own part named file0, file1 and so on, carrying its bytes and
            // its file name without the directory.
            for (int i = 0; i < files.Length; i++) form.Add(new ByteArrayContent(System.IO.File.ReadAllBytes(files[i])), "file" + i, System.IO.Path.GetFileName(files[i]));
            return client.PostAsync(Site + "/" + page, form).Result.Content.ReadAsStringAsync().Result;
        }

        public bool Login(string account = AdminAccount, string password = AdminPassword)
        {
            // Login posts to Login.aspx rather than sw.aspx and asks for English. It returns only
            // the success flag, so a refused login gives false instead of an exception.
            return (bool)Json("Login.aspx", "responderID", "login", "action", "do", "account", account, "password", password, "language", "en")["first"];
        }

        public void Dispose()
        {
            client.Dispose();
        }
    }
}
