/*
 * Exposes the history and the liked songs as two singleton playlists built over the
 * History.Instance collections. Each one supplies a fixed Id, a translated title, description and
 * empty text, and allows deleting items. A deletion happens only after a yes/no dialog is
 * confirmed; it removes the song from the backing collection and returns true. The history
 * playlist also opens its cached page when clicked, and it can remove duplicates from the history
 * and then raise a change notification.
 */
using JadShazamAPI;
using JadShazamAPI.Components.New;
using Lepo.i18n;
using ELRIBEX.Views.Pages.New_2026;
using System.Threading.Tasks;
using ELRIBEX.Pages.Playlists;
using static ELRIBEX.Pages.Playlists.PlaylistPage;

namespace ELRIBEX.Components.Data.Playlist.New_2026
{
    public class HistoryPlaylist : MusicLibraryPlaylist, IMayHaveDuplicates, IPlaylistExtension
    {
        /// <summary>
        /// Created on the first read of Instance and reused for every later read.
        /// </summary>
        private static HistoryPlaylist _playlistIntance = null!;

        /// <summary>
        /// Cached PlaylistPage instance for this playlist
        /// </summary>
        public static PlaylistPage PageInstance => PlaylistPageCache.GetPlaylistPage(Instance);

        public static HistoryPlaylist Instance
        {
            get
            {
                _playlistIntance ??= new HistoryPlaylist();

                return _playlistIntance;
            }
        }

        /// <summary>
        /// The constructor is private, so Instance is the only way to create the playlist; it is
        /// backed by History.Instance.MusicHistory.
        /// </summary>
        private HistoryPlaylist() : base(History.Instance.MusicHistory, true)
        {
        }

        public override string Id => "mra_history";
        public override string Title => Translator.String("pages.history");
        public override string Description => Translator.String("menu.history.tooltip");

        public override bool IsItemsDeleteable => true;

        public override string GetEmptyText()
        {
            return Translator.String("page.history.empty2");
        }
        public override async Task<bool> RequestDeleteItemAsync(NewMusic music)
        {
            // Stays false unless the Yes callback runs before the awaited dialog closes, so
            // dismissing the dialog deletes nothing.
            bool confirmed = false;
            await Dialog.ContentDialog.ShowYesNoAsync(
                Translator.String("page.history.removeconfirmation"),
                    () => { confirmed = true; }
            );

            if (confirmed)
            {
                // Removes the song from the underlying history collection; returning true tells
                // the caller that the item was deleted.
                History.Instance.MusicHistory.Remove(music);
                return true;
            }
            return false;
        }

        public override void OnClick()
        {
            App.Navigate.Page(PageInstance);
        }

        public async Task RemoveDuplicates()
        {
            await History.Instance.MusicHistory.RemoveDuplicatesAsync();
            // Raised after the asynchronous removal finishes, so views refresh against the
            // deduplicated list.
            RaisePlaylistChanged();
        }
    }

    /// <summary>
    /// Follows the same pattern over the liked history; it has no OnClick override or duplicate
    /// removal, and its delete prompt uses the history confirmation text.
    /// </summary>
    public class LikedHistoryPlaylist : MusicLibraryPlaylist
    {
        private static LikedHistoryPlaylist _playlistIntance = null!;

        /// <summary>
        /// Cached PlaylistPage instance for this playlist
        /// </summary>
        public static PlaylistPage PageInstance => PlaylistPageCache.GetPlaylistPage(Instance);

        public static LikedHistoryPlaylist Instance
        {
            get
            {
                _playlistIntance ??= new LikedHistoryPlaylist();

                return _playlistIntance;
            }
        }

        /// <summary>
        /// The constructor is private; the playlist is backed by History.Instance.LikedHistory.
        /// </summary>
        private LikedHistoryPlaylist() : base(History.Instance.LikedHistory, true)
        {
        }

        public override string Id => "mra_liked_history";
        public override string Title => Translator.String("pages.likedMusics");
        public override string Description => Translator.String("menu.likedMusics.tooltip");

        public override bool IsItemsDeleteable => true;

        public override string GetEmptyText()
        {
            return Translator.String("page.likedmusics.empty2");
        }

        public override async Task<bool> RequestDeleteItemAsync(NewMusic music)
        {
            bool confirmed = false;
            await Dialog.ContentDialog.ShowYesNoAsync(
                Translator.String("page.history.removeconfirmation"),
                    () => { confirmed = true; }
            );

            if (confirmed)
            {
                // The song is removed from the liked collection only after the user confirms, and
                // the method then returns true.
                History.Instance.LikedHistory.Remove(music);
                return true;
            }
            return false;
        }
    }
}
