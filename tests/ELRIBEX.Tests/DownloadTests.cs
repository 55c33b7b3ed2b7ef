/*
 * These tests follow a song from matching to a file on disk. SoundCloudDownloadClient and
 * SoundCloudMatcher reach a test service through `ELRIBEX_SERVICES_URL`, which is set before each
 * call and restored in finally because the variable is process-wide. DownloadManager is driven by
 * an HttpClient over a handler that counts requests and returns canned answers.
 * SoundCloudMatcher's private score is read by reflection and compared with the 0.55 acceptance
 * line. MatcherSearchTests starts its own ServiceHost with a one-song catalog and stops it before
 * deleting the folder.
 */
using System.Net;
using System.Reflection;
using ELRIBEX.Components.Downloaders.Base;
using ELRIBEX.Components.Downloaders.SoundCloud;
using ELRIBEX.Components.Helpers;
using ELRIBEX.Components.PlatformMatchers.ELRIBEX;
using JadShazamAPI.Components.New;
using Xunit;

namespace ELRIBEX.Tests
{
    [Collection("Services")]
    public class DownloadTests(ServicesFixture services)
    {
        [Fact]
        public async Task CatalogSongIsDownloadedThroughSoundCloudAndTagged_ACancelledOneIsReportedAsCancelled()
        {
            var folder = Directory.CreateTempSubdirectory("elribex-mp3").FullName;
            var before = Environment.GetEnvironmentVariable("ELRIBEX_SERVICES_URL");
            Environment.SetEnvironmentVariable("ELRIBEX_SERVICES_URL", services.Address);
            try
            {
                Files.Mp3DownloadPath = folder;
                // The token is cancelled before the call, so the result reports a cancel with the
                // message "cancel" and no file is written.
                var cancelled = await new SoundCloudDownloadClient(new NewMusic { Title = "Song B", Artists = [Identifier.FromName("Beta")] })
                    .Download(null, null, new CancellationToken(true));
                Assert.True(cancelled.IsCancelled);
                Assert.Equal("cancel", cancelled.ErrorMessage);
                Assert.Empty(Directory.GetFiles(folder));

                // What an interrupted download left behind is no downloaded file.
                File.WriteAllText(Path.Combine(folder, "Alpha - Song A.wav.tmp"), "partial");
                var music = new NewMusic { Title = "Song A", Artists = [Identifier.FromName("Alpha")], Duration = TimeSpan.FromSeconds(20) };
                var states = new List<int>();
                double last = 0;

                // SyncProgress reports inline, unlike `Progress<T>`, which posts its callbacks.
                // That way states and last are complete as soon as the await returns.
                var result = await new SoundCloudDownloadClient(music).Download(new SyncProgress<double>(p => last = p), new SyncProgress<int>(states.Add));

                Assert.True(result.Success, result.ErrorMessage);
                Assert.Equal(Path.Combine(folder, "Alpha - Song A.wav"), result.FilePath);
                // The states arrive in the order 0, 1, 3; state 2 is never reported.
                Assert.Equal([0, 1, 3], states);
                Assert.InRange(last, 99, 100);
                // TagLib reads the file back to check that the title and performer were written
                // into it.
                using var file = TagLib.File.Create(result.FilePath);
                Assert.Equal("Song A", file.Tag.Title);
                Assert.Equal(["Alpha"], file.Tag.Performers);
                // Matching stores the catalog track's address on the song, here the fixture's
                // track 501.
                Assert.Equal(services.Address + "/catalog/track/501", music.Links.SoundCloud);
            }
            finally
            {
                Environment.SetEnvironmentVariable("ELRIBEX_SERVICES_URL", before);
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public async Task UnknownSongFindsNoSoundCloudTrack()
        {
            var before = Environment.GetEnvironmentVariable("ELRIBEX_SERVICES_URL");
            Environment.SetEnvironmentVariable("ELRIBEX_SERVICES_URL", services.Address);
            try
            {
                // No catalog track is close to this title and artist, so the matcher gives null
                // instead of a weak match.
                Assert.Null(await new SoundCloudMatcher().FindBestMatchAsync(null, "Completely Different", [Identifier.FromName("Nobody")], 20));
            }
            finally
            {
                Environment.SetEnvironmentVariable("ELRIBEX_SERVICES_URL", before);
            }
        }

        /// <summary>
        /// Calls the callback on the reporting thread at once.
        /// </summary>
        private sealed class SyncProgress<T>(Action<T> report) : IProgress<T>
        {
            public void Report(T value) => report(value);
        }
    }

    public class MatcherScoreTests
    {
        /// <summary>SoundCloudMatcher's own score (title, uploader, duration in seconds, penalties).</summary>
        private static double Score(string candidate, string uploader, int seconds) =>
            (double)typeof(SoundCloudMatcher).GetMethod("CalculateScore", BindingFlags.NonPublic | BindingFlags.Instance)!
                .Invoke(new SoundCloudMatcher(), ["Harbour Lights", "Mira Vale", new List<string> { "Mira Vale" }, candidate, uploader, seconds, 201, null, null, null, 1, false, null, null])!;

        /// <summary>
        /// The title and uploader match and the seconds differ by one from the fixed 201, so the
        /// score reaches 0.55.
        /// </summary>
        [Fact]
        public void ExactMatchIsAccepted() => Assert.True(Score("Harbour Lights", "Mira Vale", 200) >= 0.55);

        [Fact]
        public void RemixAndOtherArtistAreRejected()
        {
            // Each case differs from the exact match in one way: a remix tag, another uploader, or
            // a live tag with 320 seconds.
            Assert.True(Score("Harbour Lights (Club Remix)", "Mira Vale", 200) < 0.55);
            Assert.True(Score("Harbour Lights", "Someone Else", 200) < 0.55);
            Assert.True(Score("Harbour Lights (Live)", "Mira Vale", 320) < 0.55);
        }

        [Fact]
        public void NormalizeAndTitleRules()
        {
            // Lowercase, the accent removed, "&" spelled "and", the hyphen turned into a space and
            // other punctuation dropped.
            Assert.Equal("beyonce and jay z halo", ELRIBEX.Components.PlatformMatchers.MatcherUtils.Normalize("Beyoncé & Jay-Z: Halo!"));
            // A "feat." part and a "Remastered" suffix do not lower the similarity below 1.
            Assert.Equal(1, ELRIBEX.Components.PlatformMatchers.MatcherUtils.TitleSimilarity("Halo", "Halo (feat. X) - Remastered 2011"));
            // Both titles carry the same "(Live)" tag, so the candidate is not counted as an
            // alternative version.
            Assert.False(ELRIBEX.Components.PlatformMatchers.MatcherUtils.IsAltVariant("Halo (Live)", "Halo (Live)"));
        }
    }

    public class DownloadManagerTests
    {
        /// <summary>
        /// Counts each request before checking the token, so a cancelled request still counts. A
        /// cancelled token throws; otherwise the canned answer is returned.
        /// </summary>
        private sealed class Handler(Func<HttpRequestMessage, HttpResponseMessage> answer) : HttpMessageHandler
        {
            public int Calls;
            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken token)
            {
                Calls++;
                token.ThrowIfCancellationRequested();
                return Task.FromResult(answer(request));
            }
        }

        /// <summary>
        /// Each call makes a new temporary folder, so no two tests share a target file.
        /// </summary>
        private static string Target() => Path.Combine(Directory.CreateTempSubdirectory("elribex-dm").FullName, "song.mp3");

        [Fact]
        public async Task DownloadMovesTmpIntoPlace()
        {
            var handler = new Handler(_ => new HttpResponseMessage(HttpStatusCode.OK) { Content = new ByteArrayContent([1, 2, 3]) });
            var target = Target();
            Assert.True(await DownloadManager.Download(new HttpClient(handler), "http://127.0.0.1/x", target));
            Assert.Equal([1, 2, 3], File.ReadAllBytes(target));
            // The data was written to target + ".tmp" and moved onto the target, leaving no
            // temporary file.
            Assert.False(File.Exists(target + ".tmp"));
        }

        [Fact]
        public async Task ExistingTargetIsNotDownloadedAgain()
        {
            // Any request would throw. The Calls check shows that an existing target returns true
            // without one.
            var handler = new Handler(_ => throw new InvalidOperationException("no request expected"));
            var target = Target();
            File.WriteAllText(target, "there");
            Assert.True(await DownloadManager.Download(new HttpClient(handler), "http://127.0.0.1/x", target));
            Assert.Equal(0, handler.Calls);
        }

        [Fact]
        public async Task HttpErrorCleansUpAndCancelIsPassedOn()
        {
            var target = Target();
            var failing = new HttpClient(new Handler(_ => new HttpResponseMessage(HttpStatusCode.NotFound)));
            Assert.False(await DownloadManager.Download(failing, "http://127.0.0.1/x", target));
            // After a 404 the call returns false and neither the target nor a temporary file
            // remains.
            Assert.Empty(Directory.GetFiles(Path.GetDirectoryName(target)!));

            // A cancelled download is no failure, and it leaves nothing behind that blocks a retry.
            var ok = new HttpClient(new Handler(_ => new HttpResponseMessage(HttpStatusCode.OK) { Content = new ByteArrayContent([7]) }));
            // Cancellation surfaces as an exception, not as false. The retry on the same target at
            // 609 must then succeed.
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => DownloadManager.Download(ok, "http://127.0.0.1/x", target, null, new CancellationToken(true)));
            Assert.True(await DownloadManager.Download(ok, "http://127.0.0.1/x", target));
        }
    }

