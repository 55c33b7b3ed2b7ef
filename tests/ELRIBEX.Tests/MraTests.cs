using ELRIBEX.Components;
using ELRIBEX.Components.MRA_Backend;
using ELRIBEX.Components.Scripts.UpdateSc;
using ELRIBEX.New_2026.Supporters;
using Services;
using Xunit;

namespace ELRIBEX.Tests
{
    /// <summary>The MRA-server jobs: the app's own launch-data loader and MRA client against the in-process stand-in.</summary>
    [Collection("Services")]
    public class MraTests(ServicesFixture services)
    {
        MraServer Server => ServiceHost.Mra(services.App);

        /// <summary>
        /// Reserves a loopback port and then releases it, so the returned address refuses
        /// connections.
        /// </summary>
        static string FreeAddress()
        {
            var free = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            free.Start();
            int port = ((System.Net.IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            return "http://127.0.0.1:" + port;
        }

        static StartDataGetter NewGetter() =>
            (StartDataGetter)Activator.CreateInstance(typeof(StartDataGetter), nonPublic: true);

        [Fact]
        public async Task LaunchData_AppliesEverySection_AndRefreshesOne()
        {
            ServerLinksNew.BaseUrl = services.Address;
            var getter = NewGetter();
            var seen = new List<StartDataGetter.DataType>();
            // The handler only records that the Inbox section was delivered; the count shows how
            // often handlers fire.
            getter.Register(StartDataGetter.DataType.Inbox, (_, root) => seen.Add(StartDataGetter.DataType.Inbox));

            await getter.GetInitialLoad();

            var data = getter.Data;
            Assert.NotNull(data);
            Assert.Equal("true", data.dynamicValues["use_session"]);
            Assert.Equal(services.Address + "/support", data.dynamicValues["mra.sub.url"]);
            Assert.Equal("1.0.0", data.update.UpdateChangeLog.GetLatest().Value.GetVersionText().Split(' ')[0]);
            // The server reports 1.0.0, which is not newer than a 1.0.0 release, so no update is
            // offered.
            Assert.False(data.update.UpdateChangeLog.GetLatest().IsNewer(new Components.Scripts.UpdateSc.Version("1.0.0", VersionStage.Release))); // the app's own version is no update
            Assert.Equal("welcome-1", Assert.Single(data.messages).id);
            Assert.Equal("inbox-1", Assert.Single(data.inbox.items).id);
            Assert.Equal("en", data.language.code);
            Assert.Null(data.user); // signed out
            Assert.Single(seen);

            // a refresh of one section replaces that section only and fires its handlers again
            data.dynamicValues = null;
            data.inbox.items.Clear();
            await getter.GetInbox(hardRefresh: true);
            Assert.Equal("inbox-1", Assert.Single(getter.Data.inbox.items).id);
            Assert.Null(getter.Data.dynamicValues);
            Assert.Equal(2, seen.Count);
        }

        [Fact]
        public async Task DynamicValues_ReadTheServersValues_WithTypesAndDefaults()
        {
            ServerLinksNew.BaseUrl = services.Address;
            await StartDataGetter.Instance.GetInitialLoad();
            var values = ELRIBEX.Components.Data.DynamicValues.Instance;
            Assert.True(values.IsGetComplete);
            Assert.Equal(services.Address + "/share?id={0}", values.Get("mra.share"));
            Assert.True(values.Get<bool>("use_session", false));
            Assert.Equal("fallback", values.Get("no.such.key", "fallback"));
            // mra.share holds a URL, which does not parse as an int, so the default 7 is returned.
            Assert.Equal(7, values.Get<int>("mra.share", 7)); // not a number: the default
        }

        [Fact]
        public async Task ServiceDown_InitialLoadEnds_WithNoData()
        {
            ServerLinksNew.BaseUrl = FreeAddress();
            // Shortens the wait between retries so the failing load ends quickly. The 30 s
            // WaitAsync bounds turn a hang into a test failure.
            StartDataGetter.RetryDelay = TimeSpan.FromMilliseconds(10);
            try
            {
                var getter = NewGetter();
                StartDataGetter.Root received = null;
                getter.Register(StartDataGetter.DataType.DynamicValues, (_, root) => received = root);

                await getter.GetInitialLoad().WaitAsync(TimeSpan.FromSeconds(30));

                Assert.Null(getter.Data);
                Assert.NotNull(received); // handlers still hear of the end, with an empty Root
                Assert.Null(received.dynamicValues);
                // After the initial load has failed, fetching a single section also gives null.
                Assert.Null(await getter.GetDynamicValues().WaitAsync(TimeSpan.FromSeconds(30)));
            }
            finally
            {
                StartDataGetter.RetryDelay = TimeSpan.FromSeconds(5);
                ServerLinksNew.BaseUrl = services.Address;
            }
        }

        [Fact]
        public async Task SignedInUser_IsNotASupporter_UnlessGranted()
        {
            ServerLinksNew.BaseUrl = services.Address;
            // With this token supplied, the launch data includes a signed-in user.
            MRAHttpExtensions.IdTokenProvider = () => Task.FromResult("token-of-w9-test");
            try
            {
                var getter = NewGetter();
                await getter.GetInitialLoad();
                var info = await getter.GetSupporterInfo();
                Assert.NotNull(getter.Data.user);
                Assert.False(info.IsSupporter());
                Assert.True(info.IsExpired());

                // MRA lyrics are locked for a non-supporter
                var music = new JadShazamAPI.Components.New.NewMusic { Title = "Harbour Lights" };
                var locked = await MRA_API.GetAsync<object>(ServerLinksNew.MRALyricsLink(music, -1, false));
                Assert.Equal(MRAErrorCodes.Not_Supporter, locked.GetErrorCode());

                // Grants supporter status for one day. hardRefresh asks GetSupporterInfo to fetch
                // again, so the new grant shows up.
                Server.GrantSupporter(getter.Data.user.uid, DateTime.UtcNow.AddDays(1));
                Assert.True((await getter.GetSupporterInfo(hardRefresh: true).WaitAsync(TimeSpan.FromSeconds(30))).IsSupporter());
                // the gate opens: the song is looked up (this catalog has no lyrics for it)
                Assert.Equal(MRAErrorCodes.Not_Found, (await MRA_API.GetAsync<object>(ServerLinksNew.MRALyricsLink(music, -1, false))).GetErrorCode());
            }
            finally { MRAHttpExtensions.IdTokenProvider = () => Task.FromResult(string.Empty); }
        }

        [Fact]
        public void SupporterExpiry_RenewDateIsAMinuteEarly_AndEmptyMeansExpired()
        {
            Assert.True(new UserSupporterInfo().IsExpired());
            Assert.True(new UserSupporterInfo { plan_expires_at = "not a date" }.IsExpired());
            // An expiry two minutes ahead still counts as valid, but 30 s ahead counts as expired,
            // which leaves a margin of about a minute.
            Assert.False(new UserSupporterInfo { plan_expires_at = DateTime.UtcNow.AddMinutes(2).ToString("o") }.IsExpired());
            Assert.True(new UserSupporterInfo { plan_expires_at = DateTime.UtcNow.AddSeconds(30).ToString("o") }.IsExpired());
            // supporter_2 gives tier 2.
            Assert.Equal(2, new UserSupporterInfo { supporter_type = "supporter_2" }.TierNumber);
        }

        [Fact]
        public async Task ArtistData_ComesFromTheCatalog_UnknownIsNotFound_DownIsNoConnection()
        {
            ServerLinksNew.BaseUrl = services.Address;
            var known = await MRA_API.GetAsync<Newtonsoft.Json.Linq.JObject>(ServerLinksNew.ArtistData(null, "Alpha"));
            Assert.True(known.IsSuccess);
            // The artist payload arrives as JSON. Alpha's first top song is Song A from the
            // catalog.
            Assert.Equal("Song A", (string)known.Data["views"]["top-songs"]["data"][0]["attributes"]["name"]);

            var unknown = await MRA_API.GetAsync<object>(ServerLinksNew.ArtistData("1", "Nobody"));
            Assert.False(unknown.IsSuccess);
            Assert.Equal(MRAErrorCodes.Not_Found, unknown.GetErrorCode());

            // A request to a closed port is reported as Internet_Error rather than thrown.
            var down = await MRA_API.GetAsync<object>(FreeAddress() + "/mra/artist?id=1");
            Assert.Equal(MRAErrorCodes.Internet_Error, down.GetErrorCode());
        }

        [Fact]
        public async Task AnalyticsPost_IsRecorded_AndAGarbledOneRefused()
        {
            ServerLinksNew.BaseUrl = services.Address;
            using var http = new HttpClient();
            var ok = await http.PostAsync(ServerLinksNew.Analytics(),
                new StringContent("""{"client_id":"c1","user_id":"","events":[{"name":"session_stats","params":{"result":"identify_failed"}}]}"""));
            Assert.True(ok.IsSuccessStatusCode);
            Assert.Contains(Server.Events, e => (string)e["client_id"] == "c1" && (string)e["params"]["result"] == "identify_failed");
            // A body that is not JSON gets a non-success status.
            Assert.False((await http.PostAsync(ServerLinksNew.Analytics(), new StringContent("garbled"))).IsSuccessStatusCode);
        }
    }
}
