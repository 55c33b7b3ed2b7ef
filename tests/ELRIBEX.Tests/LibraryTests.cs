/*
 * Tests the pure list logic behind the library pages: SongListFilter search, ordering and
 * duplicate counting, MusicFilter's index bookkeeping, and LibraryRanking's top tracks and
 * recommendations. Song sets only ShazamId, and the assertions read Id, so the expected lists rely
 * on Id following ShazamId.
 */
using ELRIBEX.Components.Data.Playlist.New_2026;
using ELRIBEX.Views.Pages;
using ELRIBEX.Views.Pages.MusicListPage;
using JadShazamAPI.Components.New;
using Xunit;

namespace ELRIBEX.Tests
{
    public class LibraryTests
    {
        static NewMusic Song(string id, string title, string artist = "", DateTime found = default) => new()
        {
            ShazamId = id,
            Title = title,
            Artists = new[] { Identifier.FromName(artist) },
            FoundDate = found,
        };

        [Fact]
        public void SongListFilter_SearchesEveryWordAndOrders()
        {
            var songs = new List<NewMusic> { Song("1", "Blue Monday", "New Order"), Song("2", "Around the World", "Daft Punk"), Song("3", "Blue Light", "Daft Punk") };

            // Every search word must match, ignoring case, in the title or the artist. Only song 3
            // has both "daft" (in the artist) and "blue" (in the title).
            Assert.Equal(["3"], SongListFilter.Apply(songs, SongListFilter.Order, "daft BLUE").Select(m => m.Id));
            // By title the order is Around the World, Blue Light, Blue Monday. A null, empty or
            // whitespace-only search keeps all three songs.
            Assert.Equal(["2", "3", "1"], SongListFilter.Apply(songs, SongListFilter.Title, null).Select(m => m.Id));
            // By artist, Daft Punk's two songs (2, then 3) come before New Order's song.
            Assert.Equal(["2", "3", "1"], SongListFilter.Apply(songs, SongListFilter.Artist, "").Select(m => m.Id));
            // Reverse flips the list order 1, 2, 3.
            Assert.Equal(["3", "2", "1"], SongListFilter.Apply(songs, SongListFilter.Reverse, " ").Select(m => m.Id));
            Assert.Empty(SongListFilter.Apply(songs, SongListFilter.Order, "nothing"));
            Assert.Empty(SongListFilter.Apply(null!, SongListFilter.Title, "x"));
        }

        [Fact]
        public void SongListFilter_CountsDuplicatesById()
        {
            var songs = new List<NewMusic> { Song("1", "A"), Song("2", "B"), Song("1", "A again"), Song("1", "A thrice") };
            // Id 1 appears three times, so it has two extra copies; id 2 adds none.
            Assert.Equal(2, SongListFilter.CountDuplicates(songs));
            Assert.Equal(0, SongListFilter.CountDuplicates([]));
        }

        [Fact]
        public void MusicFilter_SetFilterRunsTheCallbackThenMovesTheIndex()
        {
            var filters = SongListFilter.Keys.Select(k => new Filter { Key = k, Text = k }).ToList();
            int indexSeenInCallback = -2;
            MusicFilter filter = null!;
            // The callback reads filter.CurrentFilterIndex while it runs, which records the index
            // current at that moment. The last argument makes 1 the starting index.
            filter = new MusicFilter(() => filters, f => indexSeenInCallback = filter.CurrentFilterIndex, _ => 1);

            Assert.Equal(1, filter.CurrentFilterIndex);
            filter.SetFilter(new Filter { Key = SongListFilter.Artist });
            // The callback saw the old index 1, so SetFilter runs it before moving to the new
            // filter's position, 3, in the list.
            Assert.Equal(1, indexSeenInCallback);
            Assert.Equal(3, filter.CurrentFilterIndex);
            Assert.Equal(SongListFilter.Artist, ((IMusicFilter)filter).Current.Key);

            filter.SetFilter(new Filter { Key = "unknown" });
            // A key that is not in the list gives index -1 and a Current whose Key is null.
            Assert.Equal(-1, filter.CurrentFilterIndex);
            Assert.Null(((IMusicFilter)filter).Current.Key);
            Assert.Throws<ArgumentNullException>(() => new MusicFilter(null!, _ => { }, _ => 0));
        }

        [Fact]
        public void TopTracks_RanksTheMostIdentifiedSongsOfThePeriod()
        {
            var now = new DateTime(2026, 12, 14, 12, 0, 0);
            var history = new List<NewMusic>
            {
                Song("a", "A", found: now.AddHours(-30)),
                Song("b", "B", found: now.AddDays(-2)),
                Song("b", "B", found: now.AddDays(-3)),
                Song("c", "C", found: now.AddDays(-40)),
                Song("c", "C", found: now.AddDays(-41)),
                Song("c", "C", found: now.AddDays(-42)),
                Song("d", "D", found: now.AddHours(-1)),
            };

            // Within the month, b has two finds (2 and 3 days back) and leads. The finds of c are
            // 40 to 42 days old and fall outside. d, found an hour ago, comes before a, found 30
            // hours ago.
            Assert.Equal(["b", "d", "a"], LibraryRanking.TopTracks(history, TopTrackFilter.Month, now).Select(m => m.Id));
            Assert.Equal(["c", "b", "d", "a"], LibraryRanking.TopTracks(history, TopTrackFilter.All, now).Select(m => m.Id));
            // Today keeps only d: with now at noon, 30 hours back falls on the previous day.
            Assert.Equal(["d"], LibraryRanking.TopTracks(history, TopTrackFilter.Today, now).Select(m => m.Id));
            Assert.Equal(["c"], LibraryRanking.TopTracks(history, TopTrackFilter.All, now, max: 1).Select(m => m.Id));
            Assert.Empty(LibraryRanking.TopTracks(null!, TopTrackFilter.All, now));
        }

        [Fact]
        public void Recommend_PrefersSongsRelatedToMoreSeedsAndSkipsKnownOnes()
        {
            var known = new List<NewMusic> { Song("mine", "Mine") };
            var related = new List<List<NewMusic>>
            {
                new() { Song("x", "X"), Song("mine", "Mine"), Song("y", "Y"), Song("y", "Y again") },
                new() { Song("y", "Y"), Song("z", "Z") },
                new(),
            };

            // y appears in two seed lists and ranks first, and its repeat in the first list is
            // returned only once. "mine" is already known and skipped. x and z each come from one
            // list and are expected in the order x, then z.
            Assert.Equal(["y", "x", "z"], LibraryRanking.Recommend(related, known).Select(m => m.Id));
            Assert.Equal(["y"], LibraryRanking.Recommend(related, known, max: 1).Select(m => m.Id));
            Assert.Empty(LibraryRanking.Recommend([], known));
        }
    }
}