    [Collection("Services")]
    public class MatcherSearchTests
    {
        [Fact]
        public async Task SongOfTwoArtistsIsFoundByTheSoundCloudMatcher()
        {
            // The matcher asks for "The Quiet Engines & Mira Vale Static Bloom".
            string folder = Directory.CreateTempSubdirectory("elribex-duet").FullName;
            // 243000 ms is the 243 seconds the matcher is given below. The two catalog artists
            // match the two identifiers it searches with.
            File.WriteAllText(Path.Combine(folder, "catalog.json"), """[ { "id": "901", "title": "Static Bloom", "artists": ["The Quiet Engines", "Mira Vale"], "durationMs": 243000 } ]""");
            // Port 0 lets the system choose a free port, so the real address is read back from the
            // started host.
            var app = Services.ServiceHost.Start("http://127.0.0.1:0", folder);
            var before = Environment.GetEnvironmentVariable("ELRIBEX_SERVICES_URL");
            Environment.SetEnvironmentVariable("ELRIBEX_SERVICES_URL", Services.ServiceHost.Address(app));
            try
            {
                var track = await new SoundCloudMatcher().FindBestMatchAsync(null, "Static Bloom", [Identifier.FromName("The Quiet Engines"), Identifier.FromName("Mira Vale")], 243);
                // With no match, track?.Id is null and the assertion fails.
                Assert.Equal(901, track?.Id);
            }
            finally
            {
                Environment.SetEnvironmentVariable("ELRIBEX_SERVICES_URL", before);
                await app.StopAsync();
                Directory.Delete(folder, true);
            }
        }
    }
}
