/*
 * Tests lyrics fetching against a local service with its own catalog: synced lyrics through
 * LyricsGetter, plain text through PlainLyrics, and the LyricsData text parser. WithService starts
 * the service, points ServerLinksNew.BaseUrl at it and runs the test body. Afterwards it always
 * stops the service and deletes the folder.
 */
using ELRIBEX.Components.MRA_Backend;
using ELRIBEX.Components.MRA_Backend.Lyrics;
using JadShazamAPI.Components.New;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace ELRIBEX.Tests
{
    /// <summary>Lyrics as the details page's lyric window and synced player fetch them.</summary>
    [Collection("Services")]
    public class LyricsTests
    {
        static NewMusic Song(string title, string artist, int seconds = 0) => new()
        {
            Title = title,
            Artists = new ArtistIdentifier(new[] { Identifier.Create("", artist) }) { DisplayText = artist },
            Duration = seconds > 0 ? TimeSpan.FromSeconds(seconds) : null,
        };

        /// <summary>A service of its own, with lyrics in its catalog; the link base is put back afterwards.</summary>
        static async Task WithService(Func<Task> test)
        {
            string folder = Directory.CreateTempSubdirectory("elribex-lyrics").FullName;
            File.WriteAllText(Path.Combine(folder, "catalog.json"), """
                [ { "id": "701", "title": "Harbour Lights", "artists": ["Mira Vale"], "durationMs": 201000,
                    "lyrics": "Lights on the harbour\nCalling me home",
                    "syncedLyrics": "[00:01.00] Lights on the harbour\n[00:04.50] Calling me home" },
                  { "id": "702", "title": "Quiet Song", "artists": ["Nobody"] } ]
                """);
            WebApplication app = Services.ServiceHost.Start("http://127.0.0.1:0", folder);
            // The link base is process-wide. It is reset to null afterwards so no later test
            // reaches this stopped service.
            ServerLinksNew.BaseUrl = Services.ServiceHost.Address(app);
            try { await test(); }
            finally
            {
                ServerLinksNew.BaseUrl = null;
                await app.StopAsync();
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public Task SyncedLyricsComeFromLrcLibWithOffsets() => WithService(async () =>
        {
            var lyrics = await LyricsGetter.GetLyricsSynced(SyncedLyricsAPI.LrcLib, Song("Harbour Lights", "Mira Vale", 201), 201000);

            Assert.True(lyrics.IsSynced);
            // [00:01.00] and [00:04.50] become offsets of 1000 ms and 4500 ms.
            Assert.Equal(new[] { 1000, 4500 }, lyrics.Lines.Select(l => l.Offset));
            Assert.Equal("Calling me home", lyrics.Lines[1].Text);
            // the line sung at 4.6 s is the second; before the first line none is
            Assert.Equal(1, LyricsSync.CurrentLineIndex(lyrics.Lines, 4600));
            // At 500 ms no line has started yet, so the index is -1.
            Assert.Equal(-1, LyricsSync.CurrentLineIndex(lyrics.Lines, 500));
        });

        [Fact]
        public Task LyricWindowGetsTextOrNothing() => WithService(async () =>
        {
            var found = await PlainLyrics.GetAsync(Song("Harbour Lights", "Mira Vale"));
            Assert.False(found.IsError);
            Assert.Equal("Lights on the harbour\nCalling me home", new Components.Data.LyricData.LyricGetTextData(found).Lyrics);

            // no source has lyrics for it: no lines, no error (the window says "not available")
            var none = await PlainLyrics.GetAsync(Song("Quiet Song", "Nobody"));
            Assert.False(none.IsError);
            Assert.Null(none.root);
        });

        [Fact]
        public async Task LyricWindowReportsNoConnection()
        {
            // The second argument replaces the fetch. Its HttpRequestException is reported in the
            // result as an internet error instead of being thrown.
            var result = await PlainLyrics.GetAsync(Song("Offline Song", "Nobody"),
                (api, music) => throw new HttpRequestException("no connection"));

            Assert.True(result.IsError);
            Assert.True(result.IsInternetError);
        }

        [Fact]
        public void LinesParseTimedAndPlain()
        {
            var data = LyricsData.FromString("[01:02.5] one\r\nplain\n\n[00:03] two");

            // [01:02.5] is 62.5 s, that is 62500 ms, and [00:03] is 3000 ms. Untimed lines,
            // including the empty one, get -1. Both \r\n and \n split lines.
            Assert.Equal(new[] { 62500, -1, -1, 3000 }, data.Lines.Select(l => l.Offset));
            Assert.Equal(new[] { "one", "plain", "", "two" }, data.Lines.Select(l => l.Text));
            // Empty input gives null, not an empty LyricsData.
            Assert.Null(LyricsData.FromString(""));
        }
    }
}
