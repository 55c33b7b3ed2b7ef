using JadShazamAPI;
using JadShazamAPI.Recognition;
using Microsoft.AspNetCore.Builder;
using NAudio.Wave;
using Xunit;

namespace ELRIBEX.Tests
{
    /// <summary>stubs/Services started in-process on 127.0.0.1 (port 0) with a temporary catalog: two synthetic songs with audio, four more (no audio file) linked as related songs.</summary>
    public sealed class ServicesFixture : IDisposable
    {
        public string Folder { get; } = Directory.CreateTempSubdirectory("elribex-catalog").FullName;
        public WebApplication App { get; }
        public string Address { get; }

        public ServicesFixture()
        {
            WriteWav(Path.Combine(Folder, "a.wav"), Tones(1, 20), 44100, 2);
            WriteWav(Path.Combine(Folder, "b.wav"), Tones(2, 20), 44100, 2);
            File.WriteAllText(Path.Combine(Folder, "catalog.json"), """
                [ { "id": "501", "title": "Song A", "artists": ["Alpha"], "audio": "a.wav", "related": ["503", "506"] },
                  { "id": "502", "title": "Song B", "artists": ["Beta"], "audio": "b.wav", "related": ["504"] },
                  { "id": "503", "title": "Song C", "artists": ["Gamma"], "genres": ["Pop"], "audio": "c.wav", "related": ["504", "501"] },
                  { "id": "504", "title": "Song D", "artists": ["Delta"], "genres": ["Pop"], "audio": "d.wav", "related": ["505"] },
                  { "id": "505", "title": "Song E", "artists": ["Gamma"], "audio": "e.wav", "related": ["503"] },
                  { "id": "506", "title": "Song F", "artists": ["Epsilon"] } ]
                """);
            App = Services.ServiceHost.Start("http://127.0.0.1:0", Folder);
            Address = Services.ServiceHost.Address(App);
            ShazamService.BaseUrl = Address;
        }

        /// <summary>A "song": notes of two random tones, each 0.2-0.45 s long.</summary>
        public static float[] Tones(int seed, double seconds, int rate = 44100)
        {
            var rnd = new Random(seed);
            var x = new float[(int)(seconds * rate)];
            for (int i = 0; i < x.Length;)
            {
                int len = (int)(rate * (0.2 + rnd.NextDouble() * 0.25));
                double f1 = 300 + rnd.NextDouble() * 3000, f2 = 300 + rnd.NextDouble() * 3000;
                for (int j = 0; j < len && i < x.Length; j++, i++)
                    x[i] = (float)(0.25 * Math.Sin(2 * Math.PI * f1 * i / rate) + 0.2 * Math.Sin(2 * Math.PI * f2 * i / rate));
            }
            return x;
        }

        public static void WriteWav(string path, float[] mono, int rate, int channels)
        {
            using var w = new WaveFileWriter(path, new WaveFormat(rate, 16, channels));
            foreach (var s in mono)
                for (int c = 0; c < channels; c++) w.WriteSample(s);
        }

        public void Dispose()
        {
            ShazamService.BaseUrl = null;
            App.StopAsync().GetAwaiter().GetResult();
            Directory.Delete(Folder, true);
        }
    }

    [CollectionDefinition("Services")]
    public class ServicesCollection : ICollectionFixture<ServicesFixture> { }

    [Collection("Services")]
    public class RecognitionTests(ServicesFixture services)
    {
        async Task<MusicFinderNew.ShazamResult> Identify(float[] mono, int rate)
        {
            string path = Path.Combine(services.Folder, "query", Guid.NewGuid() + ".wav");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            ServicesFixture.WriteWav(path, mono, rate, 1);
            return await MusicFinderNew.FindMusicFromFileAsync(new FileShazamSearchOptions(path) { FillInformation = AsyncBoolType.False }, default);
        }

        [Fact]
        public async Task NoisyClipOfASong_IsIdentifiedAsThatSong()
        {
            // 6 s from 7.3 s into song A, at another sample rate, with a little noise
            var song = ServicesFixture.Tones(1, 20, 22050);
            var rnd = new Random(9);
            var clip = song.Skip((int)(7.3 * 22050)).Take(6 * 22050).Select(s => s + (float)(rnd.NextDouble() - 0.5) * 0.04f).ToArray();

            var result = await Identify(clip, 22050);

            Assert.True(result.Success, result.ErrorMessage);
            Assert.Equal("Song A", result.Track.Title);
            Assert.Equal("Alpha", result.Track.ArtistText);
        }

        [Fact]
        public async Task SilenceOrAnUnknownSound_IsNotFound()
        {
            Assert.True((await Identify(new float[6 * 22050], 22050)).IsFailedToFindTheSong);
            Assert.True((await Identify(ServicesFixture.Tones(3, 6, 22050), 22050)).IsFailedToFindTheSong);
        }

        [Fact]
        public async Task ServiceDown_GivesTheInternetError()
        {
            var free = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            free.Start();
            int port = ((System.Net.IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            ShazamService.BaseUrl = "http://127.0.0.1:" + port;
            try
            {
                var result = await Identify(ServicesFixture.Tones(1, 6, 22050), 22050);
                Assert.True(result.IsInternetError);
            }
            finally { ShazamService.BaseUrl = services.Address; }
        }
    }
}
