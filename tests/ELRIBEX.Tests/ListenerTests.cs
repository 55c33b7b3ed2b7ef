/*
 * Runs ListenerNew.ListenAsync on WAV files made on the fly and checks result states, history,
 * caching, error kinds and cancellation. Clip cuts six seconds from a Tones signal whose seed
 * matches Song A (1), Song B (2) or no song. Tune builds melodic signals for a separate one-song
 * catalog. Tests that point ShazamService.BaseUrl at a dead or silent port put the fixture's
 * address back in finally, because the address is process-wide.
 */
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
        string Wav(float[] mono)
        {
            // Each file gets a unique name under the fixture's folder, so it is removed when the
            // fixture deletes that folder.
            string path = Path.Combine(services.Folder, "listen", Guid.NewGuid() + ".wav");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            ServicesFixture.WriteWav(path, mono, 22050, 1);
            return path;
        }

        /// <summary>
        /// Takes 6 s (6 × 22050 samples) starting 3 s in. Tones draws note lengths in seconds and
        /// frequencies independently of the rate, so a seed gives the same notes at 22050 as the
        /// 44100 catalog audio.
        /// </summary>
        string Clip(int seed, double from = 3) => Wav(ServicesFixture.Tones(seed, 20, 22050).Skip((int)(from * 22050)).Take(6 * 22050).ToArray());

        /// <summary>A tune: notes of a scale (semitones above the key note) at a tempo, with overtones, over a bass note.</summary>
        static float[] Tune(int seed, int key, int[] scale, double bpm, double seconds)
        {
            const int rate = 22050;
            var rnd = new Random(seed);
            var x = new float[(int)(seconds * rate)];
            for (int i = 0, step = 3; i < x.Length;)
            {
                // A random walk of -3 to +3 scale steps, clamped to two octaves of scale degrees,
                // from 0 to 2 × scale length - 1.
                step = Math.Clamp(step + rnd.Next(-3, 4), 0, 2 * scale.Length - 1);
                // Semitones above 261.63 Hz: the key, plus the scale degree, plus 12 per octave.
                // With key 0, the major scale and step 9: 9 % 7 = 2 gives 4 semitones, 9 / 7 = 1
                // adds 12, so f = 261.63 × 2^(16/12) ≈ 659.3 Hz.
                double f = 261.63 * Math.Pow(2, (key + scale[step % scale.Length] + 12 * (step / scale.Length)) / 12.0);
                // The bass rounds step down to an even number before choosing its degree. Step 9
                // becomes 8, 8 % 7 = 1 gives 2 semitones, so the bass is 65.41 × 2^(2/12) ≈ 73.4
                // Hz.
                double bass = 65.41 * Math.Pow(2, (key + scale[step / 2 * 2 % scale.Length]) / 12.0);
                // Note length is 30 / bpm seconds times 1, 2 or 4. At 100 bpm that is 6615 samples
                // (0.3 s), or two or four times that.
                int len = (int)(rate * 30 / bpm * (1 << rnd.Next(3)));
                for (int j = 0; j < len && i < x.Length; j++, i++)
                {
                    // t restarts at each note, so every note begins at full level and then decays.
                    // Four harmonics weighted 1/h fill out the sound.
                    double t = (double)j / rate, v = 0;
                    for (int h = 1; h <= 4; h++)
                        v += (0.25 * Math.Exp(-2.5 * t) * Math.Sin(2 * Math.PI * f * h * t) + 0.12 * Math.Exp(-t) * Math.Sin(2 * Math.PI * bass * h * t)) / h;
                    x[i] = (float)v;
                }
            }
            return x;
        }

        [Fact]
        public async Task FoundSong_GoesToTheEventAndHistory_AndTheFileIsNotSentAgain()
        {
            // The end handler reads History.Instance as the listen ends, so the found song has to
            // be in history by then.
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
                // The same file has to succeed again without a working service, so the stored
                // result for this path is reused and flagged FromCache.
                var again = await ListenerNew.ListenAsync(DeviceType.File, path);
                Assert.True(again.FromCache);
                Assert.Equal(first.Music.ShazamId, again.Music.ShazamId);
                Assert.True(again.Music.FoundDate > first.Music.FoundDate); // found again now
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

            // Binds and then frees a port so the service address refuses connections. That counts
            // as an internet error, not as a song not found.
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
        public async Task ClipOfACatalogTune_IsFound_AndUnrelatedTunes_AreNot()
        {
            // Tunes share notes by chance: a catalog of one tune (C major, 100 bpm) against tunes of other keys, scales and tempi.
            string folder = Directory.CreateTempSubdirectory("elribex-tune").FullName;
            int[] major = [0, 2, 4, 5, 7, 9, 11];
            var song = Tune(1, 0, major, 100, 25);
            ServicesFixture.WriteWav(Path.Combine(folder, "tune.wav"), song, 22050, 1);
            File.WriteAllText(Path.Combine(folder, "catalog.json"), """[ { "id": "801", "title": "Tune", "artists": ["Alpha"], "audio": "tune.wav" } ]""");
            var app = Services.ServiceHost.Start("http://127.0.0.1:0", folder);
            ShazamService.BaseUrl = Services.ServiceHost.Address(app);
            try
            {
                var rnd = new Random(9);
                // Eight seconds taken from 7 s into the tune, with at most ±0.02 of noise added to
                // each sample.
                var clip = song.Skip(7 * 22050).Take(8 * 22050).Select(s => s + (float)(rnd.NextDouble() - 0.5) * 0.04f).ToArray();
                Assert.Equal("Tune", (await ListenerNew.ListenAsync(DeviceType.File, Wav(clip))).Music?.Title);

                // These use other seeds, keys (7, 2 and 9 semitones), scales and tempi. The 80 bpm
                // tune reuses the major scale, so it differs from the catalog tune by key, tempo
                // and notes.
                foreach (var other in new[] { Tune(2, 7, [0, 2, 4, 7, 9], 140, 8), Tune(3, 2, [0, 2, 3, 5, 7, 8, 10], 120, 8), Tune(4, 9, major, 80, 8) })
                {
                    var result = await ListenerNew.ListenAsync(DeviceType.File, Wav(other));
                    Assert.Equal(State.Error, result.state);
                    Assert.True(result.error.IsFailedToFindTheSong);
                }
            }
            finally
            {
                ShazamService.BaseUrl = services.Address;
                await app.StopAsync();
                Directory.Delete(folder, true);
            }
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
                // This listen is not awaited. The silent service keeps it pending, so IsListening
                // is true and the second call returns null at once.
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
            // A handler that sets Cancel on OnBeforeListening stops the listen before it starts,
            // and the result is the Cancelled state.
            try { Assert.Equal(State.Cancelled, (await ListenerNew.ListenAsync(DeviceType.File, Clip(1))).state); }
            finally { ListenerNew.OnBeforeListening -= veto; }
        }
    }
}

