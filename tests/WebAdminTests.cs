/*
 * Tests user, role, group, desktop and action-log management over HTTP, posting to sw.aspx and
 * reading the "first" success flag and the "second" data. AddGroup, AddRole and AddUser create
 * records and return their ids, so a test can build a user with a fresh group and a role with
 * chosen permissions. It then logs a second session in as that user to see what the role allows.
 * The modules a login receives are read from the window.SWU script returned by the login
 * responder. One test changes modules.xml through the site and then writes the file's saved bytes
 * back.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static RendaDex.Media.Tests.WebClientSession;

namespace RendaDex.Media.Tests
{
    /// <summary>
    /// Users, roles, groups, desktop and the action log, through HTTP as the admin's browser does.
    /// </summary>
    public class WebAdminTests
    {
        internal static string AddGroup(WebClientSession web, string name, string parentId)
        {
            // The new group's id comes back in the reply; an empty parentId makes a top-level
            // group.
            JObject r = web.Json("sw.aspx", "responderID", "group", "action", "add", "data", new JObject { ["name"] = name, ["parentId"] = parentId }.ToString());
            Assert.True((bool)r["first"]);
            return (string)r["second"]["id"];
        }

        internal static string AddRole(WebClientSession web, params string[] permissions)
        {
            string name = Unique("role");
            // add returns no id, so the role is found by its unique name in a page large enough to
            // hold every role.
            Assert.True((bool)web.Json("sw.aspx", "responderID", "role", "action", "add", "role", new JObject { ["name"] = name }.ToString(), "permissions", new JArray(permissions).ToString())["first"]);
            var roles = (JArray)web.Json("sw.aspx", "responderID", "role", "action", "getpage", "start", "0", "limit", "100000")["second"];
            return (string)roles.Single(r => (string)r["name"] == name)["id"];
        }

        internal static string AddUser(WebClientSession web, string account, string password, string groupId, string roleId)
        {
            // The user is created with state "1" in one group with one role. The name filter must
            // then match only this account, since Single is used.
            var user = new JObject { ["account"] = account, ["name"] = "Name " + account, ["password"] = password, ["state"] = "1" };
            Assert.True((bool)web.Json("sw.aspx", "responderID", "user", "action", "create", "baseInformation", user.ToString(),
                "groupIds", new JArray(groupId).ToString(), "roleIds", new JArray(roleId).ToString())["first"]);
            var page = (JArray)web.Json("sw.aspx", "responderID", "user", "action", "getpage", "start", "0", "limit", "10", "name", account)["second"];
            return (string)page.Single()["id"];
        }

        [Fact]
        public void User_AddedWithGroupAndRole_IsListed_ChangesPasswordUnderTheRules_AndIsDeleted()
        {
            using (var admin = new WebClientSession())
            {
                Assert.True(admin.Login());
                string account = Unique("u");
                string userId = AddUser(admin, account, "Abc123!x", AddGroup(admin, Unique("g"), ""), AddRole(admin, "log_viewLog"));

                // A new password of only lowercase letters and a digit is refused; one that also
                // has an upper-case letter and a symbol is accepted. After that, only the new
                // password logs in.
                JObject weak = admin.Json("sw.aspx", "responderID", "user", "action", "modifypassword", "account", account, "oldPassword", "Abc123!x", "newPassword", "abcdefgh1");
                Assert.False((bool)weak["first"]);
                Assert.True((bool)admin.Json("sw.aspx", "responderID", "user", "action", "modifypassword", "account", account, "oldPassword", "Abc123!x", "newPassword", "Xyz789!a")["first"]);
                using (var user = new WebClientSession())
                {
                    Assert.False(user.Login(account, "Abc123!x"));
                    Assert.True(user.Login(account, "Xyz789!a"));
                }

                // delete takes a JSON array of user ids.
                Assert.True((bool)admin.Json("sw.aspx", "responderID", "user", "action", "delete", "data", new JArray(userId).ToString())["first"]);
                Assert.Empty((JArray)admin.Json("sw.aspx", "responderID", "user", "action", "getpage", "start", "0", "limit", "10", "name", account)["second"]);
            }
        }

        [Fact]
        public void Role_GivesItsUsersOnlyTheModulesOfItsPermissions()
        {
            using (var admin = new WebClientSession())
            {
                Assert.True(admin.Login());
                string account = Unique("u");
                AddUser(admin, account, "Abc123!x", AddGroup(admin, Unique("g"), ""), AddRole(admin, "log_viewLog", "usermanage_QueryUser"));
                using (var user = new WebClientSession())
                {
                    Assert.True(user.Login(account, "Abc123!x"));
                    string script = user.Text("sw.aspx", "responderID", "login", "action", "swu");
                    // swu returns a script assigning window.SWU; cutting the assignment and the
                    // trailing semicolon leaves JSON. The two permissions give exactly the Log and
                    // UserManage modules.
                    JObject swu = JObject.Parse(script.Substring("window.SWU=".Length).TrimEnd(';'));
                    Assert.Equal(new[] { "Log", "UserManage" }, swu["modules"].Select(m => (string)m).OrderBy(m => m));
                    // A permission the role lacks is refused.
                    Assert.False((bool)user.Json("sw.aspx", "responderID", "group", "action", "add", "data", "{\"name\":\"x\",\"parentId\":\"\"}")["first"]);
                    string today = DateTime.Today.ToString("yyyy-MM-dd");
                    // Within Log, only viewing was granted, so deleting logs is refused.
                    Assert.False((bool)user.Json("sw.aspx", "responderID", "log", "action", "deletelog", "beginDate", today, "endDate", today, "businessTypes", "loginLog", "keyword", "")["first"]);
                }
            }
        }

        [Fact]
        public void ModuleClosedByRole_IsMissingFromTheNextLogin()
        {
            string file = System.IO.Path.Combine(ProgramPublishingTests.RepoRoot(), "RendaDex.Media.Web.BehindCode/web/xml/module/modules.xml");
            // The module switch rewrites modules.xml, so its bytes are kept and written back in
            // finally, after the modules are reopened, for later tests.
            byte[] kept = System.IO.File.ReadAllBytes(file);
            // Each reading logs in a new session, since the module list is fixed at login.
            Func<JObject> swu = () =>
            {
                using (var admin = new WebClientSession())
                {
                    Assert.True(admin.Login());
                    return JObject.Parse(admin.Text("sw.aspx", "responderID", "login", "action", "swu").Substring("window.SWU=".Length).TrimEnd(';'));
                }
            };
            using (var admin = new WebClientSession())
            {
                Assert.True(admin.Login());
                try
                {
                    // openorclosemodules takes the modules to leave open. GroupManagement is left
                    // out, so it is missing from the next login's modules and shortcuts.
                    Assert.True((bool)admin.Json("sw.aspx", "responderID", "role", "action", "openorclosemodules", "modules", "[\"usermanage\",\"log\"]")["first"]);
                    JObject closed = swu();
                    Assert.Equal(new[] { "Log", "UserManage" }, closed["modules"].Select(m => (string)m).OrderBy(m => m));
                    Assert.DoesNotContain(closed["userAllShortcuts"], s => (string)s["module"] == "GroupManagement");
                }
                finally
                {
                    Assert.True((bool)admin.Json("sw.aspx", "responderID", "role", "action", "openorclosemodules", "modules", "[\"usermanage\",\"GroupManagement\",\"log\"]")["first"]);
                    System.IO.File.WriteAllBytes(file, kept);
                }
                // After reopening and restoring the file, the next login has the module again.
                Assert.Contains("GroupManagement", swu()["modules"].Select(m => (string)m));
            }
        }

        /// <summary>
        /// The outside user system signs a user on with its roles through Action.aspx, the query
        /// encrypted with the shared LoginSecretKey; the same request sent in plain grants nothing.
        /// </summary>
        [Fact]
        public void OutsideUserSystemLogin_CreatesTheUserWithItsRoles_OnlyThroughActionAspx()
        {
            using (var admin = new WebClientSession())
            {
                Assert.True(admin.Login());
                string role = Unique("role"), account = Unique("u");
                Assert.True((bool)admin.Json("sw.aspx", "responderID", "role", "action", "add", "role", new JObject { ["name"] = role }.ToString(), "permissions", new JArray("log_viewLog").ToString())["first"]);
                // The query names the account, password and role to sign on with.
                string query = "responderID=login&action=login&account=" + account + "&password=Abc123!x&roles=" + role;
                using (var plain = new WebClientSession())
                {
                    // Sent in plain to Login.aspx, it opens no session and creates no user.
                    plain.Text("Login.aspx?" + query);
                    Assert.False((bool)plain.Json("sw.aspx", "responderID", "login", "action", "check")["first"]);
                }
                Assert.Empty((JArray)admin.Json("sw.aspx", "responderID", "user", "action", "getpage", "start", "0", "limit", "10", "name", account)["second"]);

                var des = new System.Security.Cryptography.DESCryptoServiceProvider();
                // DES needs an 8-byte key; the shared secret's UTF-8 bytes serve as both key and
                // IV, with the class's default mode and padding.
                des.Key = des.IV = System.Text.Encoding.UTF8.GetBytes("rendadex");
                byte[] plainBytes = System.Text.Encoding.UTF8.GetBytes(query);
                byte[] sealedBytes = des.CreateEncryptor().TransformFinalBlock(plainBytes, 0, plainBytes.Length);
                using (var user = new WebClientSession())
                {
                    // The ciphertext, as upper-case hex without dashes, is the whole query of
                    // Action.aspx. It logs the user on with the named role, so only Log is open.
                    user.Text("Action.aspx?" + BitConverter.ToString(sealedBytes).Replace("-", ""));
                    Assert.True((bool)user.Json("sw.aspx", "responderID", "login", "action", "check")["first"]);
                    JObject swu = JObject.Parse(user.Text("sw.aspx", "responderID", "login", "action", "swu").Substring("window.SWU=".Length).TrimEnd(';'));
                    Assert.Equal(new[] { "Log" }, swu["modules"].Select(m => (string)m));
                }
            }
        }

        [Fact]
        public void GroupTree_ChildIsAddedRenamedAndRemoved()
        {
            using (var admin = new WebClientSession())
            {
                Assert.True(admin.Login());
                string parentName = Unique("g");
                string parentId = AddGroup(admin, parentName, "");
                string childId = AddGroup(admin, "child", parentId);
                // loadTree is queried again on each call, so every check sees the current tree.
                Func<JToken> parent = () => admin.Json("sw.aspx", "responderID", "group", "action", "loadTree")["second"]["children"].Single(g => (string)g["id"] == parentId);
                Assert.Equal("child", (string)parent()["children"].Single()["name"]);

                var renamed = new JObject { ["id"] = childId, ["name"] = "renamed", ["parentId"] = parentId };
                Assert.True((bool)admin.Json("sw.aspx", "responderID", "group", "action", "modify", "data", renamed.ToString())["first"]);
                Assert.Equal("renamed", (string)parent()["children"].Single()["name"]);

                Assert.True((bool)admin.Json("sw.aspx", "responderID", "group", "action", "delete", "id", childId)["first"]);
                Assert.Empty(parent()["children"]);

                // The same tree through the group management responder (id "GroupResponder").
                JObject added = admin.Json("sw.aspx", "responderID", "GroupResponder", "action", "addGroup", "data", new JObject { ["name"] = "managed", ["parentId"] = parentId }.ToString());
                Assert.Equal(parentId, (string)added["second"]["parentId"]);
                // GroupResponder's loadTree with a groupId returns that group's children as a
                // plain array.
                var tree = (JArray)admin.Json("sw.aspx", "responderID", "GroupResponder", "action", "loadTree", "groupId", parentId)["second"];
                Assert.Equal("managed", (string)tree.Single()["name"]);
                Assert.True((bool)admin.Json("sw.aspx", "responderID", "GroupResponder", "action", "deleteGroup", "id", (string)added["second"]["id"])["first"]);
            }
        }

        [Fact]
        public void Desktop_ShowsShortcutsAndTheServersState()
        {
            using (var admin = new WebClientSession())
            {
                Assert.True(admin.Login());
                var shortcuts = (JArray)admin.Json("sw.aspx", "responderID", "desktop", "action", "findusershortcut")["second"];
                Assert.Contains(shortcuts, s => (string)s["module"] == "log");

                JToken state = admin.Json("sw.aspx", "responderID", "desktop", "action", "getserverstate")["second"];
                // Memory is used and total in MB and cpu is a percentage. uptime parses as a date
                // earlier than now, so it is a point in time rather than a duration.
                Assert.Matches(@"^\d+MB/\d+MB$", (string)state["memory"]);
                Assert.EndsWith("%", (string)state["cpu"]);
                Assert.True(DateTime.Parse((string)state["uptime"]) < DateTime.Now);
            }
        }

        [Fact]
        public void ActionLog_ListsTodaysLoginAndEdit()
        {
            using (var admin = new WebClientSession())
            {
                Assert.True(admin.Login());
                string groupName = Unique("g");
                AddGroup(admin, groupName, "");
                string today = DateTime.Today.ToString("yyyy-MM-dd");
                // businessTypes lists log types separated by commas. This test's admin login gives
                // a loginLog row, and the group add gives a groupLog row whose action text ends
                // with the group's name.
                var logs = (JArray)admin.Json("sw.aspx", "responderID", "log", "action", "findbydate", "beginDate", today, "endDate", today, "businessTypes", "loginLog,groupLog", "keyword", "")["second"];
                Assert.Contains(logs, l => (string)l["type"] == "loginLog" && (string)l["account"] == "admin");
                Assert.Contains(logs, l => (string)l["type"] == "groupLog" && ((string)l["actions"]).EndsWith(groupName));
                // The dates bound the search, so yesterday holds no entry for the group added
                // today.
                string yesterday = DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd");
                Assert.Empty((JArray)admin.Json("sw.aspx", "responderID", "log", "action", "findbydate", "beginDate", yesterday, "endDate", yesterday, "businessTypes", "groupLog", "keyword", groupName)["second"]);
            }
        }
    }
}
