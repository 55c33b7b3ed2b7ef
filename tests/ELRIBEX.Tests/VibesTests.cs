/*
 * Exercises VibezAlgorithm: its loader crawls the related songs of seed songs into pages and
 * raises events as batches arrive, and Matches picks a ranked, artist-diverse seed set. The
 * minimal MusicDataContext below lets the loader's pages be read as music items. The online tests
 * share a services fixture and fetch seeds through MusicGetter, so their expected ids 501 to 506
 * come from that fixture's data. The offline test points at a port with no service, and the picker
 * tests build songs in memory.
 */
using ELRIBEX.Components.Vibes;
using JadShazamAPI.Components.New;
using Xunit;

namespace ELRIBEX.Components
{
    /// <summary>Test double of the app's WPF MusicDataContext: only what VibezLoader calls.</summary>
    public class MusicDataContext
    {
        /// <summary>
        /// Private init leaves FromMusic as the only way to set the music.
        /// </summary>
        public NewMusic Music { get; private init; }
        public static MusicDataContext FromMusic(NewMusic music) => new() { Music = music };
    }
}

namespace ELRIBEX.Tests
{
    /// <summary>
    /// Classes in the "Services" collection share one fixture instance, and xUnit does not run them
    /// in parallel.
    /// </summary>
    [Collection("Services")]
    public class VibezLoaderTests(ServicesFixture services)
    {
        /// <summary>
        /// Seeds are fetched one by one, in the order the ids are given.
        /// </summary>
        static async Task<List<NewMusic>> Seeds(params string[] ids)
        {
            var list = new List<NewMusic>();
            foreach (var id in ids)
                list.Add(await MusicGetter.GetMusicAsync(new MusicGetterItem { ShazamId = id }));
            return list;
        }

        static List<string> Ids(IEnumerable<Components.MusicDataContext> page) => page.Select(c => c.Music.Id).ToList();

        [Fact]
        public async Task Loader_CrawlsRelatedSongsOfTheSeeds_InStablePages()
        {
            // Fails first if the fixture has no address, before any fetch.
            Assert.NotNull(services.Address);
            var loader = new VibezAlgorithm.VibezLoader(await Seeds("501", "502"));

            // Taken as offset and count: three related songs give a page of two, then a page of
            // one.
            var first = Ids(await loader.GetItems(0, 2));
            var rest = Ids(await loader.GetItems(2, 2));

            Assert.Equal(2, first.Count);
            Assert.Single(rest); // the pool is exhausted: a short page
            // playable related songs only (506 has no preview), each once, never a seed
            Assert.Equal(new[] { "503", "504", "505" }, first.Concat(rest).Order());
            // Asking for the same page again returns the same ids in the same order.
            Assert.Equal(first, Ids(await loader.GetItems(0, 2)));
        }

        [Fact]
        public async Task RequestMoreVibes_DeliversThePageThenTheEnd()
        {
            // Only 502 is a seed here, so 501 can come back as a related song.
            var loader = new VibezAlgorithm.VibezLoader(await Seeds("502"));
            var events = new List<string>();
            var ended = new TaskCompletionSource();
            loader.NewBatchLoadStart += () => events.Add("start");
            // Ids are sorted, so the order within a batch does not affect the test.
            loader.OnGotNewItems += items => events.Add(string.Join(",", items.Select(m => m.Id).Order()));
            loader.OnLoadLastVibe += () => { events.Add("end"); ended.TrySetResult(); };

            // Five are asked for but only four exist, so the end event follows the batch.
            loader.RequestMoreVibes(5);
            // The timeout turns a missing end event into a failure instead of a hang.
            await ended.Task.WaitAsync(TimeSpan.FromSeconds(20));

            // 502 → 504 → 505 → 503 → 501 (not a seed of this loader); 506 has no preview
            Assert.Equal(new[] { "start", "501,503,504,505", "end" }, events);
        }
    }

    public class VibezLoaderOfflineTests
    {
        [Fact]
        public async Task Loader_WhenRelatedSongsCannotBeFetched_ServesAnEmptyPage()
        {
            // Nothing is expected to listen on port 1, so the related-songs fetch fails.
            var seed = new NewMusic { Id = "x1", PreviewAudio = "p", RelatedSongLink = "http://127.0.0.1:1/shazam/related/x1" };
            var loader = new VibezAlgorithm.VibezLoader([seed]);

            // A failed fetch yields an empty page, not an exception.
            Assert.Empty(await loader.GetItems(0, 5));
        }
    }

    public class VibezSeedPickerTests
    {
        /// <summary>
        /// The genre count and the related link raise a song's rank, and preview false makes it
        /// unplayable.
        /// </summary>
        static NewMusic Song(string id, string artist = null, int genres = 0, bool related = false, bool preview = true)
        {
            var m = new NewMusic
            {
                Id = id,
                PreviewAudio = preview ? "http://127.0.0.1/catalog/audio/" + id : null,
                Genres = Enumerable.Range(0, genres).Select(i => "g" + i).ToArray(),
                RelatedSongLink = related ? "r" + id : null,
            };
            if (artist != null) m.Artists.Add(Identifier.FromName(artist));
            return m;
        }

        /// <summary>
        /// Requires Matches to succeed and returns the picked ids in pick order.
        /// </summary>
        static List<string> Pick(params NewMusic[] songs)
        {
            Assert.True(VibezAlgorithm.Matches(songs, out var picks));
            return picks.Select(m => m.Id).ToList();
        }

        [Fact]
        public void Picks_DistinctArtists_BestScoreFirst_AtMostFive_ElseFallsBack()
        {
            // "top" has two genres and a related link, so it ranks first. "mid" has one genre and
            // ranks second. "top" is passed twice.
            var picks = Pick(Song("low", "A"), Song("top", "B", 2, true), Song("mid", "C", 1),
                Song("d", "D"), Song("e", "E"), Song("f", "F"), Song("top", "B", 2, true));
            Assert.Equal(5, picks.Count);
            Assert.Equal(new[] { "top", "mid" }, picks.Take(2));
            // The duplicate "top" appears only once.
            Assert.Equal(picks.Count, picks.Distinct().Count());

            // a repeated artist is skipped once two are picked
            Assert.Equal(new[] { "1", "2", "4", "5" }, Pick(Song("1", "A", 3), Song("2", "A", 2), Song("3", "A", 1), Song("4", "B"), Song("5", "C")));
            // fewer than three diverse: the top three
            Assert.Equal(new[] { "1", "2", "3" }, Pick(Song("1", "A", 3), Song("2", "A", 2), Song("3", "A", 1), Song("4", "A")));
            // few playable songs: all of them
            Assert.Equal(new[] { "1", "2" }, Pick(Song("1", "A", 1), Song("2", "B"), Song("3", "C", preview: false)));
            // nothing playable: nothing
            Assert.False(VibezAlgorithm.Matches(null, out var none));
            // On failure the out list is empty, not null.
            Assert.Empty(none);
            // A song with a null id is not picked, even with a preview.
            Assert.False(VibezAlgorithm.Matches([Song("1", "A", preview: false), Song(null, "B")], out none));
            Assert.Empty(none);
        }
    }
}
