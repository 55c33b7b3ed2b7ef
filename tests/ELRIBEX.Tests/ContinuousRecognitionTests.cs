using ELRIBEX.Components.ContinuousRecognition;
using JadShazamAPI.Components.New;
using JadShazamAPI.Components.New.Saves;
using JadShazamAPI.Components.Other;
using JadShazamAPI.Recognition;
using Xunit;

namespace ELRIBEX.Tests
{
    /// <summary>ContinuousRecognitionService's attempt loop on WAV clips through the in-process recognition service.</summary>
    [Collection("Services")]
    public class ContinuousRecognitionTests(ServicesFixture services)
    {
        /// <summary>A WAV clip heard at a set peak level (null: no device).</summary>
        sealed class WavSource(string path) : IContinuousRecognitionSource
        {
            public float? Peak { get; set; } = 0.5f;
            public int Listens;
            public float? ReadPeak() => Peak;
            public Task ListenAsync(MusicListener listener) { Interlocked.Increment(ref Listens); return listener.ListenFileAsync(path); }
            public void Dispose() { }
        }

        WavSource Clip(int seed)
        {
            string path = Path.Combine(services.Folder, "continuous", Guid.NewGuid() + ".wav");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            ServicesFixture.WriteWav(path, ServicesFixture.Tones(seed, 20, 22050).Skip(3 * 22050).Take(6 * 22050).ToArray(), 22050, 1);
            return new WavSource(path);
        }

        static ContinuousRecognitionService Service(int lockMs)
        {
            var s = ContinuousRecognitionService.Instance;
            s.MinTimeBetweenAttemptsMs = 0;
            s.TrackLockDurationMs = lockMs;
            s.VolumeCheckIntervalMs = 5;
            s.VolumeCheckIterations = 2;
            s.VolumeThreshold = 0.1;
            return s;
        }

        static async Task WaitUntil(Func<bool> done, int ms = 20000)
        {
            for (int i = 0; i < ms / 20 && !done(); i++)
                await Task.Delay(20);
            Assert.True(done());
        }

        [Fact]
        public async Task FoundSong_IsRaisedOnceAndLocked_AndStopRestoresHistorySaving()
        {
            var s = Service(60_000);
            var found = new List<NewMusic>();
            int stopped = 0;
            Action<NewMusic> onFound = m => { lock (found) found.Add(m); };
            Action onStop = () => stopped++;
            s.OnMusicRecognized += onFound;
            s.OnStopped += onStop;
            HistorySaver.Instance.AllowSaving = true;
            var source = Clip(1);
            try
            {
                s.Start(source);
                Assert.False(HistorySaver.Instance.AllowSaving);
                await WaitUntil(() => found.Count > 0);
                await Task.Delay(1000); // still locked: no second attempt
                Assert.Equal(1, source.Listens);
                Assert.Equal("Song A", Assert.Single(found).Title);
                Assert.Same(found[0], s.CurrentMusic);
            }
            finally
            {
                s.Stop();
                s.OnMusicRecognized -= onFound;
                s.OnStopped -= onStop;
            }
            Assert.False(s.IsRunning);
            Assert.True(HistorySaver.Instance.AllowSaving);
            Assert.Equal(1, stopped);
            s.Stop(); // a second Stop does nothing
            Assert.Equal(1, stopped);
        }

        [Fact]
        public async Task AtMostFourRequestsAMinute_AndTheSameSongIsNotRaisedAgain()
        {
            var s = Service(0);
            int raised = 0, ended = 0;
            Action<NewMusic> onFound = _ => Interlocked.Increment(ref raised);
            Action<bool> onEnded = found => { if (found) Interlocked.Increment(ref ended); };
            s.OnMusicRecognized += onFound;
            s.OnRecognitionEnded += onEnded;
            var source = Clip(2);
            try
            {
                s.Start(source);
                await WaitUntil(() => source.Listens == 4);
                await Task.Delay(1500);
                Assert.Equal(4, source.Listens);
                Assert.Equal(4, s.RequestsInLastMinute);
                Assert.Equal(1, raised);
                Assert.Equal(4, ended);
            }
            finally
            {
                s.Stop();
                s.OnMusicRecognized -= onFound;
                s.OnRecognitionEnded -= onEnded;
            }
            Assert.Equal(0, s.RequestsInLastMinute);
        }

        [Fact]
        public async Task QuietOrMissingDevice_MakesNoRequest_AndARestartKeepsRunning()
        {
            var s = Service(60_000);
            var source = Clip(1);
            source.Peak = null;
            s.Start(source);
            s.Stop();
            s.Start(source); // the first session's loop must not end this one
            try
            {
                await Task.Delay(400);
                source.Peak = 0.05f;
                await Task.Delay(400);
                Assert.True(s.IsRunning);
                Assert.True(s.IsVolumeLow);
                Assert.Equal(0, source.Listens);
                source.Peak = 0.5f;
                await WaitUntil(() => s.CurrentMusic != null);
            }
            finally { s.Stop(); }
            Assert.True(HistorySaver.Instance.AllowSaving);
        }

        [Fact]
        public async Task ServiceDown_RaisesTheError_AndNoSong()
        {
            var s = Service(60_000);
            var errors = new List<string>();
            Action<string> onError = e => { lock (errors) errors.Add(e); };
            s.OnError += onError;
            var free = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            free.Start();
            ShazamService.BaseUrl = "http://127.0.0.1:" + ((System.Net.IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            try
            {
                s.Start(Clip(1));
                await WaitUntil(() => errors.Count > 0);
                Assert.Null(s.CurrentMusic);
            }
            finally
            {
                s.Stop();
                s.OnError -= onError;
                ShazamService.BaseUrl = services.Address;
            }
        }
    }
}
