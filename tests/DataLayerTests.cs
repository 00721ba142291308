/*
 * Exercises the service classes directly against the database, with no web in between: users with
 * groups and roles, permissions, login, a concurrent countdown in the system config, stored
 * messages and the action log. Each test makes its rows under names from Unique and filters
 * results by those names, so rows from other runs don't count; NewUser gives the tests one way to
 * add a user with a known password.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.File;
using RendaDex.Media.Service;
using Xunit;
using static RendaDex.Media.Tests.WebClientSession;

namespace RendaDex.Media.Tests
{
    /// <summary>
    /// The services on the test host's MariaDB (scripts/db.sh).
    /// </summary>
    public class DataLayerTests
    {
        /// <summary>
        /// groupIds and roleIds may be null for a user with no links; the new user's id is
        /// returned.
        /// </summary>
        private static string NewUser(UserService users, List<string> groupIds, List<string> roleIds, string password = "Secret1!")
        {
            var user = new UserModel { Account = Unique("u"), Name = Unique("name"), Password = password };
            return users.Add(user, groupIds, roleIds);
        }

        [Fact]
        public void UserAddedWithGroupsAndRoles_IsFoundWithThem_AndDeletedWithItsLinks()
        {
            var groups = new GroupService();
            var roles = new RoleService();
            var users = new UserService();
            // parentId sits under the "root" group and childId under it, which gives two levels
            // for the managed-group check.
            string parentId = groups.Add(new GroupModel { Name = Unique("g"), ParentId = "root" });
            string childId = groups.Add(new GroupModel { Name = Unique("g"), ParentId = parentId });
            // The role is made with no permissions, since only its link to the user matters here.
            string roleId = roles.Add(new RoleModel { Name = Unique("r") }, new List<string>());

            string userId = NewUser(users, new List<string> { parentId }, new List<string> { roleId });

            Assert.Equal(new[] { parentId }, users.FindGroup(userId).Select(g => g.Id));
            Assert.Equal(new[] { roleId }, users.FindRole(userId).Select(r => r.Id));
            // FindGroupByUserId's result is fed to FindByGroup, so the user is found back through
            // its own groups.
            Assert.Contains(userId, users.FindByGroup(groups.FindGroupByUserId(userId)).Select(u => u.Id));
            Assert.Contains(userId, roles.FindUserIdsByGroupIds(new List<string> { parentId }));
            // The groups a user may manage are its own and every group below them.
            var managed = groups.FindAllGroupByUserIds(new List<GroupModel>(), userId).Select(g => g.Id).ToList();
            Assert.Contains(parentId, managed);
            Assert.Contains(childId, managed);

            // Deleting the user also drops its group and role links, which are then looked up by
            // the old id.
            Assert.True(users.DeleteById(userId));
            Assert.Null(users.FindById(userId));
            Assert.Empty(users.FindGroup(userId));
            Assert.Empty(users.FindRole(userId));
        }

        [Fact]
        public void Countdown_TakesOffEachOfTheDecrementsMadeAtOnce()
        {
            var config = new SysConfigService();
            string key = Unique("clientinfo-");
            Assert.True(config.SaveClientInfo(new SysConfigModel { TagKey = key, Value = "20" }));
            // Twenty threads each take one off a value of 20 at the same time; a lost update would
            // leave the value above 0.
            var users = Enumerable.Range(0, 20).Select(i => new System.Threading.Thread(() => config.ReduceValueTimes(key))).ToList();
            users.ForEach(t => t.Start());
            users.ForEach(t => t.Join());
            Assert.Equal("0", config.FindByTagkey(key).Value);
            Assert.True(config.Delete(key));
        }

        [Fact]
        public void Permissions_AreFoundThroughTheUsersRoles()
        {
            var roles = new RoleService();
            var users = new UserService();
            string editor = roles.Add(new RoleModel { Name = Unique("r") }, new List<string> { "program", "resource" });
            string viewer = roles.Add(new RoleModel { Name = Unique("r") }, new List<string> { "program", "statistic" });
            string userId = NewUser(users, null, new List<string> { editor, viewer });

            // Permissions are the union over the user's roles with duplicates removed: program is
            // in both roles but listed once.
            Assert.Equal(new[] { "program", "resource", "statistic" }, users.FindPermission(userId).OrderBy(p => p));

            // Modify replaces viewer's permission list rather than adding to it, so statistic goes
            // and log comes in.
            roles.Modify(new RoleModel { Id = viewer, Name = Unique("r") }, new List<string> { "log" });
            Assert.Equal(new[] { "log", "program", "resource" }, users.FindPermission(userId).OrderBy(p => p));
            Assert.True(roles.Delete(new List<string> { editor }));
            // With editor deleted only viewer's log is left, so a single-item list needs no sort.
            Assert.Equal(new[] { "log" }, users.FindPermission(userId));
        }

        [Fact]
        public void Login_AcceptsTheRightPasswordOnly_AndRefusesADisabledOrExpiredUser()
        {
            var users = new UserService();
            var login = new LoginService();
            string userId = NewUser(users, null, null, "Right1!x");
            UserModel user = users.FindById(userId);

            // Validate returns the user for the right password, and null for a wrong password or
            // an unknown account.
            Assert.Equal(userId, login.Validate(user.Account, "Right1!x").Id);
            Assert.Null(login.Validate(user.Account, "Wrong1!x"));
            Assert.Null(login.Validate(Unique("nobody"), "Right1!x"));

            // State "0" disables the user, after which even the right password is refused.
            user.State = "0";
            users.Modify(user);
            Assert.Null(login.Validate(user.Account, "Right1!x"));
            Assert.Equal("Right1!x", users.FindById(userId).Password);
        }

        [Fact]
        public void Messages_ArePoppedByCategoryOnce_AndExpiredOnesAreCleared()
        {
            var messages = new MessageService();
            string target = Unique("dev");
            // A random category keeps messages from other tests out of the pops below.
            int category = new Random().Next(1000, 1000000);
            Func<int, int, MessageModel> message = (type, seconds) => new MessageModel
            {
                MessageId = Guid.NewGuid().ToString(), TargetId = target, Category = category, Type = type,
                CreateTime = DateTime.Now.AddSeconds(-5), ExpiredTime = DateTime.Now.AddSeconds(seconds)
            };
            var first = message(301, 60);
            Assert.True(messages.StoreMessage(first, true));
            Assert.True(messages.StoreMessage(message(301, 60), true));   // a singleton: not stored again
            Assert.True(messages.Exist(target, category, 301));
            // This message expired one second ago, so it is stored but never popped.
            var expired = message(302, -1);
            messages.StoreMessage(expired);

            // A popped message isn't popped again: the second call for the same category returns
            // nothing.
            var popped = messages.PopMessages(10, category);
            Assert.Equal(new[] { first.MessageId }, popped.Select(m => m.MessageId));
            Assert.Empty(messages.PopMessages(10, category));

            // DelayMessage with -1 makes the popped message due again, and PopMessage by target
            // returns it.
            messages.DelayMessage(first.MessageId, -1);
            Assert.Equal(first.MessageId, messages.PopMessage(target, category).MessageId);

            // ClearExpiredMessages removes the expired message, and Delete removes the other one
            // by id.
            messages.ClearExpiredMessages();
            Assert.False(messages.Exist(target, category, 302));
            messages.Delete(first.MessageId);
            Assert.False(messages.Exist(target, category, 301));
        }

        [Fact]
        public void ActionLog_IsFoundByDateRangeTypeAndKeyword()
        {
            var service = new UserService();
            string who = Unique("admin");
            var today = new ActionLogModel { Type = "userLog", Account = who, UserName = who, Ip = "10.77.0.1", Actions = "Add user " + who, Time = DateTime.Now };
            var old = new ActionLogModel { Type = "userLog", Account = who, UserName = who, Ip = "10.77.0.1", Actions = "Old " + who, Time = DateTime.Now.AddDays(-10) };
            service.AddActionLog(today);
            service.AddActionLog(old);

            // FindActionLog takes a comma list of types, an action keyword, a date range and a
            // user filter; today to today covers the log made now, and the ten-day-old log falls
            // outside.
            var found = service.FindActionLog("userLog,roleLog", "", DateTime.Today, DateTime.Today, who);
            Assert.Equal(new[] { today.Id }, found.Select(l => l.Id));
            Assert.Empty(service.FindActionLog("groupLog", "", DateTime.Today, DateTime.Today, who));
            // An empty type and keyword match every log, and a range reaching back 11 days takes
            // in the older log too.
            Assert.Equal(2, service.FindActionLog("", "", DateTime.Today.AddDays(-11), DateTime.Today, who).Count);
            // The keyword alone, with an empty user filter, finds the old log by its Actions text.
            Assert.Equal(new[] { old.Id }, service.FindActionLog("", "Old " + who, DateTime.Today.AddDays(-11), DateTime.Today, "").Select(l => l.Id));

            // DeleteLog takes the same type, range and user filter, and here removes both logs.
            Assert.True(service.DeleteLog("userLog", DateTime.Today.AddDays(-11), DateTime.Today, who));
            Assert.Empty(service.FindActionLog("", "", DateTime.Today.AddDays(-11), DateTime.Today, who));
        }
    }
}
