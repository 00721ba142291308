/*
 * Exercises the web application's responders over HTTP, with each test opening its own
 * WebClientSession and disposing it at the end. JSON answers are read through "first", cast to a
 * bool result, and "second", which holds the payload. Picture logs in as the admin, fetches a PNG
 * and loads it as a Bitmap, and Drawn checks that at least one pixel is not fully transparent. One
 * test first inserts a program row through WardMediaTests.Sql, so the linked background it asks
 * for has a program to show.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace RendaDex.Media.Tests
{
    /// <summary>
    /// The web application's start, login and shell responders, through HTTP.
    /// </summary>
    public class WebShellTests
    {
        [Fact]
        public void Login_OpensASessionOnlyWithTheRightPassword()
        {
            using (var web = new WebClientSession())
            {
                Assert.False(web.Login(WebClientSession.AdminAccount, "Wrong@123"));
                // Listing tokens answers false while the session is not logged in, so this call
                // checks that the failed login opened no session.
                Assert.False((bool)web.Json("sw.aspx", "responderID", "token", "action", "findalltokens")["first"]);
                // A wrong password remembered in the cookies does not stop the next login.
                Assert.False((bool)web.Json("Login.aspx", "responderID", "login", "action", "do", "account", WebClientSession.AdminAccount, "password", "Wrong@123", "language", "en", "remember", "true")["first"]);
                // The argument-less Login has to succeed even though the failed attempt above was
                // sent with remember set to true.
                Assert.True(web.Login());
                Assert.True((bool)web.Json("sw.aspx", "responderID", "activeSession")["first"]);
                Assert.True((bool)web.Json("sw.aspx", "responderID", "token", "action", "findalltokens")["first"]);
            }
        }

        [Fact]
        public void Logout_EndsTheSession()
        {
            using (var web = new WebClientSession())
            {
                Assert.True(web.Login());
                // The logout answer itself is not checked; only the token listing that follows
                // shows that the session ended.
                web.Send("sw.aspx", "responderID", "logout");
                Assert.False((bool)web.Json("sw.aspx", "responderID", "token", "action", "findalltokens")["first"]);
            }
        }

        [Fact]
        public void Token_AddedIsListed_AndRemoved()
        {
            using (var web = new WebClientSession())
            {
                Assert.True(web.Login());
                // A GUID in "N" format (32 hex digits, no hyphens) makes the remark unique, so
                // Single below finds exactly the token added here among any tokens already stored.
                string remark = "test " + Guid.NewGuid().ToString("N");
                Assert.True((bool)web.Json("sw.aspx", "responderID", "token", "action", "addtokens", "enable", "true", "remark", remark)["first"]);
                var tokens = (JArray)web.Json("sw.aspx", "responderID", "token", "action", "findalltokens")["second"];
                JToken token = tokens.Single(t => (string)t["remark"] == remark);
                Assert.Equal(32, ((string)token["token"]).Length);
                // The id of the token found by its remark is sent as ids, and listing again must
                // no longer show that remark.
                Assert.True((bool)web.Json("sw.aspx", "responderID", "token", "action", "romovetokens", "ids", (string)token["id"])["first"]);
                tokens = (JArray)web.Json("sw.aspx", "responderID", "token", "action", "findalltokens")["second"];
                Assert.DoesNotContain(tokens, t => (string)t["remark"] == remark);
            }
        }

        [Fact]
        public void ShellResponders_AnswerWithTheirData()
        {
            using (var web = new WebClientSession())
            {
                // This test never logs in, so these responders answer without a session; for
                // example, a server time of 14:05:09 matches the pattern below.
                string time = web.Text("sw.aspx", "responderID", "bsconfig", "action", "servertime", "dtformat", "HH:mm:ss");
                Assert.Matches(@"^\d\d:\d\d:\d\d$", time);

                var languages = (JArray)web.Json("sw.aspx", "responderID", "language", "key", "combo")["second"];
                Assert.Contains(languages, l => (string)l["value"] == "zh-Hans");

                var css = web.Send("sw.aspx", "responderID", "css", "path", "/css/site.css");
                Assert.Equal("text/css", css.Content.Headers.ContentType.MediaType);
                Assert.Contains("font-family", css.Content.ReadAsStringAsync().Result);
                // The script responder refuses the configuration file with a 404, as the css
                // responder does in Css_RefusesAFileThatIsNotCss.
                Assert.Equal(System.Net.HttpStatusCode.NotFound, web.Send("sw.aspx", "responderID", "script", "key", "class", "path", "/Web.config").StatusCode);

                string paths = web.Text("sw.aspx", "responderID", "path", "action", "getall");
                Assert.Contains("resources", paths);
            }
        }

        /// <summary>A picture the shell draws (a PNG), asked for as the logged-in admin.</summary>
        private static Bitmap Picture(params string[] fields)
        {
            using (var web = new WebClientSession())
            {
                Assert.True(web.Login());
                // An element background takes two calls: the JSON call returns an id in "second",
                // and the fields are then replaced so the cachedPicture responder returns the PNG
                // for that id. fields needs at least two entries for this check.
                if (fields[1] == "elementBackground") fields = new[] { "responderID", "cachedPicture", "id", (string)web.Json("sw.aspx", fields)["second"] };
                HttpResponseMessage answer = web.Send("sw.aspx", fields);
                Assert.Equal("image/png", answer.Content.Headers.ContentType.MediaType);
                return new Bitmap(answer.Content.ReadAsStreamAsync().Result);
            }
        }

        private static bool Drawn(Bitmap bitmap)
        {
            // Scans column by column and stops at the first pixel whose alpha is above 0; a 200 by
            // 50 preview needs at most 10,000 GetPixel calls.
            return Enumerable.Range(0, bitmap.Width).Any(x => Enumerable.Range(0, bitmap.Height).Any(y => bitmap.GetPixel(x, y).A > 0));
        }

        [Fact]
        public void TextPreview_IsAPictureOfTheSizeAsked_WithTheTextDrawn()
        {
            using (Bitmap preview = Picture("responderID", "preview", "action", "text", "text", "Hello", "width", "200", "height", "50"))
            {
                Assert.Equal(new Size(200, 50), preview.Size);
                Assert.True(Drawn(preview));
            }
        }

        [Fact]
        public void TitleImages_OfTheModulesAndTheLoginPage_AreDrawn()
        {
            using (Bitmap module = Picture("responderID", "titleImage", "name", "module"))
            using (Bitmap login = Picture("responderID", "titleImage", "name", "login"))
            {
                // The module and login title images share the 1200 width and differ only in
                // height.
                Assert.Equal(new Size(1200, 38), module.Size);
                Assert.Equal(new Size(1200, 125), login.Size);
            }
        }

        [Fact]
        public void LinkedElementBackground_ShowsItsProgram()
        {
            string program = Guid.NewGuid().ToString();
            // The row gets a fresh GUID as its Id, and that same value goes into the data JSON as
            // programId to link the background to this program.
            WardMediaTests.Sql("insert into program (Id, Name, State) values (@p0, 'Linked program', 'n')", program);
            using (Bitmap background = Picture("responderID", "elementBackground", "type", "linked", "width", "300", "height", "200", "data", new JObject { ["programId"] = program }.ToString()))
            {
                Assert.Equal(new Size(300, 200), background.Size);
                Assert.True(Drawn(background));
            }
        }

        [Fact]
        public void CustomName_AnswersItsScript()
        {
            using (var web = new WebClientSession())
            {
                // The customname action answers a script that assigns an object to window.SWCN,
                // not JSON.
                Assert.StartsWith("window.SWCN={", web.Text("sw.aspx", "responderID", "login", "action", "customname"));
            }
        }

        [Fact]
        public void Css_RefusesAFileThatIsNotCss()
        {
            using (var web = new WebClientSession())
            {
                // A request that names a non-CSS file gets a 404 rather than the file's content,
                // even without a login.
                Assert.Equal(System.Net.HttpStatusCode.NotFound, web.Send("sw.aspx", "responderID", "css", "path", "/Web.config").StatusCode);
            }
        }
    }
}
