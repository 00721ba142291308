/*
 * Drives the ad, area, weather, data source, data exchange, shift roster, third-party data and RSS
 * screens through sw.aspx with a logged-in admin, and calls the services directly in a few tests.
 * Each HTTP test opens its own session with Admin and sends responderID and action plus name/value
 * pairs through Sw. It then reads the JSON answer, where "first" is the success flag, "second" the
 * data, "third" a total count and "fourth" a message. Names come from Unique, so rows left by
 * other runs never match, and several tests delete what they made at the end.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json.Linq;
using RendaDex.DBUtility;
using RendaDex.Media.DBDAO;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.SecondaryDB;
using RendaDex.Media.Service;
using Xunit;
using static RendaDex.Media.Tests.WebClientSession;

namespace RendaDex.Media.Tests
{
    /// <summary>
    /// Ads, areas and weather, data sources, data exchange, duty rosters, third-party data and RSS
    /// through HTTP as the admin's browser does (one class: the collected areas are global state).
    /// </summary>
    public class AdsAndDataFeedsTests
    {
        /// <summary>
        /// Opens a session and asserts that Login with its default account succeeded; the caller
        /// owns the session and disposes of it.
        /// </summary>
        private static WebClientSession Admin()
        {
            var web = new WebClientSession();
            Assert.True(web.Login());
            return web;
        }

        /// <summary>
        /// responderID and action always go first, followed by the caller's fields as alternating
        /// names and values; the parsed JSON answer is returned whole.
        /// </summary>
        private static JObject Sw(WebClientSession web, string responder, string action, params string[] fields)
        {
            return web.Json("sw.aspx", new[] { "responderID", responder, "action", action }.Concat(fields).ToArray());
        }

        /// <summary>
        /// The same "all" value is sent for every caller, so any narrowing of the list comes from
        /// the session's user, as the restricted user's empty list below shows.
        /// </summary>
        private static JArray Ads(WebClientSession web, string adListId)
        {
            return (JArray)Sw(web, "ad", "findbyadlistid", "adListId", adListId, "createUserPermission", "all")["second"];
        }

        [Fact]
        public void AdPlaylist_AdsSavedCheckedResubmittedCopiedAndDeleted()
        {
            using (var web = Admin())
            {
                string name = Unique("list");
                // The new list comes back as the saved model in "second", and its id is taken from
                // there.
                string listId = (string)Sw(web, "adlist", "create", "data", new JObject { ["name"] = name, ["type"] = "video" }.ToString())["second"]["id"];
                string twin = (string)Sw(web, "adlist", "create", "data", new JObject { ["name"] = name }.ToString())["second"]["name"];
                // A second list with the same name is saved under a changed name that starts with
                // the asked name's first ten characters followed by a dot; Unique must give at
                // least ten characters or Substring throws.
                Assert.StartsWith(name.Substring(0, 10) + ".", twin);

                var ads = new JArray(
                    new JObject { ["adListId"] = listId, ["name"] = "a.mp4", ["type"] = "video", ["length"] = 15, ["playerIds"] = new JArray("p1", "p2") },
                    new JObject { ["adListId"] = listId, ["name"] = "b.png", ["type"] = "picture", ["playerIds"] = new JArray("p1") });
                // autoCheck false keeps both ads unchecked for the check steps below; playerIds
                // ties each ad to the players it is sent to.
                Assert.True((bool)Sw(web, "ad", "save", "autoCheck", "false", "data", ads.ToString())["first"]);
                JArray saved = Ads(web, listId);
                Assert.Equal(new[] { "unchecked", "unchecked" }, saved.Select(a => (string)a["state"]));
                // saved[0] is taken to be a.mp4, the first ad sent, so this line relies on the
                // list keeping save order; the player ids are sorted before comparing.
                Assert.Equal(new[] { "p1", "p2" }, saved[0]["playerIds"].Select(p => (string)p).OrderBy(p => p));
                string a1 = (string)saved.Single(a => (string)a["name"] == "a.mp4")["id"];
                string b1 = (string)saved.Single(a => (string)a["name"] == "b.png")["id"];

                // check moves a1 to checked, uncheck moves b1 to checkfailed and resubmit returns
                // it to unchecked, so sorted by name the states end as checked for a.mp4 and
                // unchecked for b.png.
                Assert.True((bool)Sw(web, "ad", "check", "data", new JArray(a1).ToString())["first"]);
                Assert.True((bool)Sw(web, "ad", "uncheck", "data", new JArray(b1).ToString())["first"]);
                Assert.Equal("checkfailed", (string)Ads(web, listId).Single(a => (string)a["id"] == b1)["state"]);
                Assert.True((bool)Sw(web, "ad", "resubmit", "data", new JArray(b1).ToString())["first"]);
                Assert.Equal(new[] { "checked", "unchecked" }, Ads(web, listId).OrderBy(a => (string)a["name"]).Select(a => (string)a["state"]));

                string copyName = Unique("copy");
                // Copying takes the source list id and the new list's name, and answers with the
                // new list in "second".
                JObject copy = Sw(web, "adlist", "copy", "adListId", listId, "name", copyName);
                Assert.True((bool)copy["first"]);
                string copyId = (string)copy["second"]["id"];
                JArray copied = Ads(web, copyId);
                Assert.Equal(new[] { "a.mp4", "b.png" }, copied.Select(a => (string)a["name"]).OrderBy(n => n));
                // Every copied ad is a new row in the unchecked state, even a.mp4, which was
                // checked in the source.
                Assert.All(copied, a => Assert.Equal("unchecked", (string)a["state"]));
                Assert.DoesNotContain(copied, a => (string)a["id"] == a1);

                // A user who may delete only his own ads can't delete the admin's, nor see them.
                string account = Unique("u");
                // AddGroup and AddRole return the ids AddUser needs; the role carries the
                // ad_DeleteOwnAd permission.
                WebAdminTests.AddUser(web, account, "Abc123!x", WebAdminTests.AddGroup(web, Unique("g"), ""), WebAdminTests.AddRole(web, "ad_DeleteOwnAd", "selectAll"));
                using (var user = new WebClientSession())
                {
                    Assert.True(user.Login(account, "Abc123!x"));
                    Assert.Empty(Ads(user, listId));
                    // This user's delete of an ad the admin made is refused and b1 stays; the
                    // admin's own delete just below then removes it.
                    Assert.False((bool)Sw(user, "ad", "delete", "data", new JArray(b1).ToString())["first"]);
                }
                Assert.True((bool)Sw(web, "ad", "delete", "data", new JArray(b1).ToString())["first"]);
                Assert.Equal(a1, (string)Ads(web, listId).Single()["id"]);
                // Deleting the lists takes their ads with them: the copy's ads are gone once its
                // list is.
                Assert.True((bool)Sw(web, "adlist", "delete", "data", new JArray(listId, copyId).ToString())["first"]);
                var lists = ((JArray)Sw(web, "adlist", "findall")["second"]).Select(l => (string)l["id"]).ToList();
                Assert.DoesNotContain(listId, lists);
                Assert.DoesNotContain(copyId, lists);
                Assert.Empty(Ads(web, copyId));
            }
        }

        [Fact]
        public void AdPlaylist_CopyOfAPlaylistThatDoesNotExist_IsRefused()
        {
            using (var web = Admin())
            {
                // A random GUID names no list, so the copy fails and its reason comes back in
                // "fourth".
                JObject copy = Sw(web, "adlist", "copy", "adListId", Guid.NewGuid().ToString(), "name", Unique("copy"));
                Assert.False((bool)copy["first"]);
                Assert.Equal("ad list not exist", (string)copy["fourth"]);
            }
        }

        /// <summary>
        /// What a player plays: the checked ads of its playlist sent to it, still running today.
        /// </summary>
        [Fact]
        public void AdsToPlay_AreTheCheckedAdsOfTheDaySentToThePlayer()
        {
            // The player is written through PlayerDAO on its own connection; player.Id, read after
            // Add, is what the ads are sent to below.
            var player = new PlayerModel { Name = Unique("n"), DeviceId = Unique("d"), CreateTime = DateTime.Now };
            using (DbConnection connection = DbHelper.Provider.Factory.CreateConnection())
            {
                connection.ConnectionString = DbHelper.ConnectionString;
                new PlayerDAO().Add(player, connection);
            }
            var lists = new AdListService();
            var ads = new AdService();
            string listId = lists.Add(new AdListModel { Name = Unique("list"), Type = "video", CreateTime = DateTime.Now });
            DateTime today = DateTime.Today;
            // Every ad starts yesterday and is timed from 08:30:15, and only its name and end date
            // vary; Bak0 carries the value that FindAdToPlay returns as ResourceID.
            Func<string, DateTime, AdModel> ad = (n, end) => new AdModel
            {
                AdListId = listId, Name = n, Type = "video", BeginDate = today.AddDays(-1), EndDate = end,
                BeginTime = new DateTime(2000, 1, 1, 8, 30, 15), IsTiming = true, Bak0 = "res-" + n, State = "unchecked"
            };
            var playerIds = new List<string> { player.Id };
            // Four cases: running ends in two days, ended ended yesterday, unchecked is never
            // checked, and elsewhere is checked but sent to no player (null player ids).
            string running = ads.Add(ad("running", today.AddDays(2)), playerIds);
            string ended = ads.Add(ad("ended", today.AddDays(-1)), playerIds);
            ads.Add(ad("unchecked", today.AddDays(2)), playerIds);
            string elsewhere = ads.Add(ad("elsewhere", today.AddDays(2)), null);
            Assert.True(ads.Check(new List<string> { running, ended, elsewhere }, "u1"));
            // After the adds and the check, the list's update time is later than
            // DateTime.MinValue, so a client that holds no time yet is told to fetch.
            Assert.True(lists.IsUpdateTimeChange(listId, DateTime.MinValue));

            // Of the four ads, only running is checked, sent to this device's player and not past
            // its end date.
            var play = lists.FindAdToPlay(listId, player.DeviceId);
            var item = Assert.Single(play.Items);
            Assert.Equal(running, item.Id);
            Assert.Equal("res-running", item.ResourceID);
            // The item's begin time joins the ad's BeginDate with the time of day of BeginTime,
            // whose own date part is dropped: yesterday plus 8 h 30 min 15 s.
            Assert.Equal(today.AddDays(-1).AddHours(8).AddMinutes(30).AddSeconds(15), item.BeginTime);
            // Passing back the UpdateTime the play carried reports no change, so a player holding
            // that time can skip a fetch.
            Assert.False(lists.IsUpdateTimeChange(listId, play.UpdateTime));
            // A list id that doesn't exist gives null rather than an empty play.
            Assert.Null(lists.FindAdToPlay(Guid.NewGuid().ToString(), player.DeviceId));
        }

        [Fact]
        public void AreaTree_HasItsCities_AndTheCollectedCityInTheCollectedTree()
        {
            using (var web = Admin())
            {
                string province = Unique("prov"), cityA = Unique("city"), cityB = Unique("city");
                var area = new JObject
                {
                    ["name"] = province, ["level"] = 1,
                    ["children"] = new JArray(new JObject { ["name"] = cityA, ["url"] = cityA, ["level"] = 2 }, new JObject { ["name"] = cityB, ["url"] = cityB, ["level"] = 2 })
                };
                // area add takes a province with its cities as level-2 children and reports
                // success in "fifth" rather than "first".
                Assert.True((bool)Sw(web, "area", "add", "data", area.ToString())["fifth"]);
                Assert.True((bool)Sw(web, "area", "hasrecord")["first"]);
                // loadtree's root holds the provinces; the new one is found by its unique name
                // among the areas other tests left.
                JToken node = Sw(web, "area", "loadtree")["second"]["children"].Single(c => (string)c["name"] == province);
                Assert.Equal(new[] { cityA, cityB }.OrderBy(n => n), node["children"].Select(c => (string)c["name"]).OrderBy(n => n));
                string cityAId = (string)node["children"].Single(c => (string)c["name"] == cityA)["id"];

                // savecollectstate takes the checked area ids as a JSON array.
                Assert.True((bool)Sw(web, "area", "savecollectstate", "checkedIds", new JArray(cityAId).ToString())["first"]);
                // Single() here and on the collected tree expects the saved ids to be the whole
                // collected set, because the other collecting tests in this class save their own
                // cities; tests of one xUnit class don't run in parallel.
                Assert.Equal(cityA, (string)((JArray)Sw(web, "area", "findcollected")["second"]).Single()["name"]);
                // The collected tree keeps the province as the parent of the collected city and
                // leaves cityB out.
                JToken collected = Sw(web, "area", "loadcollectareatree")["second"]["children"].Single();
                Assert.Equal(province, (string)collected["name"]);
                Assert.Equal(cityA, (string)collected["children"].Single()["name"]);
                Assert.Equal(cityA, (string)((JArray)Sw(web, "area", "findbyids", "data", new JArray(cityAId).ToString())["second"]).Single()["name"]);
            }
        }

        /// <summary>
        /// A collected city's weather, as the weather source stand-in holds it for its code
        /// (stubs/WeatherSource/weather.json), is listed after the area screen's collect.
        /// </summary>
        [Fact]
        public void CollectedCity_HasItsWeatherListed_AfterCollect()
        {
            using (var web = Admin())
            {
                string province = Unique("prov"), city = Unique("city");
                // The city's url is the code the weather data is keyed by, and it is what cityId
                // holds in the weather lists below.
                var area = new JObject { ["name"] = province, ["level"] = 1, ["children"] = new JArray(new JObject { ["name"] = city, ["url"] = "101010100", ["level"] = 2 }) };
                Assert.True((bool)Sw(web, "area", "add", "data", area.ToString())["fifth"]);
                string cityId = (string)Sw(web, "area", "loadtree")["second"]["children"].Single(c => (string)c["name"] == province)["children"].Single()["id"];
                Assert.True((bool)Sw(web, "area", "savecollectstate", "checkedIds", new JArray(cityId).ToString())["first"]);
                // collect starts the fetch and the weather lands later, so the list is polled.
                Assert.True((bool)Sw(web, "area", "collect")["first"]);
                JToken current = null;
                // The sleep sits in the loop's step, so it follows every try, found or not, before
                // the condition ends the loop: at most 20 tries, 500 ms apart, about 10 s in all.
                for (int i = 0; i < 20 && current == null; i++, System.Threading.Thread.Sleep(500))
                    current = Sw(web, "currentWeather", "loadall")["second"].FirstOrDefault(w => (string)w["cityId"] == "101010100");
                Assert.NotNull(current);
                Assert.Equal("5", (string)current["temperature"]);
                Assert.Contains(Sw(web, "weather", "loadall")["second"], w => (string)w["cityId"] == "101010100" && (string)w["dayWeather"] == "sunny");
            }
        }

        [Fact]
        public void CurrentWeatherAndForecast_AreAddedAndListed()
        {
            using (var web = Admin())
            {
                string city = Unique("city");
                // Current weather is added as an array of city records; windLevel is sent as a
                // number and read back as one.
                var current = new JArray(new JObject { ["cityId"] = city, ["temperature"] = "5", ["windLevel"] = 3, ["issueTime"] = "2026-03-01T07:30:00" });
                Assert.True((bool)Sw(web, "currentWeather", "add", "data", current.ToString())["first"]);
                JToken found = Sw(web, "currentWeather", "loadall")["second"].Single(w => (string)w["cityId"] == city);
                Assert.Equal("5", (string)found["temperature"]);
                Assert.Equal(3, (int)found["windLevel"]);
                // findissuetime answers with bare text rather than the JSON envelope, hence Text
                // and DateTime.Parse.
                Assert.Equal(new DateTime(2026, 3, 1, 7, 30, 0), DateTime.Parse(web.Text("sw.aspx", "responderID", "currentWeather", "action", "findissuetime", "cityId", city)));

                // The forecast is an array of arrays, one inner array of days for each city,
                // matching the service's list of lists.
                var forecast = new JArray { new JArray(
                    new JObject { ["cityId"] = city, ["date"] = "2026-03-02T00:00:00", ["dayWeather"] = "sunny", ["maxTemperature"] = 8, ["issueTime"] = "2026-03-01T06:00:00" },
                    new JObject { ["cityId"] = city, ["date"] = "2026-03-03T00:00:00", ["dayWeather"] = "rain", ["maxTemperature"] = 6, ["issueTime"] = "2026-03-01T06:00:00" }) };
                Assert.True((bool)Sw(web, "weather", "add", "data", forecast.ToString())["first"]);
                // The two days are listed in the order sent, which is also date order here.
                Assert.Equal(new[] { "sunny", "rain" }, Sw(web, "weather", "loadall")["second"].Where(w => (string)w["cityId"] == city).Select(w => (string)w["dayWeather"]));
                // The forecast's issue time is kept apart from the current weather's: for the same
                // city this call answers with 6:00 rather than 7:30.
                Assert.Equal(new DateTime(2026, 3, 1, 6, 0, 0), DateTime.Parse(web.Text("sw.aspx", "responderID", "weather", "action", "findissuetime", "cityId", city)));
            }
        }

        /// <summary>
        /// A new current weather replaces the city's old one; uncollecting a city drops its weather.
        /// </summary>
        [Fact]
        public void CurrentWeather_ReplacesTheCitysOld_AndUncollectedCitiesLoseTheirWeather()
        {
            // This test runs on the services directly; city.Id, read after Build, is what
            // SetCollect marks as collected.
            var areas = new AreaService();
            var current = new CurrentWeatherService();
            var forecast = new WeatherService();
            var city = new AreaModel { Name = Unique("city"), Url = Unique("url"), Level = 2 };
            Assert.True(areas.Build(city));
            Assert.True(areas.SetCollect(new List<string> { city.Id }, true));

            // Two records for one city: the later add replaces the earlier, so one row is left and
            // it holds temperature 2.
            current.Add(new CurrentWeatherModel { CityId = city.Url, Temperature = "1", CollectTime = new DateTime(2026, 3, 1, 8, 0, 0) });
            current.Add(new CurrentWeatherModel { CityId = city.Url, Temperature = "2", CollectTime = new DateTime(2026, 3, 1, 9, 0, 0) });
            Assert.Equal("2", current.FindByCityId(city.Url).Temperature);
            Assert.Single(current.LoadAll(), w => w.CityId == city.Url);
            // The stored record's collect time differs from the 8:00 passed in, so the city counts
            // as changed; a city with no record counts as unchanged.
            Assert.True(current.IsCurrentWeatherChanged(city.Url, new DateTime(2026, 3, 1, 8, 0, 0)));
            Assert.False(current.IsCurrentWeatherChanged(Unique("none"), DateTime.Now));
            forecast.Add(new List<List<WeatherModel>> { new List<WeatherModel> { new WeatherModel { CityId = city.Url, Date = DateTime.Today } } });

            // Uncollecting the city deletes both its current weather and its forecast.
            Assert.True(areas.SetCollect(new List<string> { city.Id }, false));
            Assert.Null(current.FindByCityId(city.Url));
            Assert.Empty(forecast.FindByCityId(city.Url));
        }

        [Fact]
        public void DataSources_AreAddedPagedChangedAndDeleted()
        {
            using (var web = Admin())
            {
                // The three sources share a unique prefix, so the name search below sees only
                // them.
                string prefix = Unique("ds");
                var ids = new List<string>();
                foreach (string n in new[] { "a", "b", "c" })
                {
                    JObject added = Sw(web, "datasource", "create", "baseInformation", new JObject { ["name"] = prefix + n, ["src"] = "src" + n, ["type"] = "xml" }.ToString());
                    // A newly created source is answered with status "0".
                    Assert.Equal("0", (string)added["second"]["status"]);
                    ids.Add((string)added["second"]["id"]);
                }
                // sort is a JSON array of property and direction objects; DESC on name orders the
                // three as c, b, a.
                string sort = new JArray(new JObject { ["property"] = "name", ["direction"] = "DESC" }).ToString();
                // The first page holds two rows while "third" counts all three matches: limit caps
                // the page, not the total.
                JObject first = Sw(web, "datasource", "getpage", "start", "0", "limit", "2", "name", prefix, "sort", sort);
                Assert.Equal(3, (int)first["third"]);
                Assert.Equal(new[] { prefix + "c", prefix + "b" }, first["second"].Select(d => (string)d["name"]));
                // start is a row offset, so start 2 with limit 2 leaves only the third row, a; the
                // xml type filter matches all three and so changes nothing here.
                JObject last = Sw(web, "datasource", "getpage", "start", "2", "limit", "2", "name", prefix, "sort", sort, "type", "xml");
                Assert.Equal(prefix + "a", (string)last["second"].Single()["name"]);
                // A type that none of the three has gives a total of zero.
                Assert.Equal(0, (int)Sw(web, "datasource", "getpage", "start", "0", "limit", "2", "name", prefix, "type", "json")["third"]);

                // update finds the source by the id inside the base information object.
                Assert.True((bool)Sw(web, "datasource", "update", "baseInformation", new JObject { ["id"] = ids[0], ["name"] = prefix + "z", ["src"] = "new", ["type"] = "xml" }.ToString())["first"]);
                Assert.Equal("new", (string)Sw(web, "datasource", "list")["second"].Single(d => (string)d["id"] == ids[0])["src"]);
                // No ids: the log's name list is empty, and the code answers with a failure.
                Assert.False((bool)Sw(web, "datasource", "delete", "data", "[]")["first"]);
                // Deleting all three ids leaves the prefix search with a total of zero.
                Assert.True((bool)Sw(web, "datasource", "delete", "data", new JArray(ids).ToString())["first"]);
                Assert.Equal(0, (int)Sw(web, "datasource", "getpage", "start", "0", "limit", "2", "name", prefix)["third"]);
            }
        }

        [Fact]
        public void ExchangeRecord_IsFetched_AndItsStateSet()
        {
            var service = new DataExchangeService();
            // The record is added through the service, read and changed over HTTP, then checked
            // and deleted through the service again.
            string id = service.Add(new DataExchangeModel { TargetId = Unique("d"), Type = 1, State = 0, InTime = DateTime.Now, Content = "{\"rows\":[[\"1\",\"2\"]]}" });
            using (var web = Admin())
            {
                // fetch answers with the record's Content text unchanged in "second".
                JObject fetched = Sw(web, "exchange", "fetch", "id", id);
                Assert.True((bool)fetched["first"]);
                Assert.Equal("{\"rows\":[[\"1\",\"2\"]]}", (string)fetched["second"]);
                // setstate takes the new state as a number in text; FindById and FindByState both
                // see it afterwards.
                Assert.True((bool)Sw(web, "exchange", "setstate", "id", id, "state", "2")["first"]);
                Assert.Equal(2, service.FindById(id).State);
                Assert.Contains(service.FindByState(2), r => r.Id == id);
                // Without a state field the call fails.
                Assert.False((bool)Sw(web, "exchange", "setstate", "id", id)["first"]);
            }
            service.DeleteById(id);
            Assert.Null(service.FindById(id));
        }

        [Fact]
        public void ShiftRoster_IsPagedEditedReadByWeekAndItsPictureUploaded()
        {
            using (var web = Admin())
            {
                string terminal = Unique("t");
                // A roster is keyed by terminal name and week; the photo is sent apart from the
                // JSON data, as a data URL in the photostr field.
                var roster = new JObject { ["terminalName"] = terminal, ["week"] = "2026-10", ["content"] = "Mon: Ann" };
                Assert.True((bool)Sw(web, "shiftmanager", "add", "data", roster.ToString(), "photostr", "data:image/png;base64,AAAA")["first"]);
                // A second add for the same terminal and week is refused, with "schedulingexist"
                // in "fourth".
                JObject twin = Sw(web, "shiftmanager", "add", "data", roster.ToString());
                Assert.False((bool)twin["first"]);
                Assert.Equal("schedulingexist", (string)twin["fourth"]);

                // A limit of 1000 is meant to reach this run's row among others left in the table;
                // "third" is the total.
                JObject page = Sw(web, "shiftmanager", "getpage", "start", "0", "limit", "1000");
                JToken row = page["second"].Single(r => (string)r["terminalName"] == terminal);
                Assert.True((int)page["third"] >= 1);
                Assert.Equal("data:image/png;base64,AAAA", (string)row["photo"]);
                string id = (string)row["id"];

                // modify reuses the same object with the row id set, and replaces both content and
                // photo.
                roster["id"] = id;
                roster["content"] = "Mon: Bob";
                Assert.True((bool)Sw(web, "shiftmanager", "modify", "data", roster.ToString(), "photostr", "data:image/png;base64,BBBB")["first"]);
                // getshiftbyweek looks a roster up by terminal and week and returns one object,
                // not a list.
                JToken week = Sw(web, "shiftmanager", "getshiftbyweek", "terminal", terminal, "week", "2026-10")["second"];
                Assert.Equal("Mon: Bob", (string)week["content"]);
                Assert.Equal("data:image/png;base64,BBBB", (string)week["photo"]);
                Assert.Equal(terminal, (string)Sw(web, "shiftmanager", "getshiftbyid", "id", id)["second"]["terminalName"]);

                byte[] picture;
                // A blank 600 x 400 PNG is built in memory for the upload.
                using (var bitmap = new Bitmap(600, 400))
                using (var stream = new MemoryStream())
                {
                    bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                    picture = stream.ToArray();
                }
                var form = new MultipartFormDataContent { { new ByteArrayContent(picture), "file", "roster.png" } };
                // upload takes a multipart file and answers with its own JSON shape, "success" and
                // "str", rather than the first/second envelope.
                JObject uploaded = JObject.Parse(web.Post("sw.aspx?responderID=shiftmanager&action=upload", form));
                Assert.True((bool)uploaded["success"]);
                string str = (string)uploaded["str"];
                Assert.StartsWith("data:image/png;base64,", str);
                // The answer is a PNG data URL; the prefix is cut off before base64 decoding.
                using (var thumb = new Bitmap(new MemoryStream(Convert.FromBase64String(str.Substring("data:image/png;base64,".Length)))))
                {
                    // The picture comes back at half size with its shape kept: 600 x 400 becomes
                    // 300 x 200.
                    Assert.Equal(new Size(300, 200), thumb.Size);
                }

                // delete takes its ids under "ids" rather than "data", and a deleted id then reads
                // back as null.
                Assert.True((bool)Sw(web, "shiftmanager", "delete", "ids", new JArray(id).ToString())["first"]);
                Assert.Null(Sw(web, "shiftmanager", "getshiftbyid", "id", id)["second"]);
            }
        }

        [Fact]
        public void ThirdPartyData_IsSavedAndReadBack()
        {
            using (var web = Admin())
            {
                // A unique .thd name keeps this run's file apart from others.
                string file = Unique("rates") + ".thd";
                string content = new JObject { ["mainTitle"] = "Rates", ["rows"] = new JArray(new JArray("1", "2")) }.ToString();
                Assert.True((bool)Sw(web, "thirdData", "save", "fileName", file, "data", content)["first"]);
                JObject read = Sw(web, "thirdData", "read", "fileName", file);
                Assert.True((bool)read["first"]);
                // read returns the saved text unchanged; it is compared as a string, not as parsed
                // JSON.
                Assert.Equal(content, (string)read["second"]);
                // Reading a file that was never saved fails rather than returning empty text.
                Assert.False((bool)Sw(web, "thirdData", "read", "fileName", Unique("none") + ".thd")["first"]);
            }
        }

        [Fact]
        public void RssSource_IsAdded_AndItsFeedReadFromTheLocalFeed()
        {
            // Port 0 lets the system pick a free port, which is read and then released so the
            // HttpListener below can bind it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string feedUrl = "http://127.0.0.1:" + port + "/feed.xml";
            using (var feed = new HttpListener())
            using (var web = Admin())
            {
                feed.Prefixes.Add("http://127.0.0.1:" + port + "/");
                feed.Start();
                // The callback answers one request only, with an RSS document of two items.
                feed.BeginGetContext(ar =>
                {
                    HttpListenerContext context = feed.EndGetContext(ar);
                    byte[] body = Encoding.UTF8.GetBytes("<?xml version=\"1.0\"?><rss version=\"2.0\"><channel><title>Local</title>"
                        + "<item><title>First news</title></item><item><title>Second news</title></item></channel></rss>");
                    context.Response.ContentType = "application/rss+xml";
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }, null);

                string name = Unique("rss");
                // add takes the bare name; update then sets the feed URL by name and reports
                // success in "fifth".
                Assert.True((bool)Sw(web, "RssResponder", "add", "data", name)["first"]);
                Assert.True((bool)Sw(web, "RssResponder", "update", "data", new JObject { ["rssName"] = name, ["rssValue"] = feedUrl }.ToString())["fifth"]);
                // findbyname answers with the stored URL itself in "second".
                Assert.Equal(feedUrl, (string)Sw(web, "RssResponder", "findbyname", "data", name)["second"]);
                Assert.Single(Sw(web, "RssResponder", "findall")["second"], r => (string)r["rssName"] == name);

                // strRss is a comma-ended list of URLs; the answer joins the item titles, each
                // followed by two spaces, and "fourth" serves as the assertion message if the call
                // fails.
                JObject titles = Sw(web, "RssResponder", "xmldoc", "strRss", feedUrl + ",");
                Assert.True((bool)titles["first"], (string)titles["fourth"]);
                Assert.Equal("First news  Second news  ", (string)titles["second"]);
                // The call fails for a file URL.
                Assert.False((bool)Sw(web, "RssResponder", "xmldoc", "strRss", "file:///etc/hostname,")["first"]);

                Assert.True((bool)Sw(web, "RssResponder", "delete", "data", name)["first"]);
                Assert.Null(Sw(web, "RssResponder", "findbyname", "data", name)["second"]);
            }
        }
    }
}
