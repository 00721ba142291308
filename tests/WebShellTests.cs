using System;
using System.Linq;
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
                Assert.False((bool)web.Json("sw.aspx", "responderID", "token", "action", "findalltokens")["first"]);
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
                string remark = "test " + Guid.NewGuid().ToString("N");
                Assert.True((bool)web.Json("sw.aspx", "responderID", "token", "action", "addtokens", "enable", "true", "remark", remark)["first"]);
                var tokens = (JArray)web.Json("sw.aspx", "responderID", "token", "action", "findalltokens")["second"];
                JToken token = tokens.Single(t => (string)t["remark"] == remark);
                Assert.Equal(32, ((string)token["token"]).Length);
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
                string time = web.Text("sw.aspx", "responderID", "bsconfig", "action", "servertime", "dtformat", "HH:mm:ss");
                Assert.Matches(@"^\d\d:\d\d:\d\d$", time);

                var languages = (JArray)web.Json("sw.aspx", "responderID", "language", "key", "combo")["second"];
                Assert.Contains(languages, l => (string)l["value"] == "zh-Hans");

                var css = web.Send("sw.aspx", "responderID", "css", "path", "/css/site.css");
                Assert.Equal("text/css", css.Content.Headers.ContentType.MediaType);
                Assert.Contains("font-family", css.Content.ReadAsStringAsync().Result);

                string paths = web.Text("sw.aspx", "responderID", "path", "action", "getall");
                Assert.Contains("resources", paths);
            }
        }

        [Fact]
        public void CustomName_AnswersItsScript()
        {
            using (var web = new WebClientSession())
            {
                Assert.StartsWith("window.SWCN={", web.Text("sw.aspx", "responderID", "login", "action", "customname"));
            }
        }

        [Fact]
        public void Css_RefusesAFileThatIsNotCss()
        {
            using (var web = new WebClientSession())
            {
                Assert.Equal(System.Net.HttpStatusCode.NotFound, web.Send("sw.aspx", "responderID", "css", "path", "/Web.config").StatusCode);
            }
        }
    }
}
