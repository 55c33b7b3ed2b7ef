/*
 * Defines the read-only Discovery lists of the library. A shared base opens each list in a cached
 * PlaylistPage, takes its artwork from the first song that has one, and refuses deletions, while
 * two subclasses compute their songs from the user's library. Top tracks are ranked again from the
 * history for the chosen period on every call. Recommendations ask the related-songs getter about
 * a few seed songs and keep that task in a static field shared by all instances, running it again
 * only when the last run failed or came back empty.
 */
using ELRIBEX.Pages.Playlists;
using ELRIBEX.Views.Pages;
using GarmeTo;
using JadShazamAPI;
using JadShazamAPI.Components.Classes;
using JadShazamAPI.Components.New;
using Lepo.i18n;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media;

namespace ELRIBEX.Components.Data.Playlist.New_2026
{
    /// <summary>A Discovery list: computed from the library, opened in a PlaylistPage, read-only.</summary>
    public abstract class DiscoveryPlaylist : INewPlaylist
    {
        public abstract string Id { get; }
        public abstract string Title { get; }
        public abstract string Description { get; }
        /// <summary>
        /// -1 tells the library the count is unknown; subclasses override it when they can count.
        /// </summary>
        public virtual int MusicAmount => -1;

        public void OnClick() => App.Navigate.Page(PlaylistPage.PlaylistPageCache.GetPlaylistPage(this));

        public abstract Task<IEnumerable<NewMusic>> GetAllMusicListAsync();

        /// <summary>
        /// Loads the whole song list before picking the artwork, so for recommendations the artwork
        /// also starts or reuses the shared computation.
        /// </summary>
        public async Task<ImageSource?> LoadImageAsync() =>
            await NewPlaylistExtensions.LoadFirstArtworkAsync(await GetAllMusicListAsync());


        public bool IsItemsDeleteable => false;
        public string GetEmptyText() => Translator.String("library.discovery.empty");
        public Task<bool> RequestDeleteItemAsync(NewMusic music) => Task.FromResult(false);

        /// <summary>
        /// Gives an empty list when the history is not loaded, so the rankings see no songs rather
        /// than null.
        /// </summary>
        protected static List<NewMusic> History() => JadShazamAPI.History.Instance?.MusicHistory.GetMusicList() ?? [];
    }

    /// <summary>The songs the user identified most often in the chosen period.</summary>
    public class TopTracksPlaylist : DiscoveryPlaylist
    {
        public TopTrackFilter Period { get; set; } = TopTrackFilter.Month;

        public override string Id => "mra_top_tracks";
        public override string Title => Translator.String("library.discovery.toptracks");
        public override string Description => Translator.String("library.discovery.toptracks.description");
        /// <summary>
        /// Ranks the whole history again on each read, so the count matches the song list only
        /// while Period and the history stay the same.
        /// </summary>
        public override int MusicAmount => LibraryRanking.TopTracks(History(), Period, DateTime.Now).Count;

        public override Task<IEnumerable<NewMusic>> GetAllMusicListAsync() =>
            Task.FromResult<IEnumerable<NewMusic>>(LibraryRanking.TopTracks(History(), Period, DateTime.Now));
    }

    /// <summary>
    /// Songs related to the user's liked and latest songs (through the related-songs service),
    /// not yet in the history. Computed once per run; offline it is empty.
    /// </summary>
    public class RecommendationPlaylist : DiscoveryPlaylist
    {
        private const int SeedCount = 6;
        /// <summary>
        /// Static, so every instance shares one run; null until the first opening, or after a
        /// failed or empty run is dropped.
        /// </summary>
        private static Task<List<NewMusic>>? computing;

        public override string Id => "mra_recommendations";
        public override string Title => Translator.String("library.discovery.recommendations");
        public override string Description => Translator.String("library.discovery.recommendations.description");
        /// <summary>
        /// Stays -1 while the shared run is in progress or has failed, so no count is shown for it.
        /// </summary>
        public override int MusicAmount => computing is { IsCompletedSuccessfully: true } done ? done.Result.Count : -1;

        public override async Task<IEnumerable<NewMusic>> GetAllMusicListAsync()
        {
            // An empty result (e.g. offline) is computed again on the next opening.
            if (computing is { IsCompleted: true } last && (!last.IsCompletedSuccessfully || last.Result.Count == 0))
                computing = null;
            // Callers that arrive while a run is going await the same task instead of starting
            // another.
            computing ??= ComputeAsync();
            return await computing;
        }

        private static async Task<List<NewMusic>> ComputeAsync()
        {
            var history = History();
            var liked = JadShazamAPI.History.Instance?.LikedHistory.GetMusicList() ?? [];
            // Liked songs come first, so they are preferred as seeds. For example, 4 liked songs
            // and 10 history songs give the 4 liked songs and the first 2 history songs with new
            // ids.
            var seeds = liked.Concat(history).Where(m => !string.IsNullOrEmpty(m.RelatedSongLink) || !string.IsNullOrEmpty(m.Id))
                             .DistinctBy(m => m.Id).Take(SeedCount).ToList();
            // All seeds are queried at once; a failing seed logs its error and adds an empty list,
            // so the other seeds still count.
            var related = await Task.WhenAll(seeds.Select(async s =>
            {
                // Uses the related link when there is one, otherwise the song id.
                try { return (await RelatedMusicGetter.GetMusics1(string.IsNullOrEmpty(s.RelatedSongLink) ? s.Id : s.RelatedSongLink)).Musics; }
                catch (Exception ex) { Debugg.WriteLine($"Recommendations: related songs of {s.Id} failed: {ex.Message}"); return new List<NewMusic>(); }
            }));
            // History and liked songs are both passed as known, so nothing the user already has is
            // recommended.
            var result = LibraryRanking.Recommend(related, history.Concat(liked));
            // Only a fresh computation adds songs to the temporary history; a reused task skips
            // this step.
            foreach (var m in result)
                JadShazamAPI.History.Instance?.TemporaryHistory.AddIfNotExists(m);
            return result;
        }
    }
}
