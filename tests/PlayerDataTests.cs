/*
 * Exercises PlayerService and PlayerPasswordService against the database. Players are inserted
 * straight through PlayerDAO on a fresh connection, then read back, given attributes, grouped and
 * paged through the services. The password test replays the timer job: it makes a password for
 * every stored device, then checks that a second password keeps the first as LastPassword. It also
 * checks that Enable turns to 1 once the password is enabled.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using RendaDex.DBUtility;
using RendaDex.Media.DBDAO;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Service;
using Xunit;
using static RendaDex.Media.Tests.WebClientSession;

namespace RendaDex.Media.Tests
{
    /// <summary>
    /// Players and their passwords through the services, on the test host's MariaDB.
    /// </summary>
    // The password job remakes TERMINAL-01's password, which DataServiceTests checks: the two classes run one after the other.
    [Collection("TERMINAL-01's password")]
    public class PlayerDataTests
    {
        /// <summary>
        /// PlayerService.Register needs a web request (HttpContext), and under Mono making one
        /// turns the configuration to the web's: the player is added through its DAO instead.
        /// </summary>
        private static PlayerModel Register(PlayerService players, params PlayerAttributeModel[] attributes)
        {
            // Unique gives a fresh name and device id, so the lookups below by device id and by
            // name single out this test's row. The attributes go into the model, so the DAO stores
            // them with the player.
            var player = new PlayerModel { Name = Unique("n"), DeviceId = Unique("d"), CreateTime = DateTime.Now, Attributes = attributes.ToList() };
            using (DbConnection connection = DbHelper.Provider.Factory.CreateConnection())
            {
                connection.ConnectionString = DbHelper.ConnectionString;
                new PlayerDAO().Add(player, connection);
            }
            return player;
        }

        [Fact]
        public void AddedPlayer_IsFoundByDeviceId_WithItsAttributes()
        {
            var players = new PlayerService();
            PlayerModel player = Register(players, new PlayerAttributeModel { Name = PlayerAttributeModel.VERSION, Value = "2.1" });
            // UpdateAttributes takes parallel arrays of names and values. It adds an ip attribute
            // beside the version set at insert, and the lookup below must return both.
            Assert.True(players.UpdateAttributes(player.DeviceId, new[] { "ip" }, new[] { "10.0.0.7" }));

            PlayerModel found = players.FindByDeviceId(player.DeviceId);
            Assert.Equal(player.Name, found.Name);
            Assert.Equal("2.1", found.GetAttributeValueByName(PlayerAttributeModel.VERSION));
            Assert.Equal("10.0.0.7", found.GetAttributeValueByName("ip"));
        }

        [Fact]
        public void PasswordJob_MakesAPasswordForEachPlayer_FoundAgainWithTheOneBefore()
        {
            var players = new PlayerService();
            var passwords = new PlayerPasswordService();
            string deviceId = Register(players).DeviceId;
            var made = new Dictionary<string, string>();
            // The job of the web's timer.
            foreach (string id in players.FindAllDeviceIds())
            {
                // Every stored device gets a password, not only the new one. The dictionary keeps
                // each, so the new device's password can be compared with its stored row.
                made[id] = passwords.CreatePassword(id);
            }

            PlayerPasswordModel stored = passwords.FindByDeviceID(deviceId);
            Assert.Matches("^[0-9]{6}$", made[deviceId]);
            Assert.Equal(made[deviceId], stored.Password);
            // A freshly made password is stored with Enable 0.
            Assert.Equal(0, stored.Enable);

            // Making a password again moves the current one into LastPassword. EnablePassword then
            // sets Enable to 1 and leaves both passwords as they were.
            string next = passwords.CreatePassword(deviceId);
            passwords.EnablePassword(deviceId);
            stored = passwords.FindByDeviceID(deviceId);
            Assert.Equal(next, stored.Password);
            Assert.Equal(made[deviceId], stored.LastPassword);
            Assert.Equal(1, stored.Enable);
        }

        [Fact]
        public void PlayerPage_OfAGroup_HoldsItsPlayers_AndTakesTheCallersFilter()
        {
            var players = new PlayerService();
            string groupId = new GroupService().Add(new GroupModel { Name = Unique("g"), ParentId = "root" });
            PlayerModel first = Register(players, new PlayerAttributeModel { Name = PlayerAttributeModel.CODE, Value = "c1" });
            PlayerModel second = Register(players);
            Assert.True(players.AllocationGroup(first.Id, groupId));
            Assert.True(players.AllocationGroup(second.Id, groupId));
            int total;

            // With an empty extra condition, the page holds just the group's two new players in no
            // fixed order, so both sides are sorted before comparing.
            var page = players.FindPage(null, true, groupId, "", 0, 10, null, out total);
            Assert.Equal(2, total);
            Assert.Equal(new[] { first.DeviceId, second.DeviceId }.OrderBy(d => d), page.Select(p => p.DeviceId).OrderBy(d => d));
            Assert.Equal("c1", page.Single(p => p.Id == first.Id).GetAttributeValueByName(PlayerAttributeModel.CODE));

            // The caller's condition is an SQL fragment that starts with and, with its @name value
            // bound as a parameter. It narrows both the page and the total to the second player.
            var filtered = players.FindPage(null, true, groupId, " and player.name = @name", 0, 10,
                new[] { DbHelper.MakeInParameter("@name", second.Name) }, out total);
            Assert.Equal(1, total);
            Assert.Equal(second.Id, filtered.Single().Id);
        }
    }
}
