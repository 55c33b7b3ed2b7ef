/*
 * Provides one in-process service, on a loopback port chosen at start, to every test class in the
 * "Services" collection, along with the WAV helpers those classes share. The constructor writes
 * two 20 s stereo songs and a six-entry catalog, starts the host and points ShazamService.BaseUrl
 * at it. Dispose clears that address, stops the host and deletes the folder.
 */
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
            // Seeds 1 and 2 here are what the listener tests' Clip(1) and Clip(2) cut from. The
            // c.wav, d.wav and e.wav named in the catalog are never written.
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
                // Each note lasts 0.2 to 0.45 s, and both tones lie between 300 and 3300 Hz.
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
}
