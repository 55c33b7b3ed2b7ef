using ELRIBEX.New;
using JadShazamAPI;
using JadShazamAPI.Components;
using JadShazamAPI.Components.Enums;
using JadShazamAPI.Recognition;
using Xunit;
using static ELRIBEX.New.ListenerNew.MusicSearchResultEventArgs;

namespace ELRIBEX.Tests
{
    /// <summary>ListenerNew on WAV files through the in-process recognition service.</summary>
    [Collection("Services")]
    public class ListenerTests(ServicesFixture services)
    {
        string Clip(int seed, double from = 3)
        {
            string path = Path.Combine(services.Folder, "listen", Guid.NewGuid() + ".wav");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            ServicesFixture.WriteWav(path, ServicesFixture.Tones(seed, 20, 22050).Skip((int)(from * 22050)).Take(6 * 22050).ToArray(), 22050, 1);
            return path;
        }

        [Fact]
        public async Task FoundSong_GoesToTheEventAndHistory_AndTheFileIsNotSentAgain()
        {
            new History(new CompressedSaveFile(Path.Combine(services.Folder, "h.gz"), ""), null, null);
            bool inHistory = false;
            EventHandler<ListenerNew.MusicSearchResultEventArgs> end = (_, e) => inHistory = History.Instance.MusicHistory.Contains(e.Music);
            ListenerNew.OnListeningEnd += end;
            try
            {
                string path = Clip(2);
                var first = await ListenerNew.ListenAsync(DeviceType.File, path);
                Assert.Equal(State.Success, first.state);
                Assert.Equal("Song B", first.Music.Title);
                Assert.True(inHistory);
                Assert.False(ListenerNew.IsListening);
                Assert.Equal(DeviceType.File, ListenerNew.GetLastSearchedDeviceType());

                ShazamService.BaseUrl = "http://127.0.0.1:1"; // a second identification would fail
                var again = await ListenerNew.ListenAsync(DeviceType.File, path);
                Assert.True(again.FromCache);
                Assert.Equal(first.Music.ShazamId, again.Music.ShazamId);
            }
            finally
            {
                ListenerNew.OnListeningEnd -= end;
                ShazamService.BaseUrl = services.Address;
            }
        }

        [Fact]
        public async Task UnknownSound_FailsToFind_AndServiceDown_IsAnInternetError()
        {
            var unknown = await ListenerNew.ListenAsync(DeviceType.File, Clip(7));
            Assert.Equal(State.Error, unknown.state);
            Assert.True(unknown.error.IsFailedToFindTheSong);

            var free = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            free.Start();
            ShazamService.BaseUrl = "http://127.0.0.1:" + ((System.Net.IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            try
            {
                var down = await ListenerNew.ListenAsync(DeviceType.File, Clip(1));
                Assert.True(down.error.IsInternetError);
                Assert.False(down.error.IsFailedToFindTheSong);
            }
            finally { ShazamService.BaseUrl = services.Address; }

            var missing = await ListenerNew.ListenAsync(DeviceType.File, Path.Combine(services.Folder, "none.wav"));
            Assert.Equal(State.Error, missing.state);
        }

        [Fact]
        public async Task Cancel_EndsCancelled_AndASecondListenMeanwhileIsIgnored()
        {
            // A service that accepts the request and never answers keeps the first listen running.
            var silent = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            silent.Start();
            ShazamService.BaseUrl = "http://127.0.0.1:" + ((System.Net.IPEndPoint)silent.LocalEndpoint).Port;
            try
            {
                var running = ListenerNew.ListenAsync(DeviceType.File, Clip(1));
                Assert.True(ListenerNew.IsListening);
                Assert.Null(await ListenerNew.ListenAsync(DeviceType.File, Clip(2)));
                ListenerNew.Cancel();
                Assert.Equal(State.Cancelled, (await running).state);
            }
            finally
            {
                ShazamService.BaseUrl = services.Address;
                silent.Stop();
            }

            EventHandler<System.ComponentModel.CancelEventArgs> veto = (_, e) => e.Cancel = true;
            ListenerNew.OnBeforeListening += veto;
            try { Assert.Equal(State.Cancelled, (await ListenerNew.ListenAsync(DeviceType.File, Clip(1))).state); }
            finally { ListenerNew.OnBeforeListening -= veto; }
        }
    }
}

